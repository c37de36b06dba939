/*
 * Converts each raw process-data string into named, formatted values and, at most once per elapsed
 * second, feeds them to the live chart container and the log file. Assigning RawProcessData always
 * parses, with no change check. ParseProcessData fills the dictionary, ValidateTime decides
 * whether this sample is recorded, and UpdateData computes heat load and writes the same values to
 * LiveData and LogFileWriter. Reset must run before a recording starts, since it sets the shared
 * static StartTime that every time check measures from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HRR.ViewModel;
using HRR.Model.FileOperation;
using System.Windows;

namespace HRR.Model.Chiller
{
    /// <summary>
    /// Provides raw and parsed process data that that is received from the chiller. 
    /// </summary>
    public class ProcessData
    {
        /// <summary>
        /// False until the first sample after Reset has written the log header.
        /// </summary>
        private bool zeroTimeValue;

        private string fileHeader;
        private Type type;
        private Settings settings;

        public ProcessDataContainer LiveData { get; private set; } = new ProcessDataContainer();

        public string DiValue { get; set; } = "";


        private const double DefaultDouble = 0d;
        private const string DefaultRawProcessData = "000000000000000000000000000000000000000000000000000000000000";
        private string rawProcessData = DefaultRawProcessData;
        private int time;

        private double liveHeatLoad;
        /// <summary>
        /// Updated only while the type reports a DI sensor; otherwise it keeps its previous value,
        /// null at first.
        /// </summary>
        private double? liveDi;

        public LogFileWriter LogFileWriter { get; set; } = new LogFileWriter();
        public const int MaximumDataPoints = 4096;

        public event EventHandler DataUpdated;

        public event EventHandler TimeSkipped;

        public ProcessData(Type type ,Settings settings)
        {
            this.type = type;
            this.settings = settings;
        }

        public Dictionary<string, string> ProcessDataDictionary { get; private set; }

        public bool PowerOffIndication { get; private set; }

        /// <summary>
        /// Static, so every ProcessData instance measures elapsed time from the same start.
        /// </summary>
        public static DateTime StartTime { get; set; }

        public string this[string name]
        {
            get
            {
                // Returns "0" before the first parse; afterwards an unknown name throws
                // KeyNotFoundException.
                if (ProcessDataDictionary != null)
                    return ProcessDataDictionary[name];
                return "0";
            }
        }

        public void Reset()
        {
            zeroTimeValue = false;
            time = 0;
            StartTime = DateTime.Now;
        }

        public string RawProcessData
        {
            get
            {
                return rawProcessData;
            }
            set
            {
                rawProcessData = value;                
                ProcessDataDictionary = ParseProcessData(rawProcessData);
            }
        }

        private Dictionary<string, string> ParseProcessData(string rawProcessData)
        {
            string[] splittedProcessData = Helpers.SplitRegisters(rawProcessData);
            Dictionary<string, string> processData = new Dictionary<string, string>();
            // Cleared at the start of each parse, then set when register 0 falls outside 0 to 100.
            PowerOffIndication = false;
            foreach (var map in HrrConstants.ProcessDataMapping)
            {
                // Once power-off is detected, every entry visited afterwards is written as a
                // formatted zero, while entries already added keep their parsed values.
                if (PowerOffIndication)
                {
                    double zero = 0;
                    processData.Add(map.Key, zero.ToString(HrrConstants.ProcessDataFormat[map.Key], CultureInfo.InvariantCulture));
                }
                else
                {
                    // The signed hex register is divided by its divisor: "04D2" (1234) with
                    // divisor 100 gives 12.34, and "FFFF" gives -0.01.
                    double value = Convert.ToDouble(Convert.ToInt16(splittedProcessData[map.Value], 16)) / ProcessDataConversionDivisor[map.Value];
                    if (value > 100 || value < 0)
                    {
                        // Only register 0 triggers power-off; out-of-range values of other
                        // registers are kept as parsed.
                        if (map.Value == 0)
                        {
                            PowerOffIndication = true;
                            value = 0;
                        }
                    }
                    // Invariant culture gives a dot decimal separator, which UpdateData relies on
                    // when converting back.
                    processData.Add(map.Key, (value).ToString(HrrConstants.ProcessDataFormat[map.Key], CultureInfo.InvariantCulture));
                }
            }

            // Data is added and DataUpdated raised only when ValidateTime accepts this second; the
            // dictionary is returned either way.
            if (ValidateTime())                                                                                
            {
                UpdateData(processData);
                DataUpdated?.Invoke(this, new EventArgs());
            }
            return processData;
        }

        private void UpdateData(Dictionary<string, string> processData)
        {
            liveHeatLoad = HeatLoadCalculator.CalculateHeatLoad(processData["TH1"], processData["PT1"], processData["DischargeFlowRate"]);

            if (type.DiSensor)
                liveDi = Convert.ToDouble(DiValue, CultureInfo.InvariantCulture);

            // LiveData and the log file receive the same time, set temperature, readings, heat
            // load and DI value, in the same order.
            LiveData.AddPoints(
                Convert.ToDouble(time, CultureInfo.InvariantCulture),
                Convert.ToDouble(settings.SetTemperature, CultureInfo.InvariantCulture),
                Convert.ToDouble(processData["TH1"], CultureInfo.InvariantCulture),
                Convert.ToDouble(processData["PT1"], CultureInfo.InvariantCulture),
                Convert.ToDouble(processData["DischargePressure"], CultureInfo.InvariantCulture),
                Convert.ToDouble(processData["DischargeFlowRate"], CultureInfo.InvariantCulture),
                liveHeatLoad,
                liveDi,
                false);

            LogFileWriter.DumpData(
                Convert.ToDouble(time, CultureInfo.InvariantCulture),
                Convert.ToDouble(settings.SetTemperature, CultureInfo.InvariantCulture), 
                Convert.ToDouble(processData["TH1"], CultureInfo.InvariantCulture),
                Convert.ToDouble(processData["PT1"], CultureInfo.InvariantCulture), 
                Convert.ToDouble(processData["DischargePressure"], CultureInfo.InvariantCulture), 
                Convert.ToDouble(processData["DischargeFlowRate"], CultureInfo.InvariantCulture),
                liveHeatLoad,
                liveDi);
        }

        private bool ValidateTime()
        {
            // The first call after Reset writes the log header and records the sample at time 0;
            // reading type.ProductNumber here also reapplies the setting limits in HrrConstants.
            if (!zeroTimeValue && time == 0)
            {
                string startTimeText = StartTime.ToShortDateString() + "    " + StartTime.ToLongTimeString();
                fileHeader = "Product Number:;" + type.ProductNumber +
                     ";;Serial Number:;" + type.SerialNumber +
                     ";;Firmware Version:;" + type.FirmwareVersion;

                LogFileWriter.WriteHeader(startTimeText, fileHeader, type.DiSensor, type.NotZorZ1Type);
                zeroTimeValue = true;
                return true;
            }

            int passedTime = (int)DateTime.Now.Subtract(StartTime).TotalSeconds;
            // A jump of more than one second raises TimeSkipped and drops the sample without
            // advancing time. With time 5, a passed time of 7 is rejected, and because time stays
            // 5, so is every later one until Reset.
            if (passedTime > time + 1)
            {
                TimeSkipped?.Invoke(this, new EventArgs());
                return false;
            }
            // With time 5, a passed time of 6 is recorded and becomes the new time, while a
            // further sample still at 5 is ignored.
            if (passedTime != time)
            {
                time = passedTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Indexed by the register number from ProcessDataMapping, so mapped indexes must lie
        /// between 0 and 14.
        /// </summary>
        private static readonly int[] ProcessDataConversionDivisor = new int[]
                                                                 {
                                                                    100, 
                                                                    100, 
                                                                    100,
                                                                    100, 
                                                                    100, 
                                                                    100, 
                                                                    100, 
                                                                    100, 
                                                                    100, 
                                                                    1000, 
                                                                    1000, 
                                                                    1000,
                                                                    1, 
                                                                    10, 
                                                                    100,
                                                                };

    }
}

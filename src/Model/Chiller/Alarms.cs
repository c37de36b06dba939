/*
 * Turns controller register data into alarm state and a readable alarm history. A 32-bit status
 * string assigned to RawAlarms is compared with the previous table to find newly raised alarms.
 * ChillerMustStop then checks those against the stopping flags loaded by UpdateAlarmConfiguration.
 * A 26-register alarm record is scaled field by field, written out as localized text and appended
 * to Records. After a language change, TranslateAlarms replaces the old wording held in
 * currentWording with the new wording in every stored record, then refreshes currentWording.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using HRR.ViewModel;
using System.Windows.Media.Media3D;
using System.Resources;

namespace HRR.Model.Chiller
{
    /// <summary>
    /// One entry in the alarm history. ContentOverview is the one-line summary and DetailedContent
    /// is the multi-line reading list built by AddAlarmRecord.
    /// </summary>
    public class AlarmRecord : ObservableObject
    {
        public string ContentOverview { get; set; }
        public int Number { get; set; }
        public int Code { get; set; }
        public string DetailedContent { get; set; }

        /// <summary>
        /// Raises a change notification for ContentOverview only. TranslateAlarms calls it after
        /// rewriting a record's text.
        /// </summary>
        public void Update()
        {
            OnPropertyChanged("ContentOverview");
        }
    }

    public class Alarms
    {
        private const int AlarmRecordSize = 26;
        private const int SecondsPerHour = 3600;
        private const string Space = " ";

        /// <summary>
        /// Members are in register order within an alarm record, so each member's integer value is
        /// that register's index in the parsed array. Inserting or reordering members shifts every
        /// field.
        /// </summary>
        public enum AlarmRecords
        {
            RecordNumber, OperatingCode, LatestLogAddress, LogNumber,
            GenerationTotalLow, GenerationTotalTop, NumberCode, Status, TimeOfAlarmGenerationLow, TimeOfAlarmGenerationTop,
            OperatingTime, TMPSP, TMPPV, ReturnTemperature, CompressorReturnTemperature, AmbientTemperature,
            FlowRate, Di, DischargePressure, CompressorHighPressure, CompressorLowPressure, V1ControlVolume,
            V2ControlVolume, FanControlVolume, AlarmCode1, AlarmCode
        }

        public bool DiSensor { get; set; }
        public int SelectedAlarm { get; set; } = 1;
        private string rawAlarms;
        private bool newAlarmOccured;
        /// <summary>
        /// For each wording key, holds the text last written into the records in the current
        /// language. TranslateAlarms searches the records for these values and FillDictionary
        /// refreshes them afterwards.
        /// </summary>
        private Dictionary<string, string> currentWording = new Dictionary<string, string>
        { {"AlarmTemperature", "" }, { "SetTemperature", "" }, { "ReturnTemperature", "" }, { "Ambient temperature", "" },
        { "Flow rate", "" }, { "Electrical conductivity", "" }, { "DischargePressure", "" },
        { "CompressorHighPressure", "" }, { "CompressorLowPressure", "" }, { "FanControlVolume", "" },
        { "AlarmSubCode", "" }, { "Time", "" }, { "hours", "" }, { "Alarm", "" }, { "Compressor", ""} };

        public ObservableCollection<AlarmRecord> Records { get; private set; } = new ObservableCollection<AlarmRecord>();
        /// <summary>
        /// One flag per alarm, with index 0 for alarm 1, telling whether a newly raised alarm stops
        /// the chiller. UpdateAlarmConfiguration replaces the whole array.
        /// </summary>
        public bool[] AlarmsStoppingOperation { get; private set; } = new bool[32];
        /// <summary>
        /// Alarm bits from the latest evaluation. EvaluateAlarms reads this array as the previous
        /// state before RawAlarms overwrites it.
        /// </summary>
        public bool[] AlarmTable { get; private set; } = new bool[32];
        /// <summary>
        /// Bits that were clear in the previous AlarmTable and set in the latest one. It is cleared
        /// and rebuilt on each evaluation.
        /// </summary>
        public bool[] NewAlarmTable { get; set; } = new bool[32];
        public bool NewAlarmOccured
        {
            get
            {
                return newAlarmOccured;
            }
            set
            {
                if (value == newAlarmOccured)
                    return;
                newAlarmOccured = value;
            }
        }
        public bool AlarmOccured { get; private set; }
        /// <summary>
        /// Alarm numbers are 1-based: this[1] reads AlarmTable[0] and this[32] reads
        /// AlarmTable[31]. A number of 0 or above 32 throws IndexOutOfRangeException.
        /// </summary>
        public bool this[int number]
        {
            get
            {
                return AlarmTable[number - 1];
            }
        }

        /// <summary>
        /// ParseAlarmRecord divides each signed register by the field's divisor and also picks the
        /// decimal format from it. A divisor other than 10, 100 or 1000 gets no fixed format.
        /// </summary>
        private readonly Dictionary<AlarmRecords, int> AlarmRecordDivisor = new Dictionary<AlarmRecords, int>
        {
            [AlarmRecords.RecordNumber] = 1,
            [AlarmRecords.OperatingCode] = 1,
            [AlarmRecords.LatestLogAddress] = 1,
            [AlarmRecords.LogNumber] = 1,
            [AlarmRecords.GenerationTotalLow] = 1,
            [AlarmRecords.GenerationTotalTop] = 1,
            [AlarmRecords.NumberCode] = 1,
            [AlarmRecords.Status] = 1,
            [AlarmRecords.TimeOfAlarmGenerationLow] = 1,
            [AlarmRecords.TimeOfAlarmGenerationTop] = 1,
            [AlarmRecords.OperatingTime] = 1,
            [AlarmRecords.TMPSP] = 100,
            [AlarmRecords.TMPPV] = 100,
            [AlarmRecords.ReturnTemperature] = 100,
            [AlarmRecords.CompressorReturnTemperature] = 100,
            [AlarmRecords.AmbientTemperature] = 100,
            [AlarmRecords.FlowRate] = 10,
            [AlarmRecords.Di] = 10,
            [AlarmRecords.DischargePressure] = 1000,
            [AlarmRecords.CompressorHighPressure] = 1000,
            [AlarmRecords.CompressorLowPressure] = 1000,
            [AlarmRecords.V1ControlVolume] = 1,
            [AlarmRecords.V2ControlVolume] = 1,
            [AlarmRecords.FanControlVolume] = 10,
            [AlarmRecords.AlarmCode1] = 1,
            [AlarmRecords.AlarmCode] = 1
        };

        /// <summary>
        /// Removes records from the end until the count equals the number of set alarm bits.
        /// Example: 5 records and 2 set bits remove the last 3. The removal count is fixed before
        /// the loop starts, and nothing is removed when there are no more records than set bits.
        /// </summary>
        public void FilterCurrentAlarms()
        {
            int currentAlarms = AlarmTable.Where(p => p == true).Count();

            for (int i = 0, removableAlarms = Records.Count - currentAlarms; i < removableAlarms; i++)
            {
                Records.RemoveAt(Records.Count - 1);
            }
        }
        /// <summary>
        /// Stores the current language's wording so the next TranslateAlarms can find it in the
        /// records. Time, hours and Alarm come from GetLocalizedWord, matching the split that
        /// TranslateAlarms uses.
        /// </summary>
        public void FillDictionary()
        {
            currentWording["AlarmTemperature"] = Localization.GetLocalizedValue("AlarmTemperature");
            currentWording["SetTemperature"] = Localization.GetLocalizedValue("SetTemperature");
            currentWording["ReturnTemperature"] = Localization.GetLocalizedValue("ReturnTemperature");
            currentWording["CompressorHighPressure"] = Localization.GetLocalizedValue("CompressorHighPressure");
            currentWording["CompressorLowPressure"] = Localization.GetLocalizedValue("CompressorLowPressure");
            currentWording["Ambient temperature"] = Localization.GetLocalizedValue("Ambient temperature");
            currentWording["Flow rate"] = Localization.GetLocalizedValue("Flow rate");
            currentWording["Electrical conductivity"] = Localization.GetLocalizedValue("Electrical conductivity");
            currentWording["DischargePressure"] = Localization.GetLocalizedValue("DischargePressure");
            currentWording["FanControlVolume"] = Localization.GetLocalizedValue("FanControlVolume");
            currentWording["AlarmSubCode"] = Localization.GetLocalizedValue("AlarmSubCode");
            currentWording["Time"] = Localization.GetLocalizedWord("Time");
            currentWording["hours"] = Localization.GetLocalizedWord("hours");
            currentWording["Alarm"] = Localization.GetLocalizedWord("Alarm");
            currentWording["Compressor"] = Localization.GetLocalizedValue("Compressor");
        }

        /// <summary>
        /// Each record's text is searched for the previous wording, and every match is replaced
        /// with new-language text. Time, hours and Alarm are replaced only in ContentOverview; all
        /// other keys are replaced only in DetailedContent.
        /// </summary>
        public void TranslateAlarms()
        {
            foreach (AlarmRecord alarm in Records)
            {
                foreach (var word in currentWording)
                {
                    if (word.Key != "Time" && word.Key != "hours" && word.Key != "Alarm")
                        alarm.DetailedContent = alarm.DetailedContent.Replace(word.Value, Localization.GetLocalizedValue(word.Key));
                    else
                        alarm.ContentOverview = alarm.ContentOverview.Replace(word.Value, Localization.GetLocalizedWord(word.Key));
                }
                alarm.Update();
            }
            // Must run after the loop: the loop needs the old wording as search text, and this
            // call swaps in the new wording for the next change.
            FillDictionary();
        }
        /// <summary>
        /// Builds one history entry from a raw alarm record response. Every printed value has
        /// already been scaled and formatted by ParseAlarmRecord.
        /// </summary>
        public void AddAlarmRecord(string rawRecord)
        {
            var alarmDetails = ParseAlarmRecord(rawRecord);
            var timeRegisterTop = Convert.ToInt16(alarmDetails[(int)AlarmRecords.TimeOfAlarmGenerationTop]);
            var timeRegisterBottom = Convert.ToInt16(alarmDetails[(int)AlarmRecords.TimeOfAlarmGenerationLow]);
            
            SavedAlarmCount = Convert.ToInt16(alarmDetails[(int)AlarmRecords.LogNumber]);
            
            var record = Localization.GetLocalizedValue("SetTemperature") + Space + Space + alarmDetails[(int)AlarmRecords.TMPSP] + "°C \r\n" +
                         Localization.GetLocalizedValue("AlarmTemperature") + Space + Space + alarmDetails[(int)AlarmRecords.TMPPV] + "°C \r\n" +
                         Localization.GetLocalizedValue("ReturnTemperature") + Space + Space + alarmDetails[(int)AlarmRecords.ReturnTemperature] + "°C \r\n" +
                         Localization.GetLocalizedValue("Ambient temperature") + Space + Space + alarmDetails[(int)AlarmRecords.AmbientTemperature] + "°C \r\n" +
                         Localization.GetLocalizedValue("Flow rate") + Space + Space + alarmDetails[(int)AlarmRecords.FlowRate] + "L/min \r\n";
            // The conductivity line appears only when DiSensor is set, so the line count of
            // DetailedContent depends on it.
            if (DiSensor)
            {
                record += Localization.GetLocalizedValue("Electrical conductivity") + Space + Space + alarmDetails[(int)AlarmRecords.Di] + "µS/cm \r\n";
            }
            record +=   Localization.GetLocalizedValue("DischargePressure") + Space + Space + alarmDetails[(int)AlarmRecords.DischargePressure] + "MPa \r\n" +
                        Localization.GetLocalizedValue("CompressorHighPressure") + Space + Space + alarmDetails[(int)AlarmRecords.CompressorHighPressure] + "MPa \r\n" +
                        Localization.GetLocalizedValue("CompressorLowPressure") + Space + Space + alarmDetails[(int)AlarmRecords.CompressorLowPressure] + "MPa \r\n" +
                        Localization.GetLocalizedValue("Compressor") + Space + Space + Localization.GetLocalizedValue("ReturnTemperature") + Space + Space + alarmDetails[(int)AlarmRecords.CompressorReturnTemperature] + "°C \r\n" +
                        Localization.GetLocalizedValue("FanControlVolume") + Space + Space + alarmDetails[(int)AlarmRecords.FanControlVolume] + "\r\n" +
                        Localization.GetLocalizedValue("AlarmSubCode") + Space + Space + alarmDetails[(int)AlarmRecords.AlarmCode1];

            // The hours shown are the two time registers combined by
            // OperationTimes.GetTimeFromTwoRegisters and divided by 3600. The alarm code is
            // NumberCode plus one, left-padded to two digits, so NumberCode 4 shows as Alarm 05.
            // Number is SelectedAlarm plus one, using whatever SelectedAlarm holds at this point.
            Records.Add(new AlarmRecord
            {
                ContentOverview = Localization.GetLocalizedWord("Time") + ": "+ (OperationTimes.GetTimeFromTwoRegisters(timeRegisterBottom, timeRegisterTop) / SecondsPerHour).ToString() + Space + Localization.GetLocalizedWord("hours") + Space + Space + Localization.GetLocalizedWord("Alarm") + Space + (Convert.ToInt16(alarmDetails[(int)AlarmRecords.NumberCode]) + 1).ToString().PadLeft(2, '0'),
                Number = SelectedAlarm + 1,
                DetailedContent = record,
                Code = Convert.ToInt16(alarmDetails[(int)AlarmRecords.NumberCode]) + 1
            });
        }
        /// <summary>
        /// The setter re-evaluates even when the string is unchanged. EvaluateAlarms runs while
        /// AlarmTable still holds the previous state, so a repeated string yields no new alarms.
        /// </summary>
        public string RawAlarms
        {
            get
            {
                return rawAlarms;
            }
            set
            {
                if (rawAlarms != value)
                {
                    rawAlarms = value;
                }
                AlarmTable = EvaluateAlarms(rawAlarms);
            }
        }
        /// <summary>
        /// Returns the current table and rebuilds NewAlarmTable and both occurrence flags along the
        /// way. Example: a bit that was clear before and is set now makes NewAlarmTable at that
        /// index true, while a bit set both times stays false. The extracted table needs at least
        /// 32 entries.
        /// </summary>
        public bool[] EvaluateAlarms(string rawAlarms)
        {
            var currentAlarmTable = Helpers.ExtractTruthTable(rawAlarms);
            Array.Clear(NewAlarmTable, 0, 32);
            NewAlarmOccured = false;
            // Set to true while any bit is set.
            AlarmOccured = currentAlarmTable.Contains(true);
            for (int i = 0; i < 32; i++)
            {
                NewAlarmTable[i] = currentAlarmTable[i] && !AlarmTable[i];
            }
            if (NewAlarmTable.Contains(true))
            {
                NewAlarmOccured = true;
            }
            return currentAlarmTable;
        }

        /// <summary>
        /// True only when an alarm raised in the latest evaluation is also flagged as stopping. An
        /// alarm that was already active before does not count again.
        /// </summary>
        public bool ChillerMustStop
        {
            get
            {
                for (int i = 0; i < NewAlarmTable.Count(); i++)
                {
                    if (NewAlarmTable[i] && AlarmsStoppingOperation[i])
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Reads the four characters starting at index 2 as a signed 16-bit hex number. For
        /// example, "000A" there sets SelectedAlarm to 10.
        /// </summary>
        public void ParseSelectedAlarm(string rawSelectedAlarm)
        {
            SelectedAlarm = Convert.ToInt16(rawSelectedAlarm.Substring(2, 4), 16);
        }
        /// <summary>
        /// Converts each of the first 26 registers from hex to a signed 16-bit value and divides it
        /// by the field's divisor, using invariant culture so the decimal mark stays a point.
        /// Examples: TMPSP "09C4" gives 2500 / 100 = "25.0", "FF9C" gives -1.0, and
        /// DischargePressure "01F4" gives "0.50". The response must split into at least 26
        /// registers.
        /// </summary>
        private string[] ParseAlarmRecord(string response)
        {
            string[] parsedAlarmRecord = new string[AlarmRecordSize];
            string[] rawRegisters = Helpers.SplitRegisters(response);

            for (int i = 0; i < AlarmRecordSize; i++)
            {
                if (AlarmRecordDivisor[(AlarmRecords)i] == 100 || AlarmRecordDivisor[(AlarmRecords)i] == 10)
                {
                    parsedAlarmRecord[i] = (Convert.ToDouble(Convert.ToInt16(rawRegisters[i], 16)) / AlarmRecordDivisor[(AlarmRecords)i]).ToString("F1", CultureInfo.InvariantCulture);
                }
                else if (AlarmRecordDivisor[(AlarmRecords)i] == 1000)
                {
                    parsedAlarmRecord[i] = (Convert.ToDouble(Convert.ToInt16(rawRegisters[i], 16)) / AlarmRecordDivisor[(AlarmRecords)i]).ToString("F2", CultureInfo.InvariantCulture);
                }
                else
                    parsedAlarmRecord[i] = (Convert.ToDouble(Convert.ToInt16(rawRegisters[i], 16)) / AlarmRecordDivisor[(AlarmRecords)i]).ToString(CultureInfo.InvariantCulture);
            }
            return parsedAlarmRecord;
        }
        public int SavedAlarmCount { get; private set; }
        /// <summary>
        /// Flags from the first setting register fill the positions for alarms 1 to 16, and flags
        /// from the second follow for alarms 17 to 32.
        /// </summary>
        public void UpdateAlarmConfiguration(string[] ReadSettings)
        {
            var stoppingAlarms1To16 = Helpers.RegisterToTruthTable(ReadSettings[(int)SettingConstants.Setting.CriticalAlarmBehaviour1To16]);
            var stoppingAlarms17To32 = Helpers.RegisterToTruthTable(ReadSettings[(int)SettingConstants.Setting.CriticalAlarmBehaviour17To32]);
            AlarmsStoppingOperation = stoppingAlarms1To16.Concat(stoppingAlarms17To32).ToArray();
        }
    }
}

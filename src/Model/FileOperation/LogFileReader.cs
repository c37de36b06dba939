/*
 * Reads the dump written by LogFileWriter on a BackgroundWorker and publishes the rows between two
 * timestamps as a ProcessDataContainer in CurrentData. GetData starts a fetch or, while one runs,
 * stores the range in minMax; OnDataFetched then starts another run with it, and only a run with
 * nothing pending disposes the worker and raises DataFetched. Requested spans of 4096 samples or
 * more are averaged down to at most 4096 points using the per-bucket counts in containerWeights.
 * The di and noZ flags choose which columns are read and must match the writer's header.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using HRR.Model.Chiller;

namespace HRR.Model.FileOperation
{
    internal class LogFileReader
    {
        private ProcessDataContainer currentData;
        /// <summary>
        /// Set once by the constructor; they decide which of columns 5 to 7 AddDataSet parses and
        /// which series ApplyWeights keeps.
        /// </summary>
        private bool diType;
        private bool noZType;
        
        public const char Separator = ';';
        /// <summary>
        /// Column indices follow the writer's order, in which outlet temperature comes before inlet
        /// temperature.
        /// </summary>
        public const int DumpedDataTypes = 8;
        public const int SetTemperatureIndex = 1;
        public const int HeatLoadIndex = 6;
        public const int DiIndex = 7;
        public const int FlowRateIndex = 5;
        public const int InletTemperatureIndex = 3;
        public const int OutletPressureIndex = 4;
        public const int OutletTemperatureIndex = 2;
        public const int TimeIndex = 0;
        /// <summary>
        /// Matches the four lines WriteHeader writes: start time, header information, an empty line
        /// and the column titles, so the header information must fit on one line.
        /// </summary>
        private const int HeaderLineCount = 4;
        private const int AveragedDumpedDataLength = 4096;

        public BackgroundWorker DataFetcher { get; set; }
        /// <summary>
        /// Assigned on the worker thread by FetchData; replacing a container disposes the old one's
        /// Table, so holders of the earlier container must not use its Table afterwards.
        /// </summary>
        public ProcessDataContainer CurrentData
        {
            get
            {
                return currentData;
            }
            private set
            {
                if (currentData != null)
                {
                    currentData.Table.Dispose();
                }
                currentData = value;
            }
        }

        /// <summary>
        /// Rows per output point: AddDataSet adds row k to bucket k mod 4096, so 10000 rows give 3
        /// rows to each of buckets 0 to 1807 and 2 to the rest, summing to 10000.
        /// </summary>
        private readonly double[] containerWeights = new double[AveragedDumpedDataLength];

        private FileStream readFileStream;
        private int dataPointer;
        private string[] dataSet;
        private int samples;
        private int minimum;
        private int maximum;
        private int[] minMax;

        /// <summary>
        /// One list per column, recreated by each fetch and kept at equal length; columns the file
        /// lacks hold NaN.
        /// </summary>
        private List<double> time;
        private List<double> setTemperature;
        private List<double> inletTemperature;
        private List<double> outletTemperature;
        private List<double> pressure;
        private List<double> flowRate;
        private List<double> di;
        private List<double> heatLoad;

        public event EventHandler DataFetched;

        public LogFileReader(bool di, bool noZ)
        {
            this.diType = di;
            this.noZType = noZ;
        }

        public void OpenDumpFile(string fileName)
        {
            try
            {
                readFileStream = new FileStream(LogFileWriter.GetFilePath(fileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch
            {
                //Do Nothing
            }
        }

        public void CleanUp(bool keepFile = false)
        {
            try
            {
                if (readFileStream != null)
                {
                    readFileStream.Close();
                }
            }
            catch
            {
             //Ignore   
            }
        }

        /// <summary>
        /// A non-null DataFetcher means a fetch is running; only the latest range is then kept, so
        /// GetData(0,100) followed by (50,200) and (10,20) during that run leads to one more run,
        /// for (10,20).
        /// </summary>
        public void GetData(int minimum, int maximum)
        {
            if (DataFetcher != null)
            {
                minMax = new[] { minimum, maximum };
            }
            else
            {
                this.minimum = minimum;
                this.maximum = maximum;
                InitiateBackgroundThread();
            }
        }

        /// <summary>
        /// Averages consecutive runs of rows: point n consumes the next containerWeights[n] rows,
        /// so with the 10000-row weights the first 1808 points each average three rows and the rest
        /// two. Flow rate, heat load and DI are averaged only when their flags are set and are NaN
        /// otherwise.
        /// </summary>
        private ProcessDataContainer ApplyWeights()
        {
            ProcessDataContainer container = new ProcessDataContainer();

            List<double> tempTime = new List<double>(AveragedDumpedDataLength);
            List<double> tempSetTemperature = new List<double>(AveragedDumpedDataLength);
            List<double> tempInletTemperature = new List<double>(AveragedDumpedDataLength);
            List<double> tempOutletTemperature = new List<double>(AveragedDumpedDataLength);
            List<double> tempPressure = new List<double>(AveragedDumpedDataLength);
            List<double> tempFlowRate = new List<double>(AveragedDumpedDataLength);
            List<double> tempDi = new List<double>(AveragedDumpedDataLength);
            List<double> tempHeatLoad = new List<double>(AveragedDumpedDataLength);

            int positionInWeights = 0;
            int position = 0;

            while (position < time.Count)
            {
                tempTime.Add(time[position]);
                tempSetTemperature.Add(setTemperature[position]);
                tempOutletTemperature.Add(outletTemperature[position]);
                tempInletTemperature.Add(inletTemperature[position]);
                if (noZType)
                {
                    tempFlowRate.Add(flowRate[position]);
                    tempHeatLoad.Add(heatLoad[position]);
                }
                tempPressure.Add(pressure[position]);
                if (diType)
                {
                    tempDi.Add(di[position]);
                }

                // The run's first row was added above, so this adds rows position+1 to
                // position+weight-1 before the sums are divided by the weight.
                for (int i = position + 1; i < position + containerWeights[positionInWeights]; i++)
                {
                    tempTime[positionInWeights] += time[i];
                    tempSetTemperature[positionInWeights] += setTemperature[i];
                    tempOutletTemperature[positionInWeights] += outletTemperature[i];
                    tempInletTemperature[positionInWeights] += inletTemperature[i];
                    tempPressure[positionInWeights] += pressure[i];
                    if (noZType)
                    {
                        tempFlowRate[positionInWeights] += flowRate[i];
                        tempHeatLoad[positionInWeights] += heatLoad[i];
                    }

                    if (diType)
                    {
                        tempDi[positionInWeights] += di[i];
                    }
                }

                tempTime[positionInWeights] /= containerWeights[positionInWeights];
                tempOutletTemperature[positionInWeights] /= containerWeights[positionInWeights];
                tempInletTemperature[positionInWeights] /= containerWeights[positionInWeights];
                tempPressure[positionInWeights] /= containerWeights[positionInWeights];
                if (noZType)
                {
                    tempFlowRate[positionInWeights] /= containerWeights[positionInWeights];
                    tempHeatLoad[positionInWeights] /= containerWeights[positionInWeights];
                }
                tempSetTemperature[positionInWeights] /= containerWeights[positionInWeights];
                if (diType)
                {
                    tempDi[positionInWeights] /= containerWeights[positionInWeights];
                }


                positionInWeights++;
                if (positionInWeights == AveragedDumpedDataLength) break;

                position += (int)containerWeights[positionInWeights - 1];
            }

            for (int i = 0; i < tempTime.Count; i++)
            {
                container.AddPoints(tempTime[i], tempSetTemperature[i], tempInletTemperature[i], tempOutletTemperature[i], tempPressure[i],
                    noZType ? tempFlowRate[i] : double.NaN, noZType ? tempHeatLoad[i] : double.NaN, diType ? tempDi[i] : double.NaN, true);
            }

            tempTime.Clear();
            tempSetTemperature.Clear();
            tempOutletTemperature.Clear();
            tempInletTemperature.Clear();
            tempPressure.Clear();
            tempFlowRate.Clear();
            tempHeatLoad.Clear();
            tempDi.Clear();

            return container;
        }

        /// <summary>
        /// The first field must be an integer string; Convert.ToInt32 throws on a decimal such as
        /// "12.5".
        /// </summary>
        private int ExtractTime(string data)
        {
            return Convert.ToInt32(data.Substring(0, data.IndexOf(Separator)));
        }

        /// <summary>
        /// Each call appends to all eight lists, using NaN for absent columns, so FetchData can
        /// index them with one counter; dataPointer cycles from 0 to 4095 to spread rows over the
        /// weight buckets.
        /// </summary>
        private void AddDataSet(string data)
        {
            dataSet = data.Split(Separator);

            containerWeights[dataPointer]++;

            time.Add(Convert.ToDouble(dataSet[TimeIndex], CultureInfo.InvariantCulture));
            outletTemperature.Add(Convert.ToDouble(dataSet[OutletTemperatureIndex], CultureInfo.InvariantCulture));
            inletTemperature.Add(Convert.ToDouble(dataSet[InletTemperatureIndex], CultureInfo.InvariantCulture));
            setTemperature.Add(Convert.ToDouble(dataSet[SetTemperatureIndex], CultureInfo.InvariantCulture));
            pressure.Add(Convert.ToDouble(dataSet[OutletPressureIndex], CultureInfo.InvariantCulture));

            if (noZType)
            {
                flowRate.Add(Convert.ToDouble(dataSet[FlowRateIndex], CultureInfo.InvariantCulture));
                heatLoad.Add(Convert.ToDouble(dataSet[HeatLoadIndex], CultureInfo.InvariantCulture));
            }
            else
            {
                flowRate.Add(double.NaN);
                heatLoad.Add(double.NaN);
            }

            if (diType)
            {
                // Without flow and heat load the writer puts DI in the flow rate's column.
                di.Add(Convert.ToDouble(dataSet[noZType ? DiIndex : FlowRateIndex], CultureInfo.InvariantCulture));
            }
            else
            {
                di.Add(double.NaN);
            }

            dataPointer++;
            if (dataPointer == AveragedDumpedDataLength)
            {
                dataPointer = 0;
            }
        }

        /// <summary>
        /// CurrentData from the finished run is already set even when a pending range starts
        /// another run, but DataFetched is raised only once no range is pending.
        /// </summary>
        private void OnDataFetched(object sender, RunWorkerCompletedEventArgs e)
        {
            if (minMax != null)
            {
                minimum = minMax[0];
                maximum = minMax[1];
                minMax = null;
                InitiateBackgroundThread();
            }
            else
            {
                CleanBackgroundThread();
                DataFetched?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Creates a new worker for each run; FetchData reads the minimum and maximum fields, so
        /// they must be set before this call.
        /// </summary>
        private void InitiateBackgroundThread()
        {
            DataFetcher = new BackgroundWorker();
            DataFetcher.DoWork += FetchData;
            DataFetcher.RunWorkerCompleted += OnDataFetched;
            DataFetcher.RunWorkerAsync();
        }

        private void CleanBackgroundThread()
        {
            DataFetcher.DoWork -= FetchData;
            DataFetcher.RunWorkerCompleted -= OnDataFetched;
            DataFetcher.Dispose();
            DataFetcher = null;
        }

        private void FetchData(object sender, DoWorkEventArgs e)
        {

            // samples is the requested span, not the number of rows found; it sets the list
            // capacity and decides whether ApplyWeights runs.
            samples = maximum - minimum;
            // LogFileWriter.FileName is set by the writer's constructor, so a writer must exist
            // first; if opening fails, readFileStream keeps its earlier value.
            OpenDumpFile(LogFileWriter.FileName);

            var reader = new StreamReader(readFileStream, Encoding.Default);

            dataPointer = 0;
            // Counts restart at zero for each run, so the weights reflect only this range.
            containerWeights.Populate(0);
            time = new List<double>(samples);
            setTemperature = new List<double>(samples);
            inletTemperature = new List<double>(samples);
            outletTemperature = new List<double>(samples);
            pressure = new List<double>(samples);
            flowRate = new List<double>(samples);
            di = new List<double>(samples);
            heatLoad = new List<double>(samples);

            SkipHeader(reader);

            string line;
            //Skip lines until user entered start time
            for (var i = 0; i < minimum; i++)
            {
                line = reader.ReadLine();
                if (line == null) break;
                var timestamp = ExtractTime(line);
                if (timestamp >= minimum-1) break;
            }

            try
            {
                // Keeps at most maximum-minimum rows and stops at end of file or at the first
                // timestamp above maximum, a row equal to maximum being kept; any exception ends
                // reading with the rows kept so far.
                for (var i = minimum; i < maximum; i++)
                {
                    line = reader.ReadLine();
                    if (line == null) break;
                    var timestamp = ExtractTime(line);
                    if (timestamp > maximum) break;
                    AddDataSet(line);
                }
            }
            catch
            {
                // Do Nothing
            }

            readFileStream.Dispose();
            reader.Dispose();
            // The test uses the requested span, so a wide range that yields few rows still goes
            // through ApplyWeights.
            if (samples < AveragedDumpedDataLength)
            {
                ProcessDataContainer container = new ProcessDataContainer();
                for (int i = 0; i < time.Count; i++)
                {
                    container.AddPoints(time[i], setTemperature[i], inletTemperature[i], outletTemperature[i], pressure[i], flowRate[i], heatLoad[i], di[i], true);
                }
                CurrentData = container;
            }
            else
            {

                CurrentData = ApplyWeights();
            }
        }

        private void SkipHeader(StreamReader streamReader)
        {
            for (var i = 0; i < HeaderLineCount; i++)
            {
                streamReader.ReadLine();
            }
        }
    }
}

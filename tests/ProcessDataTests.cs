/*
 * Checks ProcessData and its log files. Raw register strings are scaled into named values, and
 * each sample dumped to the file reads back through LogFileReader as the live table holds it. A
 * time reset restarts the log with a matching header, long ranges come back averaged, and file
 * errors reach the caller. The heat load formula is checked as well. Samples are runs of
 * four-digit hex registers, and moving ProcessData.StartTime back gives each sample its own time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HRR.Model;
using HRR.Model.Chiller;
using HRR.Model.FileOperation;
using Xunit;
using Type = HRR.Model.Chiller.Type;

namespace HRR.Tests
{
    /// <summary>
    /// ProcessData, LogFileWriter and Type share static state (start time, dump file name, setting
    /// limits), so these classes run one at a time. The dump file lands beside the program's
    /// assembly, where LogFileWriter puts it; each test deletes it again.
    /// </summary>
    [Collection("Model statics")]
    public class ProcessDataTests : IDisposable
    {
        /// <summary>
        /// Writes each value as four hex digits; a negative short comes out as its 16-bit two's
        /// complement.
        /// </summary>
        private static string Registers(params short[] values) => string.Concat(values.Select(v => v.ToString("X4")));

        // Registers 0 (PT1, outlet), 5 (TH1, inlet), 9 (discharge pressure), 12 (DI), 13 (flow), 14 (CT).
        private static string Sample(short outlet, short inlet, short pressure, short di, short flow) =>
            Registers(outlet, 0, 0, 0, 0, inlet, 0, 0, 0, pressure, 0, 0, di, flow, 1234);

        /// <summary>
        /// GetData reports completion through DataFetched, so the test waits up to 20 seconds for
        /// that event; the flags tell the reader about the DI column and the Z option.
        /// </summary>
        private static ProcessDataContainer Read(bool di, bool noZ, int minimum, int maximum)
        {
            var reader = new LogFileReader(di, noZ);
            var fetched = new ManualResetEventSlim();
            reader.DataFetched += (s, e) => fetched.Set();
            reader.GetData(minimum, maximum);
            Assert.True(fetched.Wait(20000));
            return reader.CurrentData;
        }

        /// <summary>
        /// Drops the first column and rounds the rest to two decimals, so values written as text
        /// and parsed back compare equal.
        /// </summary>
        private static double[] Values(System.Data.DataRow row) => row.ItemArray.Skip(1).Select(v => Math.Round((double)v, 2)).ToArray();

        public void Dispose()
        {
            // Deletes every file ending in CRASHES.csv in the folder of the log path, whichever
            // test made it.
            foreach (var path in Directory.GetFiles(Path.GetDirectoryName(LogFileWriter.GetFilePath("")), "*CRASHES.csv"))
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DumpLogReadsBackTheValuesOfTheLiveTablePerTime()
        {
            // This type and the one in the next test differ only in the last digit, which the test
            // names tie to the Z option; the reader gets the flags the type derives from it.
            var type = new Type { RawChillerType = "000C04C800010000" };
            var data = new ProcessData(type, new Settings { SetTemperature = "20.0" }) { DiValue = "1.5" };
            for (short t = 0; t < 5; t++)
            {
                // Moving StartTime back by t + 0.5 seconds gives elapsed times of about 0.5 to
                // 4.5, so no two samples share a time.
                ProcessData.StartTime = DateTime.Now.AddSeconds(-t - 0.5);
                // Outlet rises by 10 and inlet and flow by 1 per sample, so each row differs from
                // the others.
                data.RawProcessData = Sample((short)(1800 + 10 * t), (short)(2300 + t), 350, 15, (short)(200 + t));
            }

            var read = Read(type.DiSensor, type.NotZorZ1Type, 0, 5);
            // CleanUp runs before the asserts, so it still runs when one of them fails.
            data.LogFileWriter.CleanUp();

            // Times must match exactly, values to two decimals.
            Assert.Equal(data.LiveData.Time, read.Time);
            for (int row = 0; row < read.Table.Rows.Count; row++)
            {
                Assert.Equal(Values(data.LiveData.Table.Rows[row]), Values(read.Table.Rows[row]));
            }
        }

        [Fact]
        public void DumpLogOfADiUnitWithTheZOptionReadsBackItsDi()
        {
            var type = new Type { RawChillerType = "000C04C800010001" };
            var data = new ProcessData(type, new Settings { SetTemperature = "20.0" }) { DiValue = "1.5" };
            data.RawProcessData = Sample(1800, 2300, 350, 15, 200);

            var read = Read(type.DiSensor, type.NotZorZ1Type, 0, 1);
            data.LogFileWriter.CleanUp();

            // With a DI sensor and the Z option, the Di column carries the DiValue of 1.5 set on
            // ProcessData.
            Assert.Equal(1.5, read.Table.Rows[0]["Di"]);
        }

        [Fact]
        public void ResetTimeStartsTheLiveTimesAgainAndWritesAHeaderWithOneTitlePerColumn()
        {
            var data = new ProcessData(new Type { RawChillerType = "000C04C800010000" }, new Settings { SetTemperature = "20.0" }) { DiValue = "1.5" };
            data.RawProcessData = Sample(1800, 2300, 350, 15, 200);
            // As the reset-time command does it.
            data.LogFileWriter.ResetFile();
            data.Reset();
            data.LiveData.Reset();
            // This sample, taken after the reset, is written under the new header.
            data.RawProcessData = Sample(1800, 2300, 350, 15, 200);

            string[] lines;
            // Opened with FileShare.ReadWrite, so it can be read while the writer still holds the
            // file.
            using (var reader = new StreamReader(new FileStream(LogFileWriter.GetFilePath(LogFileWriter.FileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                lines = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            }
            data.LogFileWriter.CleanUp();

            // lines[3] is taken as the header and lines[4] as the sample after it; equal field
            // counts mean one title per column.
            Assert.Equal(lines[4].Split(';').Length, lines[3].Split(';').Length);
            // After the reset the live times restart, so only the new sample at time 0 remains.
            Assert.Equal(new[] { 0.0 }, data.LiveData.Time);
        }

        [Fact]
        public void RangeOfMoreThan4096SamplesComesBackAveragedInto4096Points()
        {
            var writer = new LogFileWriter();
            // The flags false and true match those given to the reader below, so the columns line
            // up.
            writer.WriteHeader("", "", false, true);
            for (int t = 0; t < 4100; t++)
            {
                // 4100 samples with the times 0 to 4099, all with the same values.
                writer.DumpData(t, 20, 23, 18, 0.35, 20, 3.5);
            }

            var time = Read(false, true, 0, 4100).Time;
            writer.CleanUp();

            // 4100 samples fit into 4096 points as follows: pairs 0 and 1 to 6 and 7 average to
            // 0.5, 2.5, 4.5 and 6.5, then each sample from 8 on is its own point, so 4 + 4092 =
            // 4096 and the last is 4099.
            Assert.Equal(4096, time.Count);
            Assert.Equal(new[] { 0.5, 2.5, 4.5, 6.5, 8, 9 }, time.Take(6));
            Assert.Equal(4099, time.Last());
        }

        [Fact]
        public void SavingTheLogToAPathThatCannotBeMadeFailsToTheCaller()
        {
            var writer = new LogFileWriter();
            var notAFolder = Path.GetTempFileName();

            // SaveFile must let the IOException from a path under a file reach the caller.
            var error = Record.Exception(() => LogFileWriter.SaveFile(Path.Combine(notAFolder, "log.csv")));
            writer.CleanUp();
            File.Delete(notAFolder);

            Assert.IsAssignableFrom<IOException>(error);
        }

        [Fact]
        public void RegistersAreScaledByTheirDivisorAndOnlyTheFirstOutOfRangeMeansPowerOff()
        {
            // With default Type and Settings, 1850, 2340 and 205 are divided by 10, 352 by 1000,
            // DI 150 stays as it is, and 1234 shows as 12.3.
            var data = new ProcessData(new Type(), new Settings());

            data.RawProcessData = Sample(1850, 2340, 352, 150, 205);
            Assert.Equal(new[] { "18.5", "23.4", "0.35", "150", "20.5", "12.3" },
                new[] { "PT1", "TH1", "DischargePressure", "DI", "DischargeFlowRate", "CT" }.Select(name => data[name]));
            Assert.False(data.PowerOffIndication);

            // 10100 in the first register, PT1, is out of range, so power-off is set and the five
            // values read as zeros in their formats.
            data.RawProcessData = Sample(10100, 2340, 352, 150, 205);
            Assert.True(data.PowerOffIndication);
            Assert.Equal(new[] { "0.0", "0.0", "0.00", "0", "0.0" },
                new[] { "PT1", "TH1", "DischargePressure", "DI", "DischargeFlowRate" }.Select(name => data[name]));
            data.LogFileWriter.CleanUp();
        }

        [Fact]
        public void HeatLoadUsesTheInletTablesAndIsZeroOutside5To45Degrees()
        {
            // The expected value is the formula written out: density 998.2 and specific heat 4183
            // for the inlet, flow 10, difference 22.0 - 17.0 = 5, divided by 60000 and 1000.
            Assert.Equal(998.2 * 10 * 4183 * 5 / 60000 / 1000, HeatLoadCalculator.CalculateHeatLoad("22.0", "17.0", "10.0"), 6);
            // An inlet of 45.5 lies outside 5 to 45, so the load is 0.
            Assert.Equal(0, HeatLoadCalculator.CalculateHeatLoad("45.5", "40.0", "10.0"));
        }
    }
}

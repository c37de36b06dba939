/*
 * Writes sampled process values to a hidden semicolon-separated dump file next to the executable,
 * the file LogFileReader reads back. The name chosen at construction goes into the static
 * FileName, which SaveFile and the reader use, so a newer writer replaces it for all of them.
 * WriteHeader must be called before DumpData, because it sets noZType, which decides whether flow
 * rate and heat load are written. CleanUp stops further writes and, unless keepFile is set,
 * deletes every *CRASHES.csv file in that directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace HRR.Model.FileOperation
{
    public class LogFileWriter: IDisposable
    {
        private const string dumpFileName = "DUMP_DONOTOPEN_OTHERWISEAPPCRASHES.csv";
        private const string HeaderTextDate = "Start Time:;;";
        public static string FileName;

        private bool noZType; 
        private bool shutDown;
        private FileStream writeFileStream;
        private StreamWriter streamWriter;
        private string headerTableTitles = "Time [s];Set Temperature[deg C]; Outlet Temperature [deg C];Inlet Temperature [deg C];Outlet Pressure [MPa]";

        public LogFileWriter()
        {
            FileName = CreateDumpFile(dumpFileName);
        }

        /// <summary>
        /// Copies the dump and unhides the copy. Failures are thrown to the caller.
        /// </summary>
        public static void SaveFile(string filePath)
        {
            try
            {
                File.Copy(GetFilePath(FileName), filePath , true);
                var attributes = File.GetAttributes(filePath);
                // File.Copy overwrites filePath if it exists; the Hidden attribute is then cleared
                // on the copy only.
                attributes = RemoveAttribute(attributes, FileAttributes.Hidden);
                File.SetAttributes(filePath, attributes);
            }
            catch
            {
                throw;
            }
        }

        public static string GetFilePath(string fileName)
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + '\\' + fileName;
        }

        public void Dispose()
        {
            try
            {
                writeFileStream.Dispose();
                streamWriter.Dispose();
            }
            catch
            {
               //Do Nothing
            }
        }

        /// <summary>
        /// Header columns must match the fields DumpData writes.
        /// </summary>
        public void WriteHeader(string time, string fileHeaderInformation, bool diSensor, bool notZorZ1Type)
        {
            noZType = notZorZ1Type;
            string titles = headerTableTitles;
            if (notZorZ1Type)
            {
                titles += ";Flow Rate [L/min]; ESTIMATED Heat Load [kW]";
            }

            if (diSensor)
            {
                titles += ";DI [microSiemens/cm]";
            }

            WriteLine(HeaderTextDate + time);
            WriteLine(fileHeaderInformation);

            WriteLine("");
            WriteLine(titles);
        }

        public void ResetFile()
        {
            try
            {
                // Drops the whole content, header included, so the reader's four-line header skip
                // holds only after WriteHeader runs again; errors are ignored.
                writeFileStream.SetLength(0);
                writeFileStream.Flush();
            }
            catch
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Columns come out as time, set, outlet, inlet and pressure, outlet before inlet unlike
        /// the parameters; invariant culture keeps '.' as the decimal mark for the reader. Example:
        /// 12, 20, inlet 19.8, outlet 21.46, pressure 0.347 write "12;20.0;21.5;19.8;0.35".
        /// </summary>
        public void DumpData(double time, double setTemperature, double inletTemperature, double outletTemperature, double outletPressure, double flowRate, double heatLoad, double? di = null)
        {
            string logEntry = time.ToString(CultureInfo.InvariantCulture) + ";" +
                              setTemperature.ToString("F1", CultureInfo.InvariantCulture) + ";" +
                              outletTemperature.ToString("F1", CultureInfo.InvariantCulture) + ";" +
                              inletTemperature.ToString("F1", CultureInfo.InvariantCulture) + ";" +
                              outletPressure.ToString("F2", CultureInfo.InvariantCulture);

            if (noZType)
            {
                logEntry = logEntry + ";" +
                              flowRate.ToString("F1", CultureInfo.InvariantCulture) + ";" +
                              heatLoad.ToString("F2", CultureInfo.InvariantCulture);
            }

            // DI is appended whenever a value is passed, whatever diSensor flag was given to
            // WriteHeader, so callers must keep the two in step.
            if (di != null)
            {
                logEntry = logEntry + ";" +
                           ((double) di).ToString("F1", CultureInfo.InvariantCulture);
            }

            // After CleanUp has closed the writer, entries are dropped instead of written.
            if (!shutDown)
            {
                streamWriter.WriteLine(logEntry);
            }
        }

        public void CleanUp(bool keepFile = false)
        {
            if (streamWriter != null)
            {
                // shutDown is set before the writer is closed, so that DumpData skips the closed
                // writer.
                shutDown = true;
                streamWriter.Close();
            }

            try
            {
                var curDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + '\\';
                // Matches the dump and its retry-prefixed names; GetFiles returns full paths, so
                // Path.Combine yields filepath unchanged.
                var filePaths = Directory.GetFiles(curDir, "*CRASHES.csv");
                if (!keepFile)
                {
                    foreach (var filepath in filePaths)
                    {
                        File.Delete(Path.Combine(curDir, filepath));
                    }
                }
            }
            catch
            {
                // Ignore
            }
        }

        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// If the file is locked, "1" is prefixed and creation retried. Example: "1DUMP…", then
        /// "11DUMP…". After ten failed names the last error is thrown.
        /// </summary>
        private string CreateDumpFile(string fileName)
        {
            Exception exception;
            var retryPrefix = 1;
            var tries = 0;
            do
            {
                exception = null;
                try
                {
                    // FileMode.Create truncates an existing file of the same name; FileShare.Read
                    // lets the reader open it while writing goes on.
                    writeFileStream = new FileStream(GetFilePath(fileName), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    streamWriter = new StreamWriter(writeFileStream) { AutoFlush = true };
                    // The dump is marked Hidden; SaveFile clears that attribute on its copy.
                    File.SetAttributes(GetFilePath(fileName), File.GetAttributes(GetFilePath(fileName)) | FileAttributes.Hidden);
                    return fileName;
                }
                catch (Exception e)
                {
                    exception = e;
                    fileName = retryPrefix.ToString() + fileName;
                }
            } while (exception != null && ++tries < 10);
            throw exception;
        }

        private void WriteLine(string line)
        {
            if (streamWriter != null && streamWriter.BaseStream != null)
            {
                streamWriter.WriteLine(line);
            }
        }
    }
}

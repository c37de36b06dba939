/*
 * Writes a semicolon-separated communication log: the constructor creates or truncates the file
 * and writes the header and the column titles, then each Log call appends one line.
 */
using System;
using System.IO;

namespace HRR.Model.FileOperation
{
    public class CommunicationLogFileWriter : IDisposable
    {
        private FileStream writeFileStream;
        public StreamWriter streamWriter;

        public CommunicationLogFileWriter(string path, string header)
        {
            try
            {
                // FileShare.Read lets other processes read the log while it is open, and AutoFlush
                // puts each line on disk right away; errors are logged, then rethrown to the
                // caller.
                writeFileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                streamWriter = new StreamWriter(writeFileStream) { AutoFlush = true };
                streamWriter.Write(header);
                streamWriter.WriteLine();
                streamWriter.WriteLine("Time [hours:minutes:seconds:milliseconds];Request;Response;Status;New Alarms");
            }
            catch (Exception exception)
            {
                Logger.Log(exception.Message);
                throw;
            }
        }

        public void Log(string time, string request, string response, string status, string newAlarms)
        {
            // Fields are joined as given, so a semicolon inside one of them shifts the columns.
            streamWriter.WriteLine(time + ";" + request + ";" + response + ";" + status + ";" + newAlarms);
        }

        public void Dispose()
        {
            try
            {
                writeFileStream.Close();
                streamWriter.Close();
            }
            catch
            {
                //Do Nothing
            }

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
    }
}

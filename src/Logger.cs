/*
 * Keeps one log file, log.txt beside the executing assembly, which is deleted and recreated empty
 * on the class's first use and then written one line at a time.
 */
using System.IO;
using System.Reflection;

namespace HRR
{
    public static class Logger
    {
        static FileStream fileStream;
        static StreamWriter streamWriter;
        #region
        /// <summary>
        /// Runs Load before the first Log or Close call, so each run of the program starts a fresh
        /// file.
        /// </summary>
        static Logger()
        {
            Load();
        }
        public static void Log(string log)
        {
            // If opening the file failed in Load, streamWriter is null and nothing is written.
            streamWriter?.WriteLine(log);
        }
        public static void Close()
        {
            try
            {
                streamWriter.Dispose();
                fileStream.Dispose();
            }
            catch { }
        }
        #endregion

        private static void Load()
        {
            var logFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\log.txt";
            try
            {
                File.Delete(logFilePath);
            }
            catch { }

            try
            {
                // FileShare.Read lets other programs read the log while it stays open here for
                // writing.
                fileStream = new FileStream(logFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                streamWriter = new StreamWriter(fileStream);
                streamWriter.AutoFlush = true;
            }
            catch { }
        }
    }
}

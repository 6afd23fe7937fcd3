using System;
using System.IO;
using DRATETIX.Portable.Common;
using PCLStorage;

namespace DRATETIX.Portable.Helpers
{
    /// <summary>
    /// Appends one line per entry to Constants.LogFileName in the local storage folder. It never
    /// throws: a failed write is dropped.
    /// </summary>
    public static class LogWriter
    {
        #region PRIVATE VARIABLES
        private static readonly object fileLock = new object();
        #endregion

        #region WriteLog
        /// <summary>
        /// Writes the entry to the log file, and also to the console when writeToConsole is true.
        /// </summary>
        public static void WriteLog(LogType logType, string source, string message, Exception ex = null, bool writeToConsole = true)
        {
            try
            {
                string entry = string.Format("{0} [{1}] {2}: {3}{4}", DateTime.Now.ToString(Constants.LogDateFormat), logType, source, message, ex == null ? string.Empty : " " + ex);
                if (writeToConsole)
                {
                    Console.WriteLine(entry);
                }
                string filePath = Path.Combine(FileSystem.Current.LocalStorage.Path, Constants.LogFileName);
                lock (fileLock)
                {
                    File.AppendAllText(filePath, entry + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}

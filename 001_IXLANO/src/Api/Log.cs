using BRIVODOR.Properties;
using IXLANO.Constants;
using IXLANO.Models.Common;
using System;
using System.IO;

namespace IXLANO.Api
{
    /// <summary>
    /// The app's log: each entry is appended to a daily file in the log folder. The folder is the
    /// one chosen in the settings, or "Logs" under the app's data folder when none is chosen.
    /// </summary>
    public static class Log
    {
        public enum LogLeval
        {
            ERROR,
            WARNING,
            INFO,
            DEBUG
        }

        /// <summary>
        /// Name of the log folder inside the folder a user picks.
        /// </summary>
        public static string folderName = "Logs";

        private static readonly object locker = new object();
        private static string logFolder = defaultLogFolder();

        private static string defaultLogFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXLANO", folderName);
        }

        /// <summary>
        /// Sets the log folder; an empty path sets the default folder.
        /// </summary>
        public static void setLogFile(string path)
        {
            lock (locker)
            {
                logFolder = string.IsNullOrWhiteSpace(path) ? defaultLogFolder() : path;
            }
        }

        /// <summary>
        /// The log folder of the settings; an empty one is first set to the default folder and saved.
        /// </summary>
        public static string checkLogfilePath()
        {
            if (string.IsNullOrWhiteSpace(Settings.Default.logFilePath))
            {
                Settings.Default.logFilePath = defaultLogFolder();
                Settings.Default.Save();
            }
            return Settings.Default.logFilePath;
        }

        /// <summary>
        /// A folder is valid when it can be created and written to.
        /// </summary>
        public static (bool isValid, string errorMsg) validateLogPath(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                string probe = Path.Combine(path, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return (true, string.Empty);
            }
            catch (Exception)
            {
                return (false, Constant.noWritePermission);
            }
        }

        /// <summary>
        /// True when the log folder exists and can be written to.
        /// </summary>
        public static bool isLogFileAccessible()
        {
            return Directory.Exists(logFolder) && validateLogPath(logFolder).isValid;
        }

        /// <summary>
        /// Appends an entry; with includeStackTrace the exception's stack trace follows the message.
        /// Logging never throws.
        /// </summary>
        public static void writeLog(string methodName, Exception ex, LogLeval level, bool includeStackTrace = false)
        {
            LogEntry entry = new LogEntry { timestamp = DateTime.Now, methodName = methodName, message = ex?.Message, level = level, exception = ex };
            try
            {
                lock (locker)
                {
                    Directory.CreateDirectory(logFolder);
                    string line = $"{entry.timestamp:yyyy-MM-dd HH:mm:ss.fff}\t{entry.level}\t{entry.methodName}\t{entry.message}";
                    if (includeStackTrace && entry.exception != null)
                    {
                        line += Environment.NewLine + entry.exception;
                    }
                    File.AppendAllText(Path.Combine(logFolder, $"IXLANO_{entry.timestamp:yyyyMMdd}.log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

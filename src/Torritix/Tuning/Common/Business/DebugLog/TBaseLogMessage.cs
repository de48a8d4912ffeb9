using System;
using System.IO;

namespace Torritix.Tuning.Common.Business.DebugLog
{
    /// <summary>
    /// The debug log. Lines are appended to the log file only while WriteToLogFile is true; the
    /// file is named by the TORRITIX_LOG_FILE environment variable, or lies under the user's
    /// application-data folder.
    /// </summary>
    public static class TBaseLogMessage
    {
        private static readonly object FLock = new object();

        /// <summary>
        /// Turns writing to the log file on or off.
        /// </summary>
        public static bool WriteToLogFile { get; set; }

        /// <summary>
        /// While true, the exception handler neither logs nor shows unhandled exceptions.
        /// </summary>
        public static bool IgornExceptionHandle { get; set; }

        /// <summary>
        /// Called when the user opens the support bundle after an exception, to count that use.
        /// </summary>
        public static Action OnOpenSupport_Usage_Statistic;

        public static string LogFilePath
        {
            get
            {
                string lPath = Environment.GetEnvironmentVariable("TORRITIX_LOG_FILE");
                if (string.IsNullOrEmpty(lPath))
                {
                    lPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torritix", "Torritix.log");
                }
                return lPath;
            }
        }

        public static void SendLog(LogCategory aCategory, string aMessage)
        {
            Write(aCategory, aMessage);
        }

        public static void EnterMethod(LogCategory aCategory, string aMethodName)
        {
            Write(aCategory, "Enter " + aMethodName);
        }

        public static void ExitMethod(LogCategory aCategory, string aMethodName)
        {
            Write(aCategory, "Exit " + aMethodName);
        }

        public static void SendException(LogCategory aCategory, Exception aEx)
        {
            SendException(aCategory, aEx.Message, aEx.StackTrace);
        }

        public static void SendException(LogCategory aCategory, string aExceptionMsg, string aExceptionCallStack)
        {
            Write(aCategory, "Exception: " + aExceptionMsg + Environment.NewLine + aExceptionCallStack);
        }

        private static void Write(LogCategory aCategory, string aText)
        {
            if (!WriteToLogFile)
            {
                return;
            }
            lock (FLock)
            {
                string lPath = LogFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(lPath)));
                File.AppendAllText(lPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, aCategory, aText, Environment.NewLine));
            }
        }
    }
}

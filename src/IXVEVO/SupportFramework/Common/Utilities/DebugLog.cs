using System;
using System.IO;
using Microsoft.Win32;
using ObvoFen.Models;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Debug log of the application: while debugging is on, each message is written as a time-stamped line
    /// to "&lt;name&gt;.log" in the temp folder. Debugging is on when Init asks for it, or when the host's
    /// HPActiveSupport key holds the value DebugLog = 1.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType
        {
            None
        }

        private static readonly object logLock = new object();
        private static string logFile;

        public static bool IsDebug { get; private set; }

        /// <summary>
        /// Names the log after the application. Unless overwriteLog is set, new lines are added to the
        /// log of earlier runs.
        /// </summary>
        public static void Init(string appName, bool forceDebug, bool overwriteLog)
        {
            logFile = Path.Combine(Path.GetTempPath(), appName + ".log");
            IsDebug = forceDebug || IsDebugSwitchOn();
            try
            {
                if (IsDebug && overwriteLog)
                {
                    File.Delete(logFile);
                }
            }
            catch (Exception)
            {
                // A log still held open elsewhere is appended to instead.
            }
        }

        public static void LogDebugMessage(string message, IndentType indentType = IndentType.None)
        {
            if (!IsDebug || logFile == null)
            {
                return;
            }

            try
            {
                lock (logLock)
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Logging never stops the application.
            }
        }

        private static bool IsDebugSwitchOn()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + @"\HPActiveSupport"))
                {
                    return key?.GetValue("DebugLog")?.ToString() == "1";
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

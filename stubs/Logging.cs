// Stand-in for the product's logging library (DM2WebLib.EvDebugDM2Wrapper, DM2WebLib.EvDebugHelper,
// DM2WebLib.Utils.LogUtil), which is not available here. It does the real work its callers rely on:
// each line at or below the level that the settings give (LogLevel) is written to the log file that
// the settings name (LogFile); errors and exceptions are always written.
using System;
using System.IO;
using System.Text;

namespace DM2WebLib
{
    public class EvDebugDM2Wrapper
    {
        public enum EvInfo
        {
            INFO_1_ERROR = 1,
            INFO_2_CALL = 2,
            INFO_4_INTERNAL = 4,
            INFO_5_LOG_LOT = 5,
            INFO_10_LOW_LOT = 10,
        }

        private static readonly object fileLock = new object();
        private readonly string appName;

        public EvDebugDM2Wrapper(string appName)
        {
            this.appName = appName;
        }

        public int GetLogLevel()
        {
            return dmConf.LogLevel;
        }

        public bool IsLOG_10
        {
            get { return GetLogLevel() >= 10; }
        }

        public bool IsLOG_WCF_DIAGNOSTIC
        {
            get { return GetLogLevel() >= 10; }
        }

        public bool IsVerbose
        {
            get { return GetLogLevel() >= 5; }
        }

        public void DebugLvl(string function, int level, string format, params object[] args)
        {
            if (level <= GetLogLevel())
            {
                Write(function, Format(format, args));
            }
        }

        public void DebugLvl(string function, int level, Exception e)
        {
            if (level <= GetLogLevel())
            {
                Write(function, e == null ? string.Empty : e.ToString());
            }
        }

        public void Debug(string function, string format, params object[] args)
        {
            DebugLvl(function, (int)EvInfo.INFO_5_LOG_LOT, format, args);
        }

        public void Error(string function, string format, params object[] args)
        {
            Write(function, "ERROR: " + Format(format, args));
        }

        public void error(string message)
        {
            Write(appName, "ERROR: " + message);
        }

        public void error(string function, string format, params object[] args)
        {
            Error(function, format, args);
        }

        public void logException(string function, Exception e)
        {
            Write(function, "EXCEPTION: " + (e == null ? string.Empty : e.ToString()));
        }

        private static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }

        private void Write(string function, string message)
        {
            string line = string.Format("{0} {1,-6} {2,-4} {3:MM/dd HH:mm:ss.fff} {4} {5} {6}",
                Environment.ProcessId, Environment.CurrentManagedThreadId, appName, DateTime.Now, function, message, Environment.NewLine);
            lock (fileLock)
            {
                File.AppendAllText(dmConf.LogFilePath, line, new UTF8Encoding(false));
            }
        }
    }

    public static class EvDebugHelper
    {
        public static EvDebugDM2Wrapper getLogger()
        {
            return Utils.LogUtil.getLogger();
        }
    }
}

namespace DM2WebLib.Utils
{
    public static class LogUtil
    {
        public const int lv1 = 1;
        public const int lv2 = 2;
        public const int lv5 = 5;
        public const int lv10 = 10;

        public static EvDebugDM2Wrapper getLogger()
        {
            return getLogger("DM2WebDB");
        }

        public static EvDebugDM2Wrapper getLogger(string appName)
        {
            return new EvDebugDM2Wrapper(appName);
        }

        /// <summary>
        /// Logs the XML form of a message object at the given level.
        /// </summary>
        public static void LogXMLObject(string function, string title, object message, int flags, int level)
        {
            EvDebugDM2Wrapper logger = getLogger();
            if (level <= logger.GetLogLevel())
            {
                logger.DebugLvl(function, level, "{0}: {1}", title, message == null ? "null" : XMLHelper.encode(message));
            }
        }
    }
}

// Stand-in for the product's configuration class DM2WebLib.dmConf, which is not available here.
// It reads the settings file DM2WebDB.settings (key=value lines, '#' starts a comment) that ships
// beside the DM2WebDB assembly; the environment variable DM2WEBDB_SETTINGS may name another copy.
// The QSDK token calls and the password decoding are local computations here: a token is the
// Base64 form of the token-info XML, and an encoded password is the Base64 form of its UTF-8 bytes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DM2WebLib
{
    public static class dmConf
    {
        public enum ErrorStatusEnum
        {
            DM2ERR_SUCCESS = 0,
            DM2ERR_FAILURE = 1,
        }

        public const string SettingsFileName = "DM2WebDB.settings";
        public const string SettingsVariable = "DM2WEBDB_SETTINGS";

        private static readonly object loadLock = new object();
        private static Dictionary<string, string> settings;
        private static string settingsDirectory;

        private static Dictionary<string, string> Settings
        {
            get
            {
                lock (loadLock)
                {
                    if (settings == null)
                    {
                        Load();
                    }
                    return settings;
                }
            }
        }

        private static void Load()
        {
            string path = Environment.GetEnvironmentVariable(SettingsVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
            }
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(path))
            {
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.Length == 0 || line.StartsWith("#") || eq <= 0)
                    {
                        continue;
                    }
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            settingsDirectory = Path.GetDirectoryName(Path.GetFullPath(path));
            settings = values;
        }

        private static string Get(string key, string defaultValue = "")
        {
            string value;
            return Settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        private static long GetNumber(string key, long defaultValue)
        {
            long value;
            return long.TryParse(Get(key), out value) ? value : defaultValue;
        }

        private static bool GetBool(string key)
        {
            string value = Get(key);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static int LogLevel
        {
            get { return (int)GetNumber("LogLevel", 1); }
        }

        public static string LogFilePath
        {
            get
            {
                string file = Get("LogFile", "DM2WebDB.log");
                return Path.IsPathRooted(file) ? file : Path.Combine(settingsDirectory, file);
            }
        }

        public static string GetDBConnectionString()
        {
            return Get("DBConnectionString");
        }

        public static string GetDorneNiaDBConnectionString()
        {
            return Get("DorneNiaDBConnectionString");
        }

        public static string GetCloudDBConnectionString()
        {
            return Get("CloudDBConnectionString");
        }

        public static string GetLGDBConnectionString()
        {
            return Get("LGDBConnectionString", GetCloudDBConnectionString());
        }

        public static IFormatProvider GetDBLogFormatCulture()
        {
            string name = Get("DBLogFormatCulture");
            return string.IsNullOrEmpty(name) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(name);
        }

        public static long GetWebSearchServerRegistrySettingAsNumber(string name, long defaultValue)
        {
            return GetNumber(name, defaultValue);
        }

        public static bool IsInMemSessionMgmtEnabled
        {
            get { return GetBool("InMemSessionMgmt"); }
        }

        public static int SessionCleanupTimeout
        {
            get { return (int)GetNumber("SessionCleanupTimeout", 300000); }
        }

        public static bool LogWebserverSessionInfo
        {
            get { return GetBool("LogWebserverSessionInfo"); }
        }

        public static bool IsPerformLoggingForceEnabled()
        {
            return GetBool("PerformLoggingForce");
        }

        public static bool IsRemoteDM2Enabled()
        {
            return GetBool("RemoteDM2Enabled");
        }

        public static bool IsTppmRoutingAllowedForADServers()
        {
            return GetBool("TppmRoutingAllowedForADServers");
        }

        public static bool enableFormatDBLogging()
        {
            return GetBool("EnableFormatDBLogging");
        }

        public static int getMaxStringSizetoPrintInVerbose()
        {
            return (int)GetNumber("MaxStringSizeToPrintInVerbose", 4096);
        }

        public static string getRestoreFolderPath()
        {
            return Get("RestoreFolderPath", Path.Combine(Path.GetTempPath(), "DM2WebDB", "Restore"));
        }

        public static string getDorneNiaHostName()
        {
            return Get("DorneNiaHostName", "localhost");
        }

        public static string getDorneNiaClientName()
        {
            return Get("DorneNiaClientName", getDorneNiaHostName());
        }

        public static string getWebServerHostName(string clientName)
        {
            return Get("WebServerHostName", clientName);
        }

        public static string encodePass(string plain)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plain ?? string.Empty));
        }

        public static string GetDecryptedPassword(string encoded)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(encoded ?? string.Empty));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        public static string DecryptInputString(string encoded, ref int length)
        {
            string plain = GetDecryptedPassword(encoded);
            length = plain.Length;
            return plain;
        }

        /// <summary>
        /// Builds the token for a session: the encoded XML of its token info. Returns 0 on
        /// success, 1 when the token does not fit in the buffer size given.
        /// </summary>
        public static int QSDKConstructTokenWrapper_NOSTL(string csName, string clientHostName, string userName, string sessionGUID, StringBuilder token, int size)
        {
            var info = new QSDKLoginDataContract.QAllTokenInfo();
            info.tokenInfo.Add(new QSDKLoginDataContract.QLoginTokenInfo
            {
                dorneNiaer = csName,
                csClientName = clientHostName,
                userName = userName,
                sessionId = sessionGUID
            });
            string encoded = encodePass(XMLHelper.encode(info));
            if (encoded.Length >= size)
            {
                return 1;
            }
            token.Clear().Append(encoded);
            return 0;
        }

        /// <summary>
        /// Reads the session id back from a token built above. Returns 0 on success, 1 when the
        /// token cannot be read or names no session.
        /// </summary>
        public static int QSDKGetSessionIdFromToken_NOSTL(string token, StringBuilder sessionId, int size, StringBuilder csClientName)
        {
            try
            {
                var info = new QSDKLoginDataContract.QAllTokenInfo();
                XmlManagedMsg.XMLDecoder.ReadXml(GetDecryptedPassword(token), info);
                if (info.tokenInfo.Count == 0 || string.IsNullOrEmpty(info.tokenInfo[0].sessionId) || info.tokenInfo[0].sessionId.Length >= size)
                {
                    return 1;
                }
                sessionId.Clear().Append(info.tokenInfo[0].sessionId);
                return 0;
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.Xml.XmlException)
            {
                return 1;
            }
        }
    }
}

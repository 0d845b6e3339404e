// Stand-in for the helpers of the product's DM2WebLib assembly (DM2WebLib.Utilities,
// TextFileWriter, DM2WebLib.Utils.StringUtil and the other small utilities), which is not
// available here. Each computes what its callers rely on.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text.Json;
using System.Threading;

namespace DM2WebLib
{
    public static partial class Utilities
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long DateTimeToUnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - epoch).TotalSeconds;
        }

        public static long getUnixTimeFromDateTime(DateTime time)
        {
            return DateTimeToUnixTime(time);
        }

        public static DateTime getDateTimeFromUnixSeconds(int seconds)
        {
            return epoch.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// Escapes a value for use inside an XML attribute or element.
        /// </summary>
        public static string FormatXMLString(string value)
        {
            return value == null ? string.Empty : SecurityElement.Escape(value);
        }

        public static bool isValidGUID(string value)
        {
            Guid parsed;
            return Guid.TryParse(value, out parsed);
        }

        public static bool isComplianceArchiverApptype(int appType)
        {
            return appType == (int)APPTYPECONSTANTS.CV_APPTYPE_DATAARCHIVER || appType == (int)APPTYPECONSTANTS.CV_APPTYPE_QUICKARCHIVER;
        }

        public static bool isEmailTypeIDA(int appType)
        {
            return appType == (int)APPTYPECONSTANTS.CV_APPTYPE_EXCHANGE_MAILBOX || appType == (int)APPTYPECONSTANTS.CV_APPTYPE_FILTERINGAGENT
                || appType == (int)APPTYPECONSTANTS.CV_APPTYPE_ACS_M365_EXCHANGE_BACKUPSET;
        }

        public static bool isDocumentumTypeIDA(int appType)
        {
            return appType == (int)APPTYPECONSTANTS.CV_APPTYPE_DOCUMENTUM_RENDITION_ARCHIVE;
        }

        /// <summary>
        /// The tag operation stored in a database column: its number or its name.
        /// </summary>
        public static DM2ContentIndexingMsg.TagOperationType GetOperationTypeEnum(object value)
        {
            DM2ContentIndexingMsg.TagOperationType operation;
            string text = Convert.ToString(value);
            int number;
            if (int.TryParse(text, out number))
            {
                return (DM2ContentIndexingMsg.TagOperationType)number;
            }
            return Enum.TryParse(text, true, out operation) ? operation : default(DM2ContentIndexingMsg.TagOperationType);
        }
    }

    /// <summary>
    /// Writes a text file in a folder, line by line.
    /// </summary>
    public class TextFileWriter
    {
        private readonly string path;
        private StreamWriter writer;

        public TextFileWriter(string folder, string fileName)
        {
            path = Path.Combine(folder ?? string.Empty, fileName ?? string.Empty);
        }

        public bool openFile(bool append)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                writer = new StreamWriter(path, append);
                return true;
            }
            catch (Exception e)
            {
                Utils.LogUtil.getLogger().logException("TextFileWriter::openFile", e);
                return false;
            }
        }

        public bool write(string line)
        {
            return write(line, true, false);
        }

        public bool write(string text, bool newLine, bool flush)
        {
            if (writer == null)
            {
                return false;
            }
            if (newLine)
            {
                writer.WriteLine(text);
            }
            else
            {
                writer.Write(text);
            }
            if (flush)
            {
                writer.Flush();
            }
            return true;
        }

        public bool close()
        {
            if (writer == null)
            {
                return false;
            }
            writer.Dispose();
            writer = null;
            return true;
        }

        public void delete()
        {
            close();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

namespace DM2WebLib.Utils
{
    public static class StringUtil
    {
        public static string JoinValues<T>(string separator, IEnumerable<T> values)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        public static string ToCommaSepValue<T>(this IEnumerable<T> values, Func<T, string> selector)
        {
            return values == null ? string.Empty : string.Join(",", values.Select(selector));
        }

        public static string ToSemiColonSepValue<T>(IEnumerable<T> values, Func<T, string> selector)
        {
            return values == null ? string.Empty : string.Join(";", values.Select(selector));
        }

        /// <summary>
        /// A key for a list of ids that does not depend on their order or repeats.
        /// </summary>
        public static string BuildKeyForIDList(string idList, char separator)
        {
            if (string.IsNullOrEmpty(idList))
            {
                return string.Empty;
            }
            return string.Join(separator.ToString(), idList.Split(separator).Select(s => s.Trim()).Where(s => s.Length > 0).Distinct().OrderBy(s => s, StringComparer.Ordinal));
        }
    }

    public static class ConversionUtil
    {
        public static int ParseInt(string value, int defaultValue)
        {
            int parsed;
            return int.TryParse(value, out parsed) ? parsed : defaultValue;
        }
    }

    public static class JsonHelper
    {
        public static string SerializeJson(object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }

    public static class XmlUtil
    {
        public static string GetDataContractAssemblyName()
        {
            return "IMWSDataContract";
        }
    }

    public static class ReflectionUtil
    {
        /// <summary>
        /// The text of a resource embedded in the assembly of the given type, or null.
        /// </summary>
        public static string GetFromResources(string resourceName, Type typeInAssembly)
        {
            Assembly assembly = (typeInAssembly ?? typeof(ReflectionUtil)).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Takes a read or write lock on the lock object given, released when disposed.
    /// </summary>
    public sealed class ReadWriterLockMgr : IDisposable
    {
        private readonly ReaderWriterLockSlim lockObject;
        private bool read;
        private bool write;

        public ReadWriterLockMgr(ReaderWriterLockSlim lockObject)
        {
            this.lockObject = lockObject;
        }

        public void ReadLock()
        {
            lockObject.EnterReadLock();
            read = true;
        }

        public void WriteLock()
        {
            lockObject.EnterWriteLock();
            write = true;
        }

        public void Dispose()
        {
            if (write)
            {
                lockObject.ExitWriteLock();
            }
            if (read)
            {
                lockObject.ExitReadLock();
            }
            read = write = false;
        }
    }

    /// <summary>
    /// A map that is looked up by key and by value.
    /// </summary>
    public class BiDirectionalCollection<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> byKey = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> byValue = new Dictionary<TValue, TKey>();

        public int Count
        {
            get { lock (byKey) { return byKey.Count; } }
        }

        public void Add(TKey key, TValue value)
        {
            lock (byKey)
            {
                TValue old;
                if (byKey.TryGetValue(key, out old))
                {
                    byValue.Remove(old);
                }
                byKey[key] = value;
                byValue[value] = key;
            }
        }

        /// <summary>The value of the key; a key that is not there throws KeyNotFoundException.</summary>
        public TValue getByKey(TKey key)
        {
            lock (byKey) { return byKey[key]; }
        }

        public TKey getByValue(TValue value)
        {
            TKey key;
            lock (byKey) { return byValue.TryGetValue(value, out key) ? key : default(TKey); }
        }
    }

    public static class ErrorUtil
    {
        public static DM2ContentIndexingMsg.Error buildSimpleUnknownError(Exception e)
        {
            return new DM2ContentIndexingMsg.Error { errorCode = -1, errLogMessage = e == null ? "Unknown error" : e.Message };
        }

        public static DM2ContentIndexingMsg.Error GetDM2ErrorObject(AppMsg.GenericResp response)
        {
            return response == null ? null : new DM2ContentIndexingMsg.Error { errorCode = response.errorCode, errLogMessage = response.errorMessage };
        }
    }

    public static class ContainerNameUtil
    {
        /// <summary>
        /// The ids of an "id:name,id:name" list, comma separated.
        /// </summary>
        public static string getIdNameValues(string list)
        {
            return string.Join(",", (list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(':')[0].Trim()).Where(id => id.Length > 0));
        }
    }
}

namespace DM2WebLib.Utils
{
    public static class TagNameUtil
    {
        /// <summary>
        /// The ids of the tags whose name matches the LIKE pattern, read from the CommServe
        /// database; null when the database cannot be read.
        /// </summary>
        public static List<string> findTags(string pattern)
        {
            var tags = new List<string>();
            try
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(dmConf.GetDorneNiaDBConnectionString()))
                using (var command = new System.Data.SqlClient.SqlCommand("SELECT TagID FROM DM2DocTags WITH (NOLOCK) WHERE TagValue LIKE @pattern", connection))
                {
                    command.Parameters.AddWithValue("@pattern", pattern ?? string.Empty);
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tags.Add(Convert.ToString(reader[0]));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("TagNameUtil::findTags", e);
                return null;
            }
            return tags;
        }
    }
}

namespace DM2WebLib.CustomGen
{
    public static class CustomPropertyHelper
    {
        public const string StubFlag = "IsStub";

        /// <summary>
        /// Copies the row's column of that name onto the item as a custom property.
        /// </summary>
        public static void setProp(string name, DataRow row, int defaultValue, DM2ContentIndexingDataContract.GResultItem item)
        {
            object value = row.Table.Columns.Contains(name) && row[name] != DBNull.Value ? row[name] : defaultValue;
            item.customProps.RemoveAll(p => p.name == name);
            item.customProps.Add(new Utils.NameValue { name = name, value = Convert.ToString(value) });
        }

        public static bool isStubFlagSet(DM2ContentIndexingDataContract.GResultItem item)
        {
            Utils.NameValue flag = item.customProps.FirstOrDefault(p => p.name == StubFlag);
            return flag != null && (flag.value == "1" || string.Equals(flag.value, "true", StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace DM2ContentIndexingDataContract
{
    public static class CVFile
    {
        public static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public static string GetParentDirectory(string path, bool trimTrailingSeparator, bool createIfMissing)
        {
            string parent = Path.GetDirectoryName(trimTrailingSeparator ? path.TrimEnd('\\', '/') : path) ?? string.Empty;
            if (createIfMissing && parent.Length > 0)
            {
                Directory.CreateDirectory(parent);
            }
            return parent;
        }
    }
}

namespace DM2ContentIndexingMsg
{
    public static class FileOperation
    {
        public static string RemoveInvalidFileNameCharacter(string name, char replacement)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? replacement : c).ToArray());
        }
    }
}

namespace DM2ContentIndexingMsg
{
    public static class CIServerExtensions
    {
        /// <summary>Whether any of the servers carries a collection name.</summary>
        public static bool HasCollectionName(this List<CIServer> servers)
        {
            return servers != null && servers.Any(s => s != null && s.collections != null && s.collections.Any(c => !string.IsNullOrEmpty(c)));
        }

        /// <summary>Whether every server runs the version 2 index schema.</summary>
        public static bool IsV2Schema(this List<CIServer> servers)
        {
            return servers != null && servers.Count > 0 && servers.All(s => s != null && s.version != null && s.version.StartsWith("2", StringComparison.Ordinal));
        }
    }
}

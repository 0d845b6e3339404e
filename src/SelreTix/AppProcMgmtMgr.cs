/*
 * Groups data-access helpers around one flow. dmSyncUploadInfo builds an internal
 * sqlSyncUploadInfo for each call. That class runs parameterized SQL against SYNCUPLOADINFO and
 * DMResultSet, and most of its methods log errors and return false. connectionMap fills a static
 * two-level dictionary (database name, then identifier, to connection string) once, from the rows
 * of sp_dm2_GetConnectionConfig. Each connectionMap instance then resolves a connection string
 * from the keys it copied from another dbBase. App_ExecuteSPManaged passes a message id and XML to
 * a native wrapper and hands back its error code and output XML, and GetValueDef reads a DataRow
 * column with a fallback for absent columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

using DM2WebDB.SQL2005;
using AppMgrCppSharp;
using DM2WebLib;
using DM2WebLib.Utils;

namespace SelreTix {
    public class CvSHA1PasswordManaged : IDisposable
    {
        public CvSHA1PasswordManaged() {
        }
        ~CvSHA1PasswordManaged() {
        }
        public void Dispose() {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
        // SHA1 Password Encryption
        public bool GenerateSaltAndHashForPassword( string passwordManaged, ref string saltManaged, ref string hashBytesManaged, int hashSizeManaged, bool generateSalt, int passwordVersion) {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
        public bool compareHash( string passwordManaged, string saltManaged, string hashValueManaged, int errorCode) {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
    }


    /*
	 * Class: App_ExecuteSPManaged
	 * Component: DM2WebLib calls into AppMgrCppSharp.App_ExecuteSPExternCppSharp
	 * Interface: XML input, XML output.
	 */
	public class App_ExecuteSPManaged {

        /// <summary>
        /// A new native wrapper is made on every call. messageId is cast to UInt32 in C#'s default
        /// unchecked context, so -1 arrives as 4294967295 unless the build enables overflow
        /// checking. xmlOutput is replaced through the out argument whatever the caller passed in,
        /// and the wrapper's int result is returned unchanged.
        /// </summary>
        public int ExecuteStoredProcedure(int messageId, string xmlInput, ref string xmlOutput)
        {
            App_ExecuteSPExternCppSharp superNativeWrapperMgd = new App_ExecuteSPExternCppSharp();
            int retErr = superNativeWrapperMgd.executeStoredProcedure((UInt32)messageId, xmlInput, out xmlOutput);
            return retErr;
        }
    }
}	// namespace SelreTix


namespace DM2WebDB
{
    /// <summary>
    /// A plain holder whose property names match the dmSyncUploadInfo.Columns names. fileSize and
    /// chunkOffset are long, so sizes and offsets past 2,147,483,647 bytes fit.
    /// </summary>
    public class SyncUploadInfo_t
    {
        private int iEntityId;
        private int iEntityType;
        private int iUserId;
        private string sRequestId;
        private string sDestPath;
        private string sLocalPath;
        private long iFileSize;
        private long nChunkOffset;
        private int iFlag;
        private int iCreated;
        private int iModified;
        public int entityId { get { return iEntityId; } set { iEntityId = value; } }
        public int entityType { get { return iEntityType; } set { iEntityType = value; } }
        public int userId { get { return iUserId; } set { iUserId = value; } }
        public string requestId { get { return sRequestId; } set { sRequestId = value; } }
        public string destPath { get { return sDestPath; } set { sDestPath = value; } }
        public string localPath { get { return sLocalPath; } set { sLocalPath = value; } }
        public long fileSize { get { return iFileSize; } set { iFileSize = value; } }
        public long chunkOffset { get { return nChunkOffset; } set { nChunkOffset = value; } }
        public int flag { get { return iFlag; } set { iFlag = value; } }
        public int created { get { return iCreated; } set { iCreated = value; } }
        public int modified { get { return iModified; } set { iModified = value; } }
    }

    public class dmSyncUploadInfo : DM2WebDB.dbBase
    {
       /// <summary>
       /// The member names serve as string keys through Enum.GetNames in the copy constructor, so
       /// renaming a member changes which key is copied from the source object.
       /// </summary>
       public enum Columns 
        {
            entityId,
            entityType,
            userId,
            requestId,
            destPath,
            localPath,
            fileSize,
            chunkOffset,
            flag,
            created,
            modified
        }

        public dmSyncUploadInfo()
            : base()
        {
        }

        /// <summary>
        /// Only keys whose value in v is non-null are copied; a key that is null in v keeps
        /// whatever the base constructor left in this object.
        /// </summary>
        public dmSyncUploadInfo(dbBase v)
            : base()
        {
            string[] keys = Enum.GetNames(typeof(dmSyncUploadInfo.Columns));
            foreach (string key in keys)
            {
                if (v[key] != null)
                {
                    this[key] = v[key];
                }
            }

        } 


        /// <summary>
        /// These three methods wrap this object in a new sqlSyncUploadInfo and pass localPath to it
        /// explicitly. The SQL method's boolean is returned as is, including false after a logged
        /// exception.
        /// </summary>
        public bool IsBackupComplete(string localPath)
        {
            sqlSyncUploadInfo sqlObj = new sqlSyncUploadInfo(this);
            return sqlObj.IsBackupComplete(localPath);
        }

        public bool DeleteCacheIfBackupComplete(string localPath)
        {
            sqlSyncUploadInfo sqlObj = new sqlSyncUploadInfo(this);
            return sqlObj.DeleteCacheIfBackupComplete(localPath);
        }

        public bool UpdateFlagForFilePath(string localPath, int flag)
        {
            sqlSyncUploadInfo sqlObj = new sqlSyncUploadInfo(this);
            return sqlObj.UpdateFlagForFilePath(localPath, flag);
        }

        /// <summary>
        /// These three use the parameterless SQL constructor, so no column values of this object
        /// are carried into the call.
        /// </summary>
        public bool UpdateDMResultSetFileInfo(string documentId, string newFilePath)
        {
            return new sqlSyncUploadInfo().UpdateDMResultSetFileInfo(documentId, newFilePath);
        }

        public DataTable GetSyncUploadCacheFilesToPrune(int batchCount, Int32 maxId)
        {
            return new sqlSyncUploadInfo().GetSyncUploadCacheFilesToPrune(batchCount, maxId);
        }
        public bool DeleteSyncInfoByIds(List<int> syncInfoIdList)
        {
            return new sqlSyncUploadInfo().DeleteSyncInfoByIds(syncInfoIdList);
        }
    }

    internal sealed class sqlSyncUploadInfo : DM2WebDB.SQL2005.sqlBase
    {
        internal sqlSyncUploadInfo()
            : base()
        {
        }

        internal sqlSyncUploadInfo(dbBase v) : base()
        {
            string[] keys = Enum.GetNames(typeof(dmResultSet.Columns));
            foreach (string key in keys)
            {
                if (v[key] != null)
                {
                    this[key] = v[key];
                }
            }
        }

        #region Sync Up
        /// <summary>
        /// Check if the file Entity Cache is backed up successfully
        /// </summary>
        /// <param name="localPath">File path, which has backup flag set</param>
        /// <returns>true/false</returns>
        internal bool IsBackupComplete(string localPath)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            logger.DebugLvl("sqlSyncUploadInfo::IsBackupComplete", 5, "Received Parameters: localPath:[{0}]", localPath);
            bool retVal = false;
            try
            {
                // The mask test needs bit 0x400 set: a flag of 0x401 matches and 0x3FF does not.
                // NOLOCK is the SQL Server hint that lets the read see uncommitted rows without
                // waiting on locks.
                SqlCommand cmd = new SqlCommand("SELECT 1 FROM SYNCUPLOADINFO WITH (NOLOCK) WHERE localpath = @localPath " + "AND (flag & 0x400 = 0x400)");
                cmd.Parameters.AddWithValue("@localPath", localPath);
                DataTable dt = DM2WebDB.SQL2005.sqlBase.doSelectCommand(cmd);
                // With no matching row, retVal stays false. The DBNull test runs before the cast,
                // so a null first column gives false instead of an exception.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    retVal = ((dt.Rows[0][0] != DBNull.Value) && ((int)dt.Rows[0][0] == 1));
                    logger.DebugLvl("sqlSyncUploadInfo::IsBackupComplete", 5, "Is File [{0}] Backedup?[{1}]", localPath, retVal);
                }
            }
            catch (Exception exp)
            {
                // Any exception is logged and false is returned, so a caller cannot tell a failed
                // query from a file that is not backed up.
                logger.logException("sqlSyncUploadInfo::IsBackupComplete", exp);
            }
            return retVal;
        }

        /// <summary>
        /// Delete cache file if the file Entity Cache is backed up successfully
        /// </summary>
        /// <param name="localPath">File path, which has backup flag set</param>
        /// <returns>true/false</returns>
        internal bool DeleteCacheIfBackupComplete(string localPath)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            logger.DebugLvl("sqlSyncUploadInfo::DeleteCacheIfBackupComplete", 5, "Received Parameters: requestId:[{0}]", localPath);
            bool retVal = false;
            try
            {
                // Only rows for this path whose flag has bit 0x400 set are deleted; rows for the
                // same path without that bit stay.
                SqlCommand cmd = new SqlCommand("DELETE SYNCUPLOADINFO WHERE localpath = @localPath " + "AND (flag & 0x400 = 0x400)");
                cmd.Parameters.AddWithValue("@localPath", localPath);
                DM2WebDB.SQL2005.sqlBase.doSelectCommand(cmd);
                // true is set whenever the command returns without throwing, including when no row
                // matched and nothing was deleted.
                retVal = true;
                logger.DebugLvl("sqlSyncUploadInfo::DeleteCacheIfBackupComplete", 5, "File [{0}] is deleted from SyncuploadInfo", localPath);
            }
            catch (Exception exp)
            {
                logger.logException("sqlSyncUploadInfo::DeleteCacheIfBackupComplete", exp);
            }
            return retVal;
        }

        internal bool UpdateFlagForFilePath(string localPath, int flag)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            logger.DebugLvl("sqlSyncUploadInfo::UpdateFlagForFilePath", 5, "Received Parameters: filePath:[{0}] flag : [{1}] ", localPath, flag);
            bool result = false;
            try
            {
                // The bitwise OR keeps existing bits: a stored flag of 0x001 with @flag 0x400
                // becomes 0x401. Passing 0 leaves every row as it was. Every row with that
                // localPath is updated, not just one.
                SqlCommand cmd = new SqlCommand("UPDATE SyncUploadInfo SET flag = flag | @flag WHERE localPath = @localPath");
                cmd.Parameters.AddWithValue("@localPath", localPath);
                cmd.Parameters.AddWithValue("@flag", flag);
                DM2WebDB.SQL2005.sqlBase.doSelectCommand(cmd);
                result = true;
                logger.DebugLvl("sqlSyncUploadInfo::UpdateFlagForFilePath", 5, "File [{0}] is updated with flag [{1}]", localPath, flag);
            }
            catch (Exception exp)
            {
                logger.logException("sqlSyncUploadInfo::UpdateFlagForFilePath", exp);
                result = false;
            }
            return result;
        }

        internal bool UpdateDMResultSetFileInfo(string documentId, string newFilePath)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            bool retVal = false;
            logger.DebugLvl("sqlSyncUploadInfo::UpdateDMResultSetFileInfo", 5, "Received Parameters: documentId:[{0}], newFilePath:[{1}]", documentId, newFilePath);
            try
            {
                // Sets DestinationPath and ORs bit 128 into Attribute, but only on rows where
                // afileId and aFileOffset are both 0 and Attribute bit 512 is clear. For example,
                // Attribute 0 becomes 128, while a row with Attribute 512 is skipped.
                SqlCommand cmd = new SqlCommand("UPDATE DMResultSet SET DestinationPath = @i_newFilePath, Attribute = Attribute | 128 WHERE documentId = @i_documentId and (("
                    + "afileId=0 and aFileOffset=0 ) and "
                    + "Attribute & 512 = 0)");
                cmd.Parameters.AddWithValue("@i_newFilePath", newFilePath);
                cmd.Parameters.AddWithValue("@i_documentId", documentId);
                DM2WebDB.SQL2005.sqlBase.doSelectCommand(cmd);
                // true means the statement ran, not that any row changed; a documentId with no
                // qualifying rows still returns true.
                retVal = true;
            }
            catch (Exception exp)
            {
                logger.logException("sqlSyncUploadInfo::UpdateDMResultSetFileInfo", exp);
                retVal = false;
            }
            return retVal;
        }

        #endregion

        //Get Upload Cache files to prune in batches
        internal DataTable GetSyncUploadCacheFilesToPrune(int batchCount, Int32 maxId)
        {
            // Unlike the methods above, this one has no try/catch of its own, so anything
            // doSelectCommand throws reaches the caller. How batchCount and maxId limit the result
            // is decided inside the stored procedure.
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            logger.DebugLvl("sqlSyncUploadInfo::GetEdgeFilesToPrune", 5, "Received Parameters: BatchCount [{0}], maxId [{1}]", batchCount, maxId);
            SqlCommand cmd = new SqlCommand("AppSyncGetUploadCacheFilesToPrune");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_batchCount", batchCount);
            cmd.Parameters.AddWithValue("@i_maxId", maxId);
            return doSelectCommand(cmd);
        }

        //Bulk Deleting Sync info for given list of Ids
        internal bool DeleteSyncInfoByIds(List<int> syncInfoIdList)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            // A null or empty list counts as success and touches no database, so callers can pass
            // an empty batch without checking.
            if(syncInfoIdList == null || syncInfoIdList.Count == 0)
            {
                logger.DebugLvl("sqlSyncUploadInfo::DeleteSyncInfoByIds", 2, "Input syncIds list is empty");
                return true;
            }

            // The ids are joined into one comma-separated parameter, so [3, 7, 12] becomes
            // "3,7,12". The SQL then splits it into rows with dbo.SplitIDs, so the whole list
            // needs only one parameter whatever its length.
            string syncIds = String.Join(",", syncInfoIdList.ToArray());
            logger.DebugLvl("sqlSyncUploadInfo::DeleteSyncInfoByIds", 5, "Received Parameters: SyncIds [{0}]", syncIds);
            SqlCommand cmd = new SqlCommand("DELETE SYNCUPLOADINFO WHERE ID in (select _ID from dbo.SplitIDs(@i_Ids))");
            cmd.Parameters.AddWithValue("@i_Ids", syncIds);
            // Unlike the other write methods, this one has no catch, and it returns doCommand's
            // own result.
            return doCommand(cmd);
        }
    }

    public class connectionMap : DM2WebDB.dbBase
    {
        /// <summary>
        /// Maps database name to an inner map of identifier to connection string. All instances
        /// share it. It is filled only by the static constructor and stays null if the procedure
        /// returns no rows.
        /// </summary>
        static Dictionary<String, Dictionary<String, String>> DBList;
        /// <summary>
        /// Runs once, before the type is first used. If the stored procedure call throws here,
        /// later uses of connectionMap raise TypeInitializationException.
        /// </summary>
        static connectionMap()
        {
            DataTable dt = sqlBase.execStoredProcWithNoArgs("sp_dm2_GetConnectionConfig");
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    sqlConnectionBuilder items = new sqlConnectionBuilder(dr);
                    string ConnString = items.determineConnectionString();
                    string DBName = items.getDBName();
                    // The first row creates the outer dictionary. Each later row either joins the
                    // inner map of a database name already present or starts a new inner map for a
                    // new name.
                    if (DBList != null && DBList.Count > 0)
                    {
                        if (DBList.ContainsKey(DBName.ToString()))
                        {
                            Dictionary<string, string> ConnectionStrings = (Dictionary<string, string>)DBList[DBName.ToString()];
                            // Every inner map is created holding one entry, so this count check
                            // passes for any database name already present.
                            if (ConnectionStrings != null && ConnectionStrings.Count > 0)
                            {
                                //to Ensure uniqueness of Key we are adding this Check....
                                if (!ConnectionStrings.ContainsKey(items.getIdentifier()))
                                {
                                    ConnectionStrings.Add(Convert.ToString(items.determineIdentifier()), Convert.ToString(ConnString));
                                }
                            }
                        }
                        else
                        { Dictionary<string, string> DBDynamics = new Dictionary<string, string>(); DBDynamics.Add(Convert.ToString(items.getIdentifier()), Convert.ToString(ConnString)); DBList.Add(Convert.ToString(DBName), DBDynamics); }
                    }
                    else
                    {
                        DBList = new Dictionary<string, Dictionary<string, string>>();
                        // For example, a first row for database "A" with identifier "X" leaves
                        // DBList as {"A": {"X": connection string}}.
                        Dictionary<string, string> DBDynamics = new Dictionary<string, string>(); DBDynamics.Add(Convert.ToString(items.getIdentifier()), Convert.ToString(ConnString)); DBList.Add(Convert.ToString(DBName), DBDynamics);
                    }
                }
            }
        }

        /// <summary>
        /// Every key of v is copied, including keys whose value is null, unlike the
        /// dmSyncUploadInfo copy constructor, which skips nulls.
        /// </summary>
        public connectionMap(DM2WebDB.dbBase v) : base()
        {
            List<string> keys = v.dmKeys();
            foreach (string key in keys)
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Each key of this object is treated as a database name whose value must be a
        /// List&lt;string&gt; holding the identifier at index 0. For example, key "Main" with value
        /// ["Primary"] returns DBList["Main"]["Primary"].
        /// </summary>
        public string GetDBConnectionString()
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();            
            string DBName = null;
            foreach (Object Key in this.dmKeys())
            {
                DBName = Key.ToString(); ;
                Object Value = this.dmKeyValue(DBName.ToString());
                // Keys whose value is not a List<string>, and database names absent from DBList,
                // are passed over silently. An empty list under a known name throws
                // ArgumentOutOfRangeException at index 0.
                if (Value != null && Value is List<string>)
                {
                    if (DBList != null && DBList.Count > 0 && DBList.ContainsKey(DBName.ToString()))
                    {
                        List<string> KeyValue = (List<string>)Value;
                        Dictionary<string, string> ConnectionStrings = (Dictionary<string, string>)DBList[DBName.ToString()];
                        if (ConnectionStrings != null && ConnectionStrings.Count > 0)
                        {
                            if (ConnectionStrings.ContainsKey(KeyValue[0].ToString()))
                            {
                                // The first key that resolves wins; later keys are not examined.
                                return ConnectionStrings[(KeyValue[0].ToString())];
                            }
                            else
                            {
                                // A known database with an unknown identifier is logged, and the
                                // loop moves on to the next key instead of returning.
                                logger.Error("connectionMap::GetDBConnectionString", "No connString exists for DB [{0}] and Identifier [{1}]", DBName.ToString(), KeyValue[0].ToString());
                            }
                        }
                    }
                }
            }
            // null is returned when no key resolves, including when DBList was never built.
            return null;
        }

    }
}

namespace DM2WebDB
{
    public static class DataRowExtensions
    {
        // Equivalent of DataRowExtensions.Field<T> but has a defaultValue parameter
        // that is returned if the field does not exist
        public static T GetValueDef<T>(this System.Data.DataRow row, string columnName, T defaultValue) 
        {
            // Only a missing column yields defaultValue.
            if (!row.Table.Columns.Contains(columnName))
            { 
                return defaultValue;
            }

            // A present column holding DBNull goes to Field<T>. It returns null for reference or
            // nullable T and throws InvalidCastException for a non-nullable value type, so
            // defaultValue is not used in that case.
            return System.Data.DataRowExtensions.Field<T>(row, columnName);
        }
    }
}

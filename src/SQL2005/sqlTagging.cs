/*
 * Drives container-item tagging, its synchronisation and tag migration through SQL Server stored
 * procedures and queries. TagOperations adds or removes tags in bulk. The sync methods form a
 * chain keyed by shared values: SyncItemTagsWithCIServerBulk hands back a uniqueID through its ref
 * argument, and GetItemsToSyncWithCIServer and UpdateSubmitToSyncFlag both reject a null or empty
 * uniqueID. UpdateSubmitToSyncFlag and UpdateSyncWithCIServerFlag both reject a job id of 0. The
 * sync procedures report status in an ErrorCode column of the first result row, and a negative
 * code becomes false. The migration helpers list tags whose Attribute has neither the 4 nor the 8
 * bit set, fetch their items, and build a temp-table command that updates migration status.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;

using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    sealed class sqlTagging : sqlBase
    {
        internal sqlTagging()
            : base()
        {
        }

        /// <summary>
        /// Chains to this() rather than base(), which has the same effect here because the
        /// parameterless constructor only calls base(). Copies only the dmTagging.Columns columns
        /// that are non-null in v.
        /// </summary>
        internal sqlTagging(dbBase v)
            : this()
        {
            foreach (string ss in Enum.GetNames(typeof(dmTagging.Columns)))
            {
                if (v[ss] != null)
                    this[ss] = v[ss];
            }
        }

        /// <summary>
        /// A call that is not select-all must name an existing data file, while a select-all call
        /// ignores any path and sends an empty one. When the file check fails, false is returned
        /// without touching the database. Otherwise the result is true unless building or running
        /// the procedure call throws.
        /// </summary>
        internal bool TagOperations(string containerID, string userID, bool isSelectAll, string dataFilePath, EDMTagOperation operation, string TagXML)
        {
            var logger = LogUtil.getLogger();
            if (dataFilePath == null)
                dataFilePath = "";
            
            if (!isSelectAll)
            {
                // Null was turned into "" just above, so this single test covers both a null and
                // an empty path.
                if (dataFilePath == string.Empty)
                {
                    logger.DebugLvl("sqlTagging::TagOperations", 5, "Filepath is incorrect.");
                    logger.DebugLvl("sqlTagging::TagOperations", 5, "Received Parameters: containerID[{0}], userID[{1}], isSelectAll[{2}] dataFilePath[{3}], operation[{4}, TagXML[{5}]", containerID, userID, isSelectAll.ToString(), dataFilePath.ToString(), operation == EDMTagOperation.ADD ? "Add" : "Remove", TagXML.ToString());
                    return false;
                }

                // FileInfo.Exists checks the path as seen by this process, and it also reports
                // false for a path that names a directory.
                FileInfo fInfo = new FileInfo(dataFilePath);
                if (!fInfo.Exists)
                {
                    logger.DebugLvl("sqlTagging::TagOperations", 5, "File does not exist.");
                    logger.DebugLvl("sqlTagging::TagOperations", 5, "Received Parameters: containerID[{0}], userID[{1}], isSelectAll[{2}] dataFilePath[{3}], operation[{4}, TagXML[{5}]", containerID, userID, isSelectAll.ToString(), dataFilePath.ToString(), operation == EDMTagOperation.ADD ? "Add" : "Remove", TagXML.ToString());
                    return false;
                }
            }
            else
                dataFilePath = "";

            // Null ids are replaced with "" so every parameter carries a string value.
            if (containerID == null)
                containerID = "";
            if (userID == null)
                userID = "";

            logger.DebugLvl("sqlTagging::TagOperations", 5, "Received Parameters: containerID[{0}], userID[{1}], isSelectAll[{2}] dataFilePath[{3}], operation[{4}, TagXML[{5}]", containerID, userID, isSelectAll.ToString(), dataFilePath.ToString(), operation == EDMTagOperation.ADD ? "Add" : "Remove", TagXML.ToString());
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_ContainerItemTagsBulk");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_ContainerID", containerID);
                cmd.Parameters.AddWithValue("@i_UserID", userID);
                // Booleans go to the procedure as 1 or 0, and the operation enum as its integer
                // value. For example, isSelectAll true sends @i_SelALLFlag = 1.
                cmd.Parameters.AddWithValue("@i_SelALLFlag", isSelectAll ? 1 : 0);
                cmd.Parameters.AddWithValue("@i_DataFilePath", dataFilePath);
                cmd.Parameters.AddWithValue("@i_Operation", (int)operation);
                // TagXML is passed through unchanged as the tag list parameter.
                cmd.Parameters.AddWithValue("@i_TagGUIDList", TagXML);
                // doCommand is given a null connection, and true is returned whenever it completes
                // without throwing.
                doCommand(cmd, null);
            }
            catch (Exception e)
            {
                logger.Error("sqlTagging::TagOperations", "Failed to execute the command [sp_dm2_ContainerItemTagsBulk].");
                logger.Error(
                        "sqlTagging::TagOperations",
                        "Exception [{0}]. Error message ...\n\t{1}",
                        e.GetType(),
                        e.Message
                );
                logger.DebugLvl(
                    "sqlTagging::TagOperations",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlTagging::TagOperations",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlTagging::TagOperations",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }
                // Exceptions are logged with message, stack trace at debug level 3 and one inner
                // exception, then reported as false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the data file exactly as TagOperations does, but logs rejections at error
        /// level. It then expects the procedure to select a row holding ErrorCode and UniqueID, and
        /// copies the UniqueID into the ref argument for the later sync calls.
        /// </summary>
        internal bool SyncItemTagsWithCIServerBulk(string ContainerId, string UserGUID, bool isSelectAll, string dataFilePath, bool forceSync, ref string uniqueID)
        {
            var logger = LogUtil.getLogger();
            if (dataFilePath == null)
                dataFilePath = "";

            if (!isSelectAll)
            {
                if (dataFilePath == string.Empty)
                {
                    logger.Error("sqlTagging::SyncItemTagsWithCIServerBulk", "Filepath is incorrect.");
                    logger.DebugLvl("sqlTagging::SyncItemTagsWithCIServerBulk", 5, "Received Parameters: containerID[{0}], userID[{1}], isSelectAll[{2}] dataFilePath[{3}], forceSync[{4}]", ContainerId, UserGUID, isSelectAll.ToString(), dataFilePath.ToString(), forceSync.ToString());
                    return false;
                }

                FileInfo fInfo = new FileInfo(dataFilePath);
                if (!fInfo.Exists)
                {
                    logger.Error("sqlTagging::SyncItemTagsWithCIServerBulk", "File does not exist.");
                    logger.DebugLvl("sqlTagging::SyncItemTagsWithCIServerBulk", 5, "Received Parameters: containerID[{0}], userID[{1}], isSelectAll[{2}] dataFilePath[{3}], forceSync[{4}]", ContainerId, UserGUID, isSelectAll.ToString(), dataFilePath.ToString(), forceSync.ToString());
                    return false;
                }
            }
            else
                dataFilePath = "";

            if (ContainerId == null)
                ContainerId = "";
            if (UserGUID == null)
                UserGUID = "";

            logger.DebugLvl("sqlTagging::SyncItemTagsWithCIServerBulk", 5, "Received Parameters: containerID[{0}], userID[{1}], isSelectAll[{2}] dataFilePath[{3}], forceSync[{4}]", ContainerId, UserGUID, isSelectAll.ToString(), dataFilePath.ToString(), forceSync.ToString());
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_SyncItemTagsWithCIServerBulk");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_ContainerID", ContainerId);
                cmd.Parameters.AddWithValue("@i_UserID", UserGUID);
                cmd.Parameters.AddWithValue("@i_SelALLFlag", isSelectAll ? 1 : 0);
                cmd.Parameters.AddWithValue("@i_DataFilePath", dataFilePath);
                // forceSync is sent as 1 or 0, like the select-all flag.
                cmd.Parameters.AddWithValue("@i_ForceSync", forceSync ? 1 : 0);
                DataTable dtResults = doSelectCommand(cmd);
                if (dtResults != null && dtResults.Rows != null && dtResults.Rows.Count > 0)
                {
                    // Only the first row is read, and its column names are the names of the
                    // Columns_SyncItemTagsWithCIServerBulk enum members.
                    int errCode = Convert.ToInt32(dtResults.Rows[0][dmTagging.Columns_SyncItemTagsWithCIServerBulk.ErrorCode.ToString()]);
                    // uniqueID is written before the error code is tested, so the caller's
                    // variable changes even when the method then returns false. A DBNull UniqueID
                    // converts to "", which GetItemsToSyncWithCIServer and UpdateSubmitToSyncFlag
                    // then reject.
                    uniqueID = Convert.ToString(dtResults.Rows[0][dmTagging.Columns_SyncItemTagsWithCIServerBulk.UniqueID.ToString()]);
                    // Only a negative code fails: ErrorCode -1 returns false, while 0 or any
                    // positive value leads to true.
                    if (errCode < 0)
                    {
                        logger.Error("sqlTagging::SyncItemTagsWithCIServerBulk", "Failed to execute the command [sp_dm2_SyncItemTagsWithCIServerBulk].");
                        return false;
                    }
                }
                else
                {
                    // A null table or a result with no rows counts as failure, and uniqueID keeps
                    // whatever value the caller passed in.
                    logger.Error("sqlTagging::SyncItemTagsWithCIServerBulk", "Failed to execute the command [sp_dm2_SyncItemTagsWithCIServerBulk].");
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("sqlTagging::SyncItemTagsWithCIServerBulk", "Failed to execute the command [sp_dm2_SyncItemTagsWithCIServerBulk].");
                logger.Error(
                        "sqlTagging::SyncItemTagsWithCIServerBulk",
                        "Exception [{0}]. Error message ...\n\t{1}",
                        e.GetType(),
                        e.Message
                );
                logger.DebugLvl(
                    "sqlTagging::SyncItemTagsWithCIServerBulk",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlTagging::SyncItemTagsWithCIServerBulk",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlTagging::SyncItemTagsWithCIServerBulk",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fetches the items recorded under uniqueID, passing 500 as the batch size. The table
        /// comes back through the ref argument.
        /// </summary>
        internal bool GetItemsToSyncWithCIServer(string uniqueID, ref DataTable dt)
        {
            var logger = LogUtil.getLogger();
            // Rejects null or "" before any database work, leaving dt untouched.
            if (uniqueID == null || uniqueID == "")
            {
                logger.Error("sqlTagging::GetItemsToSyncWithCIServer", "UniqueId not valid [{0}]", uniqueID);
                return false;
            }

            logger.DebugLvl("sqlTagging::GetItemsToSyncWithCIServer", 5, "Received Parameters: UniqueID[{0}]", uniqueID);

            try
            {
                SqlCommand cmd = new SqlCommand("dbo.sp_dm2_GetItemsToSyncWithCIServer");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_UniqueID", uniqueID);
                cmd.Parameters.AddWithValue("@i_itemsInBatch", 500);
                // dt is assigned before any check, so the caller receives the table even when the
                // method returns false because of its error code.
                dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null)
                {
                    // Unlike the other sync methods, an empty result is success here: zero rows
                    // returns true with an empty dt.
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row's ErrorCode is examined, and a negative value turns
                        // the whole call into false.
                        int errCode = Convert.ToInt32(dt.Rows[0][dmTagging.Columns_GetItemsToSyncWithCIServer.ErrorCode.ToString()]);
                        if (errCode < 0)
                        {
                            logger.Error("sqlTagging::GetItemsToSyncWithCIServer", "Failed to execute the command [sp_dm2_SyncItemTagsWithCIServerBulk].");
                            return false;
                        }
                    }
                }
                else
                {
                    // A null table, which includes the case where doSelectCommand returns nothing,
                    // is reported as failure.
                    logger.Error("sqlTagging::GetItemsToSyncWithCIServer", "Failed to execute the command [sp_dm2_SyncItemTagsWithCIServerBulk].");
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("sqlTagging::GetItemsToSyncWithCIServer", "Failed to execute the command [sp_dm2_GetItemsToSyncWithCIServer].");
                logger.Error(
                        "sqlTagging::GetItemsToSyncWithCIServer",
                        "Exception [{0}]. Error message ...\n\t{1}",
                        e.GetType(),
                        e.Message
                );
                logger.DebugLvl(
                    "sqlTagging::GetItemsToSyncWithCIServer",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlTagging::GetItemsToSyncWithCIServer",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlTagging::GetItemsToSyncWithCIServer",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Associates uniqueID with a job id. A job id of 0 or an empty uniqueID returns false
        /// without a database call, while negative job ids pass the check.
        /// </summary>
        internal bool UpdateSubmitToSyncFlag(string uniqueID, int jobId)
        {
            var logger = LogUtil.getLogger();

            DataTable dtResults = new DataTable();
            if (jobId == 0)
            {
                logger.Error("sqlTagging::UpdateSubmitToSyncFlag", "JobID not valid [{0}]", jobId);
                return false;
            }
            if (uniqueID == null || uniqueID == "")
            {
                logger.Error("sqlTagging::UpdateSubmitToSyncFlag", "UniqueId not valid [{0}]", uniqueID);
                return false;
            }

            logger.DebugLvl("sqlTagging::UpdateSubmitToSyncFlag", 5, "Received Parameters: UniqueId[{0}], JobID[{1}]", uniqueID, jobId);

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateSubmittedForSyncFlag");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_UniqueID", uniqueID);
                cmd.Parameters.AddWithValue("@i_JobID", jobId);
                // The DataTable created above is replaced by the procedure's result before it is
                // read.
                dtResults = doSelectCommand(cmd);
                if (dtResults != null && dtResults.Rows != null && dtResults.Rows.Count > 0)
                {
                    // The error-code column name is taken from Columns_UpdateSyncWithCIServerFlag,
                    // and only a negative value in the first row fails the call.
                    int errCode = Convert.ToInt32(dtResults.Rows[0][dmTagging.Columns_UpdateSyncWithCIServerFlag.ErrorCode.ToString()]);
                    if (errCode < 0)
                    {
                        logger.Error("sqlTagging::UpdateSubmitToSyncFlag", "Failed to execute the command [sp_dm2_UpdateSubmittedForSyncFlag].");
                        return false;
                    }
                }
                else
                {
                    // No table or no rows counts as failure, unlike GetItemsToSyncWithCIServer,
                    // where zero rows is success.
                    logger.Error("sqlTagging::UpdateSubmitToSyncFlag", "Failed to execute the command [sp_dm2_UpdateSubmittedForSyncFlag].");
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("sqlTagging::UpdateSubmitToSyncFlag", "Failed to execute the command [sp_dm2_UpdateSubmittedForSyncFlag].");
                logger.Error(
                        "sqlTagging::UpdateSubmitToSyncFlag",
                        "Exception [{0}]. Error message ...\n\t{1}",
                        e.GetType(),
                        e.Message
                );
                logger.DebugLvl(
                    "sqlTagging::UpdateSubmitToSyncFlag",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlTagging::UpdateSubmitToSyncFlag",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlTagging::UpdateSubmitToSyncFlag",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Updates the sync flag for one job id only. Id 0 is rejected before the call, and
        /// afterwards the first-row ErrorCode decides the result as in the other sync methods.
        /// </summary>
        internal bool UpdateSyncWithCIServerFlag(int jobID)
        {
            var logger = LogUtil.getLogger();

            DataTable dtResults = new DataTable();
            if (jobID == 0)
            {
                logger.Error("sqlTagging::UpdateSyncWithCIServerFlag", "JobID not valid [{0}]", jobID);
                return false;
            }

            logger.DebugLvl("sqlTagging::UpdateSyncWithCIServerFlag", 5, "Received Parameters: JobID[{0}]", jobID);

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateSyncWithCIServerFlag");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_JobID", jobID);
                dtResults = doSelectCommand(cmd);
                // A missing or empty result is failure, and a negative first-row ErrorCode is
                // failure too.
                if (dtResults != null && dtResults.Rows != null && dtResults.Rows.Count > 0)
                {
                    int errCode = Convert.ToInt32(dtResults.Rows[0][dmTagging.Columns_UpdateSyncWithCIServerFlag.ErrorCode.ToString()]);
                    if (errCode < 0)
                    {
                        logger.Error("sqlTagging::UpdateSyncWithCIServerFlag", "Failed to execute the command [sp_dm2_UpdateSyncWithCIServerFlag].");
                        return false;
                    }
                }
                else
                {
                    logger.Error("sqlTagging::UpdateSyncWithCIServerFlag", "Failed to execute the command [sp_dm2_UpdateSyncWithCIServerFlag].");
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("sqlTagging::UpdateSyncWithCIServerFlag", "Failed to execute the command [sp_dm2_UpdateSyncWithCIServerFlag].");
                logger.Error(
                        "sqlTagging::UpdateSyncWithCIServerFlag",
                        "Exception [{0}]. Error message ...\n\t{1}",
                        e.GetType(),
                        e.Message
                );
                logger.DebugLvl(
                    "sqlTagging::UpdateSyncWithCIServerFlag",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlTagging::UpdateSyncWithCIServerFlag",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlTagging::UpdateSyncWithCIServerFlag",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns every distinct TagID with items whose Attribute has both bit values 4 and 8
        /// clear. The list is never null and is empty when nothing matches.
        /// </summary>
        internal List<string> getMigrationPendingTags()
        {
            List<string> migrationPendingTags = new List<string>();
            // Attribute values 1 or 2 qualify, while 4, 5, 8 and 12 do not. NOLOCK reads without
            // waiting on row locks and can see uncommitted rows, and DISTINCT makes each TagID
            // appear once however many items carry it.
            DataTable dtTags = doSelectCommand(new SqlCommand("SELECT DISTINCT TagID FROM DMContainerItemTags WITH(NOLOCK) where Attribute & 4 = 0 AND Attribute & 8 = 0"));
            if(dtTags!=null && dtTags.Rows.Count>0)
            {
                foreach(DataRow dr in dtTags.Rows)
                {
                    // Convert.ToString turns a DBNull TagID into "" rather than throwing.
                    migrationPendingTags.Add(Convert.ToString(dr["TagID"]));
                }
            }
            return migrationPendingTags;
        }

        internal DataTable getDocumentsWithTag(string tagID)
        {
            SqlCommand cmd = new SqlCommand()
            {
                CommandText = "sp_dm2_GetItemsWithTagPendingMigration",
                CommandType = CommandType.StoredProcedure
            };
            cmd.Parameters.AddWithValue("@tagId", tagID);
            return doSelectCommand(cmd);
        }
        /// <summary>
        /// Runs one of two modes against the temp table #MigratedTagDocuments and returns true only
        /// when the chosen mode succeeded. createOnly returns the temp table's rows through
        /// tagItemInfo. The default mode sends tagItemInfo's rows along with tagID to
        /// sp_dm2_UpdateTagMigrationStatus.
        /// </summary>
        internal bool TagMigrationStatusHelper(string tagID, ref DataTable tagItemInfo, bool createOnly = false)
        {
            var logger = LogUtil.getLogger();
            bool rslt = false;
            // Lists @tagID as the seed parameter for BuildInsertSQLCommand, and the matching value
            // is added after the command is built.
            List<string> seedParams = new List<string>() { "@tagID" };
            // Both branches start from this SQL, which drops and recreates #MigratedTagDocuments
            // from the named embedded resource.
            StringBuilder sql = BuildDropAndCreateTempTableSQL("DM2WebDB.Resources.MigratedTagDocuments.spb", typeof(sqlTagging), logger, "UpdateMigratedTagItemsStatus", "#MigratedTagDocuments");
            // tagID is not used in this branch. The appended SELECT * hands the temp table's rows
            // back through tagItemInfo, and the result is true regardless of what the table holds.
            if (createOnly)
            {
                SqlCommand cmd = new SqlCommand();
                sql.AppendFormat("; SELECT * FROM {0}", "#MigratedTagDocuments");
                cmd.CommandText = sql.ToString();
                tagItemInfo = doSelectCommand(cmd);
                rslt = true;
            }
            else if (sql != null)
            {
                // The command combines the temp-table SQL, the rows of tagItemInfo and the
                // procedure name. The method's result is the bool that doCommand returns.
                SqlCommand cmd = BuildInsertSQLCommand(tagItemInfo, "sp_dm2_UpdateTagMigrationStatus", "#MigratedTagDocuments", seedParams, sql);
                cmd.Parameters.AddWithValue("@tagID", tagID);
                rslt = doCommand(cmd);
            }
            return rslt;
        }
    }
}

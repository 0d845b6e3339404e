/*
 * Reads and writes result-set items in SQL Server tables such as DMResultSet, DMResultSetInfo and
 * DMContainerItem, using the command helpers inherited from sqlBase (doSelect, doSelectCommand,
 * doCommand, doSafeSelect, executeScalar). Most methods build a SqlCommand, either a stored
 * procedure or inline text, bind parameters, run it through one of those helpers and turn the
 * returned DataTable, output parameters or scalar into a simple result. Bulk writes first create a
 * temp table from an embedded DDL resource, fill it from a DataTable through
 * BuildInsertSQLCommand, and run the stored procedure in that same command. Reads that return
 * restore destinations check each file on disk and, for files that no longer exist, blank the path
 * and status in the returned data and send the affected ResultSetIDs to
 * sp_dm2_UpdateRestoreStatus. No fields are declared here, so calls share nothing but the database
 * and what the base class holds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using DM2ContentIndexingDataContract;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Xml.Linq;

namespace DM2WebDB.SQL2005 {
    /// <summary>
    /// Internal data-access class for result-set rows, mixing instance methods (which use
    /// base-class helpers such as BuildInsertSQLCommand) with static ones that only need the static
    /// sqlBase calls; it is sealed, so behavior is only extended by adding methods here.
    /// </summary>
    internal sealed class sqlResultSet : sqlBase {

        internal sqlResultSet() {
        }

        /// <summary>
        /// Copies column values from another dbBase: for every name in the dmResultSet.Columns enum
        /// it reads v by that name and stores the value here only when it is non-null, so keys
        /// outside the enum are ignored and null values leave this object's own entry untouched.
        /// </summary>
        internal sqlResultSet(dbBase v) {
            string[] cols = Enum.GetNames(typeof(dmResultSet.Columns));
            foreach (string col in cols)
            {
                if (v[col] != null) this[col] = v[col];
            }
        }
        /// <summary>
        /// Sends each DataTable of rsDataSet as its own batch through BulkInsert in temp-table mode
        /// (no data file path), and gathers every non-empty table BulkInsert returns into one
        /// DataSet. For example, a DataSet of two tables with 500 and 300 rows logs batches 1 and 2
        /// and yields tables named OutputResultsOfBatch1 and OutputResultsOfBatch2 when both return
        /// rows. The ref count ends up as the sum over batches, set in the finally block.
        /// </summary>
        internal DataSet BulkInsertWrapper(string containerID, string queryID, string userGUID, DataSet rsDataSet, bool isCompliancePolicy, int inputRowCount, ref int totalRowsInserted)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            int iTotalRowsInserted = 0;
            DataSet outputDS = new DataSet();
            DataTable outResultSetInfo = null;
            try
            {
                int iBatch = 0;
                for (int i = 0; i < rsDataSet.Tables.Count; i++)
                {
                    outResultSetInfo = rsDataSet.Tables[i];
                    iBatch = i + 1;
                    // The batch progress lines are written at Error level, so they appear whatever
                    // the debug level is, but only when there is more than one batch to report.
                    if (rsDataSet.Tables.Count > 1) evLog.Error("sqlResultSet::BulkInsertWrapper", "Sending batch #{0} out of {1} with {2} rows out of total input rows {3}", iBatch, rsDataSet.Tables.Count, outResultSetInfo.Rows.Count, inputRowCount);
                    // BulkInsert writes the batch's inserted-row count into the ref argument when
                    // the procedure returns a message row; the loop adds that value to its own
                    // running total.
                    DataTable outputTbl = this.BulkInsert(containerID, queryID, userGUID, outResultSetInfo, null, isCompliancePolicy, true, ref totalRowsInserted);
                    iTotalRowsInserted += totalRowsInserted;
                    if (outputTbl != null && outputTbl.Rows.Count > 0)
                    {
                        // The name carries the one-based batch number so each output table stays
                        // unique inside outputDS, which rejects two tables with the same name.
                        outputTbl.TableName = string.Format("OutputResultsOfBatch{0}", iBatch);
                        outputDS.Tables.Add(outputTbl);
                    }
                    if (rsDataSet.Tables.Count > 1) evLog.Error("sqlResultSet::BulkInsertWrapper", "Database processing of batch #{0} completed.", iBatch);
                }
            }
            finally
            {
                // Runs even when a batch throws (BulkInsert rethrows), so the caller's ref count
                // always reflects the sum of the batches that finished before the failure.
                totalRowsInserted = iTotalRowsInserted;
            }
            return outputDS;
        }

        /// <summary>
        /// Runs sp_dm2_AddResultSetBulk in one of two modes. With enableRemoteDB the rows of rsData
        /// go into a #tmpBulkResultSet temp table built from an embedded DDL resource, and the
        /// procedure runs in the same command; without it, the procedure is called with only a data
        /// file path, which must exist on disk. The first result table of the procedure is returned
        /// and the second is read as a message row holding RowsInserted, OutputMessage and
        /// MessageLogLevel. Exceptions are logged and rethrown; returns null when nothing was run.
        /// </summary>
        internal DataTable BulkInsert(string containerID, string queryID, string userGUID, DataTable rsData, string dataFilePath, bool isCompliancePolicy, bool enableRemoteDB
            , ref int totalRowsInserted)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable outResultSetInfo = null;
            DataTable outputTbl = null;
            // Default level for logging the procedure's message; it only matters when a message is
            // set, and a message row with a null MessageLogLevel sets the level to 0 instead.
            int messageLogLevel = 4;
            string outputMessage = string.Empty;

            // Null identifiers become empty strings because SqlClient treats a parameter whose
            // Value is null as not supplied, which a stored procedure call rejects.
            if (containerID == null) containerID = "";
            if (queryID == null) queryID = "";
            evLog.DebugLvl("sqlResultSet::BulkInsert", 5, "Received Parameters: containerID[{0}], queryID[{1}], dataFilePath[{2}]", containerID, queryID, dataFilePath);
            SqlCommand cmd = null;
            // Reused as a "go ahead" flag: it starts as the requested mode, becomes whether the
            // data file exists in file mode, and finally becomes whether a command was actually
            // built.
            bool bEnableRemoteDB = enableRemoteDB;
            try
            {
                #region CheckFilePathExists
                if (!bEnableRemoteDB)
                {
                    // In file mode a blank path leaves the flag false, so the procedure is skipped
                    // and the method returns null.
                    if (string.IsNullOrWhiteSpace(dataFilePath))
                    {
                        evLog.DebugLvl("sqlResultSet::BulkInsert", 1, "Returning from here as data file path not provided.");
                    }
                    else
                    {
                        // The existence check runs on the file system of this process, so the path
                        // has to be reachable from this machine, not only from the database
                        // server.
                        bEnableRemoteDB = (new FileInfo(dataFilePath).Exists);
                        if (!bEnableRemoteDB) evLog.DebugLvl("sqlResultSet::BulkInsert", 1, "DB call skipped as data file path provided [{0}] is invalid.", dataFilePath);
                    }
                }
                #endregion

                #region InvokeStored
                if (bEnableRemoteDB)
                {
                    DateTime startTime = DateTime.Now;
                    DataSet outputSet = null;

                    // Names of the procedure's scalar parameters, handed to BuildInsertSQLCommand
                    // together with the temp table name; the same five names are bound with values
                    // just below.
                    List<string> altTableParams = new List<string>(new string[] { "@i_DataFilePath", "@i_ContainerID", "@i_QueryID", "@i_isCompliancePolicy", "@i_UserGUID" });

                    if (enableRemoteDB)
                    {
                        // The temp table DDL comes from an embedded resource; if it cannot be
                        // produced, cmd stays null and the flag turns false, so no call is made.
                        StringBuilder sbCreateTbl = this.BuildDropAndCreateTempTableSQL("RenraVik.Resources.AddResultSetBulk.spb", typeof(sqlResultSet), evLog
                            , "sqlResultSet::BulkInsert", "#tmpBulkResultSet");
                        // first create the temp table with all input data
                        if (sbCreateTbl != null) cmd = this.BuildInsertSQLCommand(rsData, "sp_dm2_AddResultSetBulk", "#tmpBulkResultSet", altTableParams, sbCreateTbl);
                    }
                    else
                    {
                        // File mode: a plain stored procedure call where the procedure itself
                        // receives the data file path through @i_DataFilePath.
                        cmd = new SqlCommand("sp_dm2_AddResultSetBulk");
                        cmd.CommandType = CommandType.StoredProcedure;
                    }
                    bEnableRemoteDB = (cmd != null);
                    if (bEnableRemoteDB) {
                        cmd.Parameters.AddWithValue("@i_DataFilePath", (dataFilePath ?? string.Empty));
                        cmd.Parameters.AddWithValue("@i_ContainerID", containerID);
                        cmd.Parameters.AddWithValue("@i_QueryID", queryID);
                        // The compliance flag goes over as the string "1" or "0", not as a bit or
                        // int.
                        cmd.Parameters.AddWithValue("@i_isCompliancePolicy", ((isCompliancePolicy ? 1 : 0).ToString()));
                        cmd.Parameters.AddWithValue("@i_UserGUID", userGUID);

                        // doSelect returns every result set of the procedure as tables of one
                        // DataSet, in the order the procedure selects them.
                        outputSet = doSelect(cmd);

                        DateTime endTime = DateTime.Now;
                        evLog.DebugLvl("sqlResultSet::BulkInsert", 2, "Total time taken by sp_dm2_AddResultSetBulk :[{0}]ms ", (endTime - startTime).TotalMilliseconds);
                    }
                    
                    if (outputSet != null)
                    {
                        // Table 0 is the result-set information handed back to the caller, table 1
                        // the status/message row; either may be absent if the procedure returns
                        // fewer result sets.
                        outResultSetInfo = outputSet.Tables.Count > 0 ? outputSet.Tables[0] : null;
                        outputTbl = outputSet.Tables.Count > 1 ? outputSet.Tables[1] : null;

                        // A DataTable can belong to only one DataSet, so table 0 is detached here;
                        // otherwise BulkInsertWrapper could not add the returned table to its own
                        // DataSet.
                        if (outResultSetInfo != null) outputSet.Tables.Remove(outResultSetInfo);

                        if (outputTbl != null && outputTbl.Rows.Count > 0)
                        {
                            DataRow msgRow = outputTbl.Rows[0];
                            object objRowsInserted = msgRow["RowsInserted"];
                            object objOutputMessage = msgRow["OutputMessage"];
                            object objMsgLogLevel = msgRow["MessageLogLevel"];

                            // Each message column is DBNull-checked on its own: a null
                            // RowsInserted yields 0 rows, a null message yields nothing logged, a
                            // null level yields 0.
                            totalRowsInserted = (objRowsInserted != DBNull.Value) ? Convert.ToInt32(objRowsInserted) : 0;
                            outputMessage = (objOutputMessage != DBNull.Value) ? Convert.ToString(objOutputMessage) : string.Empty;
                            messageLogLevel = (objMsgLogLevel != DBNull.Value) ? Convert.ToInt32(objMsgLogLevel) : 0;
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                evLog.Error("sqlResultSet::BulkInsert", "Failed to execute the command [sp_dm2_AddResultSetBulk].");
                evLog.Error("sqlResultSet::BulkInsert", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(),ex.Message);
                evLog.DebugLvl("sqlResultSet::BulkInsert", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                if (ex.InnerException != null)
                {
                    evLog.Error("sqlResultSet::BulkInsert", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
                    evLog.DebugLvl("sqlResultSet::BulkInsert", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
                }
                // Rethrows after logging with the stack intact, so callers still see the failure
                // while the finally block below logs any message already read.
                throw;
            }
            finally
            {
                // Logs the procedure's own message at the level the procedure chose, for example a
                // MessageLogLevel of 2 makes it visible at debug level 2 and above.
                if (!string.IsNullOrEmpty(outputMessage)) evLog.DebugLvl("sqlResultSet::BulkInsert", messageLogLevel, outputMessage);
            }
            // Null when the procedure was skipped or returned no tables.
            return outResultSetInfo;

        }

        /// <summary>
        /// Writes a restore job ID onto every item listed in prsItem.paths via
        /// sp_dm2_UpdateRestoreJobIDBulk. The items are turned into a DataTable, loaded into the
        /// #UpdateRestoreJobIDBulk temp table and passed on together with the user GUID and job ID.
        /// Zero paths count as success without touching the database; an unavailable DDL resource
        /// or any exception yields false.
        /// </summary>
        public bool BulkUpdateRestoreJobID(string userGUID, int restoreJobID, CVGuiMsg.InsertPowerRstSearchPathReq prsItem)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool returnStatus = false;

            evLog.DebugLvl("sqlResultSet::BulkUpdateRestoreJobID", 5, "Received Parameters: userGUID[{0}], restoreJobID[{1}], data[{2}]", userGUID, restoreJobID, prsItem.ToString());
            try
            {
                DataTable inTbl = null;
                List<string> altTableParams = new List<string>(new string[] { "@i_UserGUID", "@i_RestoreJobID" });

                // Row layout comes from a database-defined schema, so the column names set in
                // populateRestoreJobIdBulkTable must exist in that table.
                inTbl = populateRestoreJobIdBulkTable(prsItem);

                if (inTbl == null || inTbl.Rows.Count == 0)
                {
                    // Nothing to update counts as success, so callers can pass an empty path list
                    // without special handling.
                    returnStatus = true;
                }
                else
                {
                    StringBuilder sbCreateTbl = this.BuildDropAndCreateTempTableSQL("RenraVik.Resources.UpdateRestoreJobIDBulkTbl.spb", typeof(sqlResultSet), evLog
                            , "sqlResultSet::BulkUpdateRestoreJobID", "#UpdateRestoreJobIDBulk");
                    // If the DDL resource cannot be produced, returnStatus stays false and no
                    // command runs.
                    if (sbCreateTbl != null)
                    {
                        SqlCommand cmd = this.BuildInsertSQLCommand(inTbl, "sp_dm2_UpdateRestoreJobIDBulk", "#UpdateRestoreJobIDBulk", altTableParams, sbCreateTbl);
                        cmd.Parameters.AddWithValue("@i_UserGUID", userGUID);
                        cmd.Parameters.AddWithValue("@i_RestoreJobID", restoreJobID);
                        // The outcome is doCommand's own result, so a call that runs but reports
                        // failure also yields false.
                        returnStatus = doCommand(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                evLog.Error("sqlResultSet::BulkUpdateRestoreJobID", "Exception preparing or executing stored procedure sp_dm2_UpdateRestoreJobIDBulk.");
                evLog.logException("sqlResultSet::BulkUpdateRestoreJobID", ex);
                returnStatus = false;
            }
            return returnStatus;
        }

        /// <summary>
        /// Gets an empty table with the right schema from sp_dm2_CreateRestoreJobIDBulkTbl and adds
        /// one row per entry of prsItem.paths, mapping each item's commcell number, archive file ID
        /// and offset, index GUID, app type and file name onto columns named after
        /// dmResultSet.Columns.
        /// </summary>
        private static DataTable populateRestoreJobIdBulkTable(CVGuiMsg.InsertPowerRstSearchPathReq prsItem)
        {
            /*
             * The column sequence of the table generated by below stored procedure,
             * should have the same sequence as shown first row of of each resultset, just inside the try clause
             * -- Header -- CommCellNumber,aFileID,aFileOffset,IndexGUID,AppType,OriginalFullPath
             */
            DataTable tbl = doSelectCommand(new SqlCommand("sp_dm2_CreateRestoreJobIDBulkTbl") { CommandType = CommandType.StoredProcedure });
            DataRow r = null;
            CVGuiMsg.PowerRstSearchItem item = null;
            // With zero paths the loop adds nothing and the caller sees an empty table, which it
            // treats as success.
            for (int i = 0; i < prsItem.paths.Count; i++)
            {
                item = prsItem.paths[i];
                r = tbl.NewRow();
                // Column names come from the enum's ToString, so renaming an enum member breaks
                // the match with the schema returned by the procedure.
                r[dmResultSet.Columns.CommCellNumber.ToString()] = item.ccNumber;
                r[dmResultSet.Columns.aFileID.ToString()] = item.archiveFileId;
                r[dmResultSet.Columns.aFileOffset.ToString()] = item.archiveFileOffset;
                r[dmResultSet.Columns.IndexGUID.ToString()] = item.turboguid;
                r[dmResultSet.Columns.AppType.ToString()] = item.appType;
                r[dmResultSet.Columns.OriginalFullPath.ToString()] = item.fileName;
                tbl.Rows.Add(r);
            }
            return tbl;
        }

        /// <summary>
        /// Runs sp_dm2_BulkGetDestPathForItems with a data file path and returns its table; a null
        /// or empty path, or a file that does not exist locally, returns null without calling the
        /// database.
        /// </summary>
        public DataTable BulkGetDestPathForItems(string dataFilePath, DbConnection conn)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable returnTable = null;

            evLog.DebugLvl("sqlResultSet::BulkGetDestPathForItems", 5, "Received Parameters: dataFilePath[{0}]", dataFilePath);

            #region CheckFilePathExists
            if (dataFilePath == null || dataFilePath == string.Empty)
            {
                evLog.DebugLvl("sqlResultSet::BulkGetDestPathForItems", 5, "Returning from here as filepath is incorrect.");
                return returnTable;
            }

            if (!(new FileInfo(dataFilePath).Exists))
            {
                evLog.DebugLvl("sqlResultSet::BulkGetDestPathForItems", 5, "Returning from here as file does not exist.");
                return returnTable;
            }
            #endregion

            #region InvokeStored
            SqlCommand cmd = new SqlCommand("sp_dm2_BulkGetDestPathForItems") { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_DataFilePath", dataFilePath);

            returnTable = doSelectCommand(cmd);
            #endregion

            return returnTable;
        }

        /// <summary>
        /// Page-based overload: forwards with offset 0, so the page number and page count defaults
        /// of the full overload apply.
        /// </summary>
        internal DataTable GetResultSet(string containerID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, bool fetchEmailsFlag, bool fetchFilesFlag)
        {
            return GetResultSet(containerID, startPageNumber, itemsOnPage, numPages, orderByClause, fetchEmailsFlag, fetchFilesFlag, 0);
        }

        /// <summary>
        /// Offset-based overload: passes page number and page count as 0 with the given offset. For
        /// example offset 40 and limit 20 reach the procedure as startPage 0, itemsOnPage 20,
        /// numPages 0, offset 40; with offset 0 the full overload turns those into page 1 of one
        /// page of 20.
        /// </summary>
        internal DataTable GetResultSet(string containerID, int offset, int limit, string orderByClause, bool fetchEmailsFlag, bool fetchFilesFlag)
        {
            return GetResultSet(containerID, 0, limit, 0, orderByClause, fetchEmailsFlag, fetchFilesFlag, offset);
        }

        /// <summary>
        /// Fetches one window of a container's items through sp_dm2_GetResultSet after normalizing
        /// the paging inputs, then checks the returned restore destinations on disk through
        /// UpdateRestoreStatus before returning the table.
        /// </summary>
        internal DataTable GetResultSet(string containerID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, bool fetchEmailsFlag, bool fetchFilesFlag, int offset)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            if (containerID == null) containerID = "";
            // Page defaults apply only when no positive offset is given; with an offset the page
            // number and page count are passed as they arrived.
            if (startPageNumber <= 0 && offset <= 0) startPageNumber = 1;
            // The page size defaults to 10 in both paging modes.
            if (itemsOnPage <= 0) itemsOnPage = 10;
            if (numPages <= 0 && offset <= 0) numPages = 1;
            // Without an explicit order, items come newest first by container item create time;
            // the clause is sent as a string parameter and applied by the procedure.
            if (string.IsNullOrEmpty(orderByClause)) orderByClause = "DMContainerItem.CreateTime DESC";
            evLog.DebugLvl("sqlResultSet::Select", 5, "Received Parameters: containerID[{0}], startPageNumber[{1}], itemsOnPage[{2}]\r\n                    , numPages[{3}], orderByClause[{4}], offset[{5}]", containerID, startPageNumber, itemsOnPage, numPages, orderByClause, offset);

            DateTime start = DateTime.Now;
            SqlCommand cmd = new SqlCommand("sp_dm2_GetResultSet");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_ContainerID", containerID);
            cmd.Parameters.AddWithValue("@i_StartPageNumber", startPageNumber);
            cmd.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
            cmd.Parameters.AddWithValue("@i_NumPages", numPages);
            cmd.Parameters.AddWithValue("@i_OrderByClause", orderByClause);
            // The email and file filters are sent as the strings "1" and "0".
            cmd.Parameters.AddWithValue("@i_GetEmailsFlag", ((fetchEmailsFlag) ? "1" : "0"));
            cmd.Parameters.AddWithValue("@i_GetFilesFlag", ((fetchFilesFlag) ? "1" : "0"));
            cmd.Parameters.AddWithValue("@i_offset", offset);

            DataTable outputTbl = doSelectCommand(cmd);
            DateTime end = DateTime.Now;
            evLog.DebugLvl("sqlResultSet::Select", 1, "Total time taken by sp_dm2_GetResultSet :[{0}]ms for offset [{1}]", (end - start).TotalMilliseconds, offset);
            // Rows whose destination file no longer exists are reset in the returned table and in
            // the database before the caller sees them.
            UpdateRestoreStatus(outputTbl);
            return outputTbl;
        }

        /// <summary>
        /// Returns items of a container that the procedure reports as not restored, passing the
        /// compliance flag as the string "1" or "0".
        /// </summary>
        internal DataTable SelectNonRestoredItemsByContainerId(string containerID, bool isCompliancePolicy)
        {
            SqlCommand cmd = new SqlCommand("sp_dm2_GetNonRestoredItems");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_ContainerID", containerID);
            cmd.Parameters.AddWithValue("@i_isCompliancePolicy", ((isCompliancePolicy) ? 1 : 0).ToString());

            return doSelectCommand(cmd);
        }
        // Select Nonrestored items based on input items 
        internal DataTable SelectNonRestoredItemsByResultSetItemsList(string resultSetItemList, string containerID)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            evLog.DebugLvl("sqlResultSet::SelectNonRestoredItemsByResultSetItemsList", 5, "Received Parameters: containerID[{0}]", containerID);

            // Without a container the method returns an empty table rather than null, so callers
            // can iterate the result directly.
            if (string.IsNullOrEmpty(containerID))
            {
                evLog.DebugLvl("sqlResultSet::SelectNonRestoredItemsByResultSetItemsList", 1, "Failed to Proceed as no container specified: containerID[{0}]", containerID);
                return new DataTable();
            }
            // The procedure receives the list wrapped in parentheses; for example "a,b" is sent as
            // "(a,b)". The compliance flag is fixed at 0 here.
            resultSetItemList = "(" + resultSetItemList + ")";

            SqlCommand cmd = new SqlCommand("sp_dm2_GetNonRestoredItems");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_ContainerID", containerID);
            cmd.Parameters.AddWithValue("@i_ResultSetIDList", resultSetItemList);
            cmd.Parameters.AddWithValue("@i_isCompliancePolicy", 0);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns item status rows for a list of ResultSetIDs through
        /// sp_dm2_GetResultSetItemStatus; a list of two characters or fewer skips the call and
        /// returns null.
        /// </summary>
        internal DataTable Select(string resultSetItemList)
        {
            DataTable outputTbl = null;
            if (resultSetItemList.Length > 2)
            {
                // Same wrapping as above: the list arrives at the procedure inside parentheses.
                resultSetItemList = "(" + resultSetItemList + ")";
                SqlCommand cmd = new SqlCommand("sp_dm2_GetResultSetItemStatus");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_ResultSetIDList", resultSetItemList);
                outputTbl = doSelectCommand(cmd);
            }
            return outputTbl;
        }
        /// <summary>
        /// Selects full DMResultSet rows for a list of IDs with an IN clause; any exception is
        /// logged and yields null.
        /// </summary>
        internal DataTable Select(List<string> resultSetIDs)
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                // AddArrayParameters adds one parameter per ID to cmd using the "RS" prefix and
                // returns the text of their names, which goes between the IN parentheses.
                string inParams = this.AddArrayParameters<string>(cmd, resultSetIDs.ToArray(), "RS");
                string strSql = string.Format("Select * from DMResultSet where ResultSetID in ({0})", inParams);
                cmd.CommandText = strSql;
                return doSelectCommand(cmd);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("Select", ex);
                return null;
            }
        }

        /// <summary>
        /// Runs the given text as a query and returns its table; null or empty text returns null
        /// without a database call.
        /// </summary>
        internal DataTable SelectFromQuery(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return null;
            return doSelectCommand(new SqlCommand(sql) { CommandType = CommandType.Text });
        }

        /// <summary>
        /// delete the items corresponding the Document Ids.
        /// After deletion the container item count becomes 0, the container is marked for deletion.
        /// </summary>
        /// <param name="docIds"></param>
        /// <param name="containerGuid"></param>
        /// <returns></returns>
        internal int DeleteItemsByDocId(IEnumerable<string> docIds, string containerGuid)
        {
            // Builds the XML the procedure expects: for example IDs "a" and "b" give <root><doc
            // id="a" /><doc id="b" /></root>, and an empty sequence gives just <root></root>.
            StringBuilder docIdsXml = new StringBuilder("<root>");
            // -1 is what the caller gets when the scalar comes back as DBNull.
            int result = -1;
            foreach (string docId in docIds)
            {
                docIdsXml.AppendFormat("<doc id=\"{0}\" />", docId);
            }
            docIdsXml.Append("</root>");

            SqlParameter paramDocIdsXml = new SqlParameter("@i_documentIdsXml", docIdsXml.ToString());
            SqlParameter paramContainerGuid = new SqlParameter("@i_containerGuid", containerGuid);

            // The using block disposes the command once the scalar has been read, including on the
            // return path inside it.
            using (SqlCommand cmd = new SqlCommand
            {
                CommandText = "sp_dm2_deleteContainerItems",
                CommandType = CommandType.StoredProcedure
            })
            {
                cmd.Parameters.Add(paramDocIdsXml);
                cmd.Parameters.Add(paramContainerGuid);

                object intResult = executeScalar(cmd, "sqlResultSet.DeleteItemsByDocId", true);

                /// convert result 
                if (intResult != DBNull.Value)
                {
                    // If executeScalar returns a null reference instead of DBNull, Convert.ToInt32
                    // turns it into 0.
                    result = Convert.ToInt32(intResult);
                }

                return result;
            }
        }

        /// <summary>
        /// Deletes DMResultSetInfo rows by ID with one inline IN list; the result is doCommand's
        /// return value.
        /// </summary>
        internal bool DeleteContainerResultInfo(IEnumerable<int> resultSetInfoIds)
        {
            StringBuilder sbDeleteSql = new StringBuilder("delete DMResultSetInfo where ID in (");
            bool first = true;
            // All is used only to walk the sequence: the lambda always returns true, so every ID
            // is visited. For example 3, 7 and 9 produce "delete DMResultSetInfo where ID in (3,
            // 7, 9)"; the values are ints, so each piece is a plain number.
            resultSetInfoIds.All(i =>
            {
                sbDeleteSql.Append(((first) ? i.ToString() : string.Format(", {0}", i)));
                first = false;
                return true;
            }
            );

            sbDeleteSql.Append(")");

            return doCommand(new SqlCommand() { CommandText = sbDeleteSql.ToString(), CommandType = CommandType.Text });
        }

        /// <summary>
        /// Checks the restore destination of every row in a result table: for rows not of a
        /// compliance archiver app type whose non-empty DestinationPath no longer exists, it clears
        /// the path, sets RestoreJobID to 0 and RestoreStatus to Not_submitted in the row itself,
        /// then sends the collected ResultSetIDs to sp_dm2_UpdateRestoreStatus. Database errors are
        /// logged, not thrown, and the in-memory changes stay either way.
        /// </summary>
        internal void UpdateRestoreStatus(DataTable dt)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            String strFuncName = "sqlResultSet:UpdateRestoreStatus";
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                List<String> resultIdList = new List<String>();
                foreach (DataRow result in dt.Rows)
                {
                    //Check the file existence for old stubbed archiver item  , 
                    //we can find the dest path using   RestoreJobID=0 or null
                    //and 'Restore status' = 'Restored'
                    if (!Utilities.isComplianceArchiverApptype(Convert.ToInt32(result[dmResultSet.Columns.AppType.ToString()])))
                    {
                        // Field<string> maps DBNull to null and the coalesce turns it into "", so
                        // rows without a destination skip the file check.
                        String destPath = result.Field<string>(dmResultSet.Columns.DestinationPath.ToString()) ?? string.Empty;
                        if (destPath.Length > 0 && !CVFile.Exists(destPath))
                        {
                            //take resultsetid
                            String resultId = result.Field<string>(dmResultSet.Columns.ResultSetID.ToString()) ?? string.Empty;
                            // A row without a ResultSetID is still reset in memory but cannot be
                            // sent to the database.
                            if (!string.IsNullOrEmpty(resultId))
                                resultIdList.Add(resultId);

                            //and reset the RestoreJobId ,restorestatus
                            result[dmResultSet.Columns.DestinationPath.ToString()] = "";
                            result[dmResultSet.Columns.RestoreJobID.ToString()] = 0;
                            result[dmResultSet.Columns.RestoreStatus.ToString()] = (int)dmResultSet.ERestoreStatus.Not_submitted;
                            evLog.DebugLvl(strFuncName, 2 , "File [{0}] doesnot exists,its Resultsetid [{1}]", destPath , resultId);
                        }
                    }
                }

                //if there is any corrutped destinationpath, remove it from DMResultSet
                if (resultIdList.Count > 0)
                {
                    try
                    {
                        // The IDs go to the procedure as one comma-joined string, for example
                        // "A1,B2"; only the ResultSetID parameter is passed in this call.
                        string resultIDstr = String.Join(",", resultIdList.ToArray());
                        evLog.DebugLvl(strFuncName, 5, " ResultSetIds : [{0}]", resultIDstr);
                        SqlCommand cmd = new SqlCommand("sp_dm2_UpdateRestoreStatus");
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.ResultSetID.ToString(), resultIDstr);
                        sqlBase.doCommand(cmd);
                    }
                    catch (Exception ex)
                    {
                        evLog.logException(strFuncName, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Prunes result items via sp_dm2_PruneResultSetItemsBulk, passing the list as one string,
        /// Attribute 0, and a flag saying whether the list holds item IDs. The result is true
        /// whenever no exception escapes; doCommand's own return value is not read. Exceptions are
        /// logged with any inner exception and give false.
        /// </summary>
        internal bool deleteResultSetBulk(string resultSetItemList, string containerID, bool isItemIDList = false)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            evLog.DebugLvl("sqlResultSet::deleteResultSetBulk", 5, "Received Parameters: resultSetID[{0}], containerName[{1}]", resultSetItemList, containerID);

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_PruneResultSetItemsBulk") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_ResultSetIds", resultSetItemList);
                cmd.Parameters.AddWithValue("@i_containerID", containerID);
                cmd.Parameters.AddWithValue("@i_Attribute", 0);
                cmd.Parameters.AddWithValue("@i_InputAsItemID", (isItemIDList ? 1 : 0));
                doCommand(cmd);

                return true;
            }
            catch (Exception ex)
            {
                evLog.Error("sqlResultSet::deleteResultSetBulk", "Failed to execute the command [sp_dm2_PruneResultSetItemsBulk].");
                evLog.Error("sqlResultSet::deleteResultSetBulk", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
                evLog.DebugLvl("sqlResultSet::deleteResultSetBulk", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                if (ex.InnerException != null)
                {
                    evLog.Error("sqlResultSet::deleteResultSetBulk", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
                    evLog.DebugLvl("sqlResultSet::deleteResultSetBulk", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the restore status of one item, identified by ResultSetID and row ID, through
        /// sp_dm2_UpdateRestoreStatus; the status enum is sent as its int value. Any exception
        /// gives false without logging, and doCommand's return value is not read.
        /// </summary>
        internal bool UpdateRestoreStatus(string resultSetId, dmResultSet.ERestoreStatus newRestoreStatus, long resultID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateRestoreStatus");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.ResultSetID.ToString(), resultSetId);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.RestoreStatus.ToString(), (int)newRestoreStatus);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.ID.ToString(), resultID);
                doCommand(cmd);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts a container's items that have a DMResultSet row and whose container item
        /// Attribute has bit value 4 clear, optionally limited to one restore status;
        /// ERestoreStatus.ANY drops the status filter. Both queries read with READUNCOMMITTED, so
        /// uncommitted rows may be counted.
        /// </summary>
        internal int GetResultSetCount(string containerID, dmResultSet.ERestoreStatus restoreStatus)
        {
            int count = 0;
            if (containerID == null) containerID = "";
            string strSql = "";
            if (restoreStatus == dmResultSet.ERestoreStatus.ANY)
            {
                strSql = "select count(*) from dmcontainerItem as CI WITH (READUNCOMMITTED), dmResultSet as RS WITH (READUNCOMMITTED) where CI.ContainerID = @containerID AND RS.ResultSetId = CI.ResultSetId AND (CI.Attribute & 4) = 0";
            }
            else
            {
                strSql = "select count(*) from dmcontainerItem as CI WITH (READUNCOMMITTED), dmResultSet as RS WITH (READUNCOMMITTED) where CI.ContainerID = @containerID AND RS.ResultSetId = CI.ResultSetId AND (CI.Attribute & 4) = 0 AND RS.RestoreStatus = @restoreStatus";
            }
            SqlCommand cmd = new SqlCommand(strSql)
            {
                CommandType = CommandType.Text
            };
            cmd.Parameters.AddWithValue("@containerID", containerID);
            // The status parameter is bound in both cases; with ANY the text simply never refers
            // to it.
            cmd.Parameters.AddWithValue("@restoreStatus", (int)restoreStatus);
            DataTable outputTbl = doSelectCommand(cmd);
            if (outputTbl != null && outputTbl.Rows != null)
            {
                // count(*) without GROUP BY always yields exactly one row, so Rows[0] exists when
                // the query runs; TryParse leaves 0 if the value cannot be parsed.
                int.TryParse(outputTbl.Rows[0][0].ToString(), out count);
            }
            return count;
        }

        /// <summary>
        /// Counts a container's items (Attribute bit value 4 clear), filtered by app type flags.
        /// When both flags are true the count comes from DMContainerItem alone, with no join and no
        /// app type filter.
        /// </summary>
        internal int GetResultSetCount(string containerID, bool fetchEmailsFlag, bool fetchFilesFlag)
        {
            int count = 0;
            string strSql = string.Empty;
            SqlCommand cmd;
            if ((fetchEmailsFlag && fetchFilesFlag))
            {
                cmd = new SqlCommand("SELECT COUNT(DMContainerItem.ResultSetID)FROM DMContainerItem AS DMContainerItem WITH (READUNCOMMITTED) " +
                                     "WHERE (DMContainerItem.ContainerID = @containerID)  AND  (DMContainerItem.Attribute & 4) = 0 ");
            }
            else
            {
                // The join keeps app types where IsEmailAppType equals the email flag or
                // IsFileAppType equals the file flag; for example emails only sends '1' and '0',
                // which keeps types flagged as email plus types not flagged as file.
                strSql = string.Format(@"SELECT COUNT(DMContainerItem.ResultSetID)FROM DMResultSet AS DMResultSet WITH (READUNCOMMITTED) 
				                INNER JOIN DMContainerItem AS DMContainerItem WITH (READUNCOMMITTED)		
				                ON	DMResultSet.ResultSetID = DMContainerItem.ResultSetID AND
					                (DMContainerItem.Attribute & 4) = 0 
                                    AND DMResultSet.AppType IN (SELECT distinct AppTypeId FROM DMUIAppTypeMap AS AT WITH (READUNCOMMITTED) 
					                WHERE AT.IsEmailAppType = @fetchEmailsFlag OR AT.IsFileAppType = @fetchFilesFlag)
			                    WHERE (DMContainerItem.ContainerID = @containerID)");

                cmd = new SqlCommand(strSql);
                cmd.Parameters.AddWithValue("@fetchEmailsFlag", ((fetchEmailsFlag) ? "1" : "0"));
                cmd.Parameters.AddWithValue("@fetchFilesFlag", ((fetchFilesFlag) ? "1" : "0"));
            }
            // Command type and the container parameter are set after either branch, so both
            // queries share them.
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@containerID", containerID);
            DataTable outputTbl = doSelectCommand(cmd);
            if (outputTbl != null && outputTbl.Rows != null)
            {
                int.TryParse(outputTbl.Rows[0][0].ToString(), out count);
            }
            return count;
        }

        internal bool UpdateRestoreStatus(int restoreJobID, dmResultSet.ERestoreStatus oldRestoreStatus, dmResultSet.ERestoreStatus newRestoreStatus)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateRestoreStatus");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.RestoreJobID.ToString(), restoreJobID);
                cmd.Parameters.AddWithValue("@i_Old" + dmResultSet.Columns.RestoreStatus.ToString(), (int)oldRestoreStatus);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.RestoreStatus.ToString(), (int)newRestoreStatus);
                doCommand(cmd);
            }
            catch
            {
                return false;
            }
            return true;
        }

        internal bool UpdateJMRestoreStatus(int restoreJobID, dmResultSet.ERestoreStatus oldRestoreStatus, int newRestoreStatus)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateRestoreStatus");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.RestoreJobID.ToString(), restoreJobID);
                cmd.Parameters.AddWithValue("@i_Old" + dmResultSet.Columns.RestoreStatus.ToString(), (int)oldRestoreStatus);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.RestoreStatus.ToString(), newRestoreStatus);
                cmd.Parameters.AddWithValue("@i_IsJM", 1);
                doCommand(cmd);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes an XML payload of status changes to sp_dm2_UpdateJMRestoreStatusBulk; exceptions
        /// are logged and give false, otherwise true regardless of doCommand's value.
        /// </summary>
        internal bool UpdateJMRestoreStatusBulk(string i_xml)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateJMRestoreStatusBulk");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_xml", i_xml);
                doCommand(cmd);
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException("sqlResultSet:UpdateJMRestoreStatusBulk", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assigns a restore job ID to one item identified by commcell number, archive file ID and
        /// offset within the user's named container; null user GUID or container name are sent as
        /// empty strings. Parameter names are built from dmContainer and dmResultSet enum names, so
        /// those must match the procedure's parameters.
        /// </summary>
        internal bool UpdateRestoreJobID(string userGUID, string containerName, int commCellNumber, long aFileID, long aFileOffset, int restoreJobID)
        {
            if (userGUID == null) userGUID = "";
            if (containerName == null) containerName = "";
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateRestoreJobID");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmContainer.Columns.UserGUID.ToString(), userGUID);
                cmd.Parameters.AddWithValue("@i_" + dmContainer.Columns.ContainerName.ToString(), containerName);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.CommCellNumber.ToString(), commCellNumber);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.aFileID.ToString(), aFileID);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.aFileOffset.ToString(), aFileOffset);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.RestoreJobID.ToString(), restoreJobID);
                doCommand(cmd);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a trimmed copy of the request for serialization: header fields are copied and
        /// each result item is rebuilt with only the listed fields, so anything else on the items
        /// (such as metaData or restoreStatus) is left out of the encoded XML. A null request gives
        /// an empty request whose input is null.
        /// </summary>
        private static GetResultItemsMetaDataReq getModifiedRequest(GetResultItemsMetaDataReq inpRequest)
        {
            GetResultItemsMetaDataReq modifiedRequest = new GetResultItemsMetaDataReq();
            if (inpRequest != null)
            {
                modifiedRequest.userGuid = inpRequest.userGuid;
                modifiedRequest.sharedEntities = inpRequest.sharedEntities;
                modifiedRequest.engineId = inpRequest.engineId;
                modifiedRequest.currentContainer = inpRequest.currentContainer;

                modifiedRequest.input = new GResultItems();

                if (inpRequest != null && inpRequest.input != null && inpRequest.input.resultItem != null)
                {
                    // New GResultItem objects are created, so the caller's items are not the ones
                    // serialized; GetResultItemDetail later writes its results onto the caller's
                    // items, not onto these copies.
                    modifiedRequest.input.resultItem = inpRequest.input.resultItem.Select(item => new GResultItem
                    {
                        documentId = item.documentId,
                        commcellNo = item.commcellNo,
                        aFileId = item.aFileId,
                        aFileOffset = item.aFileOffset,
                        ResultItemID = item.ResultItemID,
                        tags = item.tags,
                        turboGuid = item.turboGuid,
                        filePath = item.filePath,
                        appId = item.appId,
                        appType = item.appType,
                        jobId = item.jobId,
                        modifiedTime = item.modifiedTime
                    }
                    ).ToList();
                }

            }
            return modifiedRequest;
        }

        /// <summary>
        /// Sends the rows marked SyncStatus 1 to sp_dm2_SyncResultSetOffset as a table-valued
        /// parameter and reports success when the procedure's first row has ErrorCode 0 or null.
        /// With no such rows it returns true without calling the database; an empty result from the
        /// procedure or any exception gives false.
        /// </summary>
        internal bool SyncTurboResults(DataTable tblItems)
        {
            bool status = false;
            DataTable outputTbl = null;
            EvDebugDM2Wrapper evLog = EvDebugHelper.getLogger();
            try
            {
                //Sync only latest indexed items with search engine.
                DataView syncView = new DataView(tblItems, "SyncStatus IN (1)", "", DataViewRowState.CurrentRows);
                evLog.DebugLvl("sqlResultSet::SyncTurboResults",1, "Sync Result Offset in DMResultset needed for #{0} number of items", syncView.Count);
                if (syncView.Count > 0)
                {
                    SqlCommand cmd = new SqlCommand("sp_dm2_SyncResultSetOffset");
                    cmd.CommandType = CommandType.StoredProcedure;
                    // ToTable copies the filtered rows with every column of tblItems, so the
                    // table's column layout must line up with the DMItemsToSyncWithIndexingTypeV2
                    // type on the server.
                    SqlParameter param = cmd.Parameters.AddWithValue("@ItemsToSync", syncView.ToTable());
                    param.TypeName = "DMItemsToSyncWithIndexingTypeV2";
                    param.SqlDbType = SqlDbType.Structured;
                    // The extra argument is true only at debug level 10 or higher.
                    outputTbl = doSelectCommand(cmd, (EvDebugHelper.getLogger().GetLogLevel() >= 10));
                    if (outputTbl != null && outputTbl.Rows.Count > 0)
                    {
                        DataRow outputRow = outputTbl.Rows[0];
                        // A null ErrorCode counts as 0, i.e. success.
                        int errorCode = (outputRow.IsNull("ErrorCode") ? 0 : Convert.ToInt32(outputRow["ErrorCode"]));
                        status = (errorCode == 0);
                        if (!status)
                        {
                            string errorMessage = (outputRow.IsNull("ErrorMessage") ? string.Empty : Convert.ToString(outputRow["ErrorMessage"]));
                            EvDebugHelper.getLogger().DebugLvl("sqlResultSet::SyncTurboResults", 1, "Database returned error code:[{0}], error message:[{1}]", errorCode, errorMessage);
                        }
                    }
                }
                else
                {
                    status = true;
                }
            }
            catch (Exception exc)
            {
                evLog.DebugLvl("sqlResultSet::SyncTurboResults", 1, "Error in routine which executes sp_dm2_SyncTurboResultSet");
                evLog.logException("sqlResultSet::SyncTurboResults", exc);
            }
            return status;
        }

        /// <summary>
        /// Fills in database metadata for the items of a request and returns the request's own
        /// GResultItems with those items updated in place. A trimmed copy of the request is encoded
        /// to XML and sent to sp_dm2_GetResultItemDetail; each returned row is keyed the same way
        /// as the request items, and every request item with that key receives container, tag,
        /// legal hold, restore status, comment and destination data. Destinations whose file no
        /// longer exists are cleared and their IDs reset in the database after the loop.
        /// </summary>
        internal static GResultItems GetResultItemDetail(GetResultItemsMetaDataReq request, bool updateLatestRestoreIndex)
        {
            DataSet ds = null;
            GResultItems result = new GResultItems();

            if (request != null)
            {

                // Both settings are read once per call and then applied to every item.
                bool isForceRemoveJournalSettingSet = dmSetting.HasForceRemoveJournalEnvelopeSetting;
                // Destinations under the restore folder's CVRecall subfolder are treated
                // differently when journal items are checked below.
                string recallFrameworkPath = Path.Combine(dmConf.getRestoreFolderPath(), "CVRecall");
                EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 4, string.Format("Remove journal setting:[{0}]. CVRecall path:[{1}]", isForceRemoveJournalSettingSet, recallFrameworkPath));

                // Filled lazily, at most once per call, and only when an item of app type 137 with
                // a destination needs it.
                HashSet<int> hsetJournalAccountsConfigured = null;
                string requestDataStr = string.Empty;
                try
                {
                    // From here result refers to the caller's own item list, so every change below
                    // is visible through the request as well.
                    result = request.input;
                    GetResultItemsMetaDataReq modifiedRequest = getModifiedRequest(request);
                    DateTime start = DateTime.Now;
                    // Encodes the trimmed copy, so only the fields getModifiedRequest copies reach
                    // the procedure.
                    requestDataStr = XmlManagedMsg.XMLEncoder.encode(modifiedRequest);
                    DateTime end = DateTime.Now;
                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 2, "Time taken to encode :[{0}]ms", (end - start).TotalMilliseconds);
                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 5, "Serialized request object..");
                }
                catch (Exception)
                {
                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 1, "Cannot proceed..Error serializing the request : [{0}]", requestDataStr);
                    // On an encoding failure the caller gets its items back unchanged.
                    return result;
                }

                // Stub force restore is off unless the ENABLE_STUB_FORCE_RESTORE setting says
                // otherwise.
                bool isStubForceRestoreEnabled = dmSetting.GetSettingBoolValue("ENABLE_STUB_FORCE_RESTORE", false);
                if (!string.IsNullOrEmpty(requestDataStr))
                {
                    SqlCommand cmd = new SqlCommand("sp_dm2_GetResultItemDetail");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@i_ItemsXML", requestDataStr);
                    try
                    {
                        DateTime start = DateTime.Now;
                        // Only the first table of the returned set is read.
                        ds = doSelect(cmd);
                        DateTime end = DateTime.Now;
                        EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 2, "Total time taken by sp_dm2_GetResultItemDetail :[{0}]ms", (end - start).TotalMilliseconds);
                        DataTable dataTable = null;
                        if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                        {
                            dataTable = ds.Tables[0];
                            List<GResultItem> requestItems = null;
                            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                            {
                                result = (request != null && request.input != null && request.input.resultItem != null) ? request.input : result;
                                // Maps each key to a list because several request items can share
                                // a key; all of them receive the same metadata from the matching
                                // row.
                                Dictionary<string, List<GResultItem>> requestItemsDict = GetResultItemDictV2(result);
                                // Collects ResultItemIDs whose destination file is gone, so one
                                // database update can reset them all after the loop.
                                List<string> listNotExistingFiles = new List<string>();
                                foreach (DataRow row in dataTable.Rows)
                                {
                                    try
                                    {
                                        // Each nullable column is read on its own: DBNull numbers
                                        // stay 0 and DBNull strings become "" through
                                        // Convert.ToString(null).
                                        object obj = (row["CommCellNumber"] != DBNull.Value) ? row["CommCellNumber"] : null;
                                        int commCellNo = 0;
                                        int appType = 0;
                                        long aFileId = 0;
                                        long aFileOffset = 0;
                                        if (obj != null) commCellNo = Convert.ToInt32(obj);
                                        obj = (row["aFileId"] != DBNull.Value) ? row["aFileId"] : null;
                                        if (obj != null) aFileId = Convert.ToInt64(obj);
                                        obj = (row["aFileOffSet"] != DBNull.Value) ? row["aFileOffSet"] : null;
                                        if (obj != null) aFileOffset = Convert.ToInt64(obj);
                                        obj = (row["documentId"] != DBNull.Value) ? row["documentId"] : null;
                                        string documentId = Convert.ToString(obj);
                                        obj = (row["IndexGUID"] != DBNull.Value) ? row["IndexGUID"] : null;
                                        string turboGuid = Convert.ToString(obj);
                                        obj = (row["filePath"] != DBNull.Value) ? row["filePath"] : null;
                                        string filePath = Convert.ToString(obj);
                                        obj = (row["appType"] != DBNull.Value) ? row["appType"] : null;
                                        if (obj != null) appType = Convert.ToInt32(obj);
                                        // Uses the same key function as GetResultItemDictV2, so a
                                        // database row and the request items it belongs to produce
                                        // identical keys.
                                        string itemKey = getItemKey(commCellNo, aFileId, aFileOffset, documentId, turboGuid, appType, filePath);

                                        requestItems = (requestItemsDict.ContainsKey(itemKey)) ? requestItemsDict[itemKey] : null;

                                        /// finds the related item in data table
                                        DataRow currRow = null;
                                        // For app type 106 the matching row is found by file path
                                        // and commcell number; it is the first row in the table
                                        // with that pair, which may be an earlier row than the one
                                        // being processed.
                                        if (106 == appType)
                                        {
                                            currRow = dataTable.AsEnumerable().Where(r => r.Field<string>("filePath") == filePath && r.Field<int>("CommCellNumber") == commCellNo).FirstOrDefault();
                                        }
                                        else
                                        {
                                            DataRow[] currRowList = dataTable.Select(string.Format("aFileId = {0} AND aFileOffSet = {1} AND CommCellNumber = {2}", aFileId,
                                                    aFileOffset, commCellNo));
                                            if (currRowList != null && currRowList.Length > 0)
                                            {
                                                // Prefers the row being processed when it is among
                                                // the matches, so duplicates of the same archive
                                                // location each use their own row; for example while
                                                // processing R2 of rows R1 and R2 sharing IDs,
                                                // currRow is R2.
                                                currRow = (Array.IndexOf(currRowList, row) >= 0) ? row : currRowList[0];
                                            }
                                        }

                                        // A database row whose key matches no request item is
                                        // skipped.
                                        if (currRow != null && requestItems != null && requestItems.Count > 0)
                                        {
                                            foreach (GResultItem item in requestItems)
                                            {
                                                // Each item gets a fresh metaData object, so when
                                                // two rows map to the same key the later row's
                                                // values win.
                                                item.metaData = new GResultItemMetaData();
                                                if (currRow["ResultSetId"] != DBNull.Value) item.ResultItemID = Convert.ToString(currRow["ResultSetId"]);
                                                if (currRow["ContainerList"] != DBNull.Value) item.metaData.containerIdList = ContainerNameUtil.getIdNameValues(Convert.ToString(currRow["ContainerList"]));
                                                if (currRow["DBTagGUIDList"] != DBNull.Value) item.metaData.DBtagIdList = Convert.ToString(currRow["DBTagGUIDList"]);
                                                if (currRow["TagGUIDList"] != DBNull.Value) item.metaData.tagIdList = Convert.ToString(currRow["TagGUIDList"]);
                                                if (currRow["LHGUIDList"] != DBNull.Value) item.metaData.legalHoldList = ContainerNameUtil.getIdNameValues(Convert.ToString(currRow["LHGUIDList"]));
                                                if (currRow["restoreStatus"] != DBNull.Value) item.restoreStatus = Convert.ToInt32(currRow["restoreStatus"]);
                                                if (currRow["LegalHoldStatus"] != DBNull.Value) item.metaData.legalHoldStatus = Convert.ToInt32(currRow["LegalHoldStatus"]);
                                                // The newer restore location is considered only for
                                                // items whose own archive IDs still equal the row's.
                                                if (item.aFileId == aFileId && item.aFileOffset == aFileOffset && item.commcellNo == commCellNo)
                                                {
                                                    // A positive UseNewRestoreIndex means the row also
                                                    // carries NewCCN, NewAFId and NewAFOF; if any of
                                                    // them were null the conversions would throw into
                                                    // the per-row catch, leaving the rest of this row's
                                                    // items unprocessed.
                                                    if (currRow["UseNewRestoreIndex"] != DBNull.Value && Convert.ToInt32(currRow["UseNewRestoreIndex"]) > 0)
                                                    {
                                                        EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 10, "Item matched by turboGuid by polling SP and latest Index returned from DB for item with turboguid:[{0}].\r\nInput parameter value of updateLatestRestoreIndex:[{1}]", turboGuid, updateLatestRestoreIndex);
                                                        // With updateLatestRestoreIndex the item's own IDs
                                                        // are overwritten; otherwise the new values are
                                                        // attached as custom properties and the item keeps
                                                        // its IDs.
                                                        if (updateLatestRestoreIndex)
                                                        {
                                                            item.commcellNo = Convert.ToInt32(currRow["NewCCN"]);
                                                            item.aFileId = Convert.ToInt64(currRow["NewAFId"]);
                                                            item.aFileOffset = Convert.ToInt64(currRow["NewAFOF"]);
                                                            EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 5, "Updating latest ccn/afiled/afileoffset: [{0}/{1}/{2}] on request result item as per DB.", item.commcellNo, item.aFileId, item.aFileOffset);
                                                        }
                                                        else
                                                        {
                                                            DM2WebLib.CustomGen.CustomPropertyHelper.setProp("NewCCN", currRow, 0, item);
                                                            DM2WebLib.CustomGen.CustomPropertyHelper.setProp("NewAFId", currRow, 0, item);
                                                            DM2WebLib.CustomGen.CustomPropertyHelper.setProp("NewAFOF", currRow, 0, item);
                                                        }
                                                    }
                                                }

                                                // A stubbed item under forced stub restore is
                                                // reported as not restored with no destination, and
                                                // the database destination is neither copied nor
                                                // checked.
                                                if (DM2WebLib.CustomGen.CustomPropertyHelper.isStubFlagSet(item) && isStubForceRestoreEnabled)
                                                {
                                                    item.restoreStatus = 0;
                                                    item.metaData.destinationPath = string.Empty;
                                                }
                                                else if (currRow["DestinationPath"] != DBNull.Value)
                                                {
                                                    item.metaData.destinationPath = Convert.ToString(currRow["DestinationPath"]);
                                                    string destinationPath = item.metaData.destinationPath;
                                                    if (destinationPath != null && destinationPath.Length > 0)
                                                    {
                                                        // An item counts as journal when its app type is a
                                                        // compliance archiver type, or when it has app type
                                                        // 137 and its appId is among the configured journal
                                                        // subclients.
                                                        bool isJournalAccount = Utilities.isComplianceArchiverApptype(item.appType);
                                                        if (!isJournalAccount && (item.appType == 137))
                                                        {
                                                            if (hsetJournalAccountsConfigured == null)
                                                                hsetJournalAccountsConfigured = dmClient.JournalV2SubClients;
                                                            // A null subclient set counts as "not a journal
                                                            // account".
                                                            isJournalAccount = hsetJournalAccountsConfigured?.Contains(item.appId) ?? false;
                                                        }

                                                        if (isJournalAccount)
                                                        {
                                                            // For journal items the file checked is a prefixed
                                                            // sibling: "c_" plus the name when under the
                                                            // CVRecall folder with the force-remove setting off,
                                                            // "e_" plus the name when the setting is on and the
                                                            // path is outside that folder, otherwise the path
                                                            // unchanged. For example <restore
                                                            // folder>\CVRecall\a\m.msg with the setting off
                                                            // checks <restore folder>\CVRecall\a\c_m.msg.
                                                            string strFileName = Path.GetFileName(destinationPath);
                                                            string strDirName = CVFile.GetParentDirectory(destinationPath, true, false);
                                                            string strNewPrefix = string.Empty;
                                                            // The folder test is a case-insensitive prefix
                                                            // match.
                                                            bool isRecallFramewokFile = destinationPath.StartsWith(recallFrameworkPath, StringComparison.OrdinalIgnoreCase);
                                                            if (isRecallFramewokFile && !isForceRemoveJournalSettingSet)
                                                            {
                                                                strNewPrefix = "c_" + strFileName;
                                                            }
                                                            else if (isForceRemoveJournalSettingSet && !isRecallFramewokFile)
                                                            {
                                                                strNewPrefix = "e_" + strFileName;
                                                            }
                                                            // Only the path checked for existence gets the
                                                            // prefix; item.metaData.destinationPath keeps the
                                                            // unprefixed value from the database.
                                                            if (!string.IsNullOrEmpty(strNewPrefix)) destinationPath = Path.Combine(strDirName, strNewPrefix);
                                                        }

                                                        // When the file is gone the item is reported as not
                                                        // restored with no destination, and its ID is queued
                                                        // for the database reset below.
                                                        if (!CVFile.Exists(destinationPath))
                                                        {
                                                            if (!string.IsNullOrEmpty(item.ResultItemID))
                                                                listNotExistingFiles.Add(item.ResultItemID);

                                                            item.metaData.destinationPath = string.Empty;
                                                            item.restoreStatus = 0;
                                                            EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 2, "File [{0}] doesnot exists,its Resultsetid [{1}]", destinationPath, item.ResultItemID);
                                                        }
                                                    }
                                                }
                                                // The Comment column is checked for every item, so a
                                                // result without it logs one line per item.
                                                if (dataTable.Columns.Contains(dmResultSet.MetaDataColumns.Comment.ToString()))
                                                {
                                                    string strComment = string.Empty;
                                                    if (currRow["Comment"] != DBNull.Value)
                                                    {
                                                        strComment = Convert.ToString(currRow["Comment"]);
                                                        // A comment containing this marker is XML for a
                                                        // GetAnnotationResp and is decoded into a list of
                                                        // comments; any other non-empty text is stored as a
                                                        // single plain comment.
                                                        if (strComment != null && strComment.IndexOf("DM2ContentIndexing_GetAnnotationResp") > -1)
                                                        {
                                                            object dataObj = new GetAnnotationResp();
                                                            // ReadXml fills the object passed in rather than
                                                            // returning a new one.
                                                            XmlManagedMsg.XMLDecoder.ReadXml(strComment, dataObj);
                                                            GetAnnotationResp ga = (GetAnnotationResp)dataObj;
                                                            if (ga != null && ga.comments != null)
                                                            {
                                                                item.metaData.comments = ga.comments;
                                                            }
                                                        }
                                                        else if (strComment != null && strComment.Length > 0)
                                                        {
                                                            item.metaData.comment = strComment;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 1, "DataTable obtained calling stored proc sp_dm2_GetResultItemDetail does not contain Comment column");
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // The per-row catch lets one bad row be logged and skipped
                                        // while the other rows are still processed; items of that
                                        // row may be left partly updated.
                                        EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 1, "Error processing a record returned from sp_dm2_GetResultItemDetail");
                                        EvDebugHelper.getLogger().logException("sqlResultSet::GetResultItemDetail", exc);
                                    }
                                }
                                //if there is any corrutped destinationpat, remove it from DMResultSet
                                if (listNotExistingFiles.Count > 0)
                                {
                                    try
                                    {
                                        // Same database reset as UpdateRestoreStatus(DataTable):
                                        // IDs comma-joined into one parameter, errors only logged.
                                        string resultIDstr = String.Join(",", listNotExistingFiles.ToArray());
                                        EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 5, " ResultSetIds : [{0}]", resultIDstr);
                                        SqlCommand sqlcmd = new SqlCommand("sp_dm2_UpdateRestoreStatus");
                                        sqlcmd.CommandType = CommandType.StoredProcedure;
                                        sqlcmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.ResultSetID.ToString(), resultIDstr);
                                        sqlBase.doCommand(sqlcmd);
                                    }
                                    catch (Exception ex)
                                    {
                                        EvDebugHelper.getLogger().logException("sqlResultSet::GetResultItemDetail", ex);
                                    }
                                }
                            }
                        }
                        else
                        {
                            EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 1, "No Tables are returned from sp_dm2_GetResultItemDetail");
                        }

                    }
                    catch (Exception exc)
                    {
                        // Failures of the procedure call are logged and the items are returned as
                        // far as they were updated.
                        EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetResultItemDetail", 1, "Error executing : [sp_dm2_GetResultItemDetail]");
                        EvDebugHelper.getLogger().logException("sqlResultSet::GetResultItemDetail", exc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills in metadata for container items of a filtered request through
        /// sp_dm2_GetFilteredResultItemDetail and returns the request's own item collection,
        /// updated in place. Unlike GetResultItemDetail, the whole request is encoded, keys include
        /// the container GUID, only one item per key is updated, and destinations are copied
        /// without checking the file system.
        /// </summary>
        internal static DM2ContentIndexingMsg.GetFilterContainerItemResp GetFilteredResultItemDetail(DM2ContentIndexingMsg.GetFilteredResultItemsMetaDataReq request)
        {
            DataSet ds = null;
            DM2ContentIndexingMsg.GetFilterContainerItemResp result = new DM2ContentIndexingMsg.GetFilterContainerItemResp();
            if (request != null)
            {
                string requestDataStr = string.Empty;
                try
                {
                    requestDataStr = XmlManagedMsg.XMLEncoder.encode(request);
                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetFilteredResultItemDetail", 5, "Serialized request object..");
                }
                catch (Exception)
                {
                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetFilteredResultItemDetail", 1, "Cannot proceed..Error serializing the request : [{0}]", requestDataStr);
                    return result;
                }

                if (!string.IsNullOrEmpty(requestDataStr))
                {
                    SqlCommand cmd = new SqlCommand("sp_dm2_GetFilteredResultItemDetail");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@i_ItemsXML", requestDataStr);
                    try
                    {
                        ds = doSelectCommandSet(cmd);
                        DataTable dataTable = null;
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            dataTable = ds.Tables[0];
                        }

                        DM2ContentIndexingMsg.FilteredContainerItem requestItem = null;
                        if (ds != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                        {
                            // result becomes the caller's own container item list when there is
                            // one, so the updates below land on the caller's objects.
                            result = (request != null && request.input != null && request.input.containerItems != null) ? request.input : result;
                            Dictionary<string, DM2ContentIndexingMsg.FilteredContainerItem> requestItemsDict = GetFilteredContainerItemDict(result);
                            foreach (DataRow row in dataTable.Rows)
                            {
                                try
                                {
                                    object obj = (row["CommCellNumber"] != DBNull.Value) ? row["CommCellNumber"] : null;
                                    int commCellNo = 0;
                                    long aFileId = 0;
                                    long aFileOffset = 0;
                                    string containerGuid = "";
                                    if (obj != null) commCellNo = Convert.ToInt32(obj);
                                    obj = (row["aFileId"] != DBNull.Value) ? row["aFileId"] : null;
                                    if (obj != null) aFileId = Convert.ToInt64(obj);
                                    obj = (row["aFileOffSet"] != DBNull.Value) ? row["aFileOffSet"] : null;
                                    if (obj != null) aFileOffset = Convert.ToInt64(obj);
                                    obj = (row["ContainerId"] != DBNull.Value) ? row["ContainerId"] : null;
                                    // The container ID is turned into text with ToString so it can
                                    // take part in the key.
                                    if (obj != null) containerGuid = obj.ToString();
                                    obj = (row["DocumentId"] != DBNull.Value) ? row["DocumentId"] : null;
                                    string documentId = Convert.ToString(obj);

                                    // Key layout is
                                    // containerGuid_ccn_aFileId_aFileOffset_documentId; for
                                    // example container "C1", commcell 2, file 10, offset 300 and
                                    // document " d9 " give "C1_2_10_300_d9".
                                    string itemKey = getFilteredItemKey(containerGuid, commCellNo, aFileId, aFileOffset, documentId);
                                    requestItem = (requestItemsDict.ContainsKey(itemKey)) ? requestItemsDict[itemKey] : null;
                                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetFilteredResultItemDetail", 5, "itemKey = [{0}]", itemKey);

                                    // Only items that have a result object are updated.
                                    if (requestItem != null && requestItem.result != null)
                                    {
                                        requestItem.result.metaData = new DM2ContentIndexingDataContract.GResultItemMetaData();
                                        // containerInfo is non-null for every item in the
                                        // dictionary, because GetFilteredContainerItemDict already
                                        // reads its containerGuid when building the key.
                                        if (row["ContainerId"] != DBNull.Value) requestItem.containerInfo.containerGuid = Convert.ToString(row["ContainerId"]);
                                        if (row["ResultSetId"] != DBNull.Value) requestItem.result.ResultItemID = Convert.ToString(row["ResultSetId"]);
                                        // Here the container and legal hold lists are stored as
                                        // the raw strings from the database, without the name/ID
                                        // conversion used in GetResultItemDetail.
                                        if (row["ContainerList"] != DBNull.Value) requestItem.result.metaData.containerIdList = Convert.ToString(row["ContainerList"]);
                                        if (row["DBTagGUIDList"] != DBNull.Value) requestItem.result.metaData.DBtagIdList = Convert.ToString(row["DBTagGUIDList"]);
                                        if (row["TagGUIDList"] != DBNull.Value) requestItem.result.metaData.tagIdList = Convert.ToString(row["TagGUIDList"]);
                                        if (row["LHGUIDList"] != DBNull.Value) requestItem.result.metaData.legalHoldList = Convert.ToString(row["LHGUIDList"]);
                                        if (row["restoreStatus"] != DBNull.Value) requestItem.result.restoreStatus = Convert.ToInt32(row["restoreStatus"]);
                                        if (row["LegalHoldStatus"] != DBNull.Value) requestItem.result.metaData.legalHoldStatus = Convert.ToInt32(row["LegalHoldStatus"]);
                                        if (row["ERMStatus"] != DBNull.Value) requestItem.result.metaData.ermStatus = Convert.ToInt32(row["ERMStatus"]);
                                        if (row["DestinationPath"] != DBNull.Value) requestItem.result.metaData.destinationPath = Convert.ToString(row["DestinationPath"]);
                                        if (dataTable.Columns.Contains("Comment"))
                                        {
                                            string strComment = string.Empty;
                                            if (row["Comment"] != DBNull.Value)
                                            {
                                                strComment = Convert.ToString(row["Comment"]);
                                                if (strComment != null && strComment.IndexOf("DM2ContentIndexing_GetAnnotationResp") > -1)
                                                {
                                                    object dataObj = new DM2ContentIndexingDataContract.GetAnnotationResp();
                                                    XmlManagedMsg.XMLDecoder.ReadXml(strComment, dataObj);
                                                    DM2ContentIndexingDataContract.GetAnnotationResp ga = (DM2ContentIndexingDataContract.GetAnnotationResp)dataObj;
                                                    if (ga != null && ga.comments != null)
                                                    {
                                                        requestItem.result.metaData.comments = ga.comments;
                                                    }

                                                }
                                                else if (strComment != null && strComment.Length > 0)
                                                {
                                                    requestItem.result.metaData.comment = strComment;
                                                }

                                            }
                                        }
                                        else
                                        {
                                            EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetFilteredResultItemDetail", 1, "DataTable obtained calling stored proc sp_dm2_GetFilteredResultItemDetail does not contain Comment column");
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    // As above, a bad row is logged and skipped without stopping
                                    // the others.
                                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetFilteredResultItemDetail", 1, "Error processing a record returned from sp_dm2_GetFilteredResultItemDetail");
                                    EvDebugHelper.getLogger().logException("sqlResultSet::GetFilteredResultItemDetail", exc);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        EvDebugHelper.getLogger().DebugLvl("sqlResultSet::GetFilteredResultItemDetail", 1, "Error executing : [sp_dm2_GetFilteredResultItemDetail]");
                        EvDebugHelper.getLogger().logException("sqlResultSet::GetFilteredResultItemDetail", exc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the key that matches database rows to request items. App type 137 ignores the
        /// turbo GUID; a non-blank turbo GUID is the key on its own; app type 106 uses commcell,
        /// app type and trimmed path; everything else uses commcell, archive file ID, offset and
        /// trimmed document ID. For example GUID "G" with app type 5 gives "G", app 106 with
        /// commcell 2 and path " a.txt " gives "2_106_a.txt", and app 137 with commcell 2, file 10,
        /// offset 300, document "d" gives "2_10_300_d".
        /// </summary>
        private static string getItemKey(int ccn, long aFileId, long aFileOffset, string documentId, string turboGuid, int appType, string filePath)
        {
            string itemKey = string.Empty;
            if (appType == 137)
            {
                turboGuid = string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(turboGuid))
            {
                // The GUID is used as is, without trimming, and the dictionaries compare keys
                // case-sensitively.
                itemKey = turboGuid;
            }
            else if (106 == appType)
            {
                itemKey = Convert.ToString(ccn) + "_" + Convert.ToString(appType) + "_" + (filePath == null ? "" : filePath.Trim());
            }
            else
            {
                itemKey = Convert.ToString(ccn) + "_" + Convert.ToString(aFileId) + "_" + Convert.ToString(aFileOffset) + "_" + (documentId == null ? "" : documentId.Trim());
            }
            return itemKey;
        }

        /// <summary>
        /// Key for filtered container items; Convert.ToString turns a null container GUID into "",
        /// giving a key that starts with "_".
        /// </summary>
        private static string getFilteredItemKey(string containerGUID, int ccn, long aFileId, long aFileOffset, string documentId)
        {
            return Convert.ToString(containerGUID) + "_" + Convert.ToString(ccn) + "_" + Convert.ToString(aFileId) + "_" + Convert.ToString(aFileOffset) + "_" + (documentId == null ? "" : documentId.Trim());
        }

        /// <summary>
        /// Maps each item's key to a single item; when several items share a key the first one is
        /// kept.
        /// </summary>
        private static Dictionary<string, GResultItem> GetResultItemDict(GResultItems oResultItems)
        {
            Dictionary<string, GResultItem> dict = new Dictionary<string, GResultItem>();
            if (oResultItems != null && oResultItems.resultItem != null)
            {
                foreach (GResultItem gri in oResultItems.resultItem)
                {
                    string itemKey = getItemKey(gri.commcellNo, gri.aFileId, gri.aFileOffset, gri.documentId, gri.turboGuid, gri.appType, gri.filePath);
                    if (!dict.ContainsKey(itemKey))
                        dict.Add(itemKey, gri);
                }
            }
            return dict;
        }

        /// <summary>
        /// Groups items by key, keeping every duplicate in input order, so all items sharing a key
        /// can receive the same metadata.
        /// </summary>
        private static Dictionary<string, List<GResultItem>> GetResultItemDictV2(GResultItems oResultItems)
        {
            List<GResultItem> list = null;
            Dictionary<string, List<GResultItem>> dict = new Dictionary<string, List<GResultItem>>();
            if (oResultItems != null && oResultItems.resultItem != null)
            {
                foreach (GResultItem gri in oResultItems.resultItem)
                {
                    string itemKey = getItemKey(gri.commcellNo, gri.aFileId, gri.aFileOffset, gri.documentId, gri.turboGuid, gri.appType, gri.filePath);
                    if (dict.ContainsKey(itemKey))
                    {
                        list = dict[itemKey];
                    }
                    else
                    {
                        list = new List<GResultItem>();
                        dict.Add(itemKey, list);
                    }
                    list.Add(gri);
                }
            }
            return dict;
        }

        /// <summary>
        /// Only items with a result and a positive aFileId are indexed, and the first item per key
        /// wins; every indexed item must have a non-null containerInfo because its GUID is part of
        /// the key.
        /// </summary>
        private static Dictionary<string, DM2ContentIndexingMsg.FilteredContainerItem> GetFilteredContainerItemDict(DM2ContentIndexingMsg.GetFilterContainerItemResp oResultItems)
        {
            Dictionary<string, DM2ContentIndexingMsg.FilteredContainerItem> dict = new Dictionary<string, DM2ContentIndexingMsg.FilteredContainerItem>();
            if (oResultItems != null && oResultItems.containerItems != null)
            {
                foreach (DM2ContentIndexingMsg.FilteredContainerItem item in oResultItems.containerItems)
                {
                    if (item.result != null && item.result.aFileId > 0)
                    {
                        string itemKey = getFilteredItemKey(item.containerInfo.containerGuid, item.result.commcellNo, item.result.aFileId, item.result.aFileOffset, item.result.documentId);
                        if (!dict.ContainsKey(itemKey))
                            dict.Add(itemKey, item);
                    }
                }
            }
            return dict;
        }


        internal bool GetDestinationPath(string inputId, ref string destPath, ref long resultID, string documentID = "")
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            SqlCommand cmd = null;
            bool retVal = false;
            if (documentID == null) documentID = "";
            evLog.DebugLvl("sqlResultSet::GetDestinationPath", 2, "Received input param: inputId [{0}], documentID[{1}]", inputId, documentID);
            // if inputId and documentID both are null return as we can't query on both null
            if (!string.IsNullOrEmpty(inputId) || !string.IsNullOrEmpty(documentID))
            {
                bool addOrStmtFlag = false;
                bool addDocumentIDStmt = false;
                string strSql = @"select ISNULL(DestinationPath, '') AS DestinationPath, ID from DMResultSet WITH (NOLOCK) WHERE ";
                if (!string.IsNullOrEmpty(inputId))
                {
                    strSql = (strSql + "ResultSetID = @ResultSetID");
                    addOrStmtFlag = true;
                }
                if (!string.IsNullOrEmpty(documentID))
                {
                    addDocumentIDStmt = true;
                    // strSql always holds the SELECT prefix at this point, so only addOrStmtFlag
                    // decides whether OR is inserted.
                    if (!string.IsNullOrEmpty(strSql))
                    {
                        if (addOrStmtFlag) strSql = (strSql + " OR ");
                    }
                    strSql = (strSql + "documentId = @documentId ");
                }
                cmd = new SqlCommand(strSql);
                if (addOrStmtFlag) cmd.Parameters.AddWithValue("@ResultSetID", inputId);
                if (addDocumentIDStmt) cmd.Parameters.AddWithValue("@documentId", documentID);
            }
            else
            {
                return false;
            }
            try
            {
                // ISNULL in the query turns null destinations into '', and the in-memory filter
                // then drops those rows; without an ORDER BY, which of several matches comes first
                // is up to the database.
                DataRow[] drows = doSelectCommand(cmd).Select("DestinationPath <> ''");
                if (drows != null && drows.Length > 0)
                {
                    destPath = Convert.ToString(drows[0][dmResultSet.Columns.DestinationPath.ToString()]);
                    resultID = Convert.ToInt64(drows[0][dmResultSet.Columns.ID.ToString()]);
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                evLog.DebugLvl("sqlResultSet::GetDestinationPath", 1, "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
                evLog.DebugLvl("sqlResultSet::GetDestinationPath", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                retVal = false;
            }
            evLog.DebugLvl("sqlResultSet::GetDestinationPath", 5, "Return Value and Destination Path for inputId [{0}], Return Value [{1}], Destination Path [{2}]", inputId, retVal, destPath);
            return retVal;
        }

        /// <summary>
        /// Same lookup as GetDestinationPath but returns the destination and restore status of the
        /// first matching row, even when that row's destination is empty. A null RestoreStatus
        /// makes the conversion throw, which the catch turns into false.
        /// </summary>
        internal bool GetStatusAndDestinationPath(string inputId, ref string destPath, ref int status, string documentID = "")
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            SqlCommand cmd = null;
            bool retVal = false;
            if (documentID == null) documentID = "";
            evLog.DebugLvl("sqlResultSet::GetStatusAndDestinationPath", 2, "Received input param: inputId [{0}], documentID[{1}]", inputId, documentID);
            // if inputId and documentID both are null return as we can't query on both null
            if (!string.IsNullOrEmpty(inputId) || !string.IsNullOrEmpty(documentID))
            {
                bool addOrStmtFlag = false;
                bool addDocumentIDStmt = false;
                string strSql = @"select ISNULL(DestinationPath, '') AS DestinationPath , RestoreStatus as RestoreStatus from DMResultSet WITH (NOLOCK) WHERE ";
                if (!string.IsNullOrEmpty(inputId))
                {
                    strSql = (strSql + "ResultSetID = @ResultSetID");
                    addOrStmtFlag = true;
                }
                if (!string.IsNullOrEmpty(documentID))
                {
                    addDocumentIDStmt = true;
                    if (!string.IsNullOrEmpty(strSql))
                    {
                        if (addOrStmtFlag) strSql = (strSql + " OR ");
                    }
                    strSql = (strSql + "documentId = @documentId ");
                }
                cmd = new SqlCommand(strSql);
                if (addOrStmtFlag) cmd.Parameters.AddWithValue("@ResultSetID", inputId);
                if (addDocumentIDStmt) cmd.Parameters.AddWithValue("@documentId", documentID);
            }
            else
            {
                return false;
            }
            try
            {
                DataTable outputTbl = doSelectCommand(cmd);
                if (outputTbl != null && outputTbl.Rows != null && outputTbl.Rows.Count > 0)
                {
                    destPath = Convert.ToString(outputTbl.Rows[0][dmResultSet.Columns.DestinationPath.ToString()]);
                    status = Convert.ToInt32(outputTbl.Rows[0][dmResultSet.Columns.RestoreStatus.ToString()]);
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                evLog.DebugLvl("sqlResultSet::GetStatusAndDestinationPath", 1, "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
                evLog.DebugLvl("sqlResultSet::GetStatusAndDestinationPath", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                retVal = false;
            }
            evLog.DebugLvl("sqlResultSet::GetStatusAndDestinationPath", 5, "Return Value and Destination Path for inputId [{0}], Return Value [{1}], Destination Path [{2}]  RestoreStatus[{3}]", inputId, retVal, destPath, status);
            return retVal;
        }

        //This function fetches the values stored in the DMResultSet and returns the values into the dictionary values passed as an parameter.
        internal bool GetInfoFromDMResultSet(string commcellId, string aFileId, string aFileOffset, string containerId, Dictionary<string, string> values, string turboGuid)
        {
            bool retVal = false;

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_GetResultItemStatus");
                cmd.CommandType = CommandType.StoredProcedure;
                // Blank identifiers are sent as "0"; the container ID and turbo GUID are passed as
                // given.
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.aFileID.ToString(), (string.IsNullOrWhiteSpace(aFileId) ? "0" : aFileId));
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.aFileOffset.ToString(), (string.IsNullOrWhiteSpace(aFileOffset) ? "0" : aFileOffset));
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.CommCellNumber.ToString(), (string.IsNullOrWhiteSpace(commcellId) ? "0" : commcellId));
                cmd.Parameters.AddWithValue("@i_" + dmContainer.Columns.ContainerID.ToString(), containerId);
                cmd.Parameters.AddWithValue("@i_" + dmResultSet.Columns.IndexGUID.ToString(), turboGuid);

                DataSet ds = doSelect(cmd);

                DataTable outputTbl = null;
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                {
                    outputTbl = ds.Tables[0];
                }

                if (outputTbl != null && outputTbl.Rows != null && outputTbl.Rows.Count > 0)
                {
                    DataRow outputRow = outputTbl.Rows[0];
                    if (outputRow != null)
                    {
                        // Every column of the first row is added under its column name, with
                        // DBNull stored as "" by ToString. Dictionary.Add throws on a key that
                        // already exists, so a caller passing a pre-filled dictionary gets false,
                        // possibly with some entries already added.
                        foreach (DataColumn dc in outputTbl.Columns)
                        {
                            values.Add(dc.ColumnName, outputRow[dc.ColumnName].ToString());
                        }

                        retVal = true;
                    }
                }
            }
            catch (Exception dbStatusExc)
            {
                EvDebugHelper.getLogger().DebugLvl("sqlResultSet::UpdateRestoreStatus", 1, "Unable to fetch the info for CommcellId:[{0}], aFileId:[{1}], aFileOffset:[{2}], exception:[{3}]", commcellId, aFileId, aFileOffset, dbStatusExc);
            }
            return retVal;
        }

        private string ExecuteSPWithXML(object req, string storedProc, Hashtable argsToStoreProcedure)
        {
            string output = null;
            DataTable outputTable = null;
            string requestDataStr = string.Empty;
            if (req != null)
            {
                try
                {
                    requestDataStr = DM2WebLib.XMLHelper.encode(req);
                }
                catch (Exception exc)
                {
                    EvDebugHelper.getLogger().DebugLvl("sqlResultSet::ExecuteSPWithXML", 1, "Cannot proceed..Error serializing the request : [{0}]", requestDataStr);
                    EvDebugHelper.getLogger().logException("sqlResultSet::ExecuteSPWithXML", exc);
                    return output;
                }
            }
            // The full request XML is written to the log only at debug level 5 or higher.
            if (EvDebugHelper.getLogger().GetLogLevel() >= 5)
            {
                EvDebugHelper.getLogger().DebugLvl("sqlResultSet::ExecuteSPWithXML", 5, "The Request : [{0}]", requestDataStr);
            }
            string storedProcedureName = storedProc;
            try
            {
                SqlCommand cmd = new SqlCommand(storedProcedureName);
                cmd.CommandType = CommandType.StoredProcedure;
                if (argsToStoreProcedure != null && argsToStoreProcedure.Keys.Count > 0)
                {
                    // Iterating with a string loop variable requires every Hashtable key to be a
                    // string parameter name; any other key type throws into the catch.
                    foreach (string argKey in argsToStoreProcedure.Keys)
                    {
                        cmd.Parameters.AddWithValue(argKey, argsToStoreProcedure[argKey]);
                    }
                }
                if (!string.IsNullOrEmpty(requestDataStr))
                {
                    cmd.Parameters.AddWithValue("@i_inputXML", requestDataStr);
                }
                outputTable = doSelectCommand(cmd);
                if (outputTable != null && outputTable.Rows != null && outputTable.Rows.Count > 0)
                {
                    output = (string)outputTable.Rows[0][0];
                }
            }
            catch (Exception exc)
            {
                EvDebugHelper.getLogger().DebugLvl("sqlResultSet::ExecuteSPWithXML", 1, "Error executing : [{0}]", storedProcedureName);
                EvDebugHelper.getLogger().logException("sqlResultSet::ExecuteSPWithXML", exc);
            }
            if (EvDebugHelper.getLogger().GetLogLevel() >= 5)
            {
                EvDebugHelper.getLogger().DebugLvl("sqlResultSet::ExecuteSPWithXML", 5, "The response returned :[{0}]", output);
            }
            return output;
        }

        internal string InsertRetrieveRequestInfo(GResultItem item, int attribute, string containerGUID, string restoreUserGuid, string restoreTime)
        {
            string strContainerGUID = string.Format("@i_{0}", dmContainer.Columns.ContainerID.ToString());
            string strUserGUID = string.Format("@i_userGuid");
            string strAttribute = string.Format("@i_{0}", dmContainer.Columns.Attribute.ToString());
            string strRestoreTime = string.Format("@i_{0}", dmResultSet.Columns.RestoreTime.ToString());
            Hashtable hashArgs = new Hashtable();
            hashArgs.Add(strContainerGUID, containerGUID);
            hashArgs.Add(strUserGUID, restoreUserGuid);
            hashArgs.Add(strAttribute, attribute);
            hashArgs.Add(strRestoreTime, restoreTime);
            return ExecuteSPWithXML(item, "sp_dm2_AddResultSet", hashArgs);
        }

        /// <summary>
        /// Returns the ResultSet column of DMResultSetInfo, for all rows when no list is given or
        /// for the IDs the database function dbo.splitStringToTable extracts from the list.
        /// </summary>
        public DataTable getResultSetInfo(string resultSetIdList)
        {
            SqlCommand cmd = null;
            if (string.IsNullOrEmpty(resultSetIdList))
            {
                cmd = new SqlCommand("select ResultSet from DMResultSetInfo");
            }
            else
            {
                cmd = new SqlCommand(" select ResultSet from DMResultSetInfo where ResultSetID in (select * from dbo.splitStringToTable(@resultSetIdList)) ");
                cmd.Parameters.AddWithValue("@resultSetIdList", resultSetIdList);
            }
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Finds the first non-empty ResultSetID assigned to a restore job; on no match or on error
        /// it returns false and leaves resultSetID as the caller passed it.
        /// </summary>
        internal bool GetResultSetIDForJob(int restoreJobId, ref string resultSetID)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            string strFuncName = "sqlResultSet::GetResultSetIDForJob";
            SqlCommand cmd = null;
            bool retVal = false;
            evLog.DebugLvl(strFuncName, 2, "Received input param: JobId[{0}]", restoreJobId);
            {
                string strSql = "select " + dmResultSet.Columns.ResultSetID.ToString() + " from DMResultSet WITH (NOLOCK) WHERE RestoreJobId = @jobId";
                cmd = new SqlCommand(strSql);
                cmd.Parameters.AddWithValue("@jobId", restoreJobId);
            }
            try
            {
                DataRow[] drows = doSelectCommand(cmd).Select("ResultSetID <> ''");
                if (drows != null && drows.Length > 0)
                {
                    resultSetID = Convert.ToString(drows[0][dmResultSet.Columns.ResultSetID.ToString()]);
                    retVal = true;
                }
            }
            catch (Exception exc)
            {
                evLog.DebugLvl(strFuncName, 1, "Exception [{0}]. Error message ...\n\t{1}", exc.GetType(), exc.Message);
                evLog.DebugLvl(strFuncName, 3, "Exception [{0}] stack trace \n{1}", exc.GetType(), exc.StackTrace);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns one page of a container's ResultSet values, numbering matching rows by
        /// ResultSetId descending and keeping row numbers from stIndex to endIndex inclusive,
        /// counted from 1; for example 1 and 50 give the first 50. Only container items with
        /// Attribute bit value 4 clear count. An empty container ID or any error gives null.
        /// </summary>
        public DataTable getResultSetInfoForContainerId(string containerId, long stIndex, long endIndex)
        {
            DM2WebLib.EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                if (string.IsNullOrEmpty(containerId))
                {
                    evLog.DebugLvl("sqlResultSet::getResultSetInfoForContainerId", 1, "ContainerId is null. Operation cancelled");
                    return null;
                }

                evLog.DebugLvl("sqlResultSet::getResultSetInfoForContainerId", 5, "Received input param: resultSetId [{0}], startIndex [{1}] endIndex [{2}]", containerId, stIndex, endIndex);
                SqlCommand cmd = new SqlCommand("WITH [OrdereddmResultSetInfo] AS ( " +
                    "SELECT ResultSet, ROW_NUMBER() OVER (ORDER BY ResultSetId DESC) AS RowNumber " +
                    "FROM DMResultSetInfo " +
                    "WHERE ResultSetID in ( " +
                    "SELECT ResultSetID FROM DMContainerItem " +
                    "WHERE ContainerID = @containerId AND (Attribute&4)=0) " +
                    ") " +
                    "SELECT ResultSet FROM [OrdereddmResultSetInfo] " +
                    "WHERE RowNumber BETWEEN @stIndex AND @endIndex") { CommandType = CommandType.Text };
                cmd.Parameters.AddWithValue("@containerId", containerId);
                cmd.Parameters.AddWithValue("@stIndex", stIndex);
                cmd.Parameters.AddWithValue("@endIndex", endIndex);
                return doSelectCommand(cmd);
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::getResultSetInfoForContainerId", ex);
            }

            return null;
        }


        /// <summary>
        /// Counts the non-null ResultSet values behind a container's items with Attribute bit value
        /// 4 clear, giving the total that the paging above walks through; an empty container ID or
        /// an error gives 0.
        /// </summary>
        public long getResultSetCountInfoForContainerId(string containerId)
        {
            DM2WebLib.EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            long count = 0;
            try
            {
                if (string.IsNullOrEmpty(containerId))
                {
                    evLog.DebugLvl("sqlResultSet::getResultSetInfoForContainerId", 1, "ContainerId is null. Operation cancelled");
                    return 0;
                }

                evLog.DebugLvl("sqlResultSet::getResultSetInfoForContainerId", 5, "Received input param: resultSetId [{0}]", containerId);
                SqlCommand cmd = new SqlCommand("Select COUNT(ResultSet) from DMResultSetInfo " +
                    "where ResultSetID in ( select ResultSetID from DMContainerItem " +
                    "where ContainerID = @containerId AND (Attribute&4)=0)") { CommandType = CommandType.Text };
                cmd.Parameters.AddWithValue("@containerId", containerId);
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    count = Convert.ToInt64(dt.Rows[0][0].ToString());
                }
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::getResultSetInfoForContainerId", ex);
            }
            evLog.DebugLvl("sqlResultSet::getResultSetInfoForContainerId", 4, "Total Elements in Container : [{0}]", count);
            return count;
        }


        /// <summary>
        /// Runs sp_dm2_UpdateERMStatusBulk on a data file that must exist locally; a null, empty or
        /// absent path gives false without a call, and exceptions give false.
        /// </summary>
        public bool UpdateERMStatusBulk(string dataFilePath)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool succeeded = false;
            if (dataFilePath == null || dataFilePath == string.Empty)
            {
                evLog.DebugLvl("sqlResultSet::UpdateERMStatusBulk", 5, "Returning from here as filepath is incorrect.");
                return succeeded;
            }

            if (!(new FileInfo(dataFilePath).Exists))
            {
                evLog.DebugLvl("sqlResultSet::UpdateERMStatusBulk", 5, "Returning from here as file does not exist.");
                evLog.DebugLvl("sqlResultSet::UpdateERMStatusBulk", 5, "Received Parameters: dataFilePath[{0}]", dataFilePath);
                return succeeded;
            }

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateERMStatusBulk");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_DataFilePath", dataFilePath);
                succeeded = doCommand(cmd);
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::UpdateERMStatusBulk", ex);
                succeeded = false;
            }
            return succeeded;
        }

        /// <summary>
        /// Calls sp_dm2_GetResultItemNotInAnyContainer with an XML list and a list of sets, both
        /// sent as "" when null or empty; errors are logged and give null.
        /// </summary>
        public DataTable getResultItemNotInReviewSet(string iXml, string reviewSetList)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                if (string.IsNullOrEmpty(iXml))
                {
                    iXml = string.Empty;
                }
                if (string.IsNullOrEmpty(reviewSetList))
                {
                    reviewSetList = string.Empty;
                }
                evLog.DebugLvl("sqlResultSet::getResultItemNotInReviewSet", 5, "Received input param: iXml [{0}], reviewSetList[{1}]", iXml, reviewSetList);
                SqlCommand cmd = new SqlCommand("sp_dm2_GetResultItemNotInAnyContainer") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_Xml", iXml);
                cmd.Parameters.AddWithValue("@i_ReviewSetList", reviewSetList);
                return doSelectCommand(cmd);
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::getResultItemNotInReviewSet", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns a window of distinct non-empty destination paths. Rows are numbered over all
        /// such paths in ascending order before DISTINCT is applied, so a window can hold fewer
        /// paths than its width; for example rows 1 to 3 holding "a", "a", "b" give "a" and "b".
        /// The numbering includes duplicates, matching the count from GetFilePathsCount, so callers
        /// can step through windows up to that count.
        /// </summary>
        internal static DataTable GetFilePaths(long stOffset, long endOffset)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable dataTable = null;
            try
            {
                SqlCommand cmd = new SqlCommand("WITH [dm2_GetResultSet] AS (" +
                    "SELECT DestinationPath, ROW_NUMBER() OVER (ORDER BY DestinationPath ASC) AS RowNumber " +
                    "FROM [DMResultSet] WITH (READUNCOMMITTED) " +
                    "WHERE LEN(ISNULL(DestinationPath, '')) > 0) " +
                    "SELECT DISTINCT DestinationPath FROM [dm2_GetResultSet] " +
                    "WHERE RowNumber BETWEEN @stOffset AND @endOffset") { CommandType = CommandType.Text };
                cmd.Parameters.AddWithValue("@stOffset", stOffset);
                cmd.Parameters.AddWithValue("@endOffset", endOffset);
                dataTable = sqlBase.doSelectCommand(cmd);
            }
            catch (Exception exc)
            {
                evLog.Error("sqlResultSet::GetFilePaths", "Exception [{0}]. Error message ...\n\t{1}", exc.GetType(), exc.Message);
                evLog.DebugLvl("sqlResultSet::GetFilePaths", 3, "Exception [{0}] stack trace \n{1}", exc.GetType(), exc.StackTrace);
                if (exc.InnerException != null)
                {
                    evLog.Error("sqlResultSet::GetFilePaths", "InnerException is [{0}]. Error message ...\n\t{1}", exc.InnerException.GetType(), exc.InnerException.Message);
                    evLog.DebugLvl("sqlResultSet::GetFilePaths", 3, "InnerException [{0}] stack trace \n{1}", exc.InnerException.GetType(), exc.InnerException.StackTrace);
                }
            }
            return dataTable;
        }


        /// <summary>
        /// Counts non-empty destination paths including duplicates, which is the upper bound for
        /// the row numbers used by GetFilePaths; a null result counts as 0.
        /// </summary>
        internal static long GetFilePathsCount()
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            long count = 0;
            string strSql = string.Empty;
            strSql = string.Format("SELECT count(DestinationPath) FROM [DMResultSet] WITH (READUNCOMMITTED) WHERE LEN(ISNULL(DestinationPath, '')) > 0");

            evLog.DebugLvl("sqlResultSet::GetFilePathsCount", 5, "Statement : [{0}]", strSql);
            DataTable dt = sqlBase.doSafeSelect(strSql);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
            {
                count = Convert.ToInt64(dt.Rows[0][0].ToString());
            }

            evLog.DebugLvl("sqlResultSet::GetFilePathsCount", 3, "Total count : [{0}]", count);

            return count;
        }

        /// <summary>
        /// Clears restore data for one job: for its rows whose RestoreStatus is not 4 it sets
        /// status and job ID to 0 and empties the restore user GUID and destination, but only once
        /// the newest RestoreTime among those rows is more hours old than the
        /// RESET_TIME_IN_DMRESULTSET_IN_HOURS setting, or 24 without it. For example a job restored
        /// 30 hours ago with no setting is reset, one restored 10 hours ago is not. A job ID of 0
        /// or less returns false without a call.
        /// </summary>
        internal bool ResetRestoreJobIDAndRestoreStatus(int restoreJobId)
        {
            string strFuncName = "sqlResultSet:ResetRestoreJobIDAndRestoreStatus";
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = false;

            try
            {
                evLog.DebugLvl(strFuncName, 3, "RestoreJobId : [{0}]", restoreJobId);

                string strSql = string.Empty;

                if (restoreJobId > 0)
                {

                    // Column names come from the enum and the job ID is an int, so every value in
                    // the text is a name or a number.
                    strSql = string.Format(@"UPDATE DMResultSet SET {0} = 0 , {1}= 0 , {4} = '' , {5} ='' 
WHERE {1} = {2} and {0} <> 4 and	DATEDIFF(HOUR,(SELECT TOP 1 MAX(A.{3}) FROM DMResultSet A WHERE A.{1}= {2} AND A.{0} <> 4 ),GETDATE()) > 
	ISNULL((SELECT CONVERT(INT,S.SettingValue) FROM DMSetting AS S 
		WHERE S.SettingName = 'RESET_TIME_IN_DMRESULTSET_IN_HOURS'),24)",
                                               dmResultSet.Columns.RestoreStatus.ToString(),
                                               dmResultSet.Columns.RestoreJobID.ToString(),
                                               restoreJobId,
                                               dmResultSet.Columns.RestoreTime.ToString(),
                                               dmResultSet.Columns.RestoreUserGUID.ToString(),
                                               dmResultSet.Columns.DestinationPath.ToString());

                    status = sqlBase.doCommand(new SqlCommand(strSql) { CommandType = CommandType.Text });
                }
            }
            catch (Exception ex)
            {
                evLog.logException(strFuncName, ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Moves every row of a job that has oldStatus to newStatus and clears its destination, job
        /// ID and restore time; the enums are written into the text as their int values. Exceptions
        /// give false.
        /// </summary>
        internal bool ResetRestoreStatus(int restoreJobId, dmResultSet.ERestoreStatus oldStatus, dmResultSet.ERestoreStatus newStatus)
        {
            string strFuncName = "sqlResultSet:ResetRestoreStatus";
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = false;

            try
            {
                status = sqlBase.doCommand(new SqlCommand(string.Format(@"Update DMResultSet SET RestoreStatus = {0}, DestinationPath = '', RestoreJobID = 0, RestoreTime = NULL
where RestoreStatus = {1} AND RestoreJobID = {2} ",
                        Convert.ToInt32(newStatus), Convert.ToInt32(oldStatus), restoreJobId))
                { CommandType = CommandType.Text });
            }
            catch (Exception ex)
            {
                evLog.logException(strFuncName, ex);
                status = false;
            }

            return status;
        }

        /*GetResultSetWithGrouping*/
        internal bool GetResultSetWithGrouping(dmResultSet.GetItems getItems)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool isSuccess = true;
            try
            {
                string strRequestDataStr = getItems.GetXMLString();

                if (!string.IsNullOrEmpty(strRequestDataStr))
                {
                    SqlCommand cmd = new SqlCommand("sp_dm2_GetResultSetWithGrouping");
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@i_XML", strRequestDataStr);

                    SqlParameter o_i_resultItemsCount = new SqlParameter("@o_resultItemsCount", SqlDbType.BigInt);
                    o_i_resultItemsCount.Value = 0;
                    o_i_resultItemsCount.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(o_i_resultItemsCount);

                    SqlParameter o_i_groupingCount = new SqlParameter("@o_groupingCount", SqlDbType.BigInt);
                    o_i_groupingCount.Value = 0;
                    o_i_groupingCount.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(o_i_groupingCount);

                    SqlParameter localGroupingXml = new SqlParameter("@o_localGroupingXml", SqlDbType.NVarChar, -1);
                    localGroupingXml.Value = string.Empty;
                    localGroupingXml.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(localGroupingXml);

                    SqlParameter o_i_ServerGroupingXml = new SqlParameter("@o_groupingXml", SqlDbType.NVarChar, -1);
                    o_i_ServerGroupingXml.Value = string.Empty;
                    o_i_ServerGroupingXml.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add(o_i_ServerGroupingXml);

                    DateTime start = DateTime.Now;
                    // Output parameter values become available once the command has run, so they
                    // are read only after this call.
                    getItems.resultItemsTable = doSelectCommand(cmd, true);
                    DateTime end = DateTime.Now;
                    evLog.DebugLvl("sqlResultSet::Select", 2, "Time taken by sp_dm2_GetResultSetWithGrouping : [{0}]ms", (end - start).TotalMilliseconds);
                    long i_resultItemsCount = 0;
                    // TryParse guards each count; when the value cannot be parsed the field on
                    // getItems keeps its previous value.
                    if (o_i_resultItemsCount != null && o_i_resultItemsCount.Value != null && long.TryParse(o_i_resultItemsCount.Value.ToString(), out i_resultItemsCount)) { getItems.o_resultItemsCount = i_resultItemsCount; }

                    i_resultItemsCount = 0;
                    if (o_i_groupingCount != null && o_i_groupingCount.Value != null && long.TryParse(o_i_groupingCount.Value.ToString(), out i_resultItemsCount)) { getItems.o_groupingCount = i_resultItemsCount; }

                    // A NULL XML output arrives as DBNull, and the string cast then throws into
                    // the catch, so the method reports false.
                    if (localGroupingXml != null) { getItems.o_localGroupingXml = (string)localGroupingXml.Value; }
                    if (o_i_ServerGroupingXml != null) { getItems.o_groupingXml = (string)o_i_ServerGroupingXml.Value; }

                    evLog.DebugLvl("sqlResultSet::Select", 3, "Total Count : ResultItem -- [{0}], GroupingItems -- [{1}]", getItems.o_resultItemsCount, getItems.o_groupingCount);

                    DataTable outputTbl = getItems.resultItemsTable;
                    if (outputTbl != null && outputTbl.Rows != null && outputTbl.Rows.Count > 0)
                    {
                        UpdateRestoreStatus(outputTbl);
                    }
                }
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::Select", ex);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Calls sp_dm2_getPruneFileList for a list of paths; an empty list returns an empty table
        /// without a call, errors give null.
        /// </summary>
        internal DataTable GetPruneFileList(string filePathList)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                if (string.IsNullOrEmpty(filePathList))
                {
                    return new DataTable();
                }

                SqlCommand cmd = new SqlCommand("sp_dm2_getPruneFileList") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_filePathList", filePathList);
                return doSelectCommand(cmd);
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::GetPruneFileList", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns ContainerID and ResultSetID of container items whose Attribute equals 16 exactly
        /// and whose DMResultSet row has a RestoreTime more than nHrs hours old; nHrs of 0 or less
        /// becomes 72. Column names come from the enums and nHrs is an int, so the text holds only
        /// names and numbers. Errors give null.
        /// </summary>
        internal DataTable GetPruneForRecallFramework(int nHrs)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                if (nHrs <= 0)
                    nHrs = 72;

                return doSafeSelect(string.Format(@"SELECT CI.{0},CI.{1} FROM DMContainerItem AS CI WITH (NOLOCK) 
                    WHERE CI.{2} = 16
                    AND EXISTS ( SELECT RS.{3} FROM DMResultSet AS RS WITH (NOLOCK) 
                        	WHERE RS.{3} = CI.{1} AND DATEDIFF(HOUR,{4},GETDATE())>{5})",
                                    dmResultSet.DMContainerItem.ContainerID.ToString(),
                                    dmResultSet.DMContainerItem.ResultSetID.ToString(),
                                    dmResultSet.DMContainerItem.Attribute.ToString(),
                                    dmResultSet.Columns.ResultSetID.ToString(),
                                    dmResultSet.Columns.RestoreTime.ToString(),
                                    nHrs));
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::GetPruneForRecallFramework", ex);
            }

            return null;
        }

        internal bool PruneReviewSets(string containerguidList)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = true;

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_PruneReviewSets") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_ContainerGuid", containerguidList);
                // CommandTimeout is in seconds, so this call may run for up to 6000 seconds before
                // SqlClient stops waiting.
                cmd.CommandTimeout = 6000;
                DateTime start = DateTime.Now;
                status = doCommand(cmd);
                DateTime end = DateTime.Now;
                evLog.DebugLvl("sqlResultSet::PruneReviewSets",1,"Time taken by sp_dm2_PruneReviewSets : [{0}]ms", (end - start).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::PruneReviewSets", ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Runs sp_dm2_PruneItemsToSyncWithIndexing through doSafeSelect and discards whatever it
        /// returns; the result is true unless an exception escapes.
        /// </summary>
        internal bool PruneItemsSyncWithIndex()
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = true;

            try
            {
                doSafeSelect(string.Format("EXEC sp_dm2_PruneItemsToSyncWithIndexing"));
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::PruneItemsSyncWithIndex", ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Calls sp_dm2_PruneOrphanReviewSetsAndResultItems for a list of container GUIDs with a
        /// 6000-second timeout and copies the procedure's output message into the ref argument; the
        /// result is doCommand's value, or false on exception.
        /// </summary>
        internal bool PruneOrphanReviewSetsAndResultItems(string containerGuidList, ref string outputMessage)
        {
            string strFuncName = "PruneOrphanReviewSetsAndResultItems";
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = true;

            try
            {
                evLog.DebugLvl(strFuncName, 2, "List of conainerGuid passed : [{0}]", containerGuidList);

                SqlCommand cmd = new SqlCommand("sp_dm2_PruneOrphanReviewSetsAndResultItems") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_ContainerGuids", containerGuidList);

                SqlParameter o_outputMessage = new SqlParameter("@o_OutputMessage", SqlDbType.NVarChar, -1);
                o_outputMessage.Value = string.Empty;
                o_outputMessage.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_outputMessage);

                cmd.CommandTimeout = 6000;
                DateTime start = DateTime.Now;
                status = doCommand(cmd);

                if (o_outputMessage != null)
                {
                    outputMessage = (string)o_outputMessage.Value;
                }

                DateTime end = DateTime.Now;
                evLog.DebugLvl(strFuncName, 2, "Time taken by sp_dm2_PruneOrphanReviewSetsAndResultItems : [{0}]ms", (end - start).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                evLog.logException(strFuncName, ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Runs sp_dm2_InitPruning and puts the first column of its first row into outputMessage,
        /// with fixed texts when that value is null or there are no rows; the result is true unless
        /// an exception occurs, even when nothing came back.
        /// </summary>
        internal bool InitPruningProcess(ref string outputMessage)
        {
            string strFuncName = "InitPruningProcess";
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = true;
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_InitPruning") { CommandType = CommandType.StoredProcedure };
                DataTable outputTbl = doSelectCommand(cmd);
                if (outputTbl != null && outputTbl.Rows.Count > 0)
                {
                    outputMessage = (outputTbl.Rows[0].Field<string>(0) ?? "NO Value returned..").ToString();
                }
                else
                {
                    outputMessage = "No value returned from the sp.";
                }
                evLog.DebugLvl(strFuncName, 2, "Ouput message [{0}] ", outputMessage);
            }
            catch (Exception ex)
            {
                evLog.logException(strFuncName, ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Runs sp_dm2_PopulateAndUpdateFilesToPrune with a 12000-second timeout and copies its
        /// output message and error code into the ref arguments; errorcode is changed only when the
        /// procedure returns a non-null code.
        /// </summary>
        internal bool PopulateAndUpdateFiletoPrune(ref int errorcode, ref string outputMessage)
        {
            string strFuncName = "PopulateAndUpdateFiletoPrune" ;
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = true;
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_PopulateAndUpdateFilesToPrune") { CommandType = CommandType.StoredProcedure };
                SqlParameter o_outputMessage = new SqlParameter("@o_errorMessage", SqlDbType.NVarChar, -1);
                o_outputMessage.Value = string.Empty;
                o_outputMessage.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_outputMessage);

                SqlParameter o_errorCode = new SqlParameter("@o_errrorCode", SqlDbType.Int);
                o_errorCode.Value = string.Empty;
                o_errorCode.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_errorCode);

                cmd.CommandTimeout = 12000;
                DateTime start = DateTime.Now;
                status = doCommand(cmd);

                if (o_outputMessage != null)
                {
                    outputMessage = (o_outputMessage.Value ?? string.Empty).ToString();
                }
                if (o_errorCode != null && o_errorCode.Value != DBNull.Value)
                {
                    errorcode = Convert.ToInt32(o_errorCode.Value);
                }
                DateTime end = DateTime.Now;
                evLog.DebugLvl(strFuncName, 2, "Time taken by sp_dm2_PopulateAndUpdateFilesToPrune : [{0}]ms. Ouput message [{1}] " , (end-start).TotalMilliseconds , outputMessage );
            }
            catch (Exception ex)
            {
                evLog.logException(strFuncName, ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Registers a list of cache files through sp_dm2_AddCacheFileListBulk and copies the
        /// output message and code into the ref arguments. A blank list sets code -1 with a message
        /// and returns false without a call; an exception sets code 1003.
        /// </summary>
        internal bool AddCacheFileBulk(string inputFiles, ref int errorcode, ref string outputMessage)
        {
            string strFuncName = "AddCacheFileBulk";
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = false;

            try
            {
                if (string.IsNullOrWhiteSpace(inputFiles))
                {
                    outputMessage = "Input files is empty";
                    errorcode = -1;
                    evLog.DebugLvl(strFuncName, 1, outputMessage);
                    return status;
                }

                SqlCommand cmd = new SqlCommand("sp_dm2_AddCacheFileListBulk") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_filePathList", inputFiles);

                SqlParameter o_outputMessage = new SqlParameter("@o_errorMessage", SqlDbType.NVarChar, -1);
                o_outputMessage.Value = string.Empty;
                o_outputMessage.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_outputMessage);

                SqlParameter o_errorcode = new SqlParameter("@o_errrorCode", SqlDbType.Int);
                o_errorcode.Value = string.Empty;
                o_errorcode.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_errorcode);

                DateTime start = DateTime.Now;
                status = doCommand(cmd);
                if (o_outputMessage != null)
                {
                    outputMessage = (o_outputMessage.Value ?? string.Empty).ToString();
                }
                if (o_errorcode != null && o_errorcode.Value != DBNull.Value)
                {
                    errorcode = Convert.ToInt32(o_errorcode.Value);
                }
                DateTime end = DateTime.Now;
                evLog.DebugLvl(strFuncName, 2, "Time taken by sp_dm2_AddCacheFileListBulk : [{0}]ms. Output error code [{1}], message [{2}]", (end-start).TotalMilliseconds,errorcode ,outputMessage);
            }
            catch (Exception ex)
            {
                evLog.logException(strFuncName, ex);
                status = false;
                errorcode = 1003;
            }

            return status;
        }

        internal DataTable GetCacheFileListToPrune(int batchcount, ref int totalCount, ref string outputMessage)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable outputTbl = null;
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_GetCacheFileListToPrune") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@i_offset", batchcount);

                SqlParameter o_outputMessage = new SqlParameter("@o_outputMessage", SqlDbType.NVarChar, -1);
                o_outputMessage.Value = string.Empty;
                o_outputMessage.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_outputMessage);

                SqlParameter o_totalCount = new SqlParameter("@o_totalCount", SqlDbType.Int);
                o_totalCount.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(o_totalCount);

                outputTbl = doSelectCommand(cmd);
                if (o_outputMessage != null)
                {
                    outputMessage = (o_outputMessage.Value ?? string.Empty).ToString();
                }
                if (o_totalCount != null && o_totalCount.Value != DBNull.Value)
                {
                    totalCount = Convert.ToInt32(o_totalCount.Value);
                }
                evLog.DebugLvl("sqlResultSet::GetCacheFileListToPrune", 2, "Total Count [{0}] and message [{1}]", totalCount, outputMessage);
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::GetCacheFileListToPrune", ex);
            }

            return outputTbl;

        }

        /// <summary>
        /// Drops the two prune working tables if they exist; the object_id checks let the statement
        /// run without error when either table is absent.
        /// </summary>
        internal bool DeletePruneTables()
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            bool status = false;

            try
            {
                status = sqlBase.doCommand(new SqlCommand(@"if object_id('DM2TempReferencePath') is not null 
	                            DROP TABLE DM2TempReferencePath

                            if object_id('DM2TempCacheFileList') is not null
	                            DROP TABLE DM2TempCacheFileList") { CommandType = CommandType.Text });
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::DeletePruneTables", ex);
            }

            return status;

        }

        /// <summary>
        /// Returns up to totalCount rows of ID and DestinationPath with Attribute exactly 128 and
        /// an ID above resultSetId, in ID order, so a caller can page by passing the last ID it
        /// received; for example 0 then the highest ID of the first batch. Both values are ints
        /// written into the text; errors give null.
        /// </summary>
        internal DataTable GetEdgeDownloadCacheItemsNotYetBackedUp(int resultSetId = 0, int totalCount = 10000)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable outputTbl = null;
            try
            {
                outputTbl = doSelectCommand(new SqlCommand(string.Format("SELECT TOP {0} ID, DestinationPath FROM DMResultSet WITH(NOLOCK) " +
                    "WHERE Attribute = 128 AND ID > {1} order by id", totalCount, resultSetId)) { CommandType = CommandType.Text });
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::GetEdgeDownloadCacheItemsNotYetBackedUp", ex);
            }

            return outputTbl;
        }

        /// <summary>
        /// Sets documentId on the DMResultSet row with the given ResultSetID; exceptions are logged
        /// and give false.
        /// </summary>
        internal bool UpdateDocumentId(string resultSetId, string docId)
        {
            try
            {
                SqlCommand command = new SqlCommand("update DMResultSet set documentId = @docId where ResultSetID = @resultSetId") { CommandType = CommandType.Text };
                command.Parameters.AddWithValue("@docId", docId);
                command.Parameters.AddWithValue("@resultSetId", resultSetId);
                return doCommand(command);
            }
            catch(Exception exc)
            {
                LogUtil.getLogger().logException("sqlResultSet:UpdateDocumentId", exc);
                return false;
            }
        }

        /// <summary>
        /// Returns up to pageSize rows of ResultSetID, ResultSet and ResultSetInfoID for a
        /// container, ordered by ResultSetID and starting after lastResultSetId, so passing the
        /// last ID returned fetches the next page; a null last ID is sent as "" to start from the
        /// beginning. The comparison follows the column's SQL type and collation, and no Attribute
        /// filter is applied here.
        /// </summary>
        internal DataTable GetGResultItemsForContainer(string containerGuid, string lastResultSetId, int pageSize)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(";WITH CTE ");
            sb.Append("AS ");
            sb.Append("( ");
            sb.Append("Select i.ResultSetID as ResultSetID, i.ResultSet as ResultSet, i.ID as ResultSetInfoID, ROW_NUMBER() OVER (ORDER BY i.ResultSetID) RowNum from DMResultSetInfo i ");
            sb.Append("inner join DMContainerItem c on c.ResultSetID = i.ResultSetID ");
            sb.Append("where c.ContainerID = @containerGuid and i.ResultSetID > @lastResultSetId ");
            sb.Append(") ");
            sb.Append(" SELECT ResultSetID, ResultSet, ResultSetInfoID FROM CTE WHERE RowNum <= @pageSize ");

            SqlCommand cmd = new SqlCommand(sb.ToString());
            cmd.Parameters.AddWithValue("@containerGuid", containerGuid);
            cmd.Parameters.AddWithValue("@lastResultSetId", (lastResultSetId ?? string.Empty));
            cmd.Parameters.AddWithValue("@pageSize", pageSize);

            return doSelectCommand(cmd);
        }

        internal DataTable GetBulkResultSetTable()
        {
            // Returns whatever table sp_dm2_CreateResultSetBulkTbl selects, giving callers a table
            // with that schema.
            return doSelectCommand(new SqlCommand("sp_dm2_CreateResultSetBulkTbl") { CommandType = CommandType.StoredProcedure });
        }
        /// <summary>
        /// Gets the result items restored as part of downlaod operation identified by downloadid
        /// </summary>
        /// <param name="downloadId"></param>
        /// <returns></returns>
        internal DataTable GetDownloadedResultItems(string downloadId)
        {
            EvDebugDM2Wrapper evLog = LogUtil.getLogger();
            DataTable downloadItemsTable = null;

            try
            {
                // A blank download ID returns null without a call; errors are logged and also give
                // null.
                if (!string.IsNullOrWhiteSpace(downloadId))
                {
                    SqlCommand cmd = new SqlCommand("sp_dm2_getDownloadedResultItems") { CommandType = CommandType.StoredProcedure };
                    cmd.Parameters.AddWithValue("@i_DownloadId", downloadId);

                    downloadItemsTable = doSelectCommand(cmd);
                }
            }
            catch (Exception ex)
            {
                evLog.logException("sqlResultSet::GetDownloadedResultItems", ex);
            }

            return downloadItemsTable;
        }

        /// <summary>
        /// Returns ResultSetID, IndexGUID and ID for every row of a restore job; unlike most
        /// methods here it has no catch, so database errors reach the caller.
        /// </summary>
        internal DataTable GetResultSetInfoFromJobId(int restoreJobId)
        {
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            string strFuncName = "sqlResultSet::GetResultSetIDForJob";

            string jobIdParam = "@jobId";
            string strSql = " SELECT " + dmResultSet.Columns.ResultSetID.ToString()
                                        + ", " + dmResultSet.Columns.IndexGUID.ToString()
                                        + ", " + dmResultSet.Columns.ID.ToString()
                                        + " FROM DMResultSet WITH (NOLOCK) WHERE RestoreJobId = " + jobIdParam;

            evLog.DebugLvl(strFuncName, 10, string.Format("Received input param: JobId[{0}]. Form query: {1}", restoreJobId, strSql));

            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.AddWithValue(jobIdParam, restoreJobId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Updates the Result table with restore information for email item download
        /// </summary>
        /// <param name="updateItems"></param>
        /// <param name="downloadId"></param>
        /// <returns></returns>
        internal bool UpdateDBEmailRestoreToXml(List<dmResultSet.DMResultSet> updateItems, string downloadId)
        {
            string functionName = "UpdateDBEmailRestoreToXml";
            string xmlTempTableName = "#DownloadEmailXmlInfo";
            string createTempTableDDLResourceName = "DM2WebDB.Resources.DownloadEmailXmlInfo.spb";
            string storedProceName = "sp_dm2_UpdateDownloadEmailXml";
            string downLoadParamName = "@i_DownLoadID";
            List<string> tableParams = new List<string>() { downLoadParamName };
            bool success = false;
            EvDebugDM2Wrapper evLog = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                // A null or empty list and an empty download ID are raised as exceptions so they
                // reach the shared catch, which logs them and returns false.
                if (!(updateItems?.Count > 0))
                {
                    throw new Exception("Empty item list. No need to update");
                }
                if (string.IsNullOrEmpty(downloadId))
                {
                    throw new Exception("Invalid downloadId received");
                }

                // The DDL resource is looked up relative to sqlDMDownload rather than this class.
                StringBuilder sb = this.BuildDropAndCreateTempTableSQL(createTempTableDDLResourceName, typeof(sqlDMDownload), evLog, functionName, xmlTempTableName);
                
                evLog.DebugLvl(functionName, 10, string.Format("Populate values to temp table. DownloadId: {0}, number of items: [{1}]", downloadId, updateItems.Count));

                #region Populate items to be updated into datatable

                // Column order ResultSetID, RestoreStatus, DestinationPath, ID is the order rows
                // are added in below and must line up with the temp table's layout.
                DataTable tb = new DataTable();
                tb.Columns.Add(dmResultSet.Columns.ResultSetID.ToString(), typeof(string));
                tb.Columns.Add(dmResultSet.Columns.RestoreStatus.ToString(), typeof(int));
                tb.Columns.Add(dmResultSet.Columns.DestinationPath.ToString(), typeof(string));
                tb.Columns.Add(dmResultSet.Columns.ID.ToString(), typeof(int));

                updateItems.ForEach(t => tb.Rows.Add(t.ResultSetID, t.RestoreStatus, t.DestinationPath, t.ID));

                #endregion

                SqlCommand cmd = this.BuildInsertSQLCommand(tb, storedProceName, xmlTempTableName, tableParams, sb);

                cmd.Parameters.AddWithValue(downLoadParamName, downloadId);
                // The temp table is created, filled and consumed by sp_dm2_UpdateDownloadEmailXml
                // within this one command; the result is doCommand's value.
                success = doCommand(cmd);
            }
            catch(Exception exc)
            {
                evLog.logException(functionName, exc);
                success = false;
            }

            return success;
        }
    }
}

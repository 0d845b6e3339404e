/*
 * Wraps the stored procedures and inline queries that read and write the legal-hold
 * items-to-backup table. Each method builds a SqlCommand and hands it to the base-class helpers
 * doSelectCommand, doCommand or doSafeSelect, then turns the outcome into a DataTable, bool, count
 * or size. Most methods log the inputs, catch any exception, log its type, message, stack trace
 * and inner exception, and then return false, null or an empty table. MoveFailedLegalHoldItems is
 * the exception to this: it rethrows. The list, count and file-path methods first replace missing
 * paging, ordering and status arguments with defaults. The only instance state is the column
 * values that the copying constructor sets through the base indexer.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Linq;



namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// Sealed data-access class for legal-hold backup items. Its methods don't read any instance
    /// column values, so each call stands alone, apart from Delete(string, string), which passes
    /// this instance to the dmLegalHold lookup.
    /// </summary>
    internal sealed class sqlLegalHoldItemsToBackup : sqlBase
    {
        #region Constructors ... 
        /// <summary>
        /// Creates an instance with no column values set, which is enough for every data method
        /// below.
        /// </summary>
        internal sqlLegalHoldItemsToBackup()
        {
        }

        /// <summary>
        /// Transforms the input dbBase object to a sqlBase object... 
        /// if the input dbBase is null will create an empty sqlBase object
        /// </summary>
        /// <param name="v"></param>
        internal sqlLegalHoldItemsToBackup(dbBase v)
        {
            // A null source leaves the new object with no column values, matching the empty object
            // created by the parameterless constructor.
            if (v == null) return;
            //get the columnm names
            string[] columnNames = Enum.GetNames(typeof(dmLegalHoldItemsToBackup.Columns));
            
            // Copies column by column and skips null values, so a column the source never set
            // stays unset here instead of being written as null.
            foreach (string columnName in columnNames)
            {
                //set value for each column
                if (v[columnName] != null) this[columnName] = v[columnName];
            }
        }
        #endregion
        #region Public Methods ... 
        /// <summary>
        /// This method creates the temporary table #LHItemsToBackupTbl with the required columns for LHItemsToBackup and also tries to drop it if it exists..
        /// </summary>
        /// <returns> DataTable containing just the column names .. thats all </returns>
        internal DataTable CreateLHItemsToBackupTable()
        {
            // There is no try/catch here, so any exception from doSelectCommand reaches the
            // caller, unlike most methods in this class.
            SqlCommand sqlCommand = new SqlCommand("sp_dm2_CreateLHItemsToBackupTbl");

            sqlCommand.CommandType = CommandType.StoredProcedure;

            // The table from doSelectCommand is returned as is, with no null or row checks.
            DataTable dataTable = doSelectCommand(sqlCommand);

            return dataTable;
        }

        /// <summary>
        /// This method is used to Bulk Insert items to the DMLegalHoldItemsToBackup Table.This is an internal funtion.
        /// Passes the list file path to a stored procedure, or sends each batch of the data set through the temporary table #LHItemsToBackup to the same stored procedure.
        /// </summary>
        /// <param name="listFileName"></param>
        /// <param name="legalHoldDataSet"></param>
        /// <returns> Bool based on success or failuer of the method </returns>
        internal bool BulkInsertItemsToBackupList(string listFileName, DataSet legalHoldDataSet)
        {
            // Two input routes exist. With a null data set, the file path itself goes to the
            // procedure. With a data set, every table in it is sent as a separate batch and the
            // path is not used.
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();

            // A null or empty path returns false before anything else, even when a data set is
            // supplied. Callers of the data-set route must therefore still pass a non-empty file
            // name.
            if (listFileName == null || listFileName == string.Empty)
            {
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 5, "Returning from here as filepath is incorrect.");

                return false;
            }

            FileInfo fileInfo = new FileInfo(listFileName);

            // A non-null data set takes priority. In that case the file's existence is never
            // checked, so the path only has to be non-empty.
            if (legalHoldDataSet != null)
            {
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 4, "Remote DB support enabled. Legal hold data set contains #{0} batches to be send to DB.", legalHoldDataSet.Tables.Count);
            }
            else if (!fileInfo.Exists)
            {
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 1, "Returning from here as file does not exist.");
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 1, "Received Parameters: listFileName[{0}]", listFileName);
                return false;
            }

            try
            {
                StringBuilder myFilterQuerySB = null;

                // The start time is taken before either route so that the duration logged below
                // covers the whole operation: one call on the file route, or every batch on the
                // data-set route.
                DateTime startTime = DateTime.Now;

                if (legalHoldDataSet == null)
                {
                    // File route: a single procedure call whose only parameter is the list file
                    // path.
                    SqlCommand sqlDeleteCmd = new SqlCommand("sp_dm2_AddLegalHoldItemsToBackupBulk");
                    sqlDeleteCmd.CommandType = CommandType.StoredProcedure;
                    sqlDeleteCmd.Parameters.AddWithValue("@i_DataFilePath", listFileName);
                    doCommand(sqlDeleteCmd);
                }
                else
                {
                    // Names the path parameter for BuildInsertSQLCommand alongside the temp-table
                    // script. The same list is reused for every batch.
                    var myFilterParameters = new List<string>() { "@i_DataFilePath" };
                    DataTable dt = null;

                    // Each DataTable in the set is one batch and one procedure call. For example,
                    // a set with 3 tables makes 3 calls, logged as batch #1, #2 and #3 "out of
                    // total 3".
                    for (int batchNumber = 0; batchNumber < legalHoldDataSet.Tables.Count; batchNumber++)
                    {
                        dt = legalHoldDataSet.Tables[batchNumber];
                        // The drop-and-create script for #LHItemsToBackup is rebuilt from the
                        // embedded resource for every batch, so each batch starts from a fresh
                        // temporary table.
                        myFilterQuerySB = BuildDropAndCreateTempTableSQL("DM2WebDB.Resources.LHItemsToBackup.spb", typeof(sqlLegalHoldItemsToBackup), evDebugDM2, "sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", "#LHItemsToBackup");
                        // If the script can't be built, that batch is skipped and the loop moves
                        // on. The method can still return true afterwards.
                        if (myFilterQuerySB == null)
                        {
                            continue;
                        }

                        // Batch progress is logged only when there is more than one batch. A
                        // single-table set sends its batch without this message.
                        if (legalHoldDataSet.Tables.Count > 1)
                        {
                            evDebugDM2.Error("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", "Sending batch #{0} out of total {1} batches to stored procedure sp_dm2_AddLegalHoldItemsToBackupBulk", batchNumber + 1, legalHoldDataSet.Tables.Count);
                        }
                        // The command combines the batch rows, the target procedure, the
                        // temp-table name, the parameter list and the script built above.
                        SqlCommand sqlDeleteCmd = BuildInsertSQLCommand(dt, "sp_dm2_AddLegalHoldItemsToBackupBulk", "#LHItemsToBackup", myFilterParameters, myFilterQuerySB);
                        // On this route the path parameter is set to an empty string, whereas the
                        // file route passes listFileName.
                        sqlDeleteCmd.Parameters.AddWithValue("@i_DataFilePath", string.Empty);
                        doCommand(sqlDeleteCmd);
                    }
                }

                DateTime endTime = DateTime.Now;
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 2, "Total time taken by sp_dm2_AddLegalHoldItemsToBackupBulk :[{0}]ms ", (endTime - startTime).TotalMilliseconds);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", "Failed to execute the command [sp_dm2_AddLegalHoldItemsToBackupBulk].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::BulkInsertItemsToBackupList", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }

                return false;
            }

            // Also reached when the data set has no tables, in which case nothing is sent and the
            // method still reports success.
            return true;
        }
        /// <summary>
        /// This method is used get LegalHoldItemsSize
        /// </summary>
        /// <param name="CompPolicyID"></param>
        /// <param name="backupStatus"></param>
        /// <returns>The total size in KB.</returns>

        internal double GetLegalHoldItemsSize(string CompPolicyID, string backupStatus)
        {
            // Starts at zero so that a failed or empty query yields a size of 0.
            double totalSize = 0;
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsSize", 5, "Received parameters: LegalHoldId [{0}], backupStatus [{1}]", CompPolicyID, backupStatus);
            DataTable dataTable = new DataTable();

            // The procedure receives the legal-hold id and the backup status unchanged; neither is
            // defaulted here, unlike in the list and count methods.
            try
            {
                SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetLegalHoldItemsSize");
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@i_CompPolicyID", CompPolicyID);
                sqlCmd.Parameters.AddWithValue("@i_backupStatus", backupStatus);
                dataTable = doSelectCommand(sqlCmd);

            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsSize", "Failed to execute the command [sp_dm2_GetLegalHoldItemsSize].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsSize", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsSize", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsSize", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsSize", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }
                // Setting the table to null on failure sends control to the zero branch below
                // instead of reading rows.
                dataTable = null;
            }

            // The size comes from the TotalSizeKB column of the first row, converted through its
            // text form. For example, a value of 1536.5 gives 1536.5; any further rows are
            // ignored.
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                totalSize = Convert.ToDouble(dataTable.Rows[0]["TotalSizeKB"].ToString());
            }
            else
            {
                totalSize = 0;
            }

            return totalSize;
        }
        /// <summary>
        /// Runs the move procedure for one legal hold, container and user and returns its result
        /// table. Unlike its sibling methods, it logs a failure and then rethrows it, so callers
        /// must handle exceptions themselves.
        /// </summary>
        internal DataTable MoveFailedLegalHoldItems(string LegalHoldId, string ContainerID, string UserGUID)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::MoveFailedLegalHoldItems", 5, "Received parameters: LegalHoldId [{0}], ContainerId [{1}], UserGUID [{2}]", LegalHoldId, ContainerID, UserGUID);
            DataTable legalHoldItemDT = null;

            try
            {
                SqlCommand sqlCmd = new SqlCommand("sp_dm2_MoveFailedLegalHoldItems");
                sqlCmd.CommandType = CommandType.StoredProcedure;
                // Parameter names come from the MoveFailedLegalHoldItems_Columns enum member names
                // with an "@i_" prefix. For example, CompPolicyId becomes "@i_CompPolicyId", so
                // renaming an enum member changes the parameter sent to the procedure.
                sqlCmd.Parameters.AddWithValue("@i_" + dmLegalHoldItemsToBackup.MoveFailedLegalHoldItems_Columns.CompPolicyId.ToString(), LegalHoldId);
                sqlCmd.Parameters.AddWithValue("@i_" + dmLegalHoldItemsToBackup.MoveFailedLegalHoldItems_Columns.ContainerId.ToString(), ContainerID);
                sqlCmd.Parameters.AddWithValue("@i_" + dmLegalHoldItemsToBackup.MoveFailedLegalHoldItems_Columns.UserGUID.ToString(), UserGUID);
                // The table from doSelectCommand is returned without checks and may be null or
                // empty.
                legalHoldItemDT = doSelectCommand(sqlCmd);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::MoveFailedLegalHoldItems", "Failed to execute the command [sp_dm2_MoveFailedLegalHoldItems].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::MoveFailedLegalHoldItems", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::MoveFailedLegalHoldItems", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::MoveFailedLegalHoldItems", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::MoveFailedLegalHoldItems", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }

                // Rethrown after logging, so no table is returned on failure.
                throw exception;
            }

            return legalHoldItemDT;
        }
        /// <summary>
        /// Gets the list of all legal hold items that match the given criteria...
        /// </summary>
        /// <param name="CompPolicyID">
        /// CompPolicyID is the CommCellID_ArchiveSetID_LegalHoldID
        /// Or simply the ID of the legal hold for which to select the Items....
        /// </param>
        /// <param name="startPageNumber">The pagenumber from where we need to start fetching..</param>
        /// <param name="itemsOnPage">How many items we need to be there in each page?</param>
        /// <param name="numPages">this is the total number of pages we need to fetch..</param>
        /// <param name="orderByClause"> this orderby clause will be applied on the reraw data after the join has been done.. so we can use any columns from either DMLegalHoldItemsToBackup or DMLegalHold </param>
        /// <param name="backupStatus">Which type of items we are looking for 0 successful, 1 failed, 2 inProgress, whatever is supported by LegalHoldItems_BackupStatus enum</param>
        /// <returns>Gets a DataTable with the results.. all matching criteria is detected by CompPolicyID because its primary key</returns>

        internal DataTable GetLegalHoldItemsList(string CompPolicyID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles)
        {
            // Page-based overload: passes an offset of 0, so the page arguments select the rows.
            return GetLegalHoldItemsList(CompPolicyID, startPageNumber, itemsOnPage, numPages, orderByClause, backupStatus, fetchEmails, fetchFiles, 0);
        }

        /// <summary>
        /// Offset-based overload: limit becomes the page size, and startPageNumber and numPages are
        /// passed as 0. For example, offset 40 and limit 20 reach the procedure as page 0, 20
        /// items, 0 pages, offset 40. With offset 0, the defaults below turn this into page 1 and 1
        /// page of limit items.
        /// </summary>
        internal DataTable GetLegalHoldItemsList(string CompPolicyID, int offset, int limit, string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles)
        {
            // Set pageNum and pageSize to make the sp execute in the old flow with offset.
            return GetLegalHoldItemsList(CompPolicyID, 0, limit, 0, orderByClause, backupStatus, fetchEmails, fetchFiles, offset);
        }

        /// <summary>
        /// Shared implementation of both overloads. It normalises the arguments, sends all nine to
        /// sp_dm2_GetLegalHoldResultSet, and returns the resulting table.
        /// </summary>
        internal DataTable GetLegalHoldItemsList(string CompPolicyID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles, int offset)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();

            if (CompPolicyID == null) CompPolicyID = string.Empty;
            // The page number defaults to 1 only when no positive offset is given. This keeps the
            // zero page values set by the offset overload.
            if (startPageNumber <= 0 && offset <= 0) startPageNumber = 1;
            // The page size always defaults to 10 when it is not positive, whichever paging style
            // is used.
            if (itemsOnPage <= 0) itemsOnPage = 10;
            // Like the start page, the page count defaults to 1 only without a positive offset.
            if (numPages <= 0 && offset <= 0) numPages = 1;
            // With no ordering given, items come back oldest-modified first.
            if (orderByClause == null || orderByClause == string.Empty) orderByClause = "modifiedTime asc";
            // The default status is the enum member name as text. For example, a null status
            // reaches the procedure as "SUCCESS".
            if (backupStatus == null || backupStatus == string.Empty) backupStatus = dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.SUCCESS.ToString();

            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsList", 5, "Received Parameters: CompPolicyID[{0}], startPageNumber[{1}], itemsOnPage[{2}], numPages[{3}],orderByClause[{4}],  backupStatus[{5}], fetchEmailFlag[{6}], fetchFileFlag[{7}], offset[{8}]", CompPolicyID, startPageNumber, itemsOnPage, numPages, orderByClause, backupStatus, fetchEmails ? "1" : "0", fetchFiles ? "1" : "0", offset);
            DataTable dataTable = new DataTable();

            try
            {
                SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetLegalHoldResultSet");
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.Parameters.AddWithValue("@i_CompPolicyID", CompPolicyID);
                sqlCmd.Parameters.AddWithValue("@i_StartPageNumber", startPageNumber);
                sqlCmd.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
                sqlCmd.Parameters.AddWithValue("@i_NumPages", numPages);
                sqlCmd.Parameters.AddWithValue("@i_OrderByClause", orderByClause);
                sqlCmd.Parameters.AddWithValue("@i_BackupStatus", backupStatus);
                // Both fetch flags are sent as the strings "1" and "0", not as bit values.
                sqlCmd.Parameters.AddWithValue("@i_GetEmailsFlag", fetchEmails ? "1" : "0");
                sqlCmd.Parameters.AddWithValue("@i_GetFilesFlag", fetchFiles ? "1" : "0");
                sqlCmd.Parameters.AddWithValue("@i_offset", offset);
                dataTable = doSelectCommand(sqlCmd);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsList", "Failed to execute the command [sp_dm2_GetLegalHoldResultSet].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsList", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsList", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsList", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsList", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }
            }

            return dataTable;
        }
        /// <summary>
        /// Gets the list of all legal hold items COUNT that match the given criteria...
        /// </summary>
        /// <param name="CompPolicyID">
        /// CompPolicyID is the CommCellID_ArchiveSetID_LegalHoldID
        /// Or simply the ID of the legal hold for which to select the Items....
        /// </param>
        /// <param name="status">Which type of items we are looking for 0 successful, 1 failed, 2 inprogress, whatever supported by LegalHoldItems_BackupStatus enum</param>
        /// <returns></returns>

        internal DataTable GetLegalHoldItemsCount(string CompPolicyID, string status, bool fetchEmails, bool fetchFiles)
        {
            // Applies the same CompPolicyID and status defaults as GetLegalHoldItemsList, so a
            // count and a list fetched with the same arguments use the same filter.
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            if (CompPolicyID == null) CompPolicyID = string.Empty;
            if (status == null || status == string.Empty) status = dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.SUCCESS.ToString();
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsCount", 5, "Received Parameters: CompPolicyID[{0}], Status[{1}, fetchEmailFlag[{2}], fetchFileFlag[{3}]]", CompPolicyID, status, fetchEmails ? "1" : "0", fetchFiles ? "1" : "0");
            DataTable dataTable = new DataTable();

            try
            {
                SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetLegalHoldResultSetCount");
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddWithValue("@i_CompPolicyID", CompPolicyID);
                sqlCmd.Parameters.AddWithValue("@i_BackupStatus", status);
                sqlCmd.Parameters.AddWithValue("@i_GetEmailsFlag", fetchEmails ? "1" : "0");
                sqlCmd.Parameters.AddWithValue("@i_GetFilesFlag", fetchFiles ? "1" : "0");
                // The count is returned inside a DataTable rather than as a number; reading it is
                // left to the caller.
                dataTable = doSelectCommand(sqlCmd);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsCount", "Failed to execute the command [sp_dm2_GetLegalHoldResultSetCount].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsCount", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsCount", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldItemsCount", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldItemsCount", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }
            }

            return dataTable;
        }
        /// <summary>
        /// This method is used to get the Grouped LegalHoldItems based on the input XML using IOLSupport
        /// </summary>
        /// <param name="getItems">
        /// Supplies the input XML, for example:
        /// <Search>
        ///	<Op name="and">
        ///		<Condition>
        /// <Test type="is">
        ///	<Column>UserGUID</Column>
        ///	<Value>1903f744-f1c3-47bb-b52d-de89f5a3fb02</Value>
        ///	</Test>
        ///	</Condition>
        ///	<Condition>
        ///	<Test type="is">
        ///	<Column>LegalHoldName</Column>
        ///	<Value>1112_1_1576564331134_2</Value>
        ///	</Test>
        ///	</Condition>
        ///	</Op>
        ///	<Op name="complexor">
        ///	<Value>categoryid</Value><Value></Value><Value></Value>
        ///	</Op>
        ///	<Op name="sorter">
        ///	<Condition>
        ///	<Test type="ascending">
        ///	<By> modifiedTime </By>
        ///	</Test></Condition>
        ///	</Op>
        ///	<Op name="pagekey">
        ///	<Condition>
        ///	<Test type="limit">
        ///	<To>1,50</To>
        ///	</Test>
        ///	</Condition>
        ///	</Op>
        ///	</Search>
        /// </param>
        /// <returns>
        /// True on success; the grouped LegalHoldItems, counts and grouping XML are set on getItems
        /// </returns>
        internal bool GetLegalHoldItemsWithGrouping(dmResultSet.GetItems getItems)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            // Starts as true, so an empty input XML returns true without running the procedure and
            // leaves getItems unchanged.
            bool result = true;
            try
            {
                // The search, grouping, sort and paging criteria all travel as this single XML
                // string.
                string inputXML = getItems.GetXMLString();
                if (!string.IsNullOrEmpty(inputXML))
                {
                    SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetLegalHoldItemsWithGrouping");
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.AddWithValue("@i_XML", inputXML);

                    // Four output parameters carry the totals and the grouping XML back. Each one
                    // is given an initial value before execution.
                    SqlParameter resultItemsCountParam = new SqlParameter("@o_resultItemsCount", SqlDbType.BigInt);
                    resultItemsCountParam.Value = 0;
                    resultItemsCountParam.Direction = ParameterDirection.Output;
                    sqlCmd.Parameters.Add(resultItemsCountParam);

                    SqlParameter groupingCountParam = new SqlParameter("@o_groupingCount", SqlDbType.BigInt);
                    groupingCountParam.Value = 0;
                    groupingCountParam.Direction = ParameterDirection.Output;
                    sqlCmd.Parameters.Add(groupingCountParam);

                    // A size of -1 declares the parameter as nvarchar(max), so grouping XML of any
                    // length can be returned.
                    SqlParameter localGroupingXmlParam = new SqlParameter("@o_localGroupingXml", SqlDbType.NVarChar, -1);
                    localGroupingXmlParam.Value = string.Empty;
                    localGroupingXmlParam.Direction = ParameterDirection.Output;
                    sqlCmd.Parameters.Add(localGroupingXmlParam);

                    SqlParameter groupingXmlParam = new SqlParameter("@o_groupingXml", SqlDbType.NVarChar, -1);
                    groupingXmlParam.Value = string.Empty;
                    groupingXmlParam.Direction = ParameterDirection.Output;
                    sqlCmd.Parameters.Add(groupingXmlParam);

                    DateTime rsStart = DateTime.Now;
                    // The result rows go straight into getItems. The output values are read only
                    // after this call returns.
                    getItems.resultItemsTable = doSelectCommand(sqlCmd, true);
                    DateTime rsEnd = DateTime.Now;
                    evDebugDM2.DebugLvl("sqlLegalHoldItems::GetLegalHoldItemsWithGrouping", 2, "Time taken by sp_dm2_GetLegalHoldItemsWithGrouping : [{0}]ms", (rsEnd-rsStart).TotalMilliseconds);

                    long temp = 0;
                    // The count is parsed from the value's text form. If the value is DBNull, its
                    // empty text fails TryParse and o_resultItemsCount keeps its previous value. A
                    // value of 125 sets 125.
                    if (resultItemsCountParam != null && resultItemsCountParam.Value != null && long.TryParse(resultItemsCountParam.Value.ToString(), out temp))
                    {
                        getItems.o_resultItemsCount = temp;
                    }

                    // temp is reset before the second parse so a failed parse can't carry over the
                    // first count.
                    temp = 0;
                    if (groupingCountParam != null && groupingCountParam.Value != null && long.TryParse(groupingCountParam.Value.ToString(), out temp))
                    {
                        getItems.o_groupingCount = temp;
                    }

                    if (localGroupingXmlParam != null)
                    {
                        // Both XML outputs are assigned by a direct cast, without any parsing.
                        getItems.o_localGroupingXml = (string)localGroupingXmlParam.Value;
                    }

                    if (groupingXmlParam != null)
                    {
                        getItems.o_groupingXml = (string)groupingXmlParam.Value;
                    }
                    evDebugDM2.DebugLvl("sqlLegalHoldItems::GetLegalHoldItemsWithGrouping", 3, "Total Count : ResultItem -- [{0}], GroupingItems -- [{1}]", getItems.o_resultItemsCount, getItems.o_groupingCount);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false. Fields of getItems assigned
                // before the failure keep their new values.
                evDebugDM2.logException("sqlLegalHoldItems::GetLegalHoldItemsWithGrouping", ex);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// This method is used to Insert information to DMLegalHoldItemsToBackup related to the successful XML file backup..
        /// </summary>
        /// <param name="JobId"></param>
        /// <param name="CommCellId"></param>
        /// <param name="CompPolicyID"></param>
        /// <param name="LegalHoldName"></param>
        /// <param name="XMLFilePath"></param>
        /// <param name="xmlFileName"></param>
        /// <returns></returns>
        internal bool InsertXMLFileInfo(int JobId, int CommCellId, string CompPolicyID, string LegalHoldName, string XMLFilePath, string xmlFileName)
        {
            // Records one backup XML file as a single legal-hold item, built as an XML element and
            // passed to sp_dm2_AddDMLegalHoldItemsToBackup.
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();

            // The backup path is built from the unformatted name and job id. For example,
            // LegalHoldName "LH1", JobId 7 and file "items.xml" give "\LegalHold\LH1\7\items.xml".
            string XMLBackupPath = "\\LegalHold\\" + LegalHoldName + "\\" + JobId.ToString() + "\\" + xmlFileName;

            // Every string placed in an attribute value goes through Utilities.FormatXMLString
            // before it is concatenated into itemXML.
            CompPolicyID = Utilities.FormatXMLString(CompPolicyID);
            LegalHoldName = Utilities.FormatXMLString(LegalHoldName);
            // xmlFileName is reused to hold the full original path. Path.Combine joins the folder
            // and file name, for example "C:\out" and "items.xml" become "C:\out\items.xml", and
            // it returns the file name alone if that name is already rooted.
            xmlFileName = Utilities.FormatXMLString(Path.Combine(XMLFilePath, xmlFileName));
            XMLBackupPath = Utilities.FormatXMLString(XMLBackupPath);

            // ContainerID and ResultSetID are left empty, which matches the filter used by
            // GetFilePaths and GetFilePathsCount. MetaDataXML is also empty.
            string itemXML = "<LegalHoldItem LegalHoldJobId=\"" + JobId.ToString() +
                "\" CommCellId=\"" + CommCellId.ToString() +
                "\" CompPolicyID=\"" + CompPolicyID +
                "\" ContainerID=\"\" ResultSetID=\"" +
                "\" OriginalPath=\"" + xmlFileName +
                "\" BackupPath=\"" + XMLBackupPath + "\"" +
                " MetaDataXML=\"\" ></LegalHoldItem>";

            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::InsertXMLFileInfo", 5, "Inserting LegalHold XML File Info [{0}]", itemXML);

            try
            {
                SqlCommand sqlCmd = new SqlCommand("sp_dm2_AddDMLegalHoldItemsToBackup");
                sqlCmd.CommandType = CommandType.StoredProcedure;
                // The parameter name is "@" plus the enum member name, giving "@i_itemList".
                sqlCmd.Parameters.AddWithValue("@" + dmLegalHoldItemsToBackup.Columns.i_itemList.ToString(), itemXML);
                doCommand(sqlCmd);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::InsertXMLFileInfo", "Failed to execute the command [sp_dm2_AddDMLegalHoldItemsToBackup].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::InsertXMLFileInfo", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::InsertXMLFileInfo", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::InsertXMLFileInfo", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::InsertXMLFileInfo", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }

                // The failure is logged and reported as false; nothing is rethrown.
                return false;
            }

            return true;
        }
        /// <summary>
        /// This method is used to Delete all items for a particular Legal Hold.
        /// It calls Delete(string CompPolicyID) after finding out the CompPolicyID using LegalHoldName, UserGUID
        /// </summary>
        /// <param name="LegalHoldName"></param>
        /// <param name="userGUID"></param>
        /// <returns></returns>
        internal bool Delete(string LegalHoldName, string userGUID)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::Delete", 5, "Deleting LegalHold Items To Backup For LegalHold [{0}]", LegalHoldName);
            // The legal hold is looked up by name and user GUID. This lookup is outside any try,
            // so exceptions from it reach the caller.
            DataTable legalHoldTable = new dmLegalHold(this).Select(LegalHoldName, userGUID);
            string legalHoldCompPolicyId = string.Empty;
            bool returnVal = false;

            if (legalHoldTable != null && legalHoldTable.Rows != null && legalHoldTable.Rows.Count > 0)
            {
                // Only the CompPolicyID from the first matching row is used; any further rows are
                // ignored.
                legalHoldCompPolicyId = legalHoldTable.Rows[0][dmLegalHold.Columns.CompPolicyID.ToString()].ToString();
                legalHoldTable = null;
                // The actual deletion is done by the single-argument overload, whose result is
                // returned unchanged.
                returnVal = Delete(legalHoldCompPolicyId);
            }
            else
            {
                // Applicance might  not get created. So wont be a failure case
                returnVal = true;
            }

            return returnVal;
        }
        /// <summary>
        /// This method is used to Delete all items for a particular Legal Hold.
        /// Uses stored proc sp_dm2_PruneLegalHoldItemsToBackup
        /// </summary>
        /// <param name="CompPolicyID"></param>
        /// <returns></returns>
        internal bool Delete(string CompPolicyID)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            // Starts as true, so a null, empty or whitespace id returns true after only a log
            // line.
            bool returnVal = true;
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::Delete(1)", 2, "Deleting LegalHold Items To Backup For LegalHold [{0}]", CompPolicyID);

            if (!string.IsNullOrWhiteSpace(CompPolicyID))
            {
                try
                {
                    SqlCommand deleteCommand = new SqlCommand("sp_dm2_PruneLegalHoldItemsToBackup");
                    deleteCommand.CommandType = CommandType.StoredProcedure;
                    // The parameter name comes from the dmLegalHold column enum, giving
                    // "@i_CompPolicyID".
                    deleteCommand.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyID.ToString(), CompPolicyID);
                    // The result of doCommand becomes the return value; exceptions are logged and
                    // give false.
                    returnVal = doCommand(deleteCommand);
                }
                catch (Exception exception)
                {
                    evDebugDM2.logException("sqlLegalHoldItemsToBackup::Delete(1)", exception);
                    returnVal = false;
                }
            }
            else
            {
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::Delete(1)", 1, "Input compPolicyId is empty.");
            }

            return returnVal;
        }
        /// <summary>
        /// Runs sp_dm2_PruneDMLegalHoldItems for one legal hold and job, and returns doCommand's
        /// result, or false on an exception.
        /// </summary>
        internal bool PruneLegalHoldItemsToBackup(string compPolicyId, int jobId)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();

            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", 3, "Pruning invoked for CompPolicyId: [{0}], jobId : [{1}]", compPolicyId, jobId);
            // Timing starts before the try so the duration logged at the end covers both the
            // success and failure paths.
            DateTime startTime = DateTime.Now;
            bool returnVal = true;

            try
            {
                SqlCommand deleteCommand = new SqlCommand("sp_dm2_PruneDMLegalHoldItems");
                deleteCommand.CommandType = CommandType.StoredProcedure;
                deleteCommand.Parameters.AddWithValue("@i_CompPolicyId", compPolicyId);
                deleteCommand.Parameters.AddWithValue("@i_JobId", jobId);
                returnVal = doCommand(deleteCommand);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", "Failed to execute the command [sp_dm2_PruneLegalHoldItemsToBackup].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }

                returnVal = false;
            }

            // The elapsed time is logged at level 1 whether or not the prune succeeded.
            DateTime endTime = DateTime.Now;
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::PruneLegalHoldItemsToBackup", 1, "Time taken for pruning LH table for jobId : [{0}]: [{1}]ms", jobId, (endTime - startTime).TotalMilliseconds);
            return returnVal;
        }
        /// <summary>
        /// Fetches legal-hold XML data for a container and result set, filtered by optional state
        /// and tag XML. It returns null on failure.
        /// </summary>
        internal DataTable GetLegalHoldXMLData(string ContainerID, string ResultSetID, string StateXML, string TagsXML)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();

            DataTable dataTable = new DataTable();

            // Null state and tag XML are replaced with empty strings before being added. A
            // parameter added with a null value is not sent to the procedure at all. ContainerID
            // and ResultSetID are passed as given.
            if (StateXML == null) StateXML = string.Empty;
            if (TagsXML == null) TagsXML = string.Empty;
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldXMLData", 5, "Received parameters: ContainerID: [{0}], ResultSetID: [{1}], StatesXML: [{2}], TagsXML: [{3}]", ContainerID, ResultSetID, StateXML, TagsXML);
            try
            {
                SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetLegalHoldXMLData");
                sqlCmd.CommandType = CommandType.StoredProcedure;

                sqlCmd.Parameters.AddWithValue("@i_ContainerID", ContainerID);
                sqlCmd.Parameters.AddWithValue("@i_ResultSetID", ResultSetID);
                sqlCmd.Parameters.AddWithValue("@i_StateXML", StateXML);
                sqlCmd.Parameters.AddWithValue("@i_TagsXML", TagsXML);
                dataTable = doSelectCommand(sqlCmd, evDebugDM2.IsLOG_WCF_DIAGNOSTIC);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldXMLData", "Failed to execute the command [sp_dm2_GetLegalHoldXMLData].");
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldXMLData", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldXMLData", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetLegalHoldXMLData", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetLegalHoldXMLData", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }

                // Null rather than an empty table signals failure to the caller.
                dataTable = null;
            }

            return dataTable;
        }

        /// <summary>
        /// Returns one page of distinct original paths for items that have no container or result
        /// set, whose backup status is not 1, and whose path is non-empty. It returns null on
        /// failure.
        /// </summary>
        internal DataTable GetFilePaths(long stOffset, long endOffset)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            DataTable dataTable = null;

            try
            {
                string statement = string.Empty;
                // ROW_NUMBER starts at 1 and BETWEEN includes both ends. stOffset 1 and endOffset
                // 500 therefore pick rows 1 to 500 in path order. DISTINCT is applied after that
                // numbering, so duplicate paths inside a range collapse and fewer rows than
                // requested can come back.
                statement = string.Format("WITH [dm2_GetLegalHoldItems] AS (SELECT OriginalPath, ROW_NUMBER() OVER (order by OriginalPath asc) AS RowNumber " +
                    " FROM DMLegalHoldItemsToBackup WITH (READUNCOMMITTED) WHERE LEN(ISNULL(ContainerID,'')) = 0 AND LEN(ISNULL(ResultSetID,'')) = 0 " +
                    "AND BackupStatus <> 1 AND LEN(ISNULL(OriginalPath,'')) > 0) SELECT DISTINCT OriginalPath FROM [dm2_GetLegalHoldItems] " + 
                    " WHERE RowNumber BETWEEN @stOffset AND @endOffset");
                SqlCommand sqlCmd = new SqlCommand(statement);
                sqlCmd.CommandType = CommandType.Text;
                // Both offsets are sent as parameters rather than formatted into the text.
                sqlCmd.Parameters.AddWithValue("@stOffset", stOffset);
                sqlCmd.Parameters.AddWithValue("@endOffset", endOffset);
                dataTable = doSelectCommand(sqlCmd);
            }
            catch (Exception exception)
            {
                evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetFilePaths", "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);
                evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetFilePaths", 3, "Exception [{0}] stack trace \n{1}", exception.GetType(), exception.StackTrace);

                if (exception.InnerException != null)
                {
                    evDebugDM2.Error("sqlLegalHoldItemsToBackup::GetFilePaths", "InnerException is [{0}]. Error message ...\n\t{1}", exception.InnerException.GetType(), exception.InnerException.Message);
                    evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetFilePaths", 3, "InnerException [{0}] stack trace \n{1}", exception.InnerException.GetType(), exception.InnerException.StackTrace);
                }
            }

            return dataTable;
        }

        internal DataTable getDistinctJobs(string compPolicyId)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            
            // GROUP BY yields one row per JobID for the given legal hold. This method has no
            // try/catch, so query errors reach the caller.
            SqlCommand sqlCmd = new SqlCommand("SELECT JobID FROM DMLegalHoldItemsToBackup WHERE CompPolicyId = @compPolicyId GROUP BY JobID");
            sqlCmd.CommandType = CommandType.Text;
            sqlCmd.Parameters.AddWithValue("@compPolicyId", compPolicyId);
            
            return doSelectCommand(sqlCmd);
        }

        /// <summary>
        /// Counts the rows GetFilePaths numbers, using the same four conditions, so callers can
        /// size their ranges. For example, a count of 1200 with ranges of 500 gives 1–500, 501–1000
        /// and 1001–1500.
        /// </summary>
        internal long GetFilePathsCount()
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            long totalCount = 0;
            string statement = string.Empty;
            // COUNT(OriginalPath) counts duplicate paths too, which matches the ROW_NUMBER range
            // in GetFilePaths rather than the number of distinct paths it returns.
            statement = string.Format("SELECT COUNT(OriginalPath) FROM DMLegalHoldItemsToBackup WITH (READUNCOMMITTED) " +
                "WHERE LEN(ISNULL(ContainerID,'')) = 0 AND LEN(ISNULL(ResultSetID,'')) = 0 AND BackupStatus <> 1 AND LEN(ISNULL(OriginalPath,'')) > 0");
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetFilePathsCount", 5, "Statement : [{0}]", statement);

            DataTable dataTable = doSafeSelect(statement);

            // The count stays 0 when no table, no row or a DBNull comes back.
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
            {
                totalCount = Convert.ToInt64(dataTable.Rows[0][0].ToString());
            }

            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup::GetFilePathsCount", 3, "Total count : [{0}]", totalCount);
            return totalCount;
        }

        /// <summary>
        /// Returns true when at least one row has the given item id in ResultSetID under the given
        /// legal hold.
        /// </summary>
        internal bool IsItemExistsInLegalHold(string ResultItemID, string LegalHoldID)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger();
            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup:IsItemExistsInLegalHold", 4, "Checking if item exists in legal hold.. input Item ID: [" + ResultItemID + "], LegalHold ID: [" + LegalHoldID + "]");
            bool itemExists = false;

            // Only the existence of a row matters, so the query selects a constant instead of
            // columns. NOLOCK reads without waiting on other transactions' locks.
            SqlCommand command = new SqlCommand("SELECT 1 FROM DMLegalHoldItemsToBackup WITH(NOLOCK) " +
                "WHERE ResultSetID = @ResultItemID and CompPolicyId = @LegalHoldID");
            command.Parameters.AddWithValue("@ResultItemID", ResultItemID);
            command.Parameters.AddWithValue("@LegalHoldID", LegalHoldID);

            // A null table or null Rows collection counts as 0 rows, so the method returns false
            // instead of throwing.
            int count = (doSelectCommand(command))?.Rows?.Count ?? 0;

            itemExists = (count > 0);

            evDebugDM2.DebugLvl("sqlLegalHoldItemsToBackup:IsItemExistsInLegalHold", 4, "Item exists: " + itemExists.ToString());
            return itemExists;
        }
        #endregion
    }
}

/*
 * Reads and writes download records in SQL Server, mostly in the DMDownload, DMDownloadResultSet
 * and DMDownloadOption tables, with a few statements on DMJob and DMResultSet. Each method builds
 * one SqlCommand, either a stored procedure call or parameterized text, and hands it to the
 * inherited sqlBase helpers doCommand, doSelectCommand or doSafeSelect to run. The only instance
 * state is the column indexer inherited from sqlBase: the copying constructor fills it, and Insert
 * reads it and writes the returned DownloadID back into it. Every other method works from its
 * arguments alone. Failure handling differs by method: some log and return false, null or a
 * default, some log and rethrow, and some let the exception reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// Holds one download row as column values keyed by name through the sqlBase indexer. Most
    /// methods below never touch that row, so they work the same on an instance made by the empty
    /// constructor.
    /// </summary>
    class sqlDMDownload : sqlBase
    {
        /// <summary>
        /// Creates an instance with no column values copied in, for callers that only need the
        /// query methods.
        /// </summary>
        internal sqlDMDownload()
        {

        }

        /// <summary>
        /// Copies from myBase each column named in dmDownload.Columns whose value there is not
        /// null. Null columns are skipped and stay unset here, so Insert later leaves them out of
        /// its parameter list.
        /// </summary>
        internal sqlDMDownload(dbBase myBase)
        {
            foreach (string myCol in Enum.GetNames(typeof(dmDownload.Columns)))
            {
                if (myBase[myCol] != null)
                {
                    this[myCol] = myBase[myCol];
                }
            }
        } 

        internal bool Insert(System.Data.Common.DbConnection conn)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            try
            {

                SqlCommand mySQL = new SqlCommand("sp_dm2_AddDownload");
                mySQL.CommandType = CommandType.StoredProcedure;

                // Each enum name doubles as the column key and the parameter suffix. For example,
                // a Description of "x" becomes @i_Description = "x", while a null Status produces
                // no @i_Status parameter, so no value for it is sent.
                foreach (string myCol in Enum.GetNames(typeof(dmDownload.Columns)))
                {
                    if (this[myCol] != null)
                    {
                        // DownloadID is left out here because it is added once below with its own
                        // direction; adding it in this loop as well would give the command two
                        // parameters with the same name.
                        if (myCol != dmDownload.Columns.DownloadID.ToString()) 
                            mySQL.Parameters.AddWithValue("@i_" + myCol, this[myCol]);
                    }
                }

                // Built from the current DownloadID value, which may be null for a new row. The
                // InputOutput direction lets the procedure hand a value back in the same
                // parameter.
                SqlParameter myParam = new SqlParameter("@i_" + dmDownload.Columns.DownloadID.ToString(), this[dmDownload.Columns.DownloadID.ToString()]);
                myParam.Direction = ParameterDirection.InputOutput;
                mySQL.Parameters.Add(myParam);

                // The connection passed in goes to doCommand unchanged. The other methods here
                // pass null or use the overload that takes no connection.
                doCommand(mySQL, conn);

                // Only a non-null returned value overwrites the DownloadID column; when the
                // parameter comes back null the column keeps what it had.
                if (myParam.Value != null)
                {
                    this[dmDownload.Columns.DownloadID.ToString()] = myParam.Value;
                    myLogger.DebugLvl("sqlDMDownload::Insert", 2, "pDownloadID={0}", new Object[] { myParam.Value });
                }

            }
            catch (Exception myException)
            {
                // All failures end up as false here. The message of the exception and of one inner
                // exception is logged as an error, and their stack traces are logged only at debug
                // level 3.
                myLogger.Error("sqlDMDownload::Insert", "Failed to execute the command [sp_dm2_AddDownload].");
                myLogger.Error("sqlDMDownload::Insert", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::Insert", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::Insert", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::Insert", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

                return false;
            }

            return true;
        }

        // Clean DMDownloadItems when user selected for download in ReStore
        internal bool CleanDownloadItems(string downloadID)
        {
            // Runs sp_dm2_CleanDownloadItems for one download and returns doCommand's result.
            // There is no catch, so an exception reaches the caller, but the finally block still
            // logs the row count first.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            // -1 marks the count as unknown and is logged as "Unknown". It stays -1 when the
            // command throws or when the output parameter comes back null or DBNull.
            int rowsDeleted = -1;
            bool retVal = false;

            try
            {
                SqlCommand myCommand = new SqlCommand("sp_dm2_CleanDownloadItems");
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.AddWithValue("@i_DownloadId", downloadID);

                //output parameter
                SqlParameter rowsDeletedParams = new SqlParameter();
                rowsDeletedParams.ParameterName = "@o_RowsDeleted";
                // Starting the parameter at 0 gives it an integer type inferred from that value.
                // Because it is InputOutput, the value the procedure writes back is read as the
                // deleted-row count.
                rowsDeletedParams.Value = 0;
                rowsDeletedParams.Direction = ParameterDirection.InputOutput;
                myCommand.Parameters.Add(rowsDeletedParams);

                retVal = sqlBase.doCommand(myCommand);
                object attribute = rowsDeletedParams.Value;
                // The count is converted only when the procedure set a non-NULL value; otherwise
                // rowsDeleted stays -1.
                if (attribute != null && attribute != DBNull.Value)
                {
                    rowsDeleted = Convert.ToInt32(attribute);
                }
            }
            finally
            {
                myLogger.DebugLvl("sqlDMDownload:CleanDownloadItems", 1, "Number of rows cleaned up = {0}. DownloadID: [{1}]"
                    , new object[] { rowsDeleted > -1 ? rowsDeleted.ToString() : "Unknown", downloadID });
            }
            return retVal;
        }

        // Add or update mutiple results to DMDownload and DMDownloadResultSet
        internal bool AddDownloadResultBulk(string downloadID, string resultSets)
        {
            // Sends one download ID and one resultSets string to sp_dm2_AddDownloadResultSetBulk
            // in a single call. The string is passed through untouched, and its format is whatever
            // the procedure parses. Returns true when nothing threw, and false after logging
            // otherwise.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            // Null arguments become empty strings so each parameter carries a value. An
            // AddWithValue parameter whose value is null is treated by ADO.NET as not supplied.
            if (downloadID == null) { downloadID = String.Empty; }
            if (resultSets == null) { resultSets = String.Empty; }

            myLogger.DebugLvl("sqlDMDownload::AddDownloadResultBulk", 5, "Received Parameters: downloadID[{0}], resultSets[{1}]", new Object[] { downloadID, resultSets });
            try
            {
                // The two timestamps bracket only the database call, so the debug-level-3 log
                // shows the call's duration. For example, start and end times 750 ms apart log
                // [750].
                DateTime s = DateTime.Now;
                SqlCommand myCommand = new SqlCommand("sp_dm2_AddDownloadResultSetBulk");
                myCommand.CommandType = CommandType.StoredProcedure;
                // The parameter name is built from the enum, giving @i_DownloadID.
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.DownloadID.ToString(), downloadID);
                myCommand.Parameters.AddWithValue("@i_ResultSet", resultSets);
                doCommand(myCommand, null);
                DateTime e = DateTime.Now;
                myLogger.DebugLvl("sqlDMDownload::AddDownloadResultBulk", 3, "Total time taken by sp_dm2_AddDownloadResultSetBulk :[{0}]ms ", new Object[] { ((TimeSpan)(e - s)).TotalMilliseconds });
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlDMDownload::AddDownloadResultBulk", "Failed to execute the command [sp_dm2_AddDownloadResultSetBulk].");
                myLogger.Error("sqlDMDownload::AddDownloadResultBulk", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::AddDownloadResultBulk", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::AddDownloadResultBulk", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::AddDownloadResultBulk", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

                return false;
            }
            return true;
        }

        // Update mutiple results to DMDownload and DMDownloadResultSet
        internal bool UpdateDownloadResultBulk(string downloadID, string resultSets)
        {
            // Same shape as AddDownloadResultBulk, but it calls sp_dm2_UpdateDownloadBulk and does
            // no timing. Null arguments become empty strings, and any exception turns into a
            // logged false.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            if (downloadID == null) { downloadID = String.Empty; }
            if (resultSets == null) { resultSets = String.Empty; }

            myLogger.DebugLvl("sqlDMDownload::UpdateDownloadResultBulk", 5, "Received Parameters: downloadID[{0}], resultSets[{1}]", new Object[] { downloadID, resultSets });
            try
            {
                SqlCommand myCommand = new SqlCommand("sp_dm2_UpdateDownloadBulk");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.DownloadID.ToString(), downloadID);
                myCommand.Parameters.AddWithValue("@i_ResultSet", resultSets);
                doCommand(myCommand, null);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlDMDownload::UpdateDownloadResultBulk", "Failed to execute the command [sp_dm2_UpdateDownloadBulk].");
                myLogger.Error("sqlDMDownload::UpdateDownloadResultBulk", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::UpdateDownloadResultBulk", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::UpdateDownloadResultBulk", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::UpdateDownloadResultBulk", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

                return false;
            }
            return true;
        }

        //	 Update current download (@i_DownloadID parm.)  Filling in columns required by the core capabilities of DataMgr
        internal bool Update(string downloadID, int restoreJobID, string destinationPath, Int64 fileSizeKB, string descrption, EDMDownload attr, int status = 0)
        {
            // Calls sp_dm2_UpdateDownload with one @i_<column> parameter for each of the seven
            // values passed in. Every parameter is always sent, so the procedure receives the full
            // set on each call. Returns false after logging if anything throws.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            // Only the string arguments can be null; they become empty strings so every parameter
            // carries a value.
            if (downloadID == null) { downloadID = string.Empty; }
            if (destinationPath == null) { destinationPath = string.Empty; }
            if (descrption == null) { descrption = string.Empty; }

            myLogger.DebugLvl("sqlDMDownload::Update", 5, "Received Parameters: downloadID[{0}], restoreJobID[{1}], destinationPath[{2}], fileSizeKB[{3}], attr[{4}], descrption[{5}]", new Object[] { downloadID, restoreJobID, destinationPath, fileSizeKB, (int)attr, descrption });
            try
            {
                SqlCommand myCommand = new SqlCommand("sp_dm2_UpdateDownload");
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.DownloadID.ToString(), downloadID);
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.RestoreJobID.ToString(), restoreJobID);
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.DestinationPath.ToString(), destinationPath);
                // The size is sent as text, so 2048 goes over as the string "2048" rather than as
                // a 64-bit integer.
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.FileSizeKB.ToString(), fileSizeKB.ToString());
                // Enum values go over as their underlying int. Status defaults to 0 when the
                // caller omits it.
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.Attribute.ToString(), (int)attr);
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.Description.ToString(), descrption);
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.Status.ToString(), status);

                doCommand(myCommand, null);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlDMDownload::Update", "Failed to execute the command [sp_dm2_UpdateDownload].");
                myLogger.Error("sqlDMDownload::Update", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::Update", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::Update", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::Update", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

                return false;
            }
            return true;
        }

        //			@i_UserGUID
        //		    @i_DownloadID  
        //		    @i_ContainerID  
        //		    @i_RestoreJobID  
        internal DataTable Select(string userGUID, string downloadID, string containerID, int restoreJobID, string description, EDMAttribute attr,string downLoadSetID)
        {
            // Runs sp_dm2_GetDownload with seven filter values and returns the table
            // doSelectCommand produces. There is no try block here, so failures surface however
            // doSelectCommand reports them.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            // The four ID strings change from null to empty strings; description is passed as
            // given.
            if (userGUID == null) { userGUID = ""; }
            if (downloadID == null) { downloadID = ""; }
            if (containerID == null) { containerID = ""; }
            if (downLoadSetID == null) { downLoadSetID = ""; }

            myLogger.DebugLvl("sqlDMDownload::Select", 5, "Received Parameters: userGUID[{0}], downloadID[{1}], containerID[{2}], restoreJobID[{3}], attr[{4}],description [{5}],downLoadSetID [{6}]", new Object[] { userGUID, downloadID, containerID, restoreJobID, (int)attr, description,downLoadSetID });

            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownload");
            myCommand.CommandType = CommandType.StoredProcedure;

            myCommand.Parameters.AddWithValue("@i_UserGUID", userGUID);
            myCommand.Parameters.AddWithValue("@i_DownLoadID", downloadID);
            myCommand.Parameters.AddWithValue("@i_ContainerID", containerID);
            myCommand.Parameters.AddWithValue("@i_RestoreJobID", restoreJobID);
            myCommand.Parameters.AddWithValue("@i_Attribute", (int)attr);
            myCommand.Parameters.AddWithValue("@i_Description", description);
            myCommand.Parameters.AddWithValue("@i_DownLoadSetID", downLoadSetID);

            return doSelectCommand(myCommand);
        }

        internal DataTable SelectDownloadResultSet(string downloadID)
        {
            // Returns the rows sp_dm2_GetDownloadResultSet gives for one download ID, sending a
            // null ID as an empty string. GetDownloadResultSetCount counts the rows of this
            // result.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            if (downloadID == null) { downloadID = ""; }

            myLogger.DebugLvl("sqlDMDownload::SelectDownloadResultSet", 5, "Received Parameters: downloadID[{0}]", new Object[] { downloadID });

            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadResultSet");
            myCommand.CommandType = CommandType.StoredProcedure;

            myCommand.Parameters.AddWithValue("@i_DownLoadID", downloadID);

            return doSelectCommand(myCommand);
        }

        internal DataTable SelectDownloadResultSet(int restoreJobID)
        {
            // Runs the same procedure keyed by restore job ID instead of download ID. This
            // overload names the procedure with the dbo schema and sends only @i_RestoreJobID.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            myLogger.DebugLvl("sqlDMDownload::SelectDownloadResultSet", 5, "Received Parameters: restoreJobID[{0}]", new Object[] { restoreJobID });

            SqlCommand myCommand = new SqlCommand("dbo.sp_dm2_GetDownloadResultSet");
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.Parameters.AddWithValue("@i_RestoreJobID", restoreJobID);

            return doSelectCommand(myCommand);
        }


        //				@i_DownloadID           Guid of the download
        //				@i_StartIndex           Start index of download, start with index 0
        //				@i_ItemsOnPage          Number of items on page
        //				@i_DownloadStatus       Expected download status
        //              @i_OrderByClause        Name of the display Column for download and sort criteria
        //              @o_TotalCount           Exact number of items in a page
        internal DataTable SelectDownLoadItemsByArchiveStatus(string downloadID, int startIndex, int itemsOnPage, int status, string orderByClause, string userGuid, out int totalCount)
        {
            // Runs sp_dm2_GetDownloadItemsByStatus for one page of a download's items, returns
            // that page, and passes the total count out through totalCount.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            // totalCount is set before anything else, so the out parameter has a value even when
            // the procedure leaves @o_TotalCount NULL.
            totalCount = 0;
            myLogger.DebugLvl("sqlDMDownload::SelectDownLoadItemsByArchiveStatus", 5, "Received Parameters: downLoadID[{0}], startIndex[{1}], itemsOnPage[{2}], status[{3}]", new Object[] { downloadID, startIndex, itemsOnPage, status });

            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadItemsByStatus");
            myCommand.CommandType = CommandType.StoredProcedure;

            myCommand.Parameters.AddWithValue("@i_DownloadID", downloadID);
            myCommand.Parameters.AddWithValue("@i_StartIndex", startIndex);
            myCommand.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
            myCommand.Parameters.AddWithValue("@i_DownloadStatus", status);
            myCommand.Parameters.AddWithValue("@i_OrderByClause", orderByClause);
            myCommand.Parameters.AddWithValue("@i_UserGUID", userGuid);

            //output parameter
            SqlParameter myParam = new SqlParameter();
            myParam.ParameterName = "@o_TotalCount";
            myParam.SqlDbType = System.Data.SqlDbType.Int;
            // Declared Int and output-only, so nothing is sent for it and only the value the
            // procedure writes comes back.
            myParam.Direction = ParameterDirection.Output;
            myCommand.Parameters.Add(myParam);

            DataTable d = doSelectCommand(myCommand);

            //get the output parameter back
            object attribute = myCommand.Parameters[myParam.ParameterName].Value;
            // The value is read from the command after doSelectCommand has returned. NULL or an
            // unset value leaves totalCount at 0.
            if (attribute != null && attribute != DBNull.Value)
            {
                totalCount = Convert.ToInt32(attribute);
            }
            return d;
        }

        //				@i_DownloadID           Guid of the download
        //				@i_StartPageNumber      Start index of download, start with index 0
        //				@i_ItemsOnPage          Number of items on page
        //				@i_RestoreStatus        Expected restore status
        internal DataTable SelectDownLoadItems(string downloadID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, int restoreStatus)
        {

            // Fetches items of one download through sp_dm2_GetDownloadSetItems, leaving paging and
            // ordering to the procedure. numPages and orderByClause are passed as given and not
            // checked here.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::SelectDownLoadItems", 5, "Received Parameters: downLoadID[{0}]", new Object[] { downloadID });

            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadSetItems");
            myCommand.CommandType = CommandType.StoredProcedure;

            myCommand.Parameters.AddWithValue("@i_DownloadID", downloadID);
            myCommand.Parameters.AddWithValue("@i_StartPageNumber", startPageNumber);
            myCommand.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
            myCommand.Parameters.AddWithValue("@i_NumPages", numPages);
            myCommand.Parameters.AddWithValue("@i_RestoreStatus", restoreStatus);
            myCommand.Parameters.AddWithValue("@i_OrderByClause", orderByClause);

            return doSelectCommand(myCommand);
        }

        //				@i_DownloadID           Guid of the downloadSet
        //				@i_Status				1 for DownloadComplete, 0 for any others
        internal int SelectDownLoadItemsCount(string downloadID, dmResultSet.ERestoreStatus status)
        {
            // Counts a download's items through sp_dm2_GetDownloadSetItemsCount, reading the first
            // column of the first row as the count. This overload sends the enum status as its int
            // value. A value that does not parse as an int leaves the result at 0.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::SelectDwonLoadResultSetItemsXML", 5, "Received Parameters: downLoadID[{0}]", new Object[] { downloadID });
            int rowCount = 0;
            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadSetItemsCount");
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.Parameters.AddWithValue("@i_DownloadID", downloadID);
            myCommand.Parameters.AddWithValue("@i_Status", (int)status);
            DataTable result = doSelectCommand(myCommand);
            if (result != null && result.Rows != null)
            {
                // TryParse works on the cell's text. A DBNull cell's text is empty, so it also
                // yields 0 rather than throwing.
                int.TryParse(result.Rows[0][0].ToString(), out rowCount);
            }
            return rowCount;

        }

        //				@i_DownloadID           Guid of the downloadSet
        //				@i_Status				1 for DownloadComplete, 0 for any others
        internal int SelectDownLoadItemsCount(string downloadID, int status)
        {
            // Same query as the enum overload above, for callers that already hold the status as
            // an int.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::SelectDownLoadItemsCount", 5, "Received Parameters: downLoadID[{0}]", new Object[] { downloadID });
            int rowCount = 0;

            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadSetItemsCount");
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.Parameters.AddWithValue("@i_DownloadID", downloadID);
            myCommand.Parameters.AddWithValue("@i_Status", status);
            DataTable result = doSelectCommand(myCommand);
            if (result != null && result.Rows != null)
            {
                int.TryParse(result.Rows[0][0].ToString(), out rowCount);
            }
            return rowCount;
        }

        // Get DownLoadSet items by passing the download Id  (and get downloadID from DMDownload Table)
        // i_DownloadName -- allows user to pass filters with the option of exact match
        internal virtual System.Data.DataTable SelectDownLoadSetItems(string downloadSetID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause,
                    List<string> downloadNamesFilter = null, bool exactMatch = false)
        {
            // Returns one page of items across a download set from sp_dm2_GetDownloadItems, after
            // filling in an ordering and a page size when the caller gave none. It is virtual, so
            // a derived class can override it.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            myLogger.DebugLvl("sqlDMDownload::SelectDownLoadSetItems", 5, "Received Parameters: downLoadSetID[{0}]", new Object[] { downloadSetID });

            // if not order by clause is passed the query will throw an error suggesting to pass an order by clause to use fetch next
            if (string.IsNullOrEmpty(orderByClause))
            {
                // A null or empty ordering becomes "Description", so a caller that gives no sort
                // gets items ordered by that column.
                orderByClause = "Description"; //set to default order
            }
            // if items on page is 0 the query returns null rows and
            // count request will fail 

            if (itemsOnPage == 0)
            {
                // Only exactly 0 is replaced by 20; a negative value is passed through unchanged.
                itemsOnPage = 20; //set to default items on page
            }

            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadItems");
            myCommand.CommandType = CommandType.StoredProcedure;

            myCommand.Parameters.AddWithValue("@i_DownLoadSetID", downloadSetID);
            myCommand.Parameters.AddWithValue("@i_StartPageNumber", startPageNumber);
            myCommand.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
            myCommand.Parameters.AddWithValue("@i_NumPages", numPages);
            myCommand.Parameters.AddWithValue("@i_OrderByClause", orderByClause);

            // The null-conditional test is false both for a null list and for an empty one, so the
            // two filter parameters are sent only when at least one name is given. For example,
            // ["a","b"] with exactMatch true sends "a|b" and 1.
            if (downloadNamesFilter?.Count > 0)
            {
                myCommand.Parameters.AddWithValue("@i_downloadNamesFilter", string.Join("|", downloadNamesFilter));
                myCommand.Parameters.AddWithValue("@i_exactMatch", Convert.ToInt32(exactMatch));
            }

            return doSelectCommand(myCommand);
        }


        //				@i_DownLoadSetID           Guid of the downloadSetID

        // i_DownloadName -- allows user to search by download name with an option 
        // to enable exact match

        internal int SelectDownLoadSetItemsCount(string downLoadSetID,  
            List<string> downloadNamesFilter = null,bool exactMatch = false)
        {
            // Counts the items of a download set, taking the same name filter arguments as
            // SelectDownLoadSetItems and sending them the same way. A null set ID returns 0
            // without a query; an empty string is still sent.
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            int rowCount = 0;

            if (downLoadSetID == null)
            {
                myLogger.DebugLvl("sqlDMDownload::SelectDownLoadSetItemsCount", 5, "Received Parameters: downLoadID[{0}]", new Object[] { downLoadSetID });
                myLogger.DebugLvl("sqlDMDownload::SelectDownLoadSetItemsCount", 5, "No download id received. return 0");
                return 0;
            }
            SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadItemsCount");
            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.Parameters.AddWithValue("@i_DownLoadSetID", downLoadSetID);

            if (downloadNamesFilter?.Count > 0)
            {
                myCommand.Parameters.AddWithValue("@i_downloadNamesFilter", string.Join("|", downloadNamesFilter));
                myCommand.Parameters.AddWithValue("@i_exactMatch", Convert.ToInt32(exactMatch));
            }
            DataTable result = doSelectCommand(myCommand);
            // At least one row must come back before the first cell is read; an empty result
            // returns 0.
            if (result != null && result.Rows.Count > 0)
            {
                int.TryParse(result.Rows[0][0].ToString(), out rowCount);
            }
            return rowCount;
        }

        /// <summary>
        /// Looks up DestinationPath and CabFilePath for one download with a text query and returns
        /// them through the ref arguments. Returns true only when a row was found, and then
        /// overwrites only the columns that are not NULL, so a NULL column keeps the caller's
        /// value. No row sets both to empty strings and returns false. A null or empty ID returns
        /// false at once with both left untouched.
        /// </summary>
        internal bool GetDestinationPath(string downloadID, ref string destPath, ref string cabFilePath)
        {

            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::GetDestinationPath", 5, "Received input param: downloadID [{0}]", new object[] { downloadID });
            string myCmd = "";
            bool retVal = false;

            if (!string.IsNullOrEmpty(downloadID))
            {
                myCmd = string.Format("select  top 1 DestinationPath,CabFilePath from DMDownload where DownLoadID = @downloadID");
            }
            else
            {
                return false;
            }

            try
            {
                SqlCommand mySQL = new SqlCommand(myCmd);
                mySQL.CommandType = CommandType.Text;

                mySQL.Parameters.AddWithValue("@downloadID", downloadID);

                DataTable data = doSelectCommand(mySQL);

                // TOP 1 limits the result to 0 or 1 rows, so the equality test separates found
                // from not found.
                if (data != null && data.Rows != null && data.Rows.Count == 1)
                {
                    if (data.Rows[0][dmDownload.Columns.DestinationPath.ToString()] != DBNull.Value)
                    {
                        destPath = Convert.ToString(data.Rows[0][dmDownload.Columns.DestinationPath.ToString()]);
                    }

                    if (data.Rows[0][dmDownload.Columns.CabFilePath.ToString()] != DBNull.Value)
                    {
                        cabFilePath = Convert.ToString(data.Rows[0][dmDownload.Columns.CabFilePath.ToString()]);
                    }
                    retVal = true;
                }
                else
                {
                    destPath = "";
                    cabFilePath = "";
                }
            }
            catch (Exception myException)
            {
                // An exception is logged at debug levels only and gives false. A value already
                // written to destPath or cabFilePath before the throw stays written.
                myLogger.DebugLvl("sqlDMDownload::GetDestinationPath", 1, "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::GetDestinationPath", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                retVal = false;
            }
            myLogger.DebugLvl("sqlDMDownload::GetDestinationPath", 5, "Return Value and Destination Path for downloadID [{0}], Return Value [{1}], Destination Path [{2}]", new object[] { downloadID, retVal, destPath });
            return retVal; ;
        }

        /// <summary>
        /// Attaches downloadSetID to each download of the user that has no set yet, and returns
        /// doCommand's result. The ISNULL test matches both NULL and empty DownLoadSetID, so
        /// downloads already in a set keep it. A second call therefore picks up only downloads
        /// added since the first.
        /// </summary>
        internal bool UpdateSetForUserDownloads(string downloadSetID, string userGuid)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::UpdateSetForUserDownloads", 5, "Received input param: downloadSetID [{0}], UserGUID [{1}] ", downloadSetID, userGuid);

            string myCmd = string.Format("UPDATE DMDownload SET DownLoadSetID = @downloadSetID WHERE UserGUID = @userGuid AND ISNULL(DownLoadSetID, '') = ''");

            SqlCommand mySQL = new SqlCommand(myCmd);
            mySQL.CommandType = CommandType.Text;

            mySQL.Parameters.AddWithValue("@downloadSetID", downloadSetID);
            mySQL.Parameters.AddWithValue("@userGuid", userGuid);

            return doCommand(mySQL);
        }

        /// <summary>
        /// Stores cabFilePath on one download row with a text UPDATE and returns doCommand's
        /// result. There is no try block here.
        /// </summary>
        internal bool UpdateCabFilePath(string downloadID, string cabFilePath)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::GetDestinationPath", 5, "Received input param: downloadID [{0}], cabFilePath [{1}] ", downloadID, cabFilePath);

            string myCmd = string.Format("UPDATE DMDownload SET CabFilePath = @cabFilePath WHERE  DownLoadID = @downloadID");

            SqlCommand mySQL = new SqlCommand(myCmd);
            mySQL.CommandType = CommandType.Text;

            mySQL.Parameters.AddWithValue("@cabFilePath", cabFilePath);
            mySQL.Parameters.AddWithValue("@downloadID", downloadID);

            return doCommand(mySQL);
        }


        /// <summary>
        /// Returns DownLoadID, DestinationPath and CabFilePath for a list of downloads or for a
        /// list of download sets. The download ID list wins when both are given; when neither is,
        /// no query runs and null is returned. Exceptions are logged and rethrown.
        /// </summary>
        internal DataTable GetAllPaths(string downloadIdList, string downloadSetIdList)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable dtPaths = null;
            try
            {
                myLogger.DebugLvl("sqlDMDownload::GetAllPaths", 5, "Received Parameters: downLoadIDList[{0}],downloadSetIdList : [{1}]"
                    , string.IsNullOrEmpty(downloadIdList) ? "Empty/Null" : downloadIdList
                    , string.IsNullOrEmpty(downloadSetIdList) ? "Empty/Null" : downloadSetIdList);

                // ISNULL turns NULL paths into empty strings, so callers can read both path
                // columns as text without DBNull checks.
                string strCmd = "SELECT DownLoadID,ISNULL(DestinationPath,'') AS DestinationPath,ISNULL(CabFilePath,'') AS CabFilePath FROM DMDownload ";
                SqlCommand myCommand = new SqlCommand();
                myCommand.CommandType = CommandType.Text;
                if (!string.IsNullOrEmpty(downloadIdList))
                {
                    // The list stays a single parameter, and dbo.splitStringToTable turns it into
                    // rows inside the database, so the SQL text never contains the IDs themselves.
                    strCmd += " WHERE DownLoadID IN (SELECT ID FROM dbo.splitStringToTable(@downloadIdList))";
                    myCommand.CommandText = strCmd;

                    myCommand.Parameters.AddWithValue("@downloadIdList", downloadIdList);
                }
                else if (!string.IsNullOrEmpty(downloadSetIdList))
                {
                    strCmd += " WHERE DownLoadSetID IN (SELECT ID FROM dbo.splitStringToTable(@downloadSetIdList))";
                    myCommand.CommandText = strCmd;

                    myCommand.Parameters.AddWithValue("@downloadSetIdList", downloadSetIdList);
                }
                else
                {
                    myLogger.DebugLvl("sqlDMDownload::GetAllPaths", 5, "Will not  process as no where clause found");
                    dtPaths = null;
                }

                // The command has text only when one of the lists gave a where clause.
                if (!string.IsNullOrEmpty(myCommand.CommandText))
                {
                    dtPaths = doSelectCommand(myCommand);
                }
            }
            catch(Exception ex)
            {
                myLogger.logException("sqlDMDownload::GetAllPaths", ex);
                // Rethrowing after logging hands the exception to the caller, so a null result
                // from this method never stands for a caught failure.
                throw ex;
            }
            return dtPaths;
        }

        /// <summary>
        /// Passes an XML string to sp_dm2_PruneDownloadBulk as it is, without checking its content.
        /// Returns false after logging if the call throws.
        /// </summary>
        internal bool DeleteBulk(string iXml)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            try
            {
                SqlCommand myCommand = new SqlCommand("sp_dm2_PruneDownloadBulk");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@i_downloadXML", iXml);
                doCommand(myCommand, null);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlDMDownload::DeleteBulk", "Failed to execute the command [sp_dm2_PruneDownloadBulk].");
                myLogger.Error("sqlDMDownload::DeleteBulk", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::DeleteBulk", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::DeleteBulk", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::DeleteBulk", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns whatever rows sp_dm2_GetDownloadIdsToPrune yields; it takes no arguments. Errors
        /// are logged and rethrown rather than turned into null.
        /// </summary>
        internal DataTable GetDownloadIdsToPrune()
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable retVal = null;
            try
            {

                SqlCommand myCommand = new SqlCommand("sp_dm2_GetDownloadIdsToPrune");
                myCommand.CommandType = CommandType.StoredProcedure;

                retVal = doSelectCommand(myCommand);

            }
            catch (Exception ex)
            {
                myLogger.logException("sqlDMDownload::GetDownloadIdsToPrune", ex);
                throw ex;

            }
            return retVal;
        }

        /// <summary>
        /// Joins every non-empty DestinationPath in DMDownload into one ';'-separated string inside
        /// the database and returns it, or an empty string when no row qualifies. It is static, so
        /// it needs no instance.
        /// </summary>
        internal static string GetAllFilePaths()
        {
            string retVal = string.Empty;
            string cmd = string.Empty;

            // @filePath starts NULL, so COALESCE adds no separator before the first path: rows
            // "p1" and "p2" build "p1" and then "p1;p2". The query has no ORDER BY, so the parts
            // come in whatever order SQL Server reads the rows.
            cmd = string.Format("DECLARE @filePath VARCHAR(MAX);" +
                               "SET @filePath = null;" +
                               "SELECT @filePath = COALESCE(@filePath+';','') + DestinationPath FROM DMDownload WHERE DestinationPath is not null and LEN(DestinationPath) > 0 ;" +
                               "SELECT @filePath");

            DataTable dtFilePaths = doSafeSelect(cmd);

            // The final SELECT gives NULL when no row matched, and that NULL leaves retVal empty.
            if (dtFilePaths != null && dtFilePaths.Rows != null && dtFilePaths.Rows.Count > 0 && dtFilePaths.Rows[0][0] != DBNull.Value)
            {
                retVal = Convert.ToString(dtFilePaths.Rows[0][0]);
            }

            return retVal;
        }

        /// <summary>
        /// Counts DMDownload rows that have a non-empty DestinationPath or CabFilePath. It reads
        /// with READUNCOMMITTED, so rows from open transactions may be counted. GetFilePaths
        /// filters on the same condition, so this count is the highest row number that method can
        /// return.
        /// </summary>
        internal static Int64 GetFilePathsCount()
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            Int64 retVal = 0;
            string cmd = string.Empty;

            cmd = string.Format("SELECT COUNT(*) FROM DMDownload WITH (READUNCOMMITTED)" +
                                "WHERE LEN(ISNULL(DestinationPath, '')) > 0 " +
                                "OR LEN(ISNULL(CabFilePath, '')) > 0");

            myLogger.DebugLvl("sqlResultSet::GetFilePathsCount", 5, "Statement : [{0}]", new object[] { cmd });

            DataTable dtFilePaths = doSafeSelect(cmd);

            if (dtFilePaths != null && dtFilePaths.Rows != null && dtFilePaths.Rows.Count > 0 && dtFilePaths.Rows[0][0] != DBNull.Value)
            {
                // The count goes through its text form into Int64; 0 is returned when no row or a
                // NULL comes back.
                retVal = Convert.ToInt64(dtFilePaths.Rows[0][0].ToString());
            }

            myLogger.DebugLvl("sqlResultSet::GetFilePathsCount", 3, "Total count : [{0}]", new object[] { retVal });
            return retVal;
        }

        /// <summary>
        /// Returns one slice of the rows GetFilePathsCount counts, numbered by ROW_NUMBER over
        /// DestinationPath ascending, with NULL paths turned into empty strings. Errors are logged
        /// and null is returned.
        /// </summary>
        internal static DataTable GetFilePaths(Int64 stOffset, Int64 endOffset)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable results = null;

            try
            {
                string strCmd = string.Empty;

                strCmd = string.Format("WITH [dm2_GetDownload] AS (SELECT DestinationPath,CabFilePath, ROW_NUMBER() OVER (order by DestinationPath asc) AS RowNumber FROM DMDownload WITH (READUNCOMMITTED) " +
                                        "WHERE LEN(ISNULL(DestinationPath, '')) > 0 OR LEN(ISNULL(CabFilePath, '')) > 0) " +
                                        "SELECT ISNULL(DestinationPath, '') AS DestinationPath," +
                                        "ISNULL(CabFilePath, '') AS 'CabFilePath' FROM [dm2_GetDownload] WHERE RowNumber BETWEEN @stOffset AND @endOffset");

                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;

                // ROW_NUMBER starts at 1 and BETWEEN includes both ends. So stOffset 1 and
                // endOffset 100 return the first 100 rows, and the next slice starts at 101.
                mySQL.Parameters.AddWithValue("@stOffset", stOffset);
                mySQL.Parameters.AddWithValue("@endOffset", endOffset);

                results = doSelectCommand(mySQL);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlResultSet::GetFilePaths", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlResultSet::GetFilePaths", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlResultSet::GetFilePaths", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlResultSet::GetFilePaths", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }
            }

            return results;
        }

        /// <summary>
        /// Sets ContainerID on every download whose ID appears in the downloadIds list, which
        /// dbo.splitStringToTable splits inside the database. Returns doCommand's result.
        /// </summary>
        internal bool UpdateContainerId(string downloadIds, string containerGuid)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload::UpdateContainerId", 5, "Received Param: containerGuid - [{0}],downloadIds - [{1}]", new object[] { containerGuid, downloadIds });

            string cmd = string.Empty;

            cmd = string.Format("UPDATE DMDownload SET ContainerID = @containerGuid WHERE DownLoadID IN (SELECT ID FROM dbo.splitStringToTable(@downloadIds))");

            // CommandType stays at its default, Text, which matches the plain UPDATE statement.
            SqlCommand mycommand = new SqlCommand(cmd);
          

            mycommand.Parameters.AddWithValue("@containerGuid", containerGuid);
            mycommand.Parameters.AddWithValue("@downloadIds", downloadIds);

            return doCommand(mycommand);            
        }

        /// <summary>
        /// Lists the distinct positive restore job IDs of the user's downloads created within the
        /// last withInHours hours, leaving out the excluded jobs. Each row also carries constant
        /// columns: JobType 'Retrieve', an empty computer and empty times, and zero status,
        /// progress and errors. Errors are logged and null is returned.
        /// </summary>
        internal DataTable GetRestoreJobId(string userGuid,int withInHours,string excludeRestoreJobs)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable results = null;
          


            try
            {
                if (excludeRestoreJobs == null)
                {
                    excludeRestoreJobs = String.Empty;
                }
                else
                {
                    // Commas become semicolons, so "12,15" is sent as "12;15"; text that already
                    // uses semicolons is left alone.
                    excludeRestoreJobs = excludeRestoreJobs.Replace(",", ";");
                }

                myLogger.DebugLvl("sqlDMDownload::GetRestoreJobId", 5, "Input Param --> userGuid : [{0}],withinHours : [{1}], excludeRestoreJobs : [{2}]", new object[] { userGuid, withInHours, excludeRestoreJobs });

                string strCmd = string.Empty;

                string whereClause = string.Empty;

                if (string.IsNullOrEmpty(userGuid))
                {

                    // A null or empty user GUID is sent as an empty string rather than as NULL.
                    userGuid = String.Empty;
                }

                if (withInHours <= 0)
                {
                    // Zero or negative hours fall back to 168, which is seven days.
                    withInHours = 168;
                }

                if (!string.IsNullOrEmpty(excludeRestoreJobs))
                {
                    // The exclusion clause and its parameter are both added only when the list is
                    // non-empty, so the text never names a parameter that was not supplied.
                    whereClause = string.Format(" AND RestoreJobID NOT IN (SELECT ID FROM dbo.splitStringToTable(@excludeRestoreJobs)) ");
                }
                // Only the fixed whereClause text is formatted in; the values stay parameters.
                // datediff(hh, ...) counts hour boundaries crossed, so a row created at 9:59
                // counts as one hour old at 10:00.
                strCmd = string.Format(@"SELECT DISTINCT RestoreJobID,JobType = 'Retrieve' ,DestinationComputer = '' , Status = 0,Progress = 0,Errors = 0,StartTime = '',EndTime = ''
                                      FROM DMDownload AS D  WHERE RestoreJobID > 0 AND datediff(hh, D.CreateTime, getdate()) <= @withInHours AND UserGUID = @userGuid {0}",whereClause);

  
                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;

                if (!string.IsNullOrEmpty(excludeRestoreJobs))
                {
                    mySQL.Parameters.AddWithValue("@excludeRestoreJobs", excludeRestoreJobs);
                }

                mySQL.Parameters.AddWithValue("@withInHours", withInHours);

                mySQL.Parameters.AddWithValue("@userGuid", userGuid);

                results = doSelectCommand(mySQL);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlDMDownload::GetRestoreJobId", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::GetRestoreJobId", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::GetRestoreJobId", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::GetRestoreJobId", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

            }

            return results;
        }

        /// <summary>
        /// Removes downloads of the given restore jobs whose Status is 0 and whose CreateTime is
        /// more than a set number of days old, together with their DMDownloadResultSet rows. The
        /// day limit comes from the DMSetting row RESET_TIME_IN_DMDOWNLOAD_IN_DAYS, or 10 when that
        /// row is missing. Returns doCommand's result, or false for a null or empty list and after
        /// a logged exception.
        /// </summary>
        internal bool Delete(List<int> restoreJobIds)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            bool retVal = false;
            try
            {
                if (restoreJobIds != null && restoreJobIds.Count > 0)
                {
                    // For example, [3, 7] becomes "3;7", which dbo.splitStringToTable expands
                    // inside the database.
                    string jobIds = string.Join(";", restoreJobIds.Select(item => item.ToString()).ToArray());

                    string strCmd = string.Empty;

                    // Placeholders {0} to {3} take column names from dmDownload.Columns, so only
                    // fixed names enter the text and the job IDs stay a parameter. Matching IDs
                    // are collected into a temp table first, so both DELETEs remove exactly the
                    // same downloads, and result-set rows go before their DMDownload rows.
                    // DATEDIFF(dd) counts day boundaries, so with the default of 10 a row needs 11
                    // boundaries crossed.
                    strCmd = string.Format(@"
                        CREATE TABLE #tblDownloadID ([DownloadID] [varchar](36))
                        INSERT INTO #tblDownloadID 
                        SELECT {1} FROM DMDownload WHERE 
	                          {0} IN (select * from dbo.splitStringToTable(@jobIds)) AND {3} = 0 AND
	                          DATEDIFF(dd,{2},GETDATE()) > 
						ISNULL((SELECT CONVERT(INT,S.SettingValue) FROM DMSetting AS S WHERE S.SettingName = 'RESET_TIME_IN_DMDOWNLOAD_IN_DAYS'),10)
                        IF((SELECT COUNT(*) FROM #tblDownloadID) > 0)
                        BEGIN
	                        DELETE FROM DMDownloadResultSet 
	                        WHERE {1} IN (SELECT DownloadID FROM #tblDownloadID)
	                        DELETE FROM DMDownload
                            WHERE {1} IN (SELECT DownloadID FROM #tblDownloadID)
                        END	
                        DROP TABLE #tblDownloadID", dmDownload.Columns.RestoreJobID.ToString(),
                                                dmDownload.Columns.DownloadID.ToString(),
                                                dmDownload.Columns.CreateTime.ToString(),
                                                dmDownload.Columns.Status.ToString());

                    SqlCommand mySQL = new SqlCommand(strCmd);
                    mySQL.CommandType = CommandType.Text;

                    mySQL.Parameters.AddWithValue("@jobIds", jobIds);

                    retVal = doCommand(mySQL);
                }

            }
            catch (Exception myException)
            {
                myLogger.Error("sqlResultSet::Delete", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlResultSet::Delete", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlResultSet::Delete", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlResultSet::Delete", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

            }

            return retVal;
        }

        /// <summary>
        /// Stores the retry option XML on one download. Returns doCommand's result, or false after
        /// a logged exception.
        /// </summary>
        internal bool UpdateRetryOption(string downloadId, string retryOptionXML)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            bool retVal = false;

            try
            {
                string strCmd = "UPDATE DMDownload SET RetryOption = @retryOptionXML where DownloadID = @downloadId";

                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;

                mySQL.Parameters.AddWithValue("@retryOptionXML", retryOptionXML);
                mySQL.Parameters.AddWithValue("@downloadId", downloadId);

                retVal = doCommand(mySQL);

            }
            catch (Exception myException)
            {
                myLogger.Error("sqlDMDownload::UpdateRetryOption", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::UpdateRetryOption", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlDMDownload::UpdateRetryOption", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlDMDownload::UpdateRetryOption", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes results and state into the DMJob row whose JobID equals downloadID, so the
        /// download ID is used as the job ID here. There is no try block.
        /// </summary>
        internal bool updateExportJobDetails(string downloadID, string results, EDMJobState state)
        {
            var command = new SqlCommand("UPDATE DMJob SET Results = @ResultsVal, JobState = @jobState WHERE JobID = @id");
            command.Parameters.AddWithValue("@id", downloadID);
            command.Parameters.AddWithValue("@ResultsVal", results);
            command.Parameters.AddWithValue("@jobState", (int)state);
            return doCommand(command);
        }

        /// <summary>
        /// Calls sp_dm2_UpdateManifestPath with a list of result set IDs in one string, a manifest
        /// path and a lock ID, and reads the outcome from the first row it returns. Returns true
        /// only when that row's ErrorCode is 0; no row, a non-zero code or any exception gives
        /// false.
        /// </summary>
        internal bool UpdateManifestPath(string commaSepDownloadResultSetIds, string manifestPath, string lockId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();               
            bool updateStatus = false;
            try
            {
                var cmd = new SqlCommand("sp_dm2_UpdateManifestPath");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@IDList", commaSepDownloadResultSetIds);
                cmd.Parameters.AddWithValue("@ManifestPath", manifestPath);
                cmd.Parameters.AddWithValue("@ResourceId", lockId);
                DataTable dt = doSelectCommand(cmd);
                
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Field<int> throws when ErrorCode is NULL, and the catch below turns that
                    // into false.
                    int errorCode = dt.Rows[0].Field<int>("ErrorCode");
                    string errorString = dt.Rows[0].Field<string>("ErrorString");
                    updateStatus = errorCode == 0;
                    if (!updateStatus)
                    {
                        myLogger.DebugLvl("sqlDMDownload::UpdateManifestPath", 1, "Stored procedure failed to update status with error: [{0}]", new object[] { errorString });
                        // On failure, the command's SQL is also written to the log through
                        // dbBase.GetSQLString.
                        dbBase.GetSQLString(cmd, "sqlDMDownload::UpdateManifestPath", myLogger, true);
                    }
                }

            }
            catch 
            {
                // The bare catch drops the exception itself; only the input IDs are logged.
                myLogger.DebugLvl("sqlDMDownload::UpdateManifestPath", 1, "Failed to update status for input IDs: [{0}]", new object[] { commaSepDownloadResultSetIds });
            }
            return updateStatus;
        }

        /// <summary>
        /// Sets Status to 2 on one download row and returns doCommand's result, or false if it
        /// throws. GetDownloadStatusCommitted reads this same column back.
        /// </summary>
        internal bool SetDownloadStatusInProgress(string downloadID)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            bool updateStatus = false;
            try
            {
                string strCmd = "UPDATE DMDownload SET Status = @status where DownloadID = @downloadId";

                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;


                mySQL.Parameters.AddWithValue("@status", 2);
                mySQL.Parameters.AddWithValue("@downloadId", downloadID);

                updateStatus = doCommand(mySQL);

            }
            catch 
            {
                myLogger.DebugLvl("sqlDMDownload::SetDownloadStatusInProgress", 1, "Failed to update status to inProgress for download ID: {0}", new object[] { downloadID });
            }
            return updateStatus;
        }

        /// <summary>
        /// Counts a download's DMDownloadResultSet rows by fetching them all through
        /// SelectDownloadResultSet and taking Rows.Count. A null table or any exception gives 0, so
        /// 0 does not tell an empty download from a failed query.
        /// </summary>
        internal int GetDownloadResultSetCount(string downloadId)
        {
            int retVal = 0;
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            try
            {
                DataTable rsDataTable = SelectDownloadResultSet(downloadId);
                retVal = rsDataTable != null && rsDataTable.Rows != null ? rsDataTable.Rows.Count : 0;

            }
            catch
            {
                myLogger.DebugLvl("sqlDMDownload::GetDownloadResultSetCount", 1, "Failed to get number of items inserted into DMDownloadResultSet for download ID: {0}", new object[] { downloadId });
            }
            return retVal;
        }

        /// <summary>
        /// Reads the Status column of one DMDownload row. Returns -1 when no row matches, when
        /// Status is NULL, or when the query throws (which is logged); otherwise it returns the
        /// stored int, for example 2 after SetDownloadStatusInProgress.
        /// </summary>
        internal int GetDownloadStatusCommitted(string downloadId)
        {
            string funcName = "sqlDMDownload::GetDownloadStatusCommitted";
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            int atomicCommitTag = -1;
            const string downloadIdParam = "@i_DownloadId";
            try
            {
                // The column name comes from dmDownload.DMDownloadSet_Columns.Status while the
                // table is DMDownload; only the ID is a parameter.
                SqlCommand command = new SqlCommand("SELECT " + dmDownload.DMDownloadSet_Columns.Status.ToString() + " FROM DMDownload WHERE DownloadID = " + downloadIdParam + " ");
                command.Parameters.AddWithValue(downloadIdParam, downloadId);
                DataTable data = doSelectCommand(command);
                // Field<int?> maps NULL to null, which ?? then turns into -1. Rows?.Count > 0 is
                // false for a null row collection.
                atomicCommitTag = (data != null && data.Rows?.Count > 0)
                                ? data.Rows[0].Field<int?>(dmDownload.DMDownloadSet_Columns.Status.ToString()) ?? -1
                                : -1;
                myLogger.DebugLvl(funcName, 10, $"Return status: {atomicCommitTag}");
            }
            catch (Exception ex)
            {
                myLogger.logException(funcName, ex);
            }
            return atomicCommitTag;
        }

        /// <summary>
        /// In one batch, sets DestinationPath on the DMResultSet row, then sets FileName and Status
        /// 100 on the matching DMDownloadResultSet row of the given download. Returns doCommand's
        /// result, or false after logging an exception.
        /// </summary>
        internal bool UpdateDestinationAndStatus(string resultSetId, string newDest, string downloadGuid)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            bool updateStatus = false;

            try
            {
                string strCmd = "UPDATE DMResultSet SET DestinationPath = @newPath WHERE ResultSetID = @id ; " +
                                "UPDATE DMDownloadResultSet SET FileName = @newPath, Status=100 WHERE ResultSetID = @id AND DownloadID = @DownloadID";

                SqlCommand mySQL = new SqlCommand(strCmd);

                // Parameters are typed explicitly: the result set ID as Char, the path and
                // download ID as NVarChar with size 255. An input value longer than the set size
                // is cut to 255 characters when sent.
                SqlParameter myParamResSetId
                    = new SqlParameter("@id", System.Data.SqlDbType.Char);
                myParamResSetId.Value = resultSetId;
                mySQL.Parameters.Add(myParamResSetId);

                SqlParameter myParamNewPath
                    = new SqlParameter("@newPath", System.Data.SqlDbType.NVarChar, 255);
                myParamNewPath.Value = newDest;
                mySQL.Parameters.Add(myParamNewPath);

                SqlParameter downloadGuidParam
                    = new SqlParameter("@DownloadID", System.Data.SqlDbType.NVarChar, 255);
                downloadGuidParam.Value = downloadGuid;
                mySQL.Parameters.Add(downloadGuidParam);

                updateStatus = doCommand(mySQL);

            }
            catch (Exception ex)
            {
                updateStatus = false;
                myLogger.logException("sqlDMDownload::UpdateDestinationAndStatus", ex);
            }

            return updateStatus;
        }

        /// <summary>
        /// ORs the attribute flag into the stored Attribute, so existing bits are kept: a stored 4
        /// with a flag of 1 becomes 5, and setting a bit that is already on changes nothing. No bit
        /// is ever cleared here.
        /// </summary>
        internal bool UpdateDownloadAttribute(string downloadId, EDMDownloadAttribute attribute)
        {
            string command = "UPDATE DMDownload set Attribute = Attribute | @attr where DownLoadID = @DownloadID";
            SqlCommand mySQL = new SqlCommand(command);
            mySQL.Parameters.AddWithValue("@DownloadID", downloadId);
            mySQL.Parameters.AddWithValue("@attr", ((int)attribute));
            return doCommand(mySQL);
        }

        /// <summary>
        /// Sets the file name and status for the given document ID within a download through
        /// sp_dm2_UpdateDownloadResultSetItemStatus. There is no try block.
        /// </summary>
        internal bool UpdateDownloadResultItemStatus(string downloadId, string documentId, string filePath, int status)
        {
            var downloadCmd = new SqlCommand("sp_dm2_UpdateDownloadResultSetItemStatus");
            downloadCmd.CommandType = CommandType.StoredProcedure;
            downloadCmd.Parameters.AddWithValue("@DownloadId", downloadId);
            downloadCmd.Parameters.AddWithValue("@DocumentId", documentId);
            downloadCmd.Parameters.AddWithValue("@FileName", filePath);
            downloadCmd.Parameters.AddWithValue("@status", status);
            return doCommand(downloadCmd);
        }

        internal bool UpdateDMDownloadSetBulk(string downloadId, ref System.Data.DataTable dmDownloadSetInfo, bool createOnly = false)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            bool retRes = false;
            const string _refDataName = "UpdateDMDownloadSetBulk";
            // The temp table name is the ref data name with a leading '#', which makes it a
            // session-local temp table in SQL Server.
            const string _tmpTableName = "#" + _refDataName;
            // Names the extra parameter the insert command expects; it matches the @downloadId
            // added after BuildInsertSQLCommand returns.
            System.Collections.Generic.List<string> myParams = new System.Collections.Generic.List<string>(new string[] { "@downloadId" });
            StringBuilder crtSql = BuildDropAndCreateTempTableSQL("CVDM2WebDBCore.Resources." + _refDataName + ".spb", typeof(sqlDMDownload), myLogger, _refDataName, _tmpTableName);
            if (createOnly)
            {
                var sqlCmd = new SqlCommand();
                // Appending to the script puts the create and the SELECT in one batch on one
                // command, so the temp table still exists when it is read.
                crtSql.AppendFormat("; SELECT * FROM {0}", _tmpTableName);
                sqlCmd.CommandText = crtSql.ToString();
                dmDownloadSetInfo = doSelectCommand(sqlCmd);
                retRes = true;
            }
            else if (crtSql != null)
            {
                SqlCommand sqlCmd = BuildInsertSQLCommand(dmDownloadSetInfo, "sp_dm2_" + _refDataName, _tmpTableName, myParams, crtSql);
                sqlCmd.Parameters.AddWithValue("@downloadId", downloadId);
                retRes = doCommand(sqlCmd);
            }
            return retRes;
        }

        /// <summary>
        /// Moves a download's result-set rows from oldStatus to newStatus, leaving rows in any
        /// other status alone. Calling it again after a success therefore changes nothing.
        /// </summary>
        internal bool UpdateDMDownloadResultSetStatus(string downloadId, int oldStatus, int newStatus)
        {
            string command = "UPDATE DMDownloadResultSet SET Status=@newStatus WHERE DownloadID=@downloadId AND Status=@oldStatus";
            SqlCommand mySQL = new SqlCommand(command);
            mySQL.Parameters.AddWithValue("@downloadId", downloadId);
            mySQL.Parameters.AddWithValue("@oldStatus", oldStatus);
            mySQL.Parameters.AddWithValue("@newStatus", newStatus);
            return doCommand(mySQL);
        }

        /// <summary>
        /// Fetches the non-empty FileName stored for one result set within a download and returns
        /// it through destPath. Returns true only when such a row exists; otherwise destPath keeps
        /// the caller's value. Exceptions are logged at debug level and give false.
        /// </summary>
        internal bool GetDownloadedFile(string inputId, string downloadId, ref string destPath)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            SqlCommand result = null;
            bool retVal = false;
            myLogger.DebugLvl("sqlDMDownload::GetDownloadedFile", 2, "Received input param: inputId [{0}]", new object[] { inputId });
            // With a null or empty inputId no command is built, so doSelectCommand receives null;
            // its outcome then decides the result, and an exception is caught below as false.
            if (!string.IsNullOrEmpty(inputId))
            {
                // NOLOCK reads without waiting on locks, so a row from an uncommitted write can be
                // returned. The WHERE also drops NULL or empty file names, so any row found holds
                // a non-empty path.
                result = new SqlCommand("select ISNULL(FileName, '') AS FileName from DMDownloadResultSet WITH (NOLOCK)" +
                    " WHERE ResultSetID=@ResultSetID AND DownloadID=@downloadId AND ISNULL(FileName,'') <> ''");
                result.Parameters.AddWithValue("@ResultSetID", inputId);
                result.Parameters.AddWithValue("@downloadId", downloadId);
            }

            try
            {
                DataTable data = doSelectCommand(result);
                if ((data?.Rows?.Count > 0))
                {
                     // The column is read by its name in dmDownload.DMDownloadSet_Columns, which
                     // must match the FileName alias in the query.
                     destPath = data.Rows[0].Field<string>(dmDownload.DMDownloadSet_Columns.FileName.ToString());
                    retVal = true;
                }
            }
            catch (Exception myException)
            {
                myLogger.DebugLvl("sqlDMDownload::GetDownloadedFile", 1, "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlDMDownload::GetDownloadedFile", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });
                retVal = false;
            }
            myLogger.DebugLvl("sqlDMDownload::GetDownloadedFile", 5, "Return Value and Destination Path for inputId [{0}], Return Value [{1}], Destination Path [{2}]", new object[] { inputId, retVal, destPath });
            return retVal;
        }

        internal void InsertDownloadOptions(string downloadId, Dictionary<int, string> options)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload:GetDownloadOption", 2, "Received input param: downloadId [" + downloadId + "] ");
            foreach (KeyValuePair<int, string> opt in options)
            {
                myLogger.DebugLvl("sqlDMDownload:GetDownloadOption", 2
                    , string.Format("    OptionId:[{0}] OptionValue:[{1}] ", opt.Key, opt.Value));
            }

            SqlCommand downloadOptionCmd = new SqlCommand("sp_dm2_AddDMDownloadOptions");
            downloadOptionCmd.CommandType = CommandType.StoredProcedure;

            downloadOptionCmd.Parameters.AddWithValue("@i_downloadId", downloadId);
            downloadOptionCmd.Parameters.Add(BuildIdValueListParameter("@i_options", options));

            doCommand(downloadOptionCmd);
        }

        /// <summary>
        /// Returns one option value for a download: null when no row exists, and an empty string
        /// when the stored value is NULL because of the ISNULL. Column names come from
        /// dmDownload.DMDownloadOption_Column through interpolation, while both IDs stay
        /// parameters.
        /// </summary>
        internal string GetDownloadOption(string downloadId, int optionId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            string retVal = null;
            myLogger.DebugLvl("sqlDMDownload:GetDownloadOption", 2, "Received input param: downloadId [{0}] optionId [{1}]"
                                    , downloadId, optionId);

            SqlCommand result = new SqlCommand($"select ISNULL({dmDownload.DMDownloadOption_Column.OptionValue}, '') AS {dmDownload.DMDownloadOption_Column.OptionValue} from DMDownloadOption WITH (NOLOCK) " + 
                                $"WHERE {dmDownload.DMDownloadOption_Column.OptionId}=@optionId AND {dmDownload.DMDownloadOption_Column.DownloadId}=@downloadId");
            result.Parameters.AddWithValue("@downloadId", downloadId);
            result.Parameters.AddWithValue("@optionId", optionId);

            DataTable data = doSelectCommand(result);
            if ((data?.Rows?.Count > 0))
            {
                 retVal = data.Rows[0].Field<string>(dmDownload.DMDownloadOption_Column.OptionValue.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Returns every OptionId with its value for one download, showing NULL values as empty
        /// strings. Nothing is caught here.
        /// </summary>
        internal DataTable GetDownloadOptions(string downloadId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlDMDownload:GetDownloadOptions", 2, "Received input param: downloadId [" + downloadId + "] ");

            SqlCommand result = new SqlCommand($"select {dmDownload.DMDownloadOption_Column.OptionId}, ISNULL({dmDownload.DMDownloadOption_Column.OptionValue}, '') " +
                                            $"AS {dmDownload.DMDownloadOption_Column.OptionValue} " +
                                            $"from DMDownloadOption WITH (NOLOCK) " + 
                                            $"WHERE {dmDownload.DMDownloadOption_Column.DownloadId}=@downloadId");
            result.Parameters.AddWithValue("@downloadId", downloadId);
            return doSelectCommand(result);
        }
    }
}

/*
 * Reads and writes the DMDownload rows that stand for review-set exports, using parameterised text
 * queries and stored procedures run through the inherited doSelectCommand and doCommand. The SQL
 * text is built with string.Format from enum members, which format as their names.
 * dmDownload.Columns supplies the real column names and dmContainerExport.eDMContainerExport
 * supplies the aliases that callers read back. The listing, clearing, count and paging queries
 * filter on FileType CVReviewSetExport, while the single-export lookups by id do not filter on
 * FileType. Every method catches its own exceptions and logs them, so callers get null, false, 0
 * or empty out values instead of an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// Review-set exports are downloads of type CVReviewSetExport: an export id is the DownLoadID
    /// of its DMDownload row, and ContainerID, DestinationPath, CreateTime and Status hold the
    /// export's review set, path, time and status. Tables returned here name their columns after
    /// dmContainerExport.eDMContainerExport.
    /// </summary>
    internal class sqlContainerExport : sqlBase
    {
        /// <summary>
        /// No fields are set here, and each method builds its own command from its arguments, so
        /// one instance can be reused for any number of calls in any order.
        /// </summary>
        internal sqlContainerExport()
        {
        }

        /// <summary>
        /// Returns the stored Status of the export in the given review set, or null when there is
        /// no such export or the query fails.
        /// </summary>
        internal object getReviewSetExportStatus(string exportId, string reviewSetId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            object retVal = null;

            // SqlClient does not send a parameter whose Value is null, so null ids become empty
            // strings before the command is built. The query then runs normally instead of failing
            // on a missing parameter.
            if (exportId == null) { exportId = string.Empty; }
            if (reviewSetId == null) { reviewSetId = string.Empty; }

            myLogger.DebugLvl("sqlContainerExport::getReviewSetExportStatus", 5, "Received Parameters: exportId[{0}], reviewSetId[{1}]", new object[] { exportId, reviewSetId });
            try
            {
                // Enum members format as their names, so the text becomes "SELECT TOP 1 Status AS
                // ExportStatus FROM DMDownload WITH (NOLOCK) WHERE DownloadID = @exportId AND
                // ContainerID = @reviewSetId". Renaming an enum member changes the SQL.
                SqlCommand mySQL = new SqlCommand(string.Format("SELECT TOP 1 {0} AS {1} FROM DMDownload WITH (NOLOCK) WHERE {2} = @exportId AND {3} = @reviewSetId",
                                                    dmDownload.Columns.Status, dmContainerExport.eDMContainerExport.ExportStatus,
                                                    dmDownload.Columns.DownloadID, dmDownload.Columns.ContainerID));
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@exportId", exportId);
                mySQL.Parameters.AddWithValue("@reviewSetId", reviewSetId);

                DataTable data = doSelectCommand(mySQL);
                // A stored NULL status is treated like a missing row, so null cannot tell a
                // missing export apart from one without a status.
                if (data != null && data.Rows.Count > 0 && data.Rows[0][0] != DBNull.Value)
                {
                    retVal = data.Rows[0][0];
                }
            }
            catch (Exception myException)
            {
                myLogger.logException("sqlContainerExport::getReviewSetExportStatus", myException);
                retVal = null;
            }
            // The ?? "null" only affects the log text, because a null argument would otherwise
            // print as an empty field.
            myLogger.DebugLvl("sqlContainerExport::getReviewSetExportStatus", 5, "Export status for exportId [{0}]: [{1}]", new object[] { exportId, retVal ?? "null" });
            return retVal;
        }

        /// <summary>
        /// Item counts, sizes and restore-status counts of one review set, from
        /// sp_dm2_GetReviewSetSummary; the columns are named after
        /// dmContainerExport.eResultSetSummary. Returns null and logs when the query fails.
        /// </summary>
        internal DataTable getReviewSetSummary(string reviewSetId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable results = null;

            // Same null-to-empty normalisation as above, so the procedure always receives its
            // review set id.
            if (reviewSetId == null) { reviewSetId = string.Empty; }

            myLogger.DebugLvl("sqlContainerExport::getReviewSetSummary", 5, "Received Parameters: reviewSetId[{0}]", new object[] { reviewSetId });
            try
            {
                SqlCommand myCommand = new SqlCommand("sp_dm2_GetReviewSetSummary");
                myCommand.CommandType = CommandType.StoredProcedure;
                // The parameter name is made from the enum name, giving "@i_ContainerID". It must
                // match the procedure's parameter, so renaming dmDownload.Columns.ContainerID
                // breaks this call.
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.ContainerID.ToString(), reviewSetId);

                // Whatever doSelectCommand returns is passed on unchanged. Only a thrown exception
                // turns the result into null.
                results = doSelectCommand(myCommand);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlContainerExport::getReviewSetSummary", "Failed to execute the command [sp_dm2_GetReviewSetSummary].");
                myLogger.logException("sqlContainerExport::getReviewSetSummary", myException);
                results = null;
            }
            return results;
        }

        /// <summary>
        /// Every export of the review set, newest first, with the columns ExportId, ContainerID,
        /// DestPath, CreateTime and ExportStatus. Returns null and logs when the query fails.
        /// </summary>
        internal DataTable getReviewSetExportDetails(string reviewSetId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable results = null;

            if (reviewSetId == null) { reviewSetId = string.Empty; }

            myLogger.DebugLvl("sqlContainerExport::getReviewSetExportDetails", 5, "Received Parameters: reviewSetId[{0}]", new object[] { reviewSetId });
            try
            {
                // Placeholders {2} and {6} are reused in the WHERE and ORDER BY clauses, so filter
                // and sort use the same ContainerID and CreateTime columns. ISNULL makes DestPath
                // an empty string, never DBNull, for an export whose path was cleared by
                // DeleteFilePath.
                string strCmd = string.Format("SELECT {0} AS {1}, {2} AS {3}, ISNULL({4}, '') AS {5}, {6} AS {7}, {8} AS {9} FROM DMDownload WITH (NOLOCK) " +
                                              "WHERE {2} = @reviewSetId AND {10} = @fileType ORDER BY {6} DESC",
                                              dmDownload.Columns.DownloadID, dmContainerExport.eDMContainerExport.ExportId,
                                              dmDownload.Columns.ContainerID, dmContainerExport.eDMContainerExport.ContainerID,
                                              dmDownload.Columns.DestinationPath, dmContainerExport.eDMContainerExport.DestPath,
                                              dmDownload.Columns.CreateTime, dmContainerExport.eDMContainerExport.CreateTime,
                                              dmDownload.Columns.Status, dmContainerExport.eDMContainerExport.ExportStatus,
                                              dmDownload.Columns.FileType);

                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@reviewSetId", reviewSetId);
                // The enum is cast to int so the parameter is sent as an integer, matching how
                // FileType is compared in every query here.
                mySQL.Parameters.AddWithValue("@fileType", (int)EDMDownloadFileType.CVReviewSetExport);

                results = doSelectCommand(mySQL);
            }
            catch (Exception myException)
            {
                myLogger.logException("sqlContainerExport::getReviewSetExportDetails", myException);
                results = null;
            }
            return results;
        }

        /// <summary>
        /// Adds the export as a CVReviewSetExport download, or updates it when the export id is
        /// already stored. sp_dm2_UpdateDownloadExport leaves a column unchanged when its value
        /// comes as an empty string or NULL; DateTime.MinValue is sent as NULL, so a status-only
        /// update touches nothing else.
        /// </summary>
        internal bool Update(string exportId, string containerId, string destPath, DateTime dateTime, string exportStatus)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();

            // These become empty strings rather than nulls. Since the procedure leaves a column
            // unchanged on an empty string, a call such as Update(id, null, null,
            // DateTime.MinValue, "Done") changes only the status.
            if (exportId == null) { exportId = string.Empty; }
            if (containerId == null) { containerId = string.Empty; }
            if (destPath == null) { destPath = string.Empty; }
            if (exportStatus == null) { exportStatus = string.Empty; }

            myLogger.DebugLvl("sqlContainerExport::Update", 5, "Received Parameters: exportId[{0}], containerId[{1}], destPath[{2}], dateTime[{3}], exportStatus[{4}]", new object[] { exportId, containerId, destPath, dateTime, exportStatus });
            try
            {
                SqlCommand myCommand = new SqlCommand("sp_dm2_UpdateDownloadExport");
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.DownloadID.ToString(), exportId);
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.ContainerID.ToString(), containerId);
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.DestinationPath.ToString(), destPath);
                // The parameter is typed explicitly because DBNull gives AddWithValue no type to
                // infer. DateTime.MinValue also lies outside the SQL datetime range, which starts
                // in 1753, so it could not be sent as a value anyway.
                SqlParameter createTime = new SqlParameter("@i_" + dmDownload.Columns.CreateTime.ToString(), SqlDbType.DateTime);
                createTime.Value = (dateTime == DateTime.MinValue) ? (object)DBNull.Value : dateTime;
                myCommand.Parameters.Add(createTime);
                // Status is sent as a string, so an export's status is stored in the form the
                // caller passes. Here that is the exportStatus text.
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.Status.ToString(), exportStatus);
                // FileType is always CVReviewSetExport here, so a new export id creates a row that
                // the other queries in this class will find.
                myCommand.Parameters.AddWithValue("@i_" + dmDownload.Columns.FileType.ToString(), (int)EDMDownloadFileType.CVReviewSetExport);

                doCommand(myCommand, null);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlContainerExport::Update", "Failed to execute the command [sp_dm2_UpdateDownloadExport].");
                myLogger.Error("sqlContainerExport::Update", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlContainerExport::Update", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });

                // SqlClient errors are often wrapped, so the inner exception's type and message
                // are logged as well. Only one level is logged, not the whole chain.
                if (myException.InnerException != null)
                {
                    myLogger.Error("sqlContainerExport::Update", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.Message });
                    myLogger.DebugLvl("sqlContainerExport::Update", 3, "InnerException [{0}] stack trace \n{1}", new object[] { myException.InnerException.GetType(), myException.InnerException.StackTrace });
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the export's DestinationPath, or null for an empty id, no row, a NULL path or a
        /// failed query.
        /// </summary>
        internal object getDestinationPath(string exportId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            myLogger.DebugLvl("sqlContainerExport::getDestinationPath", 5, "Received input param: exportId [{0}]", new object[] { exportId });
            object retVal = null;

            // Returning here skips the closing debug log, so an empty id leaves only the "Received
            // input param" line in the log.
            if (string.IsNullOrEmpty(exportId))
            {
                return null;
            }

            try
            {
                // The text becomes "SELECT TOP 1 DestinationPath AS DestPath FROM DMDownload WITH
                // (NOLOCK) WHERE DownloadID = @exportId", with no FileType filter.
                SqlCommand mySQL = new SqlCommand(string.Format("SELECT TOP 1 {0} AS {1} FROM DMDownload WITH (NOLOCK) WHERE {2} = @exportId",
                                                    dmDownload.Columns.DestinationPath, dmContainerExport.eDMContainerExport.DestPath,
                                                    dmDownload.Columns.DownloadID));
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@exportId", exportId);

                DataTable data = doSelectCommand(mySQL);
                if (data != null && data.Rows.Count > 0 && data.Rows[0][0] != DBNull.Value)
                {
                    retVal = data.Rows[0][0];
                }
            }
            catch (Exception myException)
            {
                // Failures here are logged through DebugLvl at level 1, not through Error as in
                // most other methods of this class.
                myLogger.DebugLvl("sqlContainerExport::getDestinationPath", 1, "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlContainerExport::getDestinationPath", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });
                retVal = null;
            }
            myLogger.DebugLvl("sqlContainerExport::getDestinationPath", 5, "Destination Path for exportId [{0}]: [{1}]", new object[] { exportId, retVal ?? "null" });
            return retVal;
        }

        /// <summary>
        /// ExportId and DestPath of every export of the container that has a path. Returns null and
        /// logs when the query fails.
        /// </summary>
        internal DataTable getAllDestinationPath(string containerId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable dtPaths = null;

            if (containerId == null) { containerId = string.Empty; }

            myLogger.DebugLvl("sqlContainerExport::getAllDestinationPath", 5, "Received Parameters: containerId[{0}]", new object[] { containerId });
            try
            {
                // LEN(ISNULL(path, '')) > 0 drops NULL and empty paths. Because T-SQL LEN ignores
                // trailing spaces, a path of only spaces is dropped too. GetFilePathsCount and
                // GetFilePaths use the same test.
                string strCmd = string.Format("SELECT {0} AS {1}, {2} AS {3} FROM DMDownload WITH (NOLOCK) " +
                                              "WHERE {4} = @containerId AND {5} = @fileType AND LEN(ISNULL({2}, '')) > 0",
                                              dmDownload.Columns.DownloadID, dmContainerExport.eDMContainerExport.ExportId,
                                              dmDownload.Columns.DestinationPath, dmContainerExport.eDMContainerExport.DestPath,
                                              dmDownload.Columns.ContainerID, dmDownload.Columns.FileType);

                SqlCommand myCommand = new SqlCommand(strCmd);
                myCommand.CommandType = CommandType.Text;
                myCommand.Parameters.AddWithValue("@containerId", containerId);
                myCommand.Parameters.AddWithValue("@fileType", (int)EDMDownloadFileType.CVReviewSetExport);

                dtPaths = doSelectCommand(myCommand);
            }
            catch (Exception ex)
            {
                myLogger.logException("sqlContainerExport::getAllDestinationPath", ex);
                dtPaths = null;
            }
            return dtPaths;
        }

        /// <summary>
        /// Clears the stored DestinationPath of the listed exports once their files are gone; the
        /// ids are separated the way dbo.splitStringToTable expects. An empty list runs nothing and
        /// returns false.
        /// </summary>
        internal bool DeleteFilePath(string exportIdList)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            bool retVal = false;

            myLogger.DebugLvl("sqlContainerExport::DeleteFilePath", 5, "Received Parameters: exportIdList[{0}]", new object[] { string.IsNullOrEmpty(exportIdList) ? "Empty/Null" : exportIdList });
            // Nothing is run for a null or empty list, and false is returned, the same value as a
            // failed update.
            if (string.IsNullOrEmpty(exportIdList))
            {
                return false;
            }

            try
            {
                // The FileType condition means an id in the list that belongs to another kind of
                // download keeps its DestinationPath. The row is updated, not deleted, so its
                // status and dates stay in place.
                string strCmd = string.Format("UPDATE DMDownload SET {0} = NULL WHERE {1} IN (SELECT ID FROM dbo.splitStringToTable(@exportIdList)) AND {2} = @fileType",
                                              dmDownload.Columns.DestinationPath, dmDownload.Columns.DownloadID, dmDownload.Columns.FileType);

                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@exportIdList", exportIdList);
                mySQL.Parameters.AddWithValue("@fileType", (int)EDMDownloadFileType.CVReviewSetExport);

                retVal = doCommand(mySQL);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlContainerExport::DeleteFilePath", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlContainerExport::DeleteFilePath", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Counts the exports that have a stored path, with the same filter as GetFilePaths, so the
        /// count is the upper bound of the RowNumber range passed there. Returns 0 on failure.
        /// </summary>
        internal static Int64 GetFilePathsCount()
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            Int64 retVal = 0;

            try
            {
                // READUNCOMMITTED, like NOLOCK, can count rows that are not yet committed. The
                // count is therefore an estimate when exports are being added or cleared at the
                // same moment.
                SqlCommand mySQL = new SqlCommand(string.Format("SELECT COUNT(*) FROM DMDownload WITH (READUNCOMMITTED) WHERE {0} = @fileType AND LEN(ISNULL({1}, '')) > 0",
                                                    dmDownload.Columns.FileType, dmDownload.Columns.DestinationPath));
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@fileType", (int)EDMDownloadFileType.CVReviewSetExport);

                DataTable dtFilePaths = doSelectCommand(mySQL);
                if (dtFilePaths != null && dtFilePaths.Rows.Count > 0 && dtFilePaths.Rows[0][0] != DBNull.Value)
                {
                    // The value goes through ToString before Convert.ToInt64, so COUNT's int
                    // result and any other numeric type convert the same way.
                    retVal = Convert.ToInt64(dtFilePaths.Rows[0][0].ToString());
                }
            }
            catch (Exception myException)
            {
                myLogger.logException("sqlContainerExport::GetFilePathsCount", myException);
                retVal = 0;
            }

            myLogger.DebugLvl("sqlContainerExport::GetFilePathsCount", 3, "Total count : [{0}]", new object[] { retVal });
            return retVal;
        }

        /// <summary>
        /// Pages ExportId and DestPath of the exports that have a stored path, ordered by path;
        /// RowNumber starts at 1 and both offsets are inclusive. Returns null and logs when the
        /// query throws.
        /// </summary>
        internal static DataTable GetFilePaths(Int64 stOffset, Int64 endOffset)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            DataTable results = null;

            try
            {
                // ROW_NUMBER is computed over the rows that pass the filter, ordered by path, and
                // the outer query keeps only one range. With a count of 250 and pages of 100,
                // calls for 1–100, 101–200 and 201–300 return 100, 100 and 50 rows. A range past
                // the end returns an empty table.
                string strCmd = string.Format("WITH [dm2_GetExport] AS (SELECT {0}, {1}, ROW_NUMBER() OVER (ORDER BY {1} ASC) AS RowNumber FROM DMDownload WITH (READUNCOMMITTED) " +
                                              "WHERE {2} = @fileType AND LEN(ISNULL({1}, '')) > 0) " +
                                              "SELECT {0} AS {3}, {1} AS {4} FROM [dm2_GetExport] WHERE RowNumber BETWEEN @stOffset AND @endOffset",
                                              dmDownload.Columns.DownloadID, dmDownload.Columns.DestinationPath, dmDownload.Columns.FileType,
                                              dmContainerExport.eDMContainerExport.ExportId, dmContainerExport.eDMContainerExport.DestPath);

                SqlCommand mySQL = new SqlCommand(strCmd);
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@fileType", (int)EDMDownloadFileType.CVReviewSetExport);
                // Both offsets are Int64, so they are sent as bigint, matching the type ROW_NUMBER
                // returns.
                mySQL.Parameters.AddWithValue("@stOffset", stOffset);
                mySQL.Parameters.AddWithValue("@endOffset", endOffset);

                // Each page is a separate query with no shared snapshot. If a path is added or
                // cleared between pages, later row numbers shift, and a row can be skipped or
                // returned twice.
                results = doSelectCommand(mySQL);
            }
            catch (Exception myException)
            {
                myLogger.Error("sqlContainerExport::GetFilePaths", "Exception [{0}]. Error message ...\n\t{1}", new object[] { myException.GetType(), myException.Message });
                myLogger.DebugLvl("sqlContainerExport::GetFilePaths", 3, "Exception [{0}] stack trace \n{1}", new object[] { myException.GetType(), myException.StackTrace });
                results = null;
            }

            return results;
        }

        /// <summary>
        /// Returns the export's ContainerID, with its Attribute and DownLoadSetID (the GUID of the
        /// export set container) in the out values. No row or a failed query gives null, 0 and an
        /// empty set id.
        /// </summary>
        internal string GetContainerGuidForExport(string exportId, out int attribute, out string downloadsetId)
        {
            EvDebugDM2Wrapper myLogger = LogUtil.getLogger();
            string containerGuid = null;
            attribute = 0;
            downloadsetId = string.Empty;

            if (exportId == null) { exportId = string.Empty; }

            myLogger.DebugLvl("sqlContainerExport::GetContainerGuidForExport", 5, "Received Parameters: exportId[{0}]", new object[] { exportId });
            try
            {
                // The alias "{1} AS {1}" keeps each wrapped column under its own name, so the
                // reads below can look it up by the enum name. ISNULL is left off ContainerID so
                // that its NULL can become a null return value.
                SqlCommand mySQL = new SqlCommand(string.Format("SELECT TOP 1 {0}, ISNULL({1}, 0) AS {1}, ISNULL({2}, '') AS {2} FROM DMDownload WITH (NOLOCK) WHERE {3} = @exportId",
                                                    dmDownload.Columns.ContainerID, dmDownload.Columns.Attribute,
                                                    dmDownload.Columns.DownLoadSetID, dmDownload.Columns.DownloadID));
                mySQL.CommandType = CommandType.Text;
                mySQL.Parameters.AddWithValue("@exportId", exportId);

                DataTable data = doSelectCommand(mySQL);
                if (data != null && data.Rows.Count > 0)
                {
                    DataRow row = data.Rows[0];
                    // Only ContainerID can still be DBNull here. Without this check,
                    // Convert.ToString would turn it into an empty string instead of null.
                    if (row[dmDownload.Columns.ContainerID.ToString()] != DBNull.Value)
                    {
                        containerGuid = Convert.ToString(row[dmDownload.Columns.ContainerID.ToString()]);
                    }
                    // Both conversions rely on the ISNULL defaults in the query, so a NULL
                    // Attribute reads as 0 and a NULL DownLoadSetID reads as an empty string.
                    attribute = Convert.ToInt32(row[dmDownload.Columns.Attribute.ToString()]);
                    downloadsetId = Convert.ToString(row[dmDownload.Columns.DownLoadSetID.ToString()]);
                }
            }
            catch (Exception myException)
            {
                // The out values are reset because an exception can be thrown after some of them
                // were set. For example, attribute may already be filled when the downloadsetId
                // read fails, and resetting all three keeps "no result" uniform.
                myLogger.logException("sqlContainerExport::GetContainerGuidForExport", myException);
                containerGuid = null;
                attribute = 0;
                downloadsetId = string.Empty;
            }
            myLogger.DebugLvl("sqlContainerExport::GetContainerGuidForExport", 5, "exportId [{0}]: containerGuid [{1}], attribute [{2}], downloadSetId [{3}]", new object[] { exportId, containerGuid ?? "null", attribute, downloadsetId });
            return containerGuid;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;
using IndexingMsg;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Class which holds stored procedures related to Archive File in DM2 database
    /// </summary>
    internal class csArchiveFile : csBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        internal csArchiveFile()
        {
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Gets DataTable of CloudId Information
        /// </summary>
        /// <param name="subClientIds">list of subclient Ids</param>
        /// <returns>DataTable containing list of CloudId</returns>
        internal DataTable GetCloudIds(List<int> subClientIds)
        {
            LogUtil.getLogger();
            DataTable output = null;
            // An empty or all-empty id list yields an empty string, and the query is then skipped
            // so the method returns null rather than an empty table.
            var commaSepSubClientIdList = subClientIds.ToCommaSepValue(i => (i.ToString()));
            // Check whether subClientIdLis is not empty
            if (!string.IsNullOrEmpty(commaSepSubClientIdList))
            {
                // The ids are joined into the text of an IN clause rather than bound as
                // parameters, so the list must hold only integers; rows with CloudId of zero or
                // below are left out.
                output = doSelectCommand(new SqlCommand(string.Format("SELECT DISTINCT Appid, CloudId FROM ArchFile WITH(NOLOCK) WHERE Appid in ({0}) AND CloudId > 0", commaSepSubClientIdList)) { CommandType = CommandType.Text });
            }
            return output;
        }

        /// <summary>GetInvalidArchiveFileIds</summary>
        /// <param name="input"></param>
        /// <returns></returns>
        internal DataTable GetInvalidArchiveFileIds(string input, bool TreatTapeOnlyDataAsValid = false)
        {
            EvDebugDM2Wrapper logH = LogUtil.getLogger();
            DataTable dtArchiveFileIds = null;
            try
            {
                string spName = "GetInvalidArchiveFileIDList";
                // Null, empty or whitespace input skips the database call and returns null, which
                // callers must tell apart from an empty result.
                if (string.IsNullOrWhiteSpace(input))
                {
                    logH.DebugLvl("csArchiveFile::GetInvalidArchiveFileIds", 1, "Input is empty, DB call skipped.", new object[] { });
                }
                else
                {
                    // The procedure runs only when GetSPToExecute returns true; otherwise the
                    // method returns null without logging.
                    if (GetSPToExecute(spName, "99999999999999999999", ref spName))
                    {
                        var sqlCommand = new SqlCommand(spName) { CommandType = CommandType.StoredProcedure };
                        sqlCommand.Parameters.AddWithValue("@ArchFileIDList", input);
                        // The flag is passed as the procedure's force-ignore-tape-rule switch, so
                        // true makes tape-only data count as valid and not show up as invalid.
                        sqlCommand.Parameters.AddWithValue("@ForceIgnoreTapeRule", dbBase.FormatBooleanForSQL(TreatTapeOnlyDataAsValid));
                        dtArchiveFileIds = doSelectCommand(sqlCommand);
                        // Both log lines are written only when at least one invalid id comes back;
                        // an empty result logs nothing.
                        if (dtArchiveFileIds != null && dtArchiveFileIds.Rows.Count > 0)
                        {
                            logH.DebugLvl(
                                "csArchiveFile::GetInvalidArchiveFileIds",
                                1,
                                "Found some of following archive file IDs to be pruned: [{0}]",
                                new object[] { input });

                            // Each row must carry an InvalidArchFileId convertible to Int32, or
                            // the conversion throws and the catch below returns the table already
                            // fetched.
                            logH.DebugLvl("csArchiveFile::GetInvalidArchiveFileIds", 1, "Following are the archive files determined to be pruned: [{0}]",
                                new object[] {
                                                  dtArchiveFileIds.Select().ToCommaSepValue(r => (Convert.ToInt32(r["InvalidArchFileId"]).ToString()))
                                               });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so callers get null or a partly used table
                // instead of an exception.
                logH.logException("csArchiveFile::GetInvalidArchiveFileIds", e);
            }
            return dtArchiveFileIds;
        }

        /// <summary>
        /// Get the count of subclient for a given cloud
        /// </summary>
        /// <param name="cloudId">cloud Id for which subclient count is evaluated</param>
        /// <returns>count of sublcient</returns>
        internal int GetSubClientCount(int cloudId)
        {
            var dbCommand = new SqlCommand("SELECT COUNT( distinct appId ) FROM ARCHFILE WITH(NOLOCK) WHERE cloudId = @cloudId");
            dbCommand.Parameters.AddWithValue("@cloudId", cloudId);
            // COUNT always returns one row, so a cloud with no archive files gives 0 rather than
            // null.
            return Convert.ToInt32(executeScalar(dbCommand));
        }

        /// <summary>
        /// Return archchunks for a given job
        /// </summary>
        /// <param name="jobId">the job id to read chunks from</param>
        /// <param name="commcellId">commcellId of destination entity </param>
        /// <returns>archchunk details</returns>
        internal static DataTable GetValidArchChunkForJob(long jobId, uint commcellId)
        {
            var dbCommand = new SqlCommand("archChunkByJob") { CommandType = CommandType.StoredProcedure };
            dbCommand.Parameters.AddWithValue("@i_jobId", jobId);
            // The uint is narrowed to int before binding; values above Int32.MaxValue throw
            // OverflowException here.
            dbCommand.Parameters.AddWithValue("@i_commCellId ", Convert.ToInt32(commcellId));
            dbCommand.Parameters.AddWithValue("@i_dataType", 0);
            dbCommand.Parameters.AddWithValue("@i_copyPrecedence", 0);
            dbCommand.Parameters.AddWithValue("@i_includeAgedData", 0);
            dbCommand.Parameters.AddWithValue("@i_excludeSystemState", 0);
            // Invalid archive files are excluded, while aged data and system state are kept at
            // their zero defaults.
            dbCommand.Parameters.AddWithValue("@i_excludeInvalidAF ", 1);
            dbCommand.Parameters.AddWithValue("@i_preferAccessible", 0); //do not prefer accessible
            return doSelectCommand(dbCommand);
        }

        /// <summary>GetArchiveFilesToSkipRefCopy</summary>
        /// <param name="commaSeparatedSubClientIdList"></param>
        /// <returns></returns>
        internal DataTable GetArchiveFilesToSkipRefCopy(string commaSeparatedSubClientIdList)
        {
            var dbCommand = new SqlCommand("GetArchiveFilesToSkipRefCopy") { CommandType = CommandType.StoredProcedure };
            dbCommand.Parameters.AddWithValue("@SubClientIDList", commaSeparatedSubClientIdList);
            return doSelectCommand(dbCommand);
        }

        /// <summary>Execute stored-procedure to build Idx Archive File.</summary>
        /// <param name="archList"></param>
        /// <returns>datatable containg ArchiveFileIDs which were inserted.</returns>
        internal DataTable BuildIdxArchFile(IdxArchiveFileInfoList archList)
        {
            var dbCommand = new SqlCommand("AppBuildIdxArchiveFile") { CommandType = CommandType.StoredProcedure };
            // The list is sent as one encoded XML value, so the procedure gets all entries in a
            // single call.
            dbCommand.Parameters.AddWithValue("@i_inputArchFileInfo", XMLHelper.encode(archList));
            return doSelectCommand(dbCommand);
        }

        /// <summary>Execute stored-procedure to process Idx Archive File.</summary>
        /// <param name="subclientId"></param>
        /// <returns>datatable containg ArchiveFileIDs which were processed.</returns>
        internal DataTable ProcessIdxArchFile(int subclientId)
        {
            var dbCommand = new SqlCommand("AppProcessIdxArchiveFile") { CommandType = CommandType.StoredProcedure };
            dbCommand.Parameters.AddWithValue("@i_subclientId", subclientId);
            return doSelectCommand(dbCommand);
        }

        #endregion

    }//End of csArchiveFile class
}

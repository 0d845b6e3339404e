/*
 * Runs two compliance stored procedures: one updates item status for a policy, and one reads the
 * tag GUID string of a result set. Both methods check their string arguments first and return
 * early when they are null or empty. Both run their procedure through doSelectCommand and read
 * only the first returned row. Any exception is logged, with its inner exception when present, and
 * is not rethrown, so callers see only the return value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;
namespace DM2WebDB.SQL2005
{
    internal class sqlComplianceDirector:sqlBase
    {
        internal sqlComplianceDirector() { }
        /// <summary>
        /// Copies every key that v.dmKeys() lists, null values included.
        /// </summary>
        internal sqlComplianceDirector(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Returns false when UserGUID or containerID is null or empty, when the procedure reports
        /// an error in its first row, or when an exception occurs. Otherwise it returns true, which
        /// includes the case where no rows come back.
        /// </summary>
        public bool UpdateItemStatusForCompDirectorPolicy( int retainOption, string UserGUID, string containerID,int operationTypeFlags, int jobId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (string.IsNullOrEmpty(UserGUID) || string.IsNullOrEmpty(containerID))
            {
                logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), 1, "One or more argument supplied are null or empty. Cannot proceed from here. UserGuid:[{0}], ContainerID:[{1}]", UserGUID, containerID);
                return false;
            }
            logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), 5, "Received Parameters: containerID:[{0}], UserGUID:[{1}], RetainOption:[{2}], operationTypeFlags: [{3}]", containerID, UserGUID, retainOption, operationTypeFlags);
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateCompliancePolicyItemsStatus");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_RetainOption", retainOption);
                cmd.Parameters.AddWithValue("@i_UserGUID", UserGUID);
                cmd.Parameters.AddWithValue("@i_ContainerID", containerID);
                cmd.Parameters.AddWithValue("@i_OperationTypeFlags", operationTypeFlags);
                cmd.Parameters.AddWithValue("@i_JobID", jobId);
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // A missing ErrorCode column counts as 0. If the column holds DBNull,
                    // Convert.ToInt32 throws, the catch below handles it and the method returns
                    // false.
                    int errorCode = dt.Columns.Contains(nameof(DM2WebLib.dmQueryResults.Columns.ErrorCode)) ? Convert.ToInt32(dt.Rows[0][nameof(DM2WebLib.dmQueryResults.Columns.ErrorCode)]) : 0;
                    // Convert.ToString turns DBNull into an empty string, so a null ErrorString
                    // does not count as an error.
                    string errorMsg = dt.Columns.Contains(nameof(DM2WebLib.dmQueryResults.Columns.ErrorString)) ? Convert.ToString(dt.Rows[0][nameof(DM2WebLib.dmQueryResults.Columns.ErrorString)]) : string.Empty;
                    // Either signal is enough to fail. For example, ErrorCode 0 with ErrorString
                    // "timeout" returns false, while ErrorCode 0 with an empty string passes.
                    if (errorCode > 0 || !string.IsNullOrEmpty(errorMsg))
                    {
                        logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), "Error information returned by stored procedure sp_dm2_UpdateCompliancePolicyItemsStatus: Error Code = {0}, Error String = {1}", errorCode, errorMsg);
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), "Failed to execute the command [sp_dm2_UpdateCompliancePolicyItemsStatus].");
                logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), "Exception [{0}]. Error message ...\n\t{1}", exp.GetType(), exp.Message);
                logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), 3, "Exception [{0}] stack trace \n{1}", exp.GetType(), exp.StackTrace);

                if (exp.InnerException != null)
                {
                    logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), "InnerException is [{0}]. Error message ...\n\t{1}", exp.InnerException.GetType(), exp.InnerException.Message);
                    logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(UpdateItemStatusForCompDirectorPolicy), 3, "InnerException [{0}] stack trace \n{1}", exp.InnerException.GetType(), exp.InnerException.StackTrace);
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the TagGuids value from the first row of sp_dm2_GetResultSetItemTagGUIDs. It
        /// returns an empty string when there are no rows, when the column is absent or when an
        /// exception is caught.
        /// </summary>
        internal string GetResultItemTags(string resultSetID)
        {
            string tagString = string.Empty;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (string.IsNullOrEmpty(resultSetID))
            {
                logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), 1, "One or more argument supplied are null or empty. Cannot proceed from here. ResultSetID:[{0}]", resultSetID);
                // Returns the argument itself, so a null input gives null and an empty input gives
                // an empty string.
                return resultSetID;
            }
            logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), 5, "Received Parameters: ResultSetID:[{0}]", resultSetID);
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_GetResultSetItemTagGUIDs");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_ResultSetId ", resultSetID);
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Convert.ToString turns a DBNull TagGuids into an empty string, the same
                    // value returned when the column is missing.
                    tagString = dt.Columns.Contains(dmComplianceDirector.Columns_ItemTags.TagGuids.ToString()) ? Convert.ToString(dt.Rows[0][dmComplianceDirector.Columns_ItemTags.TagGuids.ToString()]) : string.Empty;
                }
            }
            catch (Exception exp)
            {
                logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), "Failed to execute the command [sp_dm2_GetResultSetItemTagGUIDs].");
                logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), "Exception [{0}]. Error message ...\n\t{1}", exp.GetType(), exp.Message);
                logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), 3, "Exception [{0}] stack trace \n{1}", exp.GetType(), exp.StackTrace);

                if (exp.InnerException != null)
                {
                    logger.Error(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), "InnerException is [{0}]. Error message ...\n\t{1}", exp.InnerException.GetType(), exp.InnerException.Message);
                    logger.DebugLvl(nameof(sqlComplianceDirector) + "::" + nameof(GetResultItemTags), 3, "InnerException [{0}] stack trace \n{1}", exp.InnerException.GetType(), exp.InnerException.StackTrace);
                }
            }
            return tagString;
        }
    }
}

/*
 * Data-access helpers built on csBase that run stored procedures and return each result as a
 * DataTable. One fetches the storage policies for a user; the other fetches backup info for a set
 * of subclients and application types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;
using CvEntitiesMsg;

namespace DM2WebDB.DorneNia
{
    class csArchGroup : csBase
    {
        internal csArchGroup() {}

        /// <summary>
        /// bNoPlanEntities and getAllSchedules are sent as 1 or 0. Exceptions from the query are
        /// not caught here and reach the caller.
        /// </summary>
        internal DataTable GetStoragePolicesForUser(UserEntity oUser, bool fetchOnlyCIEnabledPolicies = false, int userCapability = 4, bool bNoPlanEntities = false, bool getAllSchedules = false)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "daGetStoragePolicyForUser";

            cmd.Parameters.AddWithValue("@i_userId", oUser.userId);
            cmd.Parameters.AddWithValue("@i_fetchOnlyCIEnabled", dbBase.FormatBooleanForSQL(fetchOnlyCIEnabledPolicies));
            cmd.Parameters.AddWithValue("@i_capability", userCapability);
            cmd.Parameters.AddWithValue("@i_filter", ((bNoPlanEntities) ? 1 : 0));
            cmd.Parameters.AddWithValue("@getAllSchedules", ((getAllSchedules) ? 1 : 0));

            return doSelectCommand(cmd);
        }

        internal DataTable GetSubClientBackupInfo(List<int> subclientIdList, List<int> appTypeIdList)
        {
            DataTable dt = null;
            EvDebugDM2Wrapper evDebugObj = LogUtil.getLogger();
            String functionTag = nameof(csArchGroup) + ":" + nameof(GetSubClientBackupInfo);

            try
            {
                // Ids of zero or less are dropped before joining, e.g. [3, 0, 7] becomes "3,7".
                String strSubclientIdList = string.Join(",", subclientIdList.Where(t => t > 0).ToArray());
                String strAppTypeIdList = string.Join(",", appTypeIdList.Where(t => t > 0).ToArray());
                // If either list has no positive id this throws, and the catch below logs it, so
                // the caller gets null rather than an exception.
                if (String.IsNullOrEmpty(strSubclientIdList) || String.IsNullOrEmpty(strAppTypeIdList))
                    throw new System.Exception("Invalid list of subclientIds received");
                evDebugObj.DebugLvl(functionTag, 10, "Received Parameters: List of subclientIds [" + strSubclientIdList + "], appTypeIds: [" + strAppTypeIdList + "]");

                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "archGetBackedupInfo";
                cmd.Parameters.AddWithValue("@i_subclientList", strSubclientIdList);
                cmd.Parameters.AddWithValue("@i_appTypeIdList", strAppTypeIdList);

                dt = doSelectCommand(cmd);
            }
            catch (Exception ex)
            {
                // Every failure, including a null list or a query error, is logged and not
                // rethrown, leaving dt null for the caller.
                evDebugObj.logException(functionTag, ex);
            }

            return dt;
        }
    }
}

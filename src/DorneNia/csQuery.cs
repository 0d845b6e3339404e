using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Search-query jobs that live in the CommServe database: auditing a search and listing the
    /// eDiscovery nodes (clients and their data sources) a user can search.
    /// </summary>
    internal sealed class csQuery : csBase
    {
        #region Constructor

        internal csQuery()
        {
        }

        /// <summary>
        /// Copies every key of the given record, so this call object starts with its values.
        /// </summary>
        internal csQuery(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Writes an audit record of the search the user ran through DM2AuditSearchQuery. Null
        /// values are sent as empty strings; returns false, after logging, when the procedure name
        /// cannot be resolved or the call fails.
        /// </summary>
        /// <param name="userGUID">GUID of the user who ran the search</param>
        /// <param name="searchQuery">the search as the user ran it</param>
        internal bool AuditSearchQuery(string userGUID, string searchQuery)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            userGUID = userGUID ?? string.Empty;
            searchQuery = searchQuery ?? string.Empty;

            logger.DebugLvl("csQuery::AuditSearchQuery", 5, "Received input param: userGUID [{0}], searchQuery [{1}]", userGUID, searchQuery);

            string spName = string.Empty;
            if (!GetSPToExecute("DM2AuditSearchQuery", dmConstants.CV_SP_REVISION_DM2AuditSearchQuery, ref spName))
            {
                return false;
            }

            bool result = false;
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userGUID", userGUID);
                // Size -1 maps to nvarchar(max), so a long search is not cut.
                SqlParameter queryParam = new SqlParameter("@i_searchQuery", SqlDbType.NVarChar, -1);
                queryParam.Value = searchQuery;
                cmd.Parameters.Add(queryParam);

                result = doCommand(cmd);
            }
            catch (Exception e)
            {
                logger.logException("csQuery::AuditSearchQuery", e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Lists the eDiscovery nodes visible to the user through EDiscoveryGetNodes, one page at a
        /// time with the given filters and sort. The totals are the procedure's output counts of
        /// clients and data sources; they stay 0 when it gives none. Returns null, after logging,
        /// when the call fails.
        /// </summary>
        internal DataTable EDiscoveryGetNodes(int clientId, int clientGroup, int userId, out int totalClientCount, out int totalDsCount, int offset, int limit,
                                              string clientNameFilter, int clientGroupFilter, string datasourceType, string dsDisplayNameFilter,
                                              string planNameFilter, string crawlType, int sortBy, int sortDir)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            totalClientCount = 0;
            totalDsCount = 0;
            clientNameFilter = clientNameFilter ?? string.Empty;
            datasourceType = datasourceType ?? string.Empty;
            dsDisplayNameFilter = dsDisplayNameFilter ?? string.Empty;
            planNameFilter = planNameFilter ?? string.Empty;
            crawlType = crawlType ?? string.Empty;

            logger.DebugLvl("csQuery::EDiscoveryGetNodes", 5, "Received input param: clientId [{0}], clientGroup [{1}], userId [{2}], offset [{3}], limit [{4}], clientNameFilter [{5}], clientGroupFilter [{6}], datasourceType [{7}], dsDisplayNameFilter [{8}], planNameFilter [{9}], crawlType [{10}], sortBy [{11}], sortDir [{12}]",
                clientId, clientGroup, userId, offset, limit, clientNameFilter, clientGroupFilter, datasourceType, dsDisplayNameFilter, planNameFilter, crawlType, sortBy, sortDir);

            DataTable nodes = null;
            try
            {
                SqlCommand cmd = new SqlCommand("EDiscoveryGetNodes");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                cmd.Parameters.AddWithValue("@i_clientGroupId", clientGroup);
                cmd.Parameters.AddWithValue("@i_userId", userId);
                cmd.Parameters.AddWithValue("@i_offset", offset);
                cmd.Parameters.AddWithValue("@i_limit", limit);
                cmd.Parameters.AddWithValue("@i_clientNameFilter", clientNameFilter);
                cmd.Parameters.AddWithValue("@i_clientGroupFilter", clientGroupFilter);
                cmd.Parameters.AddWithValue("@i_datasourceType", datasourceType);
                cmd.Parameters.AddWithValue("@i_dsDisplayNameFilter", dsDisplayNameFilter);
                cmd.Parameters.AddWithValue("@i_planNameFilter", planNameFilter);
                cmd.Parameters.AddWithValue("@i_crawlType", crawlType);
                cmd.Parameters.AddWithValue("@i_sortBy", sortBy);
                cmd.Parameters.AddWithValue("@i_sortDir", sortDir);

                SqlParameter clientCountParam = new SqlParameter("@o_totalClientCount", SqlDbType.Int);
                clientCountParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(clientCountParam);

                SqlParameter dsCountParam = new SqlParameter("@o_totalDsCount", SqlDbType.Int);
                dsCountParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(dsCountParam);

                nodes = doSelectCommand(cmd);

                // Output values are only filled once the command has run.
                if (clientCountParam.Value != null && clientCountParam.Value != DBNull.Value)
                {
                    totalClientCount = Convert.ToInt32(clientCountParam.Value);
                }
                if (dsCountParam.Value != null && dsCountParam.Value != DBNull.Value)
                {
                    totalDsCount = Convert.ToInt32(dsCountParam.Value);
                }

                logger.DebugLvl("csQuery::EDiscoveryGetNodes", 5, "Rows [{0}], totalClientCount [{1}], totalDsCount [{2}]", nodes != null ? nodes.Rows.Count : 0, totalClientCount, totalDsCount);
            }
            catch (Exception e)
            {
                logger.logException("csQuery::EDiscoveryGetNodes", e);
                nodes = null;
                totalClientCount = 0;
                totalDsCount = 0;
            }
            return nodes;
        }

        #endregion
    }
}

/*
 * Finds the workflow that handles a web service API call at a given process stage. getWorkFlowName
 * normalizes the calling service name and gets the API-to-workflow mapping table from
 * GetWebServerAPIWorkFlowMapping. That method serves the table from the cache and reloads it from
 * csMessageHandler under a lock on a miss. The table is then filtered with a DataTable.Select
 * expression whose values pass through EscapeFilterValue, and the first matching row supplies the
 * result.
 */
#region Using Directives
using System;
using System.Text;
using System.Data;
using DM2WebDB.DorneNia;

using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB.DorneNia;
using DM2WebLib.Utils;
using DM2WebLib.DM2Cache;
using System.Data.SqlClient;
#endregion Using Directives

namespace DM2WebDB
{
    public class dmMessageHandler : dmBase
    { 
        /// <summary>
        /// Serializes reloads of the mapping table so that concurrent cache misses cause one
        /// database load instead of one per thread.
        /// </summary>
        private readonly static object workFlowMappingGetLock = new object();

        static public string getWorkFlowName(string apiName, string serviceName,out bool workflowClientValid,string processStage, out int clientId)
        {
            DataTable workFlowMapping = null;
            // Defaults when no row matches: the client counts as valid, the id is 0 and the
            // workflow name is empty.
            workflowClientValid = true;
            clientId = 0;
            //Cache will store mapping table again when is expiry happened.
            
            if (string.Equals(serviceName, "cvwebservice.svc", StringComparison.OrdinalIgnoreCase))
            {
                // The executedBy column is matched against these names; any other service name
                // passes through unchanged.
                serviceName = "webserver";
            }
            else if(string.Equals(serviceName,"cvsearchservice.svc", StringComparison.OrdinalIgnoreCase))
            {
                serviceName = "soapserver";
            }
            LogUtil.getLogger().DebugLvl("dmMessageHandler::getWorkFlowName", 20, "Trying to determine workflow for Web Service API:[{0}] for stage [{1}] executed by [{2}] ", apiName, processStage, serviceName);
            workFlowMapping = GetWebServerAPIWorkFlowMapping();
            if (workFlowMapping != null && workFlowMapping.Rows.Count > 0)
            {
                // executedBy is a substring match, so a value listing several executors still
                // matches; if several rows match, only the first is used.
                DataRow[] workFlowMappingForCurrentTask = workFlowMapping.Select(string.Format("messagename='{0}' AND type='{1}' AND executedBy like '%{2}%'", EscapeFilterValue(apiName, false), EscapeFilterValue(processStage, false), EscapeFilterValue(serviceName, true)));         
                if (workFlowMappingForCurrentTask != null && workFlowMappingForCurrentTask.Length > 0)
                {
                    workflowClientValid =Convert.ToBoolean(workFlowMappingForCurrentTask[0]["WorkFlowClientStatus"]);
                    clientId = workflowClientValid? Convert.ToInt32(workFlowMappingForCurrentTask[0]["ClientId"]): 0;

                    return Convert.ToString(workFlowMappingForCurrentTask[0]["workflowname"]);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Makes a value literal inside a single-quoted filter: a'b becomes a''b, and in LIKE
        /// patterns 50% becomes 50[%] so it is not read as a wildcard. Null or empty input gives an
        /// empty string.
        /// </summary>
        private static string EscapeFilterValue(string value, bool isLikePattern)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (ch == '\'')
                {
                    escaped.Append("''");
                }
                else if (isLikePattern && (ch == '*' || ch == '%' || ch == '[' || ch == ']'))
                {
                    escaped.Append('[').Append(ch).Append(']');
                }
                else
                {
                    escaped.Append(ch);
                }
            }
            return escaped.ToString();
        }

        static public DataTable GetWebServerAPIWorkFlowMapping()
        {
            DataTable workFlowMapping = null;
            string key = "WEB_SERVER_API_TO_WORKFLOW_MAPPING";
            object c = CacheImpl.Get(key, CacheImpl.CacheEntity.eWebServerAPIMapping);

            if (c == null)
            {
                lock (workFlowMappingGetLock)
                {
                    // Checked again inside the lock because another thread may have loaded the
                    // table while this one waited.
                    c = CacheImpl.Get(key, CacheImpl.CacheEntity.eWebServerAPIMapping);

                    if (c == null)
                    {
                        workFlowMapping = new csMessageHandler().GetWebServerAPIWorkFlowMapping();
                        CacheImpl.AddWithExpiry(key, workFlowMapping, CacheImpl.CacheEntity.eWebServerAPIMapping);
                    }
                }

            }

            // c stays null when this thread did the load, so the freshly loaded table is returned
            // as it is.
            if (c != null)
            {
                workFlowMapping = (DataTable)c;
            }
            return workFlowMapping;
        }
    }
}

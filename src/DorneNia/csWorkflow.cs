/*
 * Finds the newest active deployment of a workflow by name in the CommServe database and returns
 * its client id and workflow id. The copy constructor fills the inherited key/value storage from
 * another dbBase.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    sealed internal class csWorkflow : csBase
    {
        internal csWorkflow()
        {
        }

        /// <summary>
        /// Assigns every key from v.dmKeys() into this instance through the inherited indexer.
        /// </summary>
        internal csWorkflow(dbBase v)
        {
            var keys = v.dmKeys();
            foreach (var key in keys)
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// The out values start at 0, so they hold 0 whenever false is returned. The query keeps
        /// deployments with Status=1 for any WorkflowId whose definition has that Name and takes
        /// the highest Version. For example, active versions 1 and 3 yield the ids from the version
        /// 3 row. Columns are read by the names in dmWorkflow.Columns.
        /// </summary>
        internal Boolean GetWorkFlowDetails(String wfName, out int clientId, out int workflowId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Boolean result = true;
            clientId = 0;
            workflowId = 0;

            try
            {
                SqlCommand cmd = new SqlCommand("select TOP 1 clientId, WorkflowId from WF_Deploy where WorkflowId in (  select WorkflowId from WF_Definition where Name=@Name) AND Status=1 ORDER BY Version desc");
                cmd.Parameters.AddWithValue("@Name", wfName);
                DataTable returnDataTable = doSelectCommand(cmd);

                if (returnDataTable != null && returnDataTable.Rows != null && returnDataTable.Rows.Count > 0)
                {
                    DataRow row = returnDataTable.Rows[0];
                    workflowId = row.Field<int>(dmWorkflow.Columns.WorkflowId.ToString());
                    clientId = row.Field<int>(dmWorkflow.Columns.clientId.ToString());
                    logger.DebugLvl("csWorkflow::GetWorkFlowDetails", (int)CommcellDebugLevels.CommcellLow, "Retrieved workflowId {0} and clientId {1} for workflow {2} from CS DB", workflowId, clientId, wfName);
                }
                else
                {
                    result = false;
                    logger.DebugLvl("csWorkflow::GetWorkFlowDetails", (int)CommcellDebugLevels.CommcellNone, "Failed to retrieve details of workflow {0} from CS DB", wfName);
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("csWorkflow::GetWorkFlowDetails", (int)CommcellDebugLevels.CommcellHigh, "Error[{0}]", e.Message);
                result = false;
            }

            return result;

        }
  
    }
}

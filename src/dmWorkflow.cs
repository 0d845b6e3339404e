using System;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia;

namespace DM2WebDB
{
    /// <summary>
    /// Workflow lookups on the CommServe database: the deployed workflow id and the client it runs
    /// on, by workflow name.
    /// </summary>
    public class dmWorkflow : dbBase
    {
        public enum Columns : int
        {
            WorkflowId,
            clientId
        }

        public dmWorkflow()
            : base()
        { }

        /// <summary>
        /// Copies every key of the source, nulls included.
        /// </summary>
        public dmWorkflow(dbBase v)
        {
            foreach (string myName in v.dmKeys())
            {
                this[myName] = v[myName];
            }
        }

        /// <summary>
        /// Gets the client id and workflow id of the active deployment of the named workflow.
        /// Found details are cached per name; a name that is not found is not cached, so it is
        /// read again on the next call. Both outputs are 0 whenever false is returned.
        /// </summary>
        public bool GetWorkFlowDetails(string wfName, out int clientId, out int workflowId)
        {
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();
            bool result = false;
            clientId = 0;
            workflowId = 0;
            try
            {
                string cacheKey = "DorneNiaWorkflow_" + wfName;
                Tuple<int, int> cached = DM2WebLib.DM2Cache.CacheImpl.Get(cacheKey, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DORNENIA_ENTITY) as Tuple<int, int>;
                if (cached != null)
                {
                    clientId = cached.Item1;
                    workflowId = cached.Item2;
                    llLog.DebugLvl("dmWorkflow:GetWorkflowdetails", 5, "Got workflowId {0} and clientId {1} for workflow {2} from cache", workflowId, clientId, wfName);
                    return true;
                }

                result = new csWorkflow(this).GetWorkFlowDetails(wfName, out clientId, out workflowId);
                if (result)
                {
                    DM2WebLib.DM2Cache.CacheImpl.Add(cacheKey, new Tuple<int, int>(clientId, workflowId), DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DORNENIA_ENTITY);
                }
                else
                {
                    clientId = 0;
                    workflowId = 0;
                }
            }
            catch (Exception e)
            {
                llLog.logException("dmWorkflow:GetWorkflowdetails", e);
                result = false;
                clientId = 0;
                workflowId = 0;
            }
            return result;
        }
    }
}

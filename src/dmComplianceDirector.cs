/*
 * Compliance director data access that copies key/value settings from a dbBase source. It forwards
 * item-status updates and result-set tag lookups to a SQL2005.sqlComplianceDirector built from
 * itself on each call.
 */
using System;

namespace DM2WebDB
{
    public class dmComplianceDirector : dmBase
    {
        public enum Columns_ItemTags
        {
            TagGuids
        }

        public dmComplianceDirector()
		{

		}

        /// <summary>
        /// Copies every key from v, so helpers built from this object see the caller's settings.
        /// </summary>
        public dmComplianceDirector(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        public Boolean UpdateItemStatusForCompDirectorPolicy(int retainOption, String UserGUID, String containerID, int operationTypeFlags, int jobId)
        {
            SQL2005.sqlComplianceDirector SQLClass = new SQL2005.sqlComplianceDirector(this);
            return SQLClass.UpdateItemStatusForCompDirectorPolicy(retainOption, UserGUID, containerID, operationTypeFlags, jobId); ;

        }
        public String GetResultItemTags(string resultSetID)
        {
            SQL2005.sqlComplianceDirector SQLClass = new SQL2005.sqlComplianceDirector(this);
            return SQLClass.GetResultItemTags(resultSetID);
        }

    }
}

/*
 * Holds job records as keyed values and hands them to sqlDMJob DAOs built from this instance for
 * insert, select and update.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebDB.SQL2005;
using DM2WebLib;

namespace DM2WebDB
{
    public class dmJob : dbBase
    {
        
        public enum Columns
        {
            JobID=0
            , JobType
            , JobState
            , SessionID
            , UserGUID
            , ContainerID
            , ResultSetID
            , Arguments
            , Progress
            , PendingReason
            , Results
            , StartTime
			, EndTime
			, Attribute
        };

        /// <summary>
        /// Each new instance gets a fresh GUID string as JobID.
        /// </summary>
        public dmJob()
        {
            this[Columns.JobID.ToString()] = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Only keys named in Columns are copied, and only when v holds a non-null value. A JobID
        /// in v therefore replaces the fresh GUID; otherwise the GUID stays.
        /// </summary>
        public dmJob(dbBase v) : this() 
        {
            this[Columns.JobID.ToString()] = Guid.NewGuid().ToString();
            foreach (string key in System.Enum.GetNames(typeof (dmJob.Columns)))
                if (v[key]!=null) 
                    this[key] = v[key];
        }
        
        public DataTable GetDMJob(string jobID)
        {
            var sqlDMJob = new sqlDMJob(this);
            return sqlDMJob.SelectByJob(jobID);
        }

        /// <summary>
        /// Inserts using the connection the caller passes in, so the caller owns that connection.
        /// </summary>
        public bool CreateJob(DbConnection conn)
        {
            var sqlDMJob = new sqlDMJob(this);
            return sqlDMJob.Insert(conn);
        }

        public DataTable Select(string userGUID, string sessionID, int startPageNumber, int itemsOnPage, int numPages)
        {
            var sqlDMJob = new sqlDMJob(this);
            return sqlDMJob.Select(userGUID, sessionID, startPageNumber, itemsOnPage, numPages);
        }

        public DataTable GetDMJobByContainer(string restoreBinID)
        {
            var sqlDMJob = new sqlDMJob(this);
            return sqlDMJob.SelectByContainer(restoreBinID);
        }

        /// <summary>
        /// Takes separate set and clear values for the pending reason and for the attribute, and
        /// passes all of them to the DAO unchanged.
        /// </summary>
        public bool Update(string jobID, EDMJobState state, string results, int progress, string setPendingReason, string clearPendingReason, EDMAttribute setAttr, EDMAttribute clearAttr)
        {
            var sqlDMJob = new sqlDMJob(this);
            return sqlDMJob.Update(jobID, state, results, progress, setPendingReason, clearPendingReason, setAttr, clearAttr);
        }
    }
}

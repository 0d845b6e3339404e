/*
 * Reports information management job status in the column layout of restore job status. The public
 * GetInfoManagementJobStatus reads rows for a user GUID through csInfoManagementJobs and hands
 * them to the private overload. That overload builds one restore-style row per job, with a fixed
 * job type and the web server host name as destination. The host name is looked up once per call
 * and kept in CacheImpl under WEBSERVER_HOST_NAME.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
    public class dmInfoManagementJobs : dbBase
    {
        /// <summary>
        /// Column names of the job status rows, read by name in the private overload; only some are
        /// copied into the result.
        /// </summary>
        public enum InfoMgmtJobStatus_Columns
        {
            jobId = 0,
            status,
            percentcomplete,
            totCompBytes,
            totUnCompBytes,
            pendingReason,
            jobStartTime,
            jobEndTime,
            destClientId
        } ;

        public dmInfoManagementJobs()
        {
        }

        /// <summary>
        /// Copies every key of v so the DAO built from this sees the caller's values.
        /// </summary>
        public dmInfoManagementJobs(dbBase v)
        {
            foreach (string key in v.dmKeys())
                this[key] = v[key];
        }

        public DataTable GetInfoManagementJobStatus(string userGuid)
        {
            DataTable dt = new csInfoManagementJobs(this).GetInfoManagementJobStatus(userGuid);
            return GetInfoManagementJobStatus(dt);
        }

        /// <summary>
        /// Static pass-through: the caller's list goes straight to csInfoManagementJobs and no
        /// instance values are used.
        /// </summary>
        public bool GetCompletedLegalHoldJobList(List<string> completedLegalHoldJobList)
        {
            return csInfoManagementJobs.GetCompletedLegalHoldJobList(completedLegalHoldJobList);
        }


        /// <summary>
        /// Null or empty input returns a table with no columns at all, not an empty table with the
        /// restore layout, so callers should not assume the columns exist.
        /// </summary>
        private DataTable GetInfoManagementJobStatus(DataTable dt)
        {
            DataTable table = new DataTable();
            if ( dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {

                // add columns to the result datatable. These are compatable with the columns present in the
                // datatable returned by GetRestoreJobStatus(). Hence the calling function need not know if this is
                // RestJob or InfoManagementJob
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.RestoreJobId.ToString(), typeof(int)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.JobType.ToString(), typeof(string)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.DestinationComputer.ToString(), typeof(string)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.Status.ToString(), typeof(int)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.Progress.ToString(), typeof(int)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.Errors.ToString(), typeof(int)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.StartTime.ToString(), typeof(string)));
                table.Columns.Add(new DataColumn(dmRestoreJob.Columns.EndTime.ToString(), typeof(string)));
                DataRow resultRow;
                // Get the host name from CommClientName Global parameter, need not have to list it for each row.
                // Saving unnecessary overhead, so it.
                string hostName = getWebServerHostName();

            
                // totCompBytes, totUnCompBytes and destClientId are not read here; the destination
                // is always the web server host name.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    resultRow = table.NewRow();
                
                    resultRow[dmRestoreJob.Columns.RestoreJobId.ToString()] = Convert.ToInt32(dr[dmInfoManagementJobs.InfoMgmtJobStatus_Columns.jobId.ToString()]);
                    resultRow[dmRestoreJob.Columns.JobType.ToString()] = "Information Management";
                    resultRow[dmRestoreJob.Columns.DestinationComputer.ToString()] = hostName ;
                    resultRow[dmRestoreJob.Columns.Status.ToString()] = dr[dmInfoManagementJobs.InfoMgmtJobStatus_Columns.status.ToString()];
                    resultRow[dmRestoreJob.Columns.Progress.ToString()] = dr[dmInfoManagementJobs.InfoMgmtJobStatus_Columns.percentcomplete.ToString()];
                    resultRow[dmRestoreJob.Columns.Errors.ToString()] = dr[dmInfoManagementJobs.InfoMgmtJobStatus_Columns.pendingReason.ToString()];
                    resultRow[dmRestoreJob.Columns.StartTime.ToString()] = dr[dmInfoManagementJobs.InfoMgmtJobStatus_Columns.jobStartTime.ToString()];
                    resultRow[dmRestoreJob.Columns.EndTime.ToString()] = dr[dmInfoManagementJobs.InfoMgmtJobStatus_Columns.jobEndTime.ToString()];

                    table.Rows.Add(resultRow);
                }
            }
            return table;
        }

        /// <summary>
        /// Reads WEBSERVER_HOST_NAME from the cache first. When that is missing or blank, it reads
        /// the CommClientName setting and, if that is non-empty, resolves it through dmConf; the
        /// result is cached even when it is still empty. A blank cached value fails the check
        /// again, so the lookup repeats on later calls until a non-blank name is found.
        /// </summary>
        private string getWebServerHostName()
        {
            object webHostName = DM2WebLib.DM2Cache.CacheImpl.Get( "WEBSERVER_HOST_NAME");
            string hostName = (webHostName != null) ? webHostName.ToString() : string.Empty;

            if (string.IsNullOrWhiteSpace(hostName))
            {
                string commClientName = new dmSetting(this).GetSetting("CommClientName")?.ToString();
                if (commClientName != null && commClientName != string.Empty)
                {
                    hostName = DM2WebLib.dmConf.getWebServerHostName(commClientName);
                }
                DM2WebLib.DM2Cache.CacheImpl.Add("WEBSERVER_HOST_NAME", hostName);
            }

            return hostName;
        }
    }
}

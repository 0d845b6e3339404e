/*
 * Builds one item report record for a result set job in this instance's keyed values and inserts
 * it through sqlItemReport. Update changes a job's status, error code and reason through a
 * separate DAO.
 */
using DM2ContentIndexingMsg;
using DM2WebDB.SQL2005;
using DM2WebLib;
using System;

namespace DM2WebDB
{
    public class dmItemReport : dbBase
    {
        public enum Columns
        {
            Id = 0,
            jobId,
            status,
            operationType,
            reason,
            timeOfAction,
            operationInfo,
            aFileID,
            aFileOffset,
            itemInfo,
            errCode,
            CommCellNumber,
            UserName
        }

        public dmItemReport()
        {
            this[Columns.status.ToString()] = 0;
            this[Columns.Id.ToString()] = 0;
        }

        /// <summary>
        /// The chained constructor already sets status and Id to 0; the keys copied from v
        /// afterwards override those defaults.
        /// </summary>
        public dmItemReport(dbBase v) : this()
        {
            this[Columns.status.ToString()] = 0;
            this[Columns.Id.ToString()] = 0;
            foreach (string key in v.dmKeys())
                this[key] = v[key];
        }

        /// <summary>
        /// Fills every column before the insert. reason takes itemInfo.fileNameConv, or an empty
        /// string when itemInfo or the name is null. operationInfo and itemInfo are stored as XML
        /// via XMLHelper.encode, with empty strings in place of null.
        /// </summary>
        public bool AddItemReport(int jobId,
            EDMResultSetOperationStatus status,
            EDMResultSetOperation resultSetOperation,
            DateTime timeOfAction,
            object operationInfo,
            long aFileID,
            long aFileOffset,
            DM2ContentIndexingMsg.DMItemInfo itemInfo,
            int errCode,
            string domainUserName)
        {
            this[Columns.jobId.ToString()] = jobId;
            this[Columns.status.ToString()] = (int)status;
            this[Columns.operationType.ToString()] = (int)resultSetOperation;
            this[Columns.reason.ToString()] = itemInfo?.fileNameConv ?? string.Empty;
            this[Columns.timeOfAction.ToString()] = timeOfAction;
            this[Columns.UserName.ToString()] = domainUserName;
            // Left null if itemInfo is null, as the line above allows null.
            this[Columns.CommCellNumber.ToString()] = itemInfo?.commcellId;
            
            string opInfo = operationInfo != null ? XMLHelper.encode(operationInfo) : null;
            if (opInfo == null)
                opInfo = string.Empty;
            this[Columns.operationInfo.ToString()] = opInfo;
            this[Columns.aFileID.ToString()] = aFileID;
            this[Columns.aFileOffset.ToString()] = aFileOffset;
            opInfo = XMLHelper.encode(itemInfo);
            if (opInfo == null)
                opInfo = string.Empty;
            this[Columns.itemInfo.ToString()] = opInfo;
            this[Columns.errCode.ToString()] = errCode;
            // The DAO is built from this, so it sees all values set above plus any copied in the
            // constructor.
            var sqlItemReport = new sqlItemReport(this);
            return sqlItemReport.Insert();
        }

        /// <summary>
        /// Uses a new DAO without this instance's values; only the arguments reach the update.
        /// </summary>
        public bool Update(int jobId, EDMResultSetOperationStatus status, int errCode, string reason)
        {
            var sqlItemReport = new sqlItemReport();
            return sqlItemReport.Update(jobId, (int)status, errCode, reason);
        }
    }
}

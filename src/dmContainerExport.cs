/*
 * Reads and writes export records for review sets: export status, summary, details and destination
 * paths, each through a new sqlContainerExport. It also pages file paths by offset and resolves an
 * export id to its container GUID, attribute and download set id. Status updates reuse the same
 * Update call as inserts.
 */
using System;
using System.Data;
using DM2WebDB.SQL2005;
using DM2WebLib;
namespace DM2WebDB
{
    public class dmContainerExport : dmBase
    {

        /// <summary>
        /// Names for the export record fields, numbered from 0 in this order.
        /// </summary>
        public enum eDMContainerExport
        {
            ExportId = 0,
            ContainerID = 1,
            DestPath = 2,
            CreateTime = 3,
            ExportStatus = 4
        }

        /// <summary>
        /// Names for summary values: item totals and sizes, then restore progress counts.
        /// </summary>
        public enum eResultSetSummary
        {
            TotalItems = 0,
            TotalSize = 1,
            TotalEmails = 2,
            TotalEmailSize = 3,
            TotalFiles = 4,
            TotalFileSize = 5,
            Not_Submitted = 6,
            Submitted_for_viewing = 7,
            Restore_completed = 8,
            Restore_Failed = 9
        }

        public dmContainerExport()
        {
        }
        public object getReviewSetExportStatus(string exportId, string reviewSetId)
        {
            return new sqlContainerExport().getReviewSetExportStatus(exportId, reviewSetId);
        }

        public DataTable getReviewSetSummary(string reviewSetId)
        {
            return new sqlContainerExport().getReviewSetSummary(reviewSetId);

        }
        public DataTable getReviewSetExportDetails(string reviewSetId)
        {
            return new sqlContainerExport().getReviewSetExportDetails(reviewSetId);
        }

        /// <summary>
        /// Insert and status update both go to sqlContainerExport.Update, so the method is named
        /// for inserting but serves both uses.
        /// </summary>
        public bool InsertDMDownloadExport(string exportId, string containerId, string destPath, DateTime dateTime, string exportStatus)
        {
            return new sqlContainerExport().Update(exportId, containerId, destPath, dateTime, exportStatus);
        }

        public bool updateExportStatus(string exportId, string exportStatus)
        {
            // Passes empty strings for container and path and DateTime.MinValue for the time, so
            // that only exportStatus carries a value.
            return InsertDMDownloadExport(exportId, string.Empty, string.Empty, DateTime.MinValue, exportStatus);
        }
        public object getDestinationPath(string exportId)
        {
            return new sqlContainerExport().getDestinationPath(exportId);
        }

        public DataTable getAllDestinationPath(string containerId)
        {
            return new sqlContainerExport().getAllDestinationPath(containerId);
        }
        public bool DeleteFilePath(string exportIdList)
        {
            return new sqlContainerExport().DeleteFilePath(exportIdList);
        }

        /// <summary>
        /// Returns the rows between the given start and end offsets. GetFilePathsCount gives the
        /// total, for paging.
        /// </summary>
        public static DataTable GetFilePaths(long stOffset, long endOffset)
        {
            return sqlContainerExport.GetFilePaths(stOffset, endOffset);
        }
        public static long GetFilePathsCount()
        {
            return sqlContainerExport.GetFilePathsCount();
        }

        /// <summary>
        /// Besides the GUID, the export's container attribute and download set id come back through
        /// the out parameters.
        /// </summary>
        public static string GetContainerGuidForExport(string exportId,out int attribute,out string downloadsetId)
        {
            return new sqlContainerExport().GetContainerGuidForExport(exportId, out attribute, out downloadsetId);
        }
    }
}

/*
 * Declares download record access: status, job and attribute updates, item and download-set
 * listings with counts, path lookups, bulk add and delete, and pruning candidates. Several methods
 * take lists packed into one string, such as resultSets, downloadIdList or iXml.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DM2WebDB.dmInterface
{
    public interface IdmDownLoad
    {
        bool UpdateDownloadStatus(string downLoadID, int status);
        bool UpdateRestoreJobID(string downloadID, int restoreJobID);
        bool IsDescriptionUsed(string userGUID, string description, string downLoadSetID);
        /// <summary>
        /// Insert receives its DbConnection from the caller.
        /// </summary>
        bool Insert(DbConnection conn);
        bool UpdateDownloadDescription(string downloadID, string description);
        bool UpdateAttribute(string downloadID, EDMDownload downloadAttrib);
        /// <summary>
        /// status defaults to 0, the value of EDMDownloadStatus.None, when a caller omits it.
        /// </summary>
        bool Update(string downloadID, int restoreJobID, string destinationPath, long fileSizeKB, string descrption, EDMDownload attr, int status = 0);
        bool AddDownloadResultBulk(string downloadID, string resultSets);
        DataTable GetDownLoadItems(string downloadID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, int restoreStatus);
        //
        // Summary:
        //     Get downloadItems using by physical Offset and Limit
        //
        // Returns:
        //     datatable of the items
        DataTable GetDownLoadItemsByArchiveStatus(string downloadID, int startIndex, int itemsOnPage, int status, string orderByClause, string userGuid,  out int totalCount);
        int GetDownLoadItemsCount(string downloadID, dmResultSet.ERestoreStatus status);
        /// <summary>
        /// downloadNamesFilter and exactMatch default to null and false, matching
        /// GetDownLoadSetItemsCount, so a listing and its count can be called with the same
        /// arguments.
        /// </summary>
        DataTable SelectDownLoadSetItems(string downloadSetID, int startPageNumber, int itemsOnPage, int numPages,
                                string orderByClause, List<string> downloadNamesFilter=null, bool exactMatch = false);
        int GetDownLoadSetItemsCount(string downLoadSetID, List<string> downloadNamesFilter = null, bool exactMatch = false);
        /// <summary>
        /// The two Select overloads differ in their keys: one takes user, download, container and
        /// EDMAttribute, the other download, description and download set.
        /// </summary>
        DataTable Select(string userGUID, string downloadID, string containerID, EDMAttribute attr);
        DataTable Select(string downloadID, string description, string downLoadSetID);
        bool UpdateCabFilePath(string downloadID, string cabFilePath);
        /// <summary>
        /// Passes back both the destination path and the cab file path through ref parameters.
        /// </summary>
        bool GetDestinationPath(string downloadID, ref string destPath, ref string cabFilePath);
        DataTable GetAllPaths(string downloadIdList, string downloadSetIdList);
        bool DeleteBulk(string iXml);
        bool UpdateContainerId(string downloadIds, string containerGuid);

        DataTable GetDownloadIdsToPrune();
    }
}

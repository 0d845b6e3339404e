/*
 * Declares data access for items in a restore bin or container: counts, bulk insert, paged and
 * grouped reads, bulk deletes and pruning calls. Paging comes in page-number and offset/limit
 * forms, and pruning calls report through ref error codes and messages.
 */
using System.Data.Common;
using System.Data;

namespace DM2WebDB.dmInterface
{
    public interface IdmContainerItem
    {
        /// <summary>
        /// The two count overloads differ in their filter: one filters by restore status, the other
        /// by whether emails, files or both are counted.
        /// </summary>
        int GetRestoreBinItemCount(string restoreBinID, dmResultSet.ERestoreStatus restoreStatus);
        int GetRestoreBinItemCount(string restoreBinID, bool fetchEmailsFlag, bool fetchFilesFlag);

        /// <summary>
        /// Inserts rsData rows in bulk for a query into a restore bin, returning a DataSet and
        /// passing the number of rows written back through ref totalRowsAffected.
        /// </summary>
        DataSet InsertBulk(string restoreBinID, string queryID,
                           string userGUID, DataTable rsData,
                           string dataFilePath,
                           bool enableRemoteDB,
                           bool isCompliancePolicy,
                           ref int totalRowsAffected);

        /// <summary>
        /// Reads by page number: startPageNumber with itemsOnPage rows per page, over numPages
        /// pages.
        /// </summary>
        DataTable GetResultSet(string restoreBinID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, bool fetchEmails, bool fetchFiles);

        // new gethelper with offset, limit and not numpages (uses physical paging)
        DataTable GetResultSet(string restoreBinID, int offset, int limit, string orderByClause, bool fetchEmailsFlag, bool fetchFilesFlag);

        bool GetResultSetWithGrouping(dmResultSet.GetItems getItemsObj);

        DataTable SelectNonRestoredItemsByContainerId(string containerId);

        /// <summary>
        /// Both bulk deletes take a single string listing the items or item IDs, scoped to one
        /// container.
        /// </summary>
        bool deleteResultSetItemsBulk(string resultSetItemList, string containerID);
        bool deleteResultSetItemsByIDBulk(string resultSetItemIDList, string containerID);


        #region custom preview

        DataTable GetPruneFileList(string filePathList);

        #endregion

        #region pruning stored procs
        DataTable GetPruneForRecallFramework(int nHrs);
        bool PruneReviewSets(string containerguidList);
        bool PruneItemsSyncWithIndex();
        bool PruneOrphanReviewSetsAndResultItems(string containerGuidList, ref string outputMessage);
        bool InitPruningProcess(ref string outputMessage);
        bool PopulateAndUpdateFiletoPrune(ref int errorcode, ref string outputMessage);
        bool AddCacheFileBulk(string inputFiles, ref int errorcode, ref string outputMessage);

        /// <summary>
        /// Takes a batchcount and returns cache files to prune, passing the total count back
        /// through ref totalCount.
        /// </summary>
        DataTable GetCacheFileListToPrune(int batchcount, ref int totalCount, ref string outputMessage);

        bool DeletePruneTables();
        #endregion
    }
}

using System.Data;
using DM2ContentIndexingMsg;

namespace DM2WebDB.dmInterface
{
    public interface IdmLegalHoldItemsToBackup
    {
        /// <summary>
        /// filePath is passed together with the items for the bulk insert.
        /// </summary>
        bool         BulkInsertLegalHoldItemsToBackup(LegalHoldItemsToBackup backupItemsList, string filePath);
        /// <summary>
        /// Reached by hold, container and user.
        /// </summary>
        DataTable MoveFailedLegalHoldItems(string LegalHoldId, string Containerguid, string UserGUID);

        // deprecated
        DataTable GetLegalHoldItemsList(string CompPolicyID, int startPageNumber, int itemsOnPage, int numPages,
                                string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles);

        // new physical paging
        DataTable GetLegalHoldItemsList(string CompPolicyID, int offset, int limit,
                                       string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles);


        /// <summary>
        /// status is a string here, while other methods use enums.
        /// </summary>
        int GetLegalHoldItemsCount(string CompPolicyID, string status, bool fetchEmails, bool fetchFiles);
        /// <summary>
        /// Size comes back as a double.
        /// </summary>
        double GetLegalHoldItemsSize(string CompPolicyID, string backupStatus);
        /// <summary>
        /// Results come back on getItemsObj; the bool reports success.
        /// </summary>
        bool GetLegalHoldItemsWithGrouping(dmResultSet.GetItems getItemsObj);


        // pruning lh items
        // 1. prune those legal hold items which must be deleted
        // 2. prunes stale results from legal hold item if it is still pending. Update status to undefined if needed
        // 3. Prune all those where the original item has been deleted, and new item has been created (container item)
        bool PruneLegalHoldItemsToBackup(string compPolicyId, int jobId);
    }
}

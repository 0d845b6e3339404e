/*
 * Passes tables of archive items to sqlItemsToSyncWithIndexing. One call stores items to sync with
 * indexing and returns a success flag; the other returns the items to sync, given a table of
 * invalid archive files.
 */
using System.Data;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
    public class dmItemsToSyncWithIndexing : dbBase
    {
        /// <summary>
        /// Column ordinals: aFileID 0 through ResultSetID 9.
        /// </summary>
        public enum Columns
        {
            aFileID = 0,
            aFileOffset,
            CommCellNumber,
            SyncStatus,
            OriginalFullPath,
            IndexGUID,
            idxAFileId,
            idxaFileOffset,
            idxCommCellNumber,
            ResultSetID
        }

        public bool AddItemsToSyncWithIndexing(System.Data.DataTable tblItems)
        {
            var mySqlSyncItems = new sqlItemsToSyncWithIndexing();
            return mySqlSyncItems.AddItemsToSyncWithIndexing(tblItems);
        }

        public DataTable DetermineItemsToSync(DataTable tblItems, DataTable listofInvalidArchiveFiles)
        {
            var mySqlSyncItems = new sqlItemsToSyncWithIndexing();
            return mySqlSyncItems.DetermineItemsToSyncWithIndexing(tblItems, listofInvalidArchiveFiles);
        }
    }
}

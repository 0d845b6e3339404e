/*
 * Sends item sync rows to the database through table-valued parameters of the type
 * DMItemsToSyncWithIndexingTypeV2. Adding filters the rows by sync status and posts only the
 * matches. Determining sends all rows plus a table of invalid archive files and returns the
 * procedure's result. Both methods log exceptions and do not throw: adding returns false and
 * determining returns null.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib;
    using DM2WebLib.Utils;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    internal class sqlItemsToSyncWithIndexing : sqlBase
    {
        internal sqlItemsToSyncWithIndexing()
        {
        }

        /// <summary>
        /// Returns false for a null or empty table or on error, and true when no row matches the
        /// filter, without calling the database.
        /// </summary>
        internal bool AddItemsToSyncWithIndexing(DataTable tblItems)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            bool flag = false;
            try
            {
                if ((tblItems != null) && (tblItems.Rows.Count > 0))
                {
                    // Keeps current rows, deleted ones excluded, whose SyncStatus is 1 or 2;
                    // statuses 0,1,2,2,3 send three rows. A table without a SyncStatus column
                    // throws here and ends as false.
                    DataView view = new DataView(tblItems, "SyncStatus IN (1, 2)", "", DataViewRowState.CurrentRows);
                    logger.DebugLvl("sqlArchiveFile::AddItemsToSyncWithIndexing()", 1, "Going to post data to DMItemsToSyncWithIndexing for #{0} number of items", new object[] { view.Count });
                    if (view.Count == 0)
                    {
                        return true;
                    }
                    SqlCommand command = new SqlCommand("sp_dm2_AddItemsToSyncWithIndexing")
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    // ToTable copies the filtered rows with all columns into a new table, so the
                    // caller's table is not sent as it is.
                    SqlParameter parameter = command.Parameters.AddWithValue("@ItemsToSync", view.ToTable());
                    parameter.SqlDbType = SqlDbType.Structured;
                    parameter.TypeName = "DMItemsToSyncWithIndexingTypeV2";
                    flag = sqlBase.doCommand(command);
                }
            }
            catch (Exception exception)
            {
                logger.logException("sqlArchiveFile::AddItemsToSyncWithIndexing()", exception);
            }
            return flag;
        }

        /// <summary>
        /// Returns the procedure's rows, or null when the input table is null or empty or the call
        /// fails.
        /// </summary>
        internal DataTable DetermineItemsToSyncWithIndexing(DataTable tblItems, DataTable listofInvalidArchiveFiles)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                if ((tblItems != null) && (tblItems.Rows.Count > 0))
                {
                    SqlCommand command = new SqlCommand("sp_dm2_GetItemsToSyncWithIndexing")
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    SqlParameter parameter = command.Parameters.AddWithValue("@ItemsToSync", tblItems);
                    parameter.SqlDbType = SqlDbType.Structured;
                    parameter.TypeName = "DMItemsToSyncWithIndexingTypeV2";
                    // The invalid archive files travel as a second table-valued parameter of type
                    // dbo.ArchFileType next to the items.
                    SqlParameter parameter2 = command.Parameters.AddWithValue("@tblInvalidArchFiles", listofInvalidArchiveFiles);
                    parameter2.SqlDbType = SqlDbType.Structured;
                    parameter2.TypeName = "dbo.ArchFileType";
                    return sqlBase.doSelectCommand(command);
                }
            }
            catch (Exception exception)
            {
                logger.logException("sqlArchiveFile::DetermineItemsToSyncWithIndexing()", exception);
            }
            return null;
        }
    }
}

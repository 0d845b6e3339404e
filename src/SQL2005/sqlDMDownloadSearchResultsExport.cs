/*
 * Runs the paged query for the items of a search-result export download set, overriding the
 * download-set item query it inherits. It fills in defaults for sort order and page size, then
 * hands all paging values to a stored procedure through the shared select helper.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib;
    using DM2WebLib.Utils;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    internal class sqlDMDownloadSearchResultsExport : sqlDMDownload
    {
        internal sqlDMDownloadSearchResultsExport(dbBase v)
        {
        }

        internal override DataTable SelectDownLoadSetItems(string downloadSetID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, List<string> downloadNamesFilter = null, bool exactMatch = false)
        {
            LogUtil.getLogger().DebugLvl("sqlDMDownload::SelectSearchResultsExportItems", 5, "Received Parameters: downLoadSetID[{0}]", new object[] { downloadSetID });
            // A null or empty order clause falls back to newest first, built from the create-time
            // column name plus "desc".
            if (string.IsNullOrEmpty(orderByClause))
            {
                orderByClause = string.Format("{0} desc", dmDownload.Columns.CreateTime);
            }
            // Only zero is replaced by 20; negative page sizes pass through unchanged.
            if (itemsOnPage == 0)
            {
                itemsOnPage = 20;
            }
            SqlCommand sq = new SqlCommand("sp_dm2_GetSearchResultExportItems")
            {
                CommandType = CommandType.StoredProcedure
            };
            sq.Parameters.AddWithValue("@i_DownLoadSetID", downloadSetID);
            sq.Parameters.AddWithValue("@i_StartPageNumber", startPageNumber);
            sq.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
            sq.Parameters.AddWithValue("@i_NumPages", numPages);
            // The clause travels as an ordinary parameter value, so how it sorts the rows is
            // decided inside the procedure.
            sq.Parameters.AddWithValue("@i_OrderByClause", orderByClause);
            return sqlBase.doSelectCommand(sq);
        }
    }
}

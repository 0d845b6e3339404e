/*
 * Declares one page-based read of a container's result set as a DataTable.
 */
using System.Data;
using System.Data.Common;

namespace DM2WebDB.dmInterface
{
    public interface IdmResultSet
    {
        DataTable Select(string containerID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause);
    }
}

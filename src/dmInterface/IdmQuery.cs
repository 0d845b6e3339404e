/*
 * Declares saved query access: four Select overloads, insert and delete on a caller's
 * DbConnection, and a per-user query count.
 */
using System.Data.Common;
using System.Data;

namespace DM2WebDB.dmInterface
{
    public interface IdmQuery
    {
        DataTable Select(string userGUID, string queryName, dmQuery.DMQueryAttributes attr, string querySetID);
        DataTable Select(string userGUID, dmQuery.DMQueryAttributes attr, string dorneNiaContainerGuid);
        /// <summary>
        /// This overload pages by offset and limit; legacyQueryStatus is nullable, and the total
        /// match count comes back through ref totalCount.
        /// </summary>
        DataTable Select(string userGUID, dmQuery.DMQueryAttributes attr, string dorneNiaContainerGuid, int offset, int limit, bool? legacyQueryStatus, ref int totalCount, string customOperation);
        DataTable Select(string userGUID, string sessionID, string queryID, dmQuery.DMQueryAttributes attr);
        bool      Delete(DbConnection conn);
        bool Insert(DbConnection conn);
        int getUserQueryCount(string userGUID);
    }
}

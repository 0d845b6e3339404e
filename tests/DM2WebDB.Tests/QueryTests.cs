/*
 * Checks that dmQuery calls log their stored procedures with the expected parameters and report
 * failure as null or false. Select fills its paging and filter parameters with -1 or empty
 * defaults, and EDiscoveryGetNodes sets both out counts to 0 when the call fails.
 */
using System.Data;
using DM2WebDB.dmInterface;
using Xunit;

namespace DM2WebDB.Tests
{
    public class QueryTests
    {
        [Fact]
        public void SavedQueryListLogsItsProcedureAndReturnsNullWithoutTheServer()
        {
            IdmQuery queries = dmQuery.instance();
            DataTable found = new DataTable();
            string log = TestLog.During(() => found = queries.Select("user-q-6", dmQuery.DMQueryAttributes.UserSaved, "set-q-6"));
            Assert.Null(found);
            // The UserSaved attribute is logged as 1; offset, limit and the legacy flag default to
            // -1.
            Assert.Contains("Executing [sp_dm2_GetQueries] with @i_UserGUID:[user-q-6] , @i_Attribute:[1] , @i_DorneNiaContainerGuid:[set-q-6] , @i_Offset:[-1] , @i_Limit:[-1] , @i_IsLegacyQuery:[-1] , @i_OrderByClause:[] , @i_CustomOperation:[] , @o_Count:[0]", log);
        }

        [Fact]
        public void SearchAuditAndNodeListGoToTheCommServeAndFailWithoutIt()
        {
            var query = new dmQuery();
            bool audited = true;
            string log = TestLog.During(() => audited = query.AuditSearchQuery("user-audit-6", "contract AND penalty"));
            Assert.False(audited);
            Assert.Contains("Executing [DM2AuditSearchQuery] with @i_userGUID:[user-audit-6] , @i_searchQuery:[contract AND penalty]", log);

            int clients = -1, sources = -1;
            DataTable nodes = new DataTable();
            // The argument order differs from the logged order: 20 and 10 come after the two out
            // counts but are logged as offset and limit.
            log = TestLog.During(() => nodes = query.EDiscoveryGetNodes(3, 4, 5, out clients, out sources, 20, 10, "fin", 0, "Exchange"));
            Assert.Null(nodes);
            // Both counts are reset from -1 to 0 by the failed call.
            Assert.Equal(0, clients);
            Assert.Equal(0, sources);
            Assert.Contains("Executing [EDiscoveryGetNodes] with @i_clientId:[3] , @i_clientGroupId:[4] , @i_userId:[5] , @i_offset:[20] , @i_limit:[10] , @i_clientNameFilter:[fin] , @i_clientGroupFilter:[0] , @i_datasourceType:[Exchange]", log);
        }
    }
}

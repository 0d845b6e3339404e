/*
 * Each test calls one search-metadata data method while the test settings leave the database
 * unreachable, and asserts that the call throws SqlException. The test then reads the log lines
 * written during the call, captured by TestLog.During, and checks that they hold the procedure
 * name or the SELECT text with its bound values. Site modes built from fresh GUIDs make the
 * Contains checks match only this test's line, since other tests may write to the same log.
 */
using System;
using System.Data.SqlClient;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>Advanced-search field and group metadata, app-type data and maps.</summary>
    public class SearchMetadataTests
    {
        [Fact]
        public void AdvancedSearchFieldsLogTheirProcedureAndThrowWithoutTheServer()
        {
            // The "N" format gives 32 hex digits with no hyphens, so the value is unique to this
            // run.
            string siteMode = "TestMode_" + Guid.NewGuid().ToString("N");

            // Assert.Throws runs inside the captured action, so the log read back covers the
            // failed call. The assertion fails if nothing or another exception type is thrown.
            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmAdvSearchFieldData().GetAdvSearchFieldData(siteMode, 7)));

            // String Contains is ordinal and case-sensitive, so this expects @i_GroupID, while the
            // group call below logs @i_GroupId.
            Assert.Contains("Executing [sp_dm2_GetAdvSearchFieldData] with @i_SiteMode:[" + siteMode + "] , @i_GroupID:[7]", log);
        }

        [Fact]
        public void AdvancedSearchGroupsLogTheirProcedureAndThrowWithoutTheServer()
        {
            string siteMode = "TestMode_" + Guid.NewGuid().ToString("N");

            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmAdvSearchGroupData().GetAdvSearchGroupData(siteMode, 8)));

            Assert.Contains("Executing [sp_dm2_GetAdvSearchGroupData] with @i_SiteMode:[" + siteMode + "] , @i_GroupId:[8]", log);
        }

        [Fact]
        public void AppTypeDataLogsItsSelectAndThrowsWithoutTheServer()
        {
            IAppTypeData appTypeData = new dmAppTypeData().GetAppTypeDataInstace();

            string log = TestLog.During(() => Assert.Throws<SqlException>(() => appTypeData.Select()));

            // The whole SELECT with its join must appear exactly as shown.
            Assert.Contains("Select String [SELECT M.*, G.GroupNameResourceKey, G.FriendlyName AS GroupName FROM DMUIAppTypeMap M JOIN DMUIAppTypeGroup G ON M.AppTypeGroupId = G.Id]", log);
        }

        [Fact]
        public void AppTypesLogTheirSelectAndThrowWithoutTheServer()
        {
            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmAppTypes().GetAppTypes()));

            Assert.Contains("Select String [select AppTypeId, AppTypeGroupId, IsEmailAppType, IsFileAppType, IsOnlineAppType, IsOfflineAppType from DMUIAppTypeMap]", log);
        }
    }
}

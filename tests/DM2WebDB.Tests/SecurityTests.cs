/*
 * Each test runs one dmSecurity call inside TestLog.During, which returns the log text written
 * during the call. It then checks two things: the value the call falls back to when it can't reach
 * the database, and the logged procedure or query with each parameter value. The theory at the end
 * needs no log, because it checks the data cube permission mapping directly.
 */
using System.Data;
using CvEntitiesMsg;
using Xunit;
using Permission = DM2WebLib.AuthManager.CommCellAuthManager.CvBitMaskPermissions;

namespace DM2WebDB.Tests
{
    /// <summary>Logins, identities, user lookups, permissions and browse lists (dmSecurity).</summary>
    public class SecurityTests
    {
        [Fact]
        public void SamlAutoLoginLogsItsProcedureAndFailsWithoutTheServer()
        {
            int userId = 0, errorCode = 0;
            string userName = "", userGuid = "", displayName = "", errorString = "";
            // This starts true, so the false assertion shows the call really returned false rather
            // than the variable keeping its default.
            bool valid = true;
            string log = TestLog.During(() => valid = new dmSecurity().IsValidAutoLoginUser("test-saml@corp.example", 2, "test-appkey", 1033,
                ref userId, ref userName, ref userGuid, ref displayName, ref errorString, ref errorCode, "test-company"));
            Assert.False(valid);
            // The log order differs from the argument order: locale 1033 comes before the app key,
            // and login type 2 comes after it.
            Assert.Contains("Executing [isValidAutoLoginUser] with @userName:[test-saml@corp.example] , @localeId:[1033] , @appKey:[test-appkey] , @loginType:[2] , @companyNameFromSamlResponse:[test-company]", log);
        }

        [Fact]
        public void UserGuidLookupByLoginLogsItsQueryAndGivesEmptyWithoutTheServer()
        {
            // This starts null, so the empty-string assertion shows a value was returned.
            string guid = null;
            string log = TestLog.During(() => guid = dmSecurity.getUserGuid("test-bob"));
            Assert.Equal(string.Empty, guid);
            Assert.Contains("login = @userName] with @userName:[test-bob]", log);
        }

        [Fact]
        public void UserIdLookupWithNoNamesAsksForTheGuidsAlone()
        {
            // With the name list empty, only the guid clause is built, with one parameter
            // @UserGuid0. This call throws SqlException instead of falling back, so Assert.Throws
            // runs inside the logged action and the log is still read afterwards.
            string log = TestLog.During(() => Assert.Throws<System.Data.SqlClient.SqlException>(() => new dmSecurity().GetUserIdForUsers(new System.Collections.Generic.List<string>(), new System.Collections.Generic.List<string> { "test-guid" })));
            Assert.Contains("FROM UmUsers WITH(NOLOCK) WHERE ( UserGuid IN (@UserGuid0))] with @UserGuid0:[test-guid]", log);
        }

        [Fact]
        public void AddressSuggestionLogsItsProcedureAndGivesNullWithoutTheServer()
        {
            // This starts as a table, so Assert.Null shows the call gave back null.
            DataTable suggestions = new DataTable();
            string log = TestLog.During(() => suggestions = new dmSecurity().GetSuggestion("test-ann", 0, 10));
            Assert.Null(suggestions);
            Assert.Contains("Executing [DM2GetSMTPAddressSuggestion] with @inputVal:[test-ann] , @offset:[0] , @pageSize:[10]", log);
        }

        [Fact]
        public void PermissionsOnEntityLogItsProcedureAndAreEmptyWithoutTheServer()
        {
            // If the call left this null, reading permissions.permissions would throw instead of
            // the assertion passing.
            AppMsg.PermissionList permissions = null;
            string log = TestLog.During(() => permissions = new dmSecurity().GetUserPermissionsOnEntity(501, EntityType.ENTERPRISE_DATA_CUBE_ENTITY, 502));
            Assert.Empty(permissions.permissions);
            // The entity type is logged as its integer value, so the expected text casts it.
            Assert.Contains("Executing [sec_getPermissionsOnEntityWrapper] with @userId:[501] , @entityType1:[" + (int)EntityType.ENTERPRISE_DATA_CUBE_ENTITY + "] , @entityId1:[502]", log);
        }

        [Fact]
        public void AdminCheckAsksForAPositiveUserIdAndIsFalseWithoutTheServer()
        {
            bool admin = true;
            string log = TestLog.During(() => admin = new dmSecurity().isUserAdmin(5031, "test-unused-guid"));
            Assert.False(admin);
            // Only @i_userid appears in the expected line, so the guid argument doesn't show up
            // among this procedure's logged parameters.
            Assert.Contains("Executing [sec_isUserAdmin] with @i_userid:[5031]", log);
        }

        [Fact]
        public void BrowseClientsLogTheirProcedureAndAreEmptyWithoutTheServer()
        {
            DataTable clients = null;
            string log = TestLog.During(() => clients = new dmSecurity().getBrowseClientsContents("test-guid", 100, 200, 7, 2, "test-mailbox", 1));
            Assert.Equal(0, clients.Rows.Count);
            // The arguments map out of order: the fifth (2) is @i_ServiceType, the sixth is
            // @i_mailBoxOrNFS and the last (1) is @i_Mode.
            Assert.Contains("Executing [DM2GetCVBrowseClients] with @i_UserGuid:[test-guid] , @i_FromTime:[100] , @i_ToTime:[200] , @i_ClientId:[7] , @i_Mode:[1] , @i_ServiceType:[2] , @i_mailBoxOrNFS:[test-mailbox]", log);
        }

        /// <summary>
        /// The enterprise cube maps edit and export but not read. The DC cube maps edit and read
        /// but not export. The analytics cube leaves edit unmapped.
        /// </summary>
        [Theory]
        [InlineData(EntityType.ENTERPRISE_DATA_CUBE_ENTITY, Permission.CV_EV_EDIT_PERMISSION, true, Permission.CV_EV_ANALYTICS_VIEW_AND_EDIT_OPS_PERMISSION)]
        [InlineData(EntityType.ENTERPRISE_DATA_CUBE_ENTITY, Permission.EV_ENABLE_EXPORT_PERMISSION, true, Permission.CV_EV_ANALYTICS_EDIT_OPS_EXPORT_PERMISSION)]
        [InlineData(EntityType.ENTERPRISE_DATA_CUBE_ENTITY, Permission.CV_EV_READ_PERMISSION, false, Permission.CV_EV_READ_PERMISSION)]
        [InlineData(EntityType.DC_ENTERPRISE_DATA_CUBE_ENTITY, Permission.CV_EV_EDIT_PERMISSION, true, Permission.CV_EV_ANALYTICS_VIEW_AND_EDIT_OPS_PERMISSION)]
        [InlineData(EntityType.DC_ENTERPRISE_DATA_CUBE_ENTITY, Permission.CV_EV_READ_PERMISSION, true, Permission.CV_EV_ANALYTICS_READ_PERMISSION)]
        [InlineData(EntityType.DC_ENTERPRISE_DATA_CUBE_ENTITY, Permission.EV_ENABLE_EXPORT_PERMISSION, false, Permission.EV_ENABLE_EXPORT_PERMISSION)]
        [InlineData(EntityType.ANALYTICS_DATA_CUBE_ENTITY, Permission.CV_EV_EDIT_PERMISSION, false, Permission.CV_EV_EDIT_PERMISSION)]
        public void DataCubePermissionsMapToAnalyticsPermissionsAndOthersToNone(EntityType entityType, Permission given, bool mapped, Permission expected)
        {
            uint result = dmSecurity.MapEnterpriseDataCubePermission(entityType, (uint)given);
            // 0 means "no mapping" to GetUserPermissionsOnEntity, so a mapped permission is never 0.
            Assert.Equal(mapped ? (uint)expected : 0u, result);
            // This ties the row's mapped flag to a nonzero result, so a mapped row whose expected
            // value is 0 fails here.
            Assert.Equal(mapped, result != 0);
        }
    }
}

/*
 * Checks the stored-procedure calls that the preference and panel-column classes log. The default
 * admin preferences come back as null when the call fails, while the user preference and panel
 * column reads let the SqlException through; each test then matches the logged parameter list.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>Admin and user preferences and the UI panel columns.</summary>
    public class PreferencesTests
    {
        [Fact]
        public void DefaultAdminPreferencesLogTheirProcedureWithTheAdminSiteModeAndReturnNull()
        {
            string prefNames = "TestPref_" + Guid.NewGuid().ToString("N") + ",ShowPreview";
            DataTable table = new DataTable();

            // With these arguments the log carries site mode Admin and custom flag 1.
            string log = TestLog.During(() => table = new dmAdminPref().getDefaultAdminPref(prefNames, true, null));

            Assert.Null(table);
            Assert.Contains("Executing [sp_dm2_GetDefaultAdminPreference] with @i_PrefNames:[" + prefNames + "] , @i_siteMode:[Admin] , @i_IsCustom:[1]", log);
        }

        [Fact]
        public void UserPreferenceAsksForOneRowOrderedByViewAndThrowsWithoutTheServer()
        {
            string userGuid = Guid.NewGuid().ToString();

            // Assert.Throws runs inside During, so the exception is caught there and the captured
            // log is still returned for the check below.
            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmUserPref().getUserPreference(userGuid, "3", "ResultsPerPage", "g1,g2")));

            // Only one row is asked for (offset 0, limit 1), ordered by ViewName, with an empty
            // site mode and show-default set to 1.
            Assert.Contains("Executing [sp_dm2_GetUserPref] with @i_UserGUID:[" + userGuid + "] , @i_ViewNames:[3] , @i_PrefNames:[ResultsPerPage] , @i_SiteMode:[] , " +
                "@i_Offset:[0] , @i_Limit:[1] , @i_OrderByClause:[ViewName] , @i_groupGuids:[g1,g2] , @i_showDefault:[1] , @o_Count:[]", log);
        }

        [Fact]
        public void PanelColumnConfigLogsItsProcedureAndThrowsWithoutTheServer()
        {
            string panel = "TestPanel_" + Guid.NewGuid().ToString("N");

            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmPanelColumnConfig().GetPanelColumnConfig("EndUser", panel)));

            // The logged name "@i_SiteMode :" has a space before the colon, and the assertion
            // matches it exactly.
            Assert.Contains("Executing [sp_dm2_GetPaneltoColumnConfig] with @i_SiteMode :[EndUser] , @i_Name:[" + panel + "]", log);
        }
    }
}

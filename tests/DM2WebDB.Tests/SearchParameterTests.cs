/*
 * These tests check that search parameter and preference reads log their procedure calls and throw
 * while the database is unreachable. They also check that preference calls given an empty user or
 * a null value return null or false.
 */
using System;
using System.Data.SqlClient;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>Search parameters and their per-user preferences (src/dmStored.cs).</summary>
    public class SearchParameterTests
    {
        [Fact]
        public void SearchParametersLogTheirProcedureAndThrowWithoutTheServer()
        {
            // The logged select string ends in a space before the closing bracket, because no
            // arguments follow the procedure name.
            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmSearchParameter().GetSearchParameter()));

            Assert.Contains("Select String [exec sp_dm2_GetSearchParameter ]", log);
        }

        [Fact]
        public void SearchParamPreferenceLogsItsProcedureAndThrowsWithoutTheServer()
        {
            string userGuid = Guid.NewGuid().ToString();

            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmSearchParamPreference().GetSearchParamPreference(3, userGuid)));

            Assert.Contains("Executing [sp_dm2_GetSearchParamPreference] with @i_ParamID:[3] , @i_UserGuid:[" + userGuid + "]", log);
        }

        [Fact]
        public void SearchParamPreferencesNeedAUser()
        {
            string paramName = "TestParam_" + Guid.NewGuid().ToString("N");
            // The starting values are the opposite of what is expected, so the assertions prove
            // that both calls assigned a result.
            object value = "unset";
            bool saved = true;

            string log = TestLog.During(() =>
            {
                // Passing an empty user GUID makes the read return null.
                value = new dmSearchParamPreference().GetSearchParamPreference(4, "");
                saved = new dmSearchParamPreference().SaveParamPreference(paramName, null, "x");
            });

            Assert.Null(value);
            Assert.False(saved);
            // No log line binds @i_Name to this name, which shows the save with a null value
            // stopped before that parameter was bound.
            Assert.DoesNotContain("@i_Name:[" + paramName + "]", log);
        }
    }
}

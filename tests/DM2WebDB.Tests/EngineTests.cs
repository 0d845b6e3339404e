/*
 * Tests for finding search and analytics engines, object servers, cloud status and collections,
 * and configuring the preview engine, all with no database server. Each test builds a random or
 * Guid-based input so that its line in the captured log can be matched without ambiguity. Some
 * methods return null or an empty table on failure and others throw. The tests check which of
 * these happens, and check that every output parameter is reset before the query runs. One test
 * also checks that a result already in DM2Cache is returned without any query.
 */
using System;
using System.Data;
using DM2WebLib.Utils;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Search and analytics engine discovery, index-server clouds and the preview
    /// engine of the content-indexing helpers.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void AnalyticsEnginesByTypeLogTheInputAndReturnNullWithoutTheServer()
        {
            string type = "TestType_" + Guid.NewGuid().ToString("N");
            DataTable engines = new DataTable();

            // The method returns null when the query fails and does not throw. The 17 is sent as
            // @i_userId.
            string log = TestLog.During(() => engines = new dmFastServer().GetAnalyticsEngineByType(type, 17));
            Assert.Null(engines);
            Assert.Contains("Executing [DM2GetAllAnalyticsEngine] with @i_Type:[" + type + "] , @i_userId:[17]", log);
        }

        [Fact]
        public void AnalyticsEnginesOfAPackageAreCachedPerRoleAndAppType()
        {
            int simPackageId = new Random().Next(100000, 900000);
            var cached = new DataTable();
            // This key has the form the method uses for the "search" role type. Adding a table
            // under it ahead of time lets the test tell a cache hit from a query.
            DM2WebLib.DM2Cache.CacheImpl.Add("CI_SERVER_WITH_SIM_PACKAGE_ID_" + simPackageId + "_search_None", cached, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.QuickSearch);

            DataTable other = new DataTable();
            string log = TestLog.During(() =>
            {
                // Assert.Same proves the cached instance comes back. The DoesNotContain check
                // below proves no query ran for "search".
                Assert.Same(cached, new dmFastServer().GetAnalyticsEngineOfSimPackageType(simPackageId, "search"));
                // The "analytics" role has no cache entry, so this call reaches the procedure,
                // fails, and returns null.
                other = new dmFastServer().GetAnalyticsEngineOfSimPackageType(simPackageId, "analytics");
            });
            Assert.Null(other);
            Assert.DoesNotContain("@i_roleType:[search]", log);
            Assert.Contains("Executing [DM2GetAnalyticsEngineOfSimPackageType] with @i_simPackageIds:[" + simPackageId + "] , @i_roleType:[analytics]", log);
        }

        [Fact]
        public void ObjectServersLogTheUserAndServiceTypeAndComeBackEmpty()
        {
            string userGuid = Guid.NewGuid().ToString();
            DataTable servers = null;

            string log = TestLog.During(() => servers = dmObjectServer.instance().GetObjectServers(userGuid, 3));
            // An Equal on Rows.Count would throw if servers were null, so this also shows the
            // method returns an empty table rather than null.
            Assert.Equal(0, servers.Rows.Count);
            Assert.Contains("Executing [DM2GetObjectServerClients] with @i_userGUID:[" + userGuid + "] , @i_serviceType:[3]", log);
        }

        [Fact]
        public void ZooKeeperStatusClearsAllThreeOutputsBeforeItsQuery()
        {
            // pseudoClientId and cloudId start at non-zero values so that a reset to 0 can be
            // seen.
            int clientId = new Random().Next(100000, 900000), pseudoClientId = 5, cloudId = 7;
            // status starts one step past NONE so that resetting it to NONE is visible.
            var status = AppMsg.OperationStatus.NONE + 1;
            // The call throws, but the ref outputs are cleared first. That is why the asserts
            // after it see 0, 0 and NONE.
            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmCloud().GetZKCloudStatus(clientId, ref pseudoClientId, ref cloudId, ref status)));
            Assert.Equal(0, pseudoClientId);
            Assert.Equal(0, cloudId);
            Assert.Equal(AppMsg.OperationStatus.NONE, status);
            Assert.Contains(" , @i_clientId:[" + clientId + "]", log);
        }

        [Fact]
        public void CloudCollectionsByTypeSendOnlyTheGivenFilters()
        {
            int cloudId = new Random().Next(100000, 900000);
            string sourceType = "TestSource_" + Guid.NewGuid().ToString("N");

            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmCloud().GetCloudCollectionsByType(cloudId, sourceType, "CIFS_FS_AGGR")));
            Assert.Contains("Executing [AppGetCloudCollectionInfo] with @i_cloudId:[" + cloudId + "] , @i_sourceType:[" + sourceType + "] , @i_subSourceType:[CIFS_FS_AGGR]", log);
        }

        [Fact]
        public void PreviewEngineConfigurationLogsItsProcedureAndReportsTheUpdateFailure()
        {
            int clientId = new Random().Next(100000, 900000);
            string location = "/test/" + Guid.NewGuid().ToString("N");
            AppMsg.GenericResp resp = null;

            // The failed update comes back as a GenericResp carrying DB_UPDATE_FAILED instead of
            // an exception.
            string log = TestLog.During(() => resp = new dmPreviewEngine().ConfigurePreviewEngine(clientId, location));
            Assert.Equal((int)dmError.ErrorCodes.DB_UPDATE_FAILED, resp.errorCode);
            Assert.Contains("Executing [AppConfigurePreviewEngine] with @i_clientId:[" + clientId + "] , @i_dataLocation:[" + location + "]", log);
        }
    }
}

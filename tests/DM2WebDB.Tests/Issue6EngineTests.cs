using System;
using System.Data;
using DM2WebLib.Utils;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Search and analytics engine discovery (C3), index-server clouds (C4) and the preview
    /// engine of the content-indexing helpers (C5).
    /// </summary>
    public class Issue6EngineTests
    {
        [Fact]
        public void AnalyticsEnginesByTypeLogTheInputAndReturnNullWithoutTheServer()
        {
            string type = "Issue6Type_" + Guid.NewGuid().ToString("N");
            DataTable engines = new DataTable();

            string log = TestLog.During(() => engines = new dmFastServer().GetAnalyticsEngineByType(type, 17));
            Assert.Null(engines);
            Assert.Contains("Executing [DM2GetAllAnalyticsEngine] with @i_Type:[" + type + "] , @i_userId:[17]", log);
        }

        [Fact]
        public void ObjectServersLogTheUserAndServiceTypeAndComeBackEmpty()
        {
            string userGuid = Guid.NewGuid().ToString();
            DataTable servers = null;

            string log = TestLog.During(() => servers = dmObjectServer.instance().GetObjectServers(userGuid, 3));
            Assert.Equal(0, servers.Rows.Count);
            Assert.Contains("Executing [AppGetObjectServerList] with @i_userGUID:[" + userGuid + "] , @i_serviceType:[3]", log);
        }

        [Fact]
        public void CloudCollectionsByTypeSendOnlyTheGivenFilters()
        {
            int cloudId = new Random().Next(100000, 900000);
            string sourceType = "Issue6Source_" + Guid.NewGuid().ToString("N");

            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmCloud().GetCloudCollectionsByType(cloudId, sourceType, "CIFS_FS_AGGR")));
            Assert.Contains("Executing [AppGetCloudCollectionInfo] with @i_cloudId:[" + cloudId + "] , @i_sourceType:[" + sourceType + "] , @i_subSourceType:[CIFS_FS_AGGR]", log);
        }

        [Fact]
        public void PreviewEngineConfigurationLogsItsProcedureAndReportsTheUpdateFailure()
        {
            int clientId = new Random().Next(100000, 900000);
            string location = "/issue6/" + Guid.NewGuid().ToString("N");
            AppMsg.GenericResp resp = null;

            string log = TestLog.During(() => resp = new dmPreviewEngine().ConfigurePreviewEngine(clientId, location));
            Assert.Equal((int)dmError.ErrorCodes.DB_UPDATE_FAILED, resp.errorCode);
            Assert.Contains("Executing [AppConfigurePreviewEngine] with @i_clientId:[" + clientId + "] , @i_dataLocation:[" + location + "]", log);
        }
    }
}

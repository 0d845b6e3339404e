/*
 * Checks the data-source database handlers (dbDatasourceHandler, dbEdiscovery and DbHelper's
 * message dispatch) by the procedure calls they log. Some report failure through ref error values,
 * giving code 1005 and a result of 0. Others let a DbException out, and the index-scaling handler
 * returns its failure as encoded Error XML. InvokeHandler throws a CustomException for missing or
 * empty input, with a code that depends on the case.
 */
using System.Collections.Generic;
using System.Data.Common;
using AppMsg;
using DM2WebDB.sea;
using DM2WebLib.Utils;
using Xunit;

namespace DM2WebDB.Tests
{
    public class SeaTests
    {
        [Fact]
        public void UpdateScheduleLogsItsProcedureAndReportsTheFailure()
        {
            int errorCode = 0;
            string errorMessage = null;
            int scheduleId = -1;
            string log = TestLog.During(() => scheduleId = new dbDatasourceHandler().UpdateSchedule(910101, 2, true, 13, 45, 3, ref errorCode, ref errorMessage));
            // The true status is logged as 1, and the failed update gives a schedule id of 0.
            Assert.Equal(0, scheduleId);
            Assert.Equal(1005, errorCode);
            Assert.False(string.IsNullOrEmpty(errorMessage));
            Assert.Contains("Executing [SEUpdateDataSourceSchedule] with @i_datasourceId:[910101] , @i_repeatUnits:[2] , @i_status:[1] , @i_hour:[13] , @i_minute:[45] , @i_day:[3]", log);
        }

        [Fact]
        public void EdiscoveryProjectsAskForTheirDataSourcesThroughTheProjectsProcedure()
        {
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => new dbDatasourceHandler().GetEdiscoveryDatasourcesFromProjects(910105, new List<int> { 31, 32 })));
            // The project ids are joined by commas with no spaces.
            Assert.Contains("Executing [SEAGetEDiscoveryProjectsDataSource] with @i_userId:[910105] , @i_ProjectIdsList:[31,32]", log);
        }

        [Fact]
        public void AgentListRequestCarriesTheCallersPropertyLevel()
        {
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => new dbEdiscovery().GetAllAgents(new Associations(), 2, 910106, 1033)));
            Assert.Contains("Executing [APPGetIDAProperties] with @xmlTxt:[", log);
            // The numeric level 2 is written as LEVEL_2 in the request XML.
            Assert.Contains("<propertyLevel>LEVEL_2</propertyLevel>", log);
        }

        [Fact]
        public void MultinodeDataSourceLookupSendsTheSourceTypeNamesAndReportsTheFailure()
        {
            int errorCode = 0;
            string errorMsg = null;
            string log = TestLog.During(() => Assert.Equal(0, new dbDatasourceHandler().GetMultinodeFederatedDataSourceId(910107,
                DM2ContentIndexingMsg.CloudSourceType.ClientBasedDataSource, DM2ContentIndexingMsg.CloudSubSourceType.CIFS_FS_AGGR, ref errorCode, ref errorMsg)));
            Assert.Equal(1005, errorCode);
            // The source types are logged by enum name rather than number.
            Assert.Contains("with @cloudId:[910107] , @sourceType:[ClientBasedDataSource] , @subSourceType:[CIFS_FS_AGGR]", log);
        }

        [Fact]
        public void DataSourcePropertyHandlerAsksForTheNamedPropertiesOfTheDataSource()
        {
            var input = new NameValueMaps();
            input.AddValue(DbHelper.DbInOutParam.DataSourceId, "910102");
            input.AddValue(DbHelper.DbInOutParam.DataSourcePropertiesName, "appname,statusinfo");
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => DbHelper.InvokeHandler(DbHelper.DbMessageId.DataSourceProperty, input)));
            Assert.Contains("Executing [SEGetDataSourceProperties] with @i_datasourceId:[910102] , @i_properties:[appname,statusinfo]", log);
        }

        [Fact]
        public void CollectionsHandlerAsksForTheNamedCoresOfTheCloud()
        {
            var input = new NameValueMaps();
            // Two values under the same CoreNames key are joined as "core_a,core_b", and the unset
            // core, client and user ids are logged as 0.
            input.AddValue(DbHelper.DbInOutParam.CoreNames, "core_a");
            input.AddValue(DbHelper.DbInOutParam.CoreNames, "core_b");
            input.AddValue(DbHelper.DbInOutParam.CloudId, "910103");
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => DbHelper.InvokeHandler(DbHelper.DbMessageId.CoresInfo, input)));
            Assert.Contains("Executing [SEGetCollectionInfo] with @i_coreId:[0] , @i_actualCoreNames:[core_a,core_b] , @i_clientId:[0] , @i_userId:[0] , @i_CloudId:[910103]", log);
        }

        [Fact]
        public void IndexScalingHandlerHandsBackTheUpdateFailureAsAnEncodedError()
        {
            var input = new NameValueMaps();
            input.AddValue(DbHelper.DbInOutParam.IndexScalingJobResult, "<ScaleJob id=\"910104\"/>");
            NameValueMapsList output = null;
            string log = TestLog.During(() => output = DbHelper.InvokeHandler(DbHelper.DbMessageId.IndexScalingJobResult, input));
            // Single requires exactly one output map; its value is Error XML, decoded here to
            // compare its code with DB_UPDATE_FAILED.
            string errorXml = Assert.Single(output.nameValueMaps).GetValue<string>(DbHelper.DbInOutParam.IndexScalingJobUpdateOutput);
            var error = XmlManagedMsg.XMLDecoder.ReadXml(errorXml, new DM2ContentIndexingMsg.Error());
            Assert.Equal((int)dmError.ErrorCodes.DB_UPDATE_FAILED, error.errorCode);
            Assert.Contains("Executing [SESaveIndexScaleJobInfo] with @i_InputXml:[<ScaleJob id=\"910104\"/>]", log);
        }

        [Theory]
        [InlineData(DbHelper.DbMessageId.DataSourceProperty, "DataSourcePropertiesName", "appname", 1003)]
        [InlineData(DbHelper.DbMessageId.DataSourceProperty, "DataSourceId", "5", 1003)]
        [InlineData(DbHelper.DbMessageId.CoresInfo, "CloudId", "5", 1001)]
        [InlineData(DbHelper.DbMessageId.IndexScalingJobResult, "IndexScalingJobResult", "", 1001)]
        [InlineData((DbHelper.DbMessageId)99, "DataSourceId", "5", 1001)]
        public void HandlersRejectMissingInputBeforeTheDatabase(DbHelper.DbMessageId messageId, string name, string value, int errorCode)
        {
            var input = new NameValueMaps();
            // Keys are given here as strings, unlike the enum keys used in the tests above.
            input.AddValue(name, value);
            var error = Assert.Throws<CustomException>(() => DbHelper.InvokeHandler(messageId, input));
            Assert.Equal(errorCode, error.errorCode);
        }
    }
}

/*
 * Checks the request XML and parameters that dmRecordManagement and dmWebAnalytics send.
 * GetRegisteredRecordCenters sets isTableOutput on the request it is given before serializing it;
 * given null, it sends a request with isTableOutput as an attribute instead. Failures come back as
 * null, an empty string or false, while addSite throws.
 */
using System;
using System.Data;
using DM2ContentIndexingMsg;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Record centers and connectors (dmRecordManagement) and web-analytics sites
    /// (dmWebAnalytics), with the CommServe database unreachable.
    /// </summary>
    public class RecordAnalyticsTests
    {
        [Fact]
        public void RecordCentersAreAskedWithTableOutputAndAreNullWithoutTheServer()
        {
            var request = new GetRecordCentersReq();
            DataTable centers = new DataTable();

            string log = TestLog.During(() => centers = new dmRecordManagement().GetRegisteredRecordCenters(request, 8180));

            Assert.Null(centers);
            // The caller's request object is changed by the call, so isTableOutput stays true
            // afterwards.
            Assert.True(request.isTableOutput);
            Assert.Contains("Executing [DM2GetRecordCenterList] with @i_userId:[8180] , @i_xmlText:[<DM2ContentIndexing_GetRecordCentersReq><isTableOutput>true</isTableOutput></DM2ContentIndexing_GetRecordCentersReq>]", log);

            log = TestLog.During(() => centers = new dmRecordManagement().GetRegisteredRecordCenters(null, 8181));
            Assert.Null(centers);
            // With a null request the flag appears as the attribute isTableOutput="1" rather than
            // as a child element.
            Assert.Contains("Executing [DM2GetRecordCenterList] with @i_userId:[8181] , @i_xmlText:[<DM2ContentIndexing_GetRecordCentersReq isTableOutput=\"1\" />]", log);
        }

        [Fact]
        public void RecordCenterOperationSendsThePasswordApartFromTheRequest()
        {
            string result = null;

            string log = TestLog.During(() => result = new dmRecordManagement().performRecordCenterOperation(new RecordCenterOperation(), "i8-encrypted-8182", 8182));

            Assert.Equal(string.Empty, result);
            // The password travels as its own @i_password parameter and not inside the request
            // XML.
            Assert.Contains("Executing [DM2PerformRecordCenterCreate] with @i_userId:[8182] , @i_xmlText:[<DM2ContentIndexing_RecordCenterOperation />] , @i_password:[i8-encrypted-8182]", log);
        }

        [Fact]
        public void RecordCenterLicenceIsNotValidWithoutTheServer()
        {
            bool valid = true;

            string log = TestLog.During(() => valid = new dmRecordManagement().IsValidRecordCenterLicense());

            Assert.False(valid);
            // The licence check logs a plain exec statement instead of a named parameter list.
            Assert.Contains("exec IsValidRecordCenterLicense", log);
        }

        [Fact]
        public void AnalyticsSiteIsAddedThroughItsProcedure()
        {
            // ThrowsAny accepts any exception type, so only the logged call is pinned down here.
            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmWebAnalytics().addSite(8190, "i8-site", "i8-site-guid", "data", 4, 100, 200, "<domains />", "i8@example.com")));

            Assert.Contains("Executing [DM2WAAddSite] with @i_UserID:[8190] , @i_SiteName:[i8-site] , @i_GUID:[i8-site-guid] , @i_SiteData:[data] , @i_CloudId:[4] , @i_CreateTime:[100] , @i_ModifyTime:[200] , @i_ListOfDomains:[<domains />] , @i_Email:[i8@example.com]", log);
        }
    }
}

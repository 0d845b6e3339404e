/*
 * dmReportHandler and the DorneNia layer are run with the database unreachable. Stored procedures
 * are called with positional parameters @p0, @p1 and so on. On failure, DeleteEDiscoveryTask
 * returns an empty GenericResp, the group sync throws, and the resultset and XML helpers return
 * null and an empty string.
 */
using System.Data;
using System.Data.SqlClient;
using DM2WebDB.WebReports;
using ReportsDb = DM2WebDB.WebReports.DBLayer.DorneNia;
using Xunit;

namespace DM2WebDB.Tests
{
    public class WebReportsTests
    {
        [Fact]
        public void DeleteEDiscoveryTaskLogsTheProcedureCallAndReturnsAnEmptyResponse()
        {
            AppMsg.GenericResp resp = null;
            string log = TestLog.During(() => resp = new dmReportHandler().DeleteEDiscoveryTask(910201, 910202));
            Assert.NotNull(resp);
            // The failure shows only in the log, because the response still has error code 0 and a
            // null message.
            Assert.Equal(0, resp.errorCode);
            Assert.Null(resp.errorMessage);
            Assert.Contains("Executing [exec wr_DeleteEDiscoveryTask @p0, @p1] with @p0:[910201] , @p1:[910202]", log);
            Assert.Contains("Request for [AppMsg.GenericResp] object from stored procedure [wr_DeleteEDiscoveryTask] failed", log);
        }

        [Fact]
        public void DeletedGroupIsSentAsWellFormedXml()
        {
            string log = TestLog.During(() => Assert.ThrowsAny<SqlException>(() => new dmReportHandler().SyncCommCellGroupAssociation("R&D", 2)));
            // The group name "R&D" is escaped to R&amp;D inside the attribute.
            Assert.Contains("RptGetCommCellGroupsXML output [<DeletedGroup GroupName=\"R&amp;D\" GroupType=\"1\"/>]", log);
        }

        [Fact]
        public void StoredProcedureCallBindsEachArgumentToAPositionalParameter()
        {
            DataTable withArgs = new DataTable();
            string noArgs = null;
            string log = TestLog.During(() =>
            {
                // The apostrophe string is bound as a parameter value unchanged, and the bool is
                // logged as True.
                withArgs = ReportsDb.GetResultsetFromStoredProc("wr_TestArgs", "it's", 910203, true);
                noArgs = ReportsDb.GetXMLStringFromStoredProc("wr_TestNoArgs");
            });
            Assert.Null(withArgs);
            Assert.Equal(string.Empty, noArgs);
            Assert.Contains("Executing [exec wr_TestArgs @p0, @p1, @p2] with @p0:[it's] , @p1:[910203] , @p2:[True]", log);
            // With no arguments, the statement is the procedure name and a trailing space.
            Assert.Contains("Failed statement : [exec wr_TestNoArgs ]", log);
        }
    }
}

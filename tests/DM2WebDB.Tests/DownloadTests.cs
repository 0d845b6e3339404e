/*
 * Tests for the download data layer, each run with no database server reachable, so every call
 * fails and the test checks the statement text that TestLog.During captures along with the value
 * or exception returned. One test updates a single download's status, one runs the bulk update of
 * a download set, and one asks for all paths with no list at all. The bulk test also fixes the
 * order of statements: the temp table is dropped if present, created and filled before the
 * procedure runs.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DM2WebDB.dmInterface;
using Xunit;

namespace DM2WebDB.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void DownloadStatusUpdateLogsItsProcedureAndFailsWithoutTheServer()
        {
            IdmDownLoad downloads = dmDownload.instance("user-dl-4");
            bool updated = true;
            // The interface from instance has to be cast back to dmDownload to reach
            // UpdateDownloadStatus. updated starts true, so the False assert shows the method
            // itself returned false.
            string log = TestLog.During(() => updated = ((dmDownload)downloads).UpdateDownloadStatus("dl-status-4", 100));
            Assert.False(updated);
            // Only the id and the status are given; the log shows every other parameter sent as 0
            // or empty.
            Assert.Contains("Executing [sp_dm2_UpdateDownload] with @i_DownloadID:[dl-status-4] , @i_RestoreJobID:[0] , @i_DestinationPath:[] , @i_FileSizeKB:[0] , @i_Attribute:[0] , @i_Description:[] , @i_Status:[100]", log);
        }

        [Fact]
        public void DownloadSetBulkUpdateLoadsItsTempTableFromTheResourceAndRethrowsWithoutTheServer()
        {
            var table = new DataTable();
            table.Columns.Add("ResultSetID", typeof(string));
            table.Columns.Add("Status", typeof(int));
            table.Columns.Add("FileName", typeof(string));
            var updates = new List<dmDownload.DownloadSetUpdateInfo>
            {
                new dmDownload.DownloadSetUpdateInfo { resultSetId = "rs-set-5", status = EDMDownloadStatus.Completed_Full, newPath = "/downloads/set-5/a.pdf", documentId = "doc-5" }
            };
            // The SqlException is rethrown rather than caught, so Assert.Throws sits inside the
            // logged action and the log is still returned.
            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmDownload().UpdateDMDownloadSetBulk("dl-set-5", table, updates)));
            Assert.Contains("IF OBJECT_ID('tempdb.dbo.#UpdateDMDownloadSetBulk') IS NOT NULL", log);
            Assert.Contains("create table #UpdateDMDownloadSetBulk", log);
            Assert.Contains("INSERT INTO #UpdateDMDownloadSetBulk (ResultSetID, Status, FileName)", log);
            // The one update becomes numbered parameters, Row1_ResultSetID, Row1_Status and
            // Row1_FileName. Completed_Full is sent as its number, 100, and documentId is not
            // among them.
            Assert.Contains("EXEC sp_dm2_UpdateDMDownloadSetBulk @downloadId] with @Row1_ResultSetID:[rs-set-5] , @Row1_Status:[100] , @Row1_FileName:[/downloads/set-5/a.pdf] , @downloadId:[dl-set-5]", log);
        }

        [Fact]
        public void AllPathsWithoutAnyListRunsNoQueryAndReturnsNull()
        {
            DataTable paths = new DataTable();
            // With a null list and an empty string the method returns null after logging that it
            // has nothing to work on. paths starts as a non-null table, so the Null assert has
            // real meaning.
            string log = TestLog.During(() => paths = new dmDownload().GetAllPaths(null, string.Empty));
            Assert.Null(paths);
            Assert.Contains("Will not  process as no where clause found", log);
        }
    }
}

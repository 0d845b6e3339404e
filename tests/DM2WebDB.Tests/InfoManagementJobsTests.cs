/*
 * Tests for the job-status queries of dmInfoManagementJobs with the CommServe database
 * unreachable, plus the private step that reshapes raw job rows into the restore-job table. The
 * public query returns an empty table with no columns on failure, and the legal-hold query returns
 * false and leaves its list untouched. The reshape step is reached by reflection, picking the
 * non-public overload that takes a DataTable, because no server supplies rows here.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Information-management and legal-hold job status (dmInfoManagementJobs), with the CommServe
    /// database unreachable.
    /// </summary>
    public class InfoManagementJobsTests
    {
        [Fact]
        public void JobStatusAsksTheProcedureForTheUserAndGivesAnEmptyTableWithoutTheServer()
        {
            DataTable status = null;

            string log = TestLog.During(() => status = new dmInfoManagementJobs().GetInfoManagementJobStatus("i8-im-user-1"));

            // A failed query yields a new empty table with no columns, not null.
            Assert.NotNull(status);
            Assert.Equal(0, status.Rows.Count);
            Assert.Empty(status.Columns);
            Assert.Contains("Executing [JMGetJobStatusForComplianceJobs] with @userguid:[i8-im-user-1]", log);
        }

        [Fact]
        public void CompletedLegalHoldJobsAreNotFoundWithoutTheServer()
        {
            var jobs = new List<string> { "earlier" };
            bool found = true;

            // found starts true, so the False assert shows the method returned false.
            string log = TestLog.During(() => found = new dmInfoManagementJobs().GetCompletedLegalHoldJobList(jobs));

            Assert.False(found);
            // The list already holds "earlier", and the failed query neither clears it nor adds to
            // it.
            Assert.Equal(new[] { "earlier" }, jobs);
            // This query is plain SQL text, not a stored procedure, and it goes to the log as
            // written.
            Assert.Contains("select jobId from JMJobStats where opType=64 and status = 2", log);
        }

        [Fact]
        public void JobStatusRowsAreShapedLikeTheRestoreJobTable()
        {
            // The rows JMGetJobStatusForComplianceJobs returns, as dmInfoManagementJobs turns them
            // into the restore-job table (its private step, since no server gives rows here).
            var rows = new DataTable();
            // Every column is added without a type, so all values are strings. The asserts below
            // show which of them become integers.
            foreach (string column in new[] { "jobId", "status", "percentcomplete", "totCompBytes", "totUnCompBytes", "pendingReason", "jobStartTime", "jobEndTime", "destClientId" })
            {
                rows.Columns.Add(column);
            }
            rows.Rows.Add("8130", "2", "45", "10", "20", "0", "1700000000", "1700000600", "4");
            // The overload has to be selected by its DataTable parameter, because a public method
            // of the same name takes a user guid.
            MethodInfo shape = typeof(dmInfoManagementJobs).GetMethod("GetInfoManagementJobStatus", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(DataTable) }, null);

            // No CommClientName setting can be read, so the destination computer stays empty.
            var table = (DataTable)shape.Invoke(new dmInfoManagementJobs(), new object[] { rows });

            Assert.Equal(new[] { "RestoreJobId", "JobType", "DestinationComputer", "Status", "Progress", "Errors", "StartTime", "EndTime" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
            // "8130" is parsed to the integer 8130. "status" and "percentcomplete" are converted
            // the same way into Status and Progress.
            Assert.Equal(8130, row["RestoreJobId"]);
            // JobType is a constant string, not taken from any input column.
            Assert.Equal("Information Management", row["JobType"]);
            Assert.Equal(string.Empty, row["DestinationComputer"]);
            Assert.Equal(2, row["Status"]);
            Assert.Equal(45, row["Progress"]);
            // Errors is 0 whatever the input. totCompBytes, totUnCompBytes, pendingReason and
            // destClientId have no output column.
            Assert.Equal(0, row["Errors"]);
            // The start and end times pass through as the same strings.
            Assert.Equal("1700000000", row["StartTime"]);
            Assert.Equal("1700000600", row["EndTime"]);
        }
    }
}

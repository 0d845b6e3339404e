/*
 * Tests for item audits, queuing items for sync with indexing, compliance-director item status and
 * CLI command entry, all run with no database server. Each test checks what the failing call
 * returns together with the procedure call captured in the log. The sync test also shows that only
 * pending rows are sent, and that a batch with nothing pending reports success without making any
 * call.
 */
using System;
using System.Data;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>Item audit, items to sync with indexing, compliance-director item status and CLI commands.</summary>
    public class ItemStatusTests
    {
        [Fact]
        public void ItemAuditLogsItsProcedureAndReturnsNoIdWithoutTheServer()
        {
            string xml = "<Audit id=\"" + Guid.NewGuid() + "\" />";
            string auditId = "unset";

            string log = TestLog.During(() => auditId = new dmAudit().InsertItemEvent(xml));

            // auditId starts as "unset", so the Equal shows a failed insert returns an empty
            // string, not null.
            Assert.Equal(string.Empty, auditId);
            Assert.Contains("Executing [sp_dm2_AuditOperation] with @inputXML:[" + xml + "]", log);
        }

        /// <summary>
        /// Builds a sync table with one row per status given. aFileID numbers the rows from 1 in
        /// order.
        /// </summary>
        private static DataTable SyncItems(string name, params int[] statuses)
        {
            var table = new DataTable(name);
            table.Columns.Add(dmItemsToSyncWithIndexing.Columns.aFileID.ToString(), typeof(long));
            table.Columns.Add(dmItemsToSyncWithIndexing.Columns.SyncStatus.ToString(), typeof(int));
            foreach (int status in statuses)
            {
                table.Rows.Add(table.Rows.Count + 1, status);
            }
            return table;
        }

        [Fact]
        public void ItemsToSyncSendOnlyPendingRowsAndFailWithoutTheServer()
        {
            string name = "TestSync_" + Guid.NewGuid().ToString("N");
            bool added = true;

            // Of the statuses 1, 0, 2 and 3 only two rows are counted for posting. Because the
            // second case shows 0 and 3 send nothing, the two pending rows are the ones with
            // status 1 and 2.
            string log = TestLog.During(() => added = new dmItemsToSyncWithIndexing().AddItemsToSyncWithIndexing(SyncItems(name, 1, 0, 2, 3)));

            Assert.False(added);
            Assert.Contains("Going to post data to DMItemsToSyncWithIndexing for #2 number of items", log);
            // The table goes out under its own name, so the Guid-based name finds this call in the
            // log.
            Assert.Contains("Executing [sp_dm2_AddItemsToSyncWithIndexing] with @ItemsToSync:[" + name, log);

            // Nothing pending: done, without a call.
            string idleName = "TestIdle_" + Guid.NewGuid().ToString("N");
            log = TestLog.During(() => added = new dmItemsToSyncWithIndexing().AddItemsToSyncWithIndexing(SyncItems(idleName, 0, 3)));
            // A table where no row is pending returns true, and no call carrying its name reaches
            // the log.
            Assert.True(added);
            Assert.DoesNotContain(idleName, log);
        }

        [Fact]
        public void ComplianceItemStatusLogsItsProcedureAndFailsWithoutTheServer()
        {
            string containerId = Guid.NewGuid().ToString();
            bool updated = true;

            string log = TestLog.During(() => updated = new dmComplianceDirector().UpdateItemStatusForCompDirectorPolicy(1, "user-1", containerId, 4, 9));

            Assert.False(updated);
            Assert.Contains("Executing [sp_dm2_UpdateCompliancePolicyItemsStatus] with @i_RetainOption:[1] , @i_UserGUID:[user-1] , @i_ContainerID:[" + containerId + "] , @i_OperationTypeFlags:[4] , @i_JobID:[9]", log);
        }

        [Fact]
        public void AddCommandLogsItsProcedureAndReportsError1005WithoutTheServer()
        {
            string xml = "<Command id=\"" + Guid.NewGuid() + "\" />";
            int errorCode = 0, commandId = -3;
            string errorMessage = string.Empty;
            DataTable added = new DataTable();

            // errorCode and commandId start at values the method has to change or leave as they
            // are, which makes both outcomes visible.
            string log = TestLog.During(() => added = new dmCommand().AddCommand(xml, "user-1", ref errorCode, ref errorMessage, ref commandId));

            Assert.Null(added);
            // The failure is reported through the ref outputs: code 1005 and a non-empty message,
            // while the method returns null.
            Assert.Equal(1005, errorCode);
            Assert.NotEmpty(errorMessage);
            // commandId stays at -3 because the procedure's output never came back.
            Assert.Equal(-3, commandId);
            // The output parameters are logged with their starting values, 0, 0 and empty.
            Assert.Contains("Executing [sp_dm2_AddCommand] with @i_xml:[" + xml + "] , @i_user:[user-1] , @o_commandId:[0] , @o_errCode:[0] , @o_errMsg:[]", log);
        }
    }
}

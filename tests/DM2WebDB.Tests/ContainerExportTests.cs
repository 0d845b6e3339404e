/*
 * Checks that writing a download-export record logs its procedure with every argument and returns
 * false when the server is unreachable.
 */
using System;
using Xunit;

namespace DM2WebDB.Tests
{
    public class ContainerExportTests
    {
        [Fact]
        public void ExportRecordLogsItsProcedureAndFailsWithoutTheServer()
        {
            bool saved = true;
            string log = TestLog.During(() => saved = new dmContainerExport().InsertDMDownloadExport("exp-3", "rs-export-3", "/exports/rs-3", new DateTime(2024, 5, 6, 7, 8, 9), "Running"));
            Assert.False(saved);
            // The match stops at the create-time value and resumes at the status, so it does not
            // depend on how the time is rendered.
            Assert.Contains("Executing [sp_dm2_UpdateDownloadExport] with @i_DownloadID:[exp-3] , @i_ContainerID:[rs-export-3] , @i_DestinationPath:[/exports/rs-3] , @i_CreateTime:[", log);
            Assert.Contains(" , @i_Status:[Running] , @i_FileType:[13]", log);
        }
    }
}

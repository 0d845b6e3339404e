/*
 * Submits restores and compliance-director requests through dmSchedule and dmCompliancePolicy and
 * checks both what each call returns and the exact command text it logs before running a stored
 * procedure. Each call runs inside TestLog.During, which hands back the log written during it, and
 * LineWith then picks out the single "Executing [" line carrying a value unique to that test.
 * Because lines from other tests can appear in the same log, every test uses its own user guids
 * and ids (i8-user-N, 81xx), and the assertions look only at that one line. Failed submissions are
 * recognised by outputs being reset: result false, ids 0, responses null.
 */
using System;
using DM2ContentIndexingMsg;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Restores and compliance-director jobs submitted to the scheduler (dmSchedule,
    /// dmCompliancePolicy), with the CommServe database unreachable.
    /// </summary>
    public class ScheduleTests
    {
        // 52 flags; position 43 asks for a zip file restore, 46 for a compliance user restore.
        private static string ExtendedOptions(params int[] positions)
        {
            // Builds a string of 52 zeros and sets a '1' at each zero-based index given.
            // ExtendedOptions(43, 46) has ones only at 43 and 46. An index above 51 throws
            // IndexOutOfRangeException.
            char[] flags = new string('0', 52).ToCharArray();
            foreach (int position in positions)
            {
                flags[position] = '1';
            }
            return new string(flags);
        }

        // The one command logged with the given value (other tests' lines may be mixed in).
        private static string LineWith(string log, string value)
        {
            // Enumerable.Single throws when no line or more than one line matches, so the test
            // fails if the command was never logged or if the chosen value is not unique.
            return System.Linq.Enumerable.Single(log.Split('\n'), line => line.Contains("Executing [") && line.Contains(value));
        }

        [Fact]
        public void RestoreItemsAreSentToSchedInsertPowerRstSearchPathAndTheSubmitFailsWithoutTheServer()
        {
            var request = new InsertPowerRstSearchPathReq();
            // The assertion below shows how the arguments map to attributes: searchPathId 0, ccId
            // 4, ccNumber 2, appType 33, appId 51, archiveFileId 8101, archiveFileOffset 4096,
            // fileName and exchLinkName.
            request.AddRestoreItem(new PowerRstSearchItem(0, 4, 2, 33, 51, 8101, 4096, "i8_mail&1.msg", "link"));
            // Nonzero starting values, so the later checks for 0 show that the failed submit wrote
            // both ref ids.
            int jobId = 12, lhJobId = 5;
            bool result = true;

            // result starts as true, so Assert.False proves that the call itself returned false.
            string log = TestLog.During(() => result = dmSchedule.instance().SubmitRestoreToScheduler("i8-user-1", request, null, ref jobId, ref lhJobId, true));

            Assert.False(result);
            Assert.Equal(0, jobId);
            Assert.Equal(0, lhJobId);
            // In this message the fields are attributes, and the ampersand is logged as &amp;. The
            // next line checks that the request's own fileName keeps the raw character.
            Assert.Contains("Executing [SchedInsertPowerRstSearchPath] with @xmlText:[<CVGui_InsertPowerRstSearchPathReq searchId=\"0\"><paths searchPathId=\"0\" ccId=\"4\" ccNumber=\"2\" appType=\"33\" appId=\"51\" archiveFileId=\"8101\" archiveFileOffset=\"4096\" fileName=\"i8_mail&amp;1.msg\" exchLinkName=\"link\"></paths></CVGui_InsertPowerRstSearchPathReq>]", log);
            Assert.Equal("i8_mail&1.msg", request[0].fileName);

            // An empty restore request with these options still sends the final message; its
            // destination and password are escaped in the message only.
            var finalMessage = new StartPowerRstSearchReq(0, 3, 7, @"D:\R&D", "0000000000000000000000000000000000000010010000101000", "admin", "net-user", "p&ss", 33, 2, DateTime.MinValue);
            // The ids from the first call are reused here. The empty path list still leads to the
            // final message being logged.
            log = TestLog.During(() => dmSchedule.instance().SubmitRestoreToScheduler("i8-user-1", new InsertPowerRstSearchPathReq(), finalMessage, ref jobId, ref lhJobId, true));
            // The line is found by its escaped destination, and the password must be escaped in
            // that same line. The two asserts after it show that finalMessage keeps the unescaped
            // values.
            Assert.Contains(@"netUserPswd=""p&amp;ss""", LineWith(log, @"destPath=""D:\R&amp;D"""));
            Assert.Equal(@"D:\R&D", finalMessage.destPath);
            Assert.Equal("p&ss", finalMessage.netUserPswd);
        }

        [Fact]
        public void GuiPathRequestIsEncodedForTheSchedulerAndReturnsMinusOneWithoutTheServer()
        {
            // This request is logged with its fields as child elements
            // (<searchId>8102</searchId>), unlike the attribute form checked in the first test.
            var request = new CVGuiMsg.InsertPowerRstSearchPathReq { searchId = 8102 };
            request.paths.Add(new CVGuiMsg.PowerRstSearchItem { ccNumber = 2, archiveFileId = 8102, fileName = "i8_gui_path.doc" });
            int searchId = 0;

            // This overload returns a search id, and -1 here marks the failed submission.
            string log = TestLog.During(() => searchId = dmSchedule.instance().SubmitRestoreToScheduler(request));

            Assert.Equal(-1, searchId);
            string line = LineWith(log, "<fileName>i8_gui_path.doc</fileName>");
            Assert.Contains("Executing [SchedInsertPowerRstSearchPath] with @xmlText:[<CVGui_InsertPowerRstSearchPathReq>", line);
            Assert.Contains("<searchId>8102</searchId>", line);
        }

        [Fact]
        public void CopyPrecedenceRestoreBuildsAPowerRestoreTaskForTheScheduler()
        {
            // Index 43 becomes zipFileRestore and index 46 complianceUserRestore in the task.
            // CopyPrecedence 2 is logged as copyPrecedence.
            var finalMessage = new StartPowerRstSearchReq(8103, 3, 7, @"D:\i8_restore", ExtendedOptions(43, 46), "admin", "", "", 33, 2, DateTime.MinValue)
            {
                CopyPrecedence = 2
            };
            ComplianceDirectorResp resp = new ComplianceDirectorResp();

            // resp starts non-null, so Assert.Null shows that the failed call cleared it.
            string log = TestLog.During(() => resp = dmSchedule.instance().SubmitRestoreToScheduler(finalMessage, null, false, "i8-user-3", false, 0));

            Assert.Null(resp);
            string line = LineWith(log, "@i_localId:[0] , @i_usrGuid:[i8-user-3]");
            // Task submissions log @i_sequenceNumber:[123], whereas the compliance-director batch
            // sends checked further down log it empty.
            Assert.Contains("Executing [SchedCreateJobForComplinaceDirector] with @i_userId:[0] , @i_sequenceNumber:[123] , @xmlText:[<TMMsg_CreateTaskReq>", line);
            Assert.Contains("<powerSearchId>8103</powerSearchId>", line);
            Assert.Contains(@"<destPath><string>D:\i8_restore</string></destPath>", line);
            Assert.Contains("<zipFileRestore>true</zipFileRestore>", line);
            Assert.Contains("<complianceUserRestore>true</complianceUserRestore>", line);
            Assert.Contains("<copyPrecedence>2</copyPrecedence>", line);
            Assert.Contains("<description>Info Management Restore</description>", line);
        }

        [Fact]
        public void FolderAndLegalHoldRestoresBuildTheirOwnDestinations()
        {
            // A folder download without extended options: the destination gets the search id as
            // a sub folder, and the task still reaches the scheduler procedure.
            var folderMessage = new StartPowerRstSearchReq(8104, 3, 9, "/i8_folder", "", "admin", "", "", 33, 2, DateTime.MinValue);
            // With the two-argument overload the asserted destination is the plain "/i8_folder",
            // with no search id added.
            string folderLog = TestLog.During(() => Assert.Null(dmSchedule.instance().SubmitRestoreToScheduler(folderMessage, "i8-user-4")));
            string line = LineWith(folderLog, "@i_usrGuid:[i8-user-4]");
            Assert.Contains("Executing [SchedCreateJobForComplinaceDirector] with @i_userId:[0] , @i_sequenceNumber:[123] , @xmlText:[<TMMsg_CreateTaskReq>", line);
            Assert.Contains("<destPath><string>/i8_folder</string></destPath>", line);
            Assert.Contains("<powerSearchId>8104</powerSearchId>", line);

            var folderRestore = new StartPowerRstSearchReq(8105, 3, 9, "/i8_folder", "", "admin", "", "", 33, 2, DateTime.MinValue);
            // A true last argument appends the directory separator and the search id. For example,
            // 8105 gives "/i8_folder/8105" on systems whose separator is '/'.
            folderLog = TestLog.During(() => Assert.Null(dmSchedule.instance().SubmitRestoreToScheduler(folderRestore, null, false, "i8-user-5", true)));
            Assert.Contains("<destPath><string>/i8_folder" + System.IO.Path.DirectorySeparatorChar + "8105</string></destPath>", LineWith(folderLog, "@i_usrGuid:[i8-user-5]"));

            // A legal-hold (compliance) restore goes to the restore folder of the settings, for the
            // hold's container, as an index-free restore; a download id makes it a zip download.
            var holdRestore = new StartLegalHoldRestoreReq { destClientId = 11, containerId = "i8-hold-container", userId = "i8-owner", backupsetId = 21, downloadId = "i8-download" };
            // The power-restore request is empty and the true flag marks a legal-hold restore, so
            // the destination is read from dmConf.getRestoreFolderPath() and the hold fields fill
            // lhOpt.
            string holdLog = TestLog.During(() => Assert.Null(dmSchedule.instance().SubmitRestoreToScheduler(new StartPowerRstSearchReq(), holdRestore, true, "i8-user-6", false)));
            line = LineWith(holdLog, "@i_usrGuid:[i8-user-6]");
            Assert.Contains("<destPath><string>" + DM2WebLib.dmConf.getRestoreFolderPath() + "</string></destPath>", line);
            Assert.Contains("<lhOpt><containerId>i8-hold-container</containerId><userGuid>i8-owner</userGuid></lhOpt>", line);
            Assert.Contains("<lhIndexFreeRestore>true</lhIndexFreeRestore>", line);
            Assert.Contains("<zipFileRestore>true</zipFileRestore>", line);
            Assert.Contains("<downLoadGuid>i8-download</downLoadGuid>", line);
        }

        [Fact]
        public void ComplianceDirectorPathsAreSentInABatchAndTheSubmitFailsWithoutTheServer()
        {
            // With search paths present, the whole ComplianceDirector is logged as
            // DM2ContentIndexing_ComplianceDirector, the prefix taken from its message namespace.
            var request = new ComplianceDirector { userId = "i8-cd-user", compliancePolicyName = "i8-policy-7" };
            var options = new ComplianceOptions();
            options.searchPaths.Add(new RstSearchItem { ccId = 2, archiveFileId = 8107, archiveFileOffset = 64, fileName = "i8_cd_file.txt" });
            ComplianceDirectorResp resp = new ComplianceDirectorResp();
            bool result = true;

            string log = TestLog.During(() => result = dmCompliancePolicy.instance().SubmitComplianceDirector(request, options, out resp, "i8-cd-guid-8107", true));

            Assert.False(result);
            Assert.Null(resp);
            string line = LineWith(log, "<compliancePolicyName>i8-policy-7</compliancePolicyName>");
            Assert.Contains("Executing [SchedCreateJobForComplinaceDirector] with @i_userId:[0] , @i_sequenceNumber:[] , @xmlText:[<DM2ContentIndexing_ComplianceDirector>", line);
            Assert.Contains("<fileName>i8_cd_file.txt</fileName>", line);
            // An unset exchLinkName still appears, as an empty element.
            Assert.Contains("<exchLinkName />", line);
            // The guid passed to this call must not be logged at all during the batch send.
            Assert.DoesNotContain("i8-cd-guid-8107", log);
        }

        [Theory]
        [InlineData(false, "<skipErrorsAndContinue>true</skipErrorsAndContinue>")]
        [InlineData(true, "<skipErrorsAndContinue>false</skipErrorsAndContinue>")]
        public void FinalComplianceSubmissionBuildsAnInformationManagementTask(bool referenceCopy, string skipErrors)
        {
            // Distinct ids keep the lines of the two theory cases apart. A reference copy turns
            // skipErrorsAndContinue to false, and a plain copy turns it to true.
            long complianceId = referenceCopy ? 8109 : 8108;
            var request = new ComplianceDirector
            {
                userId = "i8-cd-user",
                complianceId = complianceId,
                searchId = complianceId + 100,
                stagingClientId = 17,
                stagingPath = "/i8_staging_" + complianceId,
                complianceSteps = new ComplianceSelection { referenceCopy = referenceCopy }
            };
            var options = new ComplianceOptions { complianceId = complianceId };
            ComplianceDirectorResp resp = new ComplianceDirectorResp();
            bool result = true;

            string log = TestLog.During(() => result = dmCompliancePolicy.instance().SubmitComplianceDirector(request, options, out resp, "i8-cd-guid-" + complianceId, true));

            Assert.False(result);
            Assert.Null(resp);
            // The call sets startJob to 1 on the request even though the submit fails.
            Assert.Equal(1, request.startJob);
            string line = LineWith(log, "@i_usrGuid:[i8-cd-guid-" + complianceId + "]");
            Assert.Contains("Executing [SchedCreateJobForComplinaceDirector] with @i_userId:[0] , @i_sequenceNumber:[123] , @xmlText:[<TMMsg_CreateTaskReq>", line);
            // searchId becomes the jobId of the server options; for example, complianceId 8108
            // gives jobId 8208.
            Assert.Contains("<serverOptions><webServerViewRestore>false</webServerViewRestore><lhIndexFreeRestore>false</lhIndexFreeRestore><jobId>" + (complianceId + 100) + "</jobId></serverOptions>", line);
            Assert.Contains("<infoMgmtOption><complianceId>" + complianceId + "</complianceId>", line);
            Assert.Contains("<destPath><string>/i8_staging_" + complianceId + "</string></destPath>", line);
            Assert.Contains("<destClient><clientId>17</clientId></destClient>", line);
            Assert.Contains(skipErrors, line);
        }

        [Fact]
        public void FinalComplianceSubmissionWithoutAnAcceptedBatchIsRefused()
        {
            // The request and the options carry different compliance ids (8110 and 8111), and
            // there are no search paths.
            var request = new ComplianceDirector { userId = "i8-cd-user", complianceId = 8110 };
            var options = new ComplianceOptions { complianceId = 8111 };
            ComplianceDirectorResp resp = new ComplianceDirectorResp();

            string log = TestLog.During(() => Assert.False(dmCompliancePolicy.instance().SubmitComplianceDirector(request, options, out resp, "i8-cd-guid-8110", true)));

            Assert.Null(resp);
            // startJob stays 0, and no command with this guid is logged.
            Assert.Equal(0, request.startJob);
            Assert.DoesNotContain("i8-cd-guid-8110", log);
        }

        [Fact]
        public void BulkJobNeedsAUserAndIsSentWholeToTheScheduler()
        {
            ComplianceDirectorResp resp;
            // A user id of only whitespace is refused before anything is sent, with errorCode 1001
            // in a non-null response.
            Assert.False(new dmCompliancePolicy().SubmitBulkJob(new ComplianceDirector { userId = " " }, out resp, 0));
            Assert.Equal(1001u, resp.errorCode);

            var request = new ComplianceDirector { userId = "i8-bulk-user", compliancePolicyName = "i8-bulk-policy" };
            bool result = true;
            // A real user id reaches the scheduler procedure, after which the failed call returns
            // false and a null response.
            string log = TestLog.During(() => result = new dmCompliancePolicy().SubmitBulkJob(request, out resp, 17));

            Assert.False(result);
            Assert.Null(resp);
            string line = LineWith(log, "<userId>i8-bulk-user</userId>");
            Assert.Contains("Executing [SchedCreateJobForComplinaceDirector] with @i_userId:[0] , @i_sequenceNumber:[] , @xmlText:[<DM2ContentIndexing_ComplianceDirector>", line);
            Assert.Contains("<compliancePolicyName>i8-bulk-policy</compliancePolicyName>", line);
        }

        [Fact]
        public void LegacyCompliancePolicyRequestsArePagedWithParameters()
        {
            // The call is expected to throw, yet the parameterised query is still logged first.
            // The page covers rows with rownum above 8120 and up to 8127, that is, 8121 through
            // 8127.
            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmCompliancePolicy().getLegacyCompliancePolicyRequests(8120, 7)));

            string line = LineWith(log, "with @offset:[8120] , @pageSize:[7]");
            Assert.Contains("FROM DorneNia..SchedAdminComplianceOptions", line);
            Assert.Contains("A.rownum > @offset and A.rownum <= (@offset + @pageSize)", line);
        }
    }
}

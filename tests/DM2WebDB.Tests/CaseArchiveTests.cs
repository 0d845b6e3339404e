/*
 * Exercises the case and archive wrappers with every call failing at the database. For each call
 * it checks two things: the stored procedure and parameter values in the log text that
 * TestLog.During returns, and how the failure reaches the caller. Depending on the method, that is
 * an error code in the ref Error (1005 for a failed save, 1001 for a value missing before the
 * database), a false or null result, or a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// eDiscovery cases (dmCaseManager) and archive files, archive groups and archiving clients
    /// (dmArchiveFile, dmArchGroup, dmArchiving), with every database unreachable.
    /// </summary>
    public class CaseArchiveTests
    {
        [Fact]
        public void CaseSaveSendsEveryCaseValueAndReportsADatabaseErrorWithoutTheServer()
        {
            // An Invalid case with a reference-copy client is saved as Connected.
            var info = new BasicCaseInfo
            {
                caseName = "i8-case-1",
                caseNotes = "notes",
                caseNumber = "C-8140",
                refCopyClient = new ClientEntity { clientId = 12 },
                status = CaseStatus.Invalid,
                caseId = 8140
            };
            var error = new Error();
            DataTable saved = null;

            string log = TestLog.During(() => saved = new dmCaseManager(info, "<case />", 3).Save(null, ref error));

            Assert.Equal(0, saved.Rows.Count);
            Assert.Equal(1005, error.errorCode);
            // The expected log fixes the parameter order and values. Case id 8140 is sent as the
            // starting value of @o_CaseId, the unset archive group as 0, the flags as 0, user 3 as
            // @i_SavedBy, and the retention time as empty.
            Assert.Contains("Executing [DM2SaveCaseInfo] with @i_CaseName:[i8-case-1] , @i_CaseNotes:[notes] , @i_CaseNumber:[C-8140] , @i_RefCopyClientId:[12] , @i_ArchGroupId:[0] , @i_Status:[Connected] , @i_Flags:[0] , @i_ExtraProps:[<case />] , @i_SavedBy:[3] , @o_CaseId:[8140] , @i_RetentionTime:[]", log);
        }

        [Fact]
        public void CaseSaveWithAMissingValueIsRefusedBeforeTheDatabase()
        {
            var info = new BasicCaseInfo { caseName = "i8-case-2", caseNumber = "C-8141", status = CaseStatus.Invalid };
            var error = new Error();

            string log = TestLog.During(() => Assert.Equal(0, new dmCaseManager(info, "<case />", 3).Save(null, ref error).Rows.Count));

            // caseNotes is left unset, so the save stops with 1001 and a log naming CaseNotes; the
            // case name never appearing in the log shows that no procedure call was logged.
            Assert.Equal(1001, error.errorCode);
            Assert.Contains("No value provided for property:[CaseNotes]", log);
            Assert.DoesNotContain("i8-case-2", log);
        }

        [Fact]
        public void CaseSharingSendsTheCaseXmlAndAsksForTheCaseName()
        {
            var caseInfo = new CaseInfo { basicCaseInfo = new BasicCaseInfo { caseName = "i8-case-3", caseId = 8142 } };
            string exCaseName = null;
            AppMsg.SecurityAssociationForEntityList removed, added;

            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmCaseManager().determineSecurityForCaseClient(8142, caseInfo, out exCaseName, out removed, out added)));

            // The out case name must be empty rather than null even though the call throws, and
            // the case XML must use the DM2ContentIndexing_CaseInfo root.
            Assert.Equal(string.Empty, exCaseName);
            Assert.Contains("Executing [DM2DetermineCaseClientSharing] with @i_CaseId:[8142] , @i_CaseXML:[<DM2ContentIndexing_CaseInfo><basicCaseInfo>", log);
            Assert.Contains("<caseName>i8-case-3</caseName>", log);
            Assert.Contains(" , @o_CaseName:[]", log);
        }

        [Fact]
        public void ArchiveFileValidityIsAskedOnceAndAFailedLookupCountsAsInvalid()
        {
            var archiveFiles = new dmArchiveFile();
            bool valid = true;

            string log = TestLog.During(() => valid = archiveFiles.isArchiveFileIdValid(8150, true));

            // A failed lookup must count as invalid, and the true flag must be sent as
            // @ForceIgnoreTapeRule 1.
            Assert.False(valid);
            Assert.Contains("Executing [GetInvalidArchiveFileIDList] with @ArchFileIDList:[8150] , @ForceIgnoreTapeRule:[1]", log);

            // The answer is cached per id and flag: the same question is not sent again.
            log = TestLog.During(() => valid = archiveFiles.isArchiveFileIdValid(8150, true));
            Assert.False(valid);
            Assert.DoesNotContain("@ArchFileIDList:[8150]", log);
            Assert.Contains("Archive file id 8150 is invalid. Requested flag TreatTapeOnlyDataAsValid = $True. Got status from cache", log);
        }

        [Fact]
        public void PrunedArchiveFilesGoToTheDm2DatabaseAsATable()
        {
            var items = new DataTable();
            items.Columns.Add("ArchFileId", typeof(int));
            items.Rows.Add(8151);
            bool added = true;

            string log = TestLog.During(() => added = new dmArchiveFile().AddInvalidArchiveFilesToDM2DB(items));

            Assert.False(added);
            // Only the opening of the table parameter's log text is matched, so the way the rows
            // are rendered is not fixed by this test.
            Assert.Contains("Executing [sp_dm2_AddPunedArchFile] with @tblInvalidArchFiles:[", log);
        }

        [Fact]
        public void SubClientBackupInfoIsAskedForThePositiveIdsOnly()
        {
            List<dmArchGroup.CIDetail> info = new List<dmArchGroup.CIDetail>();

            string log = TestLog.During(() => info = new dmArchGroup().GetSubClientBackupInfo(new List<int> { 8160, -1, 8161 }, new List<int> { 0, 33 }));

            // The ids 8160, -1 and 8161 with the app types 0 and 33 must reach the procedure as
            // 8160,8161 and 33. info starts as a list, so the null check proves the failure
            // returns null.
            Assert.Null(info);
            Assert.Contains("Executing [archGetBackedupInfo] with @i_subclientList:[8160,8161] , @i_appTypeIdList:[33]", log);
        }

        [Fact]
        public void ArchivingClientsAreAskedForTheUser()
        {
            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmArchiving().GetArchivingClients(8170)));

            // Unlike GetSubClientBackupInfo, this lookup must let the failure surface as an
            // exception.
            Assert.Contains("Executing [SIMGetclientswithAnalyticsJobs] with @i_UserId:[8170]", log);
        }
    }
}

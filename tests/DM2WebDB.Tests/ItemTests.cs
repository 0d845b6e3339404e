/*
 * Tests for e-mail shares, favourites, user comments, DM jobs and item reports, each run with no
 * database server. The tests check the log for the parameter order and values each procedure
 * receives. Most calls return false on failure, but favourites throws the SqlException. Comments
 * and jobs are filled through their column indexers, and ids they fill in themselves are read back
 * from the same indexers to build the expected text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>E-mail shares, favourites, user comments, DM jobs and item reports.</summary>
    public class ItemTests
    {
        [Fact]
        public void ShareInsertLogsItsProcedureAndFailsWithoutTheServer()
        {
            string downloadId = Guid.NewGuid().ToString();
            bool inserted = true;

            string log = TestLog.During(() => inserted = new dmShare().Insert(downloadId, "a@b.com,c@d.com", "https://dl/x", "tok", "see this", 2));

            Assert.False(inserted);
            // The call order puts the message before the type, but the procedure takes @i_Type
            // ahead of @i_Message.
            Assert.Contains("Executing [sp_dm2_AddEmailShare] with @i_DownloadID:[" + downloadId + "] , @i_EmailList:[a@b.com,c@d.com] , @i_DownloadLink:[https://dl/x] , @i_Token:[tok] , @i_Type:[2] , @i_Message:[see this]", log);
        }

        [Fact]
        public void FavoritesLogTheirProcedureAndThrowWithoutTheServer()
        {
            int userId = new Random().Next(1000, int.MaxValue);

            // The exception escapes GetFavorites, so it is asserted inside the logged action.
            string log = TestLog.During(() => Assert.Throws<SqlException>(() => new dmFavorites().GetFavorites(userId, 12)));

            Assert.Contains("Executing [sp_dm2_GetFavorites] with @userId:[" + userId + "] , @clientId:[12]", log);
        }

        [Fact]
        public void CommentInsertSendsTheCommentColumnsAndFailsWithoutTheServer()
        {
            string userGuid = Guid.NewGuid().ToString();
            var comment = new dmUserComment(userGuid, "session-1");
            // Columns are set through the string indexer, using each enum member's name as the
            // key.
            comment[dmUserComment.Columns.ResultSetID.ToString()] = "rs-9";
            comment[dmUserComment.Columns.Comment.ToString()] = "looks relevant";
            bool inserted = true;

            // Insert is passed null, and the failure comes back as false.
            string log = TestLog.During(() => inserted = comment.Insert(null));

            Assert.False(inserted);
            // CommentID is filled in by the object, so the expected text reads it back. CreateTime
            // is left open because the time is not fixed.
            Assert.Contains("Executing [sp_dm2_AddUserComment] with @i_CommentID:[" + comment[dmUserComment.Columns.CommentID.ToString()] + "] , @i_UserGUID:[" + userGuid +
                "] , @i_SessionID:[session-1] , @i_ResultSetID:[rs-9] , @i_Comment:[looks relevant] , @i_CreateTime:[", log);
        }

        [Fact]
        public void JobCreateSendsTheJobColumnsAndFailsWithoutTheServer()
        {
            string userGuid = Guid.NewGuid().ToString();
            var job = new dmJob();
            job[dmJob.Columns.JobType.ToString()] = 3;
            job[dmJob.Columns.UserGUID.ToString()] = userGuid;
            bool created = true;

            string log = TestLog.During(() => created = job.CreateJob(null));

            Assert.False(created);
            // JobState and SessionID were never set and go out empty. JobID is read back from the
            // object itself.
            Assert.Contains("Executing [sp_dm2_AddDMJob] with @i_JobID:[" + job[dmJob.Columns.JobID.ToString()] + "] , @i_JobType:[3] , @i_JobState:[] , @i_SessionID:[] , @i_UserGUID:[" + userGuid + "] , ", log);
        }

        [Fact]
        public void ItemReportSendsTheReportAndFailsWithoutTheServer()
        {
            int jobId = new Random().Next(1000, int.MaxValue);
            var itemInfo = new DM2ContentIndexingMsg.DMItemInfo { commcellId = "2", fileNameConv = "a.txt" };
            bool added = true;

            // The status Failed is sent as 2 and the operation Tagging as 1. The item's
            // fileNameConv becomes @i_reason, and its commcellId becomes @i_CommCellNumber.
            string log = TestLog.During(() => added = new dmItemReport().AddItemReport(jobId, EDMResultSetOperationStatus.Failed, EDMResultSetOperation.Tagging, DateTime.UtcNow, null, 11, 22, itemInfo, 5, @"dom\jane"));

            Assert.False(added);
            Assert.Contains("Executing [sp_dm2_AddItemReport] with @i_jobId:[" + jobId + "] , @i_status:[2] , @i_operationType:[1] , @i_reason:[a.txt] , @i_timeOfAction:[", log);
            // The whole item info is sent as XML from XMLEncoder.encode. The literal holds one
            // backslash, because "\\" is an escape in a normal string.
            Assert.Contains(" , @i_operationInfo:[] , @i_aFileID:[11] , @i_aFileOffset:[22] , @i_itemInfo:[" + XmlManagedMsg.XMLEncoder.encode(itemInfo) +
                "] , @i_errCode:[5] , @i_CommCellNumber:[2] , @i_UserName:[dom\\jane] , @i_Id:[0]", log);

            // A report without item info is still sent, with no CommCell number.
            log = TestLog.During(() => added = new dmItemReport().AddItemReport(jobId, EDMResultSetOperationStatus.Failed, EDMResultSetOperation.Tagging, DateTime.UtcNow, null, 11, 22, null, 5, @"dom\jane"));
            Assert.False(added);
            // With null item info, @i_itemInfo is empty and @i_CommCellNumber is left out
            // completely.
            Assert.Contains(" , @i_itemInfo:[] , @i_errCode:[5] , @i_UserName:[dom\\jane] , @i_Id:[0]", log);
        }
    }
}

/*
 * The tests drive dmTagging against an unreachable database. Each one asserts the false or empty
 * result that a failed call returns, then reads the log to see the SQL and parameter values built
 * before the failure. Input checks are shown to refuse a call before any Executing line names the
 * test's IDs. The migration test follows the pending-items read, the temp-table setup and the
 * status update batch.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace DM2WebDB.Tests
{
    public class TaggingTests
    {
        /// <summary>
        /// A hyphen-free GUID, so a log line can be tied to this test alone.
        /// </summary>
        private static string Unique()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void TaggingAllItemsSendsTheTagListAndFailsWithoutTheServer()
        {
            string containerId = Unique();
            bool done = true;
            // Worked example: the list { "t1", "", "a&b" } loses its empty entry and escapes the
            // ampersand. The result is <TagList><TagInfo TagGUID="t1" /><TagInfo TagGUID="a&amp;b"
            // /></TagList>.
            string log = TestLog.During(() => done = dmTagging.instance().AddTagsOnAllItems(containerId, "u7", new ArrayList { "t1", "", "a&b" }, false, 0, false));
            Assert.False(done);
            // For the all-items call the log shows @i_SelALLFlag as 1 and @i_DataFilePath as
            // empty, and the operation is sent as the integer value of EDMTagOperation.ADD.
            Assert.Contains("Executing [sp_dm2_ContainerItemTagsBulk] with @i_ContainerID:[" + containerId + "] , @i_UserID:[u7] , @i_SelALLFlag:[1] , @i_DataFilePath:[] , @i_Operation:[" + (int)EDMTagOperation.ADD
                + "] , @i_TagGUIDList:[<TagList><TagInfo TagGUID=\"t1\" /><TagInfo TagGUID=\"a&amp;b\" /></TagList>]", log);
        }

        [Fact]
        public void ExchangeRetentionTagsAreEmptyWhenTheirQueryFails()
        {
            string containerId = Unique();
            AppMsg.NameValueMaps tags = null;
            string log = TestLog.During(() => tags = new dmTagging().getExchangeRetentionTagsInfo(containerId));
            // Assert.Empty fails on null, so a failed query yields an empty map, not a null one.
            Assert.Empty(tags.nameValues);
            // The container GUID is bound as the @containerGUID parameter, not pasted into the
            // query text.
            Assert.Contains("where containerGuid = @containerGUID] with @containerGUID:[" + containerId + "]", log);
        }

        [Fact]
        public void TagJobsRefuseMissingInputBeforeTheDatabase()
        {
            string containerId = Unique(), tagId = Unique();
            var tagging = new dmTagging();
            DataTable rows = new DataTable();
            rows.Columns.Add("TagID");
            rows.Rows.Add(tagId);
            bool noFile = true, noRows = true, noTag = true;
            string log = TestLog.During(() =>
            {
                // This path does not exist, so the call returns false.
                noFile = tagging.AddTagsOnSelectedItems(containerId, "u7", "/nonexistent/" + containerId, new ArrayList { "t1" }, false, 0, false);
                // An empty table is refused, and so is a null tag ID on the next line.
                noRows = tagging.UpdateMigratedTagItemsStatus(tagId, new DataTable());
                noTag = tagging.UpdateMigratedTagItemsStatus(null, rows);
            });
            Assert.False(noFile);
            Assert.False(noRows);
            Assert.False(noTag);
            // Splitting the log into lines lets the check find any Executing line carrying this
            // test's container or tag ID.
            Assert.DoesNotContain(log.Split('\n'), l => l.Contains("Executing") && (l.Contains(containerId) || l.Contains(tagId)));
        }

        [Fact]
        public void TagMigrationBuildsItsRequestsThroughTheShippedTempTable()
        {
            string tagId = Unique(), documentId = Unique();
            var tagging = new dmTagging();
            DataTable items = new DataTable();
            // These columns are in the same order as the column list of the INSERT asserted below.
            foreach (string column in new[] { "tableID", "commcellNumber", "ContainerID", "documentID", "userId", "TagID", "TagOperation" })
            {
                items.Columns.Add(column);
            }
            // Both rows share the tag, and the second row's document ID ends in "b", so the log
            // must show values bound per row, such as @Row2_documentID.
            items.Rows.Add(1, 2, "c1", documentId, 5, tagId, 1);
            items.Rows.Add(3, 2, "c1", documentId + "b", 5, tagId, 1);

            string log = TestLog.During(() =>
            {
                // ThrowsAny accepts any exception type, because each step fails at the unreachable
                // database.
                Assert.ThrowsAny<Exception>(() => tagging.BuildSaveTagRequestForMigration(new DM2ContentIndexingDataContract.Tag { id = tagId, name = "n" }));
                Assert.ThrowsAny<Exception>(() => tagging.buildMigrateTagItemsTable());
                Assert.ThrowsAny<Exception>(() => tagging.UpdateMigratedTagItemsStatus(tagId, items));
            });
            Assert.Contains("Executing [sp_dm2_GetItemsWithTagPendingMigration] with @tagId:[" + tagId + "]", log);
            Assert.Contains("create table #MigratedTagDocuments", log);
            Assert.Contains("SELECT * FROM #MigratedTagDocuments", log);
            // Single needs exactly one line with @tagID, so the drop, insert and EXEC are logged
            // as one command. The lowercase-d @tagId line from the pending-items read is not
            // matched.
            string insert = log.Split('\n').Single(l => l.Contains("@tagID:[" + tagId + "]"));
            Assert.Contains("DROP TABLE #MigratedTagDocuments", insert);
            Assert.Contains("INSERT INTO #MigratedTagDocuments (tableID, commcellNumber, ContainerID, documentID, userId, TagID, TagOperation)", insert);
            Assert.Contains("EXEC sp_dm2_UpdateTagMigrationStatus @tagID] with @Row1_tableID:[1]", insert);
            Assert.Contains("@Row2_documentID:[" + documentId + "b]", insert);
        }

        [Fact]
        public void TaggingLicenceIsRefusedWhenTheDatabaseCannotConfirmIt()
        {
            bool valid = true;
            // With no database to confirm it, the licence check returns false.
            string log = TestLog.During(() => valid = new dmTagging().IsTaggingLicenseValid());
            Assert.False(valid);
            Assert.Contains("exec IsValidTaggingLicense", log);
        }
    }
}

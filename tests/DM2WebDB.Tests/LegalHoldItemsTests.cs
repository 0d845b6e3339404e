/*
 * Tests for dmLegalHoldItemsToBackup: deleting items of a policy, listing them page by page, and
 * writing the items to be backed up into numbered XML files that are then recorded in the
 * database, with no server present. The file test shows how the two steps interleave. Items are
 * written a hundred to a file, each file is recorded right after it is written, and a failure to
 * record one stops the run before the next file.
 */
using System;
using System.Data;
using System.IO;
using DM2ContentIndexingMsg;
using Xunit;

namespace DM2WebDB.Tests
{
    public class LegalHoldItemsTests
    {
        [Fact]
        public void ItemPruneLogsItsProcedureAndReportsTheFailureWithoutTheServer()
        {
            var items = new dmLegalHoldItemsToBackup();
            // A blank policy id returns true. It is called outside TestLog.During, so no log is
            // checked for it.
            Assert.True(items.Delete(" "));

            bool deleted = true;
            string log = TestLog.During(() => deleted = items.Delete("cp-del-9"));
            Assert.False(deleted);
            Assert.Contains("Executing [sp_dm2_PruneLegalHoldItemsToBackup] with @i_CompPolicyID:[cp-del-9]", log);
        }

        [Fact]
        public void ItemListFillsInThePagingDefaults()
        {
            DataTable list = null;
            // Zero paging values and null order and status come back as defaults: page 1, 10
            // items, 1 page, "modifiedTime asc" and SUCCESS. The true and false flags go out as 1
            // and 0.
            string log = TestLog.During(() => list = dmLegalHoldItemsToBackup.instance().GetLegalHoldItemsList("cp-list-9", 0, 0, 0, null, null, true, false));
            Assert.NotNull(list);
            Assert.Equal(0, list.Rows.Count);
            Assert.Contains("Executing [sp_dm2_GetLegalHoldResultSet] with @i_CompPolicyID:[cp-list-9] , @i_StartPageNumber:[1] , @i_ItemsOnPage:[10] , @i_NumPages:[1] , @i_OrderByClause:[modifiedTime asc] , @i_BackupStatus:[SUCCESS] , @i_GetEmailsFlag:[1] , @i_GetFilesFlag:[0] , @i_offset:[0]", log);
        }

        [Fact]
        public void XmlFilesHoldAHundredItemsEachAndStopWhenAFileCannotBeRecorded()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dm2webdb-test-" + Guid.NewGuid().ToString("N"));
            var container = new Container { containerGuid = "lh-set-9", containerName = "Hold set 9" };
            var backup = new LegalHoldItemsToBackup();
            // 150 items would fill one file of 100 and a second of 50 if recording worked.
            for (int i = 0; i < 150; i++)
            {
                backup.items.Add(new LegalHoldItemToBackup
                {
                    JobId = 909, CommCellId = 2, CompPolicyID = "cp-xml-9", LegalHoldName = "hold-9",
                    ContainerXML = DM2WebLib.XMLHelper.encode(container), OriginalPath = "/share/doc-" + i + ".txt"
                });
            }
            try
            {
                bool written = true;
                // The path is a prefix: files are named LegalHoldItems_1.xml, LegalHoldItems_2.xml
                // and so on inside folder.
                string log = TestLog.During(() => written = new dmLegalHoldItemsToBackup().createLegalHoldItemsXMLFiles(Path.Combine(folder, "LegalHoldItems"), backup));
                Assert.False(written);

                string first = File.ReadAllText(Path.Combine(folder, "LegalHoldItems_1.xml"));
                Assert.Contains("lh-set-9", first);
                Assert.Contains("Hold set 9", first);
                Assert.Contains("/share/doc-0.txt<", first);
                // The first file holds items 0 to 99, and item 100 would start the next file.
                Assert.Contains("/share/doc-99.txt<", first);
                Assert.DoesNotContain("/share/doc-100.txt<", first);
                // Recording file 1 fails, so file 2 is never written and the method returns false.
                Assert.False(File.Exists(Path.Combine(folder, "LegalHoldItems_2.xml")));

                string recorded = Path.Combine(folder, "LegalHoldItems_1.xml");
                // The recorded item's OriginalPath is the XML file's own path, and ContainerID is
                // empty even though every item carries container XML.
                Assert.Contains("Executing [sp_dm2_AddDMLegalHoldItemsToBackup] with @i_itemList:[<LegalHoldItem LegalHoldJobId=\"909\" CommCellId=\"2\" CompPolicyID=\"cp-xml-9\" ContainerID=\"\" ResultSetID=\"\" OriginalPath=\"" + recorded + "\"", log);
                // BackupPath is built from \LegalHold, the hold name, the job id and the file
                // name.
                Assert.Contains("BackupPath=\"\\LegalHold\\hold-9\\909\\LegalHoldItems_1.xml\" MetaDataXML=\"\" ></LegalHoldItem>]", log);
            }
            finally
            {
                // The temp folder is removed even when an assert fails.
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}

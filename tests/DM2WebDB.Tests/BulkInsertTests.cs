/*
 * Checks dmBulkInsert end to end: it must refuse to write before initialize, put the lines in one
 * file under the restore folder's subfolder for the user, report that file through
 * FileNameWithPath, delete it on dispose, and throw DM2Exception for an empty user name.
 */
using System;
using System.IO;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>The per-user bulk insert file (dmBulkInsert).</summary>
    public class BulkInsertTests
    {
        [Fact]
        public void WritesTheLinesToAPerUserFileThatDisposeDeletes()
        {
            string user = Guid.NewGuid().ToString();
            var bulk = new dmBulkInsert(user);

            Assert.False(bulk.setValuesOnFile("before initialize"));
            Assert.True(bulk.initialize());
            Assert.True(bulk.setValuesOnFile("1,abc"));
            Assert.True(bulk.setValuesOnFile("2,def"));
            bulk.close();

            // The file is written to, and named as, <restore folder>/<user GUID>/<file>.
            string folder = Path.Combine(DM2WebLib.dmConf.getRestoreFolderPath(), user);
            string[] files = Directory.GetFiles(folder);
            Assert.Single(files);
            Assert.Equal(files[0], bulk.FileNameWithPath);
            Assert.Equal(new[] { "1,abc", "2,def" }, File.ReadAllLines(files[0]));

            bulk.dispose();
            Assert.False(File.Exists(files[0]));
            // Dispose removes only the file, so the test deletes the now empty user folder itself;
            // Directory.Delete would throw if anything were still in it.
            Directory.Delete(folder);

            Assert.Throws<DM2WebLib.DM2Exception>(() => new dmBulkInsert(""));
        }
    }
}

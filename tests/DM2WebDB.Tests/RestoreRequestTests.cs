/*
 * Checks the XML that InsertPowerRstSearchPathReq and StartPowerRstSearchReq produce and how
 * dmSchedule.SubmitRestoreToScheduler sends it. ToResultSetXml writes one ResultSet element per
 * added item, each ended by a newline, and an empty string when there are none. Added paths go to
 * SchedInsertPowerRstSearchPath with attribute values escaped, and the final message goes to
 * SchedPowerRstSearch with the search id taken from jobId and the expiration date written as text.
 * A failed submission leaves lhJobId at 0.
 */
using System;
using System.Globalization;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>The restore request XML built by src/dmStored.cs, as the scheduler submission sends it.</summary>
    public class RestoreRequestTests
    {
        [Fact]
        public void ResultSetXmlListsEveryItemOnItsOwnLine()
        {
            var request = new InsertPowerRstSearchPathReq();
            Assert.Equal(string.Empty, request.ToResultSetXml());

            // By the expected output, the third, fourth, sixth and seventh constructor arguments
            // become CommCellNumber, AppType, aFileID and aFileOffset, while status is set
            // separately.
            request.AddRestoreItem(new PowerRstSearchItem(1, 2, 3, 4, 5, 6, 7L, "a.msg", "link") { status = 2 });
            // An unset status is written as 0, and a 12-digit offset shows the long value is
            // written in full.
            request.AddRestoreItem(new PowerRstSearchItem { ccNumber = 9, archiveFileId = 8, archiveFileOffset = 123456789012L, appType = 7 });

            Assert.Equal(
                "<ResultSet CommCellNumber=\"3\" aFileID=\"6\" aFileOffset=\"7\" AppType=\"4\" Status=\"2\" />\n" +
                "<ResultSet CommCellNumber=\"9\" aFileID=\"8\" aFileOffset=\"123456789012\" AppType=\"7\" Status=\"0\" />\n",
                request.ToResultSetXml());
        }

        [Fact]
        public void SubmittedPathsAreSentAsEscapedXmlAndTheSubmissionFailsWithoutTheServer()
        {
            string unique = Guid.NewGuid().ToString("N");
            var request = new InsertPowerRstSearchPathReq();
            // The file name and link hold <, >, & and a quote so that every escape is exercised.
            request.AddRestoreItem(new PowerRstSearchItem(11, 2, 3, 4, 5, 6, 7L, "mail <" + unique + "> & notes.msg", "link\"1"));
            int jobId = 42, lhJobId = 9;
            bool submitted = true;

            string log = TestLog.During(() => submitted = new dmSchedule().SubmitRestoreToScheduler("user", request, new StartPowerRstSearchReq(), ref jobId, ref lhJobId, true));

            Assert.False(submitted);
            Assert.Equal(0, jobId);
            Assert.Equal(0, lhJobId);
            // jobId is reset from 42 to 0 and the request is sent with searchId 0.
            Assert.Contains("Executing [SchedInsertPowerRstSearchPath] with @xmlText:[<CVGui_InsertPowerRstSearchPathReq searchId=\"0\">" +
                "<paths searchPathId=\"11\" ccId=\"2\" ccNumber=\"3\" appType=\"4\" appId=\"5\" archiveFileId=\"6\" archiveFileOffset=\"7\" " +
                "fileName=\"mail &lt;" + unique + "&gt; &amp; notes.msg\" exchLinkName=\"link&quot;1\"></paths></CVGui_InsertPowerRstSearchPathReq>]", log);
        }

        /// <summary>
        /// Pairs each expiration with the JobExpirationDate text expected: for 2027-01-02 15:30 the
        /// time is dropped and only the midnight date is printed.
        /// </summary>
        public static TheoryData<DateTime, string> ExpirationDates = new TheoryData<DateTime, string>
        {
            { DateTime.MinValue, "0" },                          // the hold never expires
            { DateTime.MaxValue, "-1" },                         // explicit hold
            // The date alone, in en-US ("1/2/2027 12:00:00 AM"; the space before AM depends on the ICU version).
            { new DateTime(2027, 1, 2, 15, 30, 0), new DateTime(2027, 1, 2).ToString(CultureInfo.GetCultureInfo("en-US")) },
        };

        [Theory]
        [MemberData(nameof(ExpirationDates))]
        public void FinalRestoreMessageCarriesTheExpirationAndEscapedNames(DateTime expiration, string expected)
        {
            // A random search id keeps this run's log line apart from others, and jobId carries it
            // into the message.
            int searchId = new Random().Next(1000, int.MaxValue);
            int jobId = searchId, lhJobId = 9;
            var finalMessage = new StartPowerRstSearchReq(0, 21, 22, @"D:\out & more", "0101", @"dom\user", "net<user>", "p\"w", 3, 8, expiration);
            bool submitted = true;

            // No paths and no new restore: only the final message goes out, for the search jobId names.
            string log = TestLog.During(() => submitted = new dmSchedule().SubmitRestoreToScheduler("user", new InsertPowerRstSearchPathReq(), finalMessage, ref jobId, ref lhJobId, false));

            Assert.False(submitted);
            Assert.Equal(0, lhJobId);
            // Backslashes in destPath and userName are written as they are, while &, <, > and
            // quotes are escaped.
            Assert.Contains("Executing [SchedPowerRstSearch] with @xmlPowerRestore:[<CVGui_StartPowerRstSearchReq searchId=\"" + searchId + "\" JobExpirationDate=\"" + expected + "\" " +
                "netUserName=\"net&lt;user&gt;\" netUserPswd=\"p&quot;w\" appType=\"3\" backupSetId=\"8\" srcClientId=\"21\" destClientId=\"22\" " +
                "destPath=\"D:\\out &amp; more\" extendedOpts=\"0101\" userName=\"dom\\user\"></CVGui_StartPowerRstSearchReq>]", log);
        }
    }
}

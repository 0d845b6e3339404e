/*
 * Checks the user-account wrappers by running each call, taking the log text that TestLog.During
 * returns, and asserting the stored procedure and parameters named in that log as well as how the
 * call ends without a reachable server. The unlock check and the vCloud group lookup must throw a
 * DbException. Blank login names must be refused before any database work, with both out values
 * set to int.MaxValue. External login must fail with error 1146, and the audit insert must return
 * an empty string.
 */
using System.Data.Common;
using DM2ContentIndexingDataContract;
using DM2WebDB.DorneNia;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>Account lock-out, external (vCloud) login and the GUI audit.</summary>
    public class AccountTests
    {
        [Fact]
        public void UnlockCheckLogsItsProcedureAndThrowsWithoutTheServer()
        {
            int attempts = -1, lockTime = -1;
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => new UserAccountManager().TryUnlockUserAccount("test-locked", out attempts, out lockTime)));
            Assert.Contains("Executing [sec_getFailedLoginCount] with @username:[test-locked]", log);
        }

        [Fact]
        public void BlankLoginNamesAreRefusedAndNeverCounted()
        {
            var accounts = new UserAccountManager();
            int attempts, lockTime;
            Assert.False(accounts.TryUnlockUserAccount("  ", out attempts, out lockTime));
            Assert.Equal(int.MaxValue, attempts);
            Assert.Equal(int.MaxValue, lockTime);

            // An empty name is also checked for the increment: the test passes only if that call
            // stops before its procedure is logged.
            string log = TestLog.During(() => accounts.IncrementUnsucessfulLoginAttempts(""));
            Assert.DoesNotContain("sec_incrementFailedLoginCount", log);
        }

        [Fact]
        public void VCloudGroupLookupLogsItsProcedureAndThrowsWithoutTheServer()
        {
            string log = TestLog.During(() => Assert.ThrowsAny<DbException>(() => new ExternalAuthentication().GetVcloudUserGroupProp("test-vuser")));
            Assert.Contains("Executing [sec_getVcloudUserGroupProp] with @i_login:[test-vuser]", log);
        }

        [Fact]
        public void ExternalLoginWithoutTheUsersUrlsFailsWithItsError()
        {
            var response = new CheckCredentialResp();
            Assert.False(new ExternalAuthentication().doExternalLogin(new CheckCredentialReq { username = "test-vuser", password = "pw" }, response));
            // Assert.Single fails unless errList holds exactly one error, and that error must
            // carry code 1146.
            Assert.Equal(1146, Assert.Single(response.errList).errorCode);
        }

        [Fact]
        public void GuiAuditLogsItsProcedureAndGivesEmptyWithoutTheServer()
        {
            string result = null;
            string log = TestLog.During(() => result = new dmAudit().Insert("<Audit op=\"test-login\"/>"));
            Assert.Equal(string.Empty, result);
            Assert.Contains("Executing [DM2AuditOperation] with @i_xmlText:[<Audit op=\"test-login\"/>]", log);
        }
    }
}

/*
 * Checks how dmLegalHold turns its arguments into stored-procedure calls, reading the parameter
 * list each call writes to the log that TestLog.During captures, and asserting the failed result
 * each call returns. With a backup set id of 0, Insert first asks AppCreateOnDemandBackupSet for a
 * set and, when that fails, goes no further and leaves both ref values untouched. With a nonzero
 * id it goes straight to DM2AddLegalHold under the CompPolicyID the object already holds. The list
 * and licence calls show the XML request and the plain exec statement they send.
 */
using System;
using System.Collections;
using System.Data;
using Xunit;

namespace DM2WebDB.Tests
{
    public class LegalHoldTests
    {
        /// <summary>
        /// Gives 32 hex digits with no hyphens, so the log lines of one test can be found by this
        /// value alone among other tests' output.
        /// </summary>
        private static string Unique()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void CreatingAHoldWithoutABackupSetAsksForOneFirstAndFailsWithoutTheServer()
        {
            string name = Unique();
            string compPolicyId = "unchanged";
            int backupSetId = 0;
            bool created = true;
            string log = TestLog.During(() => created = dmLegalHold.instance().Insert(name, "d", DateTime.UtcNow, 3, 4, "ug", "m",
                dmLegalHold.DM2CompliancePolicy_Flags.DM2_COMPLIANCEPOLICY_REFCOPY, ref compPolicyId, ref backupSetId));
            Assert.False(created);
            Assert.Equal("unchanged", compPolicyId);
            Assert.Equal(0, backupSetId);
            Assert.Contains("Executing [AppCreateOnDemandBackupSet] with @i_storagePolicyId:[3] , @i_clientId:[4] , @i_backupSetName:[" + name + "]", log);
            // The search starts at the first place the unique name appears, so a DM2AddLegalHold
            // line logged earlier by another test cannot break the check.
            Assert.DoesNotContain("Executing [DM2AddLegalHold] with @i_CompPolicyID", log.Substring(log.IndexOf(name)));
        }

        [Fact]
        public void AHoldOnABackupSetIsAddedUnderThePolicyIdItsObjectCarries()
        {
            string name = Unique();
            var hold = new dmLegalHold();
            // The policy id is read before Insert runs because the logged @i_CompPolicyID has to
            // equal the value the object already carries.
            string policyId = hold[dmLegalHold.Columns.CompPolicyID.ToString()].ToString();
            string compPolicyId = "unchanged";
            int backupSetId = 9;
            bool created = true;
            string log = TestLog.During(() => created = hold.Insert(name, "d", DateTime.UtcNow, 3, 4, "ug", "m",
                dmLegalHold.DM2CompliancePolicy_Flags.DM2_COMPLIANCEPOLICY_REFCOPY, ref compPolicyId, ref backupSetId));
            Assert.False(created);
            Assert.Equal("unchanged", compPolicyId);
            Assert.Contains("Executing [DM2AddLegalHold] with @i_CompPolicyID:[" + policyId + "] , @i_CompPolicyName:[" + name + "] , @i_CompPolicyDesc:[d]", log);
            Assert.Contains("@i_BackupsetId:[9] , @i_Attribute:[0] , @i_UserGUID:[ug]", log);
            // The REFCOPY flag is expected to be logged as 2, and the fixed attribute as 0 on the
            // line above.
            Assert.Contains("@i_emailIds:[m] , @i_flags:[2]", log);
        }

        [Fact]
        public void HoldsOfADomainUserAreAskedForWithTheDomainNameAndGroups()
        {
            string user = Unique();
            DataTable holds = null;
            string log = TestLog.During(() => holds = dmLegalHold.instance().GetLegalHoldList(user, "CORP", new ArrayList { "g<1>" }, 2));
            Assert.NotNull(holds);
            // On failure the list comes back as an empty table, not null.
            Assert.Equal(0, holds.Rows.Count);
            // The logged userName joins domain and user with a backslash, the domain is also sent
            // on its own, and "g<1>" is escaped to g&lt;1&gt; inside the XML.
            Assert.Contains("Executing [SchedLHGetLegalHoldFromBackuSet] with @xmlText:[<CVGui_GetLegalHoldFromBackuSetReq userName=\"CORP\\" + user
                + "\" webServerClientId=\"2\" domainName=\"CORP\"><groups val=\"g&lt;1&gt;\"/></CVGui_GetLegalHoldFromBackuSetReq>]", log);
        }

        [Fact]
        public void LegalHoldLicenceIsRefusedWhenTheDatabaseCannotConfirmIt()
        {
            bool valid = true;
            string log = TestLog.During(() => valid = dmLegalHold.instance().IsLegalHoldLicenseValid());
            Assert.False(valid);
            Assert.Contains("exec IsValidLegalHoldLicense", log);
        }
    }
}

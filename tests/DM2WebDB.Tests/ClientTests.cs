/*
 * Exercises the client lookups with no database server reachable. Each test either reads back
 * values it first seeded into the shared CacheImpl, or checks the command text the log records
 * before the call fails. Seeded keys are built from random ids or fresh GUIDs because CacheImpl
 * keeps its state across all tests in the process, and a fixed key could be served from another
 * test's entry. TestLog.During returns the log text written while its action runs, and most
 * assertions search that text for the exact command and parameters.
 */
using System;
using System.Collections.Generic;
using AppMsg;
using DM2WebLib.DM2Cache;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// CommCell, client and subclient lookups: the database job, the ccn/ccid map, the
    /// subclient data-source lookup cache and the per-user and per-client caches it rests on.
    /// </summary>
    public class ClientTests
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Returns a nine-digit id in [100000000, 900000000), since the upper bound of Random.Next
        /// is exclusive. Random is not thread-safe, so the shared instance is locked in case tests
        /// run in parallel.
        /// </summary>
        private static int UniqueId()
        {
            lock (random) { return random.Next(100000000, 900000000); }
        }

        [Fact]
        public void ClientIdLookupLogsTheNameAndFailsWithoutTheServer()
        {
            string clientName = "testclient_" + Guid.NewGuid().ToString("N");
            // Sentinel value that proves the ref argument is left untouched when the lookup fails.
            int clientId = -7;
            bool found = true;

            string log = TestLog.During(() => found = new dmClient().GetClientID(clientName, ref clientId));
            Assert.False(found);
            Assert.Equal(-7, clientId);
            // The log carries both the SQL text and each parameter value, so any change to the
            // query breaks this exact match.
            Assert.Contains("Executing [select id as ClientID from APP_Client (NOLOCK) where name=@clientName] with @clientName:[" + clientName + "]", log);
        }

        [Fact]
        public void CommCellMapResolvesBothWaysAndFallsBackForUnknownEntries()
        {
            int ccn = UniqueId(), ccid = UniqueId();
            // putEntry registers the pair in both directions, and the asserts below read it back
            // from each side.
            CommCell.putEntry(ccn, ccid);

            Assert.Equal(ccn, CommCell.getCCN(ccid));
            Assert.Equal(ccid, CommCell.getCCId(ccn));
            // Unknown keys do not throw: an unknown ccn, including -1, maps to ccid 2, and an
            // unknown ccid maps to ccn -1.
            Assert.Equal(2, CommCell.getCCId(-1));
            Assert.Equal(-1, CommCell.getCCN(ccid + 1));
            Assert.Equal(2, CommCell.getCCId(ccn + 1));
        }

        [Fact]
        public void SubclientLookupReturnsCachedEntriesAndFetchesOnlyTheMissingOnes()
        {
            int inCloud = UniqueId(), otherCloud = UniqueId(), missing = UniqueId();
            // Both entries carry Property "1" and differ only in CloudId, so the cloud filter
            // alone decides which one is returned.
            CacheImpl.Add("SubclientDataSourceInfoForSearch_" + inCloud, new SubclientDataSourceInfo { SubClientId = inCloud, CloudId = 31, DataSourceId = 5, Property = "1" });
            CacheImpl.Add("SubclientDataSourceInfoForSearch_" + otherCloud, new SubclientDataSourceInfo { SubClientId = otherCloud, CloudId = 32, DataSourceId = 6, Property = "1" });

            List<SubclientDataSourceInfo> infos = null;
            // Both ids are cached, so nothing is fetched. Filtering by cloud 31 and property 1
            // keeps inCloud and drops the cached otherCloud entry.
            string cachedLog = TestLog.During(() => infos = dmSubclientDataSourceInfo.GetSubclientsInfo(new List<int> { inCloud, otherCloud }, 31, new List<int> { 1 }));
            Assert.Equal(inCloud, Assert.Single(infos).SubClientId);
            Assert.Contains("Found [2] of [2] ids in cache, fetching []", cachedLog);

            // The missing id goes to the database; with the server unreachable the lookup fails.
            string fetchLog = TestLog.During(() => infos = dmSubclientDataSourceInfo.GetSubclientsInfo(new List<int> { inCloud, missing }));
            // A failed fetch nulls the whole result, so the cached inCloud entry is lost too.
            Assert.Null(infos);
            Assert.Contains("Found [1] of [2] ids in cache, fetching [" + missing + "]", fetchLog);
            Assert.Contains("Executing [APPGetSubclientsDataSource] with @subclientIds:[", fetchLog);
        }

        [Fact]
        public void CoreIdsAreFetchedOnlyForUsersMissingFromTheCache()
        {
            string cachedUser = Guid.NewGuid().ToString().ToUpper(), newUser = Guid.NewGuid().ToString().ToUpper();
            // The key uses the upper-case GUID to match the ToUpper above, and 11 is the cached
            // core id.
            CacheImpl.Add("ExchangeCoreForUser_" + cachedUser, 11, CacheImpl.CacheEntity.SubClient);

            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmClient().GetCoreIds(new List<string> { cachedUser, newUser })));
            // Only the uncached user is sent, as the first indexed parameter. The log shows its
            // GUID with each '-' turned into 'X', so both assertions search for that form.
            Assert.Contains("@userGuid0:[" + newUser.Replace('-', 'X') + "]", log);
            Assert.DoesNotContain(cachedUser.Replace('-', 'X'), log);
        }

        [Fact]
        public void PlanAttributesAreAskedForEveryRequestedName()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The requested names are joined with commas into one parameter and split back in SQL
            // by dbo.split, so one query covers all of them. The failure yields null, not an empty
            // dictionary.
            string log = TestLog.During(() => values = new dmClient().GetAttributeValueFromAPP_PlanProp(5, new List<string> { "x", "y" }));
            Assert.Null(values);
            Assert.Contains("Executing [SELECT attrName, attrVal FROM APP_PlanProp WHERE componentNameId = @i_componentNameId AND attrName IN (SELECT Data FROM dbo.split(@i_attributeName,','))] with @i_componentNameId:[5] , @i_attributeName:[x,y]", log);
        }

        [Fact]
        public void ClientLookupsAreServedFromTheCacheTheyWriteTo()
        {
            int clientId = UniqueId(), backupSetId = UniqueId();
            var osId = new Tuple<int, bool>(12, true);
            var credential = new Dictionary<string, string> { { "user", "test" } };
            // Each getter below reads its own key prefix. Assert.Same then proves the returned
            // object is the seeded one and not a database result.
            CacheImpl.AddWithExpiry("SimOperatingSystemId_" + clientId, osId, CacheImpl.CacheEntity.AppMgr, 0, 60);
            CacheImpl.AddWithExpiry("ClientFSAgentAppType_" + clientId, 33, CacheImpl.CacheEntity.SubClient, 0, 60);
            CacheImpl.AddWithExpiry("ClientUserMailboxSubclientId_" + clientId, 44, CacheImpl.CacheEntity.AppMgr, 60, 0);
            CacheImpl.AddWithExpiry("BackupSetOffice365Cred_" + backupSetId, credential, CacheImpl.CacheEntity.AppMgr, 0, 60);
            var client = new dmClient();

            Assert.Same(osId, client.GetSimOsId(clientId));
            Assert.Equal(33, client.GetFSAgentAppType(clientId));
            Assert.Equal(44, client.GetSubclientIdForUsrMBox(clientId));
            Assert.Same(credential, client.GetOffice365Credential(backupSetId));
        }
    }
}

/*
 * The tests cover dmUserSession inserts and deletes against an unreachable database, along with
 * the session cache in UserSessionCacheHandler. The constructor caches the handler's settings
 * first, so these tests need no database for them. The cache persists across tests, so every test
 * uses a GUID-based session ID and removes any entry it adds. IsCached checks whether an ID is in
 * the cache.
 */
using System;
using DM2WebLib.DM2Cache;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>DM2-side user sessions (dmUserSession over sqlUserSession) and their validity cache.</summary>
    public class UserSessionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these settings are cached before every
        /// test.
        /// </summary>
        public UserSessionTests()
        {
            // UserSessionCacheHandler reads these settings when its type loads. Cached here (the
            // defaults, with the database sync switched off) they need no database and start no timer.
            CacheImpl.Add("USERSESSION_SLIDING_EXPIRATION_MAP_InSec", "600", CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            // 300000 ms is five minutes.
            CacheImpl.Add("USERSESSION_SYNC_INTERVAL_WITH_DB_InMS", "300000", CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            CacheImpl.Add("ENABLE_USERSESSION_SYNC", "False", CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
        }

        /// <summary>
        /// The returned bool reports whether the session is cached. The access time it fills in is
        /// not used.
        /// </summary>
        private static bool IsCached(string sessionId)
        {
            DateTime lastAccess = DateTime.MinValue;
            return UserSessionCacheHandler.getLastAccessTime(sessionId, ref lastAccess);
        }

        [Fact]
        public void InsertLogsTheSessionAndLeavesItOutOfTheCacheWithoutTheServer()
        {
            string sessionId = Guid.NewGuid().ToString();
            string userGuid = Guid.NewGuid().ToString();
            var properties = new AppMsg.NameValueMaps();
            properties.AddValue("browser", "edge");
            string propertiesXml = XmlManagedMsg.XMLEncoder.encode(properties);
            // The log below shows 2 sent as CommCellNumber, 30 as TimeOutInMin and 4 as SiteMode.
            var session = new dmUserSession("10.1.2.3", sessionId, userGuid, 2, "jane", dmUserSession.UserSession.User_Login, 30, 1, 4, "", propertiesXml);
            // The sentinel shows that a failed insert leaves the error string unchanged.
            string error = "none";
            bool inserted = true;

            string log = TestLog.During(() => inserted = session.Insert(null, userGuid, ref error));

            Assert.False(inserted);
            Assert.Equal("none", error);
            Assert.Contains("Executing [sp_dm2_AddUserSession] with @i_IP:[10.1.2.3] , @i_SessionID:[" + sessionId + "] , @i_CommCellNumber:[2] , @i_UserName:[jane] , ", log);
            // The empty device id is left out; the parsed special properties and the GUID are sent.
            Assert.Contains(" , @i_Attribute:[1] , @i_TimeOutInMin:[30] , @i_ConsoleType:[1] , @i_SiteMode:[4] , @i_SpecialProperties:[" + propertiesXml + "] , @i_UserGUID:[" + userGuid + "]", log);
            // The failed insert adds nothing to the cache.
            Assert.False(IsCached(sessionId));
        }

        [Fact]
        public void CacheAnswersForKnownSessionsAndRefusesBlankOnes()
        {
            string sessionId = "test-" + Guid.NewGuid();
            // The session is cached with an access time five hours in the past, so the check below
            // shows that reading it moved that time.
            UserSessionCacheHandler.addSession(sessionId, DateTime.UtcNow.AddHours(-5));

            // A cached session is valid, and reading it moves its access time to now.
            Assert.True(UserSessionCacheHandler.isSessionValid(sessionId));
            DateTime lastAccess = DateTime.MinValue;
            Assert.True(UserSessionCacheHandler.getLastAccessTime(sessionId, ref lastAccess));
            // The one-minute margin allows for slow test runs.
            Assert.True(DateTime.UtcNow - lastAccess < TimeSpan.FromMinutes(1));

            UserSessionCacheHandler.deleteSession(sessionId);
            Assert.False(IsCached(sessionId));

            // Null and whitespace-only IDs are refused.
            Assert.False(dmUserSession.isSessionValid(null));
            Assert.False(dmUserSession.isSessionValid("  "));
        }

        [Fact]
        public void DeleteSessionKeepsTheCachedSessionWhenTheDatabaseDeleteFails()
        {
            string sessionId = "test-" + Guid.NewGuid();
            UserSessionCacheHandler.addSession(sessionId, DateTime.UtcNow);
            bool deleted = true;

            string log = TestLog.During(() => deleted = new dmUserSession().DeleteSession(sessionId));

            Assert.False(deleted);
            // No user is given, so @i_UserGUID is logged empty.
            Assert.Contains("Executing [sp_dm2_PruneUserSession] with @i_UserGUID:[] , @i_SessionID:[" + sessionId + "]", log);
            // The entry stays cached because the database delete failed. The next line removes it.
            Assert.True(IsCached(sessionId));
            UserSessionCacheHandler.deleteSession(sessionId);
        }

        [Fact]
        public void UnknownSessionIsAskedOfTheDatabaseAndNotCachedWhenThatFails()
        {
            string sessionId = "test-" + Guid.NewGuid();
            bool valid = true;

            string log = TestLog.During(() => valid = dmUserSession.isSessionValid(sessionId));

            Assert.False(valid);
            // A session missing from the cache is looked up in DMUserSession, and the failed query
            // is logged.
            Assert.Contains("Failed to execute the command [SELECT ISNULL(LastAccessTime, CreateTime) as LastAccessTime FROM DMUserSession", log);
            Assert.Contains("Couldnt find valid access time for sessionid [" + sessionId + "]", log);
            // The failed lookup is not cached.
            Assert.False(IsCached(sessionId));
        }
    }
}

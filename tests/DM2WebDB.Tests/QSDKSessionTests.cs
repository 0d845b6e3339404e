/*
 * Tests sessions on two levels: QSDKSessionHelper, whose database calls log their procedure and
 * then fail, and SessionManager, which keeps sessions in memory. CreateSession takes the numeric
 * user id from a cache entry keyed "USERINFO_FOR_" plus the user GUID, so seeding that entry lets
 * the session call go out with a known id. Tokens made by ConstructToken carry its three names and
 * the session id, and the other token helpers read each of them back without the database.
 * SessionManager matches ids without regard to case and sends expired sessions to
 * sec_DeleteQSDKSession.
 */
using System;
using DM2WebDB.DorneNia;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>Web-console sessions and tokens (QSDKSessionHelper, SessionManager).</summary>
    public class QSDKSessionTests
    {
        [Fact]
        public void SessionOfAKnownUserLogsItsProcedureAndFailsWithoutTheServer()
        {
            // A user the cache already knows (as after an earlier lookup), so only the session
            // itself needs the database.
            string userGuid = Guid.NewGuid().ToString();
            string sessionGuid = Guid.NewGuid().ToString();
            // The list holds the GUID, the id and a name; the logged @userId of 4242 comes from
            // its second element.
            DM2WebLib.DM2Cache.CacheImpl.Add("USERINFO_FOR_" + userGuid, new System.Collections.Generic.List<string> { userGuid, "4242", "test-ses" },
                DM2WebLib.DM2Cache.CacheImpl.CacheEntity.CLIENT_BACKUPSET);
            string token = "unset";
            bool created = true;
            string log = TestLog.During(() => created = QSDKSessionHelper.CreateSession(sessionGuid, userGuid, "test-host", 30, out token, 3, "test-device"));
            Assert.False(created);
            // On failure the out token is set to the empty string, not left at "unset".
            Assert.Equal(string.Empty, token);
            Assert.Contains("Executing [QSDK_CreateSession] with @guid:[" + sessionGuid + "] , @userId:[4242] , @clientHostName:[test-host] , @consoleType:[3] , @timeout:[30] , @deviceId:[test-device]", log);
        }

        [Fact]
        public void UserOfATokenIsLookedUpUnderTheTokensSession()
        {
            string sessionGuid = Guid.NewGuid().ToString();
            string token;
            Assert.True(QSDKSessionHelper.ConstructToken("test-cs", "test-client", "test-tokuser", sessionGuid, out token));
            string userGuid = "unset", userName = "unset";
            int userId = -5;
            bool found = true;
            // The session id is taken from the token itself and sent to QSDK_GetSessionInfo with
            // updateLastAccessedTime 0 and an empty location.
            string log = TestLog.During(() => found = QSDKSessionHelper.GetUserInfoForToken(token, out userGuid, out userId, out userName));
            Assert.False(found);
            // A failed lookup resets the user id from -5 to 0.
            Assert.Equal(0, userId);
            Assert.Contains("Executing [QSDK_GetSessionInfo] with @guid:[" + sessionGuid + "] , @updateLastAccessedTime:[0] , @location:[]", log);
        }

        [Fact]
        public void LogoutRemovesTheSessionWithTheLogoutAuditFlag()
        {
            string sessionGuid = Guid.NewGuid().ToString();
            bool removed = true;
            string log = TestLog.During(() => removed = QSDKSessionHelper.RemoveSession(sessionGuid, "test-location"));
            Assert.False(removed);
            // A logout passes the caller's location and uses audit flag 1.
            Assert.Contains("Executing [sec_DeleteQSDKSession] with @sessionID:[" + sessionGuid + "] , @location:[test-location] , @auditFlag:[1]", log);
        }

        [Fact]
        public void TokenIsBuiltAndReadBack()
        {
            string sessionGuid = Guid.NewGuid().ToString();
            string token;
            Assert.True(QSDKSessionHelper.ConstructToken("test-cs", "test-client", "test-tokuser", sessionGuid, out token));
            Assert.NotEqual(string.Empty, token);

            Assert.Equal(sessionGuid, QSDKSessionHelper.GetSessionIdFromToken(token));
            // Passing the client name the token was built with still yields the same session id.
            Assert.Equal(sessionGuid, QSDKSessionHelper.GetSessionIdFromToken(token, "test-client"));
            Assert.Equal("test-cs", QSDKSessionHelper.getCsNameFromToken(token));
            string csName = "", csClientName = "";
            QSDKSessionHelper.getCsInfoFromToken(token, ref csName, ref csClientName);
            Assert.Equal("test-cs", csName);
            Assert.Equal("test-client", csClientName);
            Assert.Equal("test-tokuser", QSDKSessionHelper.getTokenObj(token).userName);

            // A token that cannot be read names no session.
            Assert.Equal(string.Empty, QSDKSessionHelper.GetSessionIdFromToken("this is not a token"));
        }

        [Fact]
        public void InMemorySessionsAreAddedFoundAndExpire()
        {
            // The timer that reconciles with the database is set never to fire here.
            var manager = new SessionManager(int.MaxValue);
            string live = "test-live-" + Guid.NewGuid();
            // Adds a session with user id 51, a name, a host and a timeout of 30.
            Assert.True(manager.AddNewSession(live, 51, "test-ann", "test-host", 30));

            int userId;
            string userName, host;
            int lastAccess;
            // Session ids are matched without regard to case.
            Assert.True(manager.GetSessionInfo(live.ToUpperInvariant(), true, out userId, out userName, out host, out lastAccess, "test-office"));
            Assert.Equal(51, userId);
            Assert.Equal("test-ann", userName);
            Assert.Equal("test-host", host);
            // Last access is stamped in UnixTime seconds when the session is added, so it must be
            // within a minute of now.
            Assert.True(manager.UnixTime - lastAccess < 60);
            ApiMsg.SessionAudit audit = manager.GetSession(live);
            Assert.Equal(live, audit.sessionId);
            Assert.Equal("test-office", audit.location);
            Assert.Equal(51, audit.user.userId);

            // Last used two minutes ago with a one-minute timeout: expired, so it is refused and
            // its removal (audit flag 3, time-out) goes to the database.
            string expired = "test-expired-" + Guid.NewGuid();
            // The extra arguments set the last access to 120 seconds before now, against a timeout
            // of 1.
            Assert.True(manager.AddNewSession(expired, 52, "test-old", "test-host", 1, manager.UnixTime - 120, false));
            bool found = true;
            string log = TestLog.During(() => found = manager.GetSessionInfo(expired, false, out userId, out userName, out host, out lastAccess));
            Assert.False(found);
            // A refused lookup reports user id -1 and a null user name.
            Assert.Equal(-1, userId);
            Assert.Null(userName);
            Assert.Contains("Executing [sec_DeleteQSDKSession] with @sessionID:[" + expired + "] , @location:[] , @auditFlag:[3]", log);
        }
    }
}

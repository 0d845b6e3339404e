/*
 * Keeps an in-memory cache of web sessions, keyed by session guid and ignoring letter case, backed
 * by the database through csSecurity. Lookups try memory first, fall back to the database, and
 * cache what they find. A recurring timer reconciles memory with the database and logs out idle
 * sessions. Removals that end a session update the database first and drop the memory entry only
 * if that succeeds, while sync-only removals touch memory alone. Most writers take sessionLock and
 * swap in modified clones instead of editing the stored object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Timers;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    public class SessionManager
    {
        /// <summary>
        /// ConcurrentDictionary protects each single call, but not the read-clone-swap sequences in
        /// UpdateSession and SetWebConsoleUrl, the add paths, or single-guid memory removal; this
        /// lock covers those.
        /// </summary>
        private readonly object sessionLock = new object();

        /// <summary>
        /// Fallback timeout in minutes for sessions that the database returns with a timeout of 0;
        /// it is read once in the constructor.
        /// </summary>
        private readonly int qsdkPersistSessionTimeout;
        /// <summary>
        /// Because of the OrdinalIgnoreCase comparer, guids that differ only in letter case map to
        /// the same entry.
        /// </summary>
        private ConcurrentDictionary<string, SessionInfo> sessionMap = new ConcurrentDictionary<string, SessionInfo>(StringComparer.OrdinalIgnoreCase);
        private const string appName = "WebServer";
        /// <summary>
        /// System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread, so
        /// the sync runs alongside request threads.
        /// </summary>
        private Timer timeoutTimer;
        private readonly int sessionCheckTimeout;
        private EvDebugDM2Wrapper logger;

        /// <summary>
        /// Log labels for the flag codes passed to RemoveSession and RemoveSessionFromMemory;
        /// GetFlagString maps codes 0 to 7 onto these.
        /// </summary>
        private const string ACTIVE = "Active session";
        private const string KILLED = "Kill session";
        private const string TIMEOUT = "Timeout session";
        private const string LOGOUT = "Logout session";
        private const string CHANGEPWD = "Change password";
        private const string FORGOTPWD = "Forgot password";
        private const string TIMESKEW = "Time skew";
        private const string REMOVEDFROMDB = "Removed from DB";

        /// <summary>
        /// sessionCheckTimeout is the sync interval in milliseconds, the unit System.Timers.Timer
        /// uses.
        /// </summary>
        public SessionManager(int sessionCheckTimeout)
        {
            this.sessionCheckTimeout = sessionCheckTimeout;
            this.timeoutTimer = new Timer(this.sessionCheckTimeout);
            this.timeoutTimer.Elapsed += this.timeoutTimer_Elapsed;
            this.timeoutTimer.Enabled = true;

            this.qsdkPersistSessionTimeout = dmSetting.getQSDKPersistSessionTimeOut();
            logger = LogUtil.getLogger(appName);
        }

        /// <summary>
        /// Sends all in-memory sessions to csSecurity.UpdateSessions, which fills updatedSessions
        /// with the database's view of them. It then reconciles memory with that view and logs out
        /// sessions idle past their timeout. Any exception is logged and swallowed, so the timer
        /// keeps firing.
        /// </summary>
        private void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Determine the updated sessions
                List<SessionInfo> updatedSessions = new System.Collections.Generic.List<SessionInfo>();
                // These snapshots let the map change while the sync runs; the key list is taken
                // after the database call.
                List<SessionInfo> sessionsInMemory = sessionMap.Values.ToList();

                csSecurity security = new csSecurity();
                security.UpdateSessions(sessionsInMemory, ref updatedSessions);
                List<string> inMemId = sessionMap.Keys.ToList();

                //If its a distributed environment, then When client is in Vcloud A and goes to vCloud B,
                //the webserverA will think that user is still active as there may  be a change in the time skew.
                //So remove sessions not present in DB from memory and also compare last access time.
                if (updatedSessions != null && updatedSessions.Count > 0)
                {
                    // Reconciliation runs only when the database returned at least one session, so
                    // an empty result never clears the map. Guids in memory but missing from that
                    // result are dropped from memory only, with flag 7; the database is not called
                    // for them.
                    IEnumerable<string> updatedIds = updatedSessions.Select(guid => guid.SessionGuid);
                    foreach (string id in inMemId.Except(updatedIds))
                    {
                        logger.DebugLvl("SessionManager.timeoutTimer_Elapsed", 2, "Removing session [{0}] for user [{1}] from memory as corresponding record in database doesn't exist.", id, sessionMap[id].UserName);
                        RemoveSessionFromMemory(id, 7);
                    }
                    // A session whose database last access time is newer than the in-memory one
                    // was used outside this copy. It is dropped from memory with flag 6, so the
                    // next GetSessionInfo reloads it from the database. For example, memory 1000
                    // and database 1200 removes it; equal values keep it.
                    foreach (SessionInfo updatedSession in updatedSessions)
                    {
                        //check if time skew is there.Remove from memory if current time is lesser than last access time
                        SessionInfo currentSessionHandle = new SessionInfo();
                        if (sessionMap.TryGetValue(updatedSession.SessionGuid, out currentSessionHandle))
                        {
                            if (updatedSession.LastAccessTime > currentSessionHandle.LastAccessTime)
                            {
                                RemoveSessionFromMemory(updatedSession.SessionGuid, 6);
                            }
                        }

                    }
                }
                // A session is expired once now minus LastAccessTime reaches TimeoutInSeconds.
                // With Timeout 30 (1800 s) and a last access of 1000, it expires at 2800 and is
                // still valid at 2799; GetSessionInfo uses the matching < test.
                List<string> expired = sessionMap.Where(session => this.UnixTime - session.Value.LastAccessTime >= session.Value.TimeoutInSeconds).Select(session => session.Key).ToList();

                // Remove expired sessions from memory after commiting to DB
                int flag = 3; //Time-out
                foreach (string sessionGuid in expired)
                {
                    // Flag 3 sends the timeout to the database before the memory entry goes. If
                    // the database call fails, the entry stays and is tried again on the next
                    // tick.
                    if (!RemoveSession(sessionGuid, string.Empty, flag))
                    {
                        logger.DebugLvl("SessionManager.timeoutTimer_Elapsed", 2, "Failed to remove session [{0}] from memory", sessionGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("SessionManager.timeoutTimer_Elapsed", ex);
            }
        }

        /// <summary>
        /// The default interval is 240 milliseconds between sync runs.
        /// </summary>
        public SessionManager()
            : this(240)
        {
        }

        /// <summary>
        /// Sets the out parameters to the invalid-session values (userId -1, null strings, 0) and
        /// returns false, so callers can return its result directly.
        /// </summary>
        private bool AssignErrorValues(out int userId, out string username, out string clientHostname, out int lastAccessTime)
        {
            // Assigning the default and error values
            userId = -1;
            username = null;
            clientHostname = null;
            lastAccessTime = 0;

            return false;
        }

        /// <summary>
        /// Returns the in-memory session's fields, optionally refreshing its last access time and
        /// location first. The refresh edits a clone and swaps it in with TryUpdate against the
        /// original reference. If a concurrent replacement wins, the current map value is read back
        /// instead. If the guid is absent, the error values are returned.
        /// </summary>
        private bool UpdateSession(string sessionGuid, bool bUpdateLastAccessTime, out int userId, out string username, out string clientHostname, out int lastAccessTime, string location="")
        {
            // Locking to ensure synchronous access for updating sessions.
            // This will ensure that if several parallel requests comes with the same session guid,
            // then only one request will be allowed to update the last access time.
            // Other threads will have to wait until the lock is released.
            lock (sessionLock)
            {
                //Get the sessionInfo which contains all the details denoting this particular session.
                SessionInfo sessionInMemory;
                if (sessionMap.TryGetValue(sessionGuid, out sessionInMemory))
                {
                    bool bIsUpdated = true;

                    SessionInfo sessionInfo = sessionInMemory.Clone();
                    if (bUpdateLastAccessTime)
                    {
                        sessionInfo.LastAccessTime = this.UnixTime;
                        // The location changes only when the new value is non-blank and differs
                        // ignoring case; an empty location keeps the old one.
                        if (!string.IsNullOrWhiteSpace(location) && !String.Equals(sessionInfo.Location, location, StringComparison.OrdinalIgnoreCase))
                        {
                            sessionInfo.Location = location;
                        }
                        logger.DebugLvl("SessionManager::UpdateSession", 10, "Updated Session {1} for user: [{2}] lastAccessTime = {0}", sessionInfo.LastAccessTime, sessionGuid, sessionInfo.UserName);
                        bIsUpdated = sessionMap.TryUpdate(sessionGuid, sessionInfo, sessionInMemory);
                    }

                    //If the comparison-update succeeded or if the session guid is in the session map, then return successful.
                    if (bIsUpdated || sessionMap.TryGetValue(sessionGuid, out sessionInfo))
                    {
                        // Load the corresponding values to the output variables
                        userId = sessionInfo.UserId;
                        username = sessionInfo.UserName;
                        clientHostname = sessionInfo.ClientHostName;
                        lastAccessTime = sessionInfo.LastAccessTime;

                        return true;
                    }
                }
            }

            logger.DebugLvl("SessionManager::UpdateSession", 5, "Session {0} is invalid", sessionGuid);
            return this.AssignErrorValues(out userId, out username, out clientHostname, out lastAccessTime);
        }

        /// <summary>
        /// Builds a SessionAudit from memory or, if the guid is absent, from the database via
        /// csSecurity.GetSession, caching a database hit in memory. Returns null for a blank guid
        /// or when the database has no such session.
        /// </summary>
        public ApiMsg.SessionAudit GetSession(string sessionGuid)
        {
            if (string.IsNullOrWhiteSpace(sessionGuid))
            {
                logger.DebugLvl("SessionManager.GetSession", 10, "Invalid session guid");
                return null;
            }

            SessionInfo value;
            ApiMsg.SessionAudit session = new ApiMsg.SessionAudit();
            if (this.sessionMap.TryGetValue(sessionGuid, out value))
            {
                session = new ApiMsg.SessionAudit();
                session.user = new CvEntitiesMsg.UserEntity();
                session.location = value.Location;
                session.user.userId = value.UserId;
                session.user.userName = value.UserName;
                session.sessionId = value.SessionGuid;
                session.lastAccessedTime = value.LastAccessTime;
                session.host = value.ClientHostName;
            }
            else if (!string.IsNullOrEmpty(sessionGuid))
            {
                int tmp;
                // Not available so get it from DM
                session = new csSecurity().GetSession(sessionGuid, false, string.Empty, out tmp);
                if (null != session)
                {
                    logger.DebugLvl("SessionManager.GetSession", 5, "Found session [{0}] for user [{1}] in database", sessionGuid, session.user.userName);
                    // tmp carries the database timeout, which AddNewSession replaces with the
                    // global QSDK timeout when it is 0. Passing false keeps the stored last access
                    // time instead of stamping now.
                    this.AddNewSession(sessionGuid, session.user.userId, session.user.userName, session.host, tmp, (int)session.lastAccessedTime, false);
                }
            }
            return session;
        }

        /// <summary>
        /// A session in memory and not yet expired is served by UpdateSession. A guid missing from
        /// memory is looked up in the database under a named mutex and cached on success. A session
        /// in memory but expired is logged out with flag 3 and reported invalid.
        /// </summary>
        public bool GetSessionInfo(string sessionGuid, bool bUpdateLastAccessTime, out int userId, out string username, out string clientHostname, out int lastAccessTime, string location="")
        {
            SessionInfo value;
            bool existInMemory = this.sessionMap.TryGetValue(sessionGuid, out value);
            if (existInMemory && (this.UnixTime - value.LastAccessTime) < value.TimeoutInSeconds)
            {
                return this.UpdateSession(sessionGuid, bUpdateLastAccessTime, out userId, out username, out clientHostname, out lastAccessTime, location);
            }

            int timeout;
            if (!existInMemory)
            {
                // The mutex named after the guid makes concurrent first lookups of the same guid
                // wait for each other. The map is checked again after acquiring it, so only the
                // first caller queries the database and later callers read its cached entry.
                using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, sessionGuid))
                {
                    if (mutex.WaitOne())
                    {
                        try
                        {
                            bool retVal = this.sessionMap.TryGetValue(sessionGuid, out value);
                            bool ret = retVal;
                            // Not available in memory so query from DM
                            if (!retVal)
                            {
                                ret = new csSecurity().GetSessionInfo(sessionGuid, bUpdateLastAccessTime, out userId, out username, out clientHostname, out lastAccessTime, out timeout, string.Empty);
                                if (ret)
                                {
                                    // A timeout of 0 from the database becomes
                                    // qsdkPersistSessionTimeout minutes.
                                    if (timeout == 0)
                                    {
                                        timeout = this.qsdkPersistSessionTimeout;
                                    }
                                    logger.DebugLvl("SessionManager.GetSessionInfo", 10, "Found session [{0}] in Database, user: [{3}] timeout: [{1}] minutes, lastAccessedTime: [{2}]", sessionGuid, timeout, lastAccessTime, username);
                                    retVal = this.AddNewSession(sessionGuid, userId, username, clientHostname, timeout, lastAccessTime, bUpdateLastAccessTime, location);
                                    logger.DebugLvl("SessionManager.GetSessionInfo", 10, "Add session [{0}] in memory successful? [{1}]", sessionGuid, retVal);
                                }
                                else
                                {
                                    logger.DebugLvl("SessionManager.GetSessionInfo", 10, "Session [{0}] doesn't exist in Database", sessionGuid);
                                    this.AssignErrorValues(out userId, out username, out clientHostname, out lastAccessTime);
                                }
                            }
                            else
                            {
                                //This session existed in memory, but time out has exceeded.
                                userId = value.UserId;
                                username = value.UserName;
                                clientHostname = value.ClientHostName;
                                lastAccessTime = value.LastAccessTime;
                            }
                            // True only if the session exists and, when it was loaded from the
                            // database, was also added to memory.
                            return ret && retVal;
                        }
                        catch (Exception e)
                        {
                            // After logging, control falls through once the mutex is released and
                            // the error values are returned.
                            logger.logException("SessionManager.GetSessionInfo", e);
                        }
                        finally
                        {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            }
            else
            {
                int flag = 3; //Time-out
                logger.DebugLvl("SessionManager.GetSessionInfo", 10, "Removing timed out session: [{0}]", sessionGuid);
                RemoveSession(sessionGuid, string.Empty, flag);
            }

            return this.AssignErrorValues(out userId, out username, out clientHostname, out lastAccessTime);
        }

        /// <summary>
        /// Drops one entry from memory only, without the database; the lookup just supplies the
        /// user name for the log. Returns false when the guid is not in the map.
        /// </summary>
        private bool RemoveSessionFromMemory(string sessionGuid, int flag = 1)
        {
            string logText = "SessionManager::RemoveSessionFromMemory";

            // Locking to ensure that only one page request will be allowed to logout at a time.
            // Other requests with the same session guid will have to wait for the current request to complete.
            lock (sessionLock)
            {
                SessionInfo session;
                string username = string.Empty;
                if (!string.IsNullOrWhiteSpace(sessionGuid) && sessionMap.TryGetValue(sessionGuid, out session))
                {
                    username = session.UserName;
                    logger.DebugLvl(logText, 1, "Trying to remove session from memory for user: [{1}] because of [{2}] operation, Logged out sessionId: [{0}]", sessionGuid, username, this.GetFlagString(flag));
                }

                return sessionMap.TryRemove(sessionGuid, out session);
            }
        }

        /// <summary>
        /// Scans every in-memory session, since one user can own several guids.
        /// </summary>
        private List<string> GetSessionIdsForUserId(int userId)
        {
            return sessionMap.Values.Where(s => s.UserId == userId).Select(s => s.SessionGuid).ToList();
        }

        /// <summary>
        /// Drops every in-memory session of the user without calling the database. The result is
        /// that of the last removal attempted, and false when the user has none.
        /// </summary>
        public bool RemoveSessionFromMemory(int userId, int flag = 1)
        {
            bool ret = false;
            List<string> sessionGuids = GetSessionIdsForUserId(userId);
            if (sessionGuids != null)
            {
                foreach (string id in sessionGuids)
                {
                    ret = RemoveSessionFromMemory(id, flag);
                }
            }
            return ret;
        }

        /// <summary>
        /// An empty or null list succeeds without touching the database or memory. Otherwise the
        /// database removes all listed sessions in one call, and the &amp;&amp; skips the memory
        /// step if that call fails.
        /// </summary>
        public bool RemoveSessions(ApiMsg.LogoffUsersRequest req, int flag)
        {
            if (req.sessions == null || req.sessions.Count == 0)
            {
                return true;
            }
            return new csSecurity().RemoveSessions(req) && this.RemoveSessionsFromMemory(req.sessions, flag);
        }

        /// <summary>
        /// Matches the request's guids against the map keys ignoring case and ends each one through
        /// RemoveSession, which also calls the database for each session. It returns false at the
        /// first failure and leaves the rest in place.
        /// </summary>
        private bool RemoveSessionsFromMemory(List<string> sessions, int flag)
        {
            List<string> removed = sessionMap.Keys.Where(s => sessions.Contains(s, StringComparer.OrdinalIgnoreCase)).ToList();
            foreach (string sessionGuid in removed)
            {
                if (!RemoveSession(sessionGuid, string.Empty, flag))
                {
                    return false;
                }
            }

            return true;
        }

        private string GetFlagString(int flag)
        {
            switch (flag)
            {
                case 0:
                    return ACTIVE;
                case 5:
                    return CHANGEPWD;
                case 4:
                    return FORGOTPWD;
                case 2:
                    return KILLED;
                case 1:
                    return LOGOUT;
                case 3:
                    return TIMEOUT;
                case 6:
                    return TIMESKEW;
                case 7:
                    return REMOVEDFROMDB;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Removes the database record with the given location and flag first, and drops the memory
        /// entry only if that succeeds. A blank guid counts as success, and the memory lookup only
        /// feeds the log line.
        /// </summary>
        public bool RemoveSession(string sessionGuid, string location = "", int flag = 1)
        {
            string logText = "SessionManager::RemoveSession";

            if (String.IsNullOrWhiteSpace(sessionGuid))
            {
                return true;
            }

            string username = string.Empty;
            SessionInfo session = new SessionInfo();
            if (!string.IsNullOrWhiteSpace(sessionGuid) && sessionMap.TryGetValue(sessionGuid, out session))
            {
                username = session.UserName;
                logger.DebugLvl(logText, 1, "Trying to logout user: [{1}] because of [{2}] operation, Logged out sessionId: [{0}]", sessionGuid, username, this.GetFlagString(flag));
            }

            return new csSecurity().RemoveSession(sessionGuid, location, flag) && this.RemoveSessionFromMemory(sessionGuid, flag);
        }

        // Add a new session to the sessions map
        public bool AddNewSession(string sessionGuid, int userId, string username, string clientHostname, int timeout)
        {
            // Stamps the new session with the current time; a timeout of 0 is replaced by the
            // global QSDK timeout. If the guid already exists, AddOrUpdate keeps the existing
            // entry and only refreshes its last access time, discarding the new values. The stored
            // value is never null here, so the result is true.
            SessionInfo session = new SessionInfo();

            session.LastAccessTime = UnixTime;
            session.SessionGuid = sessionGuid;
            session.UserId = userId;
            session.UserName = username;
            session.ClientHostName = clientHostname;
            session.Timeout = timeout != 0 ? timeout : new csSecurity().GetGlobalQSDKSessionTimeout();
            session.WebConsoleUrl = string.Empty;

            // Locking to ensure that only one page request will be allowed to login at a time.
            // Other requests with the same session guid will have to wait for the current request to complete.
            lock (sessionLock)
            {
                logger.DebugLvl("SessionManager.AddNewSession", 5, "Adding session: [{0}] for user: [{1}]", sessionGuid, username);
                return sessionMap.AddOrUpdate(sessionGuid, session, (key, oldval) => this.UpdateLastAccessTime(oldval)) != null;
            }
        }

        /// <summary>
        /// Used as the AddOrUpdate update delegate, it edits the stored instance in place rather
        /// than cloning it.
        /// </summary>
        private SessionInfo UpdateLastAccessTime(SessionInfo info)
        {
            info.LastAccessTime = this.UnixTime;
            return info;
        }

        /// <summary>
        /// Unlike the other overload, it takes the last access time from the caller unless
        /// bUpdateLastAccessedTime is set, and it records the location. An existing guid keeps its
        /// entry, with only a fresh last access time.
        /// </summary>
        public bool AddNewSession(string sessionGuid, int userId, string username, string clientHostname, int timeout, int lastAccessedTime, bool bUpdateLastAccessedTime, string location="")
        {
            SessionInfo session = new SessionInfo();

            session.LastAccessTime = (bUpdateLastAccessedTime) ? this.UnixTime : lastAccessedTime;
            session.SessionGuid = sessionGuid;
            session.UserId = userId;
            session.UserName = username;
            session.ClientHostName = clientHostname;
            session.Timeout = timeout != 0 ? timeout : new csSecurity().GetGlobalQSDKSessionTimeout();
            session.WebConsoleUrl = string.Empty;
            session.Location = location;
            // Locking to ensure that only one page request will be allowed to login at a time.
            // Other requests with the same session guid will have to wait for the current request to complete.
            lock (sessionLock)
            {
                logger.DebugLvl("SessionManager.AddNewSession", 5, "Adding session: [{0}] for user: [{1}] ", sessionGuid, username);
                return sessionMap.AddOrUpdate(sessionGuid, session, (key, oldval) => this.UpdateLastAccessTime(oldval)) != null;
            }
        }

        /// <summary>
        /// Swaps in a clone carrying the new URL via TryUpdate; an unknown guid is ignored.
        /// </summary>
        public void SetWebConsoleUrl(string sessionGuid, string webConsoleUrl)
        {
            // Locking to ensure synchronous access for updating sessions.
            // This will ensure that if several parallel requests comes with the same session guid,
            // then only one request will be allowed to update the session.
            // Other threads will have to wait until the lock is released.
            lock (sessionLock)
            {
                SessionInfo sessionInMemory;
                if (sessionMap.TryGetValue(sessionGuid, out sessionInMemory))
                {
                    //take a copy of the object.
                    SessionInfo sessionInfo = sessionInMemory.Clone();
                    sessionInfo.WebConsoleUrl= webConsoleUrl;
                    sessionMap.TryUpdate(sessionGuid, sessionInfo, sessionInMemory);
                }
            }
        }

        /// <summary>
        /// Returns null when the session is not in memory, even if the database has it.
        /// </summary>
        public string GetWebConsoleUrl(string sessionGuid)
        {
            SessionInfo session;
            if (sessionMap.TryGetValue(sessionGuid, out session))
            {
                return session.WebConsoleUrl;
            }
            return null;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, the unit LastAccessTime uses; the int cast
        /// drops fractional seconds.
        /// </summary>
        public int UnixTime
        {
            get { return (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds); }
        }
    }
}

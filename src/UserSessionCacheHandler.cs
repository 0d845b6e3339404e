/*
 * Keeps an in-process map of session ids to last-access times so that session checks can usually
 * skip the database, and pushes those times to the database on a timer. isSessionValid is the
 * entry point: it refreshes a cached id, or asks the database and then caches the id. A static
 * timer calls updateSessionCacheEntries, which writes recently used entries as XML to the database
 * in one bulk update, drops ids the update reports back, then evicts entries idle longer than the
 * sliding expiration. Every read and write of the map goes through the one shared
 * ReaderWriterLockSlim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.Threading;
using System.Timers;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.DM2Cache;
using DM2WebDB.SQL2005;
using DM2WebDB.DorneNia;

namespace DM2WebDB
{
    /// <summary>
    /// Static class, so the map, lock and timer are shared by every caller in the process.
    /// </summary>
    public static class UserSessionCacheHandler
    {
        private static readonly DM2WebLib.EvDebugDM2Wrapper logger = LogUtil.getLogger();
        private static readonly ReaderWriterLockSlim lockObj = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps each session id to its last access time in UTC; guarded by lockObj.
        /// </summary>
        private static Dictionary<string, DateTime> sessionIdMap = new Dictionary<string, DateTime>();
        /// <summary>
        /// Seconds an entry may go untouched before removeOldEntries evicts it; defaults to 600.
        /// </summary>
        private static int slidingExpirationTime = dmSetting.GetSettingIntValue("USERSESSION_SLIDING_EXPIRATION_MAP_InSec", 600);
        /// <summary>
        /// Zero means the timeout has not been read yet; see TimeOut.
        /// </summary>
        private static int timeout = 0;
        private static int DEFAULT_DBUPDATEINTERVAL_InMS = 5*60*1000;
        /// <summary>
        /// Static field initializers run in textual order, so DEFAULT_DBUPDATEINTERVAL_InMS must
        /// stay declared above this line or the fallback would read 0.
        /// </summary>
        private static int DBUPDATEINTERVAL_InMS = dmSetting.GetSettingIntValue("USERSESSION_SYNC_INTERVAL_WITH_DB_InMS", DEFAULT_DBUPDATEINTERVAL_InMS);
        private static System.Timers.Timer timer = null;

        /// <summary>
        /// Session timeout in minutes, read from settings on first use and stored in timeout; while
        /// the setting yields 0 it is read again on each access.
        /// </summary>
        private static int TimeOut
        {
            get
            {
                if( timeout == 0 )
                {
                    timeout = dmSetting.getSessionTimeOut();
                }
                return timeout;
            }
        }

        /// <summary>
        /// Starts the repeating sync timer once, when the class is first touched, unless
        /// ENABLE_USERSESSION_SYNC is false. With the default interval of 5*60*1000 = 300000 ms the
        /// sync runs every five minutes on a thread-pool thread.
        /// </summary>
        static UserSessionCacheHandler()
        {
            if( timer == null && dmSetting.GetSettingBoolValue("ENABLE_USERSESSION_SYNC", true) )
            {
                timer = new System.Timers.Timer(DBUPDATEINTERVAL_InMS);
                timer.Elapsed += new ElapsedEventHandler(updateSessionCacheEntries);
                timer.AutoReset = true;
                timer.Enabled = true;
                logger.DebugLvl("UserSessionCacheHandler", 2, "DB Update interval time {0}ms", DBUPDATEINTERVAL_InMS );
            }
        }

        /// <summary>
        /// Returns true if the session is in the map, or if the database holds a non-minimum last
        /// access time for it, in which case the id is cached with the current time. Null or blank
        /// ids and any exception give false.
        /// </summary>
        public static bool isSessionValid(string sessionId)
        {
            string methodName = "isSessionValid";
            bool retVal = false;
            try
            {
                if( string.IsNullOrWhiteSpace(sessionId) )
                {
                    return false;
                }

                DateTime lastAccessTime = DateTime.MinValue;
                // On a hit getLastAccessTime also stamps the entry with the current time, so
                // lastAccessTime comes back as the moment of this call.
                if( !getLastAccessTime(sessionId, ref lastAccessTime) )
                {
                    dmUserSession session = new dmUserSession();
                    if( session.getLastAccessTime(sessionId, TimeOut, ref lastAccessTime) && lastAccessTime != DateTime.MinValue )
                    {
                        // The entry is stamped with the current time, not the time read from the
                        // database.
                        addSession(sessionId, DateTime.UtcNow);
                        retVal = true;
                    }
                    else
                    {
                        logger.DebugLvl(methodName, 2, "Couldnt find valid access time for sessionid [{0}] ", sessionId );
                        retVal = false;
                    }
                }
                else
                {
                    if( lastAccessTime != DateTime.MinValue && ((DateTime.UtcNow - lastAccessTime).TotalMinutes < TimeOut) )
                    {
                        logger.DebugLvl(methodName, 10, "Valid sesssion for sessionid [{0}], accesstime [{1}] ", sessionId, lastAccessTime );
                        retVal = true;
                    }
                    else
                    {
                        logger.DebugLvl(methodName, 2, "Session have timed out for sessionid [{0}], accesstime [{1}] ", sessionId, lastAccessTime );
                        retVal = false;
                    }
                }
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true only when the id is already cached; it then writes the current UTC time
        /// into the entry and hands that time back. A write lock is taken because the lookup also
        /// updates the entry.
        /// </summary>
        public static bool getLastAccessTime(string sessionId, ref DateTime lastAccessTime)
        {
            string methodName = "getLastAccessTime";
            bool retVal = false;
            try
            {
                if( !string.IsNullOrWhiteSpace(sessionId) )
                {
                    using( ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObj) )
                    {
                        lockManager.WriteLock();
                        if( sessionIdMap.ContainsKey(sessionId) )
                        {
                            retVal = true;
                            lastAccessTime = DateTime.UtcNow;
                            sessionIdMap[sessionId] = lastAccessTime;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Inserts the id or overwrites its time if it is already present, so repeated calls for
        /// one id never throw on a duplicate key.
        /// </summary>
        public static void addSession(string sessionId, DateTime lastAccessTime)
        {
            string methodName = "addSession";
            try
            {
                if( string.IsNullOrWhiteSpace(sessionId) )
                {
                    return;
                }
                using( ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObj) )
                {
                    lockManager.WriteLock();
                    if( !sessionIdMap.ContainsKey(sessionId) )
                    {
                        sessionIdMap.Add(sessionId, lastAccessTime);
                        logger.DebugLvl(methodName, 2, "Adding sessionid [{0}] with time [{1}] to hash", sessionId, lastAccessTime.ToString());
                    }
					else
					{
						sessionIdMap[sessionId] = lastAccessTime;
					}
                }
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
            }
        }

        /// <summary>
        /// Removes one id from the map only; the database row is untouched.
        /// </summary>
        public static void deleteSession(string sessionId)
        {
            string methodName = "deleteSession";
            try
            {
                if( string.IsNullOrWhiteSpace(sessionId) )
                {
                    return;
                }
                using( ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObj) )
                {
                    lockManager.WriteLock();
                    if( sessionIdMap.ContainsKey(sessionId) )
                    {
                        sessionIdMap.Remove(sessionId);
                        logger.DebugLvl(methodName, 2, "Removing sessionid [{0}] from hash", sessionId);
                    }
                }
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
            }
        }

        /// <summary>
        /// Removes a batch of ids under a single write lock; ids not in the map are skipped.
        /// </summary>
        private static void deleteSessions(List<string> sessionIds)
        {
            string methodName = "deleteSessions";
            try
            {
                if( sessionIds == null || sessionIds.Count == 0 )
                {
                    return ;
                }
                using( ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObj) )
                {
                    lockManager.WriteLock();
                    foreach(string sessionId in sessionIds)
                    {
                        if( sessionIdMap.ContainsKey(sessionId) )
                        {
                            sessionIdMap.Remove(sessionId);
                            logger.DebugLvl(methodName, 2, "Removing sessionid [{0}] from hash", sessionId);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
            }
        }

        /// <summary>
        /// Builds the XML sent to the bulk update, holding only a read lock. Only entries touched
        /// within the sync interval plus 30 seconds are included: with the 300000 ms default, an
        /// entry last used 320 seconds ago is sent and one used 340 seconds ago is not. Times are
        /// written in the sortable "s" format.
        /// </summary>
        private static string getXMLString()
        {
            string retVal = string.Empty;

            using( ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObj) )
            {
                lockManager.ReadLock();
                if( sessionIdMap.Count > 0 )
                {
                    DateTime now = DateTime.UtcNow;
                    retVal = (new XElement("SessionMap", 
                                            sessionIdMap.Where(row => (now - row.Value).TotalMilliseconds <= (DBUPDATEINTERVAL_InMS + 30000))
                                                .Select(row => new XElement("session", new XAttribute("id", row.Key), new XAttribute("lastaccesstime", row.Value.ToString("s")))) )
                             ).ToString();
                    // An element with no children serializes as "<SessionMap />", so that case
                    // becomes an empty string and the caller skips the database call.
                    if( string.Equals("<SessionMap />", retVal ?? string.Empty) )
                    {
                        retVal = string.Empty;
                    }

                }
            }
            return retVal;
        }

        /// <summary>
        /// Timer callback. Exceptions are logged and swallowed so that a failed run does not affect
        /// later ticks. When there is nothing to send it returns early, and removeOldEntries is not
        /// called on that tick.
        /// </summary>
        private static void updateSessionCacheEntries(Object source, ElapsedEventArgs e)
        {
            string methodName = "updateSessionCacheEntries";
            try
            {
                string xmlString = getXMLString();
                if( string.IsNullOrWhiteSpace(xmlString) )
                {
                    logger.DebugLvl(methodName, 4, "No entries found for session. Sync not required");
                    return ;
                }
                logger.DebugLvl(methodName, 10, "Going to sync for xml [{0}]", dbBase.FormatStringForLogging(xmlString) );
                
                List<string> invalidSessionIds = new List<string>();
                // The bulk update fills invalidSessionIds with ids the database rejected; they are
                // dropped from the map so the next check goes back to the database.
                new dmUserSession().UpdateUserSessionBulk(xmlString, invalidSessionIds);

                if( invalidSessionIds.Count > 0 )
                {
                    deleteSessions(invalidSessionIds);
                }

                removeOldEntries();
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
            }
        }

        /// <summary>
        /// Evicts entries idle longer than slidingExpirationTime. For example, with 600 seconds an
        /// entry last used 601 seconds ago is removed.
        /// </summary>
        private static void removeOldEntries()
        {
            string methodName = "removeOldEntries";
            try
            {
                List<string> sessionKeys = new List<string>();
                using( ReadWriterLockMgr lockManager = new ReadWriterLockMgr(lockObj) )
                {
                    lockManager.ReadLock();
                    DateTime now = DateTime.UtcNow;
                    // Keys are gathered inside the read-locked block and deleted only after it
                    // closes, so the write lock in deleteSessions is not requested from inside
                    // this block; the lock is created without recursion support.
                    sessionKeys = sessionIdMap.Select(keyset => new { keyset, lastaccesstime = keyset.Value })
                                              .Where(a => (now - a.lastaccesstime).TotalSeconds > slidingExpirationTime)
                                              .Select(a => a.keyset.Key).ToList();
                }
                if( sessionKeys != null && sessionKeys.Count > 0 )
                {
                    logger.DebugLvl(methodName, 2, "Some of the keys falls under sliding expiration. So removing from cache. Sessions : {0}", string.Join(",", sessionKeys.ToArray()) );
                    deleteSessions(sessionKeys);
                }
            }
            catch(Exception ex)
            {
                logger.logException(methodName, ex);
            }
        }
    }
}

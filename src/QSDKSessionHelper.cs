using System;
using System.Collections.Generic;
using System.Web;
using System.Timers;

using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia;
using QSDKLoginDataContract;
using DM2ContentIndexingMsg;
using ApiMsg;

using CVQSDKApiCsWrapper;

namespace DM2WebDB
{
    /// <summary>
    /// Static front for session and token handling. When in-memory session management is on,
    /// sessions are served from a process-wide SessionManager; otherwise each call goes to the
    /// database through csSecurity.
    /// </summary>
    public class QSDKSessionHelper
    {
        private static object lockObj = new object();
        /// <summary>
        /// -1 means not loaded yet. The first call to GetKeepAliveSessionTimeout fills it from the
        /// database.
        /// </summary>
        private  static int keepAliveSessionTimeout = -1; //This needs to be obtained from the DB


        private static SessionManager sessionmanager;

        /// <summary>
        /// Lazily builds the single SessionManager using double-checked locking. This returns null
        /// whenever in-memory management is disabled, so callers check the flag before using it.
        /// </summary>
        private static SessionManager InMemSessionManager
        {
            get
            {
                if ((sessionmanager == null) && (dmConf.IsInMemSessionMgmtEnabled == true))
                {
                    lock (lockObj)
                    {
                        // Checked again inside the lock so that two threads racing past the first
                        // check do not both create a manager.
                        if (sessionmanager == null)
                        {
                            int sessionCleanupTimeout = dmConf.SessionCleanupTimeout;
                            sessionmanager = new SessionManager(sessionCleanupTimeout);
                        }
                    }
                }

                return sessionmanager;
            }
        }

        public static bool GetUserInfo(ref int userId, ref string userGuid, ref string userName)
        {
            return dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName);
        }

        /// <summary>
        /// Obtian the SessionId from token
        /// </summary>
        /// <param name="token">token created during login</param>
        public static string GetSessionIdFromToken(string token, string csClientName = "")
        {
            if (string.IsNullOrEmpty(csClientName))
                return new csSecurity().GetSessionIdFromToken(token, "");
            else
                return new csSecurity().GetSessionIdFromToken(token, csClientName);
        }

        /// <summary>
        /// Determine if a password change is enforced at next logon.
        /// </summary>
        /// <returns>1 if a password chang is enforced at next logon; 0 otherwise.</returns>
        public static bool IsForcePasswordChangeEnabled(int userId)
        {
            return new csSecurity().IsForcePasswordChangeEnabled(userId);
        }

        /// <summary>
        /// This function construct token with current format
        /// based on dorneniaer name, userName and sessionGUID
        /// </summary>
        public static bool ConstructToken(string csName, string clientHostName, string userName, string sessionGUID, out string token)
        {
            return new csSecurity().ConstructToken(csName, clientHostName, userName, sessionGUID, out token);
        }

        /// <summary>
        /// Creates a new session in the database when a user logs in. It also returns the token
        /// correspoinding to the session
        /// </summary>
        public static bool CreateSession(string sessionGUID, string userGuid, string clientHostName, int timeout, out string token, int consoleType = (int)Client64xConstants.ClientType.CLIENT_TYPE_WEB_CONSOLE, string deviceId = "")
        {
            // Outputs are set before the user lookup, so a failed lookup returns false with an
            // empty token.
            token = string.Empty;
            int userId = 0;
            string userName = string.Empty;

            //Usernames are case insensitive. Below implementation gets UserName and UserID from UserGUID
            if (!GetUserInfo(ref userId, ref userGuid, ref userName))
            {
                return false;
            }

            //Create a session only in DB. This session will not be stored
            //in memory
            bool retVal = new csSecurity().CreateSession(sessionGUID, userId, userName, clientHostName, timeout, consoleType, out token, true, deviceId);

            //Create a session in memory if the QA is NOT deployed
            if (dmConf.IsInMemSessionMgmtEnabled == true && retVal == true)
            {
                // The in-memory copy is added only after the database session succeeded. If adding
                // it fails, the method returns false even though the database row already exists.
                retVal = retVal && InMemSessionManager.AddNewSession(
                    sessionGUID,
                    userId, 
                    userName, 
                    clientHostName, 
                    timeout);
            }

            return retVal;
        }

        /// <summary>
        /// This function gets token and secret from database for given appkey
        /// </summary>
        public static bool getSecretForAppkey(string appKey, out string token, out string secret)
        {
            return new csSecurity().getSecretForAppkey(appKey, out token, out secret);
        }

        /// <summary>
        /// Gets the session data for the session identified by the session GUID
        /// </summary>
        public static SessionAudit GetSession(string sessionGuid)
        {
            // The in-memory and database paths are mutually exclusive here. With the flag on, the
            // database is never consulted.
            if(dmConf.IsInMemSessionMgmtEnabled == true)
            {
                return InMemSessionManager.GetSession(sessionGuid);
            }

            return new csSecurity().GetSession(sessionGuid);
        }

        /// <summary>
        /// Updates the last accessed time in the DM_Session table
        /// Returns a boolean indicating whether the Last accessed time was updated or not
        /// </summary>
        public static bool GetSessionInfo(string sessionGUID, bool bUpdateLastAccessedTime, out int userId, out string userName, out string clientHostName, out int lastAccessTime, string location="")
        {
            if(dmConf.IsInMemSessionMgmtEnabled == true)
            {
                //CS is not defnied, hence log it in web
                LogUtil.getLogger("WebServer").DebugLvl("QSDKSessionHelper::GetSessionInfo", DMSysLogging.Log_Max, "Retrieving session info from in memory cache for sessionGuid: {0}", sessionGUID);
                return InMemSessionManager.GetSessionInfo(sessionGUID, bUpdateLastAccessedTime, out userId, out userName, out clientHostName, out lastAccessTime, location);
            }
            else
            {
                LogUtil.getLogger("WebServer").DebugLvl("QSDKSessionHelper::GetSessionInfo", DMSysLogging.Log_Max, "Retrieving session info from database for sessionGuid: {0}", sessionGUID);
                int consoleType = 0;
                // The database path also yields a console type, which this overload discards.
                return new csSecurity().GetSessionInfo(sessionGUID, bUpdateLastAccessedTime, out userId, out userName, out clientHostName, out lastAccessTime, out consoleType, location);
            }
        }

        /// <summary>
        /// Overloaded version of GetSessoinInfo that does not require consolidated last access tme
        /// </summary>
        public static bool GetSessionInfo(string sessionGUID, bool bUpdateLastAccessedTime, out int userId, out string userName, out string clientHostName, string location = "")
        {
            int lastAccessTime = 0;
            return GetSessionInfo(sessionGUID, bUpdateLastAccessedTime, out userId, out userName, out clientHostName, out lastAccessTime, location);
        }

        /// <summary>
        /// Function to update the session membership attributes of a user
        /// </summary>
        public static bool UpdateSession(string sessionGUID, string location = "")
        {
            int userId = 0;
            string userName = string.Empty;
            string clientHostName = string.Empty;

            LogUtil.getLogger("WebServer").DebugLvl("QSDKSessionHelper::UpdateSession", DMSysLogging.Log_Max, "Received update session request for session guid: {0}", sessionGUID);
            // Updating a session is just a lookup with bUpdateLastAccessedTime set to true.
            return GetSessionInfo(sessionGUID, true, out userId, out userName, out clientHostName, location);
        }

        /// <summary>
        /// This function be should be called by a comman server function only
        /// to remove the session data
        /// </summary>
        public static bool RemoveSession(string sessionGUID, string location = "", int flag = (int)SessionMgmt.USER_OPERATION_LOGGED_OUT)
        {
            if(dmConf.IsInMemSessionMgmtEnabled == true)
            {
                return InMemSessionManager.RemoveSession(sessionGUID, location, flag);
            }
            else 
            {
                return new csSecurity().RemoveSession(sessionGUID, location, flag);
            }
        }

        /// <summary>
        /// Function to remove multiple sessions of a user or remove all session of a user
        /// </summary>
        public static bool RemoveSessions(LogoffUsersRequest req, int flag)
        {
            if (dmConf.IsInMemSessionMgmtEnabled == true)
            {
                return InMemSessionManager.RemoveSessions(req, flag);
            }
            else
            {
                // The flag is used only by the in-memory path; the database removal takes just the
                // request.
                return new csSecurity().RemoveSessions(req);
            }
        }

        /// <summary>
        /// Obtain user info for the given token
        /// </summary>
        /// <param name="token">QSDK token for the user</param>
        /// <param name="userGUID"></param>
        /// <param name="userId">Set to the user Id when the session is valid, else 0 if session is invalid</param>
        /// <param name="userName">Set to the user name when the session is valid, else empty string if session is invalid</param>
        /// <returns></returns>
        public static bool GetUserInfoForToken(string token, out string userGUID, out int userId, out string userName)
        {
            userId = 0;
            userName = String.Empty;
            userGUID = String.Empty;

            // No client name is passed, so the session id is resolved with an empty csClientName.
            string sessionGUID = QSDKSessionHelper.GetSessionIdFromToken(token);
            string clientHostName = string.Empty;

            //Do not update last accessed time
            if (!GetSessionInfo(sessionGUID, false, out userId, out userName, out clientHostName, ""))
            {
                if (dmConf.LogWebserverSessionInfo == true)
                {
                    LogUtil.getLogger("WebServer").DebugLvl("QSDKSessionHelper::GetUserInfoForToken", 5, "Session info not found for : token {0}, userId {1}, userName {2}, clientHostName {3}", token, userId, userName, clientHostName);
                }
                return false;
            }

            // The user id and name from the session are passed by ref, and the lookup can
            // overwrite them and fill in the GUID.
            return GetUserInfo(ref userId, ref userGUID, ref userName);
        }

        /// <summary>
        /// Function to get the inner contents of the token transformed into an object after decrypting the token. 
        /// </summary>
        public static QLoginTokenInfo getTokenObj(string token)
        {
            string csName      = string.Empty;
            string csUserName  = string.Empty;
            string sessionGUID = string.Empty;

            string plainToken  = dmConf.GetDecryptedPassword(token);
            QAllTokenInfo tokenInfo = new QAllTokenInfo();
            XmlManagedMsg.XMLDecoder.ReadXml(plainToken, tokenInfo);

            // Throws if the decrypted token lists no entries. The two methods below check Count
            // first instead.
            return (tokenInfo.tokenInfo[0]);
        }
        /// <summary>
        /// Get the dorneniaer name from the token
        /// </summary>
        public static string getCsNameFromToken(string token)
        {
            string csName      = string.Empty;
            string csUserName  = string.Empty;
            string sessionGUID = string.Empty;
            string dorneNiaer     = string.Empty;


            string plainToken  = dmConf.GetDecryptedPassword(token);
            QAllTokenInfo tokenInfo = new QAllTokenInfo();
            XmlManagedMsg.XMLDecoder.ReadXml(plainToken, tokenInfo);
            if (tokenInfo.tokenInfo.Count>0)
                dorneNiaer = tokenInfo.tokenInfo[0].dorneNiaer;

            return dorneNiaer;
        }
        /// <summary>
        /// Get the dorneniaer name from the token.
        /// </summary>
        public static void getCsInfoFromToken(string token, ref string dorneNiaer, ref string csClientName)
        {
            string csUserName = string.Empty;
            string sessionGUID = string.Empty;

            string plainToken = dmConf.GetDecryptedPassword(token);
            QAllTokenInfo tokenInfo = new QAllTokenInfo();
            XmlManagedMsg.XMLDecoder.ReadXml(plainToken, tokenInfo);
            if (tokenInfo.tokenInfo.Count > 0)
            {
                dorneNiaer = tokenInfo.tokenInfo[0].dorneNiaer;
                csClientName = tokenInfo.tokenInfo[0].csClientName;
            }
        }

        /// <summary>
        /// Obtain the QSDK token for the given session
        /// </summary>
        /// <param name="sessionGUID">Session for which QSDK token is to be obtained</param>
        /// <param name="token">QSDK token for the session</param>
        /// <returns>true indicates token was successfully constructed</returns>
        public static bool GetTokenForSession(string sessionGUID, out string token)
        {
            token = string.Empty;
            bool bUpdateLastAccessedTime = false;

            String csName = dmConf.getDorneNiaHostName();
            string clientHostName = string.Empty;
            String userName = String.Empty;
            int userId = 0;

            // The session is read without touching its last-access time, so getting a token does
            // not extend the session.
            if (!GetSessionInfo(sessionGUID, bUpdateLastAccessedTime, out userId, out userName, out clientHostName, ""))
            {
                return false;
            }

            return ConstructToken(csName, clientHostName, userName, sessionGUID, out token);
        }

        /// <summary>
        /// Obtain the QSDK token and username for given session.
        /// Every thing from user info is used because user by default upper cased user name is saved in LoginName while 
        /// login and token is saved in UMUsers tables
        /// </summary>
        /// <param name="sessionGUID">Session for which QSDK token is to be obtained</param>
        /// <param name="token">QSDK token for the session</param>
        /// <param name="userName">out username</param>
        /// <returns>true indicates token was successfully constructed</returns>
        public static bool GetTokenAndUsernameForSession(string sessionGUID, out string token, out string userName)
        {
            token = string.Empty;
            // Unlike GetTokenForSession, this refreshes the last-access time.
            bool bUpdateLastAccessedTime = true;

            String csName = dmConf.getDorneNiaHostName();
            string clientHostName = string.Empty;
            int userId = 0;

            if (!GetSessionInfo(sessionGUID, bUpdateLastAccessedTime, out userId, out userName, out clientHostName, ""))
            {
                return false;
            }

            return ConstructToken(csName, clientHostName, userName, sessionGUID, out token);
        }

        /// <summary>
        /// Stores the Webconsole URL with the session guid in an in-memory data-structure.
        /// When a new session is created via the user login, we also have a mapping
        /// of the session guid to web console url.
        /// Later, if the performance utility server needs to communicate with the webserver,
        /// it looks up the urlconsole hashmap to obtain the URL for communication ! The URL to connect
        /// to the webserver could be a reverse-proxy URL or the load-balancer URL or the webserver URL itself.
        /// </summary>
        public static void SetWebConsoleUrlForSession(string sessionGUID, string webConsoleUrl)
        {
            // URLs are kept only in memory. With the flag off, nothing is stored and the getter
            // returns null.
            if (dmConf.IsInMemSessionMgmtEnabled == true)
            {
                InMemSessionManager.SetWebConsoleUrl(sessionGUID, webConsoleUrl);
            }
        }


        /// <summary>
        /// Returns the Webconsole URL for the specified session guid..
        /// When a new session is created via the user login, we also have a mapping
        /// of the session guid to web console url.
        /// Later, if the performance utility server needs to communicate with the webserver,
        /// it looks up the urlconsole hashmap to obtain the URL for communication ! The URL to connect
        /// to the webserver could be a reverse-proxy URL or the load-balancer URL or the webserver URL itself.
        /// </summary>
        public static string GetWebConsoleUrlForSession(string sessionGUID)
        {
            if (dmConf.IsInMemSessionMgmtEnabled == true)
            {
                return InMemSessionManager.GetWebConsoleUrl(sessionGUID);
            }
          
            return null;    
        }

        /// <summary>
        /// Function to return the Global QSDK session timeout value from EdMGlobalsParams
        /// </summary>
        /// <returns></returns>
        public static int GetKeepAliveSessionTimeout()
        {
            // The value is cached for the process lifetime. If the database returns -1, it is
            // fetched again on every call.
            if (keepAliveSessionTimeout == -1)
            {
                keepAliveSessionTimeout = new csSecurity().GetGlobalQSDKSessionTimeout();
            }

            return keepAliveSessionTimeout;
        }

        /// <summary>
        /// Obtain the Source/Archive type for the given userId
        /// </summary>
        public static ProviderServiceType GetProviderType(int userId)
        {
            return new csSecurity().GetProviderTypeForUser(userId);
        }
        
        /// <summary>
        /// Obtain the Source/Archive type for the given userId
        /// </summary>
        public static ProviderServiceType GetProviderType(int userId, 
            ref int providerId, 
            ref string providerName,
            ref int ownerProviderId,
            ref string ownerProviderName,
            ref string providerGuid,
            ref string ownerProviderGuid)
        {
            return new csSecurity().GetProviderTypeForUser( userId, 
                                                            ref providerId,
                                                            ref providerName,
                                                            ref ownerProviderId,
                                                            ref ownerProviderName,
                                                            ref providerGuid,
                                                            ref ownerProviderGuid);
        }

        /// <summary>
        /// Function to obtain the company for the current
        /// user logged in.
        /// </summary>
        /// <returns></returns>
        public static string GetCompanyForUser(int userId)
        {
            return new csSecurity().GetCompanyForUser(userId);
        }

        /// <summary>
        /// Retrives all the web servers that are connected
        /// to the command server.
        /// </summary>
        public static List<string> getWebServerList()
        {
            return new csSecurity().GetWebServers();
        }

        /// <summary>
        /// This function be should be called by a comman server function only
        /// to remove the existing sessions of a user in  session data in memory using userId
        /// </summary>
        public static void RemoveSessions(int userId, int flag = (int)SessionMgmt.USER_OPERATION_LOGGED_OUT)
        {
            // Only in-memory sessions are removed; with the flag off, this does nothing.
            if (dmConf.IsInMemSessionMgmtEnabled == true)
            {
                InMemSessionManager.RemoveSessionFromMemory(userId, flag);
            }
        }

        /// <summary>
        /// Set the token to a new expiration time. Delete old session.
        /// </summary>
        public static string RenewToken(string currentSessionId, string deviceId, out int errorCode, out string errorString)
        {
            int userId = 0;
            string userName = string.Empty;
            int timeout = 0;
            string newSessionId = string.Empty;
            string token = new csSecurity().RenewSession(currentSessionId, deviceId, out newSessionId, out userId, out userName, out timeout, out errorCode, out errorString);

            // The renewed session is mirrored in memory only when a non-blank token came back with
            // ERROR_SUCCESS. Its host name is the DorneNia client name, not the caller's host.
            if (!string.IsNullOrWhiteSpace(token) && errorCode == (int)DM2Constants.ErrorCode.ERROR_SUCCESS && dmConf.IsInMemSessionMgmtEnabled == true)
            {
                InMemSessionManager.AddNewSession(newSessionId, userId, userName, dmConf.getDorneNiaClientName(), timeout);
                InMemSessionManager.RemoveSession(currentSessionId, "", (int)SessionMgmt.USER_OPERATION_LOGGED_OUT);
            }
            return token;
        }
    }
}

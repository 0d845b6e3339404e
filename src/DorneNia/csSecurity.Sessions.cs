/*
 * Reads and writes security data for users, groups and sessions. Each method builds a SqlCommand,
 * either inline parameterised SQL or a stored procedure, and hands it to csBase.doSelectCommand or
 * csBase.doCommand, then reads result rows or output parameters. For sessions, CreateSession
 * stores a session row and calls ConstructToken to wrap the session GUID into a token through
 * dmConf. RenewSession does the same with the id its procedure issues, and GetSessionIdFromToken
 * unwraps a token back to its session id. UpdateSessions and RemoveSession keep stored sessions in
 * step with SessionInfo lists. Most methods catch exceptions, log them through a logger fetched
 * per call from LogUtil.getLogger(appName), and return a default value instead of throwing.
 */
using System;
using System.Timers;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Security.Permissions;
using DM2WebLib;

using EvDebugDM2Wrapper = DM2WebLib.EvDebugDM2Wrapper;
using SysProcess = System.Diagnostics.Process;

namespace DM2WebDB.DorneNia
{
    internal sealed partial class csSecurity : csBase
    {
        /// <summary>
        /// Stores SID for the user through the AppConfigureUserSID procedure and returns that
        /// procedure's errorCode column. Callers should treat 0 as success and anything else as
        /// failure; a result of other than exactly one row, or any exception, comes back as 1.
        /// </summary>
        internal int ConfigureUserSID(
            int userId,
            string SID)
        {
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            DebugX.DebugLvl("csSecurity::ConfigureUserSID", 5, "Received params:userID[{0}], SID : [{1}]", userId, SID);
            // Starts at failure so that an empty or multi-row result is reported as 1 rather than
            // mistaken for success.
            int errorCode = 1;

            DataTable dT = new DataTable();

            const string sproc = "AppConfigureUserSID";

            try
            {
                using (var cmd = new SqlCommand(sproc))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Parameter names are the enum member names with '@' prepended, so renaming a
                    // member of InputColumns_AppConfigureSID changes the parameter name the
                    // procedure receives.
                    cmd.Parameters.AddWithValue("@" + InputColumns_AppConfigureSID.userId.ToString(), userId);
                    cmd.Parameters.AddWithValue("@" + InputColumns_AppConfigureSID.ADSIDInfo.ToString(), SID);

                    dT = csBase.doSelectCommand(cmd);

                    if (dT != null && dT.Rows != null && dT.Rows.Count == 1)
                    {
                        // The column is found by the name of Columns_AppConfigureSID.errorCode. A
                        // NULL there makes Convert.ToInt32 throw, and the catch turns that into 1.
                        errorCode = Convert.ToInt32(dT.Rows[0][Columns_AppConfigureSID.errorCode.ToString()]);
                    }
                }
                
                // A non-zero code is only logged here; the same value is still returned to the
                // caller.
                if (errorCode != 0)
                {
                    DebugX.DebugLvl("csSecurity::ConfigureUserSID", 1, "Something went wrong in configuring umusersprop property 'User SID'");
                }
            }
            catch (Exception e)
            {
                DebugX.DebugLvl("csSecurity::ConfigureUserSID", 1, "AppConfigureSID failed for userID: [{0}]",
                    userId);
                DebugX.DebugLvl("csSecurity::ConfigureUserSID", 1, "Exception: {0}", e.ToString());
                errorCode = 1;
            }

            return errorCode;
        }

        /// <summary>
        /// Upserts the user's current 'Object ID' row in UMUSERSProp. A probe query picks UPDATE or
        /// INSERT, and the boolean from csBase.doCommand becomes the result. It returns false
        /// without writing when the probe gives no usable row. Exceptions from either query are not
        /// caught here.
        /// </summary>
        internal bool UpdateObjectID(
            int userId,
            string objectID)
        {
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            DebugX.DebugLvl("csSecurity::UpdateObjectID", 5, "Received params:userID[{0}], objectID : [{1}]", userId, objectID);

            bool status = false;
            DataTable ds;
            SqlCommand cmd;
            const string updateObjectIdSql = "UPDATE UMUSERSProp SET attrVal=@objectId WHERE attrName = 'Object ID' AND componentNameId = @userId AND modified = 0";
            const string insertObjectIdSql = "INSERT INTO UMUSERSProp(componentNameId,attrName,attrType,attrVal,created,modified) VALUES (@userId,'Object ID',1,@objectId,dbo.GetUnixTime(GETUTCDATE()),0)";
            // The outer SELECT has no FROM clause, so it yields one row. That row holds 1 when a
            // current (modified = 0) row exists and -1 when none does. If more than one current
            // row matched, SQL Server would reject the scalar subquery with an error.
            const string selectObjectIdSql = "SELECT ISNULL((SELECT 1 FROM UMUSERSProp with (nolock) WHERE attrName='Object ID' AND componentNameId =@userId AND modified=0),-1)";

            cmd = new SqlCommand(selectObjectIdSql);
            cmd.Parameters.AddWithValue("@userId", userId);
            ds = csBase.doSelectCommand(cmd);

            if (ds != null && ds.Rows != null && ds.Rows.Count == 1 && ds.Rows[0][0] != DBNull.Value)
            {
                // Example: an existing row gives 1 and takes the UPDATE path. No row gives -1 and
                // takes the INSERT path, which writes attrType 1, modified 0, and a created value
                // from dbo.GetUnixTime(GETUTCDATE()).
                if (Convert.ToInt32(ds.Rows[0][0]) == 1)
                {
                    cmd = new SqlCommand(updateObjectIdSql);

                    cmd.Parameters.AddWithValue("@objectId", objectID);
                    cmd.Parameters.AddWithValue("@userId", userId);
                }
                else
                {
                    cmd = new SqlCommand(insertObjectIdSql);

                    cmd.Parameters.AddWithValue("@userId", userId);
                    cmd.Parameters.AddWithValue("@objectId", objectID);
                }

                // Set after the branch so that whichever command was built runs as plain text.
                cmd.CommandType = CommandType.Text;
                status = csBase.doCommand(cmd);

                if (!status)
                {
                    DebugX.DebugLvl("csSecurity::UpdateObjectID", 1, "error in configuring(update/insert operation) Object ID umusersprop entry");
                }
            }

            return status;
        }

        /// <summary>
        /// Returns the email of an enabled user, or null in four cases. These are a negative
        /// userId, no enabled user with that id, a result of other than one row, and a NULL email
        /// column, which Field&lt;string&gt; maps to null.
        /// </summary>
        internal string GetUserEmailFromUserId(int userId)
        {
            string useremail = null;

            if (userId < 0) return useremail;

            DataTable ds;
            SqlCommand cmd;
            const string sql = "SELECT U.email from UMUsers as U with (nolock) where enabled = 1 and id = @userId";

            cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@userId", userId);
            ds = csBase.doSelectCommand(cmd);

            if (ds != null && ds.Rows != null && ds.Rows.Count == 1)
            {
                useremail = ds.Rows[0].Field<string>(dmSecurity.Columns_UMUsers.email.ToString());
            }

            return useremail;
        }

        /// <summary>
        /// GetUserDisplayNameFromUserId
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>userdisplayname</returns>
        internal string GetUserDisplayNameFromUserId(int userId)
        {
            string userdisplayname = null;

            if (userId < 0)
            {
                return userdisplayname;
            }

            DataTable ds;
            SqlCommand cmd;
            // Same lookup shape as GetUserEmailFromUserId, but it reads the name column. Disabled
            // users, negative ids and NULL names all give null.
            const string sql = "SELECT U.name from UMUsers as U with (nolock) where enabled = 1 and id = @userId";

            cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@userId", userId);
            ds = csBase.doSelectCommand(cmd);

            if (ds != null && ds.Rows != null && ds.Rows.Count == 1)
            {
                userdisplayname = ds.Rows[0].Field<string>(dmSecurity.Columns_UMUsers.name.ToString());
            }

            return userdisplayname;
        }

        /// <summary>
        /// GetProviderIdOfUser
        /// </summary>
        /// <param name="userId">userId</param>
        /// <param name="umDSproviderId">umDSproviderId</param>
        /// <returns>BOOL</returns>
        internal bool GetProviderIdOfUser(
            int userId,
            ref int umDSproviderId)
        {
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            // Reset before the query, so a false return always leaves umDSproviderId at 0. An
            // exception can only occur before the assignment completes.
            umDSproviderId = 0;
            bool bRet = false;
            // TOP 1 caps the result at one row, so the Count == 1 test fails only when no enabled
            // user matches or no table comes back.
            const string sql = "SELECT TOP 1 umDSproviderId FROM UMUsers with (nolock) where id = @userId and enabled = 1";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@userId", userId);
            try
            {
                DataTable ds = csBase.doSelectCommand(cmd);
                if (ds != null && ds.Rows != null && ds.Rows.Count == 1)
                {
                    umDSproviderId = Convert.ToInt32(ds.Rows[0]["umDSproviderId"]);
                    bRet = true;
                }
            }
            catch (Exception er)
            {
                DebugX.logException("csClient::GetProviderIdOfUser", er);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Returns the positive cloudId stored on an archfile row. It returns 0 for a non-positive
        /// id, a missing row or an unparsable value, and -1 when the lookup throws, so callers can
        /// tell a query error from having no cloud.
        /// </summary>
        internal int GetCloudIdForArchFile(long aFileId)
        {
            int result = 0;
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            try
            {
                if (aFileId <= 0)
                {
                    DebugX.DebugLvl("csSecurity:GetCloudIdForArchFile", 5, "Input afileId [{0}] is invalid", aFileId);
                    return result;
                }

                const string sql = "SELECT TOP 1 cloudId FROM archfile with (nolock) WHERE id= @id AND cloudId > 0";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@id", aFileId);

                DataTable ds = csBase.doSelectCommand(cmd);
                // The empty branch keeps the value TryParse wrote into result. Every other outcome
                // ends with result at 0.
                if (ds != null && ds.Rows != null && ds.Rows.Count >= 1 && int.TryParse(ds.Rows[0][0].ToString(), out result))
                {
                }
                else
                {
                    result = 0;
                }

                DebugX.DebugLvl("csSecurity:GetCloudIdForArchFile", 5, "Fetched CloudId [{0}] for input afileId [{1}", result, aFileId);
            }
            catch (Exception er)
            {
                DebugX.logException("csSecurity:GetCloudIdForArchFile", er);
                result = -1;
            }

            return result;
        }

        internal bool isUserAdmin(int userId)
        {
            bool bRet = false;
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            try
            {
                SqlCommand cmd = new SqlCommand("sec_isUserAdmin");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userid", userId);

                SqlParameter isUserAdminOut = null;
                isUserAdminOut = cmd.Parameters.Add("@o_isUserAdmin", SqlDbType.Int);
                isUserAdminOut.Direction = ParameterDirection.Output;

                // The returned table is not used; the answer is read from the output parameter
                // once the command has executed.
                csBase.doSelectCommand(cmd);
                if (isUserAdminOut != null && Convert.ToInt32(isUserAdminOut.Value) == 1)
                {
                    bRet = true;
                }

                DebugX.DebugLvl("csSecurity::isUserAdmin", 5, " isAdmin = [{0}] for userId [{1}]", bRet.ToString(), userId);
            }
            catch (Exception er)
            {
                DebugX.DebugLvl("csSecurity::isUserAdmin", 1, " Error while executing [sec_isUserAdmin] sp with userId: [{0}]", userId);
                DebugX.logException("csSecurity::isUserAdmin", er);
            }

            return bRet;
        }

        /// <summary>
        /// Writes the id of a UMUSERS row whose flags include the 0x040 bit into adminUserId, or 0
        /// when none matches or the value does not parse. It returns true on every path, including
        /// after a logged exception. The caller therefore has to inspect adminUserId, which is left
        /// unchanged if the query itself throws.
        /// </summary>
        internal bool getAdminUserId(ref int adminUserId)
        {
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            try
            {
                // TOP 1 without ORDER BY means that when several users carry the bit, whichever
                // row the server returns first is used.
                const string sqlSelect = "SELECT TOP 1 ISNULL(id, 0) FROM UMUSERS (NOLOCK) WHERE (flags & 0x040) =  0x040";
                SqlCommand cmd = new SqlCommand(sqlSelect);
                DataTable ds = csBase.doSelectCommand(cmd);
                if (ds != null && ds.Rows != null && ds.Rows.Count >= 1 && int.TryParse(ds.Rows[0][0].ToString(), out adminUserId))
                {
                }
                else
                {
                    adminUserId = 0;
                }

                DebugX.DebugLvl("csSecurity::getAdminUserId", 5, "Admin UserId [{0}]", adminUserId);
            }
            catch (Exception er)
            {
                DebugX.logException("csSecurity::getAdminUserId", er);
            }

            return true;
        }

        /// <summary>
        /// IsUserDisabled
        /// </summary>
        /// <param name="userName">userName</param>
        /// <param name="enabled">enabled</param>
        /// <returns>BOOL</returns>
        internal bool isUserDisabled(string userName, ref int enabled)
        {
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            bool bRet = false;
            // A null or blank name returns false without touching enabled.
            if (string.IsNullOrWhiteSpace(userName))
            {
                DebugX.DebugLvl("csClient::IsUserDisabled", 1, "Received empty user name.");
                return bRet;
            }

            DebugX.DebugLvl("csClient::IsUserDisabled", 5, "Received input param: userName :[{0}]", userName);
            // The query filters on enabled=1, so a match writes 1 into enabled and returns true. A
            // disabled or unknown login returns false and leaves enabled as the caller passed it.
            const string sql = "select top 1 enabled from umusers where login = @userName and enabled=1";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@userName", userName);

            try
            {
                DataTable userFlags = csBase.doSelectCommand(cmd);
                if (userFlags != null && userFlags.Rows != null && userFlags.Rows.Count == 1)
                {
                    enabled = Convert.ToInt32(userFlags.Rows[0][0]);
                    DebugX.DebugLvl("csClient::IsUserDisabled", 5, "User enable flag: [{0}]", userFlags.Rows[0][0]);
                    bRet = true;
                }
            }
            catch (Exception er)
            {
                DebugX.logException("csClient::IsUserDisabled", er);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Passes the token and csClientName to dmConf.QSDKGetSessionIdFromToken_NOSTL, which
        /// writes into a 1024-capacity buffer. It returns the buffer text, or string.Empty when
        /// that call returns non-zero.
        /// </summary>
        internal string GetSessionIdFromToken(string token, string csClientName = "")
        {
            // The buffer's own Capacity is passed as the size, so the limit given to the call and
            // the allocated size cannot drift apart.
            StringBuilder strBuf = new StringBuilder(1024);
            StringBuilder csClientNameBuf = new StringBuilder(csClientName);
            if (dmConf.QSDKGetSessionIdFromToken_NOSTL(token, strBuf, strBuf.Capacity, csClientNameBuf) != 0)
            {
                return string.Empty;
            }

            return strBuf.ToString();
        }

        // Construct token and get the token out.
        internal bool ConstructToken(
            string csName,
            string clientHostName,
            string userName,
            string sessionGUID,
            out string token)
        {
            // Cleared first so a false return never leaves the out parameter holding a partial or
            // earlier value.
            token = string.Empty;
            // The Capacity of this builder is passed as the size limit, so the token text is
            // bounded by the 1025 set here.
            StringBuilder tokenBuf = new StringBuilder(1025);
            if (dmConf.QSDKConstructTokenWrapper_NOSTL(csName, clientHostName, userName, sessionGUID, tokenBuf, tokenBuf.Capacity) != 0)
            {
                return false;
            }
            token = tokenBuf.ToString();

            return true;
        }

        internal string RenewSession(
            string currentSession,
            string deviceId,
            out string sessionId,
            out int userId,
            out string username,
            out int timeout,
            out int errorCode,
            out string errorString)
        {
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            string token = string.Empty;
            errorCode = 0;
            errorString = string.Empty;
            userId = 0;
            // This default stays in timeout on every path that does not reach the success branch
            // below.
            timeout = 10080;
            username = string.Empty;
            sessionId = string.Empty;

            try
            {
                SqlCommand cmd = new SqlCommand("sec_RenewUserSession");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@i_CurSessionId", currentSession);
                cmd.Parameters.AddWithValue("@i_DeviceId", deviceId);

                SqlParameter sessionIdOut = null;
                // These sizes cap what the procedure can hand back: 36 characters, the length of a
                // hyphenated GUID string, plus 510 for the user name and 1024 for the error text.
                sessionIdOut = cmd.Parameters.Add("@o_NewSessionId", SqlDbType.NVarChar, 36);
                sessionIdOut.Direction = ParameterDirection.Output;

                SqlParameter RetvalOut = null;
                RetvalOut = cmd.Parameters.Add("@o_errorCode", SqlDbType.Int);
                RetvalOut.Direction = ParameterDirection.Output;

                SqlParameter userNameOut = null;
                userNameOut = cmd.Parameters.Add("@o_Username", SqlDbType.NVarChar, 510);
                userNameOut.Direction = ParameterDirection.Output;

                SqlParameter errorStringOut = null;
                errorStringOut = cmd.Parameters.Add("@o_errorString", SqlDbType.NVarChar, 1024);
                errorStringOut.Direction = ParameterDirection.Output;

                SqlParameter userIdOut = null;
                userIdOut = cmd.Parameters.Add("@o_UserId", SqlDbType.Int);
                userIdOut.Direction = ParameterDirection.Output;

                SqlParameter timeOut = null;
                timeOut = cmd.Parameters.Add("@o_Timeout", SqlDbType.Int);
                timeOut.Direction = ParameterDirection.Output;

                // The boolean from doCommand is not checked; success is judged only from the
                // output parameters read after execution.
                csBase.doCommand(cmd);

                int retVal1 = 0;
                // Example: @o_errorCode 5 with a message returns an empty token, errorCode 5 and
                // that message. A NULL or 0 code falls through to the session id check.
                if (RetvalOut != null && RetvalOut.Value != DBNull.Value && int.TryParse(RetvalOut.Value.ToString(), out retVal1) && retVal1 != 0)
                {
                    if (errorStringOut != null && errorStringOut.Value != DBNull.Value)
                    {
                        errorString = errorStringOut.Value.ToString();
                    }
                    else
                    {
                        errorString = "Error in renewing token. Please check webserver logs for more details.";
                    }

                    errorCode = retVal1;
                    return token;
                }

                Guid newSessionId;
                // If @o_NewSessionId is NULL or not a GUID, nothing else is filled and the method
                // returns an empty token with errorCode 0 and an empty errorString. In that case
                // the empty token is the only sign of failure.
                if (sessionIdOut != null && sessionIdOut.Value != DBNull.Value && Guid.TryParse(sessionIdOut.Value.ToString(), out newSessionId))
                {
                    username = string.Empty;
                    if (userNameOut != null && userNameOut.Value != DBNull.Value)
                    {
                        username = userNameOut.Value.ToString();
                        // A NULL timeout or user id output becomes an empty string, and int.Parse
                        // throws on it. The catch then returns an empty token with the exception
                        // message in errorString, with username already set.
                        timeout = int.Parse(timeOut.Value.ToString());
                        userId = int.Parse(userIdOut.Value.ToString());
                        sessionId = newSessionId.ToString();
                        // The boolean from ConstructToken is not checked; if it fails, token stays
                        // empty while sessionId, userId and username are already filled.
                        ConstructToken(dmConf.getDorneNiaHostName(), dmConf.getDorneNiaClientName(), username, newSessionId.ToString(), out token);
                    }
                    else
                    {
                        errorCode = -1;
                        errorString = "Invalid username found while renewing session";
                        return token;
                    }
                }
            }
            catch (Exception er)
            {
                DebugX.logException("csSecurity::RenewSession", er);
                // errorCode is still 0 here, because every path that sets it returns before
                // anything can throw, so errorString carries the failure.
                errorString = er.Message;
            }

            return token;
        }

        /// <summary>
        /// Registers a session row through QSDK_CreateSession and, when constructToken is true,
        /// wraps the resulting GUID in a token via ConstructToken. It returns false in five cases:
        /// a result of other than one row, a non-zero or NULL errorCode, a failed token build, or
        /// an exception. With constructToken false the token stays empty even on success.
        /// </summary>
        internal bool CreateSession(string sessionGUID, int userId, string userName, string clientHostName, int timeout, int consoleType, out string token, bool constructToken = true, string deviceId = "")
        {
            string dbgHeader = "QSDKSessionHelper:CreateSession";
            EvDebugDM2Wrapper DebugX = DM2WebLib.Utils.LogUtil.getLogger(appName);
            token = string.Empty;
            try
            {
                // Starts at -1 so a NULL errorCode column is treated as failure.
                int retCode = -1;

                using (var cmd = new SqlCommand("QSDK_CreateSession"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@guid", sessionGUID);
                    cmd.Parameters.AddWithValue("@userId", userId);
                    cmd.Parameters.AddWithValue("@clientHostName", clientHostName);
                    cmd.Parameters.AddWithValue("@consoleType", consoleType);
                    cmd.Parameters.AddWithValue("@timeout", timeout);
                    cmd.Parameters.AddWithValue("@deviceId", deviceId);

                    DataTable dt = csBase.doSelectCommand(cmd);
                    if (dt == null || dt.Rows == null || dt.Rows.Count != 1)
                    {
                        return false;
                    }

                    DataRow dr = dt.Rows[0];
                    object obj = null;
                    obj = dr["errorCode"];
                    if (obj != null && !DBNull.Value.Equals(obj))
                    {
                        retCode = Convert.ToInt32(obj);
                    }

                    if (retCode != 0)
                    {
                        return false;
                    }

                    // A non-null guidOut replaces the caller's sessionGUID, so the token carries
                    // the GUID the procedure reports. A NULL guidOut keeps the GUID that was
                    // passed in.
                    obj = dr["guidOut"];
                    if (obj != null && !DBNull.Value.Equals(obj))
                    {
                        sessionGUID = Convert.ToString(obj);
                    }

                    string hostName = dmConf.getDorneNiaHostName();
                    string clientName = dmConf.getDorneNiaClientName();
                    if (constructToken && !ConstructToken(hostName, clientName, userName, sessionGUID, out token))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                DebugX.Error(dbgHeader, String.Format("Failed to create session for user # {0} / username: {1}. Exception: {2}", userId, userName, e.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the session object from GetSession into out values. False means GetSession
        /// returned null; then userId, userName, clientHostName and lastAccessTime hold their reset
        /// defaults, and timeout holds whatever GetSession wrote.
        /// </summary>
        internal bool GetSessionInfo(string sessionGUID, bool bUpdateLastAccessedTime, out int userId, out string userName, out string clientHostName, out int lastAccessTime, out int timeout, string location = "")
        {
            userId = 0;
            userName = string.Empty;
            clientHostName = string.Empty;
            lastAccessTime = 0;
            timeout = 0;
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            DebugLog.DebugLvl("GetSessionInfo", 10, "Retrieving session information from database");

            var session = GetSession(sessionGUID, bUpdateLastAccessedTime, location, out timeout);
            if (session == null)
            {
                return false;
            }

            userId = session.user.userId;
            userName = session.user.userName;
            clientHostName = session.host;
            lastAccessTime = (int)session.lastAccessedTime;
            return true;
        }

        /// <summary>
        /// Reads QSDKPersistSessionTimeOut from GXGlobalParam and returns it as an int. When no row
        /// exists, timeout keeps the Int32.MaxValue it started with and nothing is logged.
        /// </summary>
        public int GetGlobalQSDKSessionTimeout()
        {
            var res = DM2WebDB.DorneNia.csBase.doSafeSelect("SELECT TOP 1 value FROM GXGlobalParam WHERE  modified = 0 AND name = 'QSDKPersistSessionTimeOut'");
            int timeout = Int32.MaxValue;
            // TryParse runs only when a row exists, and a failed parse sets timeout to 0, which
            // the block then replaces. Example: value '30' returns 30, while 'abc' logs and
            // returns Int32.MaxValue.
            if (res != null && res.Rows.Count > 0 && !Int32.TryParse(Convert.ToString(res.Rows[0]["value"]), out timeout))
            {
                EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
                DebugLog.DebugLvl("QSDKSessionHelper::GetKeepAliveSessionTimeout()", 1, "QSDKPersistSessionTimeOut setting not found in GxGlobalParam.");
                timeout = Int32.MaxValue;
            }
            return timeout;
        }

        /// <summary>
        /// Sends the guid, last access time and location of each SessionInfo as one XML document to
        /// sec_updateQSDKSession, then replaces inDbSessions with the rows the procedure returns.
        /// It returns true whenever the call completes; if no rows come back, inDbSessions is left
        /// as the caller passed it. Any exception, including one while reading the rows, returns
        /// false without changing inDbSessions.
        /// </summary>
        internal bool UpdateSessions(
            List<SessionInfo> sessions,
            ref List<SessionInfo> inDbSessions)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            List<AppDataContract.SessionDetail> sessionDetails = new List<AppDataContract.SessionDetail>();
            foreach (var session in sessions)
            {
                var sd = new AppDataContract.SessionDetail();
                sd.guid = session.SessionGuid;
                sd.lastAccesstime = session.LastAccessTime;
                sd.location = session.Location;
                sessionDetails.Add(sd);
            }

            var sessionUpdateReq = new AppDataContract.UpdateSessionDetailsRequest()
            { sessionDetails = sessionDetails };

            try
            {
                // XMLEncoder.encode serialises the request, and the parameter is typed Xml so the
                // procedure receives an XML value rather than plain text.
                var reqStr = XmlManagedMsg.XMLEncoder.encode(sessionUpdateReq);
                var cmd = new SqlCommand()
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "dbo.sec_updateQSDKSession"
                };
                SqlParameter sqlParam = new SqlParameter("@sessions", reqStr);
                sqlParam.DbType = DbType.Xml;
                cmd.Parameters.Add(sqlParam);

                var data = csBase.doSelectCommand(cmd);
                if (data != null && data.Rows.Count > 0)
                {
                    var x = from row in data.AsEnumerable()
                            select new SessionInfo
                            {
                                // Columns are read by position: 0 is the guid (lowercased), 1 the
                                // last access time, 2 the location. A NULL column arrives as
                                // DBNull rather than null, so a NULL access time makes int.Parse
                                // throw and the method return false.
                                SessionGuid = row[0] != null ? row[0].ToString().ToLower() : string.Empty,
                                LastAccessTime = row[1] != null ? int.Parse(row[1].ToString()) : 0,
                                Location = row[2] != null ? row[2].ToString() : string.Empty
                            };
                    inDbSessions = x.ToList();
                }

                return true;
            }
            catch (Exception e)
            {
                DebugLog.logException("UpdateSessions", e);
            }

            return false;
        }

        /// <summary>
        /// Sends an encoded AppUrlConvertion request for shortURL and userId to the procedure of
        /// the same name, then decodes the first column of the first row back into that same
        /// object. It writes longURL and returns true only when the decoded longURL is non-empty.
        /// Otherwise longURL is untouched and the result is false.
        /// </summary>
        public static bool GetLongURL(int userId, string shortURL, ref string longURL)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            var urlConvReq = new AppDataContract.AppUrlConvertion();
            urlConvReq.shortURL = shortURL;
            urlConvReq.userId = userId;

            try
            {
                SqlCommand cmd = new SqlCommand("AppUrlConvertion");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_xml", XmlManagedMsg.XMLEncoder.encode(urlConvReq));

                DataTable result = csBase.doSelectCommand(cmd);
                if (result != null && result.Rows != null && result.Rows.Count > 0)
                {
                    // Decoding fills urlConvReq, the object that was encoded, so the long URL is
                    // read back from its longURL property.
                    XmlManagedMsg.XMLDecoder.ReadXml(Convert.ToString(result.Rows[0][0]), urlConvReq);
                    if (!string.IsNullOrEmpty(urlConvReq.longURL))
                    {
                        longURL = urlConvReq.longURL;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.logException("GetLongURL", e);
            }

            return false;
        }

        internal bool RemoveSession(string sessionGUID, string location = "", int flag = 1)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            try
            {
                var cmd = new SqlCommand("sec_DeleteQSDKSession");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@sessionID", sessionGUID);
                cmd.Parameters.AddWithValue("@location", location);
                cmd.Parameters.AddWithValue("@auditFlag", flag);
                return csBase.doCommand(cmd);
            }
            catch (Exception e)
            {
                DebugLog.logException("RemoveSession", e);
            }

            return false;
        }

        /// <summary>
        /// Get the primary SMTP addresses for an user.
        /// </summary>
        /// <param name="userGUID">User GUID.</param>
        /// <returns>List containg the SMTP addressess if there is a primary SMTP address else the call returns an empty list.</returns>
        internal List<string> getPrimarySMTPAddresses(string userGUID)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            List<string> primarySMTPAddress = new List<string>();
            string mailAddress = string.Empty;

            try
            {
                DebugLog.DebugLvl("getPrimarySMTPAddresses", 4, "Invoking stored procedure DM2GetPrimarySMTPAddresses for user:[{0}].", userGUID);
                SqlCommand cmd = new SqlCommand("DM2GetPrimarySMTPAddresses");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userGuid", userGUID);
                DataTable queryResults = csBase.doSelectCommand(cmd);
                if (queryResults != null && queryResults.Rows.Count > 0)
                {
                    // Each row's value in the column named by Columns_APP_GUID.name is collected;
                    // NULL and blank values are skipped and duplicates are kept. If an exception
                    // occurs, whatever was gathered so far is still returned.
                    foreach (DataRow row in queryResults.Rows)
                    {
                        if (row[dmSecurity.Columns_APP_GUID.name.ToString()] != DBNull.Value)
                        {
                            mailAddress = Convert.ToString(row[dmSecurity.Columns_APP_GUID.name.ToString()]);

                            if (!string.IsNullOrWhiteSpace(mailAddress))
                            {
                                primarySMTPAddress.Add(mailAddress);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.logException("getPrimarySMTPAddresses", e);
            }
            return primarySMTPAddress;
        }

        /// <summary>
        /// Get the primary domain for user.
        /// </summary>
        /// <param name="userGUID">UserGUID.</param>
        /// <returns>string containing the domain alias.</returns>
        internal string getPrimaryDomain(string userGUID)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            string domainAlias = string.Empty;

            try
            {
                DebugLog.DebugLvl("getPrimaryDomain", 4, "Invoking stored procedure DM2GetPrimaryDomainAlias for user:[{0}].", userGUID);
                SqlCommand cmd = new SqlCommand("DM2GetPrimaryDomainAlias");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userGuid", userGUID);
                DataTable queryResults = csBase.doSelectCommand(cmd);
                if (queryResults != null && queryResults.Rows.Count > 0)
                {
                    // Only the first row is used. A NULL value yields null through Field<string>,
                    // while no rows or an exception yield string.Empty.
                    domainAlias = queryResults.Rows[0].Field<string>(dmSecurity.Columns_APP_GUID.name.ToString());
                }
            }
            catch (Exception e)
            {
                DebugLog.logException("getPrimaryDomain", e);
            }

            return domainAlias;
        }

        /// <summary>
        /// Reads the user's current 'EULA Flag' property into EULAflag, which stays 0 when no such
        /// row exists. The result only says whether the lookup ran. It returns true with 0 for a
        /// missing row, and false after a logged exception, including a value Convert.ToInt32
        /// cannot convert.
        /// </summary>
        internal bool getEULAflag(int userId, ref int EULAflag)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            bool bRet = true; // API will desiced based on EULAflag value
            EULAflag = 0;
            DebugLog.DebugLvl("csSecurity::getEULAflag", 5, "Received input param: userId :[{0}]", userId);
            const string sql = "SELECT top 1 attrVal FROM UMUsersProp with (nolock) WHERE componentNameId = @userId AND modified = 0 AND attrName='EULA Flag'";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@userId", userId);

            try
            {
                DataTable EULAflags = csBase.doSelectCommand(cmd);
                if (EULAflags != null && EULAflags.Rows != null && EULAflags.Rows.Count == 1)
                {
                    EULAflag = Convert.ToInt32(EULAflags.Rows[0][0]);
                    DebugLog.DebugLvl("csSecurity::getEULAflag", 5, "User EULA flag: [{0}]", EULAflag);
                }
            }
            catch (Exception er)
            {
                DebugLog.logException("csSecurity::getEULAflag", er);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Returns, as text, the guid of a UMGroups row whose name matches. It returns string.Empty
        /// when none matches or the query throws.
        /// </summary>
        internal string GetCommCellGroupGuid(string name)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            string guid = string.Empty;

            try
            {
                // ISNULL replaces a NULL guid with a fixed GUID value, so a matching group always
                // produces non-empty text and string.Empty is left only for no match.
                const string selectGroupIdSql = "SELECT ISNULL(guid, cast('00000000-0000-0000-0000-000000000000' AS UNIQUEIDENTIFIER)) from UMGroups WITH(NOLOCK) where name = @name";
                SqlCommand cmd = new SqlCommand(selectGroupIdSql);
                cmd.Parameters.AddWithValue("@name", name);

                DataTable csGroups = csBase.doSelectCommand(cmd);
                if (csGroups != null && csGroups.Rows != null && csGroups.Rows.Count > 0)
                {
                    guid = Convert.ToString(csGroups.Rows[0][0]);
                }
            }
            catch (Exception er)
            {
                DebugLog.logException("csSecurity::GetCommCellGroupGuid", er);
            }

            return guid;
        }

        /// <summary>
        /// get the groupid of "Tenantname-TenantId-Admins" group. Being a member of this group implies global admin previledges
        /// for the tenant based on umdsproviderId
        /// </summary>
        /// <param name="umdsproviderId"></param>
        /// <returns></returns>
        internal int GetTenantAdminGroupId(int umdsproviderId)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            int groupId = 0;

            try
            {
                // Without ORDER BY, when several groups of the provider carry the 0x10000 bit, the
                // first row returned wins. The method returns 0 when none matches or the query
                // throws.
                const string selectGroupIdSql = "SELECT id FROM UMGroups WHERE umdsProviderId = @umdsProviderId AND groupFlags & 0x10000 = 0x10000";
                SqlCommand cmd = new SqlCommand(selectGroupIdSql);
                cmd.Parameters.AddWithValue("@umdsProviderId", umdsproviderId);

                DataTable csGroups = csBase.doSelectCommand(cmd);
                if (csGroups != null && csGroups.Rows != null && csGroups.Rows.Count > 0)
                {
                    groupId = Convert.ToInt32(csGroups.Rows[0][0]);
                }
            }
            catch (Exception er)
            {
                DebugLog.logException("csSecurity::GetTenantAdminGroupId", er);
            }

            return groupId;
        }

        /// <summary>
        /// Opposite lookup to GetCommCellGroupGuid: returns the name of the group with the given
        /// GUID, or string.Empty when none matches, the name is NULL, or the query throws.
        /// </summary>
        internal string GetCommCellGroupName(string guid)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            string name = string.Empty;

            try
            {
                const string selectGroupIdSql = "SELECT ISNULL(name, '') from UMGroups WITH(NOLOCK) where GUID = @guid";
                SqlCommand cmd = new SqlCommand(selectGroupIdSql);
                cmd.Parameters.AddWithValue("@guid", guid);

                DataTable csGroups = csBase.doSelectCommand(cmd);
                if (csGroups != null && csGroups.Rows != null && csGroups.Rows.Count > 0)
                {
                    name = Convert.ToString(csGroups.Rows[0][0]);
                }
            }
            catch (Exception er)
            {
                DebugLog.logException("csSecurity::GetCommCellGroupGuid", er);
            }

            return name;
        }

        /// <summary>
        /// Sends guidtable to sec_GetUserOrGroupNames and returns the procedure's table unchanged.
        /// It returns null for a null or empty input and after an exception, so callers must handle
        /// null.
        /// </summary>
        internal DataTable GetUserOrGroupNames(DataTable guidtable, bool fillEmptyUserNameAsGuid = true)
        {
            EvDebugDM2Wrapper DebugLog = DM2WebLib.Utils.LogUtil.getLogger(appName);
            DataTable names = null;

            try
            {
                if (guidtable != null && guidtable.Rows.Count > 0)
                {
                    SqlCommand cmd = new SqlCommand("sec_GetUserOrGroupNames");
                    SqlParameter s = cmd.Parameters.AddWithValue("@tblguids", guidtable);
                    // Setting Structured with TypeName makes ADO.NET send the DataTable as a
                    // table-valued parameter of type dbo.IdNameList. The table's columns must
                    // match that type's shape or the call fails. fillEmptyUserNameAsGuid is passed
                    // to the procedure unchanged.
                    s.SqlDbType = SqlDbType.Structured;
                    s.TypeName = "dbo.IdNameList";
                    cmd.Parameters.AddWithValue("@fillEmptyUserNameAsGuid", fillEmptyUserNameAsGuid);
                    cmd.CommandType = CommandType.StoredProcedure;

                    names = csBase.doSelectCommand(cmd);
                }
            }
            catch (Exception er)
            {
                DebugLog.logException("csSecurity::GetUserOrGroupNames()", er);
            }

            return names;
        }
    }
}

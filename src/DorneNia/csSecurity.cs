/*
 * Runs the security-related database work for a web server layer: creating and looking up users,
 * checking logins, resolving directory logins into capability bit masks, reading identity provider
 * lists and attribute maps, and fetching impersonation or company-view details. Every call goes
 * through the csBase helpers doSelectCommand, doCommand or doSafeSelect, and results come back as
 * DataTables, scalars or ref parameters. Several stored procedure names are resolved at runtime by
 * GetSPToExecute; when that lookup fails, the method returns early without touching the database.
 * Login checking is layered: IsValidGalaxyUser first updates the password version, then hands off
 * to TFA_IsValidGalaxyUser unless two-factor is off for that user. Many methods catch exceptions,
 * log them and return a default such as 0, false, null or an empty table, while GetADUserLogin
 * logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Net.Mail;

namespace DM2WebDB.DorneNia
{
    sealed internal partial class csSecurity : csBase
    {
        private const int DOMAIN_NAME = 0;
        private const int USER_NAME = 1;
        /// <summary>
        /// Logger name passed to LogUtil.getLogger by most methods here, so their entries share one
        /// log source; CanUserManageAnnotation calls getLogger with no name.
        /// </summary>
        private const string appName = "WebServer";
        private const string PLACEHOLDER_URL = "$$_URL_$$";
        private const string PLACEHOLDER_LOGIN = "$$_LOGIN_$$";
        private const string PLACEHOLDER_SECRET = "$$_SECRET_$$";
        private const string PLACEHOLDER_PIN = "$$_PIN_$$";
        private const string PLACEHOLDER_NEWLINE = "$$_NEWLINE_$$";

        private string _searchUserName;
        private string _searchDomainName;

        /// <summary>
        /// Static, so it needs no instance state; it returns the first column of the first row, or
        /// null when the table is null or has no rows.
        /// </summary>
        public static string getAssocSearchEngineForUser(string userGUID)
        {
            string searchEngineName = null;
            SqlCommand cmd;
            DataTable dt;

            cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "DM2AutoDetectSearchEngine";
            cmd.Parameters.AddWithValue("@i_userGuid", userGUID);
            // If the procedure returns a database null in that cell, Convert.ToString turns it
            // into an empty string, not null, so callers can see either null or "" for "no
            // engine".
            dt = doSelectCommand(cmd);

            if(dt != null)
            {
                if(dt.Rows.Count > 0)
                {
                    // Our stored procedure returns only one row holding our single desired value.
                    searchEngineName = Convert.ToString(dt.Rows[0][0]);
                }
            }
            return searchEngineName;
        }

        /// <summary>
        /// Returns the new user's id from the procedure's output parameter, or 0 when name
        /// resolution fails, the command fails, the output is null, or anything throws (the
        /// exception is logged).
        /// </summary>
        internal int createUser(string userGuid, string userName, string login)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            int userId = 0;
            DataTable outputTable = new DataTable();
            try
            {
                // Starts empty; GetSPToExecute fills it by ref with the resolved procedure name,
                // and when that call returns false the method returns 0 before any command is
                // built.
                string storedProcToExecute = "";

                /// <summary>
                /// Dynamic Resolution of Stored Procedure
                /// </summary>
                if (!GetSPToExecute("sec_createUserFromGUID", "99999999999999999999", ref storedProcToExecute))
                {
                    /// Unable to get Dynamic SP Name
                    return 0;
                }

                SqlCommand cmd = new SqlCommand(storedProcToExecute);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@i_userGUID", userGuid);

                cmd.Parameters.AddWithValue("@i_userName", userName);

                cmd.Parameters.AddWithValue("@i_userLogin", login);

                // The id comes back through this Int output parameter rather than a result set, so
                // it is readable only after doCommand has run.
                SqlParameter out_userId = new SqlParameter("@o_userId", SqlDbType.Int);
                out_userId.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(out_userId);
                if (doCommand(cmd))
                {
                    // A database null maps to 0, the same value used for every failure, so callers
                    // cannot tell "created but no id" apart from "not created".
                    userId = Convert.ToInt32((out_userId.Value != DBNull.Value) ? Convert.ToInt32(out_userId.Value) : 0);
                }
            }
            catch (Exception e)
            {
                evDebugDM2.logException("csSecurity::createUser", e);
            }
            return userId;
        }

        /// <summary>
        /// Looks users up by login names and by GUIDs in one query; a row matches if it fits either
        /// list.
        /// </summary>
        internal DataTable GetUsers(List<String> userNames, List<String> userGuids)
        {
            string strSql = "SELECT UserGUID, Id, login as UserName, umDSproviderId as ProviderId FROM UmUsers WITH(NOLOCK)";
            SqlCommand cmd = new SqlCommand(strSql);
            List<string> listOfWhereClause = new List<string>();

            // Both helper calls share listOfWhereClause and cmd, so the login and UserGuid
            // conditions land in one list and any values they bind end up on the same command.
            buildWhereClauseWithValues<String>(userNames, "login", listOfWhereClause, cmd, null);

            buildWhereClauseWithValues<string>(userGuids, "UserGuid", listOfWhereClause, cmd, null);

            // Conditions are joined with OR, so clauses A and B give "WHERE A OR B"; when neither
            // list produced a clause, " 1 = 0 " makes the query return no rows instead of every
            // user.
            strSql = strSql + " WHERE " + ((listOfWhereClause.Count > 0) ? (String.Join(" OR ", listOfWhereClause)) : " 1 = 0 ");
            cmd.CommandText = strSql;
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns a table with at most the matching enabled user's login; a null login is returned
        /// as '', and an unknown or disabled GUID gives zero rows.
        /// </summary>
        internal DataTable GetUserName(string userGuid)
        {
            string strSql = "SELECT isNull(login, '') as login FROM UMUsers WITH(NOLOCK) WHERE userGuid = @userGuid and enabled = 1";

            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.AddWithValue("@userGuid", userGuid);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Mirror of GetUserName: maps a login to its GUID for enabled users only, with a null GUID
        /// returned as ''.
        /// </summary>
        internal DataTable GetUserGuid(string userName)
        {
            string strSql = "SELECT isNull(UserGUID, '') as UserGUID FROM UMUsers WITH(NOLOCK) where login = @login and enabled = 1";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.AddWithValue("@login", userName);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Reads the number column of the APP_CommCell row whose id is 2; returns 0 when that row
        /// is missing, the value is null (IsNull maps it to 0), or the query throws.
        /// </summary>
        internal int GetCommCellNumber()
        {
            var presenceMgrCommCellNumber = 0;
            try
            {
                String queryCommcell = "SELECT IsNull(number, 0) FROM APP_CommCell WHERE id = 2";
                DataTable dtCommCell = csBase.doSafeSelect(queryCommcell);
                if (null != dtCommCell && dtCommCell.Rows.Count > 0)
                {
                    presenceMgrCommCellNumber = Convert.ToInt32(dtCommCell.Rows[0][0]);
                }
            }
            catch
            {

            }
            return presenceMgrCommCellNumber;
        }


        internal csSecurity() { }

        /// <summary>
        /// Copies every key reported by v.dmKeys() through the indexer, so the new object starts
        /// with the same keyed values as v.
        /// </summary>
        internal csSecurity(dbBase v)
        {
            foreach (string iKey in v.dmKeys()) { this[iKey] = v[iKey]; }
        }

        /// <summary>
        /// Asks the database function canUserAnnotate and treats any positive integer as
        /// permission; database null, no rows or an exception all give false.
        /// </summary>
        internal bool CanUserManageAnnotation(string userGuid)
        {
            var evDebugDM2 = LogUtil.getLogger();
            evDebugDM2.DebugLvl("csSecurity::CanUserManageAnnotation", (int)PriorityLevel.Priority_5, "Received params: userGuid[{0}]", userGuid);
            SqlCommand cmd;
            DataTable canUserAnnotate = new DataTable();
            Boolean isAllowed = false;
            string query = string.Empty;

            try
            {
                cmd = new SqlCommand();
                cmd.CommandText = "SELECT dbo.canUserAnnotate(@userGuid) AS IsAllowed";
                cmd.Parameters.AddWithValue("@userGuid", userGuid);

                // This formatted text is never executed; it is only handed to LogCommandError so
                // the log shows the call with the GUID filled in.
                query = String.Format("SELECT dbo.canUserAnnotate('{0}') AS IsAllowed", userGuid);

                canUserAnnotate = doSelectCommand(cmd);
                // All four checks are needed before Rows[0][0] is read, since an empty table or
                // one without columns would throw on indexing.
                if ((null != canUserAnnotate) && (null != canUserAnnotate.Rows) && (canUserAnnotate.Rows.Count > 0) && (canUserAnnotate.Columns.Count > 0))
                {
                    if (DBNull.Value != canUserAnnotate.Rows[0][0])
                    {
                        isAllowed = Convert.ToInt32(canUserAnnotate.Rows[0][0]) > 0;
                    }
                }
                else
                {
                    evDebugDM2.DebugLvl("csSecurity::CanUserManageAnnotation", 4, "No rows obtained for canUserAnnotate call.");
                }
            }
            catch (Exception ex)
            {
                LogCommandError(query, ex, evDebugDM2, "csSecurity::CanUserManageAnnotation");
            }

            evDebugDM2.DebugLvl("csSecurity::CanUserManageAnnotation", (int)PriorityLevel.Priority_3, "Response sent with value : [{0}]", isAllowed);
            return isAllowed;
        }



        /// <summary>
        /// Validates a user name and password and fills the ref outputs from the procedure's single
        /// result row; the return value is true only when retVal is positive.
        /// </summary>
        internal bool IsValidGalaxyUser(string userId, string userPswd, int localeId, ref int Id, ref string userGuid, ref string emailAddr, ref string userName, ref string errorString, ref int errorCode)
        {
            // Runs before the two-factor check, so the password version is brought up to date
            // whichever login path follows.
            checkAndUpdateUserPasswordVersion(userId);
            // When two-factor is not disabled, the TFA path handles the login and emailAddr is
            // never assigned, so it keeps the caller's value.
            if (!IsTFADisabledForUser(userId))
                return TFA_IsValidGalaxyUser(userId, userPswd, localeId, ref Id, ref userGuid, ref userName, ref errorString, ref errorCode);

            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            evDebugDM2.DebugLvl("csSecurity::IsValidGalaxyUser", (int)PriorityLevel.Priority_5, "Received params: userId[{0}], userPswd[****](masked for security purpose)", userId == null ? "null" : userId);

            SqlCommand cmd;
            DataTable gUsers = new DataTable();
            Boolean isValid = false;

            // The lookup key passed below is nameof(IsValidGalaxyUser), so renaming this method
            // changes which procedure name GetSPToExecute resolves.
            string storedProcToExecute = "";

            /// <summary>
            /// Dynamic Resolution of Stored Procedure
            /// </summary>
            if (!GetSPToExecute(nameof(IsValidGalaxyUser), "99999999999999999999", ref storedProcToExecute))
            {
                /// Unable to get Dynamic SP Name
                evDebugDM2.Error("csSecurity::IsValidGalaxyUser", "GetSPToExecute failed");
                // Returns before any ref parameter is written, so callers still see their own
                // initial values.
                return false;
            }

            try
            {
                cmd = new SqlCommand(storedProcToExecute);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidGalaxyUser.userId.ToString(), userId);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidGalaxyUser.userPswd.ToString(), userPswd);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidGalaxyUser.localeId.ToString(), localeId);

                gUsers = doSelectCommand(cmd, false);

                // Exactly one row is required; zero rows or several leave isValid false and every
                // ref parameter unchanged.
                if ((null != gUsers) && (null != gUsers.Rows) && (gUsers.Rows.Count == 1))
                {
                    isValid = (Convert.ToInt32(gUsers.Rows[0][Columns_IsValidGalaxyUser.retVal.ToString()]) > 0);
                    Id = Convert.ToInt32(gUsers.Rows[0][Columns_IsValidGalaxyUser.userId.ToString()]);
                    userGuid = Convert.ToString(gUsers.Rows[0][Columns_IsValidGalaxyUser.userGuid.ToString()]);
                    // The email column is optional in the result, so its absence gives an empty
                    // string rather than an exception.
                    emailAddr = gUsers.Columns.Contains(Columns_IsValidGalaxyUser.email.ToString()) ? Convert.ToString(gUsers.Rows[0][Columns_IsValidGalaxyUser.email.ToString()]) : string.Empty;
                    userName = Convert.ToString(gUsers.Rows[0][Columns_IsValidGalaxyUser.userName.ToString()]);
                    errorString = Convert.ToString(gUsers.Rows[0][Columns_IsValidGalaxyUser.errorString.ToString()]);
                    errorCode = Convert.ToInt32(gUsers.Rows[0][Columns_IsValidGalaxyUser.errorCode.ToString()]);
                    evDebugDM2.DebugLvl("csSecurity::IsValidGalaxyUser", (int)PriorityLevel.Priority_5, "User validated [{3}], userId[{0}], id[{1}], guid[{2}]", userId == null ? "null" : userId, Id, userGuid == null ? "null" : userGuid, isValid.ToString());
                }
            }
            catch
            {
                evDebugDM2.DebugLvl("csSecurity::IsValidGalaxyUser", (int)PriorityLevel.Priority_5, "User validation failed, userId[{0}]", userId == null ? "null" : userId);
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Swaps a reseller session for a company user through a stored procedure and returns true
        /// only when exactly one row comes back with errorCode 0.
        /// </summary>
        internal bool impersonateResellerAsCompanyUser(string originalSessionGUID, int companyId, int localeId, ref int companyUserId, ref string companyUserLogin, ref string companyUserGUID, ref string companyUserEmail, ref string originalTokenHostName, ref int errorCode, ref string errorString)
        {

            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            // Starts true and is cleared on each failure path: error code, wrong row count, or
            // exception.
            Boolean isSuccessful = true;
            evDebugDM2.DebugLvl("csSecurity::impersonateResellerAsCompanyUser", (int)PriorityLevel.Priority_10, "Received params: originalSessionGUID:[{0}] companyId:[{1}]", originalSessionGUID, companyId);

            DataTable outputTable = new DataTable();
            string storedProcToExecute = "sec_impersonateResellerAsCompanyUser";

            try
            {
                // Run as EXEC text with named parameters rather than as
                // CommandType.StoredProcedure, so the argument order in this string must match the
                // procedure's parameter order.
                string query = "EXEC " + storedProcToExecute + " @originalSessionGUID, @companyId, @localeId";
                evDebugDM2.DebugLvl("csSecurity::impersonateResellerAsCompanyUser", (int)PriorityLevel.Priority_10, "SP to call:[{0}]", query);
                SqlCommand cmd = new SqlCommand(query);
                // Null is replaced with an empty string so the parameter always carries a value.
                cmd.Parameters.AddWithValue("@originalSessionGUID", originalSessionGUID ?? string.Empty);
                cmd.Parameters.AddWithValue("@companyId", companyId);
                cmd.Parameters.AddWithValue("@localeId", localeId);
                outputTable = doSelectCommand(cmd);

                // All ref outputs are written even when errorCode is non-zero, so the caller can
                // still read errorString after a false return.
                if ((null != outputTable) && (null != outputTable.Rows) && (outputTable.Rows.Count == 1))
                {
                    companyUserId = Convert.ToInt32(outputTable.Rows[0]["companyUserId"]);
                    companyUserLogin = Convert.ToString(outputTable.Rows[0]["companyUserLogin"]);
                    companyUserGUID = Convert.ToString(outputTable.Rows[0]["companyUserGUID"]);
                    companyUserEmail = Convert.ToString(outputTable.Rows[0]["companyUserEmail"]);
                    originalTokenHostName = Convert.ToString(outputTable.Rows[0]["originalTokenHostName"]);
                    errorCode = Convert.ToInt32(outputTable.Rows[0]["errorCode"]);
                    errorString = Convert.ToString(outputTable.Rows[0]["errorString"]);

                    if(errorCode == 0)
                    {
                        evDebugDM2.DebugLvl("csSecurity::impersonateResellerAsCompanyUser", (int)PriorityLevel.Priority_10, "Fetched companyUserId[{0}] companyUserLogin [{1}] companyUserGUID [{2}] companyUserEmail [{3}] originalTokenHostName [{4}]", companyUserId, companyUserLogin, companyUserGUID, companyUserEmail, originalTokenHostName);
                    }
                    else
                    {
                        evDebugDM2.DebugLvl("csSecurity::impersonateResellerAsCompanyUser", (int)PriorityLevel.Priority_1, "Fetching reseller user Id failed with error code:[{0}] error string: [{1}] ", errorCode, errorString);
                        isSuccessful = false;
                    }
                }
                else
                {
                    evDebugDM2.DebugLvl("csSecurity::impersonateResellerAsCompanyUser", (int)PriorityLevel.Priority_1, "Failed to get reseller company user information");
                    isSuccessful = false;
                }
            }
            catch
            {
                evDebugDM2.DebugLvl("csSecurity::impersonateResellerAsCompanyUser", (int)PriorityLevel.Priority_1, "Failed to get reseller company user information");
                isSuccessful = false;
            }
            return isSuccessful;
        }

        /// <summary>
        /// Same flow and row layout as impersonateResellerAsCompanyUser, but calls
        /// sec_getCompanyViewUserDetails; true only for exactly one row with errorCode 0.
        /// </summary>
        internal bool getCompanyViewUserDetails(string originalSessionGUID, int companyId, int localeId, ref int companyUserId, ref string companyUserLogin, ref string companyUserGUID, ref string companyUserEmail, ref string originalTokenHostName, ref int errorCode, ref string errorString)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            Boolean isSuccessful = true;
            evDebugDM2.DebugLvl("csSecurity::getCompanyViewUserDetails", (int)PriorityLevel.Priority_10, "Received param: originalSessionGUID [{0}] and companyId:[{1}]", originalSessionGUID, companyId);

            DataTable outputTable = new DataTable();
            string storedProcToExecute = "sec_getCompanyViewUserDetails";
            try
            {
                string query = "EXEC " + storedProcToExecute + " @originalSessionGUID, @companyId, @localeId";
                evDebugDM2.DebugLvl("csSecurity::getCompanyViewUserDetails", (int)PriorityLevel.Priority_10, "SP to call:[{0}]", query);
                SqlCommand cmd = new SqlCommand(query);
                cmd.Parameters.AddWithValue("@originalSessionGUID", originalSessionGUID ?? string.Empty);
                cmd.Parameters.AddWithValue("@companyId", companyId);
                cmd.Parameters.AddWithValue("@localeId", localeId);
                outputTable = doSelectCommand(cmd);

                if ((null != outputTable) && (null != outputTable.Rows) && (outputTable.Rows.Count == 1))
                {
                    companyUserId = Convert.ToInt32(outputTable.Rows[0]["companyUserId"]);
                    companyUserLogin = Convert.ToString(outputTable.Rows[0]["companyUserLogin"]);
                    companyUserGUID = Convert.ToString(outputTable.Rows[0]["companyUserGUID"]);
                    companyUserEmail = Convert.ToString(outputTable.Rows[0]["companyUserEmail"]);
                    originalTokenHostName = Convert.ToString(outputTable.Rows[0]["originalTokenHostName"]);
                    errorCode = Convert.ToInt32(outputTable.Rows[0]["errorCode"]);
                    errorString = Convert.ToString(outputTable.Rows[0]["errorString"]);

                    if (errorCode == 0)
                    {
                        evDebugDM2.DebugLvl("csSecurity::getCompanyViewUserDetails", (int)PriorityLevel.Priority_10, "Fetched companyUserId[{0}] companyUserLogin [{1}] companyUserGUID [{2}] companyUserEmail [{3}] originalTokenHostName [{4}]", companyUserId, companyUserLogin, companyUserGUID, companyUserEmail, originalTokenHostName);
                    }
                    else
                    {
                        evDebugDM2.DebugLvl("csSecurity::getCompanyViewUserDetails", (int)PriorityLevel.Priority_1, "Fetching company view user Id failed with error code:[{0}] error string: [{1}] ", errorCode, errorString);
                        isSuccessful = false;
                    }
                }
                else
                {
                    evDebugDM2.DebugLvl("csSecurity::getCompanyViewUserDetails", (int)PriorityLevel.Priority_1, "Failed to get company view user information");
                    isSuccessful = false;
                }
            }
            catch
            {
                evDebugDM2.DebugLvl("csSecurity::getCompanyViewUserDetails", (int)PriorityLevel.Priority_1, "Failed to get company view user information");
                isSuccessful = false;
            }
            return isSuccessful;
        }

        /// <summary>
        /// Overload for callers that do not need the user name; it passes a local that is
        /// discarded.
        /// </summary>
        internal bool IsValidGalaxyUser(string userId, string userPswd, int localeId, ref int Id, ref string userGuid, ref string emailAddr, ref string errorString, ref int errorCode)
        {
            string userName = "";
            return IsValidGalaxyUser(userId, userPswd, localeId, ref Id, ref userGuid, ref emailAddr, ref userName, ref errorString, ref errorCode);
        }

        /// <summary>
        /// Checks a login against the two-factor procedure and, when the password is not accepted
        /// but no error is reported, emails the two-factor details to the user.
        /// </summary>
        internal bool TFA_IsValidGalaxyUser(string userId, string userPswd, int localeId, ref int Id, ref string userGuid, ref string login, ref string errorString, ref int errorCode)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            evDebugDM2.DebugLvl("csSecurity::TFA_IsValidGalaxyUser", (int)PriorityLevel.Priority_5, "Received params: userId[{0}], userPswd[****](masked for security purpose)", userId == null ? "null" : userId);

            SqlCommand cmd;
            DataTable gUsers = new DataTable();
            Boolean isValid = false;

            // TFA columns
            string userSecret = "";
            string userOTP = "";
            string userMailTo = "";
            // The procedure name is the method's own name, so renaming this method changes which
            // procedure is called.
            string storedProcToExecute = nameof(TFA_IsValidGalaxyUser);

            try
            {
                cmd = new SqlCommand(storedProcToExecute);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@" + InputColumns_TFA_IsValidGalaxyUser.loginName.ToString(), userId);
                cmd.Parameters.AddWithValue("@" + InputColumns_TFA_IsValidGalaxyUser.userPswd.ToString(), userPswd);
                cmd.Parameters.AddWithValue("@" + InputColumns_TFA_IsValidGalaxyUser.localeId.ToString(), localeId);

                // The secret, OTP and mail-to columns are read into locals only; they leave this
                // method solely through EmailTFADetails.
                gUsers = doSelectCommand(cmd, false);

                if ((null != gUsers) && (null != gUsers.Rows) && (gUsers.Rows.Count == 1))
                {
                    isValid = (Convert.ToInt32(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.retVal.ToString()]) > 0);
                    Id = Convert.ToInt32(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.userId.ToString()]);
                    userGuid = Convert.ToString(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.userGuid.ToString()]);
                    login = Convert.ToString(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.login.ToString()]);
                    userSecret = Convert.ToString(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.secret.ToString()]);
                    userOTP = Convert.ToString(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.OTP.ToString()]);
                    userMailTo = Convert.ToString(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.mailTo.ToString()]);
                    errorString = Convert.ToString(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.errorString.ToString()]);
                    errorCode = Convert.ToInt32(gUsers.Rows[0][Columns_TFA_IsValidGalaxyUser.errorCode.ToString()]);

                    evDebugDM2.DebugLvl("csSecurity::TFA_IsValidGalaxyUser", (int)PriorityLevel.Priority_5, "User validated [{3}], userId[{0}], id[{1}], guid[{2}]", userId == null ? "null" : userId, Id, userGuid == null ? "null" : userGuid, isValid.ToString());
                }
            }
            catch (Exception ex)
            {
                evDebugDM2.DebugLvl("csSecurity::TFA_IsValidGalaxyUser", (int)PriorityLevel.Priority_5, "User validation failed, userId[{0}]", userId == null ? "null" : userId);
                evDebugDM2.DebugLvl("csSecurity::TFA_IsValidGalaxyUser", (int)PriorityLevel.Priority_1, "Exception: {0}", ex.ToString());
                // On an exception the method returns false before the email step, so no two-factor
                // details are sent.
                return false;
            }

            // With retVal 0 and errorCode 0 the email branch runs and false is returned; with
            // retVal 0 and errorCode 5 the procedure's errorString is kept and false is returned.
            if (isValid)
                return true;
            if (errorCode == 0) // no error, overwrite SQL "you are locked out" input error string with TFA email sent detail string
                EmailTFADetails(Id, login, userSecret, userOTP, userMailTo, localeId, ref errorString, ref errorCode);
            return false;
        }
        /// <summary>
        /// Overload that drops the login output and forwards to the full version.
        /// </summary>
        internal bool TFA_IsValidGalaxyUser(string userId, string userPswd, int localeId, ref int Id, ref string userGuid, ref string errorString, ref int errorCode)
        {
            string userName = "";
            return TFA_IsValidGalaxyUser(userId, userPswd, localeId, ref Id, ref userGuid, ref userName, ref errorString, ref errorCode);
        }

        /// <summary>
        /// Validates a user arriving through an automatic login (the parameters carry an app key
        /// and a company name from a SAML token) and fills the user's details from a single result
        /// row.
        /// </summary>
        internal bool IsValidAutoLoginUser(string userName, int loginType, string samlAppKey, int localeId, ref int userId, ref string login, ref string displayName, ref string userGuid, 
               ref string errorString, ref int errorCode, string companyNameFromSamlToken)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            evDebugDM2.DebugLvl("csSecurity::IsValidAutoLoginUser", (int)PriorityLevel.Priority_5, "Received params: userName : [{0}], loginType :[{1}]  ", userName == null ? "null" : userName, loginType);

            SqlCommand cmd;
            DataTable gUsers = new DataTable();
            // Cleared up front so login is empty on every failure path, including when no row
            // comes back.
            login = "";
            string storedProcToExecute = "isValidAutoLoginUser";

            try
            {
                cmd = new SqlCommand(storedProcToExecute);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidAutoLoginUser.userName.ToString(), userName);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidAutoLoginUser.localeId.ToString(), localeId);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidAutoLoginUser.appKey.ToString(), samlAppKey);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidAutoLoginUser.loginType.ToString(), loginType);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsValidAutoLoginUser.companyNameFromSamlResponse.ToString(), companyNameFromSamlToken);

                gUsers = doSelectCommand(cmd);

                if ((null != gUsers) && (null != gUsers.Rows) && (gUsers.Rows.Count == 1))
                {
                    errorString = Convert.ToString(gUsers.Rows[0][Columns_IsValidAutoLoginUser.errorString.ToString()]);
                    errorCode = Convert.ToInt32(gUsers.Rows[0][Columns_IsValidAutoLoginUser.errorCode.ToString()]);
                    userId = Convert.ToInt32(gUsers.Rows[0][Columns_IsValidAutoLoginUser.userId.ToString()]);
                    login = Convert.ToString(gUsers.Rows[0][Columns_IsValidAutoLoginUser.login.ToString()]);
                    userGuid = Convert.ToString(gUsers.Rows[0][Columns_IsValidAutoLoginUser.userGuid.ToString()]);
                    displayName = Convert.ToString(gUsers.Rows[0][Columns_IsValidAutoLoginUser.displayName.ToString()]);
                    evDebugDM2.DebugLvl("csSecurity::IsValidAutoLoginUser", (int)PriorityLevel.Priority_5, "Auto Login User. errorCode:[{0}], errorString : [{1}]  , userId[{2}], login[{3}], GUID[{4}] , displayName : [{5}]", errorCode, errorString == null ? "null" : errorString, userId, login == null ? "null" : login, userGuid == null ? "null" : userGuid, displayName == null ? "null" : displayName);
                }
            }
            catch (Exception ex)
            {
                evDebugDM2.DebugLvl("csSecurity::IsValidAutoLoginUser", (int)PriorityLevel.Priority_5, "AutoLogin User validation failed, userName : [{0}]", userName);
                evDebugDM2.DebugLvl("csSecurity::IsValidAutoLoginUser", (int)PriorityLevel.Priority_1, "Exception: {0}", ex.ToString());
                return false;
            }

            // Reads userId and errorCode as they stand here, whether set from the row or left as
            // passed in; a row with userId 42 and errorCode 0 gives true, while errorCode 3 or
            // userId 0 gives false.
            if (userId == 0 || errorCode != 0)
            {
                return false;
            }
            return true;
        }



        // for the given user groups, determine what capabilty and path that
        // the user has in the galaxy database.

        internal DataTable GetADUserLogin(string userName, string domainName, string groupList, int capability, Boolean isDominoLogin, ref long bitMaskCapability, string userGuid, 
                                    string email, ref int userId, Boolean isSearch, ref int errorCode, ref string errorString, bool isFLARequest = false,
                                     bool updateSmtp = false, string canonicalName = "", int providerId = 0, string galaxyFilterXml = null)
        {

            // Nulls are turned into empty strings so the log line below and the procedure
            // parameters never see null for these three inputs.
            if(userName == null)
                userName = "";
            if(domainName == null)
                domainName = "";
            if(groupList == null)
                groupList = "";
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            evDebugDM2.DebugLvl("csSecurity::GetADUserLogin", (int)PriorityLevel.Priority_5, "Received params: userName[{0}], domainName[{1}], groupList[{2}], capability[{3}], userGuid[{4}]", userName, domainName, groupList, capability, userGuid);

            DataTable gADUsers = null;

            try
            {
                // When name resolution fails, this returns null (gADUsers is still null), not an
                // empty table as GetProviders does.
                string storedProcToExecute = "";
                /// <summary>
                /// Dynamic Resolution of Stored Procedure
                /// </summary>
                if (!GetSPToExecute("sec_ADUserLogin", "99999999999999999999", ref storedProcToExecute))
                {
                    /// Unable to get Dynamic SP Name
                    return gADUsers;
                }

                SqlCommand cmd = new SqlCommand(storedProcToExecute);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_userName.ToString(), userName);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_domainName.ToString(), domainName);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_groupList.ToString(), groupList);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_capability.ToString(), capability);
                // Booleans are sent as integers 1 or 0.
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_isDominoLogin.ToString(), isDominoLogin ? 1 : 0);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_userGuid.ToString(), userGuid);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_userEMail.ToString(), email);
                // Encodes two flags in one value: 0 when not a search, 1 for a search, 2 for a
                // search with isFLARequest; isFLARequest is ignored when isSearch is false.
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_isSearch.ToString(), isSearch ? (isFLARequest ? 2 : 1) : 0);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_updateSmtp.ToString(), updateSmtp ? 1 : 0);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_canonicalName.ToString(), canonicalName);
                cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_providerId.ToString(), providerId);

                SqlParameter cap = null;
                // Output BigInt parameter that carries the capability bit mask back into
                // bitMaskCapability.
                cap = cmd.Parameters.Add("@" + InputColumns_GetADUserLogin.o_userCap.ToString(), SqlDbType.BigInt);
                cap.Direction = ParameterDirection.Output;

                // Only added when non-empty, so with null or "" the parameter is not sent at all.
                if (!String.IsNullOrEmpty(galaxyFilterXml))
                {
                    cmd.Parameters.AddWithValue("@" + InputColumns_GetADUserLogin.i_xmlText.ToString(), galaxyFilterXml);
                }

                SqlParameter outUserId = null;
                outUserId = cmd.Parameters.Add("@" + InputColumns_GetADUserLogin.o_userId.ToString(), SqlDbType.Int);
                outUserId.Direction = ParameterDirection.Output;

                SqlParameter oErrorCode = null;
                oErrorCode = cmd.Parameters.Add("@o_errorCode", SqlDbType.Int);
                oErrorCode.Direction = ParameterDirection.Output;

                SqlParameter oErrorString = null;
                oErrorString = cmd.Parameters.Add("@o_errorString", SqlDbType.NVarChar, 1024);
                oErrorString.Direction = ParameterDirection.Output;

                // Output parameters are read only after the command has run; each one is copied to
                // its ref argument only when not DBNull, otherwise the caller's value stays.
                gADUsers = doSelectCommand(cmd);
                if (cap != null && cap.Value != DBNull.Value)
                {
                    // A direct unboxing cast, so it depends on the value arriving as Int64,
                    // matching the BigInt parameter type.
                    bitMaskCapability = (Int64)cap.Value;
                }

                if (outUserId != null && outUserId.Value != DBNull.Value)
                {
                    userId = (Int32)outUserId.Value;
                }
                if (oErrorCode != null && oErrorCode.Value != DBNull.Value)
                {
                    errorCode = (Int32)oErrorCode.Value;
                }
                if (oErrorString != null && oErrorString.Value != DBNull.Value)
                {
                    errorString = oErrorString.Value.ToString();
                }

                evDebugDM2.DebugLvl("csSecurity::GetADUserLogin", (int)PriorityLevel.Priority_3, "BitMaskcapability - [{0}], userId - [{1}], ErrorCode - [{2}], ErrorString - [{3}]",bitMaskCapability, userId, errorCode, errorString);
            }

            catch (Exception ex)
            {
                evDebugDM2.logException("csSecurity::GetADUserLogin", ex);
                // Unlike the other methods here, the exception is logged and then rethrown, so
                // callers must handle failures themselves.
                throw ex;
            }

                return gADUsers;
        }

        /// <summary>
        /// Returns the provider list from a procedure resolved at runtime; on failed resolution or
        /// an exception it returns an empty table, never null.
        /// </summary>
        internal DataTable GetProviders()
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);

            DataTable outputTable = new DataTable();
            string storedProcToExecute = "";

            /// <summary>
            /// Dynamic Resolution of Stored Procedure
            /// </summary>
            if (!GetSPToExecute("sec_getProviderList", "99999999999999999999", ref storedProcToExecute))
            {
            /// Unable to get Dynamic SP Name
            /// Return Empty Table
                return outputTable;
            }
            try
            {
                // The procedure is run as text with a literal argument 1 appended after its
                // resolved name.
                outputTable = doSafeSelect("exec " + storedProcToExecute + " 1");
            }

            catch (Exception ex)
            {
                evDebugDM2.logException("csSecurity::GetProviders", ex);
            }

            // If doSafeSelect threw, the assignment never happened, so this is still the empty
            // table created at the start.
            return outputTable;
        }

        /// <summary>
        /// Same pattern as GetProviders for the attribute map procedure, called without arguments;
        /// failure gives an empty table.
        /// </summary>
        internal DataTable GetProvidersAttributeMap()
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);

            DataTable outputTable = new DataTable();
            string storedProcToExecute = "";

            /// <summary>
            /// Dynamic Resolution of Stored Procedure
            /// </summary>
            if (!GetSPToExecute("sec_getProviderListAttributeMap", "99999999999999999999", ref storedProcToExecute))
            {
                /// Unable to get Dynamic SP Name
                /// Return Empty Table
                return outputTable;
            }
            try
            {
                outputTable = doSafeSelect("exec " + storedProcToExecute);
            }

            catch (Exception ex)
            {
                evDebugDM2.logException("csSecurity::GetProvidersAttributeMap", ex);
            }

            return outputTable;
        }

        /// <summary>
        /// Builds a map from each staticAttribute to its dynamicAttribute for the given domain;
        /// returns null when no rows come back or the query throws.
        /// </summary>
        internal Dictionary<string, string> GetProviderDynamicAttributeMap(string domainName)
        {
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);
            Dictionary<string, string> propertyMap = null;
            try
            {
                SqlCommand cmd = new SqlCommand("sec_getProviderTypeAttributeMap");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_domainName", domainName);
                DataTable outputTable = doSelectCommand(cmd);
                if (outputTable != null && outputTable.Rows.Count > 0)
                {
                    // Created only when rows exist, so "no mapping" is reported as null rather
                    // than as an empty dictionary.
                    propertyMap = new Dictionary<string, string>();

                    foreach(DataRow row in outputTable.Rows)
                    {
                        // Dictionary.Add throws on a repeated key; with rows (a,x) and (a,y) the
                        // second Add throws, the exception is logged, and the map holding only a→x
                        // is returned.
                        propertyMap.Add(Convert.ToString(row["staticAttribute"]), Convert.ToString(row["dynamicAttribute"]));
                    }
                }
                else
                    evDebugDM2.DebugLvl("csSecurity::GetProviderDynamicAttribute",(int)PriorityLevel.Priority_1,"Could not find any dynamicAttribute for domain {0}", domainName);
            }

            catch (Exception ex)
            {
                evDebugDM2.logException("csSecurity::GetProviderDynamicAttribute", ex);
            }

            return propertyMap;
        }

        //Call Stored Procedures for AWS Key
        internal string getAWSSecretKeyForUser(string userName)
        {
            string awsKey = null;
            EvDebugDM2Wrapper evDebugDM2 = LogUtil.getLogger(appName);

            //Preparing the Command
            SqlCommand cmd = new SqlCommand("GetAWSKeyForUser");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@userName", userName);
            // Declared as the ReturnValue parameter with VarChar of length 300, so the value is
            // read from the procedure's return slot rather than a result set.
            SqlParameter prm = new SqlParameter("@RETURN_VALUE", SqlDbType.VarChar, 300);
            prm.Direction = ParameterDirection.ReturnValue;
            cmd.Parameters.Add(prm);
            // The boolean result of doCommand is not checked; only the return parameter decides
            // what is returned.
            doCommand(cmd);
            object retVal = prm.Value;

            if (retVal != DBNull.Value)
            {
                // The log line records only that a value came back, not the key itself.
                evDebugDM2.DebugLvl("csSecurity::getAWSSecretKeyForUser", (int)PriorityLevel.Priority_4, "Invocation of function GetAWSKeyForUser succeeded for user: [{0}] and got output value.", userName);
                awsKey = Convert.ToString(retVal);
            }
            
            return awsKey;
        }
    }
}

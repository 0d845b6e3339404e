/*
 * Tracks failed logins and account lockouts, with all counters and lock times held in the database
 * and read through stored procedures. IncrementUnsucessfulLoginAttempts raises a user's failure
 * count. TryUnlockUserAccount runs at login and compares that count and the last lock time against
 * global limits. If the lock has run out, it calls UnlockUserAccounts, which sends the accounts to
 * clear as one XML parameter. GetLockedAccounts lists the users who are currently locked. The only
 * member state is the logger, so every decision is made from fresh database values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using ApiMsg;
using System.Xml.Serialization;
using System.Xml;
using CvEntitiesMsg;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    public class UserAccountManager
    {
        private EvDebugDM2Wrapper logger; //To log errors

        /// <summary>
        /// constructor
        /// </summary>
        public UserAccountManager()
        {
            logger = LogUtil.getLogger("WebServer");
        }
        /// <summary>
        /// function to unlock locked accounts
        /// </summary>
        /// <param name="unlockAccountsReq"></param>
        /// <returns></returns>
        public bool UnlockUserAccounts(UnlockAccountsReq unlockAccountsReq)
        {
            SqlCommand dbCmd = new SqlCommand("sec_UnlockUserAccounts");
            dbCmd.CommandType = CommandType.StoredProcedure;
            // The whole request is serialized into one XML value so that any number of accounts
            // can be unlocked in a single procedure call.
            string lockedAccountsXml = XmlManagedMsg.XMLEncoder.encode(unlockAccountsReq);
            SqlParameter xmlReqParam = new SqlParameter();
            xmlReqParam.ParameterName = "@lockedAccounts";
            xmlReqParam.DbType = DbType.Xml;
            xmlReqParam.Value = lockedAccountsXml;
            dbCmd.Parameters.Add(xmlReqParam);
            DataTable dataTable = csBase.doSelectCommand(dbCmd);
            int failures = int.MaxValue; //if an error occurs return false to prevent user logging in
            // The first cell holds the number of accounts the procedure could not unlock, so
            // success means exactly zero; a result of 2 returns false. A null, DBNull or
            // non-numeric cell goes to the else branch and also returns false.
            if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != null
                && dataTable.Rows[0][0] != DBNull.Value && int.TryParse(dataTable.Rows[0][0].ToString(), out failures))
            {
                logger.DebugLvl("UserAccountManager::UnlockUserAccounts", DebugLvls.DB_USER_ACCOUNT_API, "Number of accounts which could not be unlocked: [{0}]", failures);
                return (failures == 0);
            }
            else
            {
                logger.DebugLvl("UserAccountManager::UnlockUserAccounts", DebugLvls.DB_USER_ACCOUNT_API, "Call to unlock accounts did not return a valid data set.");
                return false;
            }
        }
        /// <summary>
        /// function to get list of locked accounts
        /// </summary>
        /// <returns></returns>
        public List<LockedAccount> GetLockedAccounts()
        {
            List<LockedAccount> lockedAccountsList = new List<LockedAccount>();
            SqlCommand dbCmd = new SqlCommand("sec_getLockedAccounts");
            dbCmd.CommandType = CommandType.StoredProcedure;
            try
            {
                DataTable dataTable = csBase.doSelectCommand(dbCmd);
                if (dataTable != null)
                {
                    foreach (DataRow drAcct in dataTable.Rows)
                    {
                        LockedAccount lockedAcct = new LockedAccount();
                        int userId = 0;
                        object uId = drAcct["USERID"];
                        // Rows whose USERID is missing or not an integer are skipped without
                        // notice.
                        if(uId != null && uId != DBNull.Value && int.TryParse(uId.ToString(), out userId))
                        {
                            lockedAcct.user = new UserEntity();
                            lockedAcct.user.userId = userId;
                            lockedAcct.user.userName = drAcct["LOGIN"].ToString();
                            // long.Parse throws on an empty or non-numeric LOCKTIME. The catch
                            // below then logs the error and rethrows, so the caller never gets a
                            // partial list.
                            lockedAcct.modifiedTime = long.Parse(drAcct["LOCKTIME"].ToString());
                            lockedAccountsList.Add(lockedAcct);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("CommonWebApi::GetLockedAccounts", ex);
                lockedAccountsList.Clear();
                throw;
            }

            logger.DebugLvl("CommonWebApi::GetLockedAccounts", DebugLvls.DB_USER_ACCOUNT_API, "[{0}] locked accounts found", lockedAccountsList.Count);

            return lockedAccountsList;
        }
        /// <summary>
        /// function to unlock account if time elasped or account was never locked
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public bool TryUnlockUserAccount(string username, out int loginAttempts, out int remainingLockTime)
        {
            // A blank name sets both outputs to int.MaxValue and denies the login without touching
            // the database.
            if (String.IsNullOrWhiteSpace(username))
            {
                loginAttempts = int.MaxValue; //should not get called with no username
                remainingLockTime = int.MaxValue;
                return false;
            }
            SqlCommand cmd = new SqlCommand("sec_getFailedLoginCount");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@username", username);
            // Exceptions from this query are not caught here and reach the caller.
            DataTable dataTable = csBase.doSelectCommand(cmd);
            int loginAttemptsTemp = 0;
            int lockTimeTemp = 0;
            // Both columns must exist and parse as ints. Otherwise control falls through to the
            // end, which treats the user as never locked.
            if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Columns.Contains("MODIFIEDTIME") &&
                dataTable.Columns.Contains("LOGINATTEMPTS") && int.TryParse(dataTable.Rows[0]["LOGINATTEMPTS"].ToString(), out loginAttemptsTemp) &&
                int.TryParse(dataTable.Rows[0]["MODIFIEDTIME"].ToString(), out lockTimeTemp))
            {
                dmGlobalParam globalParam = new dmGlobalParam();
                int AcctLockDuration = globalParam.AccountLockDuration;
                int FailedLoginAttemptLimit = globalParam.FailedLoginAttemptLimit;
                int currTime = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds; //get current time in seconds since 1970
                loginAttempts = loginAttemptsTemp;
                // MODIFIEDTIME is compared with seconds since 1970. For example, with a duration
                // of 1800, a lock time of 1,000,000 and now equal to 1,000,600, the result is 1800
                // - 1,000,600 + 1,000,000 = 1200 seconds left. Zero or less means the lock has
                // expired.
                remainingLockTime = (AcctLockDuration - currTime + lockTimeTemp);
                // Reaching the limit counts as locked: with a limit of 5, the fifth failure
                // already enters this branch.
                if (loginAttemptsTemp >= FailedLoginAttemptLimit) //check to see if we've locked the account
                {
                    if (remainingLockTime > 0) //If we're still locking the account, return false and this will prevent the user from logging in
                    {
                        logger.DebugLvl("UserAccountManager::TryUnlockUserAccount", 10, "[{0}], please wait for [{1}] seconds to unlock account", username, remainingLockTime);
                        return false;
                    }
                    else //if we're not locking the account locking, see if it's already locked and try to unlock it
                    {
                        //Unlock account if already locked
                        UnlockAccountsReq unlockAccountsReq = new UnlockAccountsReq();
                        // The lock has expired, so a one-entry unlock request is built. Login is
                        // then allowed only if the procedure reports zero failures. A USERID that
                        // does not parse is sent as 0.
                        LockedAccount lockedAccount = new LockedAccount();
                        lockedAccount.user = new UserEntity();
                        int userId = 0;
                        int.TryParse(dataTable.Rows[0]["USERID"].ToString(), out userId);
                        lockedAccount.user.userId = userId;
                        lockedAccount.user.userName = username;
                        unlockAccountsReq.lockedAccounts = new List<LockedAccount> { lockedAccount };
                        return this.UnlockUserAccounts(unlockAccountsReq);
                    }
                }
                else
                {
                    // Under the limit, the computed remaining time is discarded and reported as 0.
                    remainingLockTime = 0;
                    return true; //user has not approached account locking yet
                }
            }
            // No row, or values that do not parse, means the user is not tracked: both outputs are
            // set to 0 and login is allowed.
            loginAttempts = 0;
            remainingLockTime = 0;
            return true; //user account not locked, since there is no entry for user_id
        }
        /// <summary>
        /// function to increment unsuccessful login attempts, or create a new row if required
        /// </summary>
        /// <param name="username"></param>
        public void IncrementUnsucessfulLoginAttempts(string username)
        {
            // Blank names are ignored without any database call or log entry.
            if (String.IsNullOrWhiteSpace(username))
            {
                return;
            }
            SqlCommand cmd = new SqlCommand("sec_incrementFailedLoginCount");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@username", username);
            // The success result of doCommand is not checked, so the log line below is written
            // either way.
            csBase.doCommand(cmd);
            logger.DebugLvl("UserAccountManager::IncrementUnsucessfulLoginAttempts", 10, "Unsuccessful login attempts incremented for user: [{0}]", username);
        }
    }
}

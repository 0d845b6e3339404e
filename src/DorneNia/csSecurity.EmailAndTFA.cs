using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Text;
using DM2WebLib;
using DM2WebLib.Utils;
using CvEntitiesMsg;
using System.Data.SqlClient;
using DM2WebLib.DM2Cache;
using System.Data;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Collections.Generic;
using CV.WebServer.Handlers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// responsible for performing security operations
    /// </summary>
    sealed partial class csSecurity : csBase
    {
        /// <summary>
        /// Gets the canonical name for a user guid
        /// </summary>
        /// <param name="userGuid"> Unique user guid for the user</param>
        /// <returns></returns>
        internal string GetCanonicalName(string userGuid, string userName)
        {
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);
            string canameName = string.Empty;

            if (string.IsNullOrWhiteSpace(userGuid) && string.IsNullOrWhiteSpace(userName))
            {
                dbgLogger.DebugLvl("csClient::GetCanonicalName", DM2WebLib.Utils.EvLogLevelConst.EvLOGDEBUG, " Both username and userguid are null");
                return null;
            }

            dbgLogger.DebugLvl("csClient::GetCanonicalName", DM2WebLib.Utils.EvLogLevelConst.EvLOGDEBUG, "Received input param: userName :[{0}] userGuid :[{1}]", userName, userGuid);

            SqlCommand cmd = new SqlCommand();
            string commonPart = "select origUserGuid from UMUsers with (nolock) where enabled = 1 and ";
            if (!string.IsNullOrWhiteSpace(userGuid))
            {
                cmd.CommandText = string.Format("{0} userGuid = @userGuid", commonPart);
                cmd.Parameters.AddWithValue("@userGuid", userGuid);
            }
            else if(!string.IsNullOrWhiteSpace(userName))
            {
                cmd.CommandText = string.Format("{0} login = @userName", commonPart);
                cmd.Parameters.AddWithValue("@userName", userName);
            }

            try
            {
                DataTable dtResult = doSelectCommand(cmd);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    canameName = Convert.ToString(dtResult.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                dbgLogger.logException("csClient::GetCanonicalName", e);
            }

            return canameName;
        }

        /// <summary>
        /// Gets the canonical name for a user guid
        /// </summary>
        /// <param name="userGuid"> Unique user guid for the user</param>
        /// <returns></returns>
        internal string GetCanonicalName(string userGuid)
        {
            return this.GetCanonicalName(userGuid, null);
        }

        public int GetUserNameForEmail(string email, ref string userName)
        {
            int userId = 0;
            return GetUserInfoForEmail(email, ref userName, ref userId);
        }
        
        /// <summary>
        /// Get username for the specified email if any. The function can return
        /// -1: Error in executing the stored procedure
        ///  0: SP execution failed, the email is not associated to any user
        ///  1: Found one valid user for the given email
        /// > 1: The given email login is associated with multiple users
        /// </summary>
        /// <param name="email">Email for which username needs to be retrieved</param>
        /// <param name="userName">Holds the username if any</param>
        /// <param name="userId">Holds the userid if any</param>
        /// <returns>0 on success with userName set. non-zero on failure</returns>
        public int GetUserInfoForEmail(string email, ref string userName, ref int userId)
        {
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            int retVal = -1;
            try
            {
                dbgLogger.DebugLvl("csSecurity::GetUserInfoForEmail", DM2WebLib.Utils.EvLogLevelConst.EvLOGFUNCENTRY, "Param: email : [{0}]", email);
                SqlCommand cmd = new SqlCommand("sec_getLoginForEmail");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_email", email);
                DataTable dtResult = doSelectCommand(cmd);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    /*Result param in the SP*/
                    retVal = Convert.ToInt32(dtResult.Rows[0][0]);
                    if (retVal == 1)
                    { 
                        userName = Convert.ToString(dtResult.Rows[0][1]);
                        userId = Convert.ToInt32(dtResult.Rows[0][2]);
                        dbgLogger.Debug("csSecurity::GetUserInfoForEmail", "Replacing email login {0} with username {1} and user id {2}", email, userName, userId);
                    }
                    else
                    {
                        dbgLogger.Debug("csSecurity::GetUserInfoForEmail", "Received {0} number of usernames for email {1}, hence erroring out", retVal, email); 
                    }
                }
                else
                {
                    dbgLogger.Error("csSecurity::GetUserInfoForEmail", "Error in executing stored procedure sec_getLoginForEmail for input {0}", email);
                }
            }
            catch (Exception e)
            {
                dbgLogger.logException("csSecurity::GetUserInfoForEmail", e);
            }
            
            return retVal;
        }

        /// <summary>
        /// Gets list of users matching with the input userName and email
        /// Future, to add searching on Full name as well.
        /// </summary>
        /// <param name="userName">Username to search</param>
        /// <param name="email">Email to search</param>
        /// <param name="users">List of users matching on the search field criteria</param>
        /// <returns></returns>
        public bool GetUsersWithEmail(string userName, string email, ref List<DM2ContentIndexingDataContract.UserInfo> users)
        {
            string funcName = "csSecurity::GetUsersWithEmail";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            if (string.IsNullOrWhiteSpace(userName) && string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            string sqlCmd = "";
            SqlCommand cmd = new SqlCommand();
            if (!string.IsNullOrWhiteSpace(email))
            {
                dbgLogger.DebugLvl(funcName, EvLogLevelConst.EvLOGCODEPROFILING, "Param: [{0}]", email);
                sqlCmd = "SELECT id, name, login, userGuid,email from UMUsers with(nolock) WHERE email = @userNameorEmail";
                cmd.CommandText = sqlCmd;
                cmd.Parameters.AddWithValue("@userNameorEmail", email);
            }
            else
            {
                dbgLogger.DebugLvl(funcName, EvLogLevelConst.EvLOGCODEPROFILING, "Param: [{0}]", userName);
                sqlCmd = "SELECT id, name, login, userGuid,email from UMUsers with(nolock) WHERE login = @userNameorEmail";
                cmd.CommandText = sqlCmd;
                cmd.Parameters.AddWithValue("@userNameorEmail", userName);
            }

            try
            {
                DataTable dtResult = doSelectCommand(cmd);

                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count > 0)
                {
                    foreach (DataRow row in dtResult.Rows)
                    {
                        int userid = row.Field<int>("id");
                        string fullName = row.Field<string>("name");
                        string login = row.Field<string>("login");
                        string userGuid = row.Field<string>("userGuid");
                        email = row.Field<string>("email");

                        DM2ContentIndexingDataContract.UserInfo userInfo = new DM2ContentIndexingDataContract.UserInfo
                        {
                            userEntity = new UserEntity
                            {
                                userId = userid,
                                userGUID = userGuid,
                                userName = login,
                            },

                            fullName = fullName,
                            email = email,
                        };

                        users.Add(userInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                dbgLogger.logException(funcName, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets or sets the Username for this object. If name contains '\' the object is assumed
        /// to have DomainName\Login format and will split name into Domain\Login
        /// </summary>
        public string SearchUserName
        {
            get
            {
                return this._searchUserName;
            }
            set
            {
                if (value != null && value.Length > 0)
                {
                    // strip off any domain name if the login name is specified in DOMAIN\LOGIN format

                    this._searchUserName = value.Substring(value.LastIndexOf('\\') + 1);
                    if (value.LastIndexOf('\\') > 0)
                    {
                        this._searchDomainName = value.Substring(0, value.LastIndexOf('\\'));
                    }
                    else
                    {
                        this._searchDomainName = null;
                    }
                }
            }
        }
        /// <summary>
        /// Determine whether the configured custom email is proper
        /// </summary>
        /// <param name="customTFAEmailWithSecret">Text configured by the user for first time login</param>
        /// <param name="customTFAEmailWithoutSecret">Text configured by the user subsequent logins</param>
        /// <param name="customTFAEmailSubject">Subject text configured by the user</param>
        /// <returns> true if custom email text configured is proper, false otherwise </returns>
        private static bool IsCustomTFAEmail(string customTFAEmailWithSecret, string customTFAEmailWithoutSecret, string customTFAEmailSubject)
        {
            bool isCustom = false;

            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);
            if (    customTFAEmailWithSecret == null || customTFAEmailWithSecret == ""
                 || customTFAEmailWithoutSecret == null || customTFAEmailWithoutSecret == ""
                 || customTFAEmailSubject == null || customTFAEmailSubject == "")
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGDEBUG, "Custom e-mail content is not configured for Two Factor Authentication");
            }
            else if (!customTFAEmailWithSecret.Contains(PLACEHOLDER_URL))
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGERROR, "CustomTFAEmailWithSecret doesn't contain the placeholder {0}", PLACEHOLDER_URL);
            }
            else if (!customTFAEmailWithSecret.Contains(PLACEHOLDER_LOGIN))
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGERROR, "CustomTFAEmailWithSecret doesn't contain the placeholder {0}", PLACEHOLDER_LOGIN);
            }
            else if (!customTFAEmailWithSecret.Contains(PLACEHOLDER_SECRET))
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGERROR, "CustomTFAEmailWithSecret doesn't contain the placeholder {0}", PLACEHOLDER_SECRET);
            }
            else if (!customTFAEmailWithSecret.Contains(PLACEHOLDER_PIN))
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGERROR, "CustomTFAEmailWithSecret doesn't contain the placeholder {0}", PLACEHOLDER_PIN);
            }
            else if (!customTFAEmailWithoutSecret.Contains(PLACEHOLDER_LOGIN))
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGERROR, "CustomTFAEmailWithoutSecret doesn't contain the placeholder {0}", PLACEHOLDER_LOGIN);
            }
            else if (!customTFAEmailWithoutSecret.Contains(PLACEHOLDER_PIN))
            {
                dbgLogger.DebugLvl("csSecurity::IsCustomTFAEmail", EvLogLevelConst.EvLOGERROR, "CustomTFAEmailWithoutSecret doesn't contain the placeholder {0}", PLACEHOLDER_PIN);
            }
            else
            {
                isCustom = true;
            }

            return isCustom;
        }

        /// <summary>
        /// Construct the custom e-mail to use log in details from the configured template and TFA release document URL
        /// Always use the configured database values for release document URL irrespective of whether Custom e-mail text is configured or not.
        /// </summary>
        /// <param name="customTFAEmailWithSecret">Text configured by the user for first time login</param>
        /// <param name="customTFAEmailWithoutSecret">Text configured by the user subsequent logins</param>
        /// <param name="docURL">URL for the release document for TFA</param>
        /// <param name="login">User's login name</param>
        /// <param name="secret">Random 32 byte string</param>
        /// <param name="OTP">Random 6 digit alphanumeric string</param>
        /// <returns></returns>
        private static string GetCustomTFAEmailBody(string customTFAEmailWithSecret, string customTFAEmailWithoutSecret, string docURL, string login, string secret, string OTP)
        {
            string emailBody;
            if (secret != null && secret != "")
            {
                emailBody = customTFAEmailWithSecret;
                string relDocURL = docURL;
                string relDocRelativeURL = new dmGlobalParam().RelativeTFADocumentationURL;
                if (relDocURL == null || relDocURL == "")
                {
                    relDocURL = @"http://documentation.example/docs";
                }
                relDocURL += relDocRelativeURL;

                emailBody = emailBody.Replace(PLACEHOLDER_URL, relDocURL);
                emailBody = emailBody.Replace(PLACEHOLDER_LOGIN, login);
                emailBody = emailBody.Replace(PLACEHOLDER_SECRET, secret);
                emailBody = emailBody.Replace(PLACEHOLDER_PIN, OTP);
                emailBody = emailBody.Replace(PLACEHOLDER_NEWLINE, "\r\n");
            }
            else
            {
                emailBody = customTFAEmailWithoutSecret;
                emailBody = emailBody.Replace(PLACEHOLDER_LOGIN, login);
                emailBody = emailBody.Replace(PLACEHOLDER_PIN, OTP);
                emailBody = emailBody.Replace(PLACEHOLDER_NEWLINE, "\r\n");
            }

            emailBody = "<pre>" + emailBody + "</pre>";
            return emailBody;
        }

        /// <summary>
        /// Email secret and OTP to login, as a part of 2FA (secret is only sent for first time login)
        /// </summary>
        /// <param name="id">UMUsers id of user</param>
        /// <param name="login">User's login name</param>
        /// <param name="secret">Random 32 byte string</param>
        /// <param name="OTP">Random 6 digit alphanumeric string</param>
        /// <param name="mailTo">Email id of the user</param>
        /// <param name="localeId">LIB ID corresponding to the locale</param>
        /// <param name="errorString">Error string in case of failure</param>
        /// <param name="errorCode">Error code in case of failure</param>
        /// <returns></returns>
        public static void EmailTFADetails(int id, string login, string secret, string OTP, string mailTo, int localeId, ref string errorString, ref int errorCode)
        {
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGDEBUG, "Received params: login[{0}], mailTo[{1}]", login == null ? "null" : login, mailTo == null? "null" : mailTo);

            // If email id is inavlid, don't try sending mail. Instead, 
            // fail the attempt so that user knows and he can login only
            // if TFA is disabled. Even in the case of first time login.
            if (mailTo == null || mailTo == "")
            {
                errorCode = 1134;
                errorString = "Two-Factor Authentication is enabled on this DorneNiae. No email address was configured for your login to send the details.";
                return;
            }

            bool bUsingCustomTFAEmail = true;
            // first try the email template flow, if no email template gets found, fall-back to the legacy flow which uses hardcoded values

            ApiMsg.SendEmailTemplateMailRequest msgQueryReq = new ApiMsg.SendEmailTemplateMailRequest
            {
                tokenValues = new List<NameValue>
                {
                    new NameValue { name = "PIN", value = OTP },
                    new NameValue { name = "USERNAME", value = mailTo },
                    new NameValue { name = "USERNAME_LOGIN", value = login },
                },

                templateTypeId = ((secret != null && secret != "") ? 12 : 13),
                toEmails = new List<string>
                {
                    mailTo
                },
            };
            if (secret != null && secret != "")
            {
                msgQueryReq.tokenValues.Add(new NameValue { name = "SECRET_KEY", value = secret });

                string strDocNamePath = new dmGlobalParam().TFADocumentationURL;
                msgQueryReq.tokenValues.Add(new NameValue { name = "PIN_GENERATOR_DOCUMENTATION_LINK", value = strDocNamePath });
            }

            string _xmlReq = XMLHelper.encode(msgQueryReq);
            cvSMTPEmailTemplateMgr templateObj = new cvSMTPEmailTemplateMgr();
            AppMsg.GenericResp resp = templateObj.SendEmailTemplateMail(id, localeId, _xmlReq);

            // include new email template flow with modifid body.
            if (resp.errorCode == 587206195)
            {
                dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGCODEDEBUG, "Customized email template for TFA was not found. So use the default email template.");
                bUsingCustomTFAEmail = false;
            }
            /*
             * In case of first login for domain users, we won't have an ID for the user.
             * As a best effort, we just use defaut format for email in that case too.
             */
            else if (resp.errorCode != 0 && id == 0)
            {
                dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGCODEDEBUG, "Customized email template for TFA was not found. Could be first login of the domain user.");
                bUsingCustomTFAEmail = false;
            }

            if (!bUsingCustomTFAEmail)
            {
                
            /* Get Biometrics relative release doc URL*/
            /* Get Custom TFA email properties */
            DataTable dtResult = new DataTable();
            string sproc = "TFA_GetEmailSettings";
            string docURL = "";
            string customTFAEmailWithSecret = "";
            string customTFAEmailWithoutSecret = "";
            string customTFAEmailSubject = "";
            try
            {
                dtResult = doSelectCommand(new SqlCommand(sproc) { CommandType = CommandType.StoredProcedure }, false);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    docURL = Convert.ToString(dtResult.Rows[0][Columns_TFA_GetEmailSettings.docURL.ToString()]);
                    customTFAEmailWithSecret = Convert.ToString(dtResult.Rows[0][Columns_TFA_GetEmailSettings.customTFAEmailWithSecret.ToString()]);
                    customTFAEmailWithoutSecret = Convert.ToString(dtResult.Rows[0][Columns_TFA_GetEmailSettings.customTFAEmailWithoutSecret.ToString()]);
                    customTFAEmailSubject = Convert.ToString(dtResult.Rows[0][Columns_TFA_GetEmailSettings.customTFAEmailSubject.ToString()]);
                }
            }
            catch(Exception e)
            {
                dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGERROR, "Exception: {0}", e.ToString());
                errorCode = 1005;
                errorString = "Exception while executing TFA_GetEmailSettings";
                return;
            }
            if (errorCode > 0)
            {
                return;
            }

            // Determine whether the configured custom email is proper
            bool isCustomTFAEmail = IsCustomTFAEmail(customTFAEmailWithSecret, customTFAEmailWithoutSecret, customTFAEmailSubject);
            if (isCustomTFAEmail)
            {
                dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGDEBUG, "Using custom e-mail content configured for Two Factor Authentication");
            }

            /* Call QSDK API to email biometrics details */
            try
            {
                StringBuilder subject = new StringBuilder((1 * 1024) + 1), body = new StringBuilder((8 * 1024) + 1);
                string relDocRelativeURL = new dmGlobalParam().RelativeTFADocumentationURL;
                if (QSDKApiCsWrapper.QSDKApi.QsdkApiWrapper.QSDKGetEmailDetails(login, docURL, secret, OTP, subject, subject.Capacity, body, body.Capacity, relDocRelativeURL) != 0)
                {
                    dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGERROR, "QSDKGetEmailDetails failed for login=[{0}]", login);
                    errorString = "Could not email TFA details";
                    errorCode = 1127;
                    return;
                }

                AppMsg.EmailInfo mailInfo = new AppMsg.EmailInfo
                {
                    isHTML = true,
                    toEmail = CV.WebServer.Handlers.cvSMTPEmailTemplateMgr.GetEmailList(mailTo),
                    subject = isCustomTFAEmail ? customTFAEmailSubject : subject.ToString(),
                    body = isCustomTFAEmail ? GetCustomTFAEmailBody(customTFAEmailWithSecret, customTFAEmailWithoutSecret, docURL, login, secret, OTP) : body.ToString(),
                };
                templateObj.SendEmail(mailInfo);
            }
            catch (Exception e)
            {
                dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGERROR, "Exception: {0}", e.ToString());
                errorString = "Could not email TFA details";
                errorCode = 1127;
                return;
            }
            } // end if (!bUsingCustomTFAEmail)

            if (secret != null && secret != "")
            {
                UpdateUMUsersProp(id, "secret", secret, 1, ref errorString, ref errorCode, 1, login);
                if (errorCode > 0)
                {
                    dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGERROR, "UpdateUMUsersProp failed for secret errorCode=[{0}], errorString=[{1}]", errorCode, errorString);
                    return;
                }
            }
            UpdateUMUsersProp(id, "OTP", OTP, 0, ref errorString, ref errorCode, 1, login);
            if (errorCode > 0)
            {
                dbgLogger.DebugLvl("csSecurity::EmailTFADetails", EvLogLevelConst.EvLOGERROR, "UpdateUMUsersProp failed for OTP errorCode=[{0}], errorString=[{1}]", errorCode, errorString);
                return;
            }

            errorString = "Two-Factor Authentication is enabled on this DorneNiae. Please check your email for details to login.";
            errorCode = 1133;
            return;
        }

        /// <summary>
        /// Wrapper for invoking sproc to Update database with values
        /// </summary>
        /// <param name="id">UMUsers id of user</param>
        /// <param name="attr">One of OTP / secret / biometricsKey</param>
        /// <param name="val">Value to be set in database, corresponding to the attr</param>
        /// <param name="encode">If this is 1, val will be encoded</param>
        /// <param name="attrType">Type of data in val, by default it is 1 (text)</param>
        /// <param name="username">Username for domain users who have not logged in before have no id assigned, so they are handled differently using query parameters</param>
        /// <returns></returns>
        private static void UpdateUMUsersProp(int id, string attr, string val, int encode, ref string errorString, ref int errorCode, int attrType = 1, string userName = "")
        {
            string functionName = "csSecurity::UpdateUMUsersProp";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            string sproc = "TFA_UpdateUMUsersProp";
            DataTable dtResult = new DataTable();
            try
            {
                /* Domain user who has not logged in before */
                if (id == 0)
                {
                    // Encode the secret because we are storing it in cache, while it is encoded if inserting this in DB

                    if (string.Equals("secret", attr, StringComparison.OrdinalIgnoreCase))
                    {
                        string encodedVal = val;
                        if (encode == 1)
                        {
                            SqlCommand cmdForEncodedOTP = new SqlCommand(String.Format((@"DECLARE @encodedSecret  NVARCHAR(MAX) = '';SET @encodedSecret = dbo.EncodeSecretCLR(@secret);SELECT @encodedSecret")));
                            cmdForEncodedOTP.Parameters.AddWithValue(@"@secret", val);
                            DataTable dtResults = doSelectCommand(cmdForEncodedOTP);
                            if (dtResults != null && dtResults.Rows != null && dtResults.Rows.Count > 0)
                            {
                                if (dtResults.Rows[0][0] != System.DBNull.Value)
                                {
                                    encodedVal = Convert.ToString(dtResults.Rows[0][0]);
                                }
                            }
                        }

                        string additionalKey = userName;
                        CacheImpl.AddToCustomEntityWithExpiry("DOMAINUSER_FIRSTLOGIN_SECRET", encodedVal, additionalKey, 1800, 0);
                    }
                    else if(string.Equals("OTP", attr, StringComparison.OrdinalIgnoreCase))
                    {
                        string additionalKey = userName;
                        CacheImpl.AddToCustomEntityWithExpiry("DOMAINUSER_FIRSTLOGIN_OTP", val, additionalKey, 1800, 0);
                    }
                }
                else
                {
                    SqlCommand cmd = new SqlCommand(sproc) { CommandType = CommandType.StoredProcedure };
                    cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_UpdateUMUsersProp.id.ToString(), id);
                    cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_UpdateUMUsersProp.attr.ToString(), attr);
                    cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_UpdateUMUsersProp.val.ToString(), val);
                    cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_UpdateUMUsersProp.encode.ToString(), encode);
                    cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_UpdateUMUsersProp.attrType.ToString(), attrType);
                    dtResult = doSelectCommand(cmd, false);
                    if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                    {
                        errorCode = Convert.ToInt32(dtResult.Rows[0][Columns_TFA_UpdateUMUsersProp.retVal.ToString()]);
                        errorString = Convert.ToString(dtResult.Rows[0][Columns_TFA_UpdateUMUsersProp.errorString.ToString()]);
                    }
                }
            }
            catch (Exception e)
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "EXCEPTION = {0}", e.ToString());
            }
            dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "errorCode = {0}", errorCode);
            dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "errorString = {0}", errorString);
        }

        /// <summary>
        /// Wrapper for invoking sproc to check if TFA is disabled for the user
        /// </summary>
        /// <param name="login">username, without the provider which might be appended in the case of domain users</param>
        /// <returns></returns>
        public static bool IsTFADisabledForUser(string login)
        {
            string functionName = "csSecurity::IsTFADisabledForUser";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            /* TFA_IsDisabledForUser will be called with this id. If the user has not logged before,
             * but the group is set in the 2FA exclusions, first time login will succeed because the
             * user won't have an ID then (cacheId was set to 0 on first failed login) so  * we won't
             * be able to do group qualification in sproc TFA_IsDisabledForUser.
             * Password is null if this is the first attempt because the api will query setting                          
             * from CS. So for first attempt we will assume TFA is disabled for this user. */
            int id = 0;
            if (GetIdForLogin(login, out id))
                return IsTFADisabledForUser(id);
            else
            {
                // When UMUsers is not yet populated, GetIdForLogin will fail
                // In that case, don't enable TFA for this first attempt.
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "GetIdForLogin failed. Could be first time login. Do not enable TFA for this first attempt.");
                return true;
            }
        }

        /// <summary>
        /// Wrapper for invoking sproc to check if TFA is disabled for the user
        /// </summary>
        /// <param name="id">UMUsers id of user</param>
        /// <returns></returns>
        public static bool IsTFADisabledForUser(int id)
        {
            string functionName = "csSecurity::IsTFADisabledForUser";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            string sproc = "TFA_IsDisabledForUser";
            DataTable dtResult = new DataTable();
            bool isTFADisabledForUser = false;
            try
            {
                SqlCommand cmd = new SqlCommand(sproc) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_IsDisabledForUser.i_usrId.ToString(), id);
                /* Not used */
                cmd.Parameters.AddWithValue(@"@i_groupList", "");
                cmd.Parameters.AddWithValue(@"@i_providerId", 0);
                cmd.Parameters.AddWithValue(@"@i_domainName", "");
                dtResult = doSelectCommand(cmd);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    /* strings returned as "0"(TFA Enabled) or "1"(TFA Disabled) */
                    if (Convert.ToInt32(dtResult.Rows[0][Columns_TFA_IsDisabledForUser.retVal.ToString()]) > 0)
                        isTFADisabledForUser = true;
                    else
                        isTFADisabledForUser = false;
                }
            }
            catch
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "Unable to determine if TFA is disabled for this user");
            }
            return isTFADisabledForUser;
        }

        /// <summary>
        /// Get UMUsers id for login
        /// </summary>
        /// <param name="login">login name of user</param>
        /// <param name="id">UMUsers id of user</param>
        /// <param name="checkOnlyOnActiveUsers">Check the sp only on active users</param>
        /// <returns></returns>
        private static bool GetIdForLogin(string login, out int id, bool checkOnlyOnActiveUsers = true)
        {
            string functionName = "csSecurity::GetIdForLogin";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            id = 0;
            if (string.IsNullOrWhiteSpace(login))
                return false;

            string sqlCmd = "SELECT ISNULL(id, '0') as id FROM UMUsers with(nolock) WHERE login = @login";
            if (checkOnlyOnActiveUsers)
            {
                sqlCmd += " and enabled = 1";
            }

            SqlCommand cmd = new SqlCommand(sqlCmd);
            cmd.Parameters.AddWithValue("@login", login);
            DataTable dtResult = doSelectCommand(cmd);
            if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count > 0)
            {
                if (!Int32.TryParse(Convert.ToString(dtResult.Rows[0]["id"]), out id))
                {
                    dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "TryParse failed.");
                    return false;
                }
            }

            if (id == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified username has already login ID on the system or not
        /// </summary>
        /// <param name="login">login name of user</param>
        /// <returns>True if the user is already present with login, false otherwise</returns>
        public static bool isUserPresentAlreadyWithLogin(string login, bool checkOnlyOnActiveUsers = true)
        {
            int id;
            return GetIdForLogin(login, out id, checkOnlyOnActiveUsers);
        }

        /// <summary>
        /// Get login for user GUID
        /// </summary>
        /// <param name="userGuid"> Unique user guid for the user</param>
        /// <param name="username">login name of the user</param>
        /// <returns>True on success, false otherwise</returns>
        private static bool GetLoginForGUID(string userGuid, out string username, bool checkOnlyOnActiveUsers)
        {
            string functionName = "csSecurity::GetLoginForGUID";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            username = string.Empty;

            if (string.IsNullOrWhiteSpace(userGuid))
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "userGuid is invalid or empty", userGuid);
                return false;
            }

            string sqlCmd = "select login as username FROM umusers with(nolock) where userGuid = @userGuid and login not like '%Deleted%' ";
            if (checkOnlyOnActiveUsers)
            {
                sqlCmd += " and enabled = 1";
            }

            SqlCommand cmd = new SqlCommand(sqlCmd);
            cmd.Parameters.AddWithValue("@userGuid", userGuid);
            DataTable dtResult = doSelectCommand(cmd);
            if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
            {
                username = Convert.ToString(dtResult.Rows[0]["username"]);
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGCODEPROFILING, "Found user with username [{0}] for userguid=[{1}]", username, userGuid);
            }
            else
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGCODEPROFILING, (checkOnlyOnActiveUsers ? "No active user found for userguid=[{0}]" : "No user found for userguid=[{0}]"), userGuid);
            }

            if (!string.IsNullOrWhiteSpace(username))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified username has already login ID on the system or not
        /// </summary>
        /// <param name="userGuid"> Unique user guid for the user</param>
        /// <param name="username">login name of the user</param>
        /// <returns>True if the user is already present , false otherwise</returns>
        public static bool isUserPresentAlreadyWithGUID(string userGuid, out string username, bool checkOnlyOnActiveUsers)
        {
            return GetLoginForGUID(userGuid, out username, checkOnlyOnActiveUsers);
        }

        /// <summary>
        /// API for validating user against the AD with the passed in parameters
        /// </summary>
        /// <param name="ADServer"></param>
        /// <param name="userID"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static bool isValidADUser(string ADServer, string userID, string password, string domain, bool useSecureLDAP, out csSecurity security, ref int errorCode, ref string errorString, IAuthCore authCore)
        {
            string functionName = "csSecurity:isValidUser";
            DM2WebLib.Utils.LogUtil.getLogger(appName).DebugLvl(functionName, EvLogLevelConst.EvLOGFUNCENTRY, "Initiated....");
            DM2WebLib.Utils.LogUtil.getLogger(appName).DebugLvl(functionName, EvLogLevelConst.EvLOGDEBUG, "Paramters received: ADServer:[{0}],User:[{1}],Domain:[{2}],SecuerLDAP:[{3}]....", ADServer, userID, domain, useSecureLDAP);
            security = new csSecurity();
            bool bValidUser = security.AuthenticateUserAgainstAD(ADServer, userID, password, domain, useSecureLDAP, ref errorCode, ref errorString, authCore);
            DM2WebLib.Utils.LogUtil.getLogger(appName).DebugLvl(functionName, EvLogLevelConst.EvLOGCODEPROFILING, "Completed....");
            return bValidUser;
        }

        /// <summary>
        /// API for validating user against the AD with the passed in parameters
        /// </summary>
        /// <param name="ADServer"></param>
        /// <param name="userID"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public static bool isValidADUser(string ADServer, string userID, string password, string domain, bool useSecureLDAP, ref int errorCode, ref string errorString, IAuthCore authCore)
        {
            csSecurity security = null;
            return isValidADUser(ADServer, userID, password, domain, useSecureLDAP, out security, ref errorCode, ref errorString, authCore);
        }

        /// <summary>
        /// Get value of a 2FA property of the user from the database
        /// </summary>
        /// <param name="id">UMUsers id of user</param>
        /// <param name="attr">One of OTP / secret / biometricsKey</param>
        /// <returns></returns>
        public static bool GetFromUsersPropDB(int id, string attr, out string attrVal)
        {
            string functionName = "csSecurity::GetFromUsersPropDB";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            attrVal = "";
            SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(attrVal, '') as value, ISNULL(created, '0') as created FROM UMUsersProp WITH(NOLOCK) WHERE componentNameId = @id AND attrName = @attr");
            cmd.Parameters.AddWithValue("@id", id);
            cmd.Parameters.AddWithValue("@attr", attr);
            DataTable dtResult = doSelectCommand(cmd);
            if ((dtResult != null) && (dtResult.Rows != null) && (dtResult.Rows.Count > 0))
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGDEBUG, "doSafeSelect returned successfully");
                if (attr.CompareTo("OTP") == 0)
                    /* Check for OTP Timeout */
                {
                    ulong created = 0;
                    if (!UInt64.TryParse(Convert.ToString(dtResult.Rows[0]["created"]), out created))
                    {
                        dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "TryParse failed for id={0}", id);
                        return false;
                    }

                    TimeSpan ts = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
                    dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGDEBUG, "now={0}", (ulong)ts.TotalSeconds);
                    dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGDEBUG, "created={0}", created);
                    if (created >= ((ulong)ts.TotalSeconds - 1800))
                    {
                        dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGDEBUG, "Found valid OTP in DB");
                        attrVal = Convert.ToString(dtResult.Rows[0]["value"]);
                    }
                }
                else
                    attrVal = Convert.ToString(dtResult.Rows[0]["value"]);
            }
            else
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "Query failed for id={0}", id);
            }
            return attrVal != "";
        }

        /// <summary>
        /// Wrapper for invoking sproc about getting pins for a secret for first time logins
        /// </summary>
        /// <param name="secret">2FA OTP secret from set_attr when user first time logged in</param>
        /// <param name="pins">Comma separated list of pins</param>
        /// <returns></returns>
        private static bool GetPinsForEncodedSecret(string encodedSecret, out string pins)
        {
            string functionName = "csSecurity::GetPinsForEncodedSecret";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            string sproc = "TFA_GetPinsForEncodedSecret";
            DataTable dtResult = new DataTable();
            pins = "";
            try
            {
                SqlCommand cmd = new SqlCommand(sproc) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_GetPinsForEncodedSecret.secret.ToString(), encodedSecret);
                dtResult = doSelectCommand(cmd, false);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    /* strings returned as "pin1,pin2,pin3,...,pin(TFAPinCount)" or "" */
                    pins =  Convert.ToString(dtResult.Rows[0][Columns_TFA_GetPinsForEncodedSecret.pins.ToString()]);
                }
            }
            catch
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "Unable to get PINs for encoded secret");
                pins = "";
            }
            return pins != "";
        }

        /// <summary>
        /// Wrapper for invoking sproc for getting pins from a secret
        /// </summary>
        /// <param name="secret">2FA OTP secret for biometrics key</param>
        /// <param name="pins">Comma separated list of pins</param>
        /// <returns></returns>
        private static bool GetPinsForSecret(string secret, out string pins)
        {
            string functionName = "csSecurity::GetPinsForSecret";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            string sproc = "TFA_GetPinsForSecret";
            DataTable dtResult = new DataTable();
            pins = "";
            try
            {
                SqlCommand cmd = new SqlCommand(sproc) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue(@"@" + InputColumns_TFA_GetPinsForSecret.i_secret.ToString(), secret);
                dtResult = doSelectCommand(cmd, false);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    /* strings returned as "pin1,pin2,pin3,...,pin(TFAPinCount)" or "" */
                    pins = Convert.ToString(dtResult.Rows[0][Columns_TFA_GetPinsForSecret.pins.ToString()]);
                }
            }
            catch
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "Unable to get PINs for secret");
                pins = "";
            }
            return pins != "";
        }

        /// <summary>
        /// Wrapper for invoking sproc to get one secret, used only for initial SDK QUERY, random secret being returned is not used.
        /// </summary>
        /// <param name="secret">2FA OTP secret for the qquery</param>
        /// <returns></returns>
        private static bool GetOneSecret(out string secret)
        {
            string functionName = "csSecurity::GetOneSecret";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            string sproc = "TFA_GetOneSecret";
            DataTable dtResult = new DataTable();
            secret = "";
            try
            {
                dtResult = doSelectCommand(new SqlCommand(sproc) { CommandType = CommandType.StoredProcedure }, false);
                if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count == 1)
                {
                    /* strings returned as a 32 character base32 secret or "" */
                    secret = Convert.ToString(dtResult.Rows[0][Columns_TFA_GetOneSecret.secret.ToString()]);
                }
            }
            catch
            {
                dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "Unable to get one secret");
                secret = "";
            }
            return secret != "";
        }

        /// <summary>
        /// Nape function to check if a passwords has a valid PIN
        /// </summary>
        /// <param name="password"></param>
        /// <param name="pins"></param>
        /// <returns> True if pins contains password else False</returns>
        private static bool PasswordHasValidPin(string password, string pins)
        {
            string functionName = "csSecurity::PasswordHasValidPin";
            EvDebugDM2Wrapper dbgLogger = DM2WebLib.Utils.LogUtil.getLogger(appName);

            if (password == null || password.Length < TFA_PIN_SIZE || pins == null)
            {
                return false;
            }
            foreach (var pin in pins.Split(','))
            {
                if (pin.CompareTo(password.Substring(password.Length - TFA_PIN_SIZE)) == 0)
                {
                    dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGCODEDEBUG, "Valid PIN found");
                    return true;
                }
            }
            dbgLogger.DebugLvl(functionName, EvLogLevelConst.EvLOGERROR, "No valid PIN found");
            return false;
        }
    }
}

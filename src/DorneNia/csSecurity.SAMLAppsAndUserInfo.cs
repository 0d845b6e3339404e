using System;
using System.Data;
using System.Data.SqlClient;
using SelreTix;

using DM2WebLib;
using DM2WebLib.Utils;
using QSDKLoginDataContract;
using DM2ContentIndexingMsg;
using CVQSDKApiCsWrapper;



namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// This is the implementation class csSecurity.
    ///</summary>
    internal sealed partial class csSecurity : csBase
    {

        /// <summary>
        /// Looks up, through a stored procedure, whether SAML auto-redirect applies to this user
        /// for the given app key. The return value only says whether the check ran; the answer is
        /// in isEnabled. On true with isEnabled set, domainId and domainName carry the matched
        /// domain. Otherwise domainId stays -1 and domainName stays whatever the caller passed, or
        /// empty if that was null.
        /// </summary>
        internal bool checkRedirectRuleEnabledOnSamlApp(string samlAppKey, string email, string username, ref bool isEnabled, ref int domainId, ref string domainName, string companyNameFromSamlResponse = "")
        {
            EvDebugDM2Wrapper dbgLog = LogUtil.getLogger();
            bool returnValue = false;
            //Setting the name that is to be returned at the start.
            isEnabled = false;
            // Null email or username becomes empty, so the logging and the AddWithValue calls
            // below always get a string.
            email = email ?? "";
            username = username ?? "";
            domainName = domainName ?? "";
            domainId = -1;

            dbgLog.DebugLvl("csSecurity::checkRedirectRuleEnabledOnSamlApp", 10,
                "Received params: username [{0}], email [{1}], samlAppKey [{2}], companyNameFromSamlResponse [{3}]", username, email, samlAppKey, companyNameFromSamlResponse);

            try
            {
                const string spName = "IsSAMLAutoRedirectRuleEnableForUser";
                string strText = "";
                // The actual procedure text comes from GetSPToExecute. If no text can be resolved,
                // the check is reported as not run and isEnabled stays false.
                if (!GetSPToExecute(spName, "99999999999999999999", ref strText))
                {
                    return false;
                }
                /*
* Obtaining the command object.
*/
                SqlCommand cmd = new SqlCommand(strText);
                /*
                * Setting the command type to stored procedure.
                */
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.i_username.ToString(), username);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.i_email.ToString(), email);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.i_appKey.ToString(), samlAppKey);
                cmd.Parameters.AddWithValue("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.i_companyNameFromSamlResponse.ToString(), companyNameFromSamlResponse);
                // Parameter names are built from the enum member names, so renaming a member
                // renames the procedure parameter too. For example, i_email becomes "@i_email".
                SqlParameter outoutParam_isEligible = cmd.Parameters.Add("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.o_isEligible.ToString(), System.Data.SqlDbType.Int);
                SqlParameter outoutParam_domainId = cmd.Parameters.Add("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.o_domainId.ToString(), System.Data.SqlDbType.Int);
                // These sizes cap what the procedure can hand back: 512 characters for the domain
                // name and 1024 for the error text.
                SqlParameter outoutParam_domainName = cmd.Parameters.Add("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.o_domainName.ToString(), System.Data.SqlDbType.NVarChar, 512);
                SqlParameter outoutParam_errorString = cmd.Parameters.Add("@" + InputColumns_IsSAMLAutoRedirectRuleEnableForUser.o_errorString.ToString(), System.Data.SqlDbType.NVarChar, 1024);

                // All four outputs are marked Output in one chained assignment. Leaving any of
                // them as Input would give the procedure nothing to write into.
                outoutParam_isEligible.Direction = outoutParam_domainId.Direction = outoutParam_domainName.Direction = outoutParam_errorString.Direction = ParameterDirection.Output;

                doSelectCommand(cmd);

                if (outoutParam_isEligible != null)
                {
                    // This cast throws if the procedure leaves o_isEligible as DBNull. The catch
                    // below then turns that into a false return.
                    isEnabled = (int)outoutParam_isEligible.Value == 1;
                    dbgLog.DebugLvl("csSecurity::checkRedirectRuleEnabledOnSamlApp", 5, "username [{0}] having email [{1}] is{3}redirect rule enabled in saml app [{2}]",
                        username, email, samlAppKey, (isEnabled) ? " having " : " NOT having ");
                    // Domain details are read only for an eligible user, so an ineligible user
                    // always gets domainId -1 back.
                    if (isEnabled)
                    {
                        if ((outoutParam_domainId != null) && (outoutParam_domainId.Value != DBNull.Value))
                        {
                            domainId = (int)outoutParam_domainId.Value;
                        }
                        if ((outoutParam_domainName != null) && (outoutParam_domainName.Value != DBNull.Value))
                        {
                            domainName = outoutParam_domainName.Value.ToString();
                        }
                        dbgLog.DebugLvl("csSecurity::checkRedirectRuleEnabledOnSamlApp", 5, "Aforementioned user [{0}]/[{1}] is having the redirect rule in domain having domain ID [{2}] and domain Name [{3}] associated in the saml app [{4}]",
                            username, email, domainId, domainName, samlAppKey);
                    }
                    else
                    {
                        // The procedure's error text is only logged for the ineligible case; it
                        // never reaches the caller.
                        if ((outoutParam_errorString != null) && (outoutParam_errorString.Value != DBNull.Value))
                        {
                            dbgLog.DebugLvl("csSecurity::checkRedirectRuleEnabledOnSamlApp", DMSysLogging.Log_Error, "Error is [{0}]", outoutParam_errorString.Value.ToString());
                        }
                    }
                    // True means the check itself completed, whether or not the rule applies.
                    returnValue = true;
                }
                else
                {
                    dbgLog.Error("csSecurity::checkRedirectRuleEnabledOnSamlApp", "Couldn't check Redirection rules. Returning false.");
                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                dbgLog.DebugLvl("csSecurity::checkRedirectRuleEnabledOnSamlApp", DMSysLogging.Log_Error, "Exception: {0}", ex.ToString());
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the props column of the third-party app with this key. Null is returned when no
        /// row matches, more than one row matches, props is DBNull, or the query throws.
        /// </summary>
        internal string getPropsOfTheSamlApp(string samlAppKey)
        {
            DataTable responsedTable = new DataTable();
            EvDebugDM2Wrapper dbgLog = LogUtil.getLogger();
            try
            {
                /*
               * Obtaining the command object.
               */
                SqlCommand cmd = new SqlCommand(@"select props from App_ThirdPartyApp with(nolock) where appKey = @samlAppKey");
                cmd.Parameters.AddWithValue("@samlAppKey", samlAppKey);

                responsedTable = doSelectCommand(cmd);

                // Exactly one row is required, so a duplicated appKey also yields null rather than
                // picking one of the rows.
                if ((responsedTable != null) &&
                    (responsedTable.Rows != null) &&
                    (responsedTable.Rows.Count == 1) &&
                    (responsedTable.Rows[0][0] != DBNull.Value))
                {
                    return Convert.ToString(responsedTable.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                dbgLog.DebugLvl("csSecurity::getPropsOfTheSamlApp", DMSysLogging.Log_Error, "Exception: {0}", ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// internal function to fetch a users complete session details identified by a specific SessionId.
        /// returns a datatable with multiple columns
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        internal DataTable FetchUserSessionDetails(string sessionID)
        {
            /*
* Obtaining the command object.
*/
            SqlCommand cmd = new SqlCommand("sec_FetchUserSessionDetails");
            /*
             * Setting the command type to stored procedure.
             */
            cmd.CommandType = CommandType.StoredProcedure;

            // Each client type and site mode value is passed as a parameter, so the procedure can
            // tell the consoles apart without hard-coding the enum numbers.
            cmd.Parameters.AddWithValue("@SessionID", sessionID);

            cmd.Parameters.AddWithValue("@WebConsoleClientType", (int)Client64xConstants.ClientType.CLIENT_TYPE_WEB_CONSOLE);
            cmd.Parameters.AddWithValue("@WebConsoleSiteMode", (int)Client64xConstants.SiteMode.SITE_MODE_WEB_ADMIN_CONSOLE);
            cmd.Parameters.AddWithValue("@OutlookAddinClientType", (int)Client64xConstants.ClientType.CLIENT_TYPE_OUTLOOK_ADDIN);
            cmd.Parameters.AddWithValue("@EndUserClientType", (int)Client64xConstants.ClientType.CLIENT_TYPE_ENDUSER_SEARCH);
            cmd.Parameters.AddWithValue("@EndUserSiteMode", (int)Client64xConstants.SiteMode.SITE_MODE_WEB_ENDUSER_SEARCH);
            cmd.Parameters.AddWithValue("@ComplianceSearchClientType", (int)Client64xConstants.ClientType.CLIENT_TYPE_COMPLIANCE_SEARCH);
            cmd.Parameters.AddWithValue("@ComplianceSiteMode", (int)Client64xConstants.SiteMode.SITE_MODE_COMPLIANCE_SEARCH);
            cmd.Parameters.AddWithValue("@SearchAdminClientType", (int)Client64xConstants.ClientType.CLIENT_TYPE_WEB_SEARCH_ADMIN);
            cmd.Parameters.AddWithValue("@SearchAdminSiteMode", (int)Client64xConstants.SiteMode.SITE_MODE_WEB_SEARCH_ADMIN);


            /*
            * Executing the store procedure.
            */
            return doSelectCommand(cmd);

        }

        /// <summary>
        /// Reads the master group id from a database function. If the scalar comes back as null,
        /// this returns 0.
        /// </summary>
        internal int GetMasterGroupID()
        {
            int masterGroupId = 0;
            SqlCommand cmd = new SqlCommand("SELECT dbo.GetMasterGroupID() AS GroupId");

            object returnValue = executeScalar(cmd);
            if (returnValue != null)
            {
                masterGroupId = Convert.ToInt32(returnValue);
            }
            return masterGroupId;
        }
        /// <summary>
        /// If the stored password starts with '1', '2' or '3', and the global bEnableNewPassword is
        /// not 0, the password is decrypted and a fresh salt and hash are generated and saved.
        /// Failures are only logged, and the method always returns DM2ERR_SUCCESS.
        /// </summary>
        internal int checkAndUpdateUserPasswordVersion(string login)
        {
            EvDebugDM2Wrapper dbgLog = LogUtil.getLogger();
            string userSalt = string.Empty;
            string passwordHash = string.Empty;
            string strPassword = string.Empty;
            int flags = 0;
            string encryptedPassword = string.Empty;
            string displayName = string.Empty;
            int enabled = 0;

            try
            {
                // An empty stored value makes the [0] index below throw. That exception is caught
                // and logged like any other.
                GetSaltAndHashPasswordForTheUser(login, out userSalt, out encryptedPassword);
                if (('1' == encryptedPassword[0]) || ('2' == encryptedPassword[0]) || ('3' == encryptedPassword[0]))
                {
                    // deal with new encrypted passwords;
                    // call GetGlobalParam to get the 'enable' status of bEnableNewPassword, where 1 means it is enabled and 0 otherwise.
                    dmGlobalParam gParam = new dmGlobalParam();
                    object resultValue = gParam.GetGlobalParam("bEnableNewPassword");
                    // When the bEnableNewPassword global is absent, the upgrade is treated as
                    // enabled.
                    if (resultValue == null)
                    {
                        enabled = 1;
                    }
                    else
                    {
                        enabled = Convert.ToInt32(resultValue);
                    }

                    if (0 != enabled)
                    {
                        //need to generate a new salt and hash for the password, and save them into the database.
                        bool generateSaltAndHashOK = false;
                        strPassword = dmConf.GetDecryptedPassword(encryptedPassword);
                        using (CvSHA1PasswordManaged cvSHA1PasswordManaged = new CvSHA1PasswordManaged())
                        {
                            // The enabled value is passed through to the hash generator as well as
                            // gating this branch.
                            generateSaltAndHashOK = cvSHA1PasswordManaged.GenerateSaltAndHashForPassword(strPassword, ref userSalt, ref passwordHash, flags, true, enabled);
                        }

                        if (generateSaltAndHashOK)
                        {
                            // The new salt and hash are only written when generation succeeded, so
                            // a failed generation leaves the stored value unchanged.
                            if (!UpdateSaltAndHashPasswordForTheUser(login, userSalt, passwordHash))
                            {
                                dbgLog.DebugLvl("csSecurity::checkAndUpdateUserPasswordVersion",
                                    DMSysLogging.Log_Error,
                                    "Failed to save the encrypted password for the user:[{0}] in the DB.",
                                    login);
                            }
                        }
                        else
                        {
                            dbgLog.DebugLvl("csSecurity::checkAndUpdateUserPasswordVersion",
                                DMSysLogging.Log_Error,
                                 "Failed to generate salt and hash for the password for user: [{0}].",
                                 login);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                dbgLog.DebugLvl("csSecurity::checkAndUpdateUserPasswordVersion", DMSysLogging.Log_Error, "Exception: {0}", ex.ToString());
            }

            return (int)(dmConf.ErrorStatusEnum.DM2ERR_SUCCESS);
        }

        /// <summary>
        /// The result set is expected to hold end-user-searchable subclients in table 0 and
        /// admin-searchable subclients in table 1, going by the log text.
        /// </summary>
        internal DataSet GetSubClientsWithSearchPermission(int userId, int entityTypeId, string entityIdList)
        {
            DataSet rs = null;
            SqlCommand cmd = new SqlCommand("SEGetSubClientInfo");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@userId", userId);
            cmd.Parameters.AddWithValue("@EntityType", entityTypeId);
            cmd.Parameters.AddWithValue("@EntityIdList", entityIdList);
            rs = doSelectSet(cmd);

            // Table counts are guarded so that a null or short DataSet logs 0 instead of throwing.
            int dataTables = (rs != null && rs.Tables != null) ? rs.Tables.Count : 0;
            EvDebugDM2Wrapper dbgLog = LogUtil.getLogger();
            dbgLog.DebugLvl("csSecurity:GetSubClientsWithSearchPermission", 4,
                "End user search permitted sub clients # is {0}. Admin searchable sub clients # is {1}.",
                ((dataTables > 0) ? rs.Tables[0].Rows.Count : 0),
                ((dataTables > 1) ? rs.Tables[1].Rows.Count : 0));

            return rs;
        }

        internal DataTable GetUserInfoFromUserId(int userId)
        {
            // A negative id returns null without querying. Only enabled users match the query.
            if (userId < 0)
            {
                return null;
            }
            SqlCommand cmd = new SqlCommand(
                "SELECT U.login, U.name, U.email from UMUsers as U with (nolock) where enabled = 1 and id = @userId");
            cmd.Parameters.AddWithValue("@userId", userId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling MA_DirSync_AppConfigureSID
        /// Should follow output column ordering
        /// <summary>
        private enum Columns_AppConfigureSID
        {
            /// <summary>
            /// Indicates whether the addition was successful.
            /// Values are 1: Success and 0: Failure
            /// </summary>
            errorCode
        }

        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling sec_AddUserGUID
        /// Should follow output column ordering
        /// <summary>
        private enum Columns_AddUserGUID
        {

            /// <summary>
            /// Like the other Columns_ enums, these values are column positions in the result set.
            /// Reordering them breaks reads by index.
            /// </summary>
            errorCode = 0,
            /// <summary>
            /// Contains the error String or success depending on the value of errorCode
            /// </summary>
            errorString = 1
        }


        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling sec_getADUserLogin
        /// Should follow output column ordering
        /// <summary>
        private enum Columns_GetADUserLogin
        {
            clientId = 0,
            appTypeId,
            subclientId,
            isPrimary,
            isSecondary
        }

        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// sec_GetProviders.
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_GetProviders
        {
            id = 0,                 // ID
            domainName,         // domainName
            hostName,           // hostName
            description,        // description
            login,              // login
            password,           // password
            flags,              // flags
            enabled,            // enabled
            serviceType,        // serviceType
            modified            // modified
        } //Columns_GetProviders
        
        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// sec_GetProvidersAttributeMap.
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_GetProvidersAttributeMap
        {
            providerId = 0,
            staticAttributeString,
            dynamicAttibuteString
        } //Columns_GetProvidersAttributeMap
        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling MA_IsValidAutoLoginUser
        /// Should follow output column ordering
        /// <summary>
        private enum Columns_IsValidAutoLoginUser
        {

            errorCode = 0,
            /// <summary>
            /// Contains the error String or success depending on the value of errorCode
            /// </summary>
            errorString = 1,
            /// <summary>
            /// If the user is authorised then contains the UserId else contains the GroupIDs delimited by comma.
            /// </summary>
            userId = 2,
            login = 3,
            displayName = 4,
            userGuid = 5
        }


        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling MA_IsValidGalaxyUser
        /// Should follow output column ordering
        /// <summary>
        private enum Columns_IsValidGalaxyUser
        {
            retVal = 0,
            userId = 1,
            userGuid = 2,
            email = 3,
            userName = 4,
            errorString = 5,
            errorCode = 6,
        }

        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// sec_TFA_GetEmailSettings
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_TFA_GetEmailSettings
        {
            SMTPServer = 0,
            SMTPPort,
            mailFrom,
            credRequired,
            SMTPUsername,
            SMTPPassword,
            SMTPSSL,
            docURL,
            customTFAEmailWithSecret,
            customTFAEmailWithoutSecret,
            customTFAEmailSubject
        } // Columns_TFA_GetEmailSettings

        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// sec_TFA_GetOneSecret.
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_TFA_GetOneSecret
        {
            secret = 0
        } // Columns_TFA_GetOneSecret

        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// dbo.TFA_GetPinsForEncodedSecret()
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_TFA_GetPinsForEncodedSecret
        {
            pins = 0
        } // Columns_TFA_GetPinsForEncodedSecret

        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// sec_TFA_GetPinsForSecret.
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_TFA_GetPinsForSecret
        {
            pins = 0
        } // Columns_TFA_GetPinsForSecret

        /// <summary>
        /// Enums for retrieving column values from the result set when calling
        /// sec_TFA_IsDisabledForUser.
        /// Should follow column ordering.
        /// </summary>
        private enum Columns_TFA_IsDisabledForUser
        {
            retVal
        } // Columns_TFA_IsDisabledForUser

        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling sec_TFA_IsValidGalaxyUser
        /// Should follow output column ordering
        /// <summary>
        private enum Columns_TFA_IsValidGalaxyUser
        {
            retVal,
            userId,
            userGuid,
            login,
            secret,
            OTP,
            mailTo,
            errorString,
            errorCode
        } // Columns_TFA_IsValidGalaxyUser


        /// <summary>
        /// Enums for retrieving column values from the result set when
        /// calling MA_TFA_UpdateUMUsersProp
        /// Should follow output column ordering
        /// </summary>
        private enum Columns_TFA_UpdateUMUsersProp
        {
            retVal,
            errorString
        } // Columns_TFA_UpdateUMUsersProp

        /// <summary>
        /// Enums for retrieving column values from the result set when calling sec_performUserOperation
        /// Should follow ordering declared in sec_performUserOperation()
        /// </summary>
        private enum Columns_sec_performUserOperation
        {
            autherUserId,
            origCCId,
            xmlText,
            operationType,
            createdefaultUserGroup,
            createdefaultClientGroup,
            isCmdLine,
            hashPassword,
            userSalt,
            isRequestForReplication,
            isReturnCursor
        } // Columns_sec_performUserOperation

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the sec_AppConfigureSID stored procedure
        /// </summary>
        private enum InputColumns_AppConfigureSID
        {
            userId,
            ADSIDInfo
        };

        /// <summary>
        /// Enums defining the input column values for the parameters passed to 
        /// the sec_GetADUserLogin stored procedure
        /// </summary>
        private enum InputColumns_GetADUserLogin
        {
            /// <summary>
            /// Members are turned into parameter names with ToString. The i_ and o_ prefixes mark
            /// input and output parameters, so a member name must match the procedure exactly.
            /// </summary>
            i_userName,
            i_domainName,
            i_groupList,
            i_capability,
            i_isDominoLogin,
            o_userCap,
            i_xmlText,
            i_userGuid,
            i_userEMail,
            i_isSearch,
            i_updateSmtp,
            i_canonicalName,
            o_userId,
            i_providerId
        }

        /// <summary>
        /// Enums defining the input column names for
        /// sec_IsSAMLAutoRedirectRuleEnableForUser stored procedure invocation
        /// </summary>
        private enum InputColumns_IsSAMLAutoRedirectRuleEnableForUser
        {
            i_username,
            i_email,
            i_appKey,
            i_companyNameFromSamlResponse,
            o_isEligible,
            o_domainId,
            o_domainName,
            o_errorString
        }

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the MA_IsValidAutoLoginUser stored procedure
        /// </summary>
        private enum InputColumns_IsValidAutoLoginUser
        {
            userName,
            loginType,
            localeId,
            appKey,
            companyNameFromSamlResponse
        };


        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the MA_IsValidGalaxyUser stored procedure
        /// </summary>
        private enum InputColumns_IsValidGalaxyUser
        {
            userId,
            userPswd,
            localeId
        };


        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the MA_IsValidSocialLoginUser stored procedure
        /// </summary>
        private enum InputColumns_IsValidSocialLoginUser
        {
            providerName,
            userEmail,
            loginType,
            localeId,
            appKey
        };

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the sec_TFA_GetPinsForEncodedSecret stored procedure.
        /// </summary>
        private enum InputColumns_TFA_GetPinsForEncodedSecret
        {
            secret
        } // InputColumns_TFA_GetPinsForEncodedSecret

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the sec_TFA_GetPinsForSecret stored procedure
        /// </summary>
        private enum InputColumns_TFA_GetPinsForSecret
        {
            i_secret
        } // InputColumns_TFA_GetPinsForSecret

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the TFA_IsDisabledForUser stored procedure
        /// </summary>
        private enum InputColumns_TFA_IsDisabledForUser
        {
            i_usrId
        } // InputColumns_TFA_IsDisabledForUser

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the sec_TFA_IsValidGalaxyUser stored procedure.
        /// </summary>
        private enum InputColumns_TFA_IsValidGalaxyUser
        {
            loginName,
            userPswd,
            localeId
        } // InputColumns_TFA_IsValidGalaxyUser

        /// <summary>
        /// Enums defining the input column names for the datatable passed to 
        /// the MA_TFA_UpdateUMUsersProp stored procedure.
        /// </summary>
        private enum InputColumns_TFA_UpdateUMUsersProp
        {
            id,
            attr,
            val,
            encode,
            attrType
        } // InputColumns_TFA_UpdateUMUsersProp

        // Min # of digits for PIN codes.
        private static int TFA_PIN_SIZE = 6;
    }
}

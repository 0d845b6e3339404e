/*
 * Checks Active Directory logins, with an optional two-factor PIN, and also reads sessions and
 * permissions from the database. AuthenticateUserAgainstAD builds the full login name and looks up
 * the user id with GetIdForLogin. It then either does a plain AD check or hands off to
 * TFA_AuthenticateUserAgainstAD. That method collects a comma-separated PIN list, from a stored
 * secret or from the first-login cache, and first tries the password with the trailing PIN
 * removed. SendTFAPin takes a separate path: GetIdForLogin, then SendTFAEmailForUser,
 * GetTFAPinInfoForUser, GeneratePinForExistingSecret and EmailTFAPinInfoForUser, which mails the
 * first PIN. Both authenticate methods set the instance field _searchUserName on their first
 * success. The remaining methods each run one SQL query or stored procedure through
 * doSelectCommand or doCommand and map the result.
 */
using System;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Diagnostics;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.Security;
using ApiMsg;
using CvEntitiesMsg;
using AppMsg;
using System.Collections.Generic;
using System.Linq;

namespace DM2WebDB.DorneNia
{
	/// <summary>
	/// Implementation of DM2 web db access layer for login and session management functions
	/// </summary>
	internal sealed partial class csSecurity: csBase
	{
		/// <summary>
		/// Does a lookup in the UMUsers DB table for the passed login and returns its Id
		/// </summary>
		/// <param name="login">Login name to search for</param>
		/// <param name="id">Id if matched record found</param>
		/// <param name="mailTo">Email of the user if matched record found</param>
		/// <returns>True if found, else false</returns>
		private static bool GetIdForLogin(string login, out int id, out string mailTo)
		{
			const string me = "csSecurity::GetIdForLogin";
			EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
			id = 0;
			mailTo = "";
			// The query matches enabled users only, so a disabled or unknown login returns no row.
			// ISNULL turns a null id into '0' and a null email into an empty string, which lets
			// the parsing below cope with either. The login goes in as a parameter rather than
			// being joined into the SQL text.
			SqlCommand cmd = new SqlCommand("SELECT ISNULL(id, '0') as id, ISNULL(email, '') as email FROM UMUsers WHERE login = @login and enabled = 1");
			cmd.Parameters.AddWithValue("@login", login);               
            DataTable tbl = doSelectCommand(cmd);
            if (tbl != null && tbl.Rows.Count > 0)
            {
                // Only the first row is read, even if several enabled users share the login. If
                // TryParse fails it sets id to 0 and the method returns false at once, leaving
                // mailTo empty.
                if (!int.TryParse(Convert.ToString(tbl.Rows[0]["id"]), out id))
                {
                    evDebugDM2Wrapper.DebugLvl(me, 1, "TryParse failed.");
                    return false;
                }
                mailTo = Convert.ToString(tbl.Rows[0]["email"]);
            }
                      
            // An id of 0 means "not found", whether there was no row or the id column was null.
            // Example: a row with id 17 and email "a@b" gives id=17, mailTo="a@b" and returns
            // true. A null id gives id=0 and returns false even though mailTo was already filled.
            if (id == 0)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Tries to send the TFA PIN to the user
        /// </summary>
        /// <param name="id">User Id for which PIN info is needed</param>
        /// <param name="login">Login for which PIN info is needed</param>
        /// <param name="firstPin"> If there is already a secret, we send first pin from PINFromEnd </param>
        /// <returns>AppMsg.GenericResp</returns>
        private GenericResp EmailTFAPinInfoForUser(int id, string login, string mailTo, bool secretExists, String secret, string firstPin)
        {
            const string me = "csSecurity::EmailTFAPinInfoForUser";
            EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
            GenericResp response = new GenericResp();
            string errorString = string.Empty;
            int errorCode = 0;

            // The two branches differ only in the secret argument. With an existing secret, null
            // is passed, so only the PIN goes out. Without one, the secret is passed along with
            // the PIN.
            if (secretExists)
            {
                evDebugDM2Wrapper.DebugLvl(me, 4, "sending email without secret for id {0} login {1} and mailTo {2}", id, login, mailTo);
                EmailTFADetails(id, login, null, firstPin, mailTo, 0, ref errorString, ref errorCode);
                // EmailTFADetails reports its result through the ref errorCode. Here only 1133
                // counts as success. Any other value, including the untouched starting 0, is
                // copied into the response as an error, together with errorString.
                if (errorCode != 1133)
                {
                    evDebugDM2Wrapper.DebugLvl(me, 1, "errorCode=[{0}], errorString=[{1}]", errorCode, errorString);
                    response.errorCode = errorCode;
                    response.errorMessage = errorString;
                    return response;
                }
            }
            else
            {
                evDebugDM2Wrapper.DebugLvl(me, 4, "sending email with secret for id {0} login {1} and mailTo {2}", id, login, mailTo);
                EmailTFADetails(id, login, secret, firstPin, mailTo, 0, ref errorString, ref errorCode);
                if (errorCode != 1133)
                {
                    evDebugDM2Wrapper.DebugLvl(me, 1, "errorCode=[{0}], errorString=[{1}]", errorCode, errorString);
                    response.errorCode = errorCode;
                    response.errorMessage = errorString;
                    return response;
                }
            }
            // On success the response is returned as first built, and callers such as
            // SendTFAEmailForUser treat errorCode 0 as success.
            evDebugDM2Wrapper.DebugLvl(me, 4, "Email sent successfully");
            return response;
        }
        /// <summary>
        /// Gets a fresh secret from GetOneSecret, asks GetPinsForSecret for the comma-separated
        /// PINs it yields, and returns the first one. If either step fails, the response gets
        /// errorCode 1 and a message, and the out values keep whatever was assigned up to that
        /// point.
        /// </summary>
        private GenericResp GenerateNewSecretAndPins(out string secret, out string firstPin)
        {
            const string me = "csSecurity::GenerateSecretAndPins";
            GenericResp response = new GenericResp();
            EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
            firstPin = string.Empty;
            secret = string.Empty;
            evDebugDM2Wrapper.DebugLvl(me, 4, "Generating new secret and pins");

            if (!GetOneSecret(out secret))
            {
                evDebugDM2Wrapper.DebugLvl(me, 1, "Could not get a secret");
                response.errorCode = 1;
                response.errorMessage = "Could not get a secret";
                return response;
            }

            string allPins = "";
            if (!GetPinsForSecret(secret, out allPins))
            {
                evDebugDM2Wrapper.DebugLvl(me, 1, "Could not get pins for secret");
                response.errorCode = 1;
                response.errorMessage = "Could not get pins for secret";
                return response;
            }
            // Example: allPins "483920,117305" gives firstPin "483920". An empty allPins splits
            // into one empty element, so firstPin becomes "" rather than throwing.
            string[] pins = allPins.Split(',');
            firstPin = pins[0];

            evDebugDM2Wrapper.DebugLvl(me, 4, "New secret and pins generated successfully");
            return response;
        }
        /// <summary>
        /// Decodes the PIN list from an already stored, encoded secret and appends any OTP stored
        /// under the user's "OTP" property. Only the first entry is returned. A decode failure
        /// gives errorCode 1 and leaves firstPin empty.
        /// </summary>
        private GenericResp GeneratePinForExistingSecret(int id, String secret, out string firstPin)
        {
            const string me = "csSecurity::GeneratePinForExistingSecret";
            GenericResp response = new GenericResp();
            EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
            firstPin = string.Empty;
            evDebugDM2Wrapper.DebugLvl(me, 4, "Getting pin for existing secret");

            String allPins = string.Empty;
            // Fetch PIN from Encoded secret
            if (!GetPinsForEncodedSecret(secret, out allPins))
            {
                evDebugDM2Wrapper.DebugLvl(me, 1, "Could not fetch PINs for the secret");
                response.errorCode = 1;
                response.errorMessage = "Could not fetch PINs for the secret";
                return response;
            }

            string pin = "";

            // Fetch OTP from Users Prop DB
            if (GetFromUsersPropDB(id, "OTP", out pin))
            {
                // The OTP goes on the end of the list, so it never changes pins[0]. Example:
                // "111111,222222" plus OTP "999999" still gives firstPin "111111".
                allPins += ",";
                allPins += pin;
            }

            string[] pins = allPins.Split(',');
            firstPin = pins[0];
            evDebugDM2Wrapper.DebugLvl(me, 4, "Pin generated successfully for existing secret");

            return response;
        }
        /// <summary>
        /// Never creates a secret. With no stored "secret" property it returns errorCode 1 and
        /// secretExists stays false. With one, it sets secretExists true and the result comes
        /// entirely from GeneratePinForExistingSecret. So on this path, secretExists is true
        /// whenever the response has no error.
        /// </summary>
        private GenericResp GetTFAPinInfoForUser(int id, out bool secretExists, out string secret, out string firstPin)
        {
            const string me = "csSecurity::GetTFAPinInfoForUser";
            EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
            secret = "";
            secretExists = false;
            firstPin = string.Empty;

            evDebugDM2Wrapper.DebugLvl(me, 4, "Getting TFA pin information for id {0}", id);

            // Fetch secret from Users Prop DB
            if (!GetFromUsersPropDB(id, "secret", out secret))
            {
                evDebugDM2Wrapper.DebugLvl(me, 1, "Secret not found. Pin cannot be generated.");
                // The message sends the user to a password login. On that path,
                // TFA_AuthenticateUserAgainstAD generates and mails a secret once the plain
                // password is accepted.
                return new GenericResp()
                {
                    errorCode = 1,
                    errorMessage = "Two-Factor Authentication is enabled on this server. Login using password to proceed."
                };
            }
            else
            {
                evDebugDM2Wrapper.DebugLvl(me, 4, "Secret already exists");
                secretExists = true;
                return GeneratePinForExistingSecret(id, secret, out firstPin);
            }
        }

        private GenericResp SendTFAEmailForUser(int id, string login, string mailTo)
        {
            const string me = "csSecurity::SendTFAEmailForUser";
            EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
            evDebugDM2Wrapper.DebugLvl(me, 4, "Sending TFA Email for user");
            GenericResp response = new GenericResp();

            // Only negative ids are rejected here. An id of 0, which SendTFAPin uses for users not
            // found, still goes on to the property lookups in GetTFAPinInfoForUser.
            if (id < 0)
            {
                evDebugDM2Wrapper.DebugLvl(me, 4, "Invalid id {0}", id);
                response.errorCode = 1;
                response.errorMessage = "Invalid id " + id;
                return response;
            }

            string firstPin, secret;
            bool secretExists;
            // The PIN lookup has to run first, because the email step needs secretExists, secret
            // and firstPin from it. Either step's error response is returned unchanged.
            response = GetTFAPinInfoForUser(id, out secretExists, out secret, out firstPin);
            if (response.errorCode != 0)
            {
                evDebugDM2Wrapper.DebugLvl(me, 1, "Error occurred. Errorcode: {0} ErrorMessage: {1}", response.errorCode, response.errorMessage);
                return response;
            }

            // Try to send a TFA Pin code by email.
            response = EmailTFAPinInfoForUser( id, login, mailTo, secretExists, secret, firstPin);
            if (response.errorCode != 0)
            {
                evDebugDM2Wrapper.DebugLvl(me, 1, "Error occurred. Errorcode: {0} ErrorMessage: {1}", response.errorCode, response.errorMessage);
                return response;
            }

            evDebugDM2Wrapper.DebugLvl(me, 4, "Sending TFA Email for user completed successfully");
            return response;
        }

        public GenericResp SendTFAPin(string userName, bool isDomainUser, string userEmail="")
        {
            const string me = "csSecurity::SendTFAPin";
            GenericResp response = new GenericResp();
            int id = 0;
            string mailTo = string.Empty;
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);

            // When the lookup fails, GetIdForLogin has already set id to 0 and mailTo to an empty
            // string.
            if (!GetIdForLogin(userName, out id, out mailTo))
            {
                // For domain users, the caller's userEmail replaces the empty mailTo. A non-domain
                // user who is not found goes on with id 0 and an empty mailTo.
                if (isDomainUser == true)
                {
                    EvDebugDM2Wrapper.DebugLvl(me, 2, "Could not get userId for domain login. Could be first time login. We'll generate PIN and keep in cache. At the time of login PIN from cache is validated against");
                    mailTo = userEmail;
                    id = 0;
                }
            }
           
            EvDebugDM2Wrapper.DebugLvl(me, 4, "UserID: {0} mailTo: {1}", id, mailTo);
            // userName is passed as the login for the email. Every outcome, success or error,
            // comes back to the caller as a GenericResp.
            return SendTFAEmailForUser(id, userName, mailTo);
        }

        /// <summary>
        /// Authenticates a user against AD
		/// </summary>
		/// <param name="ADServer">AD Server to use</param> 
        /// <param name="id">DM2 user Id</param>
        /// <param name="login">Login for which AD authentication is needed</param>
        /// <param name="mailTo">Email of the user where we would send the PIN Code for loggin in</param>
        /// <param name="userAlias">AD user alias</param>
		/// <param name="pwd">Password to check</param>
		/// <param name="domain">Domain to search on</param> 
		/// <param name="bUseSecureLDAP">Secire LDAP connection to use</param> 
        /// <param name="errorCode">Error code</param>
        /// <param name="errorString">Error message</param>
        /// <returns>true of match found, else false</returns>			
		public bool TFA_AuthenticateUserAgainstAD(string ADServer, int id, string login, string mailTo, string userAlias, string pwd, string domain, bool bUseSecureLDAP, ref int errorCode, ref string errorString)
		{
            const string me = "csSecurity::TFA_AuthenticateUserAgainstAD";
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);
            string adError = "";

            string pin = "";
            string secret = "";
            string allPins = "";
            string firstPin = ""; 
            // Fetch Secret using the user ID. It is possible that secret may not exist in Users Prop DB.
            // Do not return false here in any case. Continue to try with normal password
            if (GetFromUsersPropDB(id, "secret", out secret))
            {
                // Fetch PIN from Encoded secret
                if (!GetPinsForEncodedSecret(secret, out allPins))
                {
                    EvDebugDM2Wrapper.DebugLvl(me, 1, "Could not fetch PINs for the secret");
                    return false;
                }

                // Fetch OTP from Users Prop DB
                if (GetFromUsersPropDB(id, "OTP", out pin))
                {
                    allPins += ",";
                    allPins += pin;
                }

                string[] pins = allPins.Split(',');
                firstPin = pins[0];
            }                    
            else if (id == 0)
            {
                //ADuser firstlogin case
                secret = Convert.ToString(DM2Cache.CacheImpl.Get("DOMAINUSER_FIRSTLOGIN_SECRET", login)) ?? string.Empty;
                if (!string.IsNullOrEmpty(secret))
                {
                    if (!GetPinsForEncodedSecret(secret, out allPins))
                    {
                        EvDebugDM2Wrapper.DebugLvl(me, 1, "Could not fetch PINs for the secret");
                        return false;
                    }

                    // A cached OTP is appended just like a stored one. With no cached secret,
                    // allPins and firstPin stay empty, and the later branches treat the user as
                    // having no secret.
                    pin = Convert.ToString(DM2Cache.CacheImpl.Get("DOMAINUSER_FIRSTLOGIN_OTP", login)) ?? string.Empty;
                    if (!string.IsNullOrEmpty(pin))
                    {
                        allPins += ",";
                        allPins += pin;
                    }

                    string[] pins = allPins.Split(',');
                    firstPin = pins[0];
                }
            }

            // Check if password contains valid PIN. If it does, authenticate with the password stripped of the PIN.
            if (PasswordHasValidPin(pwd, allPins))
            {
                try
                {
                    // Extract PIN out of the password and authenticate the username and password combination against AD.
                    if (ADAuthenticatorFactory.GetADAuthenticatorobject(ADServer).AuthenticateUser(userAlias, pwd.Remove(pwd.Length - TFA_PIN_SIZE), domain, bUseSecureLDAP, false))
                    {
                        // _searchUserName is instance state. It is set only while still null, so
                        // the first alias that authenticates stays there for the life of this
                        // object.
                        if (_searchUserName == null)
                        {
                            _searchUserName = userAlias;
                        }
                        return true;
                    }
                }
                catch (Exception e)
                {
                    // An exception here does not end the login. It is recorded, and the
                    // plain-password attempt below still runs. A later exception replaces this
                    // text in adError.
                    adError = e.ToString();
                }
            }
            // TFA_AuthenticateUserAgainstAD did not succeed. Try again with regular password            
            try
            {
                ADAuthenticator aDAuthenticator = ADAuthenticatorFactory.GetADAuthenticatorobject(ADServer);
                // errorString and errorCode are reset before the fallback, so any values the
                // caller passed in are cleared even if AD rejects the password.
                errorString = "";
                errorCode = 0;
                // When the whole typed password is accepted without a PIN, this branch always ends
                // in false. It registers a first-time user, emails a PIN, and the user must then
                // log in again with password plus PIN.
                if (aDAuthenticator.AuthenticateUser(userAlias, pwd, domain, bUseSecureLDAP, false))
                {
                    // A user with id 0 is added through GetADUserLogin. That call uses the AD
                    // GUID, the comma-joined group common names and the display name taken after
                    // SearchUserName is set. id comes back by ref, so the email below uses the new
                    // id.
                    if (id == 0)
                    {
                        // Get the GUID from Active Directory and Add the user to DorneNiaDB; Set id
                        long lastUpdateTime = 0;
                        int groupCount = 0;
                        string ADCommonNames = string.Empty;
                        bool alwaysCopy = false;
                        aDAuthenticator.SearchUserName = userAlias;
                        ADCommonNames = string.Join(",", aDAuthenticator.ADUserGroupCommonNames);
                        GetADUserLogin(userAlias, domain, ADCommonNames, groupCount, alwaysCopy, ref lastUpdateTime, aDAuthenticator.ADUserGUID, mailTo, ref id, false, ref errorCode, ref errorString, false, true, aDAuthenticator.UserDisplayName, 0, null);
                    }
                    // A non-empty secret, stored or cached, means only the current first PIN is
                    // mailed, with no secret. An empty secret leads to a new secret being
                    // generated and mailed together with its first PIN.
                    if (secret != "")
                    {
                        // Email PIN from the secret
                        EmailTFADetails(id, login, null, firstPin, mailTo, 0, ref errorString, ref errorCode);
                        // Email and secret failures are only logged. They do not change the false
                        // result, and errorCode and errorString keep what EmailTFADetails wrote.
                        if (errorCode > 0)
                        {
                            EvDebugDM2Wrapper.DebugLvl(me, 1, "secret exists. errorCode=[{0}], errorString=[{1}]", errorCode, errorString);
                        }
                    }
                    else
                    {
                        // Generate secret, store in Users Prop DB, generate PIN and Email PIN
                        if (GetOneSecret(out secret))
                        {
                            if (GetPinsForSecret(secret, out allPins))
                            {
                                string[] pins = allPins.Split(',');
                                firstPin = pins[0];
                                EmailTFADetails(id, login, secret, firstPin, mailTo, 0, ref errorString, ref errorCode);
                                if (errorCode > 0)
                                {
                                    EvDebugDM2Wrapper.DebugLvl(me, 1, "secret doesn't exists. errorCode=[{0}], errorString=[{1}]", errorCode, errorString);
                                }
                            }
                            else
                            {
                                EvDebugDM2Wrapper.DebugLvl(me, 1, "Could not get pins for secret");
                            }
                        }
                        else
                        {
                            EvDebugDM2Wrapper.DebugLvl(me, 1, "Could not get a secret");
                        }
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                adError = e.ToString();
            }

            // The exception text is only logged. errorCode and errorString are not filled from it,
            // so callers see just false.
            if (adError != "")
            {
                EvDebugDM2Wrapper.DebugLvl(me, 1, "exception: {0}", adError);
            }

			return false;
		}

		/// <summary>
		/// Authenticates a user against AD
		/// </summary>
		/// <param name="ADServer">AD Server to use</param> 
		/// <param name="userAlias">AD user alias</param>
		/// <param name="pwd">Password to check</param>
		/// <param name="domain">Domain to search on</param> 
		/// <param name="bUseSecureLDAP">Secire LDAP connection to use</param> 
		/// <returns>true of match found, else false</returns>			
		public bool AuthenticateUserAgainstAD(string ADServer, string userAlias, string pwd, string domain, bool bUseSecureLDAP, ref int errorCode, ref string errorString, IAuthCore authCore)
		{
            const string me = "csSecurity:AuthenticateUserAgainstAD";
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);
            int id = 0;
            string loginName= string.Empty;
            string userMail = string.Empty;
            #region Get Id ForLogin   
            // First check if user exist in Commandcenter else its his first log in so need to pass extra mail etc parameters in AuthenticateUserAgainstAD function
           
            if (domain != null && domain != "" && !userAlias.Contains("\\"))
            {
                loginName = domain + "\\" + userAlias;
            }
            else
            {
                loginName = userAlias;
            }           
            
            // A known user whose TFA is not disabled always goes through the TFA method, which
            // returns its result directly. A user with TFA disabled falls through to the plain AD
            // check below.
            if (GetIdForLogin(loginName, out id, out userMail))
            {
                // Check if the TFA got enabled for this user
                if (!IsTFADisabledForUser(id))
                {
                    return TFA_AuthenticateUserAgainstAD(ADServer, id, loginName, userMail, userAlias, pwd, domain,
                        bUseSecureLDAP, ref errorCode, ref errorString);
                }
                else
                {
                    EvDebugDM2Wrapper.DebugLvl(me, 5, "TFA is disabled for user with id={0}", id);
                }
            }
            else
            {
                EvDebugDM2Wrapper.DebugLvl(me, 2, "GetIdForLogin failed. Could be first time login. Check for PIN in cache");
                // For an unknown user, a cached first-login OTP under this login means a PIN is
                // pending, so the TFA path runs with id 0. Otherwise authCore decides whether TFA
                // applies to the new user and supplies the email through userMail.
                if(DM2Cache.CacheImpl.Get("DOMAINUSER_FIRSTLOGIN_OTP", loginName) != null)
                {
                    return TFA_AuthenticateUserAgainstAD(ADServer, id, loginName, userMail, userAlias, pwd, domain,
                        bUseSecureLDAP, ref errorCode, ref errorString);
                }else if (authCore.GetTFAStatusForNewUser(loginName,out userMail))
                {
                    EvDebugDM2Wrapper.DebugLvl(me, 2, "TFA enabled for new user with login {0}", loginName);
                    return TFA_AuthenticateUserAgainstAD(ADServer, id, loginName, userMail, userAlias, pwd, domain,
                        bUseSecureLDAP, ref errorCode, ref errorString);
                }
                else
                {
                    EvDebugDM2Wrapper.DebugLvl(me, 5, "TFA is disabled for user with id={0} login {1}", id, loginName);
                }
            }
            #endregion
            try
			{
				// Plain AD check without a PIN. It is reached when TFA is disabled for the user or
				// not required for a new user.
				if (ADAuthenticatorFactory.GetADAuthenticatorobject(ADServer).AuthenticateUser(userAlias, pwd, domain, bUseSecureLDAP,false))
				{
					if(_searchUserName == null)
					{
						_searchUserName = userAlias;
					}
					return true;
				}
				return false;
			}
			catch(Exception e)
			{
                // Only an exception whose message begins with this text (case-insensitive) is
                // turned into false. Any other exception goes back to the caller.
                if(e.Message.StartsWith("The user name or password is incorrect.", StringComparison.OrdinalIgnoreCase))
                {
                    EvDebugDM2Wrapper.DebugLvl(me, 1, "The user name or password is incorrect.");
                    return false;
                }
                else
                {
                    throw e;
                }
			}
		}

        /// <summary>
        /// Get provider type of user
        /// </summary>
        /// <param name="userId">userid</param>
        /// <returns></returns>
        public ProviderServiceType GetProviderTypeForUser(int userId)
        {
            // Stays at the enum default when there is no row or the value does not parse as an
            // integer.
            ProviderServiceType dSProviderType = default(ProviderServiceType);

            SqlCommand cmd = new SqlCommand();
            // Links the user to its directory provider through umDSproviderId. A user without a
            // matching provider row gets the default type.
            string sqlQuery = "select p.serviceType from UMDSProviders p join UMUSERS u on p.id = u.umDSproviderId where u.id = @userId";
            cmd.CommandText = sqlQuery;
            cmd.Parameters.AddWithValue("@userId", userId);

            DataTable dt = doSelectCommand(cmd, true);
            if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][0] != null)
            {
                string val = dt.Rows[0][0].ToString();
                int temp = 0;
                if (Int32.TryParse(val, out temp))
                    dSProviderType = (ProviderServiceType)temp;
            }

            return dSProviderType;
        }

        //Get base dn to be used to search based on domain
        public static string GetBaseDNForDomain(string domainName)
        {
            // Returns an empty string when there is no matching setting, and also on any
            // exception, which is logged.
            string baseDn = "";
            EvDebugDM2Wrapper evDebugDM2Wrapper = LogUtil.getLogger(appName);
            try
            {
                SqlCommand cmd = new SqlCommand();
                // Looks up the 'basedn' advanced setting stored for the provider whose domainName
                // matches, limited to the given entityType and relativePath. The nolock hints read
                // without taking shared locks.
                string sqlQuery = @"select value from APP_AdvanceSettings ADS with(nolock)
                               inner join UMDSProviders P with(nolock)
                               on ADS.entityId = P.id and ADS.entityType = 61 and P.domainName=@domainName
							   and ADS.keyName='basedn' and ADS.relativePath='DorneNiaDB.Console' ";
                cmd.CommandText = sqlQuery;
                cmd.Parameters.AddWithValue("@domainName", domainName);
                DataTable dt = doSelectCommand(cmd, true);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0 && dt.Rows[0][0] != null)
                {
                    baseDn = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception e)
            {
                evDebugDM2Wrapper.logException("csSecurity::GetBaseDNForDomain", e);
            }

            return baseDn;
        }

        public bool IsForcePasswordChangeEnabled(int userId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "AppGetForcePasswordChangeFlag";
            cmd.CommandType = CommandType.StoredProcedure;
            /* populate params */
            SqlParameter param = new SqlParameter("@userId", userId);
            cmd.Parameters.Add(param);

            /* do command */

            bool forcePasswordChangeEnabled = false;

            DataTable resultTable = doSelectCommand(cmd, true);
            
            if (resultTable != null && resultTable.Rows.Count > 0)
            {
                // Only an integer value of 1 in the first column of the first row gives true.
                // DBNull, 0, any other value, or no rows give false.
                forcePasswordChangeEnabled = resultTable.Rows[0][0] != DBNull.Value ? Convert.ToInt16(resultTable.Rows[0][0]) == 1 : false;
            }
            return forcePasswordChangeEnabled;
        }

        /// <summary>
        /// Convenience overload: it does not update the last-access time, passes an empty location
        /// and discards the timeout.
        /// </summary>
        internal ApiMsg.SessionAudit GetSession(string sessionGuid)
        {
            int timeout = 0;
            return(GetSession(sessionGuid, false, string.Empty, out timeout));
        }

        internal ApiMsg.SessionAudit GetSession(string sessionGuid, bool bUpdateLastAccessedTime, string location, out int timeout)
        {
            timeout = 0;
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);
            try
            {
                int iMSErrorCode = -1;
                SqlCommand cmd = new SqlCommand("QSDK_GetSessionInfo");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@guid", sessionGuid);
                cmd.Parameters.AddWithValue("@updateLastAccessedTime", bUpdateLastAccessedTime ? 1 : 0);
                cmd.Parameters.AddWithValue("@location", location);
                DataTable dTab = doSelectCommand(cmd);
                // Exactly one row is required. Zero rows or more than one row both return null.
                if (dTab == null || dTab.Rows == null || dTab.Rows.Count != 1)
                {
                    return null;
                }
                DataRow dRow = dTab.Rows[0];
                ApiMsg.SessionAudit sessionAudit = new ApiMsg.SessionAudit();
                sessionAudit.user = new CvEntitiesMsg.UserEntity();
                object ret = null;
                //iMSErrorCode
                ret = dRow["errorCode"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    iMSErrorCode = Convert.ToInt32(ret);
                }
                if (iMSErrorCode != 0)
                {
                    return null;
                }
                //userId
                ret = dRow["userId"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    sessionAudit.user.userId = Convert.ToInt32(ret);
                }
                //userName
                ret = dRow["userName"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    sessionAudit.user.userName = Convert.ToString(ret);
                }
                //clientHost
                ret = dRow["clientHostName"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    sessionAudit.host = Convert.ToString(ret);
                }
                //lastAccessedTime
                ret = dRow["lastAccessTime"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    // The value is read as a 32-bit int and then widened to long. A value outside
                    // the int range throws, and the catch below turns that into null.
                    sessionAudit.lastAccessedTime = (long)Convert.ToInt32(ret);
                }
                // Timeout
                ret = dRow["Timeout"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    // The out timeout is set only from this column and stays 0 when it is null.
                    timeout = Convert.ToInt32(ret);
                }
                // location
                ret = dRow["location"];
                if (ret != null && !System.DBNull.Value.Equals(ret))
                {
                    sessionAudit.location = Convert.ToString(ret);
                }
                return sessionAudit;
            }
            catch (Exception e)
            {
                // Errors are logged and give null, the same result as a missing session, so
                // callers cannot tell the two apart.
                EvDebugDM2Wrapper.logException("csSecurity::GetSession", e);
                return null;
            }
        }

        /// <summary>
        /// Removes sessions granted by specified conditions
        /// </summary>
        /// <param name="req">API Structure containing conditions</param>
        /// <returns>Success/failure of processing</returns>
        internal bool RemoveSessions(ApiMsg.LogoffUsersRequest req)
        {
            // The whole request, with all its conditions, is XML-encoded and sent as a single
            // xml-typed parameter. The stored procedure applies the conditions, and the result is
            // doCommand's success flag.
            XmlManagedMsg.XMLEncoder xEnc = new XmlManagedMsg.XMLEncoder();
            string sessions =  xEnc.encodeObject(req);
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "AppLogoffUserSessions";
            cmd.CommandType = CommandType.StoredProcedure;
            SqlParameter param = new SqlParameter();
            param.ParameterName = "sessions";
            param.Value = sessions;
            param.DbType = DbType.Xml;
            cmd.Parameters.Add(param);
            return (doCommand(cmd));
        }

        internal int GetCreatorForEntity(EntityType entityType, int entityId)
        {
            const string me = "csSecurity:GetCreatorForEntity";
            int createUserId = 0;
            SqlCommand cmd = new SqlCommand { CommandText = "sec_getCreatorForEntity", CommandType = CommandType.StoredProcedure };

            SqlParameter parmCreatorUserId = null;
            // Both creator outputs are declared, but only the user id is read back. The creator
            // group id is requested and then discarded.
            parmCreatorUserId = cmd.Parameters.Add("@creatorUserId", SqlDbType.Int);
            parmCreatorUserId.Direction = ParameterDirection.Output;
            cmd.Parameters.Add("@creatorUserGroupId", SqlDbType.Int).Direction = ParameterDirection.Output;
            cmd.Parameters.AddWithValue("@returnCursor", 0);

            // fill values in parameters
            cmd.Parameters.AddWithValue("@entityType1", (int)entityType);
            cmd.Parameters.AddWithValue("@entityId1", entityId);

            // doCommand's return value is ignored. Success is judged only from the output
            // parameter after the call.
            doCommand(cmd);
            // Only a positive integer output is kept. Null, zero, negative or unparseable values
            // all give 0. Example: an output of 42 returns 42, and -1 returns 0.
            if (parmCreatorUserId != null && parmCreatorUserId.Value != DBNull.Value &&
                Int32.TryParse(parmCreatorUserId.Value.ToString(), out createUserId) && createUserId > 0)
            {
                LogUtil.getLogger(appName).DebugLvl(me, 2, "Received userId {0} for entityType {1}, entityId {2} ", createUserId, (int)entityType, entityId);
            }
            else
            {
                createUserId = 0;
                LogUtil.getLogger(appName).DebugLvl(me, 2, "No user info retrieved for entityType {0}, entityId {1} ", (int)entityType, entityId);
            }
            return createUserId;
        }

        internal bool CheckPermissionOnEntity(int userId, List<int> permissionIdList, EntityType entityType, int entityId)
        {
            const string me = "csSecurity:CheckPermissionOnEntity";
            bool isAllowed = false;
            string permissionIds = string.Empty;
            
            // A null or empty list returns false without touching the database.
            if (permissionIdList == null || permissionIdList.Any() == false)
            {
                LogUtil.getLogger(appName).DebugLvl(me, 2, "Empty permission list provided for userId [{0}], entityId[{1}], entityType [{2}]", userId, entityId, entityType);
                return isAllowed;
            }
            
            // The ids are sent as one comma-separated string. Example: [3, 7, 12] becomes
            // "3,7,12".
            permissionIds = string.Join(",", permissionIdList.Select(i => i.ToString()).ToArray());
            
            SqlCommand cmd = new SqlCommand { CommandText = "sec_checkPermissionOnEntity", CommandType = CommandType.StoredProcedure };
            SqlParameter parmIsAllowed = null;
            parmIsAllowed = cmd.Parameters.Add("@isAllowed", SqlDbType.Int);
            parmIsAllowed.Direction = ParameterDirection.Output;
            
            cmd.Parameters.AddWithValue("@userId", userId);
            cmd.Parameters.AddWithValue("@permissionIdList", permissionIds);
            // fill values in parameters
            cmd.Parameters.AddWithValue("@entityType1", (int)entityType);
            cmd.Parameters.AddWithValue("@entityId1", entityId);
            doCommand(cmd);
            int isAllowedValue = 0;
            
            // Any positive output means allowed. Zero, negative, null or unparseable values mean
            // denied.
            if (parmIsAllowed != null && parmIsAllowed.Value != DBNull.Value &&
                Int32.TryParse(parmIsAllowed.Value.ToString(), out isAllowedValue) && isAllowedValue > 0)
            {
                isAllowed = true;
                LogUtil.getLogger(appName).DebugLvl(me, 2, "Received userId {0} have permission [{1}] for entityType {2}, entityId {3} with return value [{4}]", userId, isAllowedValue, (int)entityType, entityId, permissionIds);
            }
            else
            {
                isAllowed = false;
                LogUtil.getLogger(appName).DebugLvl(me, 2, "Received userId {0} does not permission [{1}] for entityType {2}, entityId {3} with return value [{4}]", userId, isAllowedValue, (int)entityType, entityId, permissionIds);
            }
            return isAllowed;
        }

        /// <summary>
        /// Asks for effective permissions along a five-level hierarchy: client, application type,
        /// instance, backup set, subclient. Levels the caller omits are sent as id 0. There is no
        /// try/catch, so database or conversion errors go to the caller.
        /// </summary>
        internal static PermissionList GetUserPermissionsOnEntity2(int userId, int clientId, int appTypeId=0, int instanceId=0, int backupsetId=0, int subclientId=0)
        {
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);
            const string me = "csSecurity::GetUserPermissionsOnEntity2";
            PermissionList ret = new PermissionList();

            EvDebugDM2Wrapper.DebugLvl(me, 4, "Received inputs: userId {0}, client id {1}, application type {2}, instance id {3}, backup set id {4}, subclient id {5}", userId, clientId, appTypeId, instanceId, backupsetId, subclientId);

            DataTable dTable = new DataTable();
            // Invoke stored proc to get data
            SqlCommand cmd = new SqlCommand("sec_getPermissionsOnEntityWrapper");
            cmd.CommandType = CommandType.StoredProcedure;
           
            // fill values in parameters
            cmd.Parameters.AddWithValue("@userId", userId);
            cmd.Parameters.AddWithValue("@entityType1", (int)EntityType.CLIENT);
            cmd.Parameters.AddWithValue("@entityId1", clientId);
            cmd.Parameters.AddWithValue("@entityType2", (int)EntityType.APP_TYPE);
            cmd.Parameters.AddWithValue("@entityId2", appTypeId);
            cmd.Parameters.AddWithValue("@entityType3", (int)EntityType.INSTANCE);
            cmd.Parameters.AddWithValue("@entityId3", instanceId); 
            cmd.Parameters.AddWithValue("@entityType4", (int)EntityType.BACKUP_SET);
            cmd.Parameters.AddWithValue("@entityId4", backupsetId);
            cmd.Parameters.AddWithValue("@entityType5", (int)EntityType.SUBCLIENT);
            cmd.Parameters.AddWithValue("@entityId5", subclientId);
           
            dTable = doSelectCommand(cmd);
			//Process response
            if (dTable != null && dTable.Rows != null && dTable.Rows.Count > 0)
            {
                // The permissions list is created only when rows come back. With no rows, the
                // returned PermissionList keeps its unset permissions member.
                ret.permissions = new List<PermissionEntity>();
                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    PermissionEntity perm = new PermissionEntity();
                    // Column 0 of each row is a permission id converted to uint. A null or
                    // negative value throws out of this method.
                    perm.permissionId = Convert.ToUInt32(dTable.Rows[i][0]);
                    ret.permissions.Add(perm);
                }
            }
            return ret;
        }

        /// <summary>
        /// Get effective permissions on an entity for a user
        /// </summary>
		/// <param name="entityType">Entity type</param>
        /// <param name="entityId">Entity id</param>
		/// <param name="userId">CommCell user Id</param>
        public static PermissionList GetUserPermissionsOnEntity(int userId, EntityType entityType, int entityId)
        {
            // Single-entity form of GetUserPermissionsOnEntity2, using the same wrapper procedure
            // with only the first entity pair. Exceptions are logged and swallowed. If one hits
            // during the loop, the returned list holds the permissions added so far.
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);
            const string me = "csSecurity::GetUserPermissionsOnEntity";
            PermissionList permList = new PermissionList();
            EvDebugDM2Wrapper.DebugLvl(me, 5, "Received params: userId {0}, entityType {1}, entityId {2} ", userId, (int)entityType, entityId);
            DataTable dTable = new DataTable();
            string storedProc = "sec_getPermissionsOnEntityWrapper";
            try
            {
                // Invoke stored proc to get data
                SqlCommand cmd = new SqlCommand(storedProc);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userId", userId);
                // fill values in parameters
                cmd.Parameters.AddWithValue("@entityType1", (int)entityType);
                cmd.Parameters.AddWithValue("@entityId1", entityId);

                dTable = doSelectCommand(cmd);
                if (dTable != null && dTable.Rows != null && dTable.Rows.Count > 0)
                {
                    permList.permissions = new List<PermissionEntity>();
                    for (int i = 0; i < dTable.Rows.Count; i++)
                    {
                        PermissionEntity perm = new PermissionEntity();
                        perm.permissionId = Convert.ToUInt32(dTable.Rows[i][0]);
                        permList.permissions.Add(perm);
                    }
                }
            }
            catch (Exception excp)
            {
                EvDebugDM2Wrapper.DebugLvl(me, 5, "Failed to get permissions list for userId : [{0}]", userId);
                EvDebugDM2Wrapper.DebugLvl(me, 1, "Exception: {0}", excp.ToString());
            }
            return permList;
        }

        internal GetSecurityAssociationResponse GetSecurityAssociationForEntities(int userId, GetSecurityAssociationRequest request)
        {
            const string me = "csSecurity::GetSecurityAssociationForEntities";
            EvDebugDM2Wrapper EvDebugDM2Wrapper = LogUtil.getLogger(appName);
            GetSecurityAssociationResponse ret = new GetSecurityAssociationResponse();
            DataTable dTable = new DataTable();
            string storedProc = "Sec_getSecurityAssociationsForItemBasedEntities";
            try
            {
                // Invoke stored proc to get data
                SqlCommand cmd = new SqlCommand(storedProc);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userId", userId);
                cmd.Parameters.AddWithValue("@inXML", XmlManagedMsg.XMLEncoder.encode(request));
                cmd.Parameters.AddWithValue("@isCmdLine", 0);

                dTable = doSelectCommand(cmd);
                if (dTable != null && dTable.Rows != null && dTable.Rows.Count > 0)
                {
                    XmlManagedMsg.XMLDecoder.ReadXml(Convert.ToString(dTable.Rows[0][0]), ret);
                }
            }
            catch (Exception ex)
            {
                EvDebugDM2Wrapper.DebugLvl(me, 5, "Failed to get permissions list for userId : [{0}]", userId);
                EvDebugDM2Wrapper.logException(me, ex);
            }
            return ret;
        }
	}
}

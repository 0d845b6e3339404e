/*
 * Serves user, group, provider and permission lookups for the web layer. Most methods forward to
 * csSecurity, and many put a read-through cache from DM2Cache in front of the result. A typical
 * cached method builds a key from its input and returns the cached value when present and of the
 * expected type. Otherwise it queries csSecurity and stores the answer, often skipping the store
 * for empty or failed results. The static user helpers share the USERINFO_FOR_ and UserGUID_FOR_
 * entries, so one lookup fills the cache for the others. GetADUserLogin and GetSearchSubClientInfo
 * use a static lock to create one lock object per key, then hold that object so callers for the
 * same key run one after another.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using ApiMsg;
using DM2WebDB.DorneNia;
using DM2WebDB.dmInterface;


using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;

using AppMsg;
using CvEntitiesMsg;

using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.AuthManager;
using DM2WebLib.DM2Cache;
using DM2WebLib.Security.utils;
using DM2WebLib.CustomGen;

namespace DM2WebDB
{
    /// <summary>
    /// Implements IdmSecurity on top of dbBase. The key/value settings a dmSecurity carries reach
    /// csSecurity only through wrappers that construct csSecurity(this). Wrappers that call
    /// csSecurity() or static csSecurity members do not pass them.
    /// </summary>
    public class dmSecurity : dbBase, IdmSecurity
    {
        /// <summary>
        /// Process-wide lock that guards only the check-and-add of the per-login lock objects in
        /// GetADUserLogin. It is released before the directory lookup itself runs, so logins for
        /// different users never wait on it for long.
        /// </summary>
        public static Object LoginLockObj = new Object();
        /// <summary>
        /// Process-wide lock with the same role for GetSearchSubClientInfo. It makes the
        /// check-and-add of each in-progress marker atomic, so two threads missing the same key end
        /// up holding one shared marker object.
        /// </summary>
        public static Object SearchSubClientInfoLockObj = new Object();
        /// <summary>
        /// Logger name passed to LogUtil.getLogger by most methods here; several methods call
        /// getLogger() without it.
        /// </summary>
        private const string appName = "WebServer";
        /// <summary>
        /// Gets the mapping of SMTP value to Array of user guids.
        /// This method also populates USERGUID to Display Name mapping into cache.
        /// The key for this mapping in cache is USERGUID_TO_DISPLAY_NAME_MAPPING_{userGuid}
        /// </summary>
        /// <param name="inputSmtpValues">list of possibl SMTP addresses</param>
        /// <returns>Dictionary of SMTP to UserGuids</returns>
        public Dictionary<string, List<string>> GetSmtpToGuidsMapping(List<string> inputSmtpValues)
        {
            // The result map compares keys ignoring case. Its keys are the lower-cased cache keys
            // (SMTP_TO_GUIDS_MAPPING_ followed by the address), not the bare addresses, so a
            // caller reading it must build the same prefixed key.
            Dictionary<string, List<string>> smtpToGuidsMapping = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> users = null;
            object objVal = null;
            string cacheKeyForSmtpToGuids = null;
            string cacheKeyForUserName = null;
            bool populateListFromDb = false;
            CvEventUser user = null;
            // Collects the addresses that still need the database. All of them go into one
            // fetchUserGuidsBySmtp call after the loop, rather than one call per address.
            CvEventUsers inputUserList = new CvEventUsers() {users = new List<CvEventUser>()};
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);

            // A null input list returns an empty map without touching the cache or the database.
            if (inputSmtpValues != null)
            {
                foreach (String smtpValue in inputSmtpValues)
                {
                    users = null;
                    objVal = null;
                    // Reset to true for each address, so an address with no cached GUID list is
                    // fetched. A cache hit clears it, and any GUID on that list whose display name
                    // is not cached sets it again.
                    populateListFromDb = true;
                    cacheKeyForSmtpToGuids = string.Format("SMTP_TO_GUIDS_MAPPING_{0}", smtpValue).ToLower();
                    objVal = DM2Cache.CacheImpl.Get(cacheKeyForSmtpToGuids);
                    if (objVal != null)
                    {
                        // The as-cast yields null for an entry of another type, which then counts
                        // as a miss like an absent entry.
                        users = objVal as List<String>;
                    }
                    if (users != null)
                    {
                        // The cached list instance itself is placed in the result. It stays there
                        // even when the address is also queued for a fetch because one of its
                        // display names is not cached.
                        smtpToGuidsMapping[cacheKeyForSmtpToGuids] = users;
                        populateListFromDb = false;
                        foreach (string userGuid in users)
                        {
                            cacheKeyForUserName = string.Format("USERGUID_TO_DISPLAY_NAME_MAPPING_{0}", userGuid);
                            if (DM2Cache.CacheImpl.Get(cacheKeyForUserName) == null)
                            {
                                populateListFromDb = true;
                            }
                        }
                    }                        
                    if (populateListFromDb)
                    {
                        user = new CvEventUser()
                               {
                                   smtpAddress = smtpValue
                               };
                        inputUserList.users.Add(user);
                    }
                }//foreach is looping on smtp values

                // Skips the database entirely when every address had a cached list and every GUID
                // on those lists had a cached display name.
                if (inputUserList.users.Count > 0)
                {
                    //Get user guids for all smtp values
                    CvEventUsers usersFetched = fetchUserGuidsBySmtp(inputUserList);   
                    // Working copy of every input address. Each address named by a returned row is
                    // removed, and whatever is left is logged below as having no details.
                    List<string> smtpValuesToProcess = new List<string>(inputSmtpValues);
                    // A null or empty response leaves the result holding only the cache hits, with
                    // nothing logged.
                    if (usersFetched != null && usersFetched.users != null && usersFetched.users.Count > 0)
                    {
                        foreach (CvEventUser eachUser in usersFetched.users)
                        {
                            cacheKeyForUserName = string.Format("USERGUID_TO_DISPLAY_NAME_MAPPING_{0}", eachUser.userGuid);
                            // Both cache entries are read before the result list is touched, so
                            // the add decisions below reflect the cache as it stood before this
                            // row.
                            object dispNameObj = DM2Cache.CacheImpl.Get(cacheKeyForUserName);
                            cacheKeyForSmtpToGuids = string.Format("SMTP_TO_GUIDS_MAPPING_{0}", eachUser.smtpAddress).ToLower();
                            object cacheEntryForSmtpToGuids = DM2Cache.CacheImpl.Get(cacheKeyForSmtpToGuids);
                            if (eachUser != null)
                            {
                                smtpValuesToProcess.Remove(eachUser.smtpAddress);
                                // A single address can map to several GUIDs. Each returned row
                                // adds its GUID to the list for that address, unless the list
                                // (which may be the cached one) already holds it.
                                if (smtpToGuidsMapping.ContainsKey(cacheKeyForSmtpToGuids))
                                {
                                    users = smtpToGuidsMapping[cacheKeyForSmtpToGuids];
                                }
                                else                                 
                                {
                                    users = new List<string>();
                                    smtpToGuidsMapping[cacheKeyForSmtpToGuids] = users;
                                }
                                if (!users.Contains(eachUser.userGuid)) users.Add(eachUser.userGuid);
                            }

                            // The list is added to the cache only when no entry exists yet. An
                            // existing cached list is never replaced here; a GUID this fetch found
                            // that it lacked is added to it above.
                            if (cacheEntryForSmtpToGuids == null)
                            {
                                DM2Cache.CacheImpl.Add(cacheKeyForSmtpToGuids, users);
                            }

                            // Display names are only added, never refreshed: an existing entry
                            // keeps its value even if this row carries a different name.
                            if (dispNameObj == null)
                            {
                                DM2Cache.CacheImpl.Add(cacheKeyForUserName, eachUser.displayName);
                            }
                            logger.DebugLvl("dmSecurity::GetSmtpToGuidsMapping", 5, 
                                            "Found display name = [{0}] for user Guid = [{1}]", eachUser.displayName, eachUser.userGuid);
                            logger.DebugLvl("dmSecurity::GetSmtpToGuidsMapping", 5,
                                            "Found following GUIDs: [{0}] for SMTP = [{1}]", StringUtil.JoinValues(",", users), eachUser.smtpAddress);
                        }//foreach user in the collection
                        // The working copy started from every input, so an address served from the
                        // cache but named by no returned row also appears here. For example,
                        // inputs a and b with only b fetched and found logs a.
                        if (smtpValuesToProcess.Count > 0)
                        {
                            logger.Error("dmSecurity::GetSmtpToGuidsMapping", 
                                         "No details found for following SMTP addresses :[{0}]",
                                         new object[]{string.Join(",", smtpValuesToProcess.ToArray())});
                        }
                    }//if we have a valid collection of users in the response
                }//populate list from db
            }//if we have a valid list of emailaddresses
            // Addresses with neither a cached list nor a returned row are simply absent from the
            // map.
            return smtpToGuidsMapping;
        }
        #region ctors
        /// <summary>
        /// Creates an instance with no copied settings; calls that build csSecurity(this) then pass
        /// an empty set of keys.
        /// </summary>
        public dmSecurity()
        {
        }

        /// <summary>
        /// Copies every key the given dbBase reports, value by value through the indexer. This
        /// instance then carries the same settings into its csSecurity(this) calls.
        /// </summary>
        public dmSecurity(dbBase baseObj)
        {
            foreach (string dmkey in baseObj.dmKeys())
            {
                this[dmkey] = baseObj[dmkey];
            }
        }

        #endregion ctors
        /// <summary>
        /// The check itself runs in csSecurity with this instance's settings; nothing is cached
        /// here.
        /// </summary>
        public bool CanUserManageAnnotation(string userGuid)
        {
            return (new csSecurity(this)).CanUserManageAnnotation(userGuid);
        }

        /// <summary>
        /// generate and Send TFA Pin
        /// </summary>
        /// <param name="userName">user's login </param>
        /// <param name="isDomainUser">user's is domain user or not?</param>
        /// <param name="userEmail">email id to send pin to</param>
        /// <returns></returns>
        public GenericResp SendTFAPin(string userName, bool isDomainUser, string userEmail = "")
        {
            return (new csSecurity(this)).SendTFAPin(userName, isDomainUser, userEmail);
        }

        /// <summary>
        /// Reads one property through the static csSecurity.GetFromUsersPropDB. A found property
        /// yields a default GenericResp and a miss yields errorCode 1. attrVal is whatever that
        /// lookup wrote, found or not.
        /// </summary>
        public GenericResp GetUserProp(Int32 id, string attr, out string attrVal)
        {
            GenericResp genericResp;
            if (csSecurity.GetFromUsersPropDB(id, attr, out attrVal))
            {
                genericResp = new GenericResp();                
            }
            else
            {
                genericResp = new GenericResp()
                                  {
                                      errorCode = 1,
                                      errorMessage = "User property was not found"
                                  };
            }
            return genericResp;
        }

        /// <summary>
        /// This overload and the next differ only in whether the user's name is returned. Both hand
        /// every ref argument to csSecurity, which sets them.
        /// </summary>
        public bool IsValidGalaxyUser(String userId, String userPswd, Int32 localeId, ref Int32 id, ref String userGuid, ref String emailAddr,
                                     ref String userName, ref String errorString, ref Int32 errorCode)
        {
            return (new csSecurity(this)).IsValidGalaxyUser(userId, userPswd, localeId, ref id, ref userGuid, ref emailAddr, ref userName, ref errorString, ref errorCode);
        }

        public bool IsValidGalaxyUser(String userId, String userPswd, Int32 localeId, ref Int32 id, ref String userGuid, ref String emailAddr,
                                     ref String errorString, ref Int32 errorCode)
        {
            return (new csSecurity(this)).IsValidGalaxyUser(userId, userPswd, localeId, ref id, ref userGuid, ref emailAddr, ref errorString, ref errorCode);
        }

        /// <summary>
        /// Forwards the SAML login check. The optional company name from the SAML response is
        /// passed as the last argument.
        /// </summary>
        public bool IsValidAutoLoginUser(String samlUserName, Int32 loginType, string samlAppKey, Int32 localeId, 
            ref Int32 userId, ref String username, ref String userGuid, ref String displayName, ref String errorString, ref Int32 errorCode,
            string companyNameInSamlResponse="")
        {
            return (new csSecurity(this)).IsValidAutoLoginUser(samlUserName, loginType, samlAppKey, localeId, 
                                                               ref userId, ref username, ref displayName, ref userGuid, ref errorString, ref errorCode, 
                                                               companyNameInSamlResponse);
        }

        //This method as name implies impersonates as company user and returm its details.
        public bool impersonateResellerAsCompanyUser(String tokenString, Int32 companyId, Int32 localeId, 
                                                     ref Int32 companyUserId, ref String companyUserLogin, ref String companyUserGUID, ref String companyUserEmail,
                                                     ref String originalTokenHostName, ref Int32 errorCode, ref String errorString)
        {
            return (new csSecurity(this)).impersonateResellerAsCompanyUser(tokenString, companyId, localeId, ref companyUserId, ref companyUserLogin, ref companyUserGUID,
                                                                           ref companyUserEmail, ref originalTokenHostName, ref errorCode, ref errorString);
        }

        //This method returns the user details of the company user
        public bool getCompanyViewUserDetails(String tokenString, Int32 companyId, Int32 localeId, 
                                              ref Int32 companyUserId, ref String companyUserLogin, ref String companyUserGUID, ref String companyUserEmail,
                                              ref String originalTokenHostName, ref Int32 errorCode, ref String errorString)
        {
            return (new csSecurity(this)).getCompanyViewUserDetails(tokenString, companyId, localeId, ref companyUserId, ref companyUserLogin, ref companyUserGUID,
                                                                    ref companyUserEmail, ref originalTokenHostName, ref errorCode, ref errorString);
        }

        /// <summary>
        /// Returns nothing; the outcome reaches the caller only through errorString and errorCode.
        /// </summary>
        public void disableLoginForSamlUser(Int32 userId, string attrName, string attrVal, Int32 encode, ref String errorString, ref Int32 errorCode, Int32 type)
        {
            (new csSecurity(this)).disableLoginForSamlUsers(userId, attrName, attrVal, encode, ref errorString, ref errorCode, type);
        }

        public DataTable GetADUserLogin(string username, string domainName, string groupList, Int32 capability,
                                        Boolean isDominoLogin, ref Int64 bitMaskCapability, string userGuid, string email, ref int userId,
                                        ref int errorCode, ref string errorString, string canonicalName = ""
                                        , bool isSearch = false, bool isFLARequest = false, bool updateSmtp = false, int providerId = 0,
                                        string incrGalaxyFilterXml = null)
        {
            Object ADLoginObj = null;
            string loginKey = string.IsNullOrEmpty(domainName) ? username : string.Format("{0}\\{1}", domainName, username);
            // First probe without any lock. Most calls find the object here and never touch
            // LoginLockObj.
            ADLoginObj = DM2Cache.CacheImpl.Get("{0}_{1}_security_datatable_in_progress_{2}", loginKey);
            if (ADLoginObj == null)
            {
                object lockObj = LoginLockObj;
                bool isLockTaken = false;
                try
                {
                    Monitor.Enter(lockObj, ref isLockTaken);
                    // Second probe under LoginLockObj: another thread may have added the object
                    // between the first probe and taking the lock. Reusing its object keeps every
                    // caller on one lock.
                    ADLoginObj = DM2Cache.CacheImpl.Get("{0}_{1}_security_datatable_in_progress_{2}", loginKey);
                    if (ADLoginObj == null)
                    {
                        ADLoginObj = new Object();
                        // The same object is both the cache entry and the lock, so its lifetime in
                        // the cache decides how long callers share it.
                        DM2Cache.CacheImpl.AddToCustomEntity("{0}_{1}_security_datatable_in_progress_{2}", ADLoginObj, loginKey);
                    }
                }
                finally
                {
                    // Monitor.Enter with the ref flag sets isLockTaken only once the lock is held,
                    // so Exit runs only for a held lock even if Enter throws.
                    if (isLockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }

            object adLockObj = ADLoginObj;
            bool isADLockTaken = false;
            try
            {
                // Held for the whole csSecurity.GetADUserLogin call, including its database and
                // directory work. The return inside try still runs the finally that releases it.
                Monitor.Enter(adLockObj, ref isADLockTaken);
                // The argument order differs from this method's: isSearch moves before errorCode,
                // and canonicalName moves after updateSmtp.
                return (new csSecurity(this)).GetADUserLogin(username, domainName, groupList, capability, isDominoLogin, ref bitMaskCapability,
                                                userGuid, email, ref userId, isSearch, ref errorCode, ref errorString, isFLARequest, updateSmtp, canonicalName, providerId, incrGalaxyFilterXml);
            }
            finally
            {
                if (isADLockTaken)
                {
                    Monitor.Exit(adLockObj);
                }
            }
        }

        /// <summary>
        /// Column positions of the login table. The member names, through ToString, are the
        /// DataTable column names used in the filters below.
        /// </summary>
        public enum Columns_GetADUserLogin
        {
            commcellNumber = 0,
            clientId = 1,
            clientName = 2,
            appTypeId = 3,
            subclientId = 4,
            isPrimary = 5,
            isSecondary = 6,
            caseClient = 7,
            idxAppTypeId = 8,
        }

        /// <summary>
        /// Distinct client IDs: ToTable(true, ...) drops duplicate rows, so a client with many
        /// subclients appears once.
        /// </summary>
        public DataTable GetClientId_ADUserLogin(DataTable dtADUserLogin)
        {
            string[] columnNames = { dmSecurity.Columns_GetADUserLogin.clientId.ToString() };
            return dtADUserLogin.DefaultView.ToTable(true, columnNames);
        }

        /// <summary>
        /// Filters the table's DefaultView, then returns the distinct appTypeId values. For
        /// example, clientId 5 gives the filter "clientId = 5". clientId is inserted as text, so it
        /// must be a numeric string. The RowFilter remains on the table's DefaultView after the
        /// call.
        /// </summary>
        public DataTable GetAppTypeId_ADUserLogin(DataTable dtADUserLogin, string clientId)
        {
            string[] columnNames = { dmSecurity.Columns_GetADUserLogin.appTypeId.ToString() };
            DataView dview;
            dview = dtADUserLogin.DefaultView;
            dview.RowFilter = dmSecurity.Columns_GetADUserLogin.clientId.ToString() + " = " + clientId;
            return dview.ToTable(true, columnNames);
        }

        /// <summary>
        /// Same pattern with two conditions joined by and; e.g. clientId 5 and appTypeId 33 give
        /// "clientId = 5 and appTypeId = 33". The result is the distinct subclientId values.
        /// </summary>
        public DataTable GetSubClientId_ADUserLogin(DataTable dtADUserLogin, string clientId, string appTypeId)
        {
            string[] columnNames = { dmSecurity.Columns_GetADUserLogin.subclientId.ToString() };
            DataView dview;
            dview = dtADUserLogin.DefaultView;
            dview.RowFilter = dmSecurity.Columns_GetADUserLogin.clientId.ToString() + " = " + clientId + " and " + dmSecurity.Columns_GetADUserLogin.appTypeId.ToString() + " = " + appTypeId;
            return dview.ToTable(true, columnNames);
        }

        /// <summary>
        /// Column positions of the providers table. GetProviders, GetProvider and
        /// getGroupsForUserAndServiceType look up columns by these member names.
        /// </summary>
        public enum Columns_GetProviders
        {
            id = 0,
            domainName = 1,
            hostName = 2,
            description = 3,
            login = 4,
            password = 5,
            flags = 6,
            enabled = 7,
            serviceType = 8,
            modified = 9,
            useSecureLdap = 10,
            port = 11,
            resourceId = 12,
            proxyClient = 13,
        }

        /// <summary>
        /// Get the list of providers as a data table object
        /// </summary>
        /// <returns>A datatable object</returns>
        public DataTable GetProviders()
        {
            // The table is returned as fetched. The loop below only registers proxy mappings as a
            // side effect.
            DataTable table = (new csSecurity(this)).GetProviders();
            string hostName, proxyName, proxyError;
            int providerId = 0;
            // Proxy registration runs only when configuration allows routing for AD servers and
            // the table has rows.
            if (DM2WebLib.dmConf.IsTppmRoutingAllowedForADServers() && table != null && table.Rows != null && table.Rows.Count > 0)
            {
                // A table without the proxyClient column skips the whole registration pass.
                if (table.Columns.Contains(Columns_GetProviders.proxyClient.ToString()))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        providerId = Convert.ToInt32(row[Columns_GetProviders.id.ToString()]);
                        // DBNull becomes null, so the whitespace test below treats missing and
                        // blank values alike.
                        hostName = row[Columns_GetProviders.hostName.ToString()] != DBNull.Value ? Convert.ToString(row[Columns_GetProviders.hostName.ToString()]) : null;
                        proxyName = row[Columns_GetProviders.proxyClient.ToString()] != DBNull.Value ? Convert.ToString(row[Columns_GetProviders.proxyClient.ToString()]) : null;
                        if (!string.IsNullOrWhiteSpace(hostName) && !string.IsNullOrWhiteSpace(proxyName))
                        {
                            proxyError = string.Empty;
                            // A mapping is added only when isDomainHasFirewallProxy returns false
                            // for the host. proxyError is reset for each row.
                            if (!ADConnectionHelper.isDomainHasFirewallProxy(hostName, ref proxyError))
                            {
                                LogUtil.getLogger(appName).DebugLvl("dmSecurity::GetProviders", 3, "Firewall proxy for domain [{0}] is [{1}]", hostName, proxyName);
                                ADConnectionHelper.AddProxyMap(hostName, proxyName);
                            }
                        }
                        else
                        {
                            // Rows lacking either value are logged by provider id and skipped; the
                            // loop continues with the next row.
                            LogUtil.getLogger(appName).DebugLvl("dmSecurity::GetProviders", 2, "Host name or proxy name is empty for name server #[{0}]. Firewall config check skipped.", providerId);
                        }
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Column positions for UMDS provider rows: id, domain name, host name, description and
        /// login.
        /// </summary>
        public enum Columns_UMDSProviders
        {
            id = 0,
            domainName = 1,
            hostName = 2,
            description = 3,
            login = 4,
        }

        /// <summary>
        /// Column positions for the table that GetProvidersAttributeMap returns.
        /// </summary>
        public enum Columns_GetProvidersAttributeMap
        {
            providerId = 0,
            staticAttributeString = 1,
            customAttibuteString = 2
        }

        public DataTable GetProvidersAttributeMap()
        {
            return (new csSecurity(this)).GetProvidersAttributeMap();
        }

        public string getAWSSecretKeyForUser(string userName)
        {
            return (new csSecurity(this)).getAWSSecretKeyForUser(userName);
        }

        public int createUser(string userGuid, string userName, string login)
        {
            return (new csSecurity(this)).createUser(userGuid, userName, login);
        }

        /// <summary>
        /// Column positions for user rows keyed by GUID.
        /// </summary>
        public enum Columns_GetUsersByUserGuid
        {
            UserGuid = 0,
            id = 1,
            UserName = 2
        }

        /// <summary>
        /// Returns null without querying when both lists are null or empty. One non-empty list is
        /// enough to query.
        /// </summary>
        public DataTable GetUserIdForUsers(List<string> userNames, List<string> userGuids)
        {
            if ((userNames != null && userNames.Count > 0) || (userGuids != null && userGuids.Count > 0))
            {
                return (new csSecurity(this)).GetUsers(userNames, userGuids);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Cached in the DORNENIAE group under COMMCELL_NUMBER. A cached value of any type other
        /// than int is treated as a miss and replaced by a fresh query.
        /// </summary>
        public int GetCommCellNumber()
        {
            int commcellNumber = 0;
            object commCellNumberObject = DM2Cache.CacheImpl.Get("COMMCELL_NUMBER", CacheImpl.CacheEntity.DORNENIAE);

            if (commCellNumberObject != null && commCellNumberObject is int)
            {
                commcellNumber = (int)commCellNumberObject;
            }
            else
            {
                // The fetched number is cached even when it is 0, so later calls return 0 from the
                // cache.
                commcellNumber = (new csSecurity(this)).GetCommCellNumber();
                DM2Cache.CacheImpl.Add("COMMCELL_NUMBER", commcellNumber, CacheImpl.CacheEntity.DORNENIAE);
            }

            return commcellNumber;

        }

        /// <summary>
        /// Finds provider rows by domain name. Single quotes are doubled for the DataTable
        /// expression, e.g. O'Brien becomes O''Brien. GetProviders runs in full on each call,
        /// including its proxy registration pass.
        /// </summary>
        public DataRow[] GetProvider(string providerName)
        {
            DataTable dt = GetProviders();
            string filter = String.Format("{0}='{1}'", dmSecurity.Columns_GetProviders.domainName.ToString(), providerName.Replace("'", "''"));
            return dt.Select(filter);
        }

        public bool AddUserGUID(string userName, string canonicalName, ref string userGUID, ref string errorStr)
        {
            return (new csSecurity(this)).AddUserGUID(userName, canonicalName, ref userGUID, ref errorStr);
        }

        /// <summary>
        /// A null from csSecurity is returned as null. An object of another type makes the direct
        /// cast throw InvalidCastException.
        /// </summary>
        public GetAllUserAndGroupListResp getDiscoveryComplianceUsersAndGroups(GetAllUserAndGroupListReq userAndGroupsReq)
        {
            GetAllUserAndGroupListResp searchResp = new GetAllUserAndGroupListResp();

            csSecurity secObj = new csSecurity(this);
            searchResp = (GetAllUserAndGroupListResp)secObj.getDiscoveryComplianceUsersAndGroups(userAndGroupsReq);

            return searchResp;
        }

        /// <summary>
        /// Returns the user's group identifiers as one semicolon-separated string and the service
        /// type through the out parameter. Both are cached as a Tuple under
        /// USERGROUP_SERVICETYPE_BY_USERGUID for the GUID. serviceType is 0 and the string empty
        /// when nothing is found.
        /// </summary>
        public string getGroupsForUserAndServiceType(string userGuid, out int serviceType)
        {
            serviceType = 0;
            string groupNames = string.Empty;
            object userGroupServiceType = DM2Cache.CacheImpl.Get("USERGROUP_SERVICETYPE_BY_USERGUID", userGuid);
            // The type check makes an entry of another type under the key fall through to a fresh
            // query.
            if (userGroupServiceType != null && userGroupServiceType is Tuple<string, int>)
            {
                Tuple<string, int> userInfo = userGroupServiceType as Tuple<string, int>;
                groupNames = userInfo.Item1;
                serviceType = userInfo.Item2;
                LogUtil.getLogger(appName).DebugLvl("dmSecurity::getGroupsForUserAndServiceType", 5, "Retrieved groups [{0}] with service type {1} from cache for guid:[{2}]", groupNames, serviceType, userGuid);
            }
            else
            {
                DataSet ds = (new csSecurity()).getGroupsForUser(userGuid);
                EvDebugDM2Wrapper logger = LogUtil.getLogger();
                // Three tables are read: groups, first service type, and master group id. Fewer
                // tables logs an error and caches nothing, so the next call queries again.
                if (ds != null && ds.Tables.Count > 2)
                {
                    //As per current SP definition, first table contains all the groups user belongs to.
                    //second table contains first service type
                    DataTable groupTable = ds.Tables[0];
                    DataTable serviceTable = ds.Tables[1];
                    DataTable userIdTable = ds.Tables[2];
                
                    if (groupTable!=null && groupTable.Rows.Count > 0)
                    {
                        // With a Guid column, the group GUIDs are joined directly. Without it,
                        // each group name is turned into a GUID by GetCommCellGroupGuid, which
                        // queries once for every name not yet cached.
                        if (groupTable.Columns.Contains(Columns_UMGroups.Guid.ToString()))
                        {
                            groupNames = StringUtil.ToSemiColonSepValue(groupTable.Select(), 
                                                                        (drow) => drow.Field<string>(Columns_UMGroups.Guid.ToString()));
                            logger.DebugLvl("dmSecurity::getGroupsForUserAndServiceType", 4,
                                            "Number of groups excluding everyone group: [{0}]", groupTable.Rows.Count);
                        }
                        else
                        {
                            groupNames= StringUtil.ToSemiColonSepValue(groupTable.Select(), (drow) => GetCommCellGroupGuid(Convert.ToString(drow["name"])));
                            logger.DebugLvl("dmSecurity::getGroupsForUserAndServiceType", 4,
                                            "Got user group names: [{0}]",
                                            groupNames);
                        }

                    }
                    else
                    {
                        logger.DebugLvl("dmSecurity::getGroupsForUserAndServiceType", 2, "User belong to no groups");
                    }

                    // The third table's first cell is appended after the groups; e.g. groups g1;g2
                    // and id 7 give "g1;g2;7". With no groups, the id alone becomes the whole
                    // string.
                    if (userIdTable.Rows.Count > 0 && userIdTable.Rows[0][0] != DBNull.Value)
                    {
                        string masterGrpId = Convert.ToString(userIdTable.Rows[0][0]);
                        if (!string.IsNullOrEmpty(masterGrpId))
                        {
                            if (string.IsNullOrEmpty(groupNames))
                            {
                                groupNames = masterGrpId;
                            }
                            else
                            {
                                groupNames = string.Format("{0};{1}", groupNames, masterGrpId);
                            }
                        }
                    }

                    if (serviceTable != null && serviceTable.Rows.Count > 0)
                    {
                        // Only the first row's serviceType counts, and DBNull leaves serviceType
                        // at 0.
                        if (serviceTable.Rows[0][Columns_GetProviders.serviceType.ToString()] != DBNull.Value)
                        {
                            serviceType = Convert.ToInt32(serviceTable.Rows[0][Columns_GetProviders.serviceType.ToString()]);
                        }
                    }
                    // Cached even when the group string is empty, so a user with no groups is not
                    // queried again while the entry lives.
                    DM2Cache.CacheImpl.AddToCustomEntity("USERGROUP_SERVICETYPE_BY_USERGUID", new Tuple<string, int>(groupNames, serviceType), userGuid);
                    LogUtil.getLogger(appName).DebugLvl("dmSecurity::getGroupsForUserAndServiceType", 2, "Added groups [{0}] with service type {1} into cache for guid:[{2}]", groupNames, serviceType, userGuid);
                }
                else
                {
                    LogUtil.getLogger().Error("dmSecurity::getGroupsForUserAndServiceType", "ERROR: DCGetCommCellGroups stored procedure did not return return at-least 3 data tables as expected");
                }
            }             
            return groupNames;
        }

        /// <summary>
        /// Maps a group name to its GUID through the RARELY_MUTATING cache. An empty result from
        /// csSecurity is returned as is and not cached, so an unknown name is queried on every
        /// call.
        /// </summary>
        public string GetCommCellGroupGuid(string groupName)
        {
            string guid = groupName;
            string cacheKey = string.Format("COMMCELL_GROUP_GUID_BY_NAME_{0}", groupName);
            string cacheEntry = Convert.ToString(DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.RARELY_MUTATING)) ??
                                string.Empty;
            guid = cacheEntry;
            if (string.IsNullOrEmpty(cacheEntry))
            {                
                 guid = (new csSecurity(this)).GetCommCellGroupGuid(groupName);
                if (!string.IsNullOrEmpty(guid))
                {
                    // Removes any existing entry under the key before adding the new GUID.
                    DM2Cache.CacheImpl.Remove(cacheKey, CacheImpl.CacheEntity.RARELY_MUTATING);
                    DM2Cache.CacheImpl.Add(cacheKey, guid, CacheImpl.CacheEntity.RARELY_MUTATING);
                    LogUtil.getLogger(appName).DebugLvl("dmSecurity::GetCommCellGroupGuid", 4, "Added CommCellGroup Guid into Cache:[{0}] for name:[{1}]", guid, groupName);
                }
            }
            return guid;
        }

        public int GetTenantAdminGroupId(int umdsproviderId)
        {
            return new csSecurity().GetTenantAdminGroupId(umdsproviderId);
        }

        /// <summary>
        /// Reverse of GetCommCellGroupGuid, from GUID to name, cached in DORNENIAE. A lookup that
        /// returns nothing is logged at level 1, not cached, and its value is returned as
        /// csSecurity gave it.
        /// </summary>
        public string GetCommCellGroupName(string groupGUID)
        {
            string guid = string.Empty;
            string cacheKey = string.Format("COMMCELL_GROUP_NAME_BY_GUID_{0}", groupGUID);
            string cacheEntry =
                Convert.ToString(DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.DORNENIAE)) ??
                string.Empty;
            guid = cacheEntry;
            if (string.IsNullOrEmpty(cacheEntry))
            {
                guid = (new csSecurity(this)).GetCommCellGroupName(groupGUID);
                if (!string.IsNullOrEmpty(guid))
                {
                    DM2Cache.CacheImpl.Add(cacheKey, guid, CacheImpl.CacheEntity.DORNENIAE);
                    LogUtil.getLogger(appName).DebugLvl("dmSecurity::GetCommCellGroupGuid", 4, "Added CommCellGroup Name into Cache:[{0}] for guid:[{1}]", guid, groupGUID);
                }
                else
                {
                    LogUtil.getLogger(appName).DebugLvl("dmSecurity::GetCommCellGroupGuid", 1, "Failed to get CommCellGroup Name  for guid:[{0}]", groupGUID);
                }
            }
            return guid;
        }

        /// <summary>
        /// Forwards a ready-made table to csSecurity; the overload below builds that table from a
        /// map.
        /// </summary>
        public DataTable GetUserOrGroupNames(DataTable dt, bool fillEmptyUserNameAsGuid = true)
        {
            return new csSecurity().GetUserOrGroupNames(dt, fillEmptyUserNameAsGuid);
        }
    
        /// <summary>
        /// Builds the two-column table csSecurity expects: Id holds each map value and name holds
        /// its GUID key. For example, {"g1": 1} becomes row (1, "g1").
        /// </summary>
        public DataTable GetUserOrGroupNames(Dictionary<string, int> guidToTypeMap, bool fillEmptyUserNameAsGuid = true)
        {

            DataTable ownerIdNameTable = new DataTable();
            ownerIdNameTable.Columns.Add("Id", typeof(Int32));
            ownerIdNameTable.Columns.Add("name", typeof(String));

            foreach (var eachEntry in guidToTypeMap.Keys)
            {

                DataRow row = ownerIdNameTable.NewRow();
                row["Id"] = guidToTypeMap[eachEntry];
                row["name"] = eachEntry;
                ownerIdNameTable.Rows.Add(row);
            }

            // The call runs on a fresh dmSecurity. The overload it reaches builds csSecurity()
            // either way.
            return new dmSecurity().GetUserOrGroupNames(ownerIdNameTable, fillEmptyUserNameAsGuid);
        }

        /// <summary>
        /// Turns the name table into a GUID-to-name map using the guid and name columns. A GUID on
        /// several rows keeps the last row's name, and a null guid value makes the indexer throw
        /// ArgumentNullException.
        /// </summary>
        public Dictionary<string, string> GetUserNames(Dictionary<string, int> guidMap, bool fillEmptyUserNameAsGuid = true)
        {
            Dictionary<string, string> guidNameMap = new Dictionary<string, string>();
            DataTable dt = new dmSecurity().GetUserOrGroupNames(guidMap, fillEmptyUserNameAsGuid);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string guid = row.Field<string>(OutColumns_GetUserNameFromGUID.guid.ToString());
                    string name = row.Field<string>(OutColumns_GetUserNameFromGUID.name.ToString());
                    guidNameMap[guid] = name;

                }
            }
            return guidNameMap;
        }

        public DataTable getBrowseClientsContents(string userGuid, Int32 fromTime, Int32 toTime, Int32 clientId, Int32 serviceType, string mailBoxOrNFS, int mode)
        {
            return new csSecurity().getBrowseClientsContents(userGuid, fromTime, toTime, clientId, serviceType, mailBoxOrNFS, mode);
        }
        
        /// <summary>
        /// Same as the two-argument overload with an empty exchFormatGuid.
        /// </summary>
        public GetBrowseIndexingPathResp getBrowseIndexingPath(GetBrowseIndexingPathReq request)
        {
            return this.getBrowseIndexingPath(request, string.Empty);
        }

        /// <summary>
        /// csSecurity receives the request even when it is null; the request is logged only after
        /// the call. The as-cast turns a response of another type into null, which is logged and
        /// returned.
        /// </summary>
        public GetBrowseIndexingPathResp getBrowseIndexingPath(GetBrowseIndexingPathReq request, string exchFormatGuid)
        {
            GetBrowseIndexingPathResp searchResp = new csSecurity().getBrowseIndexingPath(request, exchFormatGuid) as GetBrowseIndexingPathResp;
            if (request != null)
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getBrowseIndexingPath()", 5, "Received request for File: [{0}] Client: [{1}] ", request.nsfFileOrGUID, request.clientName);
            }
            else
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getBrowseIndexingPath()", 1, "Received NULL request");
            }

            if (searchResp == null)
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getBrowseIndexingPath()", 1, "Unable to obtain response object of type DM2ContentIndexingDataContract.GetBrowseIndexingPathResp ");
            }

            return searchResp;
        }

        /// <summary>
        /// Errors are reported in searchResp.err rather than thrown: 10202 for an empty GUID, 10204
        /// for an unknown site mode, 10203 for a response of the wrong type, and 1003 with the
        /// message for any exception.
        /// </summary>
        public AnalyticsGroupResp getGroupForAnalytics(string userGuid, int siteMode, int analyticsReqType, string clientId, string clientGrpId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            AnalyticsGroupResp searchResp = new AnalyticsGroupResp();

            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getGroupForAnalytics", 5, "Received request for UserGuid : [{0}] SiteMode: [{1}] ", userGuid, siteMode);
            try
            {
                if (string.IsNullOrEmpty(userGuid))
                {
                    searchResp.err = new Error();
                    searchResp.err.errorCode = 10202;
                    searchResp.err.errLogMessage = "Received NULL request for UserGuid";
                    EvDebugHelper.getLogger().DebugLvl("dmSecurity:getGroupForAnalytics", 1, "Invalid userGuid [{0}]", userGuid);
                }
                else
                {
                    // siteMode 4 gives 13, 2 gives 25 and 1 gives 24, the same numbers as
                    // EV_BROWSE, FAST_COMPLIANCE_SEARCH_CAPABILITY and
                    // FAST_ENDUSER_SEARCH_CAPABILITY in UsersCapability. A siteMode of 0 or below
                    // leaves userType at 0 without an error.
                    Int32 userType = 0;
                    if (siteMode > 0)
                    {
                        if (siteMode == 4)
                        {
                            userType = 13;
                        }
                        else if (siteMode == 2)
                        {
                            userType = 25;
                        }
                        else if (siteMode == 1)
                        {
                            userType = 24;
                        }
                        else
                        {
                            // An unknown mode such as 3 records 10204, but the lookup below still
                            // runs with userType 0. A response of the right type then replaces
                            // searchResp entirely.
                            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getGroupForAnalytics", 1, "Invalid Sitemode [{0}]", siteMode);
                            searchResp.err = new Error();
                            searchResp.err.errorCode = 10204;
                            searchResp.err.errLogMessage = "Invalid SiteMode";
                        }
                    }
                    object responseObject = new csSecurity().getAnalyticsGroups(userGuid, userType, analyticsReqType, clientId, clientGrpId);
                    if (responseObject != null && responseObject is AnalyticsGroupResp)
                    {
                        searchResp = responseObject as AnalyticsGroupResp;
                    }
                    else
                    {
                        EvDebugHelper.getLogger().DebugLvl("dmSecurity:getGroupForAnalytics", 1, "Unable to obtain response object of type DM2ContentIndexingDataContract.AnalyticsGroupResp ");
                        searchResp.err = new Error();
                        searchResp.err.errorCode = 10203;
                        searchResp.err.errLogMessage = "Unable to obtain response object of type DM2ContentIndexingDataContract.AnalyticsGroupResp";
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("dmSecurity:getGroupForAnalytics", ex);
                searchResp.err = new Error();
                searchResp.err.errorCode = 1003;
                searchResp.err.errLogMessage = ex.Message;
            }
            return searchResp;
        }

        /// <summary>
        /// Returns csSecurity's object as is, even when it is null or of another type. The type
        /// check below only logs.
        /// </summary>
        public object getNASClients()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            NASClientsResp searchResp = new NASClientsResp();

            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClients", 5, "Received request for getNASClients");
            object responseObject = new csSecurity().GetNASClients();
            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClients", 5, "Received response from GetNASClients " + responseObject);
            if (responseObject == null || !(responseObject is NASClientsResp))
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClients", 1, "Unable to obtain response object of type DM2ContentIndexingMsg.NASClientsResp");
            }

            return responseObject;
        }

        /// <summary>
        /// Same pattern as getNASClients, for the aggregates of one client.
        /// </summary>
        public object getNASClientAggregates(Int32 clientId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            NASClientAggregatesResp searchResp = new NASClientAggregatesResp();

            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientAggregates", 5, "Received request for getNASClientAggregates");
            object responseObject = new csSecurity().GetNASClientAggregates(clientId);
            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientAggregates", 5, "Received response from GetNASClientAggregates " + responseObject);
            if (responseObject == null || !(responseObject is NASClientAggregatesResp))
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientAggregates", 1, "Unable to obtain response object of type DM2ContentIndexingMsg.NASClientAggregatesResp");
            }

            return responseObject;
        }

        /// <summary>
        /// Same pattern as getNASClients, for the volumes under the given aggregates of one client.
        /// </summary>
        public object getNASClientVolumes(Int32 clientId, List<int> aggregateIds)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            NASClientVolumesResp searchResp = new NASClientVolumesResp();

            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientVolumes", 5, "Received request for getNASClientVolumes");
            object responseObject = new csSecurity().GetNASClientVolumes(clientId, aggregateIds);
            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientVolumes", 5, "Received response from GetNASClientVolumes " + responseObject);
            if (responseObject == null || !(responseObject is NASClientVolumesResp))
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientVolumes", 1, "Unable to obtain response object of type DM2ContentIndexingMsg.NASClientVolumesResp");
            }

            return responseObject;
        }

        /// <summary>
        /// Same pattern as getNASClients, for the LUNs of the given volumes.
        /// </summary>
        public object getNASClientLUNs(List<int> volumeIds)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            NASClientLUNsResp searchResp = new NASClientLUNsResp();

            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientLUNs", 5, "Received request for getNASClientLUNs");
            object responseObject = new csSecurity().GetNASClientLUNs(volumeIds);
            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientLUNs", 5, "Received response from GetNASClientLUNs " + responseObject);
            if (responseObject == null || !(responseObject is NASClientLUNsResp))
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientLUNs", 1, "Unable to obtain response object of type DM2ContentIndexingMsg.NASClientLUNsResp");
            }

            return responseObject;
        }

        /// <summary>
        /// Same pattern as getNASClients, for the snapshots of the given volumes.
        /// </summary>
        public object getNASClientSnaps(List<int> volumeIds)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            NASClientSnapsResp searchResp = new NASClientSnapsResp();

            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientSnaps", 5, "Received request for getNASClientSnaps");
            object responseObject = new csSecurity().GetNASClientSnaps(volumeIds);
            EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientSnaps", 5, "Received response from GetNASClientSnaps " + responseObject);
            if (responseObject == null || !(responseObject is NASClientSnapsResp))
            {
                EvDebugHelper.getLogger().DebugLvl("dmSecurity:getNASClientSnaps", 1, "Unable to obtain response object of type DM2ContentIndexingMsg.NASClientSnapsResp");
            }

            return responseObject;
        }

        /// <summary>
        /// Numeric capability codes; 0x0000006B is 107.
        /// </summary>
        public enum UsersCapability
        {
            EV_ANY_CAPABILITY = 0,
            EV_SCHEDULE_ADMIN = 0x00000001,
            EV_BROWSE = 13,
            FAST_ENDUSER_SEARCH_CAPABILITY = 24,
            FAST_COMPLIANCE_SEARCH_CAPABILITY = 25,
            EV_USER_MANAGMENT_ASSOC_ON_ENTITY = 0x0000006B
        }

        /// <summary>
        /// Returns a new instance with no copied settings on every call; nothing is shared between
        /// calls.
        /// </summary>
        public static IdmSecurity instance()
        {
            return new dmSecurity();
        }

        /// <summary>
        /// Each of these helpers seeds one known value, leaves the others empty or 0, and lets
        /// GetUserInfo fill the rest. When the lookup finds nothing, the caller gets the seeded
        /// default unless GetUserInfo set it.
        /// </summary>
        public static string getUserName(string userGuid)
        {
            string userName = string.Empty;
            int userId = 0;

            GetUserInfo(ref userId, ref userGuid, ref userName);

            return userName;
        }

        public static string getUserGuid(string userName)
        {
            string userGuid = string.Empty;
            int userId = 0;

            GetUserInfo(ref userId, ref userGuid, ref userName);

            return userGuid;
        }
        public static string getUserGuidFromUserId(int userId)
        {
            string userGuid = string.Empty;
            string userName = string.Empty;

            GetUserInfo(ref userId, ref userGuid, ref userName);

            return userGuid;
        }

        public static string getUserNameFromUserId(int userId)
        {
            string userGuid = string.Empty;
            string userName = string.Empty;

            GetUserInfo(ref userId, ref userGuid, ref userName);

            return userName;
        }

        public static int getUserIdFromUserName(string userName)
        {
            int userId = 0;
            string userGuid = string.Empty;

            GetUserInfo(ref userId, ref userGuid, ref userName);

            return userId;
        }
        /// <summary>
        /// Returns the userId for a given userGuid.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public static int getUserIdFromUserGuid(string userGuid)
        {
            int userId = 0;
            string userName = string.Empty;

            GetUserInfo(ref userId, ref userGuid, ref userName);

            return userId;
        }

        /// <summary>
        /// Resolves the three identifiers from whichever is known, with the GUID first, then the
        /// name, then the id. A name or id is first turned into a GUID through UserGUID_FOR_
        /// entries. For example, userId 42 with no GUID reads UserGUID_FOR_42, then USERINFO_FOR_
        /// for that GUID in lower case, and fills the name and id from its list.
        /// </summary>
        public static bool GetUserInfo(ref int userId, ref string userGuid, ref string userName)
        {
            object objVal = null;
            bool requireLookupInDB = true;
            bool returnValue = true;
            List<string> userInfo = null;

            // A blank GUID counts as missing. The GUID found for a name or id may still be null,
            // which sends the call to the database.
            if (string.IsNullOrWhiteSpace(userGuid))
            {
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    userGuid = (string)DM2Cache.CacheImpl.Get(string.Format("UserGUID_FOR_{0}", userName), CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                }
                else if (userId > 0)
                {
                    userGuid = (string)DM2Cache.CacheImpl.Get(string.Format("UserGUID_FOR_{0}", userId), CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                }
            }

            if (!string.IsNullOrWhiteSpace(userGuid))
            {
                // The USERINFO_FOR_ key uses the lower-cased GUID so lookups ignore case; the
                // stored list keeps the GUID's own casing.
                objVal = DM2Cache.CacheImpl.Get(string.Format("USERINFO_FOR_{0}", userGuid.ToLower()), CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                if (objVal != null && objVal is List<string>)
                {
                    userInfo = objVal as List<string>;
                    // A cached entry is used only if it holds exactly three items [guid, id,
                    // name], its GUID matches ignoring case, and its id parses to a positive
                    // number. Anything else falls back to the database.
                    if (userInfo != null && userInfo.Count == 3 && userInfo[0].Equals(userGuid, StringComparison.InvariantCultureIgnoreCase) && int.TryParse(userInfo[1], out userId) && userId > 0)
                    {
                        requireLookupInDB = false;
                        // The caller's GUID is replaced by the cached casing, and the name comes
                        // from the third item.
                        userGuid = userInfo[0];
                        userName = userInfo[2];
                    }
                }
            }

            if (requireLookupInDB)
            {
                EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);

                try
                {
                    // csSecurity receives whatever partial values the cache steps produced,
                    // including a GUID resolved from the name or id.
                    returnValue = (new csSecurity()).GetUserInfo(ref userId, ref userGuid, ref userName);
                    // The three cache entries are written only when all three values came back. A
                    // partial result is logged and not cached, so it is fetched again next time.
                    if (returnValue && userId > 0 && !string.IsNullOrWhiteSpace(userGuid) && !string.IsNullOrWhiteSpace(userName))
                    {
                        userInfo = new List<string> { userGuid, userId.ToString(), userName };
                        logger.DebugLvl("dmClient::GetUserInfo", 2, "User Information: userId-[{0}],userName-[{1}],userGuid-[{2}] added to cache", userId, userName, userGuid);
                        DM2Cache.CacheImpl.Add(string.Format("USERINFO_FOR_{0}", userGuid.ToLower()), userInfo, CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                        // The name and id entries share the UserGUID_FOR_ prefix and both hold the
                        // GUID, so a later lookup by either reaches the USERINFO_FOR_ entry.
                        DM2Cache.CacheImpl.Add(string.Format("UserGUID_FOR_{0}", userName), userGuid, CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                        DM2Cache.CacheImpl.Add(string.Format("UserGUID_FOR_{0}", userId), userGuid, CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                    }
                    else
                    {
                        logger.DebugLvl("dmClient::GetUserInfo", 2, "UserInformation is not complete or no match found. Info: userId-[{0}],userName-[{1}],userGuid-[{2}] and returnd value [{3}]", userId, userName, userGuid, returnValue);
                    }
                }
                catch (Exception ex)
                {
                    logger.logException("dmClient::GetUserInfo", ex);
                    // Exceptions are logged and reported as false. The ref values keep whatever
                    // had been set before the exception.
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns null for ids of 0 or below without a lookup. Results are cached with expiry
        /// arguments 0 and 300. A null result is stored as an empty string, so a later hit within
        /// that time returns an empty string instead of null.
        /// </summary>
        public static string GetUserEmailFromUserId(int userId)
        {
            if (userId <= 0)
            {
                return null;
            }

            string emailAddr = null;
            object objVal = null;
            string cacheKey = string.Format("USEREMAIL_FOR_{0}", userId);
            if ((objVal = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CLIENT_BACKUPSET)) != null)
            {
                emailAddr = objVal.ToString();
            }
            else
            {
                 emailAddr = (new csSecurity().GetUserEmailFromUserId(userId));
                 DM2Cache.CacheImpl.AddWithExpiry(cacheKey, emailAddr ?? string.Empty, CacheImpl.CacheEntity.CLIENT_BACKUPSET, 0, 300);
            }
            return emailAddr;
        }

        /// <summary>
        /// Same rules as GetUserEmailFromUserId, under the USERDISPLAYNAME_FOR_ key.
        /// </summary>
        public static string GetUserDisplayNameFromUserId(int userId)
        {
            if (userId <= 0)
            {
                return null;
            }
            
            string dispName = null;
            object objVal = null;
            string cacheKey = string.Format("USERDISPLAYNAME_FOR_{0}", userId);
            if ((objVal = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CLIENT_BACKUPSET)) != null)
            {
                dispName = objVal.ToString();
            }
            else
            {
                dispName = (new csSecurity().GetUserDisplayNameFromUserId(userId));
                DM2Cache.CacheImpl.AddWithExpiry(cacheKey, dispName ?? string.Empty, CacheImpl.CacheEntity.CLIENT_BACKUPSET, 0, 300);
            }
            return dispName;
        }

        /// <summary>
        /// Given a Notes user name in inetAddress format (first.last@Company.com), return 
        /// the fully qualified Notes name (CN=First Last/ou=Group/o=Company).
        /// </summary>
        /// <param name="userInetAddress">The user's inetAddress name.</param>
        /// <param name="canonicalName">If successful, will return a string contains the user's canonical name.</param>
        /// <param name="mailFileName">Return string containing the user's mail file name</param>
        /// <returns>Returns true if information for the input user name has been found.</returns>
        public static bool GetNotesUserCanonicalName(string userInetAddress, ref string canonicalName, ref string mailFileName)
        {
            // Empty input returns false and leaves both ref values unchanged.
            if (string.IsNullOrEmpty(userInetAddress))
            {
                return false;
            }
            string cacheKey = string.Format("LN_USER_CANONICAL_AND_MAILFILE_NAME_{0}", userInetAddress);
            List<String> retVal = null;
            retVal = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CLIENT_BACKUPSET) as List<string>;
            // A cached entry is the list [canonicalName, mailFileName]. Only successful lookups
            // are cached, with the same 0 and 300 expiry arguments.
            if (retVal != null)
            {
                canonicalName = retVal[0];
                mailFileName = retVal[1];
            }
            else if (new csSecurity().GetNotesUserCanonicalName(userInetAddress, ref canonicalName, ref mailFileName))
            {
                DM2Cache.CacheImpl.AddWithExpiry(cacheKey, new List<String> { canonicalName, mailFileName }, CacheImpl.CacheEntity.CLIENT_BACKUPSET, 0, 300);
            }

            // Success is judged only by canonicalName being non-empty, so an empty mail file name
            // still counts as found.
            if (string.IsNullOrEmpty(canonicalName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get the provider id for a particular user id
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="umDSproviderId">provider id</param>
        /// <returns>true or false</returns>
        public bool GetProviderIdOfUser(Int32 userId, ref Int32 umDSproviderId)
        {
            // Cached without an entity group. A hit returns true with the unboxed int, and only
            // successful lookups are stored.
            string cacheKey = string.Format("umDSproviderId_For_UserId_{0}", userId);
            object objVal = DM2Cache.CacheImpl.Get(cacheKey);
            if (objVal != null)
            {
                umDSproviderId = (int) objVal;
                return true;
            }
            var result = (new csSecurity(this)).GetProviderIdOfUser(userId, ref umDSproviderId);
            if (result)
            {
                DM2Cache.CacheImpl.Add(cacheKey, umDSproviderId);
            }
            return result;
        }

        /// <summary>
        /// Whatever csSecurity returns is cached, including the default value, so a user with no
        /// provider is not queried again while the entry lives.
        /// </summary>
        public ProviderServiceType GetProviderType(Int32 userId)
        {
            ProviderServiceType userProvider = default(ProviderServiceType);

            string cacheKey = string.Format("PROVIDER_FOR_{0}", userId);
            object objVal = DM2Cache.CacheImpl.Get(cacheKey);
            if (objVal != null && objVal is ProviderServiceType)
            {
                userProvider = (ProviderServiceType) objVal;
            }
            else
            {
                userProvider = (new csSecurity()).GetProviderTypeForUser(userId);
                DM2Cache.CacheImpl.Add(cacheKey, userProvider);
            }
            return userProvider;
        }

        /// <summary>
        /// Get the master user's credential for browse.
        /// </summary>
        /// <returns>The user information, or an empty one if none was found.</returns>
        public DM2ContentIndexingDataContract.UserInfo GetMasterUserCredentialForBrowse()
        {
            // Never returns null: a null or mistyped response becomes an empty UserInfo and a
            // level-1 log line.
            DM2ContentIndexingDataContract.UserInfo userInfo = null;
            object responseObject = new csSecurity().GetMasterUserCredentialForBrowse();
            if (responseObject != null && responseObject is DM2ContentIndexingDataContract.UserInfo)
            {
                userInfo = responseObject as DM2ContentIndexingDataContract.UserInfo;
            }
            else
            {
                userInfo = new DM2ContentIndexingDataContract.UserInfo();
                LogUtil.getLogger(appName).DebugLvl("dmSecurity:GetMasterUserCredentialForBrowse()", 1, "Unable to obtain response object of type DM2ContentIndexingDataContract.UserInfo or the response may be null");
            }
            
            return userInfo;
        }

        public bool updateUserCredential(Int32 userId, Boolean force)
        {
            return (new csSecurity()).updateUserCredential(userId, force);
        }

        public string PopulateIdsFromUserAndGroupNames(string xmlReq)
        {
            return (new csSecurity()).PopulateIdsFromUserAndGroupNames(xmlReq);
        }

        /// <summary>
        /// Exceptions are logged and turned into false, the same result as a failed update.
        /// </summary>
        public bool updateUserGuid(string exUserGuid, string newUserGuid)
        {
            try
            {
                return (new csSecurity(this)).updateUserGuid(exUserGuid, newUserGuid);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger(appName).logException("dmSecurity.updateUserGuid()", ex);
            }
            return false;

        }

            /// <summary>
        /// Get the list of matching users.
        /// Find the users whose smtp addresses or display name start with the given string.
        /// Also provides the option to disable blacklisted domains and restrict the number
        /// of records fetched to the given number.
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="pageSize"></param>
        /// <param name="getUsersFlag"></param>
        /// <param name="getGroupsFlag"></param>
        /// <param name="searchOnAlias"></param>
        /// <param name="ignoreSmtpRule"></param>
        /// <param name="exactMatch"></param>
        /// <param name="getOrganizationUsersAlso"></param>
        /// <param name="loggedInUser">won't be considered..keeping the parameter to keep the method signature consistent.</param>
        /// <param name="blackListDomains"></param>
        /// <param name="reqserviceCommcell"></param>
        /// <param name="remoteCommcellName"></param>
        /// <param name="returnDomain"></param>
        /// <param name="domainName"></param>
        /// <param name="requestedProviderType">If we are required to return users belonging to a
        ///                                     only a certain provider type.
        /// </param>
        /// <returns></returns>
        public CvEventUsers getCommCellUserSuggestions(string searchText,
                                                       int pageSize,
                                                       bool getUsersFlag = true,
                                                       bool getGroupsFlag = false,
                                                       bool searchOnAlias = false,
                                                       bool searchOnDisplayName = true,
                                                       bool searchOnSmtp = true,
                                                       bool ignoreSmtpRule = false,
                                                       bool exactMatch = false,
                                                       bool getOrganizationUsersAlso = false,
                                                       int loggedInUser = 1,
                                                       string blackListDomains = "",
                                                       bool reqserviceCommcell = false,
                                                       string remoteCommcellName = "",
                                                       bool returnDomain = false,
                                                       string domainName = "",
                                                       int requestedProviderType = -1,
                                                       int getAllTenantGroups = 0)
        {
            // All arguments pass through unchanged and in the same order; the defaults above apply
            // only to callers of this wrapper.
            return (new csSecurity().getCommCellUserSuggestions(searchText,
                                                                pageSize,
                                                                getUsersFlag,
                                                                getGroupsFlag,
                                                                searchOnAlias,
                                                                searchOnDisplayName,
                                                                searchOnSmtp,
                                                                ignoreSmtpRule,
                                                                exactMatch,
                                                                getOrganizationUsersAlso,
                                                                loggedInUser,
                                                                blackListDomains,
                                                                reqserviceCommcell,
                                                                remoteCommcellName,
                                                                returnDomain,
                                                                domainName,
                                                                requestedProviderType,
                                                                getAllTenantGroups));
           
        }

        public CvEventUsers validateUsers(CvEventUsers inputList)
        {
            return new csSecurity().validateUsers(inputList);
        }

        /// <summary>
        /// GetSmtpToGuidsMapping makes this its only database call, once per batch of uncached
        /// addresses.
        /// </summary>
        public CvEventUsers fetchUserGuidsBySmtp(CvEventUsers usersToBeFetched)
        {
            return new csSecurity().fetchUserGuidsBySmtp(usersToBeFetched);
        }

        /// <summary>
        /// Gets all canonical names associated with an MAG entry.
        /// </summary>
        /// <param name="newCanonicalName"></param>
        /// <param name="includeNewName"></param>
        /// <returns></returns>
        public List<string> GetCanonicalNames(string newCanonicalName, Boolean includeNewName)
        {
            // The list starts with the new name when includeNewName is set. Then come, in table
            // order, the non-empty first-column values from csSecurity.GetOldCanonicalNames.
            List<string> retValue = new List<string>();
            string logFunctionName = ("dmSecurity:GetCanonicalNames");
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            try
            {
                logger.DebugLvl(logFunctionName, 5, "Received params: "
                                + "newCanonicalName[{0}],includeNewName : [{1}]", newCanonicalName, includeNewName);

                // A null, empty or all-whitespace name returns an empty list before any query,
                // even when includeNewName is set.
                if (String.IsNullOrEmpty(newCanonicalName) || (newCanonicalName.Trim().Length == 0))
                {
                    logger.DebugLvl(logFunctionName, 2, "The input canonical name is empty.");
                    return retValue;
                }
                DataTable mydata = new csSecurity().GetOldCanonicalNames(newCanonicalName);
                if (includeNewName)
                {
                    retValue.Add(newCanonicalName);
                }
                if (mydata != null && mydata.Rows != null && mydata.Rows.Count > 0)
                {

                    // DBNull is not null, but its ToString is empty, so the length test drops
                    // DBNull cells as well as empty strings.
                    var filteredCanonicalList = from row in mydata.Rows.Cast<DataRow>()
                                                select new { row = row, name = row[0] }
                                                    into a
                                                    where (a.name != null) && (a.name.ToString().Length > 0)
                                                    select a.row[0].ToString();
                    // Count() runs the query once and AddRange enumerates it again; both passes
                    // read the same rows.
                    if (filteredCanonicalList.Count() > 0)
                    {
                        retValue.AddRange(filteredCanonicalList.AsEnumerable());
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, whatever retValue held at that point is returned instead of an
                // error.
                logger.logException(logFunctionName, ex);
            }
            return retValue;
        }

        public bool isUserAdmin(Int32 userId, string userGuid)
        {
            // The GUID only fills a missing userId.
            if (userId <= 0 && !string.IsNullOrWhiteSpace(userGuid))
            {
                userId = dmSecurity.getUserIdFromUserGuid(userGuid);
            }
            // A GUID that resolves to no user leaves userId at 0, and the answer is false without
            // asking csSecurity.
            if (userId > 0)
            {
                return (new csSecurity()).isUserAdmin(userId);
            }
            return false;
        }

        /// <summary>
        /// Gets the user id of admin user.
        /// </summary>
        /// <param name="adminUserId">An int reference which will be updated with admin user id.</param>
        /// <returns></returns>
        public static bool getAdminUserId(ref Int32 adminUserId)
        {
            return new csSecurity().getAdminUserId(ref adminUserId);
        }

        public bool isUserDisabled(String userName, ref Int32 enabled)
        {
            return (new csSecurity(this)).isUserDisabled(userName, ref enabled);
        }

        public bool getEULAflag(Int32 userName, ref Int32 EULAflag)
        {
            return (new csSecurity(this)).getEULAflag(userName, ref EULAflag);
        }

        /// <summary>
        /// Will first look into cache, if it is not there, it will fetch from database.
        /// </summary>
        /// <param name="aFileId"></param>
        /// <returns></returns>
        public static int GetCloudIdForArchFile(Int64 aFileId)
        {
            // Cached in the ARCFILE group. A miss is found by reading the entry, using -1 in place
            // of null, and parsing its text. For example, no entry gives "-1", which parses to -1
            // and triggers the query, while a cached 7 returns 7 at once.
            Int32 cloudId = 0;
            if(aFileId <= 0)
            {
                return cloudId;
            }
            string cacheKey = string.Format("CloudId_For_AfileID_{0}", aFileId);
            if(!Int32.TryParse(((DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.ARCFILE) ?? -1).ToString()), out cloudId) || cloudId == -1)
            {
                cloudId = (new csSecurity()).GetCloudIdForArchFile(aFileId);
                // A negative database result is returned as 0 and not cached; 0 and positive ids
                // are cached.
                if(cloudId < 0)
                {
                    cloudId = 0;
                }
                else
                {
                    DM2Cache.CacheImpl.Add(cacheKey, cloudId, CacheImpl.CacheEntity.ARCFILE);
                }
            }

            return cloudId;
        }

        /// <summary>
        /// Gets the list of allowed applications for admin based deletion.
        /// </summary>
        /// <returns>Allowed application list in CSV string manner.</returns>
        public string GetAllowedAppTypesForAdminDelete()
        {
            return new csSecurity().GetAllowedAppTypesForAdminDelete();
        }

        /// <summary>
        /// Gets the local Groups for the userId
        /// </summary>
        /// <param name="userId">User Id</param>
        /// <returns>List of GroupIds to which the user belongs</returns>
        public List<Int32> GetGroupIdsOfUser(Int32 userId)
        {
            // Returns null for ids of 0 or below and when the query gives no table. An empty table
            // gives an empty list, which is cached like any other.
            List<Int32> commCellGroupdIds = null;
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            try
            {
                if (userId < 0 || userId == 0)
                {
                    logger.Error("dmSecurity:GetGroupIdsOfUser", "Invalid userId {0}", userId);
                }
                else
                {
                    // Stored in the custom entity UserId{n}, the same entity name
                    // GetSearchSubClientInfo uses for that user, so both entries are grouped per
                    // user.
                    commCellGroupdIds = DM2Cache.CacheImpl.Get(string.Format("USER_GROUP_MAPPING_{0}", userId), string.Format("UserId{0}", userId)) as List<int>;

                    if (commCellGroupdIds == null)
                    {
                        DataTable dt = new csSecurity().getLocalGroupsForUser(userId);
                        if (dt != null && dt.Rows != null)
                        {
                            commCellGroupdIds = new List<int>();
                            foreach (DataRow row in dt.Rows)
                            {
                                // Field<Int32> requires a non-null groupId. A DBNull throws, is
                                // caught below, and the list built so far is returned without
                                // being cached.
                                commCellGroupdIds.Add(row.Field<Int32>("groupId"));
                            }
                            DM2Cache.CacheImpl.AddToCustomEntity(string.Format("USER_GROUP_MAPPING_{0}", userId), commCellGroupdIds,
                                string.Format("UserId{0}", userId));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("dmSecurity:GetGroupIdsOfUser", ex);
            }
            return commCellGroupdIds;
        }

        /// <summary>
        /// Gets the sub client IDs that the user has search permission on for
        /// each given entity.
        /// </summary>
        /// <remarks>
        /// Since this method works on a given user id, its caller is responsible
        /// for the authorization of the user.
        /// </remarks>
        /// <param name="userId">ID of the user for whom sub client search permission is required</param>
        /// <param name="entityTypeId">Entity type ID of the entity for which the information is required</param>
        /// <param name="entityIdList">Comma separated list of integers which are IDs of the entity</param>
        /// <returns>Search sub client info for the given user and entity ids</returns>
        public SearchSubClientInfo GetSearchSubClientInfo(int userId, int entityTypeId, string entityIdList)
        {
            // Invalid ids throw an exception rather than return, so callers must validate or
            // catch.
            if(userId <=0 || entityTypeId <= 0)
            {
                throw new Exception(string.Format("Invalid user Id: [{0}] or ", userId) + string.Format("invalid entityTypeId: [{0}]", entityTypeId));
            }
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            // The key joins the entity name with a key built from the ID list. An entity type
            // whose enum name ends in _ENTITY drops that suffix, and a number not defined in
            // EntityType is used as digits.
            string idListKey = StringUtil.BuildKeyForIDList(entityIdList, ',');
            Int32 entId = entityTypeId;
            string entity = entId.ToString();
            if (Enum.IsDefined(typeof(CvEntitiesMsg.EntityType), entityTypeId))
            {
                entity = ((EntityType) entityTypeId).ToString().Replace("_ENTITY", "");
            }
            string key = "AllowedSubClientsOfEntity:" + entity +
                         "#" + idListKey;
            string cacheKeyName = string.Format("UserId{0}", userId);
            // Entries live under the per-user custom entity UserId{n}, so two users never share a
            // result for the same entity and ids.
            SearchSubClientInfo objVal = DM2Cache.CacheImpl.Get(key, cacheKeyName) as SearchSubClientInfo;
            if (objVal != null)
            {
                logger.DebugLvl("dmSecurity:GetSearchSubClientInfo", 4, $"Data already exists in cache for user # {userId}, entity = [{entity}], Entity IDs = [{entityIdList}]"); 
                return objVal;
            }
            logger.DebugLvl("dmSecurity:GetSearchSubClientInfo", 4, $"Did not find sub client info in cache for user # {userId}, entity = [{entity}], Entity IDs = [{entityIdList}]");
            // The marker has its own key, so the marker and the result never overwrite each other.
            string inProgressKey = "InProgressFetchOf_" + key;
            object inProgressObject = DM2Cache.CacheImpl.Get(inProgressKey, cacheKeyName);
            if (inProgressObject == null)
            {
                object lockObj = SearchSubClientInfoLockObj;
                bool isLockTaken = false;
                try
                {
                    // Same double-checked creation as in GetADUserLogin: the global lock covers
                    // only the check-and-add of the marker.
                    Monitor.Enter(lockObj, ref isLockTaken);
                    inProgressObject = DM2Cache.CacheImpl.Get(inProgressKey, cacheKeyName);
                    if (inProgressObject == null)
                    {
                        DM2Cache.CacheImpl.AddToCustomEntity(inProgressKey, inProgressObject = new object(), cacheKeyName);
                    }
                }
                finally
                {
                    if (isLockTaken)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }
            logger.DebugLvl("dmSecurity:GetSearchSubClientInfo", 4, $"Acquiring inProgress lock for key = [{inProgressKey}] and user # {userId}");
            object scckLockObj = inProgressObject;

            bool isSSCLockTaken = false;
            try
            {
                Monitor.Enter(scckLockObj, ref isSSCLockTaken);
                // Checked again after taking the per-key lock. A thread that waited here while
                // another filled the cache takes that result instead of querying again.
                objVal = DM2Cache.CacheImpl.Get(key, cacheKeyName) as SearchSubClientInfo;
                if (objVal == null)
                {
                    logger.DebugLvl("dmSecurity:GetSearchSubClientInfo", 4, $"Going to fetch allowed sub clients from DB for user # {userId}, entity = [{entity}], Entity IDs = [{entityIdList}]");
                    DataSet ds = new csSecurity().GetSubClientsWithSearchPermission(userId, entityTypeId, entityIdList);
                    // The three lists start empty, so a failed or empty query still yields, and
                    // caches, an object whose lists can be read without null checks.
                    objVal = new SearchSubClientInfo()
                    {
                        EndUserSearchSubClients = new List<string>(),
                        AdminSearchSubClients = new List<string>(),
                        AdminSearchVmClients = new List<string>()
                    };
                    if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                    {
                        // Table 0 holds subclients with end-user search permission, table 1 admin
                        // search subclients, and table 2 VM client ids. Missing tables leave their
                        // lists empty. Ids are read as Int32 and stored as strings.
                        DataTable endUserSearchPermission = ds.Tables[0];
                        if (endUserSearchPermission != null && endUserSearchPermission.Rows.Count > 0)
                        {
                            foreach (DataRow row in endUserSearchPermission.Rows)
                            {
                                objVal.EndUserSearchSubClients.Add(Convert.ToString(row.Field<Int32>("subclientId")));
                            }
                        }
                        DataTable adminUserSearchPermission = ds.Tables.Count > 1 ? ds.Tables[1] : null;
                        if (adminUserSearchPermission != null && adminUserSearchPermission.Rows.Count > 0)
                        {
                            foreach (DataRow row in adminUserSearchPermission.Rows)
                            {
                                objVal.AdminSearchSubClients.Add(Convert.ToString(row.Field<Int32>("subclientId")));
                            }
                        }

                        DataTable adminUserVMSearchPermission = ds.Tables.Count > 2 ? ds.Tables[2] : null;
                        if (adminUserVMSearchPermission != null)
                        {
                            foreach (DataRow row in adminUserVMSearchPermission.Rows)
                            {
                                objVal.AdminSearchVmClients.Add(Convert.ToString(row.Field<Int32>("clientId")));
                            }
                        }
                    }
                    // Cached even when all lists are empty, so the database is not asked again for
                    // this user and key while the entry lives.
                    DM2Cache.CacheImpl.AddToCustomEntity(key, objVal, cacheKeyName);
                    logger.DebugLvl("dmSecurity:GetSearchSubClientInfo", 4, $"Data added to cache for user # {userId}, entity = [{entity}], Entity IDs = [{entityIdList}]");
                }
                else
                {
                    logger.DebugLvl("dmSecurity:GetSearchSubClientInfo", 4, $"Data found in cache for user # {userId}, entity = [{entity}], Entity IDs = [{entityIdList}]");
                }
            }
            finally
            {
                if (isSSCLockTaken)
                {
                    Monitor.Exit(scckLockObj);
                }
            }
            return objVal;
        }

        /// <summary>
        /// Gets the name and login of the user for a given user id.
        /// </summary>
        /// <param name="userId">Valid user id</param>
        /// <returns>Tuple consisting of Display Name, Login and Email</returns>
        public static Tuple<string, string, string> GetUserInfoFromUserId(int userId)
        {
            // Returns (display name, login, email), or null for ids of 0 or below, for any row
            // count other than one, and after an exception.
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            Tuple<string, string, string> userInfo = null;
            if (userId <= 0)
            {
                logger.DebugLvl("dmClient::GetUserInfoFromUserId", 1, $"Invalid userId: {userId}");
                return userInfo;
            }
            try
            {
                object objVal = null;
                string cacheKey = string.Format("USER_FULL_INFO_FOR_{0}", userId);
                objVal = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                if (objVal != null && objVal is Tuple<string, string, string>)
                {
                    logger.DebugLvl("dmClient::GetUserInfoFromUserId", 10, "Get info from cache for key: [" + cacheKey + "]");
                    userInfo = objVal as Tuple<string, string, string>;
                }
                else
                {
                    logger.DebugLvl("dmClient::GetUserInfoFromUserId", 10, "Get info from database:");
                    var dt = new csSecurity().GetUserInfoFromUserId(userId);
                    // The null-conditional chain makes a null table compare false, so it takes the
                    // not-found branch.
                    if (dt?.Rows?.Count == 1)
                    {
                        string displayName = dt.Rows[0].Field<string>(dmSecurity.Columns_UMUsers.name.ToString());
                        string login = dt.Rows[0].Field<string>(dmSecurity.Columns_UMUsers.login.ToString());
                        string email = dt.Rows[0].Field<string>(dmSecurity.Columns_UMUsers.email.ToString());
                        logger.DebugLvl("dmClient::GetUserInfoFromUserId", 10, $"user info: userid: [{userId}], " +  "user fullname: [" + displayName + "], username: [" + login + "], email: [" + email + "]");
                        userInfo = new Tuple<string, string, string>(displayName, login, email);
                        // Only a single-row result is cached, under USER_FULL_INFO_FOR_{id} in
                        // CLIENT_BACKUPSET.
                        DM2Cache.CacheImpl.Add(cacheKey, userInfo, CacheImpl.CacheEntity.CLIENT_BACKUPSET);
                    }
                    else
                    {
                        logger.DebugLvl("dmClient::GetUserInfoFromUserId", 1, $"No info found for this user id: [{userId}]");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("dmClient::GetUserInfoFromUserId", ex);
            }
            return userInfo;
        }

        /// <summary>
        /// Validates the given user in DDS.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="domainName"></param>
        /// <param name="inputCanonicalName"></param>
        /// <returns></returns>
        public string ValidateDDSUser(string userName, string domainName, string inputCanonicalName)
        {
            return new csSecurity().ValidateDDSUser(userName, domainName, inputCanonicalName);
        }

        public DataTable GetSuggestion(string name, int offset, int pageSize)
        {
            return new csSecurity().GetSuggestion(name, offset, pageSize);
        }

        public DataTable GetUserInfoFromDNName(string canonicalName)
        {
            return new csSecurity().GetUserInfoFromDNName(canonicalName);
        }

        /// <summary>
        /// Returns the canonical name for the userGuid
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public static string GetCanonicalName(string userGuid)
        {
            // Returns null for a blank GUID, the cached value when present, and otherwise the
            // database value. Blank database results are returned but not cached.
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            string canonicalName = string.Empty;
            if (string.IsNullOrWhiteSpace(userGuid))
            {
                logger.DebugLvl("dmSecurity::GetCanonicalName", 1, " UserGuid is null or empty");
                return null;
            }

            // The entry uses the fixed key CANONICAL_NAME inside a custom entity named by the
            // GUID.
            object cachedCanonicalName = DM2Cache.CacheImpl.Get("CANONICAL_NAME", userGuid);
            if (cachedCanonicalName == null)
            {
                canonicalName = new csSecurity().GetCanonicalName(userGuid);
                if (!string.IsNullOrWhiteSpace(canonicalName))
                {
                    logger.DebugLvl("dmSecurity::GetCanonicalName", 2, $" Adding canonical name [{canonicalName}] for userguid [{userGuid}] " );
                    DM2Cache.CacheImpl.AddToCustomEntity("CANONICAL_NAME", canonicalName, userGuid);
                }
            }
            else
            {
                canonicalName = Convert.ToString(cachedCanonicalName);
            }


            return canonicalName;
        }

        public int GetUserNameForEmail(String email, ref String userName)
        {
            return new csSecurity().GetUserNameForEmail(email, ref userName);
        }

        public int GetUserInfoForEmail(String email, ref String userName, ref Int32 userId)
        {
            return new csSecurity().GetUserInfoForEmail(email, ref userName, ref userId);
        }

        public bool GetUsersWithEmail(String userName, String email, ref List<DM2ContentIndexingDataContract.UserInfo> users)
        {
            return new csSecurity().GetUsersWithEmail(userName, email, ref users);
        }

        /// <summary>
        /// Get the longURL for a shortURL
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="shortURL"></param>
        /// <param name="longURL"></param>
        /// <returns></returns>
        public static bool GetLongURL(Int32 userId, string shortURL, ref string longURL)
        {
            return csSecurity.GetLongURL(userId, shortURL, ref longURL);
        }

        /// <summary>
        /// Gets the SMTP address from App_Guid table for a user. Also looks into Delegate tables to fetch
        /// list of smtp addresses the user is host for. NOTE: The list returned could be empty in case the primary SMTP value
        /// is not found and flag to add primary SMTP is not set in request.
        /// </summary>
        /// <param name="userGUID"></param>
        /// <returns></returns>
        public List<string> getPrimarySMTPAddresses(string userGUID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            logger.DebugLvl("dmSecurity::getPrimarySMTPAddresses", 4,
                            "Received request to get list of primary SMTP for user:[{0}]", userGUID);
            // Only non-empty lists are cached. An empty or null result is returned uncached, so it
            // is looked up again on the next call.
            string cacheKeyName = string.Format("PRIMARY_SMTP_ADDRESSES_BY_USERGUID_{0}", userGUID);
            object cacheEntry = DM2Cache.CacheImpl.Get(cacheKeyName);
            List<string> primarySMTPAddreses = null;

            if (cacheEntry != null)
            {
                primarySMTPAddreses = cacheEntry as List<string>;
            }

            if (primarySMTPAddreses == null)
            {
                logger.DebugLvl("dmSecurity::getPrimarySMTPAddresses", 4,
                                "List of primary SMTP not found in cache for user:[{0}].", userGUID);
                primarySMTPAddreses = (new csSecurity().getPrimarySMTPAddresses(userGUID));

                // Clears the key before storing; when the result is empty, the key stays cleared.
                DM2Cache.CacheImpl.Remove(cacheKeyName);
                if (primarySMTPAddreses != null && primarySMTPAddreses.Count > 0)
                {
                    DM2Cache.CacheImpl.Add(cacheKeyName, primarySMTPAddreses);
                    // The log level is checked first, so the addresses are joined only when
                    // level-4 output is on.
                    if (LogUtil.getLogger(appName).GetLogLevel() >= 4)
                    {
                        logger.DebugLvl("dmSecurity::getPrimarySMTPAddresses", 4,
                                        "Found list of primary SMTP from APP_GUID table:[{0}]",
                                        string.Join(";", primarySMTPAddreses));
                    }
                }
            }
            else
            {
                if (LogUtil.getLogger(appName).GetLogLevel() >= 4)
                {
                    logger.DebugLvl("dmSecurity::getPrimarySMTPAddresses", 4,
                                "Found list of primary SMTP from Cache:[{0}]",
                                string.Join(";", primarySMTPAddreses));
                }
            }

            return primarySMTPAddreses;
        }

        /// <summary>
        /// Get the FAST FLANOde Servers based on the License
        /// </summary>
        /// <returns></returns>
        public DataTable getAllFLAServersList(List<int> clientIdList)
        {
            // Exceptions are logged and turn into a null table, so callers must handle null.
            String functionName = ("dmsecurity:getAllFLAServersList");
            DataTable responseObject = null;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                responseObject = new dmFastServer().GetFLAServers(clientIdList);
            }
            catch (Exception ex)
            {
                logger.logException(functionName, ex);
            }

            return responseObject;
        }

        /// <summary>
        /// Same error handling as getAllFLAServersList: exceptions give a logged null table.
        /// </summary>
        public DataTable getAllMathAnalyticsServersList(List<int> idList, SearchReqType reqType)
        {
            String functionName = ("dmsecurity:getAllMathAnalyticsServersList");
            DataTable responseObject = null;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                responseObject = new dmFastServer().GetMathAnalyticsServers(idList, reqType);
            }
            catch (Exception ex)
            {
                logger.logException(functionName, ex);
            }

            return responseObject;
        }

        public static bool isValidADUser(string ADServer, string userID, string password, string domain,
                                         bool useSecureLDAP, ref int errorCode, ref string errorString, IAuthCore authCore)
        {
            return csSecurity.isValidADUser(ADServer, userID, password, domain, useSecureLDAP, ref errorCode, ref errorString, authCore); ;
        }

        public static string GetBaseDNForDomain(string domainName)
        {
            return csSecurity.GetBaseDNForDomain(domainName);
        }

        /// <summary>
        /// Given a Review Set Server details are not available in Dorneniae DB.
        /// Retrieve its details using the HTML Scheduler API.
        /// </summary>
        public DataTable getAllReviewSetServersList()
        {
            // Same error handling as getAllFLAServersList: exceptions give a logged null table.
            String functionName = ("dmsecurity:getAllReviewSetServersList");
            DataTable responseObject = null;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                responseObject = new dmFastServer().getAllReviewSetServers();
            }
            catch (Exception ex)
            {
                logger.logException(functionName, ex);
            }

            return responseObject;
        }

        // get user/group that owns the entity
        public int GetCreatorForEntity(EntityType entityType, Int32 entityId)
        {
            return new csSecurity().GetCreatorForEntity(entityType, entityId);
        }

        /// <summary>
        /// Wraps the single permission in a list and uses the same csSecurity check as the list
        /// overload.
        /// </summary>
        public bool CheckPermissionOnEntity(int userId, int permissionId, EntityType entityType, Int32 entityId)
        {
            return new csSecurity().CheckPermissionOnEntity(userId, new List<int> {permissionId}, entityType, entityId);
        }

        public bool CheckPermissionOnEntity(int userId, List<int> permissionIds, EntityType entityType, Int32 entityId)
        {
            return new csSecurity().CheckPermissionOnEntity(userId, permissionIds, entityType, entityId);
        }

        public DM2ContentIndexingDataContract.AnalyticsApplicationsResponse GetAnalyticsApplications(Int32 userId)
        {
            return csSecurity.GetAnalyticsApplications(userId);
        }

        public AppMsg.PermissionList GetUserPermissionsOnEntity2(int userId, int clientId, Int32 appTypeId = 0, Int32 instanceId = 0, Int32 backupsetId = 0, Int32 subclientId = 0)
        {
            return csSecurity.GetUserPermissionsOnEntity2(userId, clientId, appTypeId, instanceId, backupsetId, subclientId);
        }

        /// <summary>
        /// gets permission on entity for a user.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="entityType"></param>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public AppMsg.PermissionList GetUserPermissionsOnEntity(int userId, EntityType entityType, Int32 entityId)
        {
            // For the two enterprise data cube types on a CommCell that is not MSP, each
            // permission with an analytics equivalent adds a matching ANALYTICS_DATA_CUBE_ENTITY
            // permission to the same list. Other entity types return csSecurity's list unchanged.
            AppMsg.PermissionList updatedPermissionList = csSecurity.GetUserPermissionsOnEntity(userId, entityType, entityId);
            if (entityType == EntityType.ENTERPRISE_DATA_CUBE_ENTITY || entityType == EntityType.DC_ENTERPRISE_DATA_CUBE_ENTITY)
            {
                if (!CommCellType.IsMspCommCell && updatedPermissionList != null && updatedPermissionList.permissions != null && updatedPermissionList.permissions.Count > 0)
                {
                    // New entries are collected separately and added after the loop, because
                    // adding to the list inside its foreach would throw InvalidOperationException.
                    List<PermissionEntity> EditOpsPermissionsList = new List<PermissionEntity>();
                    foreach (PermissionEntity permission in updatedPermissionList.permissions)
                    {
                        uint mappedPermission = MapEnterpriseDataCubePermission(entityType, permission.permissionId);
                        // Permissions that map to 0 add nothing. For example, on
                        // ENTERPRISE_DATA_CUBE_ENTITY a list holding edit and export gains the
                        // analytics view-and-edit-ops and edit-ops-export permissions.
                        if (mappedPermission > 0)
                        {
                            EditOpsPermissionsList.Add(new PermissionEntity() { permissionId = mappedPermission, _type_ = EntityType.ANALYTICS_DATA_CUBE_ENTITY });
                        }
                    }
                    updatedPermissionList.permissions.AddRange(EditOpsPermissionsList);
                }
            }
            return updatedPermissionList;
        }

        /// <summary>
        /// Get View & Edit Ops Permission on Analytics DataCube for subset of given permissions on Enterprise DataCube
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="permissionId"></param>
        /// <returns>
        /// mapped permission (if any of the given one is effective) else EV_PERMISSION_NA (0)
        /// </returns>
        public static uint MapEnterpriseDataCubePermission(EntityType entityType, uint permissionId)
        {
            // Both cube types map the edit permission to the analytics view-and-edit-ops
            // permission. The enterprise type also maps export, and the DC type also maps read.
            // Any other pair returns 0.
            uint mappedPermission = 0;
            if (entityType == EntityType.ENTERPRISE_DATA_CUBE_ENTITY)
            {
                switch (permissionId)
                {
                    case (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_EDIT_PERMISSION:
                        mappedPermission = (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_ANALYTICS_VIEW_AND_EDIT_OPS_PERMISSION;
                        break;
                    case (uint)CommCellAuthManager.CvBitMaskPermissions.EV_ENABLE_EXPORT_PERMISSION:
                        mappedPermission = (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_ANALYTICS_EDIT_OPS_EXPORT_PERMISSION;
                        break;
                }
            }
            else if (entityType == EntityType.DC_ENTERPRISE_DATA_CUBE_ENTITY)
            {
                switch (permissionId)
                {
                    case (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_EDIT_PERMISSION:
                        mappedPermission = (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_ANALYTICS_VIEW_AND_EDIT_OPS_PERMISSION;
                        break;
                    case (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_READ_PERMISSION:
                        mappedPermission = (uint)CommCellAuthManager.CvBitMaskPermissions.CV_EV_ANALYTICS_READ_PERMISSION;
                        break;
                }
            }

            return mappedPermission;
        }

        /// <summary>
        ///  gets list of association for entities on which given permissions exist
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetSecurityAssociationResponse GetSecurityAssociationForEntities(int userId,
            GetSecurityAssociationRequest request)
        {
            return new csSecurity().GetSecurityAssociationForEntities(userId, request);
        }

        /// <summary>
        /// checks of if the give user is owner of the client
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool IsClientOwner(Int32 clientId, Int32 userId)
        {
            return new csSecurity().IsClientOwner(clientId, userId);
        }

        public bool getOrganizationIdFromUserID(int userID, ref int OrganisationId)
        {
           return new csSecurity().getOrganizationIdFromUserID(userID, ref OrganisationId);
        }

        /// <summary>
        /// Domain names are cached in the DORNENIAE group. When the lookup finds nothing, an empty
        /// string is cached with expiry arguments 1200000 and 0, so repeated misses do not query
        /// again until that entry expires.
        /// </summary>
        public string getPrimaryDomain(string userGuid)
        {
            string domainName = string.Empty;
            string cacheKey = string.Format("DOMAIN_NAME_BY_GUID_{0}", userGuid);
            object cacheEntry = DM2Cache.CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.DORNENIAE);
            // Any cached value counts as a hit and is returned through ToString, including the
            // empty string stored for a miss.
            if (cacheEntry == null)
            {
                domainName = new csSecurity().getPrimaryDomain(userGuid);
                if (!string.IsNullOrEmpty(domainName))
                {
                    DM2Cache.CacheImpl.Add(cacheKey, domainName, CacheImpl.CacheEntity.DORNENIAE);
                    LogUtil.getLogger(appName).DebugLvl("dmSecurity::getPrimaryDomain", 4, "Added Domain name into Cache For key guid as [{0}] and domain value as :[{1}]", userGuid, domainName);
                }
                else
                {
                    DM2Cache.CacheImpl.AddWithExpiry(cacheKey, string.Empty, CacheImpl.CacheEntity.DORNENIAE, 1200000, 0);
                    LogUtil.getLogger(appName).DebugLvl("dmSecurity::getPrimaryDomain", 4, "Blank name added to cache for guid [{0}]", userGuid);
                }
            }
            else
            {
                domainName = cacheEntry.ToString();
            }

            return domainName;
        }

        public static string getAssocSearchEngineForUser(string userGUID)
        {
            return csSecurity.getAssocSearchEngineForUser(userGUID);
        }
        public static bool IsMongoDbInstalled()
        {
            return (new csSecurity()).IsMongoDBInstalled();
        }

        public static Int32 GetPublicSharingUserId()
        {
            //Note: we cannot use DM2Cache null entity type, because this id needs to be auto-refreshed for an installation type switch (CluS-SP->XML->CluS-SP)
            const string key = "PublicSharingUserId";
            // On a miss, the value is stored with AddWithNoExpiration; later hits read it back
            // with Convert.ToInt32, including a stored 0.
            Int32 publicSharingUserId = 0;
            var objVal = DM2Cache.CacheImpl.Get(key);
            if (objVal != null)
            {
                publicSharingUserId = Convert.ToInt32(objVal);
            }
            else
            {
                publicSharingUserId = csSecurity.GetPublicSharingUserId();
                DM2Cache.CacheImpl.AddWithNoExpiration(key, publicSharingUserId);
            }

            return publicSharingUserId;
        }

        public static string getCsGUID()
        {
            return csSecurity.getCsGUID();
        }

        /// <summary>
        /// Gets the commcell GUID of the dorneniae installation.
        /// </summary>
        /// <returns></returns>
        public static string GetDorneNiaerGuid()
        {
            return csSecurity.getDorneNiaerGUID();
        }

        public bool checkAndGetLaptopUserGroupId(string samlAppKey, ref int groupId)
        {
            return (new csSecurity(this)).checkAndGetLaptopUserGroupId(samlAppKey, ref groupId);
        }

        /// <summary>
        /// calls UpdateUserProperties SP with given params
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="XMLrequest"></param>
        /// <param name="hashPassword"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static bool UpdateUserProperties(int userId, ref string XMLrequest, string hashPassword, string salt)
        {
            return new csSecurity().UpdateUserProperties(userId, ref XMLrequest, hashPassword, salt);
        }

        /// <summary>
        /// calls the GetGroupsForTheUser SP with given param
        /// </summary>
        /// <param name="loginName"></param>
        /// <returns></returns>
        public DataTable GetGroupsForTheUser(string loginName)
        {
            return (new csSecurity(this)).GetGroupsForTheUser(loginName);
        }

        /// <summary>
        /// calls the GetSaltAndHashPasswordForTheUser SP
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="salt"></param>
        /// <param name="hashPassword"></param>
        public static void GetSaltAndHashPasswordForTheUser(string loginName, out string salt, out string hashPassword)
        {
            new csSecurity().GetSaltAndHashPasswordForTheUser(loginName, out salt, out hashPassword);
        }

        /// <summary>
        /// calls UpdateSaltAndHashPasswordForTheUser SP
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="salt"></param>
        /// <param name="hashPassword"></param>
        /// <returns></returns>
        public static bool UpdateSaltAndHashPasswordForTheUser(string loginName, string salt, string hashPassword)
        {
            return new csSecurity().UpdateSaltAndHashPasswordForTheUser(loginName, salt, hashPassword);
        }

        /// <summary>
        /// calls isAutoCreateUserFlagEnabled SP with given param
        /// </summary>
        /// <param name="samlAppKey"></param>
        /// <returns></returns>
        public bool isAutoCreateUserFlagEnabledInSAMLApp(string samlAppKey)
        {
            return (new csSecurity()).isAutoCreateUserFlagEnabledInSAMLApp(samlAppKey);
        }

        /// <summary>
        /// Call CheckRedirectRuleEnabledOnSamlApp SP with given params
        /// </summary>
        /// <param name="samlAppKey"></param>
        /// <param name="email"></param>
        /// <param name="username"></param>
        /// <param name="isEnabled"></param>
        /// <param name="domainId"></param>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public bool checkRedirectRuleEnabledOnSamlApp(string samlAppKey, string email, string username, ref bool isEnabled, ref int domainId, ref string domainName
            , string companyNameFromSamlResponse = "")
        {
            return
                (new csSecurity()).checkRedirectRuleEnabledOnSamlApp(samlAppKey, email, username, ref isEnabled,
                                                                         ref domainId, ref domainName, companyNameFromSamlResponse);
        }
        /// <summary>
        /// Call CheckRedirectRuleEnabledOnSamlApp SP with given params
        /// </summary>
        /// <param name="samlAppKey"></param>
        /// <param name="email"></param>
        /// <param name="username"></param>
        /// <param name="isEnabled"></param>
        /// <returns></returns>
        public bool checkRedirectRuleEnabledOnSamlApp(string samlAppKey, string email, string username, ref bool isEnabled)
        {
            // The domain id and name come back from csSecurity into these locals and are dropped;
            // only isEnabled and the result reach the caller.
            string domainName = string.Empty;
            int domainId = 0;
            return
                (new csSecurity()).checkRedirectRuleEnabledOnSamlApp(samlAppKey, email, username, ref isEnabled,
                                                                         ref domainId, ref domainName);
        }

        /// <summary>
        /// call getPropsOfTheSamlAPp SP with given params
        /// </summary>
        /// <param name="samlAppKey"></param>
        /// <returns></returns>
        public string getPropsOfTheSamlApp(string samlAppKey)
        {
            return (new csSecurity()).getPropsOfTheSamlApp(samlAppKey);
        }

        public int GetMasterGroupID()
        {
            return (new csSecurity().GetMasterGroupID());
        }

        public static int ConfigureUserSID(int userId, string SID)
        {
            return new csSecurity().ConfigureUserSID(userId, SID);
        }

        /// <summary>
        /// Updates the object Id of the user
        /// </summary>
        /// <param name="userID">user id of the user to be updated</param>
        /// <param name="objectID">object id to be updated</param>
        /// <returns>True on success else returns false</returns>
        public static bool UpdateObjectID(int userID, string objectID) {
            return new csSecurity().UpdateObjectID(userID, objectID);
        }

        public static bool isUserPresentAlreadyWithLogin(string login, bool checkOnlyOnActiveUsers = true)
        {
            return csSecurity.isUserPresentAlreadyWithLogin(login, checkOnlyOnActiveUsers);
        }

        public static bool isUserPresentAlreadyWithGUID(string userGuid, out string username, bool checkOnlyOnActiveUsers = true)
        {
            return csSecurity.isUserPresentAlreadyWithGUID(userGuid, out username, checkOnlyOnActiveUsers);
        }

        /// <summary>
        /// Gets the user associations that user with the given user id has the given permission on.
        /// Makes use of the cache and auto-fetches if required
        /// </summary>
        /// <param name="userGUID">GUID of the user</param>
        /// <param name="userId">Id of the user</param>
        /// <param name="entityType">Entity type required</param>
        /// <param name="permissionid">Permission id required</param>
        /// <param name="inherit">decides if we need to inherit or not</param>
        /// <returns></returns>
        public List<List<CvEntitiesMsg.GenericEntity>> GetUserAssociationsForPermission(string userGUID, int userId, int entityType, int permissionid, int inherit = 1)
        {
            // The key encodes entity type, permission and inherit flag; e.g. 3, 7 and 1 give
            // UserAssociations_entity_3_permission_7,_inherit_1. It is stored in a custom entity
            // named by the GUID, while the query uses userId, so the two must describe the same
            // user.
            string cacheKeyName = string.Format("UserAssociations_entity_{0}_permission_{1},_inherit_{2}", entityType, permissionid, inherit);
            object cacheEntry = DM2Cache.CacheImpl.Get(cacheKeyName, userGUID);
            List<List<CvEntitiesMsg.GenericEntity>> associations = null;
            if ((associations = cacheEntry as List<List<CvEntitiesMsg.GenericEntity>>) == null)
            {
               associations = new csSecurity().GetUserAssociationsForPermission(userId,
                                                                         entityType, permissionid, inherit);
                // A null result is not cached; an empty list is.
                if (associations != null)
                {
                    DM2Cache.CacheImpl.AddToCustomEntity(cacheKeyName, associations, userGUID);
                }
            }
            return associations;
        }

        public static bool doesSAMLAppBelongToACompany(string appKey)
        {
            return (new csSecurity()).doesSAMLAppBelongToACompany(appKey);
        }

        public static string readGlobalParam(string key)
        {
            return new csSecurity().readGlobalParam(key);
        }

        public enum Columns_APP_GUID
        {
            GUID = 0,
            name = 1,
            status = 2
        }

        /// <summary>
        /// Columns_UMGroups.Guid is the column name that getGroupsForUserAndServiceType checks for.
        /// </summary>
        public enum Columns_UMGroups
        {
            id = 0,
            Guid = 1,
        }

        /// <summary>
        /// Column positions of user rows; GetUserInfoFromUserId reads the name, login and email
        /// columns by these member names.
        /// </summary>
        public enum Columns_UMUsers
        {
            id = 0,
            name = 1,
            description = 2,
            login = 3,
            password = 4,
            email = 5,
            datePasswordSet = 6,
            dateExpires = 7,
            policy = 8,
            enabled = 9,
            flags = 10,
            modified = 11,
            pVer = 12,
            Pager = 13,
            lastLogInTime = 14,
            credSetTime = 15,
            umDSproviderId = 16,
            userGuid = 17,
            origUserGuid = 18,
            origCCId = 19,
        }

        public enum OutColumns_GetUserInfoFromDNName
        {
            userGuid = 0,
            login = 1,
            domainName = 2,
        }

        /// <summary>
        /// GetUserNames reads the guid and name columns by these member names.
        /// </summary>
        public enum OutColumns_GetUserNameFromGUID
        {
            guid = 0,
            name = 1,
            type = 2,
        }
    }
}

/*
 * Wraps database lookups about clients, subclients, users, commcells and per-subclient settings
 * behind a read-through cache held in CacheImpl. Most public methods build a string key from their
 * arguments, return the cached value when it is present and of the expected type, and otherwise
 * create a csClient (some with new csClient(this), so this instance's entries go along), call the
 * matching query and store the result, often only when it is non-empty or positive so failed
 * lookups are retried on the next call. Several methods share cache keys, such as the subclient
 * GUID key and the preview security-field keys, so one method's fetch can satisfy another's
 * lookup. The object-store getters depend on FetchObjectStoreDetails filling four per-subclient
 * entries first. The remaining methods are direct pass-throughs or convert DataTables and XML
 * strings into message objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

using ApiMsg;
using CvEntitiesMsg;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using DM2WebDB.DorneNia;
using System.Configuration;
using Microsoft.SqlServer.Server;
using CommonMsg;
using WebReportMsg;
using AppMsg;

namespace DM2WebDB
{
    public class dmClient : dbBase
    {
        /// <summary>
        /// Static lock shared by every instance. It lets GetV2JournalSubClients refill the journal
        /// subclient set from the database only once when several threads miss the cache at the
        /// same moment.
        /// </summary>
        private static Object journalV2SubClientsFetchLock = new Object();


        /// <summary>
        /// Creates an instance with no entries copied in. Methods that build new csClient(this) on
        /// such an instance pass along an empty key set, while methods that call new csClient()
        /// never read instance state at all.
        /// </summary>
        public dmClient()
        {
        }

        /// <summary>
        /// Copies every key listed by dmKeys() from v into this instance through the indexer. Later
        /// calls that build new csClient(this) then receive the same entries that v carried.
        /// </summary>
        public dmClient(dbBase v)
        {
            foreach (var key in v.dmKeys())
                this[key] = v[key];
        }

        /// <summary>
        /// Groups the four outputs of csClient.GetDM2CacheInfo so that GetDm2CacheInfo can store
        /// them under one cache key and hand back all of them on a hit. Because it is a struct, the
        /// stored value is boxed, and GetDm2CacheInfo reads it back with a direct cast.
        /// </summary>
        private struct Dm2CacheAccessInfo
        {
            /// <summary>
            /// Holds the success flag of the original database call. It is replayed on cache hits,
            /// so a caller gets the same return value as on the first, uncached call.
            /// </summary>
            public bool isSuccessful;
            public string location;
            public string username;
            public string password;
        }

        /// <summary>
        /// The member names double as DataTable column names: code reads rows with
        /// Columns.X.ToString(), for example r_bkpSetId gives the column "r_bkpSetId". Renaming a
        /// member silently changes which column is read and makes those lookups throw. The trailing
        /// numbers record each member's ordinal position, which follows from declaration order.
        /// </summary>
        public enum Columns : int
        {
            r_id,           // 0
            r_name,         // 1
            r_desc,         // 2
            r_netHostName,  // 3
            r_OSId,         // 4
            r_OSName,       // 5
            r_hwId,         // 6
            r_hwName,       // 7
            r_licenses,     // 8
            r_bkpEnabled,   // 9
            r_rstEnabled,   // 10
            r_deleted,      // 11
            r_priority,     // 12
            r_clientFlag,   // 13
            r_isDorneNiaer, // 14
            r_encryption,   // 15
            r_rsaPubKey,    // 16
            r_rsaPriKeySF,  // 17
            r_releaseId,    // 18
            r_status,       // 19
            r_virtual,      // 20
            r_isLicensed,   // 21
            r_physClientId, // 22
            r_physClientName,// 23
            r_DCinstalled,   // 24
            r_evmgrcPort,    // 25

            /// <summary>
            /// From here on the members name the columns of the preview security-field row that
            /// getSubClientDetails and GetPreviewSecFieldsForSubClient read. r_subClientId and
            /// r_guid are also the columns read from the backupset and subclient GUID tables.
            /// </summary>
            r_commCellNumber,// 26
            r_subClientId,    // 27
            r_clientId,       // 28
            r_bkpSetId,       // 29 
            r_appTypeId,       // 30 
            r_commcellId,       // 31 
            r_guid,          // 32
            r_instance,       // 33

        }

        public enum GetCommCellProfileData
        {
            Column1,
        }

        /// <summary>
        /// SubclientId is pinned to 0, so DataType becomes 1 and CloudId becomes 2 by implicit
        /// numbering.
        /// </summary>
        public enum Columns_CloudSubClients : int
        {
            SubclientId = 0,
            DataType,
            CloudId,
        }

        /// <summary>
        /// GetSubclientDataSourceInfo reads its columns by these member names through ToString().
        /// Every member listed here must therefore exist as a column in the table that csClient
        /// returns.
        /// </summary>
        public enum Columns_SubclientDataSource
        {
            SubClientId,
            AppType,
            CloudId,
            CloudType,
            DataSourceId,
            Property,
            CaseClient,
        }

        /// <summary>
        /// GetAllCells reads the "id" and "number" columns by these names when it fills the
        /// CommCell map.
        /// </summary>
        public enum CommCellColumns : int
        {
            id,
            number,
        }

        #region Client
        public bool GetOEMID(out int oemId)
        {
            // Passes this instance to csClient, so the lookup runs with the entries copied in by
            // the constructor. Both the return value and oemId come straight from csClient.
            csClient obj = new csClient(this);

            return obj.GetOEMID(out oemId);
        }


        /// <summary>
        /// Gets the commcell number
        /// </summary>
        /// <param name="commCellNumber">Commcell number</param>
        /// <returns>True on success, false otherwise</returns>
        public bool GetCommCellNumber(out int commCellNumber)
        {
            // Not cached. Each call runs the csClient lookup, and that call sets commCellNumber.
            csClient obj = new csClient(this);
            return(obj.GetCommCellNumber(out commCellNumber));
        }

        /// <summary>
        /// Gets the Client preview Location details
        /// DB Method
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="userGuid"></param>
        /// <returns></returns>
        public string GetCIPreviewLocDetails(int appID, string userGuid)
        {
            string result = "";

            // The key joins userGuid and appID with no separator after the prefix. For example,
            // userGuid "u1" and appID 5 give "PreviewLocationu1_5". Two different users therefore
            // never share an entry.
            string key = String.Format("PreviewLocation{0}_{1}", userGuid, appID);

            // This lookup and the store below both use the SubClient entity region. Any other code
            // that reads this key must name the same region.
            object oValue = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            if (oValue != null)
            {
                // The cached entry is read back with "as string". A value of another type under
                // this key gives null here, and no database read follows.
                result = oValue as string;
                LogUtil.getLogger().DebugLvl("dmClient::GetCIPreviewLocDetails", 4, "Reading from cache [{0}]", result);
            }
            else
            {
                csClient obj = new csClient(this);
                result = obj.GetCIPreviewLocDetails(appID, userGuid);

                // Null or empty results are not cached. A client with no preview location is
                // therefore queried again on every call rather than remembered as having none.
                if (!String.IsNullOrEmpty(result))
                {
                    CacheImpl.Add(key, result, CacheImpl.CacheEntity.SubClient);
                }

            }

            return result;
        }

        /// <summary>
        /// Gets the Valid LDAP Access Node 
        /// DB Method
        /// </summary>
        /// <param name="proxyClientIds"></param>
        /// <returns></returns>
        public int GetValidLDAPAccessNode(List<int> proxyClientIds)
        {
            int result = 0;

            csClient obj = new csClient(this);
            // Not cached. The int returned by csClient replaces the initial 0, so any value
            // csClient produces, including 0, reaches the caller unchanged.
            result = obj.GetValidLDAPAccessNode(proxyClientIds);


            return result;
        }

        /// <summary>
        /// Gets the Attribute Value For given Plan
        /// DB Method
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public string GetAttributeValueFromAPP_PlanProp(int planId, string attributeName)
        {
            string result = null;
            // The key combines the plan id and the attribute name. For example, plan 12 and
            // attribute "x" give "App_Plan_Prop_AttrVal12_x". Each plan and attribute pair is
            // cached on its own.
            string key = String.Format("App_Plan_Prop_AttrVal{0}_{1}", planId, attributeName);
            object oValue = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            if (oValue != null)
            {
                result = oValue as string;
                LogUtil.getLogger().DebugLvl("dmClient::GetAttributeValueFromAPP_PlanProp", 4, "Reading from cache [{0}]", result);

            }
            else
            {
                csClient db = new csClient(this);
                result = db.GetAttributeValueFromAPP_PlanProp(planId, attributeName);

                // Only non-empty values are cached. A missing attribute returns null or empty and
                // causes another database read the next time it is requested.
                if (!String.IsNullOrEmpty(result))
                {
                    CacheImpl.Add(key, result, CacheImpl.CacheEntity.SubClient);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the attributes/values from APP_PlanProp against a client.
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="attributeNames"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetAttributeValueFromAPP_PlanProp(int planId, List<string> attributeNames)
        {
            // Unlike the single-attribute overload, this batch version never touches the cache. It
            // runs one query for the whole attribute list on every call.
            csClient db = new csClient(this);
            DataTable dt = db.GetAttributeValueFromAPP_PlanProp(planId, attributeNames);
            // A null table becomes a null dictionary. A table with zero rows instead produces an
            // empty dictionary, so callers can tell a failed query from an empty result.
            if (dt == null)
                return null;

            var attributeValues = from i in dt.AsEnumerable()
                                  select i;

            // Keys come from the attrName column and values from attrVal. ToDictionary throws
            // ArgumentException if two rows share an attribute name, and ArgumentNullException if
            // an attrName is null.
            Dictionary<string, string> attrValDict = attributeValues.ToDictionary(i => i.Field<string>(csClient.APP_PlanProp.attrName.ToString()),
                                                                         j => j.Field<string>(csClient.APP_PlanProp.attrVal.ToString()));

            return attrValDict;
        }


        /// <summary>
        /// Fetches all commcell numbers and populates them in the cache
        /// DB Method
        /// </summary>
        public void GetAllCells()
        {
            // Fills the static CommCell map rather than returning data. Each row's commcell number
            // is registered against its id. With a null or empty table the map is left as it was.
            csClient obj = new csClient(this);
            DataTable data = obj.GetAllCommCellNumbers();

            if (data != null && data.Rows.Count > 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    // The number goes first and the id second. Convert.ToInt32 throws on a DBNull
                    // cell, which stops the loop partway through.
                    CommCell.putEntry(Convert.ToInt32(row[dmClient.CommCellColumns.number.ToString()]),
                                       Convert.ToInt32(row[dmClient.CommCellColumns.id.ToString()]));
                }
            }
        }

        /// <summary>
        /// Gets the clients associated to the user
        /// DB Method
        /// </summary>
        /// <param name="userGUID">GUID of the user</param>
        /// <returns>Datatable containing clients</returns>
        public DataTable GetClients(string userGUID)
        {
            csClient db = new csClient(this);
            // Pass-through that is not cached. Each call returns whatever table csClient builds
            // for this user GUID.
            return db.GetClients(userGUID);
        }

        public DataTable GetAllClients()
        {
            csClient db = new csClient(this);
            // Pass-through that is not cached. It returns the table from csClient as is.
            return db.GetAllClients();
        }

        public void GetAndCacheClientNames(HashSet<int> clientIdSet)
        {
            csClient db = new csClient(this);
            // One query fetches names for the whole id set. Each returned row is then cached
            // individually under the key from BuildCacheKeyForNameById.
            DataTable clients = db.getClientNames(clientIdSet);
            if (clients != null && clients.Rows.Count > 0)
            {
                foreach (DataRow client in clients.Rows)
                {
                    // Field<int> throws if r_id is DBNull, so one bad row aborts caching for every
                    // row after it. Ids that the query does not return get no cache entry.
                    int id = client.Field<int>(dmClient.Columns.r_id.ToString());
                    string name = client.Field<string>(dmClient.Columns.r_name.ToString());

                    CacheImpl.Add(dmClient.BuildCacheKeyForNameById(id), 
                        name,
                        CacheImpl.CacheEntity.SubClient);
                }
            }
        }

        /// <summary>
        /// Builds the cache key for the name by id.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <returns></returns>
        public static String BuildCacheKeyForNameById(int id)
        {
            // Public and static, so other code can build the exact key that GetAndCacheClientNames
            // writes. For example, id 42 gives "CLIENT_NAME_BY_ID_42".
            return String.Format("CLIENT_NAME_BY_ID_{0}", id);
        }

        /// <summary>
        /// Gets the clients associated to the user, enabled for CI
        /// DB Method
        /// </summary>
        /// <param name="userGUID">GUID of the user</param>
        /// <returns>Datatable containing clients</returns>
        public DataTable GetCIClients(string userGUID)
        {
            csClient db = new csClient(this);
            // Pass-through that is not cached. It returns only the clients that csClient selects
            // for content indexing for this user.
            return db.GetCIClients(userGUID);
        }

        public bool UpdateUMUsersFlagsProperty(int userId, int flags)
        {
            csClient db = new csClient(this);
            // Writes the flags value for the user through csClient and returns its success flag.
            // There is no cache to invalidate here.
            return db.UpdateUMUsersFlagsProperty(userId, flags);
        }

        /// <summary>
        /// Gets the client id using the client name
        /// DB Method
        /// </summary>
        /// <param name="clientName">Name of the client</param>
        /// <param name="clientID">[out] Id of the client</param>
        /// <returns>True on success, false otherwise</returns>
        public bool GetClientID(string clientName, ref int clientID)
        {
            csClient obj = new csClient(this);
            // clientID is passed by ref, so csClient can write the id it resolves for clientName
            // back into the caller's variable.
            return (obj.GetClientID(clientName, ref clientID));
        }

        public string GetClientName(int clientId)
        {
            // Starts the name at null and lets GetClient fill it through ref. The bool result of
            // GetClient is discarded, so a failed lookup shows up only as whatever value remains
            // in clientName.
            string clientName = null;
            // clientId is a parameter copy, so any change csClient makes to it through ref stays
            // inside this method.
            GetClient(ref clientName, ref clientId);
            return clientName;
        }

        /// <summary>
        /// Gets a client's net host name using the client ID
        /// </summary>
        /// <param name="clientHostName">[out] Client host name</param>
        /// <param name="clientID">Client ID</param>
        /// <returns>True on success, false otherwise</returns>
        public bool GetClient(ref string clientHostName, ref int clientID)
        {
            csClient obj = new csClient(this);
            return (obj.GetClient(ref clientHostName, ref clientID));
        }

        public static string GetClientHostName(int clientId)
        {
            // Static, so it builds csClient with the default constructor. No instance entries are
            // involved, and the result is not cached.
            return new csClient().GetClientNetHostName( clientId);
        }

        public List<int> GetLegacyCloudIds(int clientid)
        {
            // Uses a fresh csClient() instead of passing this, so this instance's entries are not
            // used. The list is not cached.
            return new csClient().GetLegacyCloudIds(clientid);
        }

        /// <summary>
        /// This method gets the Client information like the hostname and port
        /// </summary>
        /// <param name="netHostName">Hostname of the client</param>
        /// <param name="clientID">ClientID of the Client </param>
        /// <param name="evmgrcPort">EVMGRC port of the Client</param>
        /// <returns>True on success, false otherwise</returns>
        public bool GetClientInfo(ref string netHostName, ref int clientID, ref int evmgrcPort)
        {
            csClient obj = new csClient(this);
            // All three values travel by ref. netHostName and clientID carry the input, and
            // evmgrcPort receives the port that csClient looks up.
            return (obj.GetClientInfo(ref netHostName, ref clientID, ref evmgrcPort));
        }

        /// <summary>
        /// This method gets the Client information for the given hostname, client id and commcell number
        /// </summary>
        /// <param name="clientHostName">Hostname of the client</param>
        /// <param name="clientID">ClientID of the Client </param>
        /// <param name="ccn">Commcell number</param>
        /// <returns>Client information</returns>
        public Object GetClientInfo(string clientHostName, int clientID, int ccn)
        {
            csClient obj = new csClient(this);
            // Returns csClient's result as a plain Object. Callers must know its runtime type to
            // use it.
            Object oResult = obj.GetClientInfo(clientHostName, clientID, ccn);
            return oResult;
        }

        /// <summary>
        /// this method gets the client information with additional properties
        /// </summary>
        /// <param name="propertiesRequest"> include the client name and id , hostname as input </param>
        /// <returns></returns>
        public AppMsg.GetClientPropertiesResponse GetClientProperties(AppMsg.GetClientPropertiesRequest propertiesRequest )
        {
            csClient obj = new csClient(this);
            // Pass-through that is not cached. The request goes to csClient unchanged, and its
            // response object is returned as is.
            return (obj.GetClientProperties(propertiesRequest));
        }

        #endregion

        #region User
        /// <summary>
        /// Gets the Nick name and id of all users
        /// DB Method
        /// </summary>
        /// <returns>Datatable containing user's detail</returns>
        public DataTable GetUsersDetail()
        {
            // Uses new csClient() without this, so the query does not depend on the instance it is
            // called on.
            csClient obj = new csClient();
            return obj.GetUsersDetail();
        }

        public bool GetUserInfo(int clientId, int subClientId, ref int edgeClientId, ref int userId, ref string userEmail)
        {
            csClient obj = new csClient();
            // edgeClientId, userId and userEmail are outputs filled by csClient through ref. Their
            // values are defined only when it returns true.
            return obj.GetUserInfo(clientId, subClientId, ref edgeClientId, ref userId, ref userEmail);
        }

        public SessionInformation GetUserSessionInfo(string sessionGuid)
        {
            // The key is the fixed prefix plus the session GUID, stored in the SESSION_INFO region
            // rather than SubClient.
            string sessionInfo = "GetUserSessionInfo_" + sessionGuid;

            SessionInformation session = null;
            object objSession = CacheImpl.Get(sessionInfo, CacheImpl.CacheEntity.SESSION_INFO);
            // The type check means an entry of another type under the same key counts as a miss
            // and leads to a database read.
            if(objSession != null && objSession is SessionInformation)
            {
                session = (SessionInformation) objSession;

                LogUtil.getLogger().DebugLvl("dmClient::GetUserSessionInfo", 4,
                                             "GetUserSessionInfo from cache for sessionId[{0}]",
                                             sessionGuid);

                return session;
            }

            GetSessionInfoResponse res = new csClient().GetUserSessionInfo(sessionGuid);

            // The response is accepted when it exists and either has no error object, or has error
            // code 0 together with a non-null session. Only an accepted response is cached.
            if (res != null &&
                (res.error == null || 
                (res.error != null && (res.error.errorCode == 0 && res.session != null))))
            {
                session = res.session;
                CacheImpl.Add(sessionInfo, res.session, CacheImpl.CacheEntity.SESSION_INFO);
                LogUtil.getLogger().DebugLvl("dmClient::GetUserSessionInfo", 4,
                                             "GetUserSessionInfo from DB for sessionId[{0}]",
                                             sessionGuid);

                return session;
            }
            
            // On rejection nothing is cached and null is returned, so a later call for the same
            // session asks the database again.
            LogUtil.getLogger().DebugLvl("dmClient::GetUserSessionInfo", 1, 
                                        "Unable to get userSession for SessionId[{0}].", sessionGuid);

            return session;
        }

        public AppMsg.SecurityAssociationForEntityList GetSecurityAssociationForEntity(int userId, int entityType, int entityId)
        {
            AppMsg.SecurityAssociationForEntityList securityAssociationForEntityList = null;
            csClient cs = new csClient();

            // One entry per user, entity type and entity id. For example, user 3, type 4 and
            // entity 5 give "SECURITY_ASSOCIATION_FOR_ENTITY_3_4_5".
            String key = String.Format("SECURITY_ASSOCIATION_FOR_ENTITY_{0}_{1}_{2}", userId, entityType, entityId);

            object objSecurityAssociationForEntity = CacheImpl.Get(
                        key,
                        CacheImpl.CacheEntity.SubClient);

            // A cached value counts only if it is a SecurityAssociationForEntityList. Anything
            // else under the key goes down the database path.
            if(objSecurityAssociationForEntity != null && objSecurityAssociationForEntity is AppMsg.SecurityAssociationForEntityList)
            {
                securityAssociationForEntityList = (AppMsg.SecurityAssociationForEntityList)objSecurityAssociationForEntity;

                LogUtil.getLogger().DebugLvl("dmClient::GetSecurityAssociationForEntity", 4,
                                             "SecurityAssociationForEntityList:[{0}] for entity Id:[{1}] from cache", 
                                             securityAssociationForEntityList, entityId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetSecurityAssociationForEntity", 4,
                                             "Could not find SecurityAssociationForEntityList for entity Id:[{0}] in cache. Going to make CS db call", 
                                             entityId);

                // The value returned from the database is stored with no emptiness check, so
                // whatever csClient returns becomes the cached answer for this key.
                securityAssociationForEntityList = cs.GetSecurityAssociationForEntity(userId, entityType, entityId);
                CacheImpl.Add(key, securityAssociationForEntityList, CacheImpl.CacheEntity.SubClient);
            }

            return securityAssociationForEntityList;
        }

        /// <summary>
        /// Gets details of a Edge Offline client using clientId, subclientId, UserID
        /// DB method
        /// </summary>
        /// <param name="clientId">clientId of the Client</param>
        /// <param name="subClientId">Subclient Id</param>
        /// <param name="hostName">net hostname of the Client</param>
        /// <param name="userId">User Id</param>
        /// <param name="userGuid">Guid of the User</param>
        /// <param name="userName">short name of the User (Exclude Domain)</param>
        /// <param name="userDisplayName">Full user name (Include Domain)</param>
        /// <returns>True on Success, false otherwise</returns>
        public bool GetEdgeOfflineClientInfo(int clientId, int subclientId, ref string hostName, ref int userId, ref string userGuid,
            ref string userName, ref string userDisplayName)
        {
            csClient obj = new csClient();
            // Not cached. hostName and the four user fields are outputs written by csClient
            // through ref.
            return obj.GetEdgeOfflineClientInfo(clientId, subclientId, ref hostName, ref userId, ref userGuid, ref userName, ref userDisplayName);
        }

        /// <summary>
        /// Gets the Edge client root path
        /// </summary>
        /// <param name="subclientId">Sub clientId</param>
        /// <returns>string, Edge root Path</returns>
        public string GetEdgeRootGUID(int subclientId)
        {
            csClient obj = new csClient();
            // Pass-through that is not cached. It returns the string that csClient produces for
            // the subclient.
            return obj.GetEdgeRootGUID(subclientId);
        }

        public int GetEdgeAuditNotificationFlags(int edgeClientId)
        {
            // Flags are cached per edge client id, for example "GetEdgeAuditNotificationFlags_7"
            // for client 7.
            string key = string.Format("GetEdgeAuditNotificationFlags_{0}", edgeClientId);
            int retValue = 0;
            object objflags = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            // Only a boxed int counts as a hit. A stored value of another type leads to a database
            // read.
            if(objflags != null && objflags is int)
            {
                retValue = (int)objflags;

                LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditNotificationFlags", 4,
                                         "GetEdgeAuditNotificationFlags from cache [{0}] for edge client [{1}]",
                                         retValue, edgeClientId);

                return retValue;
            }

            csClient cs = new csClient();
            GetEdgeAuditNotificationFlagsResponse res = cs.GetEdgeAuditNotificationFlags(edgeClientId);

            // Same acceptance rule as GetUserSessionInfo: the response exists and either has no
            // error object or has error code 0. Only then are the flags cached.
            if (res != null &&
                (res.error == null || 
                (res.error != null && res.error.errorCode == 0)))
            {
                retValue = res.flags;

                CacheImpl.Add(key, retValue, CacheImpl.CacheEntity.SubClient);

                LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditNotificationFlags", 4,
                                         "GetEdgeAuditNotificationFlags from DB [{0}] for edge client [{1}]",
                                         retValue, edgeClientId);

                return retValue;
            }
            // On failure it returns 0 without caching, so the next call retries the database.
            LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditNotificationFlags", 1,
                                         "Unable to determine GetEdgeAuditNotificationFlags for edge client [{0}]. Setting it to false and not caching the result.", edgeClientId);
            return retValue;
        }

        public List<EdgeAuditPolicy> GetEdgeAuditPolicy(int edgeClientId)
        {
            string key = string.Format("GetEdgeAuditPolicy_{0}", edgeClientId);
            // An empty list is the default result. Callers always get a list, never null, even
            // when nothing is found.
            List<EdgeAuditPolicy> eapList = new List<EdgeAuditPolicy>();
            object objPolicyList = CacheImpl.Get(key, CacheImpl.CacheEntity.AUDIT_POLICY);

            // A cached list counts only when it is non-empty. An empty list stored under this key
            // would still lead to a database read.
            if (objPolicyList != null
                && objPolicyList is List<EdgeAuditPolicy>
                && ((List<EdgeAuditPolicy>)objPolicyList)?.Count > 0)
            {
                eapList = (List<EdgeAuditPolicy>)objPolicyList;

                LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditPolicy", 4,
                                         "Getting EdgeAuditPolicy from cache for edge client [{0}]",
                                         edgeClientId);
            }
            else
            {
                csClient cs = new csClient();
                GetEdgeAuditPolicyResponse res = cs.GetEdgeAuditPolicy(edgeClientId);

                // Caches only when the response passes the error check and carries at least one
                // policy. A client with no policies is queried again on every call.
                if (res != null &&
                    (res.error == null ||
                    (res.error != null && res.error.errorCode == 0)) &&
                    res.policyList != null &&
                    res.policyList.Count > 0)
                {
                    eapList = res.policyList;

                    CacheImpl.Add(key, eapList, CacheImpl.CacheEntity.AUDIT_POLICY);

                    LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditPolicy", 4,
                                            "GetEdgeAuditPolicy from DB for edge client [{0}]",
                                            edgeClientId);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditPolicy", 1,
                                                 "Unable to determine GetEdgeAuditPolicy for edge client [{0}]. Setting it to false and not caching the result.", edgeClientId);
                }
            }

            // JsonHelper.SerializeJson runs as an argument before DebugLvl is called, so the list
            // is serialised on every call whatever the log level.
            LogUtil.getLogger().DebugLvl("dmClient::GetEdgeAuditPolicy", 5,
                                         "GetEdgeAuditPolicy from DB for edge client [{0}] is [{1}]",
                                        edgeClientId, JsonHelper.SerializeJson(eapList));

            return eapList;
        }

        public bool IsEdgeAuditNotificationFeaturedDisbled()
        {

            // Uses a single fixed key with no client or user part, so one cached answer serves
            // every caller.
            object objflags = CacheImpl.Get("IsEdgeAuditNotificationFeaturedDisbled", CacheImpl.CacheEntity.SubClient);
            bool retValue = false;
            if (objflags != null && objflags is bool)
            {
                retValue = (bool)objflags;

                LogUtil.getLogger().DebugLvl("dmClient::IsEdgeAuditNotificationFeaturedDisbled", 4,
                                         "IsEdgeAuditNotificationFeaturedDisbled from cache [{0}]",
                                         retValue);

                return retValue;
            }

            csClient cs = new csClient();
            retValue = cs.IsEdgeAuditNotificationFeaturedDisbled();

            // Both true and false are cached, so after the first call the database is not asked
            // again while the entry lives.
            CacheImpl.Add("IsEdgeAuditNotificationFeaturedDisbled", retValue, CacheImpl.CacheEntity.SubClient);

            LogUtil.getLogger().DebugLvl("dmClient::IsEdgeAuditNotificationFeaturedDisbled", 4,
                                     "IsEdgeAuditNotificationFeaturedDisbled from DB [{0}]",
                                     retValue);
            
            return retValue;
        }
        #endregion

        public string GetIndexServerForArchGroup(string xmlReq)
        {
            // Passes this instance to csClient and returns the XML string it produces. Not cached.
            return new csClient(this).GetIndexServerForArchGroup(xmlReq);
        }

        public int GetClientIdBySubclient(int subclientId, bool useCache = true)
        {
            string key = string.Format("GetClientIdBySubclient_{0}", subclientId);
            // The cache is read even when useCache is false. The flag only decides whether the
            // value read here may be returned.
            object obj = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            int retValue = 0;
            
            // With useCache false, the method goes to the database even when a valid entry exists.
            // IsSubclientValid calls it this way.
            if(useCache && obj != null && obj is int)
            {
                retValue = (int)obj;

                LogUtil.getLogger().DebugLvl("dmClient::GetClientIdBySubclient", 4,
                                         "Client Id from cache [{0}] for Subclient Id [{1}]",
                                         retValue, subclientId);

                return retValue;
            }

            retValue = new csClient().GetClientIdBySubclient(subclientId);
            // Only positive client ids are cached. A 0 from the database is returned uncached, so
            // it is looked up again next time, and a positive result overwrites any stale entry.
            if (retValue > 0)
            {
                CacheImpl.Add(key, retValue, CacheImpl.CacheEntity.SubClient);

                LogUtil.getLogger().DebugLvl("dmClient::GetClientIdBySubclient", 4,
                                         "Client Id from DB [{0}] for Subclient Id [{1}]",
                                         retValue, subclientId);

                return retValue;
            }
            LogUtil.getLogger().DebugLvl("dmClient::GetClientIdBySubclient", 1,
                                         "Unable to determine Client Id from DB [{0}] for Subclient Id [{1}]. Nnot caching the result.",
                                         retValue, subclientId);

            return retValue;
        }
        public string ConvertEntityNameToId(string xmlReq)
        {
            // Not cached. The XML request goes to csClient and its XML reply is returned as is.
            return new csClient().ConvertEntityNameToId(xmlReq);
        }

        public string GetCSHostName()
        {
            string CSHostName = String.Empty;
            object CacheObjCsHostName = CacheImpl.Get("CSHOSTNAME_FROM_CSDB", CacheImpl.CacheEntity.SubClient);

            // The assignment inside the condition sets CSHostName from the cached entry. A missing
            // entry, or one whose text is empty or whitespace, is treated as a miss.
            if (CacheObjCsHostName == null || String.IsNullOrWhiteSpace(CSHostName = CacheObjCsHostName.ToString()))
            {
                EvDebugDM2Wrapper logger = LogUtil.getLogger();

                csClient db = new csClient(this);

                CSHostName = db.GetCSHostName();

               // Only a non-blank host name is cached. A blank result is returned but triggers
               // another database read next time.
               if (!String.IsNullOrWhiteSpace(CSHostName))
               {
                   CacheImpl.Add("CSHOSTNAME_FROM_CSDB", CSHostName, CacheImpl.CacheEntity.SubClient);
               }
            }
            return CSHostName;
        }

        public bool GetCSInfo(ref int commCellNumber, ref string csHostName)
        {
            // Not cached. Both values are filled by csClient through ref.
            return new csClient().GetCSInfo(ref commCellNumber, ref csHostName);
        }

        /// <summary>
        /// Method to return the commcell number for a given commcell id
        /// </summary>
        /// <param name="commCellId">the commcell id to lookup</param>
        /// <returns>the commcell number</returns>
        public int GetCommCellNumberById(int commCellId)
        {
            int CCN = 0;

            string key = String.Format("COMMCELL_NUMBER_FOR_CCID_{0}", commCellId);

            // A missing entry becomes the string "-1", so TryParse gives -1 and the database is
            // queried. A non-numeric entry fails TryParse and is queried as well. A cached 7 is
            // returned as 7.
            if (!int.TryParse((CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) ?? "-1").ToString(), out CCN) || CCN == -1)
            {
                csClient db = new csClient(this);
                CCN = db.GetCommCellNumberById(commCellId);

                // Only positive commcell numbers are cached. A 0 or negative answer is returned
                // uncached.
                if (CCN > 0)
                {
                    CacheImpl.Add(key, CCN, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetCommCellNumberById", 4, "Added CommCellNumber into Cache for id:[{0}] and value:[{1}]", commCellId, CCN);
                }
            }

            return CCN;
        }

        public DataTable GetVersionOfClient(int clientId)
        {
            csClient db = new csClient(this);
            // Not cached. It returns the version table that csClient builds for the client id.
            return db.GetSimpanaAndOsVersionOfClient(clientId);
        }
        /// <summary>
        /// Verifies if given user in the clientUserMapping table
        /// </summary>
        /// <param name="clientId">ClientId</param>
        /// <param name="userId">User Id</param>
        /// <returns>True if exists otherwise false</returns>
        public bool IsClientUserMappingExist(int clientId, int userId)
        {
            csClient db = new csClient(this);
            // Not cached. Each call asks csClient whether the client and user pair is present.
            return db.IsClientUserMappingExist(clientId, userId);
        }

        public bool IsPackageInstalled(int clientId, int simpackageId)
        {
            csClient db = new csClient(this);
            // Not cached. It returns csClient's answer for this client and package id pair.
            return db.IsPackageInstalled(clientId, simpackageId);
        }

        public string GetJobResultDirectory(int clientId)
        {
            csClient db = new csClient(this);
            // Not cached. It returns the directory string from csClient.
            return db.GetJobResultDirectory(clientId);
        }

        #region Subclient

        public int GetSubClientIDByGUID(string guid)
        {
            int subClientId = 0;
            // The GUID is placed in the key exactly as given, so two spellings of the same GUID
            // get separate cache entries.
            string key = String.Format("SUBCLIENT_ID_BY_GUID_{0}", guid);

            // Uses the same "-1" sentinel as GetCommCellNumberById. A missing or non-numeric
            // entry, or a cached -1, leads to a database read.
            if (!int.TryParse((CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) ?? "-1").ToString(), out subClientId) || subClientId == -1)
            {
                csClient db = new csClient(this);
                subClientId = db.GetSubClientIDByGUID(guid);

                // Only a positive id is cached. An unknown GUID returns 0 and is queried again on
                // each call.
                if (subClientId > 0)
                {
                    CacheImpl.Add(key, subClientId, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetSubClientIDByGUID", 4, "Added SubClient GUID into Cache For key guid as [{0}] and subclientid value as :[{1}]", guid, subClientId);
                }
            }

            return subClientId;
        }

        /// <summary>
        /// Method to retrieve SubClient Id To a corresponding SubClient Name
        /// </summary>
        /// <returns>the method returns SubClient Id</returns>
        public int GetSubClientIDByName(string subClientName)
        {
            int id = 0;

            // The subclient name is placed in the key as given, so any difference in case or
            // spacing creates a separate entry.
            string key = String.Format("SUBCLIENT_ID_BY_NAME_{0}", subClientName);

            // A missing entry becomes "-1", and that, or a value that does not parse, sends the
            // call to csClient.
            if (!int.TryParse((CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) ?? "-1").ToString(), out id) || id == -1)
            {
                csClient db = new csClient(this);
                id = db.GetSubClientIDByName(subClientName);

                if (id > 0)
                {
                    CacheImpl.Add(key, id, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetSubClientIDByName", 4, "Added SubClient into Cache For key subClientName as [{0}] and subclientid value as :[{1}]", subClientName, id);
                }
            }

            return id;
        }

        /// <summary>
        /// Method to retrieve SubClient Name To a SubClient Id
        /// </summary>
        /// <returns>the method returns SubClient Name</returns>
        public string GetSubClientNameById(int subClientId)
        {
            string subClientName = "";

            string key = String.Format("SUBCLIENT_NAME_BY_ID_{0}", subClientId);

            // Convert.ToString turns a null entry into an empty string, so a miss and a cached
            // empty name both lead to a database read.
            subClientName = Convert.ToString(CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient));

            if (string.IsNullOrEmpty(subClientName))
            {
                csClient db = new csClient(this);
                subClientName = db.GetSubClientNameById(subClientId);

                // A name is cached only when it is non-empty. A subclient that has no name is
                // therefore looked up in the database on every call.
                if (!string.IsNullOrEmpty(subClientName))
                {
                    CacheImpl.Add(key, subClientName, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetSubClientNameById", 4, "Added SubClient into Cache For key subClientId as [{0}] and subclientid value as :[{1}]", subClientId, subClientName);
                }
            }
            return subClientName;
        }

        /// <summary>
        /// Gets the subclient content
        /// </summary>
        /// <param name="subClientId">subClientId</param>
        /// <param name="type">backupset type(oracle/sql)</param>
        /// <returns>List of subclients</returns>
        public List<string> GetSubClientContentById(int subClientId, int type)
        {
            List<string> subClientContentList = null;

            // Both the subclient id and the backupset type are part of the key. For example, id 9
            // and type 2 give "SUBCLIENT_CONTENT_BY_ID_TYPE_9_2".
            string key = String.Format("SUBCLIENT_CONTENT_BY_ID_TYPE_{0}_{1}", subClientId, type);

            // The (List<string>) cast runs before the type test, so an entry of another type under
            // this key throws InvalidCastException here.
            object subClientContent = (List<string>)CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            if (subClientContent != null && subClientContent is List<string>)
            {
                subClientContentList = (List<string>)subClientContent;
            }
            else
            {
                csClient db = new csClient(this);
                subClientContentList = db.GetSubClientContentById(subClientId, type);
                // Only a non-empty content list is cached. An empty list is returned to the caller
                // and fetched again next time.
                if (subClientContentList.Count > 0)
                {
                    CacheImpl.Add(key, subClientContentList, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetSubClientContentById", 4, "Added SubClient into Cache For key subClientId as [{0}] and subclientid content", subClientId);
                }
            }
            return subClientContentList;
        }

        /// <summary>
        /// Method to retrieve SubClient GUID To a corresponding SubClient Id
        /// </summary>
        /// <returns>the method returns SubClient GUID</returns>
        public string GetSubClientGUIDByID(int subclientId)
        {
            string subClientGUID = string.Empty;

            string key = String.Format("SUBCLIENT_GUID_BY_ID_{0}", subclientId);

            // A missing entry becomes an empty string through "?? string.Empty", and an empty
            // string means the database is queried.
            subClientGUID = (CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(subClientGUID))
            {
                csClient db = new csClient(this);
                // The key prefix SUBCLIENT_GUID_BY_ID_ is the same one GetSubclientGUIDs uses. A
                // GUID cached by either method is therefore found by the other.
                subClientGUID = db.GetSubClientGUIDByID(subclientId);

                if (!string.IsNullOrEmpty(subClientGUID))
                {
                    CacheImpl.Add(key, subClientGUID, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetSubClientGUIDByID", 4, "Added SubClient ID into Cache For key as [{0}] and value as GUID :[{1}]", subclientId, subClientGUID);
                }
            }
            return subClientGUID;
        }


        /// <summary>
        /// Method to retrieve the Client GUID for a given SubClient Id
        /// </summary>
        /// <returns>the method returns Client GUID</returns>
        public string GetClientGUIDBySubClientId(int subclientId, int commCellNumber)
        {
            string clientGUID = string.Empty;

            // The commcell number is part of the key, so the same subclient id in two commcells
            // gets separate entries.
            string key = String.Format("CLIENT_GUID_BY_SUBCLIENT_{0}_{1}", subclientId , commCellNumber);

            clientGUID = (CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(clientGUID))
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetClientGUIDBySubClientId", 4, "Did not find client guid in cache. Attempting to fetch from database");
                var csClient = new csClient();
                // Only non-empty GUIDs are cached below. An empty answer is returned and queried
                // again on the next call.
                clientGUID = csClient.GetClientGuid(subclientId,commCellNumber);
                if (!string.IsNullOrEmpty(clientGUID))
                {
                    CacheImpl.Add(key, clientGUID, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetClientGUIDBySubClientId", 4, "Client GUID into Cache For key as [{0}] and value as GUID :[{1}]", key, clientGUID);
                }
            }
            return clientGUID;
        }

        public string GetClientGUID(int clientId)
        {
            string clientGUID = string.Empty;

            // Keyed by client id alone, unlike GetClientGUIDBySubClientId, which keys by subclient
            // and commcell.
            string key = String.Format("CLIENT_GUID_BY_ID_{0}", clientId);

            clientGUID = (CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(clientGUID))
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetClientGUID", 4, "Did not find client guid in cache. Attempting to fetch from database");
                csClient db = new csClient();
                clientGUID = db.GetClientGuid(clientId);
                if (!string.IsNullOrEmpty(clientGUID))
                {
                    CacheImpl.Add(key, clientGUID, CacheImpl.CacheEntity.SubClient);
                    LogUtil.getLogger().DebugLvl("dmClient::GetClientGUID", 4, "Client GUID into Cache For key as [{0}] and value as GUID :[{1}]", key, clientGUID);
                }
            }
            else
            {
                // Cache hits are logged only at level 20, so the high-volume path stays quiet at
                // normal log levels.
                LogUtil.getLogger().DebugLvl("dmClient::GetClientGUID", 20, "Client GUID found from Cache For key as [{0}] and value as :[{1}]", key, clientGUID);
            }

            return clientGUID;
        }

        /// <summary>
        /// <para>Gets the guid of current commcell for a given service commcell</para>
        /// </summary>
        /// <param name="clientId">service commcell id</param>
        /// <returns>guid of current commcell for the service commcell</returns>
        public string GetServiceCommcellGuid(int clientId)
        {
            csClient cs = new csClient();
            // Pass-through that is not cached. It returns the GUID string produced by csClient.
            return cs.GetServiceCommcellGuid(clientId);
        }

        /// <summary>
        /// <para>Gets commcell details for a given service commcell</para>
        /// </summary>
        /// <param name="clientId">service commcell id</param>
        /// <returns> commcell details for the service commcell</returns>
        public bool GetServiceCommcellProperties(int commcellId, ref string respXml, int commcellClientId = 0)
        {
            csClient cs = new csClient();
            // respXml is filled by csClient through ref. commcellClientId defaults to 0 when the
            // caller leaves it out.
            return cs.GetServiceCommcellProperties(commcellId, ref respXml, commcellClientId);
        }

        /// <summary>
        /// <para>Gets commcell webconsole url for a given service commcell</para>
        /// </summary>
        /// <param name="commcellId">service commcell id</param>
        /// <param name="webconsoleUrl">[out] commcell webconsole url</param>
        /// <returns> webconsole url for the service commcell</returns>
        public bool GetServiceCommcellWebConsoleURL(int commcellClientId, ref string webConsoleUrl)
        {
            csClient cs = new csClient();
            // webConsoleUrl receives the URL through ref, and the bool reports whether csClient
            // succeeded.
            return cs.GetServiceCommcellWebConsoleURL(commcellClientId, ref webConsoleUrl);
        }

        /// <summary>
        /// Get the destinationClient from DorneNia.
        /// DB method
        /// </summary>
        /// <param name="ClientID">ClientID</param>
        /// <return>true for success else false</return>
        public bool GetDestinationClient(ref int ClientID)
        {
            csClient db = new csClient(this);
            // ClientID is both input and output. csClient may replace it through ref with the
            // destination client's id.
            return db.GetDestinationClient(ref ClientID);
        }

        public bool GetAppTypeId(ref int ClientID, ref int AppTypeId)
        {
            csClient db = new csClient(this);
            // Delegates to csClient.GetAppType. Both ClientID and AppTypeId are passed by ref, and
            // csClient fills AppTypeId.
            return db.GetAppType(ref ClientID, ref AppTypeId);
        }

        public static string getTableAsString(DataTable table, string dummyTableName = "dummyTable", string dummyTypeName = "dummyType")
        {
            // The SqlParameter is never sent to a database. It only carries the TypeName and
            // ParameterName that dbBase.GetTableString uses when it renders the table as a string.
            SqlParameter parm = new SqlParameter();
            parm.TypeName = dummyTypeName;
            parm.ParameterName = dummyTableName;

            return dbBase.GetTableString(table, parm);
        }

        /// <summary>
        /// get the client property value from commcell owner
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public string getClientPropertyValue(int clientId, string propName)
        {
            csClient cs = new csClient();

            // Not cached. It returns the property value string straight from csClient.
            return cs.getClientProperty(clientId, propName);

        }

        public string getClientGroupPropertyValue(int clientgroupId, string propName)
        {
            csClient cs = new csClient();
            // Not cached. It is the client-group counterpart of getClientPropertyValue.
            return cs.getClientGroupProperty(clientgroupId, propName);
        }

        public String getClientTimeZoneName(int clientId)
        {
            // Reads the client property named "timezone" through a default csClient, without this
            // instance's entries.
            string timezone = (new csClient()).getClientProperty(clientId, "timezone");

            if (!string.IsNullOrWhiteSpace(timezone))
            {

                // Split always returns at least one element for a non-empty string, so the length
                // check below always passes and the last piece is returned. For example, "x:y"
                // gives "y", and a value with no colon is returned whole.
                string[] timezoneSplit = timezone.Split(":".ToCharArray());

                if (timezoneSplit != null && timezoneSplit.Length > 0)
                {

                    timezone = timezoneSplit[timezoneSplit.Length - 1];
                    return timezone;
                }
            }
            // Reached only when the property is null, empty or whitespace. An empty string then
            // means no time zone is set.
            return string.Empty;
        }

        public DataTable GetAllClientsAndSubClients()
        {
            // These five markers and the master table live in the default cache region, not in the
            // SubClient region that most other methods use.
            object clientCountObj = CacheImpl.Get("CLIENT_COUNT");
            object subClientCountObj = CacheImpl.Get("SUBCLIENT_COUNT");
            object clientIdMaxObj = CacheImpl.Get("CLIENT_ID_MAX");
            object subClientIdMaxObj = CacheImpl.Get("SUBCLIENT_ID_MAX");
            object userCredentialsChangeTimeObj = CacheImpl.Get("USER_CREDENTIALS_TIME_CHANGE");

            int clientCount = 0;
            int subClientCount = 0;
            int maxClientId = 0;
            int maxSubClientId = 0;
            long userCredChangeTime = 0;
            bool isCacheValid = false;
            DataTable subClientDataTable = null;

            // The markers are read only when all five exist. Otherwise every marker stays 0, and
            // the validity check below receives zeros.
            if (clientCountObj != null &&
                clientIdMaxObj != null &&
                subClientCountObj != null &&
                subClientIdMaxObj != null &&
                userCredentialsChangeTimeObj != null)
            {
                if (clientCountObj is Int32)
                {
                    clientCount = (Int32)clientCountObj;
                }

                if (subClientCountObj is Int32)
                {
                    subClientCount = (Int32)subClientCountObj;
                }

                if (clientIdMaxObj is Int32)
                {
                    maxClientId = (Int32)clientIdMaxObj;
                }

                if (subClientIdMaxObj is Int32)
                {
                    maxSubClientId = (Int32)subClientIdMaxObj;
                }



                // The time marker must be a boxed Int64. An int stored under this key fails the
                // "is Int64" test, so userCredChangeTime stays 0.
                if (userCredentialsChangeTimeObj is Int64)
                {
                    userCredChangeTime = (Int64)userCredentialsChangeTimeObj;
                }
            }

            // The markers go by ref, so csClient can compare them with the database and leave its
            // own values in them. Whatever it leaves is what gets cached below when the table is
            // rebuilt.
            isCacheValid = IsMasterClientSubClientCacheValid(ref clientCount, ref maxClientId,
                                                             ref subClientCount, ref maxSubClientId,
                                                             ref userCredChangeTime);


            if (isCacheValid)
            {
                // Even when the markers say the cache is current, a missing or wrongly typed table
                // forces a rebuild.
                object subClientDataTableObj = CacheImpl.Get("MASTER_CLIENT_SUBCLIENT_COMMCELL_DATATABLE");

                if (subClientDataTableObj != null && subClientDataTableObj is DataTable)
                {
                    LogUtil.getLogger().DebugLvl("dmClient::GetAllClientsAndSubClients", 4, "Got MasterClientSubClientCommCell association DataTable from cache");
                    subClientDataTable = (DataTable)subClientDataTableObj;
                }
                else
                {
                    isCacheValid = false;
                }
            }

            if (isCacheValid == false)
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetAllClientsAndSubClients", 2, "MasterClientSubClientCommCell cache not valid/available. Going to call CS db to construct it");

                csClient cs = new csClient();

                subClientDataTable = cs.GetAllClientsAndSubClients();

                // The markers and the table are cached only if every marker is positive and the
                // table has rows. Otherwise the table is returned uncached, and the next call
                // rebuilds it again.
                if (clientCount > 0 && maxClientId > 0 && subClientCount > 0 &&
                    maxSubClientId > 0 && userCredChangeTime > 0 && subClientDataTable != null &&
                    subClientDataTable.Rows.Count > 0)
                {
                    CacheImpl.Add("CLIENT_COUNT", clientCount);
                    CacheImpl.Add("CLIENT_ID_MAX", maxClientId);
                    CacheImpl.Add("SUBCLIENT_COUNT", subClientCount);
                    CacheImpl.Add("SUBCLIENT_ID_MAX", maxSubClientId);
                    CacheImpl.Add("USER_CREDENTIALS_TIME_CHANGE", userCredChangeTime);
                    CacheImpl.Add("MASTER_CLIENT_SUBCLIENT_COMMCELL_DATATABLE", subClientDataTable);
                }
            }

            return subClientDataTable;
        }

        private bool IsMasterClientSubClientCacheValid(ref int clientCount, ref int maxClientID, ref int subClientCount, ref int maxSubClientID, ref long userCredChangeTime)
        {
            csClient cs = new csClient();

            // Private wrapper that forwards all five ref markers to csClient unchanged.
            return cs.IsMasterClientSubClientCacheValid(ref clientCount, ref maxClientID, ref subClientCount, ref maxSubClientID, ref userCredChangeTime);
        }

        public DataRow GetPreviewSecFieldsFromSubClientID(string subClientID)
        {
            DataRow ret = null;
            // The key prefix "Security_Fields_For_SubClient_" is shared with
            // GetPreviewSecFieldsForSubClient. A row cached there under the same id string is
            // returned here, and the other way round.
            string key = String.Format("Security_Fields_For_SubClient_{0}", subClientID);

            object SecurityFieldsIsSubclientAssociated = CacheImpl.Get(key, CacheImpl.CacheEntity.PrevSecFields);

            // Cached in the PrevSecFields region. Only a DataRow under the key counts as a hit.
            if (SecurityFieldsIsSubclientAssociated != null && SecurityFieldsIsSubclientAssociated is DataRow)
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 4,
                                             "Got security fields for preview for subclientID:[{0}] from cache",
                                             subClientID);

                ret = (DataRow)SecurityFieldsIsSubclientAssociated;
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 4,
                                             "Could not find security fields for preview for subclientID:[{0}] in cache. Going to call CS db to retrieve them.",
                                             subClientID);

                csClient cs = new csClient();
                ret = cs.GetPreviewSecFieldsFromSubClientID(subClientID);

                // A null row is not cached, so an unknown subclient id leads to a database call
                // every time.
                if (ret != null)
                {
                    CacheImpl.Add(key, ret, CacheImpl.CacheEntity.PrevSecFields);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 1,
                                                 "Could not find security fields for preview for subclientID:[{0}] in DB",
                                                 subClientID);
                }
            }

            return ret;
        }

        public SubClientEntity getSubClientDetails(int subClientId, out int commCellNumber)
        {
            // commCellNumber is set to 0 first, so it has a defined value even when no row is
            // found and null is returned.
            commCellNumber = 0;
            SubClientEntity entity = null;
            // Looks up by id only, passing an empty GUID, so the shared preview security-field
            // cache is used.
            var backupsetIdDetail = GetPreviewSecFieldsForSubClient(subClientId, string.Empty);
            if (backupsetIdDetail != null)
            {

                // The direct (int) casts unbox each cell and throw InvalidCastException if a cell
                // is DBNull or holds another numeric type. The GUID goes through Convert.ToString,
                // which maps DBNull to an empty string.
                entity = new SubClientEntity
                {
                    subclientId = subClientId,
                    backupsetId = (int)backupsetIdDetail[dmClient.Columns.r_bkpSetId.ToString()],
                    applicationId = (int)backupsetIdDetail[dmClient.Columns.r_appTypeId.ToString()],
                    clientId = (int)backupsetIdDetail[dmClient.Columns.r_clientId.ToString()],
                    commCellId = (int)backupsetIdDetail[dmClient.Columns.r_commcellId.ToString()],
                    subclientGUID = Convert.ToString(backupsetIdDetail[dmClient.Columns.r_guid.ToString()]),
                    instanceId = (int)backupsetIdDetail[dmClient.Columns.r_instance.ToString()],
                };
                commCellNumber = backupsetIdDetail.Field<int>(dmClient.Columns.r_commCellNumber.ToString());
            }
            return entity;
        }

        public DataRow GetPreviewSecFieldsForSubClient(int subClientId, string subClientGUID, int cloudId = 0)
        {
            DataRow ret = null;

            // At least one identifier is required. With id 0 or less and a null or empty GUID, the
            // method logs and returns null without touching the cache or the database.
            if (string.IsNullOrEmpty(subClientGUID) && subClientId <= 0) // either of both should be specified
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 1, "Both subclientId and subClientGUID are not specified. Cannot get subclient details frm DB");
                return null;
            }

            // The id wins when both are given. For example, id 0 with GUID "G" gives the key
            // "Security_Fields_For_SubClient_G", while id 5 gives
            // "Security_Fields_For_SubClient_5" whatever the GUID.
            string subClient = subClientId > 0 ? subClientId.ToString() : subClientGUID;
            string key = String.Format("Security_Fields_For_SubClient_{0}", subClient);

            object SecurityFieldsIsSubclientAssociated = CacheImpl.Get(key, CacheImpl.CacheEntity.PrevSecFields);
            if (SecurityFieldsIsSubclientAssociated != null && SecurityFieldsIsSubclientAssociated is DataRow)
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 4,
                                             "Got security fields for preview for subclient:[{0}] from cache",
                                             subClient);

                ret = (DataRow)SecurityFieldsIsSubclientAssociated;
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 4,
                                             "Could not find security fields for preview for subclient:[{0}] in cache. Going to call CS db to retrieve them.",
                                             subClient);
                csClient cs = new csClient();
                // cloudId goes to the query but is not in the cache key. A row cached for an id is
                // returned for any cloudId later.
                ret = cs.GetPreviewSecFieldsForSubClient(subClientId, subClientGUID, cloudId);

                if (ret != null)
                {
                    // The GUID and the id are read back from the row itself so the row can be
                    // cached under both keys. A later lookup by either identifier then hits, even
                    // if the caller gave only one.
                    subClientGUID = Convert.ToString(ret[dmClient.Columns.r_guid.ToString()]);
                    subClientId = Convert.ToInt32(ret[dmClient.Columns.r_subClientId.ToString()]);

                    CacheImpl.Add(String.Format("Security_Fields_For_SubClient_{0}", subClientGUID), ret, CacheImpl.CacheEntity.PrevSecFields);
                    CacheImpl.Add(String.Format("Security_Fields_For_SubClient_{0}", subClientId), ret, CacheImpl.CacheEntity.PrevSecFields);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmClient::GetPreviewSecFieldsFromSubClientID", 1,
                                                 "Could not find security fields for preview for subclient:[{0}] in DB",
                                                 subClient);
                }

            }

            return ret;
        }

        public long GetSubClientPruneDetails(List<int> subClientIDs, string userGuid)
        {
            // The lookup uses the fixed name with userGuid as the second argument. The subclient
            // list plays no part in it, so the first list seen for a user decides the value
            // returned for that user's later calls.
            object pruneDataObjectDuration = CacheImpl.Get("STUB_RETENTION_DAYS_FOR_USER", userGuid);

            long retVal;

            // A hit requires a boxed Int64. csClient's long result stored below boxes as Int64, so
            // values written by this method pass the check.
            if (pruneDataObjectDuration != null && pruneDataObjectDuration is Int64)
            {
                retVal = (Int64)pruneDataObjectDuration;
                LogUtil.getLogger().DebugLvl("dmClient::GetSubClientPruneDetails", 4,
                                             "Got stub retention days:[{0}] for user:[{1}] from cache",
                                             retVal, userGuid);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetSubClientPruneDetails", 4,
                                            "Could not find stub retention days for user:[{0}] in cache. Going to make CS fb call",
                                            userGuid);


                csClient cs = new csClient();
                // The value is cached unconditionally, including 0 or any other value csClient
                // returns, under the same name and userGuid pair used in the lookup.
                retVal = cs.GetSubClientPruneDetails(subClientIDs);
                CacheImpl.AddToCustomEntity("STUB_RETENTION_DAYS_FOR_USER", retVal, userGuid);
            }

            return retVal;
        }
        #endregion

        #region IM WS methods
        public List<CVGalaxySecurityClient> GetVSAFilteredClients(List<int> clientIdList)
        {
            List<CVGalaxySecurityClient> clientList = null;
            // A null or empty id list returns null without a query. A table with no rows returns
            // an empty list instead.
            if (clientIdList != null && clientIdList.Count > 0)
            {
                DataTable galaxyClients = new csClient().GetVSAFilteredClients(clientIdList);
                if (galaxyClients != null && galaxyClients.Rows != null)
                {
                    clientList = new List<CVGalaxySecurityClient>();
                    foreach (DataRow dr in galaxyClients.Rows)
                    {
                        // Only the "clientId" column is copied, and every other field of
                        // CVGalaxySecurityClient keeps its default.
                        clientList.Add(new CVGalaxySecurityClient
                        {
                            clientId = Convert.ToInt32(dr["clientId"])
                        });
                    }
                }
            }
            return clientList;
        }

        public EdgeSystemDriveTypes GetObjectStoreType(int subClientId)
        {
            object objValue = CacheImpl.Get("OBJECT_STORE_TYPE_FOR_SUBCLIENT_ID", subClientId.ToString());

            // NTFS is the result only on a cache hit that fails the type test. On a miss the value
            // from csClient replaces it.
            EdgeSystemDriveTypes edgeObjectStoreType = EdgeSystemDriveTypes.NTFS;

            if (objValue != null && objValue is EdgeSystemDriveTypes)
            {
                edgeObjectStoreType = (EdgeSystemDriveTypes)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetObjectStoreType", 4,
                                             "Object store type:[{0}] for subclient Id:[{1}] from cache",
                                             edgeObjectStoreType, subClientId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetObjectStoreType", 4,
                                             "Could not find Object store type for subclient:[{0}] in cache. Going to make CS db call",
                                             subClientId);

                csClient cs = new csClient();
                edgeObjectStoreType = cs.GetObjectStoreType(subClientId);
                // The type is cached unconditionally under the subclient id string, in the same
                // name and key pair that the lookup above reads.
                CacheImpl.AddToCustomEntity("OBJECT_STORE_TYPE_FOR_SUBCLIENT_ID", edgeObjectStoreType, subClientId.ToString());
            }

            return edgeObjectStoreType;
        }

        public IndexingClientType GetIndexingClientType(int subClientId)
        {
            object objValue = CacheImpl.Get("INDEXING_CLIENT_TYPE_FOR_SUBCLIENT_ID", subClientId.ToString());

            IndexingClientType indexingType;

            if (objValue != null && objValue is IndexingClientType)
            {
                indexingType = (IndexingClientType)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetIndexingClientType", 4,
                                             "Indexing client type:[{0}] for subclient Id:[{1}] from cache",
                                             indexingType, subClientId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetIndexingClientType", 4,
                                             "Could not find Indexing client  type for subclient:[{0}] in cache. Going to make CS db call",
                                             subClientId);

                csClient cs = new csClient();
                indexingType = cs.GetIndexingClientType(subClientId);
                // Cached unconditionally, so every result, including a default enum value, is
                // reused on later calls.
                CacheImpl.AddToCustomEntity("INDEXING_CLIENT_TYPE_FOR_SUBCLIENT_ID", indexingType, subClientId.ToString());
            }

            return indexingType;
        }

        public string GetDelimiter(int subClientId)
        {
            // Must run before the cache read below. It loads the delimiter, case sensitivity,
            // bulk-delete threshold and VM details together when any of them is missing.
            FetchObjectStoreDetails(subClientId);

            object objValue = CacheImpl.Get("DELIMITER_FOR_SUBCLIENT", subClientId.ToString());

            // The backslash default applies when the cached entry is absent or not a string, for
            // example when csClient returned a null delimiter.
            string delimiter = "\\";

            if (objValue != null && objValue is string)
            {
                delimiter = (string)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetDelimiter", 4,
                                             "Delimiter:[{0}] for subclient:[{1}] from cache",
                                             delimiter, subClientId);

            }

            return delimiter;
        }

        public CommcellProfileResp PerformGetCommCellProfileData(GetCommcellProfileReq request)
        {
            // The log source names dmCloud rather than dmClient, so entries from this method
            // appear under that name in the logs.
            string logSource = "dmCloud::PerformGetCommCellProfileData";
            CommcellProfileResp commCellProfile = null;
            
            try
            {
                csClient csClient = new csClient();
                string commCellProfileXml = csClient.PerformGetCommCellProfileData(request);

                // A blank XML string leaves the result null. Otherwise the XML is parsed into a
                // new CommcellProfileResp.
                if (!string.IsNullOrWhiteSpace(commCellProfileXml))
                {
                    commCellProfile = new CommcellProfileResp();
                    XMLHelper.ReadXml(commCellProfileXml, commCellProfile);
                }
                else {
                    LogUtil.getLogger().DebugLvl(logSource, 4, "Database operation returned no rows.");
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(logSource, e);
            }

            return commCellProfile;
        }

        public bool GetCaseSensitivity(int subClientId)
        {
            // Fills the shared object-store entries first. The read below then finds the flag
            // unless the fetch failed to provide one.
            FetchObjectStoreDetails(subClientId);

            object objValue = CacheImpl.Get("CASE_SENSITIVITY_FOR_SUBCLIENT", subClientId.ToString());

            bool isCaseSensitive = false;

            if (objValue != null && objValue is bool)
            {
                isCaseSensitive = (bool)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetCaseSensitivity", 4,
                                             "Case sensitivity:[{0}] for subclient:[{1}] from cache",
                                             isCaseSensitive, subClientId);
            }

            return isCaseSensitive;
        }

        public VMDetails GetVMDetails(int subClientId)
        {
            // FetchObjectStoreDetails stores VM details only when they are non-null. For a
            // subclient without them, this entry stays missing, and every call of any of the four
            // object-store getters triggers a new database fetch.
            FetchObjectStoreDetails(subClientId);

            object objValue = CacheImpl.Get("VM_DETAILS_FOR_SUBCLIENT", subClientId.ToString());

            VMDetails vmDetails = null;

            if (objValue != null && objValue is VMDetails)
            {
                vmDetails = (VMDetails)objValue;
            }

            return vmDetails;
        }

        public int GetBulkDeleteThreshold(int subClientId)
        {
            // Loads all four object-store entries when any is missing. A threshold that is absent
            // or not an int gives 0.
            FetchObjectStoreDetails(subClientId);

            object objValue = CacheImpl.Get("EDGE_BULK_DELETE_THRESHOLD", subClientId.ToString());

            int bulkDeleteThreshold = 0;

            if (objValue != null && objValue is int)
            {
                bulkDeleteThreshold = (int)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetBulkDeleteThreshold", 4,
                                             "Bulk Delete Threshold:[{0}] for subclient:[{1}] from cache",
                                             bulkDeleteThreshold, subClientId);

            }

            return bulkDeleteThreshold;
        }

        public bool GetEnablePermissionCheck(int subClientId)
        {
            bool enablePermissionCheck = false;
            // This flag is cached on its own and does not go through FetchObjectStoreDetails.
            object objValue = CacheImpl.Get("PERMISSION_CHECK_ENABLED_FOR_CLIENT", subClientId.ToString());

            if (objValue != null && objValue is bool)
            {
                enablePermissionCheck = System.Convert.ToBoolean(objValue);

                LogUtil.getLogger().DebugLvl("dmClient::GetEnablePermissionCheck", 4,
                                             "IsPermissionCheckEnabled:[{0}] for subclient:[{1}] from cache",
                                             (bool)objValue, subClientId);
            }
            else
            {
                // Calls csClient directly instead of GetObjectStoreType, so the cached store type
                // is not consulted and not refreshed here.
                var objectStoreType = (new csClient()).GetObjectStoreType(subClientId);

                // Permission checks are on only for the NTFS and FILE_SYSTEM store types. Every
                // other type leaves the flag false.
                if (objectStoreType == EdgeSystemDriveTypes.NTFS || objectStoreType == EdgeSystemDriveTypes.FILE_SYSTEM)
                {
                    enablePermissionCheck = true;
                }
                // Both true and false are cached under the subclient id string, so the store type
                // is queried once per subclient while the entry lives.
                CacheImpl.AddToCustomEntity("PERMISSION_CHECK_ENABLED_FOR_CLIENT", enablePermissionCheck, subClientId.ToString());
            }

            return enablePermissionCheck;
        }

        private void FetchObjectStoreDetails(int subClientId)
        {
            // All four entries are read first, because one missing entry is enough to refresh the
            // whole set.
            object csistype = CacheImpl.Get("DELIMITER_FOR_SUBCLIENT", subClientId.ToString());
            object sensitivetype = CacheImpl.Get("CASE_SENSITIVITY_FOR_SUBCLIENT", subClientId.ToString());
            object bulkDeleteType = CacheImpl.Get("EDGE_BULK_DELETE_THRESHOLD", subClientId.ToString());
            object vmInstanceType = CacheImpl.Get("VM_DETAILS_FOR_SUBCLIENT", subClientId.ToString());

            // If any entry is missing, one database call returns all the values in an
            // ObjectStoreDetails, and each one is written back.
            if (csistype == null || sensitivetype == null || bulkDeleteType == null || vmInstanceType == null)
            {
                LogUtil.getLogger().DebugLvl("dmClient::FetchObjectStoreDetails", 4,
                                             "Could not find CaseSensitivity/Delimiter/BulkDeleteThreshold/PermissionCheckEnabled for subclient:[{0}] in cache. Going to make CS db call",
                                             subClientId);

                csClient cs = new csClient();

                ObjectStoreDetails details = new ObjectStoreDetails();
                // details is filled by csClient through ref. If csClient leaves a field at its
                // default, that default is cached below.
                cs.GetObjectStoreDetails(subClientId, ref details);

                CacheImpl.AddToCustomEntity("CASE_SENSITIVITY_FOR_SUBCLIENT", details.isCaseSensitive, subClientId.ToString());
                CacheImpl.AddToCustomEntity("DELIMITER_FOR_SUBCLIENT", details.delimiter, subClientId.ToString());
                CacheImpl.AddToCustomEntity("EDGE_BULK_DELETE_THRESHOLD", details.bulkDeletedhreshold, subClientId.ToString());
                
                // VM details are cached only when present, unlike the other three values, which
                // are cached whatever csClient returned.
                if(details.vmDetails != null)
                {
                    CacheImpl.AddToCustomEntity("VM_DETAILS_FOR_SUBCLIENT", details.vmDetails, subClientId.ToString());
                }
            }
        }
        #endregion

        #region Edge

        public int GetEdgeDriveSubClient(int userId)
        {
            // Cached by user id string. Any value returned from the database, including 0, is
            // stored below and reused.
            object objValue = CacheImpl.Get("EDGE_SUBCLIENT_ID_FOR_USER_ID", userId.ToString());
            int subClientId = 0;

            if (objValue != null && objValue is int)
            {
                subClientId = (int)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetEdgeDriveSubClient", 4,
                                             "Subclient Id:[{0}] for user Id:[{1}] from cache",
                                             subClientId, userId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetEdgeDriveSubClient", 4,
                                             "Could not find Subclient ID for user:[{0}] in cache. Going to make CS db call",
                                             userId);

                csClient cs = new csClient();

                subClientId = cs.GetEdgeDriveSubClient(userId);
                // Stored with no validity check, so a user without an edge drive subclient is
                // remembered with whatever value csClient returned.
                CacheImpl.AddToCustomEntity("EDGE_SUBCLIENT_ID_FOR_USER_ID", subClientId, userId.ToString());
            }

            return subClientId;
        }

        public int GetSyncWebFolderIdFromSubClient(int subclientId)
        {
            // The lookup and the store below pass the same name string and subclient id string, so
            // they refer to the same entry.
            object objValue = CacheImpl.Get("SYNC_WEB_FOLDER_ID_FOR_SUBCLIENT_{0}", subclientId.ToString());
            int syncWebFolderId = 0;

            if (objValue != null && objValue is int)
            {
                syncWebFolderId = (int)objValue;

                LogUtil.getLogger().DebugLvl("dmClient::GetSyncWebFolderIdFromSubClient", 4,
                                             "SyncWebFolderId[{0}] for subclientId[{1}] from cache",
                                             syncWebFolderId, subclientId);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("dmClient::GetSyncWebFolderIdFromSubClient", 4,
                                             "Could not find SyncWebFolderId for subclientId:[{0}] in cache. Going to make CS db call",
                                             subclientId);

                csClient cs = new csClient();

                syncWebFolderId = cs.GetSyncWebFolderIdFromSubClient(subclientId);
                // Any folder id, including 0, is cached, so a subclient with no folder is not
                // queried again while the entry lives.
                CacheImpl.AddToCustomEntity("SYNC_WEB_FOLDER_ID_FOR_SUBCLIENT_{0}", syncWebFolderId, subclientId.ToString());
            }

            return syncWebFolderId;
        }

        #endregion

        public bool IsHealthCareObjectStore(int subclientId)
        {
            // One entry per subclient, for example "IS_HEALTH_CARE_OBJECT_STORE_4" for subclient
            // 4.
            string key = string.Format("IS_HEALTH_CARE_OBJECT_STORE_{0}", subclientId);
            object objValue = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            bool isHealthCareObjectStore = false;
            if (objValue != null && objValue is bool)
            {
                isHealthCareObjectStore = (bool)objValue;
                LogUtil.getLogger().DebugLvl("dmClient::IsHealthCareObjectStore", 5, "Found value in cache, Return value: {0}", isHealthCareObjectStore);
            }
            else
            {
                csClient cs = new csClient();
                isHealthCareObjectStore = cs.IsHealthCareObjectStore(subclientId);
                // Both true and false are cached. After the first call the answer comes from the
                // cache until the entry is dropped.
                CacheImpl.Add(key, isHealthCareObjectStore, CacheImpl.CacheEntity.SubClient);
            }
            return isHealthCareObjectStore;
        }

        

        #region Exchange

        public GenericEntity getUserMailBoxSubClientInfo(string newExhangeFormatUserGuid)
        {
            csClient db = new csClient();
            // Not cached. The GUID string is passed to csClient as given.
            return db.getUserMailBoxSubClientInfo(newExhangeFormatUserGuid);
        }

        /// <summary>
        /// Looks up CS DB for BackupsetGuids for given subclients
        /// </summary>
        /// <param name="subclients">SubclientIds to lookup for</param>
        /// <returns>Subclient id to backupset guid mapping</returns>
        public Dictionary<int, string> GetBackupSetGUIDs(List<int> subclients)
        {
            // Works in two passes: cached GUIDs go straight into the result, and the remaining ids
            // are fetched in a single query. For example, with [1,2,3] and 1 cached, only [2,3]
            // are queried, and if the database returns just 2, the result holds 1 and 2.
            Dictionary<int, string> subclientToBackupSet = new Dictionary<int, string>();
            List<int> idsToFetch = new List<int>();

            subclients.ForEach(id =>
            {
                // The key has the form "Subclient_{id}_BackupsetGUID". A missing entry or one that
                // converts to an empty string counts as uncached.
                object backupsetGuid = CacheImpl.Get(string.Format("Subclient_{0}_BackupsetGUID", id), CacheImpl.CacheEntity.SubClient);
                if(backupsetGuid == null || string.IsNullOrEmpty(backupsetGuid.ToString()))
                    idsToFetch.Add(id);
                else
                    subclientToBackupSet[id] = backupsetGuid.ToString();
            });

            if (idsToFetch.Count > 0)
            {
                csClient db = new csClient();
                DataTable data = db.GetBackupSetGUIDs(idsToFetch);

                if (data != null && data.Rows.Count > 0)
                {
                    foreach (DataRow row in data.Rows)
                    {
                        int subclientId = row.Field<int>(dmClient.Columns.r_subClientId.ToString());
                        string backupSetGUID = Convert.ToString(row[dmClient.Columns.r_guid.ToString()]);
                        // Assigning through the indexer lets a repeated subclient id overwrite the
                        // earlier entry instead of throwing. Ids the database does not return are
                        // left out of the result and are not cached.
                        subclientToBackupSet[subclientId] = backupSetGUID;
                        CacheImpl.Add(string.Format("Subclient_{0}_BackupsetGUID", subclientId), backupSetGUID, CacheImpl.CacheEntity.SubClient);
                    }
                }
            }
            return subclientToBackupSet;
        }

        /// <summary>
        /// Looks up CS DB for SubclientGuids for given subclients
        /// </summary>
        /// <param name="subclients">SubclientIds to lookup for</param>
        /// <returns>Subclient id to subclientGuid mapping</returns>
        public Dictionary<int, string> GetSubclientGUIDs(List<int> subclients)
        {
            Dictionary<int, string> subclientIdToSubclientGuid = new Dictionary<int, string>();
            List<int> idsToFetch = new List<int>();

            subclients.ForEach(id =>
            {
                // Uses the same key as GetSubClientGUIDByID, so entries written by either method
                // serve both.
                object subclientGuid = CacheImpl.Get(string.Format("SUBCLIENT_GUID_BY_ID_{0}", id), CacheImpl.CacheEntity.SubClient);
                if (subclientGuid == null || string.IsNullOrEmpty(subclientGuid.ToString()))
                    idsToFetch.Add(id);
                else
                    subclientIdToSubclientGuid[id] = subclientGuid.ToString();
            });

            if (idsToFetch.Count > 0)
            {
                csClient db = new csClient();
                DataTable data = db.GetSubclientGUIDs(idsToFetch);

                if (data != null && data.Rows.Count > 0)
                {
                    foreach (DataRow row in data.Rows)
                    {
                        int subclientId = row.Field<int>(dmClient.Columns.r_subClientId.ToString());
                        string subclientGUID = Convert.ToString(row[dmClient.Columns.r_guid.ToString()]);
                        // Each returned GUID is added to the result and cached. Ids missing from
                        // the query result are simply absent from the dictionary.
                        subclientIdToSubclientGuid[subclientId] = subclientGUID;
                        CacheImpl.Add(string.Format("SUBCLIENT_GUID_BY_ID_{0}", subclientId), subclientGUID, CacheImpl.CacheEntity.SubClient);
                    }
                }
            }
            return subclientIdToSubclientGuid;
        }

        /// <summary>
        /// Gets instance Id for subclient from CS
        /// </summary>
        /// <param name="subclientId">subclient id</param>
        /// <returns>instance id</returns>
        public int GetInstanceIdForSubclient(int subclientId)
        {
            // Rejects ids of 0 or less with a plain Exception before any database work.
            if (subclientId <= 0)
                throw new Exception("Invalid subclient id");

            csClient db = new csClient();
            return db.GetInstanceIdForSubclient(subclientId);
        }

        /// <summary>
        /// Get subclient ids for given apptype
        /// </summary>
        /// <param name="appTypeId"></param>
        /// <returns></returns>
        public List<int> GetSubclientIds(int appTypeId)
        {
            csClient db = new csClient();
            // Delegates to csClient.GetAppIdsForType. Not cached.
            return db.GetAppIdsForType(appTypeId);
        }

        #endregion

        /// <summary>
        /// Method to set client properties in DorneNia database
        /// </summary>
        /// <param name="clientId">ID of the client</param>
        /// <param name="propertyName">Name of the client property to set</param>
        /// <param name="value">Value of the property</param>
        /// <returns>True on success</returns>
        public bool SetClientProperty(int clientId, string propertyName, string value)
        {
            csClient dbObj = new csClient();

            // Writes the property through csClient and returns its success flag. No cache entry
            // here depends on client properties.
            return dbObj.SetClientProperty(clientId, propertyName, value);
        }

        /// <summary>
        /// Method to set client group properties in DorneNia database
        /// </summary>
        /// <param name="clientGroupId">ID of the client group</param>
        /// <param name="propertyName">Name of the client group property to set</param>
        /// <param name="value">Value of the property</param>
        /// <returns>True on success</returns>
        public bool SetClientGroupProperty(int clientGroupId, string propertyName, string value)
        {
            csClient dbObj = new csClient();

            // Writes the group property through csClient, with no cache involvement.
            return dbObj.SetClientGroupProperty(clientGroupId, propertyName, value);
        }

        /// <summary>
        /// Method to get all commcell web servers
        /// </summary>
        /// <returns>DataTable containing all commcell web server URLs</returns>
        public DataTable GetCommCellWebServerUrls()
        {
            csClient dbObj = new csClient();
            // Not cached. It returns the table of web server URLs as csClient produces it.
            return dbObj.GetCommCellWebServerUrls();
        }

        /// <summary>
        /// Gets the mailbox type of given user if the user has a virtual exchange mailbox subclient
        /// </summary>
        /// <param name="userGuid">userguid of the user</param>
        /// <returns>MAILBOX if the user has virtual exchange mailbox subclient, N/A if not</returns>
        public SearchProviderSubType GetVirtualExchangeMailBoxType(string userGuid)
        {
            SearchProviderSubType userMBoxType = SearchProviderSubType.NA;
            // Uses a new dmClient instead of this. The answer depends only on whether the user has
            // at least one MAILBOX subclient: a non-empty list gives MAILBOX, and none gives NA.
            var subclientList = new dmClient().GetVirtualExchangeSubClientsForUser(userGuid, SearchProviderSubType.MAILBOX);

            if (subclientList == null || subclientList.Count == 0)
            {
                LogUtil.getLogger().DebugLvl("dmClient:GetVirtualExchangeMailBoxType", 2, "No virtual exchange mailbox subclient found for user [{0}].", userGuid);
            }
            else
            {
                userMBoxType = SearchProviderSubType.MAILBOX;
            }

            LogUtil.getLogger().DebugLvl("dmClient:GetVirtualExchangeMailBoxType", 4, "User [{0}] mailBox type is {1}.", userGuid, userMBoxType);

            return userMBoxType;
        }

        /// <summary>
        /// This property is of HashSet<int> type which contains Journal/EML
        /// HashSet is thread-safe and used for membership check for each query/operation
        /// is being done on Exchange data. This property also acts as cache which is cleared
        /// in cache expiration intervals
        /// </summary>
        public static HashSet<int> JournalV2SubClients { get { return GetV2JournalSubClients(); } }

        /// <summary>
        /// Serves the JournalV2SubClients property. It returns the cached set when present and
        /// otherwise refills it under journalV2SubClientsFetchLock.
        /// </summary>
        private static HashSet<int> GetV2JournalSubClients()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            HashSet<int> journalV2subClients = CacheImpl.Get("VirtualExchangeJournalSubClients", CacheImpl.CacheEntity.SubClient) as HashSet<int>;
            if (journalV2subClients == null)
            {
                logger.DebugLvl("dmClient:GetV2JournalSubClients", 1, "INFO: Sub client list not present in cache. Going to fetch from database.");

                // Taking this when the sub clients are not present in the cache
                lock (journalV2SubClientsFetchLock)
                {
                    // when there are multiple thread trying to execute/check for some entry
                    // then we need to recheck whether once the lock is taken there is no worry about
                    // overwriting some other thread adding the already fetched entries and further hit the database
                    // again
                    journalV2subClients = CacheImpl.Get("VirtualExchangeJournalSubClients", CacheImpl.CacheEntity.SubClient) as HashSet<int>;
                    if (journalV2subClients == null)
                    {
                        journalV2subClients = new csClient().GetV2JournalSubClients();
                        // The set is stored with the expiry arguments 1800 and 0. A later call
                        // after the entry is dropped repeats the locked fetch.
                        CacheImpl.AddWithExpiry("VirtualExchangeJournalSubClients", journalV2subClients, CacheImpl.CacheEntity.SubClient, 1800, 0);
                        logger.DebugLvl("dmClient:GetV2JournalSubClients", 2, String.Format("Populated # {0} journal v2 sub client entries into cache", journalV2subClients?.Count));
                    }
                }
            }
            // The null-conditional Count lets the log line run even when csClient returned null.
            // In that case the count prints as empty.
            logger.DebugLvl("dmClient:GetV2JournalSubClients", 5, string.Format("Number of journal v2 sub client entries found: {0}", journalV2subClients?.Count));
            return journalV2subClients;
        }

        /// <summary>
        /// Method to get the migrated sublicent id list of the source client from CS DB if not found in cache.
        /// </summary>
        /// <param name="appGuid"></param>
        /// <returns></returns>
        public List<int> GetMigratedSubclientID(string appGuid)
        {
            List<int> subclients = new List<int>();
            // One entry per application GUID. The list is cached even when empty, so "not
            // migrated" is remembered as well.
            string key = string.Format("SubclientMigratedToVirtualExchange_{0}", appGuid);
            object objVirtualSubClients = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            if (objVirtualSubClients != null)
            {
                // The direct cast expects a List<int> under this key. Any other type stored there
                // would throw InvalidCastException.
                subclients = (List<int>)objVirtualSubClients;
            }
            else
            {
                csClient db = new csClient();
                DataTable dt = db.GetMigratedSubclientID(appGuid);
                if (dt != null
                    && dt.Rows != null
                    && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Reads the "componentNameId" column of each row. Field<int> throws if a
                        // cell is DBNull.
                        subclients.Add(dr.Field<int>("componentNameId"));
                    }
                }
                CacheImpl.Add(key, subclients, CacheImpl.CacheEntity.SubClient);
                if (subclients.Count > 0)
                {
                    LogUtil.getLogger().DebugLvl("dmClient:GetMigratedSubclientID", 4, "Virtual agent subclientids returned {0}", subclients.ToString());
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmClient:GetMigratedSubclientID", 4, "Subclient {0} is not migrated to Exchange virtual Agent", appGuid);
                }
            }
            return subclients;
        }

        /// <summary>
        /// Gets the OfflineMailbox type of given subclientid
        /// </summary>
        /// <param name="subclientId"></param>
        /// <returns>true if subclient is exchange EML or Journal Type, false if Exchange Mailbox</returns>
        public bool IsJournalOrEml(int subclientId)
        {
            // IsJournal already covers global journal subclients and journal mailboxes. Only when
            // it says no is the mailbox type checked again for EML.
            bool isJournal = IsJournal(subclientId);

            if (!isJournal)
            {
                // This calls the int overload of GetVirtualExchangeMailBoxType, which caches its
                // answer, so repeating the lookup after IsJournal costs no second query.
                var userMailboxType = GetVirtualExchangeMailBoxType(subclientId);
                isJournal = userMailboxType == IdaMsg.MailboxType.EML;
            }

            return isJournal;
        }

        public bool IsJournal(int subclientId)
        {
            bool isJournal = false;
            // Uses the cached app type. Only two app types can yield true: global journal
            // directly, and database when the mailbox type is Journal.
            int applicationId = GetAppTypeForSubClient(subclientId);
            if (applicationId == (int)eAPPCLIENT.EXCHANGE_GLOBAL_JOURNAL)
            {
                isJournal = true;
            }
            else if (applicationId == (int)eAPPCLIENT.EXCHANGE_DATABASE)
            {
                var exchangeMailboxType = GetVirtualExchangeMailBoxType(subclientId);
                isJournal = exchangeMailboxType == IdaMsg.MailboxType.Journal;
            }

            LogUtil.getLogger().DebugLvl("dmClient:GetVirtualExchangeMailBoxType", 4, "Subclient [{0}] is {1}.", subclientId, (isJournal ? "Journal" : "Not journal"));

            return isJournal;
        }

        public int GetAppTypeForSubClient(int subclientId)
        {
            int appTypeId = 0;

            string key = string.Format("SubClientAppType_{0}", subclientId);
            object objAppType = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            if (objAppType != null)
            {
                // The direct (int) unbox expects the stored value to be an int, which is what the
                // database branch below caches.
                appTypeId = (int)objAppType;
            }
            else
            {
                csClient db = new csClient();
                appTypeId = db.GetAppTypeForSubClient(subclientId);
                // Caches any app type, including 0, so an unknown subclient is not queried again
                // while the entry lives.
                CacheImpl.Add(key, appTypeId, CacheImpl.CacheEntity.SubClient);
            }

            LogUtil.getLogger().DebugLvl("dmClient:GetAppTypeForSubClient", 4, "Subclient [{0}] appType is {1}.", subclientId, appTypeId);

            return appTypeId;
        }


        public int GetBackupSetIdForSubClient(int subclientId)
        {
            int BackupsetId = 0;

            string key = string.Format("SubClientBackupSet_{0}", subclientId);
            object objBackupset = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            if (objBackupset != null)
            {
                BackupsetId = (int)objBackupset;
            }
            else
            {
                csClient db = new csClient();
                BackupsetId = db.GetBackupSetIdForSubClient(subclientId);
                // Any backupset id, including 0, is cached without a check.
                CacheImpl.Add(key, BackupsetId, CacheImpl.CacheEntity.SubClient);
            }

            LogUtil.getLogger().DebugLvl("dmClient:GetBackupSetIdForSubClient", 4, "Subclient [{0}] backupsetId is {1}.", subclientId, BackupsetId);

            return BackupsetId;
        }

        /// <summary>
        /// Gets the mailbox type of given subclientid if the subclient is virtual exchange mailbox/journal/eml subclient
        /// </summary>
        /// <param name="subclientId"></param>
        /// <returns>the mailbox type if it is virtual exchange subclient, null if not</returns>
        public IdaMsg.MailboxType? GetVirtualExchangeMailBoxType(int subclientId)
        {
            // The sentinel string "NULL" is cached when the subclient has no mailbox type. This
            // separates "known to have none" from a cache miss, where Get returns null.
            string NA = "NULL";
            IdaMsg.MailboxType? subclientMailBoxType;
            string key = string.Format("VirtualExchangeMailBoxType_{0}", subclientId);
            object objMBoxType = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            if (objMBoxType != null)
            {
                if (objMBoxType.ToString().Equals(NA))
                {
                    subclientMailBoxType = null;
                }
                else
                {
                    // Boxing a MailboxType? that has a value produces a boxed MailboxType, so this
                    // cast unboxes what the branch below stores.
                    subclientMailBoxType = (IdaMsg.MailboxType)objMBoxType;
                }
            }
            else
            {
                var csClient = new csClient();
                subclientMailBoxType = csClient.GetVirtualExchangeMailboxType(subclientId);

                if (subclientMailBoxType.HasValue)
                {
                    CacheImpl.Add(key, subclientMailBoxType, CacheImpl.CacheEntity.SubClient);
                }
                else
                {
                    CacheImpl.Add(key, NA, CacheImpl.CacheEntity.SubClient);
                }
            }
            LogUtil.getLogger().DebugLvl("dmClient:GetVirtualExchangeMailBoxType", 4, "Subclient [{0}] mailBox type is {1}.", subclientId, subclientMailBoxType);

            return subclientMailBoxType;
        }

        public List<int> GetExchangeBackupSetTypes(int cloudId)
        {
            string key = String.Format("ExchangeBackupsetTypesAssociatedToCloud_{0}", cloudId);
            // "as List<int>" treats an entry of another type as a miss.
            var backupSetTypes = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) as List<int>;

            if (backupSetTypes == null)
            {
                DataTable backupSetTypesFromDb = new csClient().GetExchangeBackupSetTypes(cloudId);
                // No rows, or a null table, yields an empty list. That empty list is still cached
                // below, so a cloud with no types is not queried again while the entry lives.
                if ((backupSetTypesFromDb?.Rows?.Count ?? 0) == 0)
                {
                    LogUtil.getLogger().DebugLvl("GetExchangeBackupSetTypes", 1, $"No exchange backupset types found for cloud [{cloudId}] ");
                    backupSetTypes = new List<int>();
                }
                else
                {
                    // Each row's BackupSetType column becomes one list element, in table order.
                    backupSetTypes = backupSetTypesFromDb.AsEnumerable()
                                                      .Select(dr => dr.Field<int>("BackupSetType"))
                                                      .ToList();
                }
                CacheImpl.Add(key, backupSetTypes, CacheImpl.CacheEntity.SubClient);
            }

            return backupSetTypes;
        }

        public List<int> GetInactiveVirtualExchangeSubclientForUser(string userGuid)
        {
            string key = string.Format("VirtualExchangeInactiveSubClientsForUser{0}", userGuid);
            var inactiveSubclientsCachedValue = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient) as List<int>;

            if (inactiveSubclientsCachedValue == null)
            {
                DataTable inactiveSubclients = new csClient().GetInactiveVirtualExchangeSubclientForUser(userGuid);
                // When the query returns nothing, the value stays null and null is returned.
                // Otherwise the method returns the subClientId column as a list.
                if (inactiveSubclients == null || inactiveSubclients.Rows == null || inactiveSubclients.Rows.Count == 0)
                {
                    LogUtil.getLogger().DebugLvl("GetInactiveVirtualExchangeSubclientForUser", 1, $"No inactive subclients found for user [{userGuid}] ");
                }
                else
                {
                    inactiveSubclientsCachedValue = inactiveSubclients.AsEnumerable()
                                                      .Select(dr => dr.Field<int>("subClientId"))
                                                      .ToList();
                }
                CacheImpl.Add(key, inactiveSubclientsCachedValue, CacheImpl.CacheEntity.SubClient);
            }

            return inactiveSubclientsCachedValue;

        }

        public int GetExchangeCloudIdForEndUser(string userGuid)
        {
            int defaultCloudId = 0;
            // The map goes from cloud id to search provider subtype. FirstOrDefault below gives a
            // pair with Key 0 when no entry matches, so 0 is the result in that case.
            var cloudTypeToIdMap = new dmFastServer().GetExchangeIndexServerClouds();

            var subclientList = GetVirtualExchangeSubClientsForUser(userGuid, SearchProviderSubType.MAILBOX);
            if (subclientList?.Count > 0)
            {
                // Only the first subclient's info decides the cloud, even when the user has
                // several MAILBOX subclients.
                List<SubclientDataSourceInfo> subclient = dmSubclientDataSourceInfo.GetSubclientsInfo(subclientList);

                // if we have subclients returned from above condition, we already have an end user in cloud type 2. Hence we have to assign a cloudId of the same
                if (subclient?.First()?.CloudType == CloudServerType.V2CLOUD_EXCHANGE)
                {
                    // For this cloud type the method picks the first cloud mapped to MAILBOX
                    // rather than the subclient's own CloudId.
                    defaultCloudId = cloudTypeToIdMap.FirstOrDefault(v => v.Value == SearchProviderSubType.MAILBOX).Key;
                }
                else
                {
                    defaultCloudId = subclient?.First()?.CloudId ?? 0;
                }
            }
            else
            {
                // A user without MAILBOX subclients is routed to the cloud mapped to REPORTS.
                defaultCloudId = cloudTypeToIdMap.FirstOrDefault(v => v.Value == SearchProviderSubType.REPORTS).Key;
            }
            LogUtil.getLogger().DebugLvl("GetExchangeCloudIdForEndUser", 5, $"Default cloudId for end user [{userGuid}] is [{defaultCloudId}]");

            return defaultCloudId;
        }

        /// <summary>
        /// This method returns sub clients associated to the user.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns>list of suclient ids associated to this user</returns>
        public List<int> GetVirtualExchangeSubClientsForUser(string userGuid,
            SearchProviderSubType subType = SearchProviderSubType.MAILBOX)
        {
            List<int> subClients = null;
            // Replaces every uppercase 'X' with '-'. For example, "abcXdef" becomes "abc-def".
            userGuid = userGuid.Replace('X', '-');

            var results = GetVirtualExchangeSubClientsForUser(
                                    new List<string> { userGuid }, subType);
            if (results != null)
            {
                // The list overload upper-cases its keys, so a lower-case input such as "abc-def"
                // misses here, because the results are keyed "ABC-DEF". The single-entry fallback
                // below still returns that user's list.
                if (results.ContainsKey(userGuid))
                {
                    subClients = results[userGuid];
                }
                else if (results.Count == 1)
                {
                    // Also covers REPORTS, where the only key is string.Empty.
                    subClients = results.Values.First();
                }
            }

            return subClients;
        }
        /// <summary>
        /// This method returns sub clients for multiple users as a key value pair.
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns>list of <userGuid, subclients associated to this user></returns>
        public Dictionary<string, List<int>> GetVirtualExchangeSubClientsForUser(List<string> userGuids,
            SearchProviderSubType subType = SearchProviderSubType.MAILBOX)
        {
            Dictionary<string, List<int>> subClientList = new Dictionary<string, List<int>>();
            var usersNotInCache = new List<string>();
            //Convert guids to uppercase as we are going to use them for formatting the key for cache.
            if (subType == SearchProviderSubType.REPORTS)
            {
                // For REPORTS the user GUIDs are ignored, and every virtual subclient of that
                // subtype is returned under the empty-string key.
                subClientList[string.Empty] = GetVirtualExchangeSubClients(subType);
            }
            else
            {
                // The upper-cased GUID is both the cache key part and the dictionary key. For
                // example, "ab-1" is stored and returned as "AB-1".
                userGuids = userGuids.Select(g => g.ToUpper()).ToList();
                foreach (var userGuid in userGuids)
                {
                    // Cached per user and subtype, for example
                    // "VirtualExchangeSubClientsForUserAB-1_MAILBOX".
                    object objAssociatedSubClients = CacheImpl.Get(string.Format("VirtualExchangeSubClientsForUser{0}_{1}", userGuid, subType), CacheImpl.CacheEntity.SubClient);
                    if (objAssociatedSubClients != null)
                    {
                        if (!subClientList.ContainsKey(userGuid))
                        {
                            subClientList[userGuid] = new List<int>();
                        }
                        subClientList[userGuid].AddRange(objAssociatedSubClients as List<int>);
                    }
                    else
                    {
                        usersNotInCache.Add(userGuid);
                    }
                }
                if (usersNotInCache.Count > 0)
                {
                    LogUtil.getLogger().DebugLvl("GetVirtualExchangeSubClientsForUser", 2, "Information not found in cache for {0} users. Reading it from CS DB", usersNotInCache.Count);

                    csClient db = new csClient();
                    // A single query covers every user missing from the cache.
                    DataTable subClientsForUsers = db.GetVirtualExchangeSubClientsForUser(usersNotInCache, subType, true);
                    if (subClientsForUsers == null || subClientsForUsers.Rows == null || subClientsForUsers.Rows.Count == 0)
                    {
                        LogUtil.getLogger().DebugLvl("GetVirtualExchangeSubClientsForUser", 1, "Failed to get sublcients for users [{0}] ", StringUtil.JoinValues(",", usersNotInCache));
                    }
                    else
                    {
                        foreach (DataRow row in subClientsForUsers.Rows)
                        {
                            string userguid = row.Field<string>("userGuid") ?? string.Empty;
                            // Normalises the database GUIDs as the single-user overload does: 'X'
                            // becomes '-' and the result is upper-cased. Rows then land under the
                            // same key as the requested GUID in that form.
                            userguid = userguid.Replace("X", "-").ToUpper();
                            if (!subClientList.ContainsKey(userguid))
                                subClientList[userguid] = new List<int>();
                            subClientList[userguid].Add(row.Field<int>("subClientId"));
                        }
                    }

                    // let's add to the cache, so we will have (likely) the complete cache
                    foreach (string userGuid in usersNotInCache)
                    {
                        string key = string.Format("VirtualExchangeSubClientsForUser{0}_{1}", userGuid, subType);
                        List<int> vals = subClientList.ContainsKey(userGuid) ? subClientList[userGuid] : new List<int>();
                        // The expiry comes from the "ExchangeVirtualClientExpiration" setting,
                        // with 3600 as the default, and is cast to int.
                        long expiryVal = dmConf.GetWebSearchServerRegistrySettingAsNumber("ExchangeVirtualClientExpiration", 3600L);
                        CacheImpl.AddWithExpiry(key, vals, CacheImpl.CacheEntity.SubClient, (int)expiryVal, 0);
                    }
                }
            }

            return subClientList;
        }

        public List<int> GetVirtualExchangeSubClients(SearchProviderSubType subType, bool onlyActive = true)
        {
            List<int> subClients = new List<int>();

            // The key includes the subtype and the onlyActive flag, so active-only and full lists
            // are cached separately.
            string key = string.Format("VirtualExchangeSubClients{0}_{1}", subType, onlyActive);
            object objAvailableSubClients = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            if (objAvailableSubClients != null)
            {
                subClients = objAvailableSubClients as List<int>;
            }

            // An empty list, whether from a miss or from an empty cached list, leads to the
            // database query.
            if (subClients.Count == 0)
            {
                csClient db = new csClient();
                DataTable available = db.GetVirtualExchangeSubClients(subType, onlyActive);
                if (available == null || available.Rows == null || available.Rows.Count == 0)
                {
                    LogUtil.getLogger().DebugLvl("GetVirtualExchangeSubClients", 1, "Failed to get available virtual exchange sublcients ");
                }
                else
                {
                    foreach (DataRow row in available.Rows)
                    {
                        subClients.Add(row.Field<int>("subClientId"));
                    }
                }
                // Only a non-empty list is cached. If nothing is found, the next call queries
                // again.
                if (subClients.Count > 0)
                {
                    CacheImpl.Add(key, subClients, CacheImpl.CacheEntity.SubClient);
                }
            }
            return subClients;
        }

        public List<int> GetCoreIds(List<string> userGuids)
        {
            List<int> coreIds = new List<int>();
            // GUIDs are upper-cased so the cache keys match those written for database rows below.
            userGuids = userGuids.Select(g => g.ToUpper()).ToList();
            var usersNotInCache = new List<string>();
            foreach (var userGuid in userGuids)
            {
                object objCoreId = CacheImpl.Get(string.Format("ExchangeCoreForUser_{0}", userGuid), CacheImpl.CacheEntity.SubClient);
                if (objCoreId != null)
                {
                    // int.Parse on the cached value's text accepts the boxed ints written below,
                    // including the sentinel that marks users the database does not know.
                    coreIds.Add(int.Parse(objCoreId.ToString()));
                }
                else
                {
                    usersNotInCache.Add(userGuid);
                }
            }
            if (usersNotInCache.Count > 0)
            {
                csClient db = new csClient();
                DataTable coreIdsFromCs = db.GetCoreIds(usersNotInCache);
                var usersFromCs = new List<string>();
                if (coreIdsFromCs != null && coreIdsFromCs.Rows != null && coreIdsFromCs.Rows.Count > 0)
                {
                    foreach (DataRow row in coreIdsFromCs.Rows)
                    {
                        string userguid = row.Field<string>("userGuid") ?? string.Empty;
                        // Database GUIDs are normalised with 'X' becoming '-' and then
                        // upper-cased, so they compare equal to the upper-cased request GUIDs in
                        // the Except below.
                        userguid = userguid.Replace("X", "-").ToUpper();
                        int coreId = row.Field<int>("coreId");
                        CacheImpl.Add(string.Format("ExchangeCoreForUser_{0}", userguid), coreId, CacheImpl.CacheEntity.SubClient);
                        coreIds.Add(coreId);
                        usersFromCs.Add(userguid);
                    }
                }
                //CoreId will be added to cache with default value as -1,so that we dont run multiple queries when coreId is not present in CS db
                usersNotInCache.Except(usersFromCs)?.ToList().ForEach(
                    guid => CacheImpl.Add(string.Format("ExchangeCoreForUser_{0}", guid), -1, CacheImpl.CacheEntity.SubClient));
            }

            return coreIds;
        }

        /// <summary>
        /// Gets clients or clientGroups for archivingCaseManager
        /// </summary>
        /// <param name="request"></param>
        /// <param name="caseManager"></param>
        /// <returns></returns>
        public CaseClientEntities GetClientsOrClientGroupsForCaseManager(CaseClientEntities request, int caseManagerId)
        {
            int totalCount = 0;
            csClient csClient = new csClient();
            // Paging, sort order, hold type and match text all come from the request. totalCount
            // receives the full match count from csClient, regardless of the page size.
            DataTable dt = csClient.GetClientsOrClientGroupsForCaseManager(
                  request.type
                , caseManagerId
                , request.pageConfig.sortDirection.ToString()
                , request.pageConfig.offset
                , request.pageConfig.limit
                , (int)request.holdType
                , request.matchText
                , out totalCount
            );
            // The response echoes the request's type, hold type and page config, and always
            // carries an Error object.
            CaseClientEntities caseEntities = new CaseClientEntities
            {
                caseClients = new List<CaseClientEntity>(),
                error = new DM2ContentIndexingMsg.Error(),
                type =  request.type,
                holdType = request.holdType,
                pageConfig = request.pageConfig,
                totalCount = totalCount
            };

            GenericEntity entity = null;
            String name = String.Empty;
            int id = 0;

            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    name = Convert.ToString(row["name"]);
                    id = Convert.ToInt32(row["id"]);
                    entity = new GenericEntity();
                    // Any request type other than CLIENT is treated as a client group, so the row
                    // id and name fill the group fields.
                    if (request.type == EntityType.CLIENT)
                    {
                        entity.clientId = id;
                        entity.clientName = name;
                        entity._type_ = EntityType.CLIENT;
                    }
                    else
                    {
                        entity.clientGroupId = id;
                        entity.clientGroupName = name;
                        entity._type_ = EntityType.CLIENT_GROUP;
                    }
                    caseEntities.caseClients.Add(new CaseClientEntity { galaxyEntity = entity });
                }
            }
            return caseEntities;
        }

        public string GetClientListForProxy(int userId)
        {
            // Not cached. It returns the string that csClient builds for the user.
            return new csClient().GetClientListForProxy(userId);
        }

        /// <summary>
        /// Returns 0 on success and 1 on any failure. respXml is both the input response and, on
        /// success, the re-encoded response with storage policies filled in. On failure it is left
        /// as it came in.
        /// </summary>
        public int AddStoragePolicyForClients(ref string respXml)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                var getClientsPropsRes = new AppMsg.GetClientPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(respXml, getClientsPropsRes);
                if (getClientsPropsRes == null)
                {
                    logger.Error("dmClient::AddStoragePolicyForClients", "dmClient:AddStoragePolicyForClients received null response");
                    return 1;
                }
                var csResponse = new AppMsg.GetClientPropertiesResponse();
                var csRequest = new AppMsg.GetClientPropertiesRequest();
                var associations = new AppMsg.Associations();
                // Builds a request containing only the client ids from the incoming response, so
                // csClient receives a minimal association list.
                var clients = new List<CvEntitiesMsg.GenericEntity>();
                foreach (var clientProperty in getClientsPropsRes.clientProperties)
                    clients.Add(new GenericEntity { clientId = clientProperty.client.clientEntity.clientId });
                associations.entity = clients;
                csRequest.association = associations;
                var csRequestXml = XmlManagedMsg.XMLEncoder.encode(csRequest);
                var clientPropertiesXml = new csClient().AddStoragePolicyForClients(csRequestXml);

                logger.DebugLvl("dmClient::AddStoragePolicyForClients", 10, "Clients with storage policy details : " + clientPropertiesXml);
                // An empty reply from csClient ends the method with 1 and leaves respXml
                // unchanged.
                if (clientPropertiesXml == string.Empty)
                    return 1;

                XmlManagedMsg.XMLDecoder.ReadXml(clientPropertiesXml, csResponse);
                
                Dictionary<int, Tuple<int, string>> clientStoragePoicyIdToNameMap = new Dictionary<int, Tuple<int, string>>();
                foreach (var clientProperty in csResponse.clientProperties)
                {
                    // Clients whose policy id is 0 are skipped, so their entries in respXml keep
                    // whatever policy data they already had.
                    if (clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyId != 0)
                    {
                        logger.DebugLvl("dmClient::AddStoragePolicyForClients", 20, $"adding clientId : {clientProperty.client.clientEntity.clientId}, StoragePolicyId : {clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyId}, StoragePolicyName : {clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyName}");
                        // Dictionary.Add throws on a duplicate client id. The catch below then
                        // returns 1 and respXml is not changed.
                        clientStoragePoicyIdToNameMap.Add(clientProperty.client.clientEntity.clientId, 
                                                          new Tuple<int, string>(clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyId, 
                                                                                 clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyName)
                                                                                 );
                    }
                }
                logger.DebugLvl("dmClient::AddStoragePolicyForClients", 2, $"adding storage policy details to the response");
                int clientId = 0;
                foreach (var clientProperty in getClientsPropsRes.clientProperties)
                {
                    clientId = clientProperty.client.clientEntity.clientId;
                    if (clientStoragePoicyIdToNameMap.ContainsKey(clientId))
                    {
                        logger.DebugLvl("dmClient::AddStoragePolicyForClients", 20, $"ClientId : {clientId}, value is : {clientStoragePoicyIdToNameMap[clientId]}");
                        logger.DebugLvl("dmClient::AddStoragePolicyForClients", 20, $"storagePolicyId is : {clientStoragePoicyIdToNameMap[clientId].Item1}  storagePolicyName : {clientStoragePoicyIdToNameMap[clientId].Item2}");
                        // A fresh StoragePolicyEntity replaces the old one, so only the id and
                        // name survive. Any other fields of the previous policy object are
                        // dropped.
                        clientProperty.clientProps.dataBackupStoragePolicy = new CvEntitiesMsg.StoragePolicyEntity();
                        clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyId = clientStoragePoicyIdToNameMap[clientId].Item1;
                        clientProperty.clientProps.dataBackupStoragePolicy.storagePolicyName = clientStoragePoicyIdToNameMap[clientId].Item2;
                    }
                }
                respXml = XmlManagedMsg.XMLEncoder.encode(getClientsPropsRes);
            }
            catch (Exception e)
            {
                logger.logException("dmClient::AddStoragePolicyForClients", e);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Method to get Dm2CacheLocation and Dm2Cache UserName, Password
        /// </summary>
        public bool GetDm2CacheInfo(int ClientId, out string LocationRoot, out string Username, out string Password)
        {
            bool result = false;

            LocationRoot = string.Empty;
            Username = string.Empty;
            Password = string.Empty;

            try
            {
                // The key puts the client id first, for example "5_DM2CacheAccessInfo". It lives
                // in the default cache region.
                string key = string.Format("{0}_DM2CacheAccessInfo", ClientId);

                object oValue = CacheImpl.Get(key);

                if (oValue == null)
                {
                    result = new csClient(this).GetDM2CacheInfo(ClientId, out LocationRoot, out Username, out Password);

                    // The struct is cached only when a location came back. A lookup without a
                    // location is repeated on the next call.
                    if (!string.IsNullOrWhiteSpace(LocationRoot))
                    {
                        Dm2CacheAccessInfo retData;
                        retData.isSuccessful = result;
                        retData.location = LocationRoot;
                        retData.username = Username;
                        retData.password = Password;
                        CacheImpl.Add(key, retData);
                    }
                }
                else
                {
                    // A cache hit replays the stored outputs and success flag without calling
                    // csClient.
                    Dm2CacheAccessInfo retData = (Dm2CacheAccessInfo)oValue;
                    LocationRoot = retData.location;
                    Username = retData.username;
                    Password = retData.password;
                    result = retData.isSuccessful;
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, at level 1, and false is returned.
                LogUtil.getLogger().DebugLvl("dmClient:: GetDm2CacheInfo", 1, ex.Message);
                result = false;
            }

            return result;
        }
        #region Non-Cached methods
        public DataTable getClientNameSuggestions(string matchString, int userId, int capability, int pageSize, int startIndex, bool exactMatch)
        {
            csClient db = new csClient();
            // Not cached, as the region name says. Each call runs the paged suggestion query.
            return db.getClientNameSuggestions(matchString, userId, capability, pageSize, startIndex, exactMatch);
        }

        public int GetEntityTypeId(string entityType)
        {
            int entityId = 0;
            string key = string.Format("ENTITY_TYPE_ID_FOR_NAME_{0}", entityType);
            object objEntityId = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            // A missing entry or one that does not parse leads to the database. The result,
            // including 0, is cached.
            if (objEntityId == null || !Int32.TryParse(objEntityId.ToString(), out entityId))
            {
                csClient db = new csClient();
                entityId = db.GetEntityTypeId(entityType);
                CacheImpl.Add(key, entityId, CacheImpl.CacheEntity.SubClient);
            }
            return entityId;
        }

        /// <summary>
        /// Returns the webserver installation path for esa
        /// </summary>
        /// <param name="clientId">cs clientId</param>
        /// <returns>esa install path</returns>
        public string GetWebServerInstallPath(int clientId)
        {
            string key = string.Format("INSTALL_PATH_FOR_WEBSERVER_CLIENT_{0}", clientId);
            // Convert.ToString turns a missing entry into an empty string, which counts as a miss.
            string installPath = Convert.ToString(CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient));
            if (string.IsNullOrEmpty(installPath))
            {
                csClient db = new csClient();
                installPath = db.GetWebServerInstallPath(clientId);
                // The path is cached even when empty. An empty cached path still counts as a miss
                // above, so such clients are queried on every call.
                CacheImpl.Add(key, installPath, CacheImpl.CacheEntity.SubClient);
            }
            return installPath;
        }

        /// <summary>
        /// Returns the clients with packages corresponding to packageids
        /// </summary>
        /// <param name="packageIds">comma separated package codes/ids</param>
        /// <returns>clients with packages</returns>
        public GetAssociatedClientListResp GetClientsWithPackageIds(string packageIds)
        {
            // The raw package-id string is part of the key, so "1,2" and "2,1" are cached
            // separately.
            string key = string.Format("PACKAGEIDS_{0}", packageIds);
            object obj = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            GetAssociatedClientListResp resp = null;

            try
            {
                if (obj == null || (resp = obj as GetAssociatedClientListResp) == null)
                {
                    csClient dbObj = new csClient();

                    resp = dbObj.GetClientsWithPackageIds(packageIds);

                    if (resp != null)
                    {
                        // The response is stored with 20 * 60, which is 1200, as the first expiry
                        // argument.
                        CacheImpl.AddWithExpiry(key, resp, CacheImpl.CacheEntity.SubClient, 20 * 60, 0);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("dmClient::GetClientsWithPackageIds", e);
            }
            return resp;
        }

        public List<int> GetStoragePolicyIdListForSubClientIdList(List<int> subClientIdsList)
        {
            csClient csclient = new csClient();

            // Not cached. The id list goes to csClient and its result list is returned as is.
            return csclient.GetStoragePolicyIdListForSubClientIdList(subClientIdsList);
        }

        public Tuple<int, bool> GetSimOsId(int clientId)
        {
            Tuple<int, bool> result = null;
            string key = $"SimOperatingSystemId_{clientId}";
            object objValue = CacheImpl.Get(key);

            if (objValue != null)
            {
                // The direct cast expects the Tuple<int, bool> written below under this key.
                result = (Tuple<int, bool>)objValue;
            }
            else
            {
                csClient db = new csClient();
                DataTable dt = db.GetSimOsId(clientId);

                if (dt?.Rows?.Count > 0)
                {
                    // Only the first row is used. Convert.ToInt32 and Convert.ToBoolean throw on
                    // DBNull cells.
                    int simOsId = Convert.ToInt32(dt.Rows[0][EAppClient.simOperatingSystemId.ToString()]);
                    bool isWindows = Convert.ToBoolean(dt.Rows[0][EAppClient.isWindows.ToString()]);
                    result = new Tuple<int, bool>(simOsId, isWindows);
                    LogUtil.getLogger().DebugLvl("dmClient:GetSimOsId", 10, $"Client: [{clientId}], simOperatingSystemId: [{simOsId}], isWindows: [{isWindows.ToString()}]");
                    // Stored in the AppMgr region with 0 as the first expiry argument and 1200 as
                    // the second.
                    CacheImpl.AddWithExpiry(key, result, CacheImpl.CacheEntity.AppMgr, 0, 20 * 60);
                }
                else
                {
                    // No row means a null result that is not cached, so the client is queried
                    // again next time.
                    LogUtil.getLogger().DebugLvl("dmClient:GetSimOsId", 2, $"There is no info found for this client: [{clientId}]");
                }
            }

            return result;
        }

        public bool IsNasOs(int simOsId)
        {
            // True for exactly the seven OS ids listed, and false for every other value.
            switch (simOsId)
            {
                case (int)EAppClientOs.Netapp_Filer_OS:
                case (int)EAppClientOs.NDMP_NETAPP:
                case (int)EAppClientOs.HITACHI:
                case (int)EAppClientOs.HITACHI_DIRECT:
                case (int)EAppClientOs.ISILON:
                case (int)EAppClientOs.EMC_ATMOS:
                case (int)EAppClientOs.NDMP:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsNasClient(int clientId)
        {
            var simOperationSystemInfo = GetSimOsId(clientId);
            // A missing OS record turns into simOsId 0, which then goes through the same
            // seven-case switch as IsNasOs.
            int simOsId = simOperationSystemInfo != null ? simOperationSystemInfo.Item1 : 0;
            switch (simOsId)
            {
                case (int)EAppClientOs.Netapp_Filer_OS:
                case (int)EAppClientOs.NDMP_NETAPP:
                case (int)EAppClientOs.HITACHI:
                case (int)EAppClientOs.HITACHI_DIRECT:
                case (int)EAppClientOs.ISILON:
                case (int)EAppClientOs.EMC_ATMOS:
                case (int)EAppClientOs.NDMP:
                    return true;
                default:
                    return false;
            }
        }

        public int GetFSAgentAppType(int clientId)
        {
            int appType = 0;
            string key = $"ClientFSAgentAppType_{clientId}";
            object objValue = CacheImpl.Get(key);

            if (objValue != null)
            {
                // The direct (int) unbox expects the int stored below.
                appType = (int)objValue;
            }
            else
            {
                csClient db = new csClient();
                DataTable dt = db.GetFSAgentAppType(clientId);

                if (dt?.Rows?.Count > 0)
                {
                    // Reads appTypeId from the first row only. When several FS agents exist, the
                    // table order decides which one is used.
                    appType = Convert.ToInt32(dt.Rows[0]["appTypeId"]);
                    LogUtil.getLogger().DebugLvl("dmClient::GetFSAgentAppType", 10, $"Client: [{clientId}], FS agent apptype {appType}");
                    // Cached only when a row was found. A client without one is queried on each
                    // call.
                    CacheImpl.AddWithExpiry(key, appType, CacheImpl.CacheEntity.SubClient, 0, 20 * 60);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmClient::GetFSAgentAppType", 1, $"There is no info found for this client: [{clientId}]");
                }
            }

            return appType;
        }

        public int GetSubclientIdForUsrMBox(int clientId)
        {
            string className = "dmClient:: GetSubclientIdForUsrMBox";
            int subclientId = 0;
            string key = $"ClientUserMailboxSubclientId_{clientId}";
            object objValue = CacheImpl.Get(key);

            if (objValue != null)
            {
                // Convert.ToInt32 accepts the boxed int stored below, and also numeric text.
                subclientId = Convert.ToInt32(objValue);
                LogUtil.getLogger().DebugLvl(className, 10, "Found usermailbox subclientId: " +
                                            $"[{subclientId}] from cache for clientId [{clientId}]");
            }
            else
            {
                csClient db = new csClient();
                subclientId = db.GetSubclientIdForUsrMBox(clientId);
                // Only a positive id is cached, with 1200 as the first expiry argument in the
                // AppMgr region.
                if (subclientId > 0)
                {
                    CacheImpl.AddWithExpiry(key, subclientId, CacheImpl.CacheEntity.AppMgr, 20 * 60, 0);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(className, 2,
                        $"There is no usermailbox subclient found for this clientId: [{clientId}]");
                }
            }
            return subclientId;
        }

        public bool IsExchangeNewAgent(int subclientId)
        {
            int appTypeId = GetAppTypeForSubClient(subclientId);
            // True only when the subclient's cached app type is EXCHANGE_DATABASE.
            return appTypeId == (int)eAPPCLIENT.EXCHANGE_DATABASE;
        }
        public int GetDefaultSubclient(int backupsetid)
        {
            string key = string.Format("SubClientId_{0}", backupsetid);
            string strSubClientId;
            int SubClientId;

            object subclient = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            // The id is cached as a string and read back through Convert.ToInt32. For example,
            // "57" becomes 57. A missing entry or a value of 0 leads to the database.
            if (subclient == null || (SubClientId = Convert.ToInt32(subclient)) == 0)
            {
                csClient cs = new csClient();
                SubClientId = cs.GetDefaultSubclient(backupsetid);
                strSubClientId = SubClientId.ToString();
                if (SubClientId > 0)
                {
                    // Only positive ids are cached, so a backupset without a default subclient is
                    // queried each time.
                    CacheImpl.Add(key, strSubClientId, CacheImpl.CacheEntity.SubClient);
                }
            }
            return SubClientId;
        }

        public GetEntityHierarchyResponse GetClientHierarchy(AppMsg.GetEntityHierarchyRequest req)
        {
            string className = "dmClient:: GetClientHierarchy";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            GetEntityHierarchyResponse resp = null;
            try
            {
                // A null request throws inside the try, so it is only logged, and null is
                // returned.
                if (req == null)
                {
                    throw new Exception("Empty request received");
                }
                csClient cs = new csClient();
                // The request is XML-encoded for csClient, and the XML reply is decoded into a new
                // response object.
                string respString = cs.GetClientHierarchy(XMLHelper.encode(req));

                if (string.IsNullOrEmpty(respString))
                {
                    throw new Exception("Empty response received");
                }

                resp = new AppMsg.GetEntityHierarchyResponse();
                XMLHelper.ReadXml(respString, resp);
            }
            catch (Exception ex)
            {
                logger.logException(className, ex);
            }
            return resp;
        }

        public string getInstancePropertyValue(int instanceId, string propName)
        {
            csClient cs = new csClient();

            // Not cached. It returns the property string from csClient.
            return cs.getInstancePropertyValue(instanceId, propName);

        }
        /// <summary>
        /// Method to set Instance Property Value
        /// </summary>
        /// <param name="instanceId">Instance Id</param>
        /// <param name="propertyName">property Name</param>
        /// <param name="value">Value to set for that property</param>
        /// <param name="attributeType">Attribute Type</param>
        /// <param name="isPit">Is Point in Time attribute</param>
        /// <returns></returns>
        public bool SetInstanceProperty(int instanceId, string propertyName, string value, int attributeType, int isPit)
        {
            csClient csClient = new csClient();
            // isPit and attributeType are passed through unchanged. The method returns csClient's
            // success flag.
            return csClient.SetInstanceProperty(instanceId, propertyName, value, attributeType, isPit);
        }

        public ExchangeUserDetails GetExchangeUserDetails(string userSMTP)
        {
            // Keyed by the SMTP address as given and held in the Exchange region rather than
            // SubClient.
            string key = string.Format("ExchangeUserDetails_{0}", userSMTP);
            object objValue = CacheImpl.Get(key, CacheImpl.CacheEntity.Exchange);
            ExchangeUserDetails exchangeUserDetails = null;

            // A cached value of another type counts as a miss, through the "as" cast.
            if (objValue == null || (exchangeUserDetails = objValue as ExchangeUserDetails) == null)
            {
                LogUtil.getLogger().DebugLvl("dmClient:GetExchangeUserDetails", 2, "Executing CS DB call to get exchange user details for user [" + userSMTP + "]");

                csClient csClient = new csClient();
                DataTable userDetails = csClient.GetExchangeUserDetails(userSMTP);

                if (userDetails != null && userDetails.Rows?.Count > 0)
                {
                    // Only the first row is used. Null client or subclient ids become 0, and a
                    // null exchVersion falls back to 14 cast to ExchangeVersion.
                    exchangeUserDetails = new ExchangeUserDetails
                    {
                        userGUID = userDetails.Rows[0]?.Field<string>(EAPPEmailConfigPolicyAssoc.userGUID.ToString()),
                        clientId = userDetails.Rows[0]?.Field<int?>(EAPPEmailConfigPolicyAssoc.ClientId.ToString()) ?? 0,
                        subclientId = userDetails.Rows[0]?.Field<int?>(EAPPEmailConfigPolicyAssoc.SubClientId.ToString()) ?? 0,
                        exchVersion = (ExchangeVersion)(userDetails.Rows[0]?.Field<int?>(EAPPEmailConfigPolicyAssoc.ExchVersion.ToString()) ?? 14)
                    };
                    // Cached only when a row exists. An unknown address leaves null and is queried
                    // again.
                    CacheImpl.Add(key, exchangeUserDetails, CacheImpl.CacheEntity.Exchange);
                }
            }

            return exchangeUserDetails;
        }

        /// <summary>
        /// Gets the exchange user GUID from CS DB
        /// </summary>
        /// <param name="user">user guid</param>
        /// <returns>Exchange user guid</returns>
        public string GetExchangeUserGUID(string user)
        {
            string key = string.Format("ExchangeUserGUID_{0}", user);

            // A missing entry, or a blank one, leads to the database.
            string exchangeUserGUID = Convert.ToString(CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient));
            if (string.IsNullOrWhiteSpace(exchangeUserGUID))
            {
                LogUtil.getLogger().DebugLvl("dmClient:GetExchangeUserGUID", 2, "Executing CS DB call to get exchange user GUID for user [" + user + "]");

                csClient csClient = new csClient();
                DataTable userDetails = csClient.GetExchangeUserGUID(user);

                if (userDetails?.Rows?.Count > 0)
                {
                    // The first row's userGUID is cached even if that cell is null.
                    exchangeUserGUID = userDetails.Rows[0]?.Field<string>(EAPPEmailConfigPolicyAssoc.userGUID.ToString());
                    CacheImpl.Add(key, exchangeUserGUID, CacheImpl.CacheEntity.SubClient);
                }
            }
            return exchangeUserGUID;
        }

        /// <summary>
        /// Gets the exchange one-pass object for the given client
        /// </summary>
        /// <param name="clientId">clientid of the exchange galaxy client</param>
        /// <param name="refreshCache">If true, fetches from db only - does not take from cache</param>
        /// <returns>exchange one pass properties object</returns>
        public ExchangeOnePassProperties GetExchangeServiceProperties(int clientId, bool refreshCache = false)
        {
            string key = string.Format("ExchangeClientServiceProps_{0}", clientId);
            // With refreshCache true the lookup is skipped, and a successful fetch below
            // overwrites the existing entry.
            object objValue = refreshCache ? null : CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            ExchangeOnePassProperties exchangeOnePassProperties = null;

            if (objValue == null || (exchangeOnePassProperties = objValue as ExchangeOnePassProperties) == null)
            {
                LogUtil.getLogger().DebugLvl("dmClient:GetExchangeServiceProperties", 2, $"Executing CS DB call to get exchange service properties for client [{clientId}]");

                csClient csClient = new csClient();
                string exchangeServiceProps = csClient.GetExchangeServiceProperties(clientId);

                if (!string.IsNullOrWhiteSpace(exchangeServiceProps))
                {
                    exchangeOnePassProperties = (ExchangeOnePassProperties)XmlManagedMsg.XMLDecoder.ReadXml(exchangeServiceProps, exchangeOnePassProperties);
                    if (exchangeOnePassProperties != null)
                    {
                        // Only parsed, non-null properties are cached. A blank XML string or a
                        // failed parse leaves null and nothing cached.
                        CacheImpl.Add(key, exchangeOnePassProperties, CacheImpl.CacheEntity.SubClient);
                        LogUtil.LogXMLObject("dmClient:GetExchangeServiceProperties", $"Exchange service properties for client [{clientId}]", exchangeOnePassProperties, 0, 5);
                    }
                }
            }

            return exchangeOnePassProperties;
        }

        /// <summary>
        /// Gets the onedrive azure connection details from db
        /// </summary>
        /// <param name="clientId">client id</param>
        /// <returns></returns>
        public OneDriveInstance GetOnedriveAzureProperties(int clientId)
        {
            OneDriveInstance azureProps = null;
            // Never cached. Every call reads the database and parses the XML again.
            LogUtil.getLogger().DebugLvl("dmClient:GetOnedriveAzureProperties", 2, $"Executing CS DB call to get onedrive azure connection properties for client [{clientId}]");

            csClient csClient = new csClient();
            string OneDriveProps = csClient.GetOnedriveAzureProperties(clientId);
            // The raw stored-procedure reply is logged at level 10 before it is parsed.
            LogUtil.getLogger().DebugLvl("dmClient:GetOnedriveAzureProperties", 10, "Store Procedure Response [" + OneDriveProps + "]");
            if (!string.IsNullOrWhiteSpace(OneDriveProps))
            {
                azureProps = (OneDriveInstance)XmlManagedMsg.XMLDecoder.ReadXml(OneDriveProps, azureProps);
                if (azureProps != null)
                {
                    LogUtil.LogXMLObject("dmClient:GetOnedriveAzureProperties", $"Onedrive Instance properties object for client [{clientId}]", azureProps, 0, 5);
                }
            }

            return azureProps;
        }

        /// <summary>
        /// Gets the cloud app azure connection details from db
        /// </summary>
        /// <param name="clientId">client id</param>
        /// <returns></returns>
        public V2CloudAppsInstance GetV2CloudAppAzureProperties(int clientId)
        {
            V2CloudAppsInstance v2CloudAppAzureProps = null;
            // Like GetOnedriveAzureProperties, this always reads the database and never caches.
            LogUtil.getLogger().DebugLvl("dmClient:GetV2CloudAppAzureProperties", 2, $"Executing CS DB call to get cloudapp azure connection properties for client [{clientId}]");

            csClient csClient = new csClient();
            string v2CloudAppProps = csClient.GetV2CloudAppAzureProperties(clientId);
            LogUtil.getLogger().DebugLvl("dmClient:GetV2CloudAppAzureProperties", 10, "Store Procedure Response [" + v2CloudAppProps + "]");
            if (!string.IsNullOrWhiteSpace(v2CloudAppProps))
            {
                v2CloudAppAzureProps = (V2CloudAppsInstance)XmlManagedMsg.XMLDecoder.ReadXml(v2CloudAppProps, v2CloudAppAzureProps);
                if (v2CloudAppAzureProps != null)
                {
                    LogUtil.LogXMLObject("dmClient:GetV2CloudAppAzureProperties", $"Cloud app Instance properties object for client [{clientId}]", v2CloudAppAzureProps, 0, 5);
                }
            }

            return v2CloudAppAzureProps;
        }

        /// <summary>
        /// Gets the sharepoint azure connection details from db
        /// </summary>
        /// <param name="clientId">client id</param>
        /// <returns></returns>
        public SpOffice365BackupSetProp GetSharepointAzureProperties(int clientId)
        {
            SpOffice365BackupSetProp sharepointProps = null;
            // Not cached. The XML reply is parsed into SpOffice365BackupSetProp when it is not
            // blank.
            LogUtil.getLogger().DebugLvl("dmClient:GetSharepointAzureProperties", 2, $"Executing CS DB call to get sharepoint azure connection properties for client [{clientId}]");

            csClient csClient = new csClient();
            string OneDriveProps = csClient.GetSharepointAzureProperties(clientId);
            LogUtil.getLogger().DebugLvl("dmClient:GetSharepointAzureProperties", 10, "Store Procedure Response [" + OneDriveProps + "]");
            if (!string.IsNullOrWhiteSpace(OneDriveProps))
            {
                sharepointProps = (SpOffice365BackupSetProp)XmlManagedMsg.XMLDecoder.ReadXml(OneDriveProps, sharepointProps);
                if (sharepointProps != null)
                {
                    LogUtil.LogXMLObject("dmClient:GetSharepointAzureProperties", $"Sharepoint Instance properties object for client [{clientId}]", sharepointProps, 0, 5);
                }
            }

            return sharepointProps;
        }

        /// <summary>
        /// Gets the exchange details necessary for sending email reply to end-user's notification email
        /// </summary>
        /// <param name="userSMTP">primary SMTP of the exchange end user whose mailbox we are trying to browse</param>
        /// <returns>exchange details required</returns>
        public ExchangeDetailsForEmailReply GetExchangeDetailsForEmailReply(string userSMTP)
        {
            csClient csClient = new csClient();
            ExchangeDetailsForEmailReply exchDetails = null;
            ExchangeAdminAccount adminAccount = null;

            // The chain runs from cached user details, to cached service properties for that
            // user's client, to one admin account. Any missing link leaves the result null.
            ExchangeUserDetails userDetails = GetExchangeUserDetails(userSMTP);
            if (userDetails == null || string.IsNullOrEmpty(userDetails.userGUID) || userDetails.clientId <= 0)
            {
                LogUtil.getLogger().DebugLvl("dmClient:GetExchangeDetailsForEmailReply", 1, "Failed to get exchange user information for user [" + userSMTP + "]");
            }
            else
            {
                ExchangeOnePassProperties dbOnePassProperties = GetExchangeServiceProperties(userDetails.clientId, false);
                ExchangeAdminAccounts exchangeAdminAccounts = dbOnePassProperties?.onePassProp?.accounts;

                if ((exchangeAdminAccounts?.adminAccounts?.Count ?? 0) > 0)
                {
                    // The first choice is the account whose service type, as an int, equals the
                    // user's exchange version as an int.
                    adminAccount = exchangeAdminAccounts?.adminAccounts?.FirstOrDefault(acct => (int)acct.serviceType == (int)userDetails.exchVersion);
                    if (adminAccount == null)
                    {
                        LogUtil.getLogger().DebugLvl("dmClient:GetExchangeDetailsForEmailReply", 1, $"Cannot find matching admin account for user: [{userSMTP}] with exchange version: [{userDetails.exchVersion}]");
                        // The second choice is the SystemAccount account.
                        adminAccount = exchangeAdminAccounts?.adminAccounts?.FirstOrDefault(acct => acct.serviceType == ServiceType.SystemAccount);
                    }

                    if (adminAccount == null)
                    {
                        LogUtil.getLogger().DebugLvl("dmClient:GetExchangeDetailsForEmailReply", 1, $"Cannot find  admin account matching with neither user exch version nor system account service Type");
                        // The last resort is the first account. Index 0 exists because the count
                        // was checked above.
                        adminAccount = exchangeAdminAccounts?.adminAccounts[0];
                    }
                }

                if (adminAccount == null)
                {
                    LogUtil.getLogger().DebugLvl("dmClient:GetExchangeDetailsForEmailReply", 1, $"Cannot find exchange admin account details for client: [{userDetails.clientId}]");
                }
                else
                {
                    // The reply carries only the chosen account plus the autodiscover URL and
                    // cloud region. Other properties from the stored object are left out.
                    exchDetails = new ExchangeDetailsForEmailReply
                    {
                        clientId = userDetails.clientId,
                        exchVersion = userDetails.exchVersion,
                        clientProps = new ExchangeOnePassProperties
                        {
                            onePassProp = new ExchangeOnePassIdaProp
                            {
                                accounts = new ExchangeAdminAccounts { adminAccounts = new List<ExchangeAdminAccount> { adminAccount } },
                                autoDiscoverURL = dbOnePassProperties.onePassProp.autoDiscoverURL,
                                cloudRegion = dbOnePassProperties.onePassProp.cloudRegion
                            }
                        }
                    };

                    // The XML encoding of clientProps runs only when verbose logging is on, which
                    // avoids that cost otherwise.
                    if (LogUtil.getLogger().IsVerbose)
                    {
                        LogUtil.getLogger().DebugLvl("dmClient:GetExchangeDetailsForEmailReply", 5,
                            $"Exchange EmailReply details for user: [{userSMTP}] = " +
                            $"[ clientId: {exchDetails.clientId}" +
                               $"   exchVersion: {exchDetails.exchVersion}" +
                              $"  clientProps: {XMLHelper.encode(exchDetails.clientProps)}"
                            + "]");
                    }
                }
            }
            return exchDetails;
        }

        public Dictionary<string, string> GetOffice365Credential(int backupSetId)
        {
            string className = "dmClient:GetOffice365Credential";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Dictionary<string, string> credential = null;
            try
            {
                // A backupset id of 0 or less throws inside the try, so it is only logged, and
                // null is returned.
                if (backupSetId <= 0)
                {
                    throw new Exception($"Invalid backupset Id: [{backupSetId}]");
                }
                string key = $"BackupSetOffice365Cred_{backupSetId}";
                object objValue = CacheImpl.Get(key);
                if (objValue != null)
                {
                    logger.DebugLvl(className, 10, $"Get values from cache. BackupsetId: [{backupSetId}]");
                    credential = (Dictionary<string, string>)objValue;
                }
                else
                {
                    logger.DebugLvl(className, 10, $"Get values from DB. BackupsetId: [{backupSetId}]");
                    csClient csClient = new csClient();
                    DataTable attros = csClient.GetOffice365Credential(backupSetId);
                    // At least two rows are required before anything is built or cached. Fewer
                    // rows leave null and nothing cached.
                    if (attros != null && attros.Rows?.Count >= 2)
                    {
                        // Maps attrName to attrVal. ToDictionary throws on a repeated attribute
                        // name, which the catch turns into a logged null result.
                        credential = attros.AsEnumerable().ToDictionary(
                                             row => row.Field<string>(csClient.EAPPBackupSetPropTable.attrName.ToString()),
                                             row => row.Field<string>(csClient.EAPPBackupSetPropTable.attrVal.ToString()));

                        logger.DebugLvl(className, 10, $"Add values to cache. BackupsetId: [{backupSetId}]");
                        // Cached in the AppMgr region with 0 and 1200 as the two expiry arguments.
                        CacheImpl.AddWithExpiry(key, credential, CacheImpl.CacheEntity.AppMgr, 0, 20 * 60);
                    }
                    else
                    {
                        logger.DebugLvl(className, 2, $"There is no office 365 info found for this backupset: [{backupSetId}]");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException(className, ex);
            }
            return credential;
        }

        /// <summary>
        /// Gets the service account associated to the given Sharepoint Office 365 backupset.
        /// </summary>
        /// <param name="backupSetId">backupset id of the sharepoint office 365 backupset</param>
        /// <returns>service account</returns>
        public string GetSharepointServiceAccount(int backupSetId)
        {
            csClient csClient = new csClient();
            // Not cached. It returns the account string from csClient.
            return csClient.GetSharepointServiceAccount(backupSetId);
        }


        /// <summary>
        /// This method will check if the subclient exists in CS DB.
        /// Primarily used in orphaned auxcopy scenarios where the basedjob is run on the cold site and subclient doesn't exist in CS DB anymore.
        /// </summary>
        /// <param name="subclientId">source sc id</param>
        /// <returns>false if it does not exist</returns>
        public bool IsSubclientValid(int subclientId)
        {
            // useCache false forces a database read. A positive answer also refreshes the cached
            // client id.
            int clientId = new dmClient().GetClientIdBySubclient(subclientId, false);
            return (clientId != 0);
        }

        public string GetSubclientPropertyValue(int subclientId, string propName)
        {
            csClient csClient = new csClient();
            // Not cached. It returns csClient's property value string.
            return csClient.GetSubclientPropertyValue(subclientId, propName);
        }

        public bool IsCaseMgrSubclient(int subclientId)
        {
            string key = $"v2CaseMgrSubclient_{subclientId}";
            bool isCaseMgrSc = false;
            object value = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);
            if (value == null)
            {
                csClient csClient = new csClient();
                isCaseMgrSc = csClient.IsCaseMgrSubclient(subclientId);
                // Both true and false are cached, so the answer is read once per subclient while
                // the entry lives.
                CacheImpl.Add(key, isCaseMgrSc, CacheImpl.CacheEntity.SubClient);
            }
            else
            {
                // Convert.ToBoolean turns the stored boxed bool back into a bool.
                isCaseMgrSc = Convert.ToBoolean(value);
            }
            return isCaseMgrSc;
        }


        public GetIdxRetentionInfoResp GetIdxRetentionInfo(IdxRetentionReq retentionReq)
        {
            LogUtil.getLogger().DebugLvl("dmClient:GetIdxRetentionInfo", 2, $"Fetching retention information for search server [{retentionReq.indexServerClientId}] and data type [{retentionReq.appType}] from dornenia database.");
            csClient _csClient = new csClient();
            // Not cached. The request is logged with its index server and app type, then handed to
            // csClient.
            return _csClient.GetIdxRetentionInfo(retentionReq);

        }

        public List<int> GetSubclients(int indexserverClientId, int idxAppType)
        {
            var datatable = new csClient().GetSubclientsList(indexserverClientId, idxAppType);
            // A null table returns null. A table with no rows returns an empty list.
            if (datatable == null)
            {
                return null;
            }

            var dataRows = datatable?.AsEnumerable();
            if (dataRows == null)
            {
                return null;
            }

            // Field<int> throws if an "id" cell is DBNull, and that happens inside ToList below.
            var dataRowIds = dataRows.Select(row => row.Field<int>("id"));
            if (dataRowIds == null)
            {
                return null;
            }

            return dataRowIds.ToList();

        }

        public int GetBkpJobCycleStartTime(int subclientId, int endTime)
        {
            // The key combines the subclient and the end time, for example
            // "BkpJobStartTime_3_1000".
            string key = $"BkpJobStartTime_{subclientId}_{endTime}";
            int startTimeInSec = 0;
            object objValue = CacheImpl.Get(key, CacheImpl.CacheEntity.SubClient);

            // A cached 0 counts as a miss, so a 0 from the database is stored but fetched again
            // next time.
            if (objValue == null || (startTimeInSec = Convert.ToInt32(objValue)) == 0)
            {
                csClient cs = new csClient();
                startTimeInSec = cs.GetBkpJobCycleStartTime(subclientId, endTime);

                CacheImpl.Add(key, startTimeInSec, CacheImpl.CacheEntity.SubClient);
            }

            return startTimeInSec;
        }

        public SecureLoginDetailsResp GetClientSecureLoginInfo()
        {
            string className = "dmClient:GetClientSecureLoginInfo";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                // Uses this instance's entries. Any exception is logged and rethrown to the
                // caller.
                csClient cs = new csClient(this);
                return cs.GetClientSecureLoginInfo();
            }
            catch (Exception ex)
            {
                logger.logException(className, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the analytics related servers with the required user permission
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="permissionId"></param>
        /// <param name="cloudId"></param>
        /// <param name="cloudType"></param>
        /// <param name="roleIds"></param>
        /// <param name="roleOp"></param>
        /// <returns></returns>
        public IndexServerListResp AnalyticsServersWithPermission(
            int userId,
            int permissionId,
            int cloudId,
            int cloudType,
            string roleIds,
            string roleOp)
        {
            string className = "dmClient:AnalyticsServersWithPermission";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                // Every filter argument is passed through unchanged. Errors are logged and
                // rethrown rather than swallowed.
                csClient cs = new csClient(this);
                return cs.AnalyticsServersWithPermission(
                                                            userId,
                                                            permissionId,
                                                            cloudId,
                                                            cloudType,
                                                            roleIds,
                                                            roleOp);
            }
            catch (Exception ex)
            {
                logger.logException(className, ex);
                throw ex;
            }

        }

        public bool GetCommcellTypeForMultiCommcell(
            ref CommcellTypeInMultiCommcell commcellTypeInMultiCommcell,
            ref string commcellName,
            ref string commcellWebconsoleUrl)
        {
            string className = "dmClient:GetCommcellTypeForMultiCommcell";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                // All three outputs are filled by csClient through ref. An exception is logged and
                // rethrown.
                csClient cs = new csClient(this);
                return cs.GetCommcellTypeForMultiCommcell(
                                            ref commcellTypeInMultiCommcell,
                                            ref commcellName,
                                            ref commcellWebconsoleUrl);
            }
            catch (Exception ex)
            {
                logger.logException(className, ex);
                throw ex;
            }
        }

        public bool GetSPVersionInfo(int clientId, out SPVersionInfo clientVersion)
        {
            // clientVersion is set to null first, so it is defined even if csClient throws before
            // assigning it.
            clientVersion = null;
            csClient csclient = new csClient(this);
            return csclient.GetSPVersionInfo(clientId, out clientVersion);
        }
        public static DataTable GetMailboxesByPreviewStatus(List<string> mailboxGuids, int subclientId, int previewStatus)
        {
            csClient csclient = new csClient();
            // Static pass-through that is not cached. It returns csClient's table.
            return csclient.GetMailboxesByPreviewStatus(mailboxGuids, subclientId, previewStatus);
        }
        public static NameValueMapsList GetMailboxesByPreviewStatus(NameValueMaps inputList)
        {
            LogUtil.LogXMLObject("dmClient:GetMailboxesByPreviewStatus", "Request ", inputList, 0, 5);
            NameValueMapsList output = new NameValueMapsList()
            {
                nameValueMaps = new List<NameValueMaps>()
            };
            // SubclientId must be positive, or CustomException 1001 is thrown before any query
            // runs.
            int subclientId = inputList.GetValue<int>(DbHelper.DbInOutParam.SubclientId);
            if (subclientId <= 0)
            {
                throw new CustomException(1001, string.Format("SubclientId [{0}] is not valid", subclientId));
            }
            List<string> mailboxGuids = inputList.GetValues(DbHelper.DbInOutParam.MailboxGuids);
            int previewStatus = inputList.GetValue<int>(DbHelper.DbInOutParam.PreviewStatus);

            DataTable dt = GetMailboxesByPreviewStatus(mailboxGuids, subclientId, previewStatus);
            if (dt?.Rows?.Count > 0)
            {
                // Each row becomes one NameValueMaps holding only the user GUID. The request and
                // the response are both logged at level 5.
                foreach (DataRow row in dt.Rows)
                {
                    NameValueMaps output_nameValueMaps = new NameValueMaps();
                    string userGuid = row.Field<string>(EAPPEmailConfigPolicyAssoc.userGUID.ToString());
                    output_nameValueMaps.AddValue(DbHelper.DbInOutParam.UserGuid, userGuid);
                    output.nameValueMaps.Add(output_nameValueMaps);
                }
            }
            LogUtil.LogXMLObject("dmClient:GetMailboxesByPreviewStatus", "Response ", output, 0, 5);
            return output;
        }

        public static DataTable GetLastActivePreviewPath(List<string> smtp, int subclientId)
        {
            csClient csclient = new csClient();
            // Static pass-through that is not cached.
            return csclient.GetLastActivePreviewPath(smtp, subclientId);
        }
        public static NameValueMapsList GetLastActivePreviewPath(NameValueMaps inputList)
        {
            LogUtil.LogXMLObject("dmClient:GetLastActivePreviewPath", "Request ", inputList, 0, 5);
            NameValueMapsList output = new NameValueMapsList()
            {
                nameValueMaps = new List<NameValueMaps>()
            };
            int subclientId = inputList.GetValue<int>(DbHelper.DbInOutParam.SubclientId);
            if (subclientId <= 0)
            {
                throw new CustomException(1001, string.Format("SubclientId [{0}] is not valid", subclientId));
            }

            List<string> smtp = inputList.GetValues(DbHelper.DbInOutParam.SMTPs);
            // An empty or null SMTP list is rejected with CustomException 1001, in addition to the
            // subclient id check above.
            if ((smtp?.Count ?? 0) == 0)
            {
                throw new CustomException(1001, "SMTPs input is missing");
            }
            DataTable dt = GetLastActivePreviewPath(smtp, subclientId);

            if (dt?.Rows?.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    NameValueMaps output_nameValueMaps = new NameValueMaps();
                    // Each output map carries the row's SMTP, user GUID and preview path under the
                    // matching DbInOutParam names.
                    output_nameValueMaps.AddValue(DbHelper.DbInOutParam.SMTP, row.Field<string>("smtp"));
                    string userGuid = row.Field<string>(EAPPEmailConfigPolicyAssoc.userGUID.ToString());
                    output_nameValueMaps.AddValue(DbHelper.DbInOutParam.UserGuid, userGuid);
                    output_nameValueMaps.AddValue(DbHelper.DbInOutParam.PreviewPath, row.Field<string>("previewPath"));
                    output.nameValueMaps.Add(output_nameValueMaps);
                }
            }
            LogUtil.LogXMLObject("dmClient:GetLastActivePreviewPath", "Response ", output, 0, 5);
            return output;
        }

        public Dictionary<int, List<string>> GetShardUrlsForMultinodeDatasources(IEnumerable<int> multinodeDsIds)
        {
            string className = "dmClient:GetShardUrlsForMultinodeDatasources";
            var result = new Dictionary<int, List<string>>();
            var idsNotInCache = new HashSet<int>();

            // Each id is checked in the custom cache. Only a List<string> counts as a hit, and the
            // rest are collected for a single routes request.
            foreach (var id in multinodeDsIds)
            {
                // check multimode datasource in multinodeDatasource collection 
                object multiNodeDses = CacheImpl.Get(string.Format("SHARD_SOLR_URLS_FOR_MULTINODEDSID_{0}", id),
                                                        "SHARD_SOLR_URLS_FOR_MULTINODEDSID");

                if (multiNodeDses != null && multiNodeDses is List<string>)
                {
                    result[id] = multiNodeDses as List<string>;
                }
                else
                {
                    idsNotInCache.Add(id);
                }
            }
            if (idsNotInCache.Count > 0)
            {
                LogUtil.getLogger().DebugLvl(className, 3, "Request to get routes for multinode datasources[" + string.Join(",", idsNotInCache) + "]");

                SEGetDataSourceRoutesReq req = new SEGetDataSourceRoutesReq();
                req.federatedDataSourceIds = new List<int>(idsNotInCache);
                dbDataSourceRoutesHandler ctrl = new dbDataSourceRoutesHandler();

                DataTable dataSourceRouteTable = ctrl.GetRoutes(req);
                SEGetDataSourceRoutesResp resp = new SEGetDataSourceRoutesResp();
                if (dataSourceRouteTable != null && dataSourceRouteTable.Rows.Count > 0)
                {
                    // The routes arrive as XML in the first column of the first row. When there
                    // are no rows, resp.routes stays null and the loop below does nothing.
                    string xmlResp = dataSourceRouteTable.Rows[0].Field<string>(0);
                    resp.routes = new SEDataSourceRoutes();
                    XmlManagedMsg.XMLDecoder.ReadXml(xmlResp, resp.routes);
                }
                // iterate data source routes
                foreach (SEDataSourceRoutesFDS dataSourceRoute in resp.routes?.routes ?? Enumerable.Empty<SEDataSourceRoutesFDS>())
                {
                    string key = string.Format("SHARD_SOLR_URLS_FOR_MULTINODEDSID_{0}", dataSourceRoute.federatedDataSourceId);
                    List<string> shardClient = new List<string>();

                    foreach (var entry in dataSourceRoute.entries)
                    {
                        // Each entry becomes host, ":" plus port, the literal "/solr" segment and
                        // "/" plus core name. For example, host "h1", port 20000 and core "c1"
                        // give "h1:20000/solr/c1".
                        shardClient.Add(string.Format("{0}{1}{2}/{3}",
                                                      entry.routeNode.clientEntity.hostName,
                                                      ":" + entry.routeNode.portNumber.ToString(),
                                                      "/solr",
                                                      entry.coreName));
                    }
                    // A route with no entries is not cached and stays in idsNotInCache, so it
                    // leads to the error below.
                    if (shardClient.Count > 0)
                    {
                        // Cached with 1200 as the first expiry argument, then removed from the
                        // unresolved set.
                        CacheImpl.AddToCustomEntityWithExpiry(key, shardClient, "SHARD_SOLR_URLS_FOR_MULTINODEDSID", 20 * 60, 0);
                        LogUtil.getLogger().DebugLvl(className, 3,
                                                     string.Format("Cached Shard list [{0}] for multinode datasource [{1}]",
                                                                   string.Join(",", shardClient),
                                                                   dataSourceRoute.federatedDataSourceId));

                        result[dataSourceRoute.federatedDataSourceId] = shardClient;
                        idsNotInCache.Remove(dataSourceRoute.federatedDataSourceId);
                    }
                }
            }
            if(idsNotInCache.Count > 0)
            {
                // some multinode datasources could not be resolved to shards; this constitutes an error
                // and the caller of this method should fail upon the throw

                throw new CustomException(1002, "Failed to get shards for multinode datasources[" + string.Join(",", idsNotInCache) + "]");
            }
            return result;
        }
        public bool IsV2Schema(int subclientId, string roleName)
        {
            // A null server list means false, and otherwise the answer comes from the list's
            // IsV2Schema extension.
            List<CIServer> servers = new dmFastServer().getEngineInfoByRole(subclientId, roleName);
            if (servers == null)
            {
                return false;
            }
            else
            {
                return servers.IsV2Schema();
            }
        }
        public Dictionary<int, SubclientDataSourceInfo> GetSubclientDataSourceInfo(List<int> subclientIds)
        {
            Dictionary<int, SubclientDataSourceInfo> subclients = null;
            csClient csclient = new csClient();
            DataTable dt = csclient.GetSubclientDataSourceInfo(subclientIds); ;
            // Returns null when there are no rows, rather than an empty dictionary.
            if (dt?.Rows?.Count > 0)
            {
                subclients = new Dictionary<int, SubclientDataSourceInfo>();
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    SubclientDataSourceInfo subclient = new SubclientDataSourceInfo();
                    subclient.DataSourceId = dt.Rows[i].Field<int>(dmClient.Columns_SubclientDataSource.DataSourceId.ToString());
                    subclient.CloudId = dt.Rows[i].Field<int>(dmClient.Columns_SubclientDataSource.CloudId.ToString());
                    // Enum.ToObject turns the int column into CloudServerType. It accepts values
                    // that are not defined members.
                    subclient.CloudType = (CloudServerType)(Enum.ToObject(typeof(CloudServerType), dt.Rows[i].Field<int>(dmClient.Columns_SubclientDataSource.CloudType.ToString())));
                    subclient.SubClientId = dt.Rows[i].Field<int>(dmClient.Columns_SubclientDataSource.SubClientId.ToString());
                    subclient.AppType = dt.Rows[i].Field<int>(dmClient.Columns_SubclientDataSource.AppType.ToString());
                    subclient.Property = dt.Rows[i].Field<string>(dmClient.Columns_SubclientDataSource.Property.ToString());
                    // CaseClient is true for any positive value in the column.
                    subclient.CaseClient = dt.Rows[i].Field<int>(dmClient.Columns_SubclientDataSource.CaseClient.ToString()) > 0;
                    
                    // Keyed by subclient id, so a repeated id overwrites the earlier row instead
                    // of throwing.
                    subclients[subclient.SubClientId] = subclient;
                }
            }
            return subclients;
        }

        public Dictionary<int, int> GetSubclientsCloudId(List<int> subclientIds)
        {
            csClient csclient = new csClient();
            DataTable dt = csclient.GetSubclientCloudIds(subclientIds); ;

            // The dictionary is keyed by cloudId and holds cloudType, not subclient ids. Two
            // subclients in the same cloud make ToDictionary throw ArgumentException.
            return dt.AsEnumerable().ToDictionary(
                                    row => row.Field<int>("cloudId"),
                                    row => row.Field<int>("cloudType"));
        }
        public bool AppModifyIndexServerForCI(IndexingMsg.ModifyIndexServerForCIReq req)
        {
            csClient csclient = new csClient();
            // Not cached. It returns csClient's success flag for the modify request.
            return csclient.AppModifyIndexServerForCI(req);
        }

        public long GetLastPlayedJobId(int subclientId, bool useDataSourceProperty = true)
        {
            csClient csClient = new csClient();
            long retVal = 0;
            DataTable dt = csClient.GetLastPlayedJobId(subclientId, useDataSourceProperty);

            if (dt?.Rows?.Count > 0)
            {
                // Only the first row is read, and a null lastPlayedJobId becomes 0, the same as
                // when there are no rows.
                retVal = dt.Rows[0].Field<long?>("lastPlayedJobId") ?? 0;
            }

            return retVal;
        }
        public int findIndexgatewayClient(List<CIServer> indexServers)
        {
            csClient csclient = new csClient();
            // Not cached. It returns the client id that csClient selects from the given servers.
            return csclient.findIndexgatewayClient(indexServers);
        }

        public IndexingMsg.GetIndexingVersionResp AppGetIndexingVersionForThisClient(IndexingMsg.GetIndexingVersionReq req)
        {
            csClient csclient = new csClient();
            // Not cached. It returns csClient's response object for the request.
            return csclient.AppGetIndexingVersionForThisClient(req);
        }

        public static string getKeyForCIServerLookup(int subClientId, int cloudId, CIServers ciServers, int? includeSearchEngine, string roleName, string corePrefix)
        {
            string cacheLookup = null;
            // With no servers, the key has five parts. For example, subclient 5 with null role and
            // prefix, cloud 2 and no search-engine flag gives "GET_CI_SERVER_SUBCLIENT_5___2_0".
            if ((ciServers?.listOfCIServer?.Count ?? 0) == 0)
            {
                cacheLookup = string.Format("GET_CI_SERVER_SUBCLIENT_{0}_{1}_{2}_{3}_{4}",
                                            subClientId,
                                            roleName ?? "",
                                            corePrefix ?? "",
                                            cloudId,
                                            includeSearchEngine?? 0);
            }
            else if(ciServers != null && ciServers.listOfCIServer?.Count == 1)
            {
                string entityGuid = ciServers.listOfCIServer[0].entityGUID ?? "";
                // A single server adds its entity type, lower-cased GUID, index server id and
                // recovery point. This happens only if it has a GUID or a positive id or recovery
                // point.
                if (entityGuid.Length > 0 || ciServers.listOfCIServer[0].indexServerClientId > 0 || ciServers.listOfCIServer[0].recoveryPointId > 0)
                {
                    cacheLookup = string.Format("GET_CI_SERVER_SUBCLIENT_{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}",
                                            subClientId,
                                            roleName ?? "",
                                            corePrefix ?? "",
                                            cloudId,
                                            includeSearchEngine ?? 0,
                                            ciServers.listOfCIServer[0].entityType,
                                            entityGuid.ToLower(),
                                            ciServers.listOfCIServer[0].indexServerClientId,
                                            ciServers.listOfCIServer[0].recoveryPointId);
                }
            }
            // Returns null for two or more servers, or for one server with none of those
            // identifiers. Callers then get no key.
            return cacheLookup;
        }
        public static VSVendor GetVSVendorFromInstanceType(int vmInstanceType)
        {
            VirtualServerInstanceType vmInstanceEnum = default(VirtualServerInstanceType);
            // Enum.TryParse accepts the numeric text of vmInstanceType. A value that fails to
            // parse leaves the default enum value, and any value not listed below maps to UNKNOWN.
            Enum.TryParse(vmInstanceType.ToString(), out vmInstanceEnum);
            switch (vmInstanceEnum)
            {
                case VirtualServerInstanceType.VSA_SERVER_TYPE:
                    return VSVendor.VMWARE;
                case VirtualServerInstanceType.VSA_SERVER_AGGREGATE_TYPE:
                    return VSVendor.VMWARE_AGGREGATE;
                case VirtualServerInstanceType.HYPERV_SERVER_TYPE:
                    return VSVendor.HYPERV;
                case VirtualServerInstanceType.HYPERV_SERVER_AGGREGATE_TYPE:
                    return VSVendor.HYPERV_AGGREGATE;
                case VirtualServerInstanceType.RHEV_SERVER_TYPE:
                    return VSVendor.RHEV;
                case VirtualServerInstanceType.RHEV_SERVER_AGGREGATE_TYPE:
                    return VSVendor.RHEV_AGGREGATE;
                case VirtualServerInstanceType.HYPERV_SERVER_SCVMM_TYPE:
                    return VSVendor.HYPERV_SCVMM;
                case VirtualServerInstanceType.HYPERV_SERVER_AGGREGATE_SCVMM_TYPE:
                    return VSVendor.HYPERV_AGGREGATE_SCVMM;
                case VirtualServerInstanceType.CISCO_UCS_SERVER_TYPE:
                    return VSVendor.AMAZON_EC2;
                case VirtualServerInstanceType.CISCO_UCS_SERVER_AGGREGATE_TYPE:
                    return VSVendor.AMAZON_EC2_AGGREGATE;
                case VirtualServerInstanceType.SERVER_WITH_AGENT_TYPE:
                    return VSVendor.AGENT_BASED;
                case VirtualServerInstanceType.VNC_NETFLEX_SERVER_TYPE:
                    return VSVendor.NETFLEX;
                case VirtualServerInstanceType.VNC_NETFLEX_SERVER_AGGREGATE_TYPE:
                    return VSVendor.NETFLEX_AGGREGATE;
                case VirtualServerInstanceType.VNC_AZURE_SERVER_TYPE:
                    return VSVendor.AZURE;
                case VirtualServerInstanceType.VNC_AZURE_SERVER_AGGREGATE_TYPE:
                    return VSVendor.AZURE_AGGREGATE;
                case VirtualServerInstanceType.VSA_SDK_SERVER_TYPE:
                    return VSVendor.VMWARE_SDK;
                case VirtualServerInstanceType.VNC_GOOGLE_COMPUTE_ENGINE_SERVER_TYPE:
                    return VSVendor.AMAZON_RHV_GOOGLE;
                case VirtualServerInstanceType.VNC_GOOGLE_COMPUTE_ENGINE_AGGREGATE_TYPE:
                    return VSVendor.AMAZON_RHV_GOOGLE_AGGREGATE;
                default:
                    return VSVendor.UNKNOWN;
            }
        }
        #endregion
    }
}

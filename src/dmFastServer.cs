/*
 * Looks up content indexing, search and analytics server data, mostly by handing each call to a
 * csFastServer DAO and keeping results in CacheImpl under string keys. Engine lists for each
 * subclient are cached as raw XML with an expiry of 600 and turned back into CIServer lists on
 * every read. Server tables are cached as DataTables behind double-checked locks on two static
 * lock objects. Several lookups also cache an empty result, as the "NULL" marker or an empty
 * CIServers XML, so a miss is not queried again during the caching period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using AppMsg;
using ApiMsg;
using DM2ContentIndexingMsg;
using DM2WebDB.DorneNia;
using DM2WebDB.dmInterface;
using DM2WebDB.SQL2005;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using XmlManagedMsg;

namespace DM2WebDB
{
    public class dmFastServer : dbBase, IdmFastServer
    {
        /// <summary>
        /// Serializes cache misses of GetFastServers with returnAll true and of
        /// GetAnalyticsEngineOfSimPackageType, so those two lookups also wait on each other.
        /// </summary>
        private static readonly object dbLockObjectFastServers = new object();
        /// <summary>
        /// Serializes cache misses of GetFastServers with returnAll false, independently of the
        /// other lock.
        /// </summary>
        private static readonly object dbLockObjectAdminFastServers = new object();

        /// <summary>
        /// Zero-based column ordinals for rows of the server table, in declaration order:
        /// serverName is 0 and serverType is 14.
        /// </summary>
        public enum Columns_GetFastServers
        {
            serverName = 0,
            clientId,
            clientName,
            cloudId,
            hostName,
            baseport,
            version,
            type,
            engineName,
            context,
            cloudType,
            indexServerClientId,
            internalCloudName,
            indexServerPoolClientId,
            serverType
        }

        /// <summary>
        /// Column ordinals for GetShareNamePair rows: dirName 0, shareName 1.
        /// </summary>
        public enum Columns_GetShareNamePair
        {
            dirName = 0,
            shareName
        }

        /// <summary>
        /// Column ordinals for preferred-client rows: CloudId 0, ClientId 1,
        /// TotalCvCloudShardsOnNode 2.
        /// </summary>
        public enum Columns_GetPrefferedClients
        {
            CloudId = 0,
            ClientId,
            TotalCvCloudShardsOnNode
        }


        public dmFastServer()
        {
        }

        /// <summary>
        /// Copies every key of v into this instance, so csFastServer DAOs built from this see the
        /// caller's values.
        /// </summary>
        public dmFastServer(dbBase v)
        {
            foreach (string key in v.dmKeys())
                this[key] = v[key];

        }

        /// <summary>
        /// Factory returning a new instance through the IdmFastServer interface; the overload below
        /// copies v's values first.
        /// </summary>
        public static IdmFastServer instance()
        {
            return (new dmFastServer());
        }

        public static IdmFastServer instance(dbBase v)
        {
            return (new dmFastServer(v));
        }

        /// <summary>
        /// Cached default: returnAll false with exchange index servers included, which reads the
        /// key CI_SERVER_NODES_INFO_False_True.
        /// </summary>
        public DataTable GetFastServers()
        {
            return GetFastServers(false, true);
        }

        /// <summary>
        /// Not cached; each call builds a new DAO and returns its download center server.
        /// </summary>
        public CIServer getDownloadCenterSearchServer()
        {
            var csFastServerDao = new csFastServer();

            return csFastServerDao.getDownloadCenterCloud();
        }
        /// <summary>
        /// Merges engine lists for many subclients. Duplicate IDs are queried once, and a subclient
        /// whose lookup throws is logged at level 1 and skipped. Servers are keyed by cIServerURL,
        /// so the last server seen for a URL wins and entries with a null or empty URL are dropped.
        /// For example, IDs 5, 5, 7 make two lookups, and if both return the same URL the result
        /// holds one server.
        /// </summary>
        public List<CIServer> getEngineInfoByRole(List<int> subClientIds, string roleName, string useCorePrefix = "", int cloudId = 0, CIServers ciServers = null, int? includeSearchEngine = null)
        {
            Dictionary<string, CIServer> engInfo = new Dictionary<string, CIServer>();
            foreach (var subClientId in subClientIds.Distinct())
            {
                List<CIServer> list = null;
                try
                {
                    list = getEngineInfoByRole(subClientId, roleName, useCorePrefix, cloudId, ciServers, includeSearchEngine);
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().DebugLvl("dmFastServer:getEngineInfoByRole", 1, string.Format("Failed to get server information for subclient [{0}] Exception: [{1}]   StackTrace:[{2}]", subClientId, e.Message, e.StackTrace));
                }
                if (list != null)
                {
                    // The switch to 0 sticks for every later subclient in the loop, and the new
                    // value is passed to their cache key lookup and DAO call as well.
                    if (list.Any(server => server.serverType != CloudServerType.CVClient && server.serverType != CloudServerType.VSA))
                    {
                        //Do not search for search engine servers. 
                        //One of the requested clients is not a CVClient.
                        includeSearchEngine = 0;
                    }
                    foreach (CIServer server in list)
                    {
                        if (!string.IsNullOrEmpty(server?.cIServerURL))
                        {
                            engInfo[server.cIServerURL] = server;
                        }
                    }
                }
            }

            return engInfo.Values.ToList<CIServer>();
        }

        /// <summary>
        /// Decides whether a deserialized server list may be cached: true when servers or its list
        /// is null, or when the list reports HasCollectionName(); false for a non-null list without
        /// one.
        /// </summary>
        protected bool DoCacheCIServer(CIServers servers)
        {
            bool cacheCIServer = false;

            if (servers?.listOfCIServer is null)
            {
                cacheCIServer = true;
            }
            else if (servers?.listOfCIServer?.HasCollectionName() == true)
            {
                cacheCIServer = true;
            }

            return cacheCIServer;
        }

        /// <summary>
        /// Returns the engine list for one subclient, from cache when possible. The key comes from
        /// dmClient.getKeyForCIServerLookup; a null key turns off both the cache read and the cache
        /// write. On a miss the DAO's XML is deserialized and, if DoCacheCIServer allows, the raw
        /// XML string (not the list) is stored with an expiry of 600. A blank DAO result is logged
        /// as an error, returns null and is not cached.
        /// </summary>
        public List<CIServer> getEngineInfoByRole(int subClientId, string roleName, string useCorePrefix = "", int cloudId = 0, CIServers ciServers = null, int? includeSearchEngine = null)
        {
            string methodName = "dmFastServer::getEngineInfoByRole";
            List<CIServer> result = null;
            string key = dmClient.getKeyForCIServerLookup(subClientId, cloudId, ciServers, includeSearchEngine, roleName, useCorePrefix);
            object cached = key != null ? CacheImpl.Get(key, CacheImpl.CacheEntity.CIServers) : null;

            // Only a string entry counts as a hit; any other value under the key takes the DAO
            // path.
            if (cached != null && cached is string)
            {
                var ciServersDeserial = new CIServers();
                XMLHelper.ReadXml((string)cached, ciServersDeserial);
                result = ciServersDeserial?.listOfCIServer;
                LogUtil.getLogger().DebugLvl(methodName, 10, string.Format("Fetched from cache for subclient {0} with {1}", subClientId, cached));
            }
            else
            {
                var csFastServerDao = new csFastServer();

                string ciInfo = csFastServerDao.getEngineInfoByRole(subClientId, roleName, useCorePrefix, cloudId, ciServers, includeSearchEngine);
                if (!string.IsNullOrWhiteSpace(ciInfo))
                {
                    var ciServersDeserial = new CIServers();
                    XMLHelper.ReadXml(ciInfo, ciServersDeserial);
                    result = ciServersDeserial?.listOfCIServer;

                    if (key != null)
                    {
                        if (DoCacheCIServer(ciServersDeserial))
                        {
                            CacheImpl.AddWithExpiry(key, ciInfo, CacheImpl.CacheEntity.CIServers, 600);
                            LogUtil.getLogger().DebugLvl(methodName, 4, string.Format("Cached server info for subclient {0} with {1}", subClientId, ciInfo));
                        }
                    }
                }
                else
                {
                    LogUtil.getLogger().Error(methodName, string.Format("No output returned for input subclient {0}", subClientId));
                }
            }
            return result;
        }

        public DataTable GetEntityExtractionServers(List<int> ciCloudIDList)
        {
            var CIServerDao = new csFastServer();

            return CIServerDao.GetEntityExtractionServers(ciCloudIDList);
        }

        /// <summary>
        /// With returnValueForUI the cache is skipped entirely, neither read nor filled. Otherwise
        /// the key holds only returnAll and returnExchangeIndexServers, so userGUID does not
        /// separate entries: whichever caller first fills, for example,
        /// CI_SERVER_NODES_INFO_True_False decides the table that every later caller with those
        /// flags gets.
        /// </summary>
        public DataTable GetFastServers(bool returnAll, bool returnExchangeIndexServers = true, bool returnValueForUI = false, string userGUID = "")
        {
            DataTable cachedDataTable = null;

            if (returnValueForUI)
            {
                // Hence if we need to display it on UI, data should be fresh
                var sqlFastServer = new csFastServer(this);
                cachedDataTable = sqlFastServer.GetFastServers(returnAll, returnExchangeIndexServers, returnValueForUI, userGUID);
            }
            else
            {
                var key = $"CI_SERVER_NODES_INFO_{returnAll}_{returnExchangeIndexServers}";
                cachedDataTable = CacheImpl.Get(key, CacheImpl.CacheEntity.QuickSearch) as DataTable;
                // Each returnAll value has its own lock, so a miss for one flag does not block
                // loading the other.
                object lockobj = returnAll ? dbLockObjectFastServers : dbLockObjectAdminFastServers;

                if (cachedDataTable == null)
                {
                    lock (lockobj)
                    {
                        // Checked again inside the lock so threads queued behind the first loader
                        // reuse its table instead of querying again.
                        cachedDataTable = CacheImpl.Get(key, CacheImpl.CacheEntity.QuickSearch) as DataTable;

                        if (cachedDataTable == null)
                        {
                            var sqlFastServer = new csFastServer(this);
                            cachedDataTable = sqlFastServer.GetFastServers(returnAll, returnExchangeIndexServers, returnValueForUI, userGUID);

                            CacheImpl.Add(key, cachedDataTable, CacheImpl.CacheEntity.QuickSearch); // Adding empty entry if response data was empty to avoid subsequest calls during caching period
                        }
                    }
                }
            }

            return cachedDataTable;
        }

        /// <summary>
        /// Pass-through to a DAO built from this instance; the result is not cached.
        /// </summary>
        public DataTable getAllReviewSetServers()
        {
            var sqlFS = new csFastServer(this);
            return sqlFS.getAllReviewSetServers();
        }

        public DataTable GetAnalyticsEngineByType(string type, int userId)
        {
            var sqlegdAnalytics = new csFastServer(this);
            return sqlegdAnalytics.GetAnalyticsEngineByType(type, userId);
        }

        /// <summary>
        /// Exceptions from the DAO are logged and swallowed, so callers get null on failure as well
        /// as whenever the DAO itself returns null.
        /// </summary>
        public DataTable GetPreferredClientsForCloudId(int cloudId, string type, DM2PreferredClientSortClause sortClause)
        {
            LogUtil.getLogger().DebugLvl("dmFastServer::GetPreferredClientIdsForCloudId", 1,
                                          string.Format("Executing DM2GetPreferredClientIdForCloudId to get the cliendIds for cloudId [{0}]",
                                                     cloudId));

            DataTable dt = null;
            try
            {
                var csGetPrefferredClients = new csFastServer(this);
                dt = csGetPrefferredClients.GetPreferredClientsForCloudId(cloudId, type, sortClause);
            }
            catch (Exception excep)
            {
                LogUtil.getLogger().logException("dmFastServer::GetPreferredClientIdsForCloudId", excep);
            }
            return dt;
        }

        public DataTable GetFLAServers(List<int> clientIdList)
        {
            var csFLAServers = new csFastServer(this);
            return csFLAServers.GetFLAServers(clientIdList);
        }

        /// <summary>
        /// This methods returns list of servers which can be used for searching/analytics
        /// </summary>
        /// <param name="simPackageId">
        /// 3/4: Search/Analytics
        /// 17: IM_SP
        /// 20: VSA
        /// </param>
        /// <param name="roleType"> Role type</param>
        /// <returns>List of all eligible analytics servers</returns>
        public DataTable GetAnalyticsEngineOfSimPackageType(int simPackageId, string roleType = null, ContentIndexing_Target_App appType = default)
        {
            // The key holds all three arguments; a null roleType leaves an empty segment, so null
            // and an empty string share one entry.
            var key = $"CI_SERVER_WITH_SIM_PACKAGE_ID_{simPackageId}_{roleType}_{appType}";
            var cachedDataTable = CacheImpl.Get(key, CacheImpl.CacheEntity.QuickSearch) as DataTable;

            if (cachedDataTable == null)
            {
                // Shares the returnAll lock of GetFastServers, so misses here and there run one at
                // a time.
                lock (dbLockObjectFastServers)
                {
                    cachedDataTable = CacheImpl.Get(key, CacheImpl.CacheEntity.QuickSearch) as DataTable;

                    if (cachedDataTable == null)
                    {
                        // Built without copying this instance's values.
                        var sqlAnalyticsEngine = new csFastServer();
                        cachedDataTable = sqlAnalyticsEngine.GetAnalyticsEngineOfSimPackageType(simPackageId, roleType, appType);

                        CacheImpl.Add(key, cachedDataTable, CacheImpl.CacheEntity.QuickSearch);
                    }
                }
            }

            return cachedDataTable;
        }

        public DataTable GetMathAnalyticsServers(List<int> idList, SearchReqType reqType)
        {
            var sqlMSP = new csFastServer(this);
            return sqlMSP.GetMathAnalyticsServer(idList, reqType);
        }

        public DataTable GetShareNamePair(int clientId, int appTypeId)
        {
            csFastServer csFastServerDao = new csFastServer(this);
            return csFastServerDao.GetShareNamePair(clientId, appTypeId);
        }
        
        /// <summary>
        /// This method returns cloudId for given subclientId
        /// </summary>
        /// <param name="subClientId"> subclient ID for which cloudId is needed</param>
        /// <returns>cloudId</returns>
        public int getCloudIdForSubClient(int subClientId)
        {
            return (getCloudId(subClientId, 0));
        }

        /// <summary>
        /// This method returns DefaultIndex path for given client
        /// </summary>
        /// <param name="clientID">Client ID</param>
        /// <returns>Returns DefaultIndex path</returns>
        public string GetDefaultAnalyticsIndexPath(int clientID, string suffixPath = "")
        {
            csFastServer csFastServerDao = new csFastServer(this);
            return csFastServerDao.GetDefaultAnalyticsIndexPath(clientID, suffixPath);
        }

        /// <summary>
        /// This method returns cloudId for given subclientId and backupsetId
        /// </summary>
        /// <param name="subClientId"> subclient ID for which cloudId is needed</param>
        /// <returns>cloudId</returns>
        public int getCloudId(int subClientId, int backupsetId)
        {
            string key = string.Format("CloudId_{0}_{1}", subClientId, backupsetId);
            int cloudId = 0;
            object cached = CacheImpl.Get(key, CacheImpl.CacheEntity.CIServers);

            if (cached != null)
            {
                cloudId = Convert.ToInt32(cached);                
            }
            else
            {
                var sqlFastServer = new csFastServer(this);
                cloudId = sqlFastServer.getCloudId(subClientId, backupsetId);
                CacheImpl.Add(key, cloudId, CacheImpl.CacheEntity.CIServers);
            }
            return cloudId;
        }

        /// <summary>
        /// Maps exchange index server cloud IDs to their search provider subtype, cached under
        /// VirtualExchangeCloudIds. When the DAO finds no rows, the string marker "NULL" is cached
        /// instead. That first call returns an empty map, while later calls that find the marker
        /// return null, so callers must handle both.
        /// </summary>
        public Dictionary<int, SearchProviderSubType> GetExchangeIndexServerClouds()
        {
            Dictionary<int, SearchProviderSubType> cloudIds = new Dictionary<int, SearchProviderSubType>();

            string noVirtualCloudIdsEntry = "NULL";
            string key = "VirtualExchangeCloudIds";
            object cached = CacheImpl.Get(key, CacheImpl.CacheEntity.CIServers);

            if (cached != null)
            {
                if (cached.ToString().Equals(noVirtualCloudIdsEntry))
                {
                    // This should avoid repeated DB calls for the entire cache period in case there are no virtual cloud IDs
                    return null;
                }
                cloudIds = cached as Dictionary<int, SearchProviderSubType>;   
            }
            else
            {
                LogUtil.getLogger().DebugLvl("GetExchangeIndexServerCloudIds", 2, "Information not found in cache. Reading it from CS DB");
                var csFastServerDao = new csFastServer();
                var dataTable = csFastServerDao.GetExchangeIndexServerClouds();
                if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
                {
                    LogUtil.getLogger().DebugLvl("GetExchangeIndexServerCloudIds", 2, "Could not find any exchange index server cloudIds");
                    CacheImpl.Add(key, noVirtualCloudIdsEntry, CacheImpl.CacheEntity.CIServers);
                }
                else
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // flags 4 maps to Circular_Aggregation and 2 to Virtual_Cloud; any other
                        // value keeps the Circular_Aggregation default. A repeated cloudId keeps
                        // the subtype of its last row.
                        int cloudId = row.Field<int>("cloudId");
                        int flags = row.Field<int>("flags");
                        SearchProviderSubType searchProviderSubType = (SearchProviderSubType)CVConstants.QSearchProviderSubType.Circular_Aggregation;

                        if (flags == 4)
                        {
                            searchProviderSubType = (SearchProviderSubType)CVConstants.QSearchProviderSubType.Circular_Aggregation;
                        }
                        else if (flags == 2)
                        {
                            searchProviderSubType = (SearchProviderSubType)CVConstants.QSearchProviderSubType.Virtual_Cloud;
                        }

                        cloudIds[cloudId] = searchProviderSubType;
                    }

                    CacheImpl.Add(key, cloudIds, CacheImpl.CacheEntity.CIServers);
                }
            }

            return cloudIds;
        }

        /// <summary>
        /// Uses a new instance carrying no values to read the cached map. Returns true with the
        /// stored subtype only when the map exists and holds cloudId, otherwise false with subType
        /// at its default.
        /// </summary>
        public static bool IsExchangeIndexServerCloud(int cloudId, out SearchProviderSubType subType)
        {
            bool isExchangeCloud = false;
            subType = default(SearchProviderSubType);

            dmFastServer fs = new dmFastServer();
            var map = fs.GetExchangeIndexServerClouds();
            if( map != null && map.ContainsKey(cloudId) )
            {
                isExchangeCloud = true;
                subType = map[cloudId];
            }

            return isExchangeCloud;
        }

        /// <summary>
        /// Returns the virtual cloud search engines for one cloud, cached per cloud as XML under
        /// VirtualExchangeCloudSearchEngines_{cloudId}. A null or empty cached string triggers the
        /// DAO call. When the DAO returns blank, the XML of an empty CIServers is cached, so later
        /// calls read an empty list from cache; the current call still parses the DAO's own result.
        /// </summary>
        public static List<CIServer> AppGetExchangeVirtualClouds(int cloudId)
        {
            string key = $"VirtualExchangeCloudSearchEngines_{cloudId}";
            var cached = CacheImpl.Get(key, CacheImpl.CacheEntity.CIServers);
            string ciInfo = cached?.ToString();

            CIServers ciServersDeserial = new CIServers();

            if (string.IsNullOrEmpty(ciInfo)) // Let's avoid DB call when cache already has the information
            {
                csFastServer csFastServerDao = new csFastServer();
                ciInfo = csFastServerDao.AppGetExchangeVirtualClouds(cloudId);

                // Don't cache for further processing and quick DB retrieve when there is no virtual cloud info
                if (!string.IsNullOrWhiteSpace(ciInfo))
                {
                    CacheImpl.Add(key, ciInfo, CacheImpl.CacheEntity.CIServers);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmFastServer:AppGetExchangeVirtualClouds", 2, "Virtual cloud returns NULL. Caching empty ciserver to avoid subsequent db calls");
                    CacheImpl.Add(key, XMLEncoder.encode(ciServersDeserial), CacheImpl.CacheEntity.CIServers); // Adding empty entry if response data was empty to avoid subsequest calls during caching period
                }
            }

            XMLHelper.ReadXml(ciInfo, ciServersDeserial); 
            
            return ciServersDeserial?.listOfCIServer;
        }


        public DM2ContentIndexingMsg.CIServer GetSharepointInfo(int ClientId)
        {
            // Not cached; a new DAO carrying no copied values is used on each call.
            csFastServer csFastServer = new csFastServer();
            DM2ContentIndexingMsg.CIServer server = null;
            object result = csFastServer.GetSharepointInfo(ClientId);

            // Only a CIServer is returned; any other result type comes back as null.
            if (result != null && result is DM2ContentIndexingMsg.CIServer)
            {
                server = (DM2ContentIndexingMsg.CIServer)result;
            }

            return server;
        }
    }
}

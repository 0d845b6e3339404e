/*
 * Wraps csSearchHandler for search views, handlers, federated views and reports, and adds caching
 * through CacheImpl for three lookups. The default handler of a data source is cached for 300
 * seconds, and the collection names per source type for 900 seconds. A search view's status type
 * is added with CacheImpl.Add and no expiry argument. ESESearchView numbers search-view fields 0
 * to 13, SESearchViewAttribute holds bit flags, and GetSearchViewEntityType maps a status type to
 * an entity type. The other methods forward their arguments to a new csSearchHandler and return
 * its DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DM2WebDB.DorneNia.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.DM2Cache;

namespace DM2WebDB.sea {
		public class dbSearchHandler
		{
			public enum ESESearchView {
				SearchViewId = 0,
				DataSourceId = 1,
				DataSourceName =2,
				DataSourceType = 3,
				SearchViewName=4,
				ViewInfo=5,
				OwnerUserID=6,
				Status=7,
				Attribute=8,
				CreateTime=9,
				ModifiedBy=10,
				ModifiedTime=11,
				ReferenceId=12,
				OwnerType=13
			};

			/// <summary>
			/// Each member is a single bit (0x02, 0x04, 0x08, 0x10), so values can be combined; no
			/// member uses 0x01, and NONE is 0.
			/// </summary>
			public enum SESearchViewAttribute
			{
				NONE=0,
				DEFAULT = 0x02,
				MARKED_DELETION = 0x04,
				AUTO_CREATED = 0x08,
				BASE_DEFAULT_REPORT=0x010,
			};

			public enum SESearchViewStatusTypes{
				SearchView = 0,
				Handler = 1,
				Federated = 2,
				Reports = 3
			};
			/// <summary>
			/// errorCode and errorMessage are passed by ref so csSearchHandler can write them back
			/// to the caller.
			/// </summary>
			public DataTable UpdateSearchView(int userId, DM2ContentIndexingMsg.SESearchView searchView, SESearchViewStatusTypes statusType, ref int errorCode, ref String errorMessage)
			{
				return new csSearchHandler().UpdateSearchView(userId, searchView, statusType, ref errorCode, ref errorMessage);
			}

			public DataTable GetSearchView(int userId, int dataSourceId, int searchViewId, SESearchViewStatusTypes statusType, int start, int batchCnt, bool fetchCoreInfo = false, String searchViewIds = "", int permissionId = 0)
			{
				return new csSearchHandler().GetSearchView(userId, dataSourceId, searchViewId, statusType, start, batchCnt, fetchCoreInfo, searchViewIds, permissionId);
			}

			/// <summary>
			/// Same query as GetSearchView, with start and batchCnt both 0 and fetchCoreInfo forced
			/// to true.
			/// </summary>
			public DataTable GetSearchViewWithCollectionInfo(int userId, int dataSourceId, int searchViewId, SESearchViewStatusTypes statusType, String searchViewIds, int permissionId)
			{ 
				return new csSearchHandler().GetSearchView(userId, dataSourceId, searchViewId, statusType, 0, 0, true, searchViewIds, permissionId);
			}

			public DataTable GetSearchViewDetails(int userId, List<int> searchViewIds, bool fetchCoreInfo, int permissionId)
			{
				return new csSearchHandler().GetSearchViewDetails(userId, searchViewIds, fetchCoreInfo, permissionId);
			}
			
			public DataTable DeleteSearchView(int userId, int searchViewId, SESearchViewStatusTypes statusType)
			{
				return new csSearchHandler().DeleteSearchView(userId, searchViewId, statusType);
			}

			/// <summary>
			/// Convenience overload that discards the found search view id.
			/// </summary>
			public bool IsDefaultHandlerExists(int datasourceId)
			{
				int searchViewId = 0;
				return IsDefaultHandlerExists(datasourceId, ref searchViewId);
			}

			/// <summary>
			/// Checks the cache first, keyed by datasource id; for example, datasource 7 uses
			/// DATASOURCE_7_HANDLER. On a hit, the cached id is returned and existence is taken as
			/// true. On a miss, it asks csSearchHandler and caches the id only when a default
			/// handler exists, so a missing handler is looked up again on every call.
			/// </summary>
			public bool IsDefaultHandlerExists(int datasourceId, ref int searchViewId)
			{
				DM2WebLib.EvDebugDM2Wrapper logger = LogUtil.getLogger();
				String cacheKey = String.Format("DATASOURCE_{0}_HANDLER", datasourceId);
				object oSearchViewId = CacheImpl.Get(cacheKey);
				Boolean defaultSearchViewExist = false;

				if (oSearchViewId != null)
				{
					logger.DebugLvl("dbSearchHandler::IsDefaultHandlerExists", DM2WebLib.Debug.LOG_LEVEL_QUERY, String.Format("Get values from cache. DatasourceId: [{0}]", datasourceId));
					// The cache holds a boxed int here, so this unboxing cast depends on nothing
					// else storing another type under this key.
					searchViewId = (int)oSearchViewId;
					defaultSearchViewExist = true;
				}
				else
				{
					logger.DebugLvl("dbSearchHandler::IsDefaultHandlerExists", DM2WebLib.Debug.LOG_LEVEL_QUERY, String.Format("Get values from DB. DatasourceId: [{0}]", datasourceId));
					defaultSearchViewExist = new csSearchHandler().IsDefaultHandlerExists(datasourceId, ref searchViewId);

					if (defaultSearchViewExist)
					{
						// Cache the value for certain period of time, search views are not user dependent hence removed from the cache key
						logger.DebugLvl("dbSearchHandler::IsDefaultHandlerExists", DM2WebLib.Debug.LOG_LEVEL_QUERY, String.Format("Add values to cache. DatasourceId: [{0}]", datasourceId));
						// Because entries live for 300 seconds, a handler change made elsewhere
						// may not be seen for up to that long.
						CacheImpl.AddWithExpiry(cacheKey, searchViewId, CacheImpl.CacheEntity.RegistryProperties, 300 /* Data should not be stale for long */);
					}
				}

				return defaultSearchViewExist;
			}

			public bool IsHandlerExists(int datasourceId, string handlerName, ref int searchViewId)
			{
				return new csSearchHandler().IsHandlerExists(datasourceId, handlerName, ref searchViewId);
			}

			public DataTable GetDynamicFederatedDataSourceInfo(int userid, int entityTypeId, string entityIds, string handlerName, bool applyExtendedFileSecurityFilter, string datasourceTypeName, bool reportsSearch, out string errorMessage)
			{
				return new csSearchHandler().GetDynamicFederatedDataSourceInfo(userid, entityTypeId, entityIds, handlerName, applyExtendedFileSecurityFilter, datasourceTypeName, reportsSearch, out errorMessage);
			}

			/// <summary>
			/// Returns the cached set for the source type when present. Otherwise it builds the set
			/// from the first column of each row, skipping null or empty names, and caches it for
			/// 900 seconds even when it is empty.
			/// </summary>
			public HashSet<string> GetAllCollections (string sourceType)
			{
				DataTable result = null;
				DM2WebLib.EvDebugDM2Wrapper logger = LogUtil.getLogger();
				String cacheKey = String.Format("IndexServerCollectionsOfType{0}", sourceType);
				HashSet<String> indexServerCollections = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.Collections) as HashSet<string>;
				if (indexServerCollections == null)
				{
					indexServerCollections = new HashSet<String>();
					result = new csSearchHandler().GetAllCollections(sourceType);
					if (result?.Rows?.Count == 0)
					{
						logger.DebugLvl("dbSearchHandler:GetAllCollections", DM2WebLib.Debug.LOG_LEVEL_INFO, "No collection info exists for data source with source type " + sourceType);
					}
					else
					{
						logger.DebugLvl("dbSearchHandler:GetAllCollections", DM2WebLib.Debug.LOG_LEVEL_NOTICE, String.Format("Data source with source type {0} has # {1} collections.", sourceType, result.Rows.Count));
						foreach (DataRow row in result.Rows)
						{
							string collectionName = row.Field<string>(0);
							if (!string.IsNullOrEmpty(collectionName))
							{
								// Duplicate names collapse into one entry because the result is a
								// HashSet.
								indexServerCollections.Add(collectionName);
							}
						}
					}

					CacheImpl.AddWithExpiry(cacheKey, indexServerCollections, CacheImpl.CacheEntity.Collections, 900 /* In sec */);
				}
				// Logs the full comma-joined set on both the cache path and the database path.
				logger.DebugLvl("dbSearchHandler:GetAllCollections", DM2WebLib.Debug.LOG_LEVEL_QUERY, "Following collections of source type "+ sourceType+" found: [" + String.Join(",", indexServerCollections) + "]");
				return indexServerCollections;
			}

			/*
				This reads the status type of a search view using search view id
			*/
			public SESearchViewStatusTypes GetSearchViewStatusType(int searchviewId)
			{
				String dbTag = "dbSearchHandler::GetSearchViewType";
				DM2WebLib.EvDebugDM2Wrapper logger = LogUtil.getLogger();
				// Handler is only a starting value; every path either overwrites it or throws.
				SESearchViewStatusTypes retStatus = SESearchViewStatusTypes.Handler;

				// Ids of 0 or below throw a plain Exception, not the CustomException that the
				// dbEdiscovery wrappers use.
				if(searchviewId <= 0)
				{
					throw new Exception(String.Format("Invalid searchview Id : [{0}]", searchviewId));
				}

				String cacheKey = String.Format("SEARCHVIEW_STATUS_TYPE_{0}", searchviewId);
				object oSearchViewStatus = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.RegistryProperties);
				if (oSearchViewStatus != null)
				{
					retStatus = (SESearchViewStatusTypes)oSearchViewStatus;
					logger.DebugLvl(dbTag, DM2WebLib.Debug.LOG_LEVEL_QUERY, "Found searchview status type from cache: [" + retStatus.ToString() + "]");
				}
				else
				{
					int searchViewType = new csSearchHandler().GetSearchViewStatusType(searchviewId);

					// Only 0 to 3 are defined in SESearchViewStatusTypes. For example, 2 is cached
					// and returned as Federated, while 5 throws and nothing is cached.
					if (Enum.IsDefined(typeof(SESearchViewStatusTypes), searchViewType))
					{
						retStatus = (SESearchViewStatusTypes)searchViewType;
						// this will not change
						CacheImpl.Add(cacheKey, retStatus, CacheImpl.CacheEntity.RegistryProperties);
					}
					else
					{
						throw new Exception(String.Format("Unable to get searchview status type for this searchview id: [{0}]", searchviewId));
					}
				}

				return retStatus;
			}

			/// <summary>
			/// Handler maps to SEARCH_HANDLER; every other status type, including Federated and
			/// Reports, maps to BROWSEVIEW.
			/// </summary>
			public static CvEntitiesMsg.EntityType GetSearchViewEntityType(SESearchViewStatusTypes statusType)
			{
				CvEntitiesMsg.EntityType entityType = CvEntitiesMsg.EntityType.BROWSEVIEW;
				if ( statusType== SESearchViewStatusTypes.Handler)
				entityType = CvEntitiesMsg.EntityType.SEARCH_HANDLER;
				return entityType;
			}
		}
}

#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;

using DM2ContentIndexingMsg;
using DM2WebDB.SQL2005;

using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;


#endregion Using Directives

namespace DM2WebDB
{
    public class dmPanelColumnConfig : dbBase
    {
        public enum Columns
        {
            ColumnName = 0,
            ResourceKey,
            PropertyName,
            DisplayOrder,
            Alignment,
            Width,
            PanelTypeId,
        };

        public dmPanelColumnConfig() : base() { }
        
        public dmPanelColumnConfig(dbBase v):this()
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Gets Panel Column Configuration from DB
        /// </summary>
        /// <param name="siteMode">K3.0 / Unifier</param>
        /// <param name="panelType">SearchPanel/SearchResultsList/SearchFilterPanel/PropertyView</param>
        /// <returns></returns>
        public DataTable GetPanelColumnConfig(string siteMode, string panelType)
        {
            LogUtil.getLogger().DebugLvl("dmPanelColumnConfig ::GetPanelColumnConfig", 5, "Received Parameters : siteMode[{0}], groupId[{1}]", siteMode, panelType);
            return new sqlPanelColumnConfig(this).Select(siteMode, panelType);
        }

        private static object ColumnLockObj = new Object();  // Synchronization lock object

        /// <summary>
        /// Builds and returns a global list of any custom columns configured as dynamic display columns. Uses a cached 
        /// instance of the list, if available. If not available, it polls the database to build the list and caches it.
        /// </summary>
        /// <returns>A list of dynamic display columns.</returns>
        public List<string> getDynamicDisplayColumns(SiteMode siteMode)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            List<string> siteToDynamicColumnShowList = null;
            try
            {
                // Cache key under which the list of dynamic columns are maintained.
                string cacheKey = string.Format("DynamicDisplayColumnsForSite_{0}", siteMode.ToString());
                // Each site mode gets its own lock object, kept in the cache, so a reload for one
                // site does not block the others.
                string cacheGetLockKey = string.Format("DBCallLockOfColumnConfigForSite_{0}", siteMode.ToString());
                object cacheGetLockObj = null;

                var item = CacheImpl.Get(cacheKey);
                siteToDynamicColumnShowList = item != null ? item as List<string> : null;

                // First lets see if the list is in the cache. This is a fast path.
                if (siteToDynamicColumnShowList == null)
                {
                    logger.DebugLvl("dmPanelColumnConfig::getDynamicDisplayColumns", 4, "List of dynamic display columns not found in cache for site: {0}", siteMode.ToString());

                    // The cache is not valid. We need to poll the DB. This is the slow path. Multiple threads may get in here 
                    // so we need to serialize access. Use a lock object tied to the SiteMode
                    cacheGetLockObj = CacheImpl.Get(cacheGetLockKey);
                    if (cacheGetLockObj == null)
                    {
                        // The global lock only guards creating the per-site lock object; the
                        // database call itself runs under the per-site lock.
                        lock (ColumnLockObj)
                        {
                            cacheGetLockObj = CacheImpl.Get(cacheGetLockKey);
                            if (cacheGetLockObj == null)
                            {
                                // Optimistically add and move forward
                                cacheGetLockObj = new Object();
                                CacheImpl.Add(cacheGetLockKey, cacheGetLockObj);
                            }
                        }
                    }
 
                    lock(cacheGetLockObj)
                    {
                        // The cache is read again after taking the lock, so threads that were
                        // waiting reuse the list that the first thread built.
                        item = CacheImpl.Get(cacheKey);
                        siteToDynamicColumnShowList = item != null ? item as List<string> : null;

                        // Check to see if another thread populated the cache while we waited for the lock.
                        // This is reduntant but worth the test.
                        if (siteToDynamicColumnShowList == null)
                        {
                            // We know the list is not in cache and we can grab the lock first. Build the list now.
                            DataTable tbl = null;
                            sqlPanelColumnConfig colConfigObj = new sqlPanelColumnConfig(this);
                            tbl = colConfigObj.SelectCustomColumns((int)siteMode);

                            if (tbl != null && tbl.Rows.Count > 0)
                            {
                                siteToDynamicColumnShowList = new List<string>();
                                DataRow[] dynamicColumnSearchResults = tbl.Select();
                                foreach (DataRow rec in dynamicColumnSearchResults)
                                {
                                    siteToDynamicColumnShowList.Add(Convert.ToString(rec[dmPanelColumnConfig.Columns.PropertyName.ToString()]));
                                }
                                // No expiry is set, so a configuration change is not picked up
                                // while this cache entry exists.
                                CacheImpl.AddWithNoExpiration(cacheKey, siteToDynamicColumnShowList);
                            }
                            else
                            {
                                // An empty list is cached when nothing is configured, so later
                                // calls skip the database.
                                CacheImpl.AddWithNoExpiration(cacheKey, new List<string>());
                            }
                        }
                    }
                }
                else
                {
                    if (siteToDynamicColumnShowList.Count > 0)
                    {
                        logger.DebugLvl("dmPanelColumnConfig::getDynamicDisplayColumns", 10, "List of dynamic display columns found in cache for site: {0}. Columns: {1}",
                                        siteMode.ToString(), StringUtil.ToCommaSepValue<string>(siteToDynamicColumnShowList, i => i.ToString()));
                    }
                }
            }
            catch (Exception e)
            {
                logger.logException("dmPanelColumnConfig::getDynamicDisplayColumns", e);
            }

            return siteToDynamicColumnShowList;
        }
    }
}

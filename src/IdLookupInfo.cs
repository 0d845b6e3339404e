using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB
{
    /// <summary>
    /// Lookup cache over ids. Each id's info is kept in DM2Cache under CacheKey formatted with the
    /// id. GetInfo returns the cached entries and fetches the missing ones in one ExecuteDBCall,
    /// caching what comes back.
    /// An entry that IsPartialData reports as incomplete is fetched again on each lookup; it is
    /// cached only when CachePartialData is on, and then it is what GetInfo falls back to when
    /// the database returns nothing for that id. Ids still without info get GetMissingInfo.
    /// </summary>
    public abstract class IdLookupInfo<TKey, TValue>
    {
        /// <summary>
        /// Cache key format; {0} is replaced by the id.
        /// </summary>
        protected abstract string CacheKey { get; }

        /// <summary>
        /// Whether entries that IsPartialData reports as incomplete are cached too.
        /// </summary>
        protected virtual bool CachePartialData => false;

        protected virtual bool IsPartialData(TValue info)
        {
            return false;
        }

        /// <summary>
        /// Info given for an id that neither the cache nor the database has; the default adds
        /// nothing to the result.
        /// </summary>
        protected virtual TValue GetMissingInfo(TKey id)
        {
            return default(TValue);
        }

        /// <summary>
        /// Reads the info of the given ids from the database, keyed by id.
        /// </summary>
        protected abstract Dictionary<TKey, TValue> ExecuteDBCall(List<TKey> ids);

        /// <summary>
        /// Returns the info of the given ids, keyed by id. Returns null for a null id list or
        /// when the database call fails.
        /// </summary>
        public Dictionary<TKey, TValue> GetInfo(List<TKey> ids)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string function = GetType().Name + "::GetInfo";

            if (ids == null)
            {
                return null;
            }

            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            Dictionary<TKey, TValue> partialEntries = new Dictionary<TKey, TValue>();
            List<TKey> missingIds = new List<TKey>();

            foreach (TKey id in ids.Distinct())
            {
                object cached = DM2Cache.CacheImpl.Get(string.Format(CacheKey, id));
                if (cached is TValue info)
                {
                    if (!IsPartialData(info))
                    {
                        result[id] = info;
                        continue;
                    }
                    partialEntries[id] = info;
                }
                missingIds.Add(id);
            }

            logger.DebugLvl(function, 5, "Found [{0}] of [{1}] ids in cache, fetching [{2}]", result.Count, result.Count + missingIds.Count, string.Join(",", missingIds));
            if (missingIds.Count == 0)
            {
                return result;
            }

            Dictionary<TKey, TValue> fetched;
            try
            {
                fetched = ExecuteDBCall(missingIds);
            }
            catch (Exception e)
            {
                logger.logException(function, e);
                return null;
            }

            foreach (TKey id in missingIds)
            {
                TValue info;
                if (fetched != null && fetched.TryGetValue(id, out info) && info != null)
                {
                    if (CachePartialData || !IsPartialData(info))
                    {
                        DM2Cache.CacheImpl.Add(string.Format(CacheKey, id), info);
                    }
                }
                else if (!partialEntries.TryGetValue(id, out info))
                {
                    info = GetMissingInfo(id);
                    if (info == null)
                    {
                        continue;
                    }
                    if (CachePartialData || !IsPartialData(info))
                    {
                        DM2Cache.CacheImpl.Add(string.Format(CacheKey, id), info);
                    }
                }
                result[id] = info;
            }
            return result;
        }
    }
}

/*
 * Reads single moniker values and localized moniker name lists, serving each from the cache and
 * falling back to a csMoniker database query on a miss. Results found in the database are cached
 * under keys built from the lookup arguments. Empty results are not cached, so those lookups reach
 * the database on every call.
 */
#region Using Directives
using System;
using System.Collections.Generic;

using System.Data;

using DM2ContentIndexingMsg;

using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;

using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;
#endregion Using Directives

namespace DM2WebDB
{
    public class dmMoniker : dbBase
    {
        /// <summary>
        /// Member names double as column names through ToString(), e.g. Columns.Value reads the
        /// "Value" column, so renaming a member changes which column is read.
        /// </summary>
        public enum Columns {
            Id = 0,
            MonikerType,
            SubType,
            Name,
            Attribute,
            Value,
            Enabled, 
            DisplayName,
        };

        public dmMoniker():base() {}

        public dmMoniker(dbBase v):this()
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// The key is MonikerValues_ plus the name. A cached entry that is not a string, or is
        /// empty, counts as a miss. Returns the Value column of the first row, or null when the
        /// query returns no rows.
        /// </summary>
        public string GetMonikerValue(string monikerName)
        {
            string value = null;

            string key = string.Format("MonikerValues_{0}", monikerName);
            Object valueMonikerObject = (Object)CacheImpl.Get(key, CacheImpl.CacheEntity.eMoniker);
            if (valueMonikerObject != null)
            {
                value = valueMonikerObject as string;
            }

            //cached value was not found, get from DB
            if (string.IsNullOrEmpty(value))
            {
                DataTable tbl = new csMoniker().GetMonikerValue(monikerName);
                if (tbl != null && tbl.Rows != null && tbl.Rows.Count > 0)
                {
                    value = tbl.Rows[0].Field<string>(Columns.Value.ToString());

                    //add value to cache
                    if (!string.IsNullOrEmpty(value))
                    {
                        CacheImpl.Add(key, value,CacheImpl.CacheEntity.eMoniker);
                    }
                }
            }
            return value;
        }

        public Dictionary<string, string> GetMonikerNames(MonikerType type, int localeId)
        {
            // Check cache first;
            Dictionary<string, string> monikerList = null;
            // Keyed per type and locale, e.g. type 3 with locale 1033 gives MonikerNames_3_1033.
            string key = string.Format("MonikerNames_{0}_{1}", (int)type, localeId);
            
            Object valueMonikerObject = (Object)CacheImpl.Get(key, CacheImpl.CacheEntity.eMoniker);
            if (valueMonikerObject != null)
            {
                monikerList = valueMonikerObject as Dictionary<string, string>;
            }
            
            // Cache value not found. Get from DB
            if (monikerList == null)
            {
                DataTable tbl = null;
                tbl = new csMoniker().GetMonikerNames(type, localeId);
                if (tbl != null && tbl.Rows != null && tbl.Rows.Count > 0)
                {
                    monikerList = new Dictionary<string, string>();
                    // Maps each Name to its DisplayName; if a name repeats, the later row's
                    // display name wins. With no rows nothing is cached and null is returned.
                    foreach (DataRow dr in tbl.Rows)
                    {
                        monikerList[dr.Field<string>(Columns.Name.ToString())] = dr.Field<string>(Columns.DisplayName.ToString());
                    }

                    // add monikerList into the cache
                    CacheImpl.Add(key, monikerList, CacheImpl.CacheEntity.eMoniker);
                }
            }
            return monikerList;
        }       
    }
}

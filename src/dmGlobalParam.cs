/*
 * Reads and updates named system configuration values, most of them looked up in a shared
 * in-memory cache before the csGlobalParam database layer. GetGlobalParam is the central read
 * path: it checks the GlobalParam cache, falls back to the database, and caches misses under a
 * sentinel so absent parameters are not queried again; the typed helpers and several properties
 * build on it. Other members keep their own cache entries, some under the Documentation or
 * ServiceCatalog entity, and cache the converted value with their own defaults. UpdateGlobalParam
 * clears only the GlobalParam cache entry before writing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DM2WebDB.DorneNia;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using System.Data.SqlClient;
using DM2WebDB.SQL2005;
using System.Linq;


namespace DM2WebDB
{
    public class dmGlobalParam : dbBase
    {
        // 
        // MessageCenter Sysconfig params
        //
        public static bool GenerateOriginalAttachmentDuringCI
        {
            // A missing parameter gives false. Once the parameter is set, only False in any case
            // turns this off, so values such as 0 or no read as true. Each read creates a new
            // dmGlobalParam and goes through the cached GetGlobalParam path.
            get
            {
                bool ret = false;
                Object param = new dmGlobalParam().GetGlobalParam("GenerateOriginalAttachmentDuringCI");
                if (param != null)
                {
                    ret = String.Compare(Boolean.FalseString, param.ToString(), StringComparison.InvariantCultureIgnoreCase) != 0;
                }
                return ret;
            }
        }
        public int ImplicitSearchByDisplayNameForEmailFields
        {
            get
            {
                int ret = 0;
                Object param = GetGlobalParam("ImplicitSearchByDisplayNameForEmailFields");
                if (param != null)
                {
                    // TryParse writes 0 when the text isn't an integer, so a value such as abc
                    // yields 0, the same as a missing parameter.
                    int.TryParse(param.ToString(), out ret);
                }
                return ret;
            }
        }

        /// <summary>
        /// Path segments searched for in the WebConsoleURL parameter; the console URL properties
        /// cut the URL at the first match.
        /// </summary>
        private readonly string webconsoleprefix = @"webconsole";
        private readonly string adminconsoleprefix = @"adminconsole";

        public dmGlobalParam() : base()
        {
        }
        public dmGlobalParam(dbBase v) : this()
        {
  
            // Copies every key the source exposes through dmKeys, null values included, with no
            // filtering by column.
            foreach (string s in v.dmKeys())
            {
                    this[s] = v[s];
            }
        }
        public bool GetGlobalParamAsBoolean(string paramName, bool defaultValue)
        {
            bool retValue = defaultValue;
            // Boolean.TryParse accepts only true or false, in any case. A missing parameter
            // reaches TryParse as null and fails, so both that and text such as 1 or yes give
            // defaultValue.
            if (!Boolean.TryParse(GetGlobalParam(paramName)?.ToString(), out retValue))
            {
                retValue = defaultValue;
            }
            return retValue;
        }

        public string GetGlobalParamAsString(string paramName)
        {
            return GetGlobalParam(paramName)?.ToString();
        }
        //
        // paramName : The name of the parameter to search for in the database.
        // The database is the GxGlobalParam table, which has two parameters
        // param name and value. A NULL would be returned if not found.
        //
        public Object GetGlobalParam(string paramName)
        {
            EvDebugDM2Wrapper ob = LogUtil.getLogger();
            Object val = null;
            // Stored in the cache in place of a missing value, because a null entry would look the
            // same as a cache miss. It is turned back into null before returning, so callers get
            // null.
            string nullval = "CV0X12NULLCV0X12VALUECV0X12";// a dummy string used to indicate a null value among others

            // A blank name skips all lookups and returns null after the debug log below.
            if (!String.IsNullOrWhiteSpace(paramName))
            {
                val = DM2Cache.CacheImpl.Get(paramName, DM2Cache.CacheImpl.CacheEntity.GlobalParam);
                // The cache-miss branch returns directly, so the sentinel check below applies only
                // to values found in the cache.
                if(val == null) //No entry found in cache
                {
                    if (paramName != null && paramName.Length > 0)
                    {
                        try
                        {

                            val = new csGlobalParam(this).GetGlobalParam(paramName);
                            // Caching the sentinel for a missing parameter lets later calls return
                            // null without querying the database until the entry is removed, for
                            // example by UpdateGlobalParam.
                            DM2Cache.CacheImpl.Add(paramName, val ?? nullval, DM2Cache.CacheImpl.CacheEntity.GlobalParam);
                            if (val == null)
                            {

                                ob.DebugLvl("dmGlobalParam::GetGlobalParam", 2, "Value for param [{0}] not found in database. Default value could be used by caller.", paramName);
                            }
                            else
                            {
                                ob.DebugLvl("dmGlobalParam::GetGlobalParam", 2, "Adding param [{0}] with value [{1}] to cache ", paramName, val);
                            }
                        }
                        catch (Exception ae)
                        {

                            ob.logException("dmGlobalParam::GetGlobalParam", ae);
                            // A database failure is logged and reported as null, and nothing is
                            // cached, so the next call tries the database again.
                            val = null;
                        }
                    }
                    else
                    {
                        ob.DebugLvl("dmGlobalParam::GetGlobalParam", 2, "Input Param Name is empty.");
                    }
                    return val;
                }
            }

            ob.DebugLvl("dmGlobalParam::GetGlobalParam", 10, "Global param value is [{0}] for param name [{1}]", val, paramName);
            // For example, a first call for an absent name caches the sentinel and returns null
            // from the database branch; a second call finds the sentinel here and also returns
            // null.
            if(val != null && val.ToString().Equals(nullval))
            {
                val = null;
            }
            return val;
        }

        /// <summary> 
        /// <para>paramName : Parameter name which is in database</para>
        /// <para>value : Parameter Value</para>
        /// <para>updateModifiedtime : update param CSModified time column in database. default to true</para>
        /// </summary>
        public static bool UpdateGlobalParam(string paramName, string value, bool updateModifiedTime = true)
        {
            // Removing the cache entry before writing makes the next GetGlobalParam read go to the
            // database. Entries under other cache entities, such as the Documentation and
            // ServiceCatalog ones read by the properties below, are not cleared here.
            DM2Cache.CacheImpl.Remove(paramName, DM2Cache.CacheImpl.CacheEntity.GlobalParam);
            return new csGlobalParam().UpdateGlobalParam(paramName, value, updateModifiedTime);
        }
        //
        // Get a bunch of parameters by their names and value pairs
        //
        public Dictionary<String, string> getGlobalParams(List<String> names)
        {
            EvDebugDM2Wrapper ob = LogUtil.getLogger();
            DataTable dataTable = null;

            Dictionary<String, string> result = new Dictionary<string, string>();

            try
            {
                // Names are sent as one comma-joined string, for example A,B, and an empty list
                // gives an empty string. Names with no matching row simply have no key in the
                // result.
                string nameLastName = String.Join("," , names);
                dataTable = new csGlobalParam(this).GetGlobalParams(nameLastName);
                if ((dataTable != null) && (dataTable.Rows.Count > 0))
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // A later row overwrites an earlier one with the same name, and a DBNull
                        // value converts to an empty string.
                        result [row [csGlobalParam.Columns_GetGlobalParam.name.ToString()].ToString()] = row [csGlobalParam.Columns_GetGlobalParam.value.ToString ()].ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // On failure the rows already copied stay in the result, so it may be partial or
                // empty rather than null.
                ob.logException("csGlobalParam::getGlobalParams", ex);
            }

            return result;
        }

        //
        // Convenient method for calling sp_GetGlobalParam and returning TFA documnetation URL
        //
        public string RelativeTFADocumentationURL
        {
            get
            {
                string result = string.Empty;
                string defaultLink = @"/v11/article?p=features/two_factor_auth/c_tfa_pin_mobile_apps.htm";

                // Reads the Documentation cache entity, not the GlobalParam one used by
                // GetGlobalParam. This key is shared with TFADocumentationURL, so either property
                // fills it for the other.
                object objRelURL = DM2Cache.CacheImpl.Get(@"TFADocumentationRelativeURL", DM2Cache.CacheImpl.CacheEntity.Documentation);
                if (objRelURL == null || String.IsNullOrWhiteSpace(objRelURL.ToString()))
                {
                    objRelURL = new csGlobalParam(this).GetGlobalParam(@"TFADocumentationRelativeURL");
                    // A blank or missing database value falls back to the default relative link.
                    // The chosen link, default included, is cached, so the database is not queried
                    // again while the entry remains.
                    result = (objRelURL == null || String.IsNullOrWhiteSpace(objRelURL.ToString())) ? defaultLink : objRelURL.ToString();
                    DM2Cache.CacheImpl.Add(@"TFADocumentationRelativeURL", result, DM2Cache.CacheImpl.CacheEntity.Documentation);
                    LogUtil.getLogger ().DebugLvl (@"RelativeTFADocumentationURL", 3, @"Relative URL :[{0}]", result);
                }
                else
                {
                    result = objRelURL.ToString();
                }

                return result;
            }
        }

        public string TFADocumentationURL
        {
            get
            {
                string result = string.Empty;
                string defaultlink = @"http://documentation.pelvevel.com/pelvevel";
                string relativeDefaultLink = string.Empty;
                string defaultRelLink = @"/v11/article?p=features/two_factor_auth/c_tfa_pin_mobile_apps.htm";

                object objRelURL = DM2Cache.CacheImpl.Get(@"TFADocumentationRelativeURL", DM2Cache.CacheImpl.CacheEntity.Documentation);
                object objURL = DM2Cache.CacheImpl.Get(@"LinkToDocumentationWebSite", DM2Cache.CacheImpl.CacheEntity.Documentation);
            
                // The base site link and the relative path are resolved independently, each from
                // the cache, then the database, then its default.
                if (objURL == null || String.IsNullOrWhiteSpace(objURL.ToString()))
                {
                    objURL = new csGlobalParam(this).GetGlobalParam(@"LinkToDocumentationWebSite");
                    result = (objURL == null || String.IsNullOrWhiteSpace(objURL.ToString())) ? defaultlink : objURL.ToString();
                    DM2Cache.CacheImpl.Add(@"LinkToDocumentationWebSite", result, DM2Cache.CacheImpl.CacheEntity.Documentation);
                    LogUtil.getLogger ().DebugLvl (@"TFADocumentationURL", 3, @"Doc URL :[{0}]", result);
                }
                else
                {
                    result = objURL.ToString();
                }

                if (objRelURL == null || String.IsNullOrWhiteSpace(objRelURL.ToString()))
                {
                    objRelURL = new csGlobalParam(this).GetGlobalParam(@"TFADocumentationRelativeURL");
                    relativeDefaultLink = (objRelURL == null || String.IsNullOrWhiteSpace(objRelURL.ToString())) ? defaultRelLink : objRelURL.ToString();
                    DM2Cache.CacheImpl.Add(@"TFADocumentationRelativeURL", relativeDefaultLink, DM2Cache.CacheImpl.CacheEntity.Documentation);
                    LogUtil.getLogger ().DebugLvl (@"RelativeTFADocumentationURL", 3, @"Relative URL :[{0}]", relativeDefaultLink);
                }
                else
                {
                    relativeDefaultLink = objRelURL.ToString();
                }

                // This is plain concatenation with no separator, so the relative path must carry
                // its own leading slash, as the default does. With neither parameter set, the
                // result is the default site link followed by the default relative path.
                return result + relativeDefaultLink;
            }
        }

        public int FailedLoginAttemptLimit
        {
            get
            {
                // Trace: a cache miss leaves MaxValue, and if the database also has nothing,
                // MaxValue is cached and returned. If the cached or stored text isn't an integer,
                // TryParse writes 0, and with no valid database value that 0 is cached and
                // returned.
                int value = Int32.MaxValue;

                Object o = DM2Cache.CacheImpl.Get("FailedLoginAttemptLimit", DM2Cache.CacheImpl.CacheEntity.ServiceCatalog);
                if (null == o
                    || !Int32.TryParse(o.ToString(), out value)
                    )
                {
                    o = (new csGlobalParam(this).GetGlobalParam(@"FailedLoginAttemptLimit"));
                    if (null != o)
                    {
                        Int32.TryParse(o.ToString(), out value);
                    }
                    // The parsed integer is cached, so later reads parse its ToString form back on
                    // the fast path.
                    DM2Cache.CacheImpl.Add(@"FailedLoginAttemptLimit", value, DM2Cache.CacheImpl.CacheEntity.ServiceCatalog);
                    LogUtil.getLogger().DebugLvl(@"FailedLoginAttemptLimit", 3, @"Skip cache check for emails? :[{0}]", value.ToString());
                }
                return value;
            }
        }

        public int AccountLockDuration
        {
            get
            {
                // Same lookup, defaults and zero-on-bad-text behaviour as FailedLoginAttemptLimit,
                // keyed on AccountLockDuration.
                int value = Int32.MaxValue;

                Object o = DM2Cache.CacheImpl.Get("AccountLockDuration", DM2Cache.CacheImpl.CacheEntity.ServiceCatalog);
                if (null == o
                    || !Int32.TryParse(o.ToString(), out value)
                    )
                {
                    o = (new csGlobalParam(this).GetGlobalParam(@"AccountLockDuration"));
                    if (null != o)
                    {
                        Int32.TryParse(o.ToString(), out value);
                    }
                    DM2Cache.CacheImpl.Add(@"AccountLockDuration", value, DM2Cache.CacheImpl.CacheEntity.ServiceCatalog);
                    LogUtil.getLogger().DebugLvl(@"AccountLockDuration", 3, @"Skip cache check for emails? :[{0}]", value.ToString());
                }
                return value;
            }
        }

        //
        // Forward emails (Edit and Forward) Skip cache check
        //
        public bool isEmailRecallCacheCheckToBeSkipped()
        {
            bool value = false;

            Object o = DM2Cache.CacheImpl.Get("SkipEmailsRecallCacheCheck", DM2Cache.CacheImpl.CacheEntity.ServiceCatalog);
            // A cached value that isn't true or false also forces the database read. Missing or
            // unparsable values end up cached as false.
            if (null == o 
                || !Boolean.TryParse(o.ToString(), out value)
                )
            {
               o = (new csGlobalParam(this).GetGlobalParam(@"SkipEmailsRecallCacheCheck"));
               if (null != o)
                {
                Boolean.TryParse(o.ToString(), out value);
                }
               DM2Cache.CacheImpl.Add(@"SkipEmailsRecallCacheCheck", value, DM2Cache.CacheImpl.CacheEntity.ServiceCatalog);
               LogUtil.getLogger().DebugLvl(@"isEmailRecallCacheCheckToBeSkipped", 3, @"Skip cache check for emails? :[{0}]", value.ToString());
            }
            return value;
        }

        public int GetEdiscoveryDefaultAccessNode()
        {
            int nAccessNode = 0;

            try
            {
                List<int> eDiscoveryAccessNodes = null;

                // The as cast yields null when the stored value isn't a string, which leads to a
                // result of 0, the same as an empty parameter.
                string accessNodesFromCache = GetGlobalParam("sGdprAccessNodes") as string;
                if (accessNodesFromCache != null && !string.IsNullOrEmpty (accessNodesFromCache))
                {
                    LogUtil.getLogger().DebugLvl(@"dmGlobalParam:GetEdiscoveryDefaultAccessNode", 10, "List of access nodes from GxGlobalParam: [" + accessNodesFromCache + "]");
                    // For example, 5,abc,-2,7 parses to 5, 0, -2, 7, and the filter keeps only the
                    // positives, giving [5, 7].
                    eDiscoveryAccessNodes = accessNodesFromCache.Split(new []{','})?.Select( (string t) =>
                        {
                            if ( int.TryParse(t, out int accid ))
                            {
                                return accid;
                            }
                            return 0;
                        } )?.Where((int x) =>
                        {
                            return x > 0;
                        } )?.ToList();

                    //
                    // Save in cache, in case (for whatever reason) SP fails
                    //
                    if (eDiscoveryAccessNodes?.Count > 0)
                    {
                        // The list is stored under its own key with no entity argument, and
                        // nothing in this method reads it back.
                        DM2Cache.CacheImpl.Add("EdiscoveryAccessNode", eDiscoveryAccessNodes);
                    }
                }

                if (eDiscoveryAccessNodes?.Count > 0)
                {
                    // The upper bound of Random.Next is exclusive, so any index from 0 to Count-1
                    // can be chosen; with [5, 7] the result is 5 or 7.
                    nAccessNode = eDiscoveryAccessNodes [new Random().Next(0, eDiscoveryAccessNodes.Count)];
                }

                LogUtil.getLogger().DebugLvl(@"dmGlobalParam:GetEdiscoveryDefaultAccessNode", 10, $"Access Node returned: [{nAccessNode}]");
            }
            catch (System.Exception ex)
            {
                // Any failure is logged, and the method returns 0 unless a node had already been
                // picked.
                LogUtil.getLogger().logException("dmGlobalParam:GetEdiscoveryDefaultAccessNode", ex);
            }
            return nAccessNode;
        }

        public static bool HardDeleteIndexServerCollection
        {
            get
            {
                bool ret = true;
                Object param = DM2Cache.CacheImpl.Get("HardDeleteIndexServerCollection", DM2Cache.CacheImpl.CacheEntity.GlobalParam);
                // This key lives in the same GlobalParam cache entity that GetGlobalParam uses, so
                // the entry may be a string or that method's sentinel. Anything that isn't a bool
                // is treated as a miss, and a bool is added.
                if (param == null || !(param is bool))
                {
                    param = new csGlobalParam().GetGlobalParam("HardDeleteIndexServerCollection");
                    if (param != null)
                    {
                        // The default is true. Only a stored False, in any case, disables it, so 0
                        // or no still read as true.
                        ret = String.Compare(Boolean.FalseString, param.ToString(), StringComparison.InvariantCultureIgnoreCase) != 0;
                    }
                    //Add value to Cache
                    DM2Cache.CacheImpl.AddWithExpiry("HardDeleteIndexServerCollection", ret, DM2Cache.CacheImpl.CacheEntity.GlobalParam);
                    LogUtil.getLogger().DebugLvl(@"HardDeleteIndexServerCollection", 3, @"HardDeleteIndexServerCollection :[{0}]", ret);
                }
                else
                {

                    ret = (bool)param;
                }

                return ret;
            }
        }

        public static bool EnableManagedSyncForOutlookContentStore
        {
            get
            {
                bool ret = true;
                Object param = new dmGlobalParam().GetGlobalParam("EnableManagedSyncForOutlookContentStore");
                if (param != null)
                {
                    // This uses the opposite rule to the property above. A missing parameter means
                    // true, but once set only True in any case enables it, so 1 or yes read as
                    // false.
                    ret = String.Compare(Boolean.TrueString, param.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0;
                }
                return ret;
            }
        }

        public string DefaultWebConsoleURL
        {
            get
            {
                var urlStr = new dmGlobalParam().GetGlobalParamAsString("WebConsoleURL");
                // A null URL, or one without the segment, gives -1. For example, ab/webconsole/x
                // finds the segment at 3 and returns ab/webconsole, cut just after it.
                int pos = urlStr?.ToLower()?.IndexOf(webconsoleprefix, StringComparison.OrdinalIgnoreCase) ?? -1;
                // A match at position 0 is rejected too, so a URL that starts with the segment
                // returns null.
                if(pos > 0)
                    return urlStr.Substring(0, (pos + this.webconsoleprefix.Length));
                return null;
            }
        }

        public string DefaultWebConsoleURLPrefix
        {
            get
            {
                var urlStr = new dmGlobalParam().GetGlobalParamAsString("WebConsoleURL");
                int pos = urlStr?.ToLower()?.IndexOf(webconsoleprefix, StringComparison.OrdinalIgnoreCase) ?? -1;
                // For the same example this returns ab/, everything before the segment.
                if(pos > 0)
                    return urlStr.Substring(0, pos);
                return null;
            }
        }

        public string DefaultAdminConsoleURL
        {
            get 
            {
               // Builds on the prefix, so with ab/ the result is ab/adminconsole. The result is
               // null whenever the web console URL gives no prefix.
               var urlStr = DefaultWebConsoleURLPrefix;
               if(!String.IsNullOrEmpty(urlStr))
                {
                    return urlStr + adminconsoleprefix;
                }
               return null;
            }
        }

    }

}

/*
 * Reads, caches and writes rows of the setting table, each holding a name, a value and a creation
 * time. Most reads go through GetSetting, which looks in SETTINGS_LIST_CACHE under the setting's
 * name, falls back to sqlSetting, and caches the answer, including a marker for names that have no
 * row. The static helpers call it and turn the raw value into an int, bool, char, list or enum,
 * with a default for missing or unparsable input. Several of them store their converted value back
 * in the same cache under the same name, so later GetSetting calls for that name return the
 * converted object. Save, Delete and Insert write through sqlSetting.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.SQL2005;
using DM2WebDB.dmInterface;
using DM2WebDB.DorneNia;
using System.Linq;

namespace DM2WebDB
{
    /// <summary>
    /// Module Setting
    /// </summary>
    public class dmSetting : dbBase, IdmSetting
    {
        /// <summary>
        /// Used both as the cache key for the upgrade flag and as a pseudo setting name that
        /// GetSettings answers through isUpgrade instead of the table.
        /// </summary>
        const string IS_UPGRADE = "IS_UPGRADE";
        //class Column
        public enum simAllGalaxyRelColumns
        {
            id = 0,
            release = 1
        }
        /// <summary>
        /// Member names are used through ToString as DataTable column names, so renaming a member
        /// breaks the row lookups in GetSettings and GetSetting.
        /// </summary>
        public enum Columns
        {
            SettingName = 0,
            SettingValue,
            CreateTime,
        }
        //object constuctor
        public dmSetting()
        {
            // Every new instance, including the short-lived ones the static helpers create, is
            // stamped with the current time.
            this[ dmSetting.Columns.CreateTime.ToString()] = DateTime.Now;
        }
        public dmSetting(dbBase v) : this()
        {
            // Runs after the parameterless constructor, so a CreateTime key in v overwrites the
            // time just set.
            foreach (string cl in v.dmKeys())
            {
                this[cl] = v[cl];
            }
        }

        public static IdmSetting instance()
        {
            return new dmSetting();
        }
        
        public static IdmSetting instance(dbBase v)
        {
            return new dmSetting(v);
        }

        /// <summary>
        /// Get Session time out from setting in db, and cache it in memcache temporarily
        /// After reboot server, timeout need to update client window timer
        /// Default => 30 (minutes)
        /// </summary>
        /// <returns>SessionTimeOut (unit is minute)</returns>
        public static int getSessionTimeOut()
        {
            int sessionTimeOut = 30; // Default.
            //cache setting
            object sessionTimeOutFromCache=DM2Cache.CacheImpl.Get("SESSION_TIME_OUT",DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            // A cached value is used only if it parses as a nonzero int. TryParse leaves 0 on
            // failure, so the zero test also catches unparsable text. The entry may hold either
            // the raw value that GetSetting cached under this same key or the int stored below.
            if((sessionTimeOutFromCache==null) ||(!int.TryParse(sessionTimeOutFromCache.ToString(),out sessionTimeOut)||(sessionTimeOut==0)))
            {
                EvDebugDM2Wrapper dbg = LogUtil.getLogger();
                // On a cache miss this may query the database through GetSetting, which returns
                // null for a name that has no row.
                sessionTimeOutFromCache= new dmSetting().GetSetting("SESSION_TIME_OUT");
                // If there is an exception/Invalid value, use default value
                if (sessionTimeOutFromCache == null || !int.TryParse(sessionTimeOutFromCache.ToString(), out sessionTimeOut)|| (sessionTimeOut == 0))
                {
                    // Missing, non-numeric or zero values fall back to 30; for example, a stored
                    // "abc" fails TryParse and gives 30.
                    sessionTimeOut = 30;
                    dbg.DebugLvl("dmSetting::getSessionTimeOut", (int)debuglevel.CVD_TRACE, "Could not get session timeout.Setting to default value [30]. Value in setting table [{0}] ",
                         sessionTimeOutFromCache == null ? "Null/Empty" : sessionTimeOutFromCache.ToString());
                }
                // Negative values are replaced as well: "-5" parses and passes the zero check but
                // ends up as 30, so only positive minutes leave this branch.
                if (sessionTimeOut <= 0)
                {
                    sessionTimeOut = 30;
                }

                dbg.DebugLvl("dmSetting::getSessionTimeOut", (int)debuglevel.CVD_TRACE, "Session Timeout Value : [{0}]", sessionTimeOut);
                // Replaces the cache entry with the final int, so the next call returns it without
                // going to the database.
                DM2Cache.CacheImpl.Add("SESSION_TIME_OUT", sessionTimeOut, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            }
            return sessionTimeOut;
        }

        /// <summary>
        /// Get Persist Session time in minutes for QSDK
        /// </summary>
        /// <returns></returns>
        public static int getQSDKPersistSessionTimeOut()
        {
            // 10080 minutes equals 7 * 24 * 60.
            int qsdkPersistSessionTimeOut = 10080; //7 days
            EvDebugDM2Wrapper dbg = LogUtil.getLogger();


            try
            {
                object sessionTimeOutFromCache = DM2Cache.CacheImpl.Get("QSDK_PERSIST_SESSION_TIME_OUT", DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
                // Uses the same nonzero-int test as getSessionTimeOut, but on a miss the value
                // comes from csSecurity rather than the setting table, and it is cached as
                // returned.
                if ((sessionTimeOutFromCache == null) || (!int.TryParse(sessionTimeOutFromCache.ToString(), out qsdkPersistSessionTimeOut) || (qsdkPersistSessionTimeOut == 0)))
                {                   
                    qsdkPersistSessionTimeOut = new csSecurity().GetGlobalQSDKSessionTimeout();
                    dbg.DebugLvl("dmSetting::getQSDKPersistSessionTimeOut", (int)debuglevel.CVD_TRACE, "Persist QSDK Session Timeout Value : [{0}]", qsdkPersistSessionTimeOut);
                    DM2Cache.CacheImpl.Add("QSDK_PERSIST_SESSION_TIME_OUT", qsdkPersistSessionTimeOut, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
                }                
            }
            catch (Exception ex)
            {
                // Exceptions from the cache or from csSecurity are logged and not rethrown.
                dbg.logException("dmSetting::getQSDKPersistSessionTimeOut", ex);
            }
            return qsdkPersistSessionTimeOut;
        }

        public static int GetTimeoutInMSForRetrieveAPI()
        {
            // 300000 ms. If Convert.ToInt32 fails on non-numeric text, the exception is swallowed
            // and the default stays.
            int value = 5*60*1000;	//	5 mins

            try
            {
                object reportIntervalInMS =
                new dmSetting().GetSetting("RETRIEVE_API_TIMEOUT_MS");

                if (reportIntervalInMS != null)
                {
                    value = Convert.ToInt32(reportIntervalInMS);
                }
            }
            catch { }

            return value;
        }

        public static int GetRetrievePollIntervalInMS()
        {
            // 10000 ms, with the same read and fallback steps as GetTimeoutInMSForRetrieveAPI.
            int value = 10*1000;	//	10 seconds

            try
            {
                object reportIntervalInMS =
                new dmSetting().GetSetting("RETRIEVE_POLL_INTERVAL_MS");

                if (reportIntervalInMS != null)
                {
                    value = Convert.ToInt32(reportIntervalInMS);
                }
            }
            catch { }

            return value;
        }


        /// <summary>
        /// Check if disable to add to index option is set for power restores
        /// </summary>
        /// <param name="isSolrCloudData">flag used to check whether add session to power restore is for solr or solr cloud</param>
        /// <returns></returns>
        public static bool IsAddToIndexDisabledForPowerRestores(bool isSolrCloudData)
        {
            bool value = false;
            // For cloud data the result is true without reading the setting; otherwise a missing
            // or non-boolean setting also gives true.
            if (isSolrCloudData)
            {
                // For cloud trigger to add session for power restores always set as false
                value = true;
            }
            else
            {
                value = GetSettingBoolValue("DisableAddToIndexForPowerRestores", true);
            }
            return value;
        }

        /// <summary>
        /// Check whether display mode value is correct, 
        /// Available Modes are : Mailbox,Indexes
        /// </summary>
        /// <param name="value">Display Mode</param>
        /// <returns>True/False</returns>
        public static bool IsValidExhcangeServerDisplay(int value)
        {
            // Valid when value has no bits outside the union of MailStores and Indexes, so either
            // flag, both flags, or 0 pass, and any other bit fails.
            if ((value & ((int)ExchangeServerDisplayMode.MailStores | (int)ExchangeServerDisplayMode.Indexes)) == value)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get Exchange Server Display Mode from cache / Setting
        /// Default : Mailstors
        /// </summary>
        /// <returns></returns>
        public static ExchangeServerDisplayMode GetExchangeServerDisplayMode()
        {
            // Cached in SERVER_GROUP_SERVER_CACHE rather than the settings cache, and stored there
            // as the validated int.
            object displayMode= DM2Cache.CacheImpl.Get("ExchangeIndexServerDisplayMode", DM2Cache.CacheImpl.CacheEntity.SERVER_GROUP_SERVER_CACHE);
            int defaultMode = (int)ExchangeServerDisplayMode.MailStores;
            if (displayMode == null)
            {
                dmSetting settings = new dmSetting();
                // Lookup order is the cache, then the setting table, then the global param.
                displayMode = settings.GetSetting("ExchangeIndexServerDisplayMode");
                if (displayMode == null)
                {
                    // Get from global param
                    dmGlobalParam globalParams = new dmGlobalParam();
                    displayMode = globalParams.GetGlobalParam("ExchangeIndexServerDisplayMode");
                }
                if (displayMode != null)
	            {
                    // Convert.ToInt32 throws on non-numeric text, and nothing here catches it. A
                    // numeric value that fails the bit check falls back to MailStores.
                    int value = Convert.ToInt32(displayMode);
                    defaultMode = IsValidExhcangeServerDisplay(value) ? value : defaultMode;
		            
	            }
                // Caches the final mode even when it is the default, so the setting and global
                // param are not read again while the entry lives.
                DM2Cache.CacheImpl.Add("ExchangeIndexServerDisplayMode", defaultMode, DM2Cache.CacheImpl.CacheEntity.SERVER_GROUP_SERVER_CACHE);
            }
            else
            {
                // A cache hit is returned without the bit check.
                defaultMode = Convert.ToInt32(displayMode);
            }
            return (ExchangeServerDisplayMode)defaultMode;
        }

        /// <summary>
        /// Gets integer value of setting as input
        /// </summary>
        /// <param name="settingName">setting name to get value from cache/setting table</param>
        /// <param name="defaultValue">default value if setting is not found</param>
        /// <returns></returns>
        public static int GetSettingIntValue(string settingName, int defaultValue)
        {
            int settingValue = defaultValue;
            dmSetting setting = new dmSetting();
            var value = setting.GetSetting(settingName);
            // TryParse sets its out value to 0 on failure, hence the explicit reset: a stored
            // "12x" returns defaultValue, not 0.
            if (value == null || !int.TryParse(value.ToString(), out settingValue))
            {
                settingValue = defaultValue;
            }
            return settingValue;
        }

        /// <summary>
        /// Gets integer value of setting as ulong, as input
        /// </summary>
        /// <param name="settingName">setting name to get value from cache/setting table</param>
        /// <param name="defaultValue">default value if setting is not found</param>
        /// <returns></returns>
        public static ulong GetSettingUlongValue(string settingName, ulong defaultValue)
        {
            ulong settingValue = defaultValue;
            dmSetting setting = new dmSetting();
            var value = setting.GetSetting(settingName);
            // Same steps for ulong, so negative text such as "-1" also falls back to the default.
            if (value == null || !ulong.TryParse(value.ToString(), out settingValue))
            {
                settingValue = defaultValue;
            }
            return settingValue;
        }

        /// <summary>
        /// Gets boolean value of setting as input
        /// </summary>
        /// <param name="settingName">setting name to get value from cache/setting table</param>
        /// <param name="defaultValue">default value if setting is not found</param>
        /// <returns></returns>
        public static bool GetSettingBoolValue(string settingName, bool defaultValue)
        {
            bool settingValue = defaultValue;
            dmSetting setting = new dmSetting();
            var value = setting.GetSetting(settingName);
            // bool.TryParse accepts "true" or "false" in any letter case, but "1" or "yes" give
            // the default.
            if (value == null || !bool.TryParse(value.ToString(), out settingValue))
            {
                settingValue = defaultValue;
            }
            return settingValue;
        }

        /// <summary>
        /// Gets char value of setting as input
        /// </summary>
        /// <param name="settingName">setting name to get value from cache/setting table</param>
        /// <param name="defaultValue">default value if setting is not found</param>
        /// <returns></returns>
        public static char GetSettingCharValue(string settingName, char defaultValue)
        {
            char settingValue = defaultValue;
            dmSetting setting = new dmSetting();
            var value = setting.GetSetting(settingName);
            // char.TryParse succeeds only for a string of exactly one character, so "ab" or an
            // empty value gives the default.
            if (value == null || !char.TryParse(value.ToString(), out settingValue))
            {
                settingValue = defaultValue;
            }
            return settingValue;
        }

        /// <summary>
        /// Check if DM2 is upgraded 
        /// </summary>
        /// <returns>True if upgraded</returns>
        public static bool isUpgrade()
        {
            bool isUpgrade = false;
            // The flag is cached as the string form of the bool; on a hit, text that is not a
            // boolean leaves the result false.
            object isUpgradeFromCache = DM2Cache.CacheImpl.Get(IS_UPGRADE, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            if (isUpgradeFromCache == null)
            {
                isUpgrade = new sqlSetting().isUpgrade();
                DM2Cache.CacheImpl.Add(IS_UPGRADE, isUpgrade.ToString(),DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            }
            else
            {
                bool.TryParse(isUpgradeFromCache.ToString(), out isUpgrade);
            }
            return isUpgrade;
        }

        /// <summary>
        /// Get settings value for list of settings as Input
        /// Available Settings: SESSION_TIMEOUT
        /// </summary>
        /// <param name="settingNameList"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetSettings(List<string> settingNameList)
        {
            EvDebugDM2Wrapper dbg = LogUtil.getLogger();
            string settingNameListString=string.Empty;
            Dictionary<string, string> settingsList = new Dictionary<string, string>();            
            if (settingNameList != null)
            {
                settingNameListString = string.Join(",", settingNameList.ToArray());
                // IS_UPGRADE is removed from the caller's own list object, so the list passed in
                // is changed, and its value comes from isUpgrade.
                if (settingNameList.Contains(IS_UPGRADE))
                {
                    settingNameList.Remove(IS_UPGRADE);
                    settingsList[IS_UPGRADE] =isUpgrade().ToString();
                }
                dbg.DebugLvl("dmSetting::GetSettings", (int)debuglevel.CVD_DBOP, "Received Parameters : settingNameList [{0}]", settingNameListString);
                // sqlSetting receives the names as one comma-separated string. These results
                // neither read from nor add to the settings cache.
                DataTable dt = new sqlSetting(this).Select(settingNameListString);
                string settingName = "";
                string settingValue = "";
                
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Rows with a null or empty name are skipped, and a DBNull value comes
                        // back as an empty string. Dictionary.Add throws if two rows carry the
                        // same name.
                        settingName = row[dmSetting.Columns.SettingName.ToString()] != DBNull.Value ? row[dmSetting.Columns.SettingName.ToString()].ToString() : "";
                        if (!string.IsNullOrEmpty(settingName))
                        {
                            settingValue = row[dmSetting.Columns.SettingValue.ToString()] != DBNull.Value ? row[dmSetting.Columns.SettingValue.ToString()].ToString() : "";
                            settingsList.Add(settingName, settingValue);
                        }// END SETTINGNAME NULL CHECK
                    }// END FOR EACH 
                }
            }// END SETTINGNAMELIST NULL CHECK
            return settingsList;
        }

        /// <summary>
        /// Defines the character which needs to be replaced when invalid character is found while creating file name
        /// </summary>
        /// <returns>Defines the option to replace by either by default character or hexadecimal value of the character [default : Default replacement character]</returns>
        public static char GetReplaceCharforInvalidFileNameChar()
        {
            char value = '_';
            // The cache holds the final char under the setting's own name, so a hit that parses as
            // a single character skips the database.
            object replaceValue = DM2Cache.CacheImpl.Get("REPLACE_CHAR_FOR_INVALID_FILENAME_CHAR", DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            if (replaceValue == null || !char.TryParse(replaceValue.ToString(), out value))
            {
                EvDebugDM2Wrapper dbg = LogUtil.getLogger();
                replaceValue = new dmSetting().GetSetting("REPLACE_CHAR_FOR_INVALID_FILENAME_CHAR");
                // Missing values and values longer than one character fall back to '_'.
                if (replaceValue == null || !char.TryParse(replaceValue.ToString(), out value))
                {
                    value = '_';
                    dbg.DebugLvl(nameof(GetReplaceCharforInvalidFileNameChar), (int)debuglevel.CVD_TRACE, " Value found in setting to replace character for the invalid character found while creating filename : [{0}] ",
                      replaceValue == null ? "Null/Empty" : replaceValue.ToString());

                }

                dbg.DebugLvl(nameof(GetReplaceCharforInvalidFileNameChar), (int)debuglevel.CVD_TRACE, " Replace character : [{0}]", value);
                // '@' and any character the OS forbids in file names are replaced by '_', because
                // the replacement character must itself be allowed in a file name.
                if (value.Equals('@') || new System.Collections.ArrayList(System.IO.Path.GetInvalidFileNameChars()).Contains(value))
                {
                    dbg.DebugLvl(nameof(GetReplaceCharforInvalidFileNameChar), (int)debuglevel.CVD_TRACE_2, "Replace character [{0}] itself a invalid character, so using default '_' character", value);
                    value = '_';
                }
                DM2Cache.CacheImpl.Add("REPLACE_CHAR_FOR_INVALID_FILENAME_CHAR", value, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            }
            return value;
        }

        /// <summary>
        /// Gets the storv node list for which preview should not be displayed
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSkipNodeListForPreview()
        {
            List<string> skipNodeList = null;

            object skipNodesForPreview = DM2Cache.CacheImpl.Get("SKIP_NODES_FOR_PREVIEW", DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            // The entry under this name may be the raw string cached by GetSetting or the list
            // cached below. Only a List<string> counts as a hit, so a raw string is read again,
            // parsed, and replaced by the list.
            if (skipNodesForPreview == null || !(skipNodesForPreview is List<string>))
            {
                EvDebugDM2Wrapper dbg = LogUtil.getLogger();
                skipNodeList = new List<string>();
                skipNodesForPreview = new dmSetting().GetSetting("SKIP_NODES_FOR_PREVIEW");
                if (skipNodesForPreview == null || string.IsNullOrWhiteSpace(skipNodesForPreview.ToString()))
                {
                    dbg.DebugLvl(nameof(GetSkipNodeListForPreview), (int)debuglevel.CVD_TRACE, " Skip node list value is not set");

                }
                else
                {
                    dbg.DebugLvl(nameof(GetSkipNodeListForPreview), 1, " Value found : [{0}]", skipNodesForPreview.ToString());

                    // Entries are split on semicolons and empty pieces are dropped, so "a;;b;"
                    // gives a and b. Entries are not trimmed, so " a" keeps its leading space.
                    string[] skipNodeArray = skipNodesForPreview.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (skipNodeArray != null && skipNodeArray.Length > 0)
                    {
                        skipNodeList.AddRange(skipNodeArray);
                        dbg.DebugLvl(nameof(GetSkipNodeListForPreview), (int)debuglevel.CVD_TRACE_2, " Total number of entries : [{0}]", skipNodeList.Count);
                    }
                }
                // When nothing is set, an empty list is cached, so this method never returns null.
                DM2Cache.CacheImpl.Add("SKIP_NODES_FOR_PREVIEW", skipNodeList, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            }
            else
            {
                skipNodeList = skipNodesForPreview as List<string>;

            }

            return skipNodeList;
        }

        public object GetSetting(string settingName)
        {
            object settingValue = null;
            // Marker cached for names with no row, so repeated lookups of an unset name are
            // answered from the cache instead of querying the table each time. It is turned back
            // into null before returning.
            string nullValue = string.Format("CV0X12NULLCV0X12VALUECV0X12");
            if (!string.IsNullOrWhiteSpace(settingName))
            {
                // A hit returns whatever object is cached under the name, which may be an int,
                // char or list stored by the static helpers instead of the table's value.
                settingValue = DM2Cache.CacheImpl.Get(settingName, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
                if (settingValue == null  )
                {
                    EvDebugDM2Wrapper dbg = LogUtil.getLogger();
                    if (settingName != null && settingName.Length > 0)
                    {
                        try
                        {
                            DataTable dt = new sqlSetting(this).Select(settingName);
                            if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                            {
                                // Only the first row's value is used. A DBNull value is cached and
                                // returned as DBNull, not null, and the typed helpers then fall
                                // back to their defaults.
                                settingValue = dt.Rows[0][dmSetting.Columns.SettingValue.ToString()];
                            }
                            DM2Cache.CacheImpl.Add(settingName, settingValue ?? nullValue,DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE); // Check for setting null and cache it after converting into string "NULL" 
                            if (settingValue == null)
                            {
                                dbg.DebugLvl("dmSetting::GetSetting", (int)debuglevel.CVD_TRACE_2, " Custom value for key [{0}] is not set in  database, so default value will be used by caller. ", settingName);
                            }
                            else
                            {
                                dbg.DebugLvl("dmSetting::GetSetting", (int)debuglevel.CVD_TRACE_2, " Adding setting [{0}] with value [{1}] to cache ", settingName , settingValue);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed query is logged, nothing is cached, and null is returned,
                            // so the next call tries the database again.
                            dbg.logException("dmSetting::GetSetting", ex);
                            settingValue = null;
                        }
                    }
                    else
                    {
                        dbg.DebugLvl("dmSetting::GetSetting", (int)debuglevel.CVD_TRACE_2, "Input Setting Name is empty.");
                    }//SETTIN NAME CHECK END
                }
            }
            // This check also runs for cache hits, which is how a cached marker is turned into
            // null.
            if ((settingValue != null) && (settingValue.ToString().Equals(nullValue)))
            {
                settingValue = null;
            }
            
            return settingValue;
        }

        public static int GetIntegerDMSetting(string settingName, int defaultValue)
        {
            int value = defaultValue;
            try
            {
                // A missing setting makes the ToString call throw. The empty catch turns that
                // exception, and any non-numeric text, into defaultValue.
                string reportIntervalInMS =
                    new dmSetting().GetSetting(settingName).ToString();

                if (reportIntervalInMS != null)
                {
                    value = Convert.ToInt32(reportIntervalInMS);
                }
            }
            catch { }

            return value;
        }

        public static EDMRestoreOffsetSyncOption GetRestoreOffsetSyncOption()
        {
            object val = new dmSetting().GetSetting(EDMSetting.RESTORE_OFFSET_SYNC_OPTION.ToString());
            EDMRestoreOffsetSyncOption enumVal = EDMRestoreOffsetSyncOption.SYNC_NEVER;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings; a
            // missing or unparsable value gives SYNC_NEVER.
            if (val != null && !Enum.TryParse(Convert.ToString(val), out enumVal))
                enumVal = EDMRestoreOffsetSyncOption.SYNC_NEVER;
            return enumVal;
        }

        public static bool isOffsetSyncNeeded()
        {
            object val = new dmSetting().GetSetting(EDMSetting.RESTORE_OFFSET_SYNC_OPTION.ToString());
            EDMRestoreOffsetSyncOption enumVal = EDMRestoreOffsetSyncOption.SYNC_NEVER;
            if (val != null && !Enum.TryParse(Convert.ToString(val), out enumVal))
                enumVal = EDMRestoreOffsetSyncOption.SYNC_NEVER;
            // True for any option other than SYNC_NEVER, using the same parsing as
            // GetRestoreOffsetSyncOption.
            return enumVal != EDMRestoreOffsetSyncOption.SYNC_NEVER;
        }

        public static bool isOnDemandPreviewEnabled()
        {
            // The as-cast gives null for any value that is not a string, including DBNull, and
            // null compares unequal, so the result is false. The match against "allowed" or
            // "always" ignores letter case.
            string previewFeatureStatus = new dmSetting().GetSetting("RecallBasedPreviewAllowed") as string;
            if ((string.Compare(previewFeatureStatus, OnDemandPreviewFeatureStatus.allowed.ToString(), true) == 0)
                || (string.Compare(previewFeatureStatus, OnDemandPreviewFeatureStatus.always.ToString(), true) == 0))
                return true;
            else
                return false;
        }

        public static bool isOnDemandPreviewForced()
        {
            string previewFeatureStatus = new dmSetting().GetSetting("RecallBasedPreviewAllowed") as string;
            // Only "always" forces preview; "allowed" enables it without forcing it.
            if ((string.Compare(previewFeatureStatus, OnDemandPreviewFeatureStatus.always.ToString(), true) == 0))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Set Synchronous/Asynchronous Deletion of remote core after offloading
        /// </summary>
        public static bool SynchronousRSolrCoreDelete
        {
            // Only an exact 1 counts as true; missing or non-numeric values read as 0.
            get { return GetIntegerDMSetting("SYNCHRONOUS_RSOLR_CORE_DELETE", 0) == 1; }
        }

        public static bool IsEnableTagFiltering()
        {
            // Tag filtering stays on unless the setting parses as false.
            return dmSetting.GetSettingBoolValue("sEnableTagFiltering", true);
        }

        /// <summary>
        /// Grab all the entries in the setting table
        /// </summary>
        /// <returns></returns>
        public DataTable SelectAll()
        {
            sqlSetting DBConn = new sqlSetting(this);
            // Reads from the table through sqlSetting and bypasses the cache.
            return DBConn.Select(null);
        }

        /// <summary>
        /// Save the setting to database
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool Save(DbConnection conn)
        {
            // The row written is built from this instance's column values, including the
            // CreateTime set at construction.
            sqlSetting mssql = new sqlSetting(this);

            return mssql.Insert(conn);
        }

        /// <summary>
        /// Call the sql to just perform a delete for the record
        /// that matches this setting's name value
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public bool Delete(DbConnection conn)
        {
            // Unlike Insert(string, string), this method makes no cache call of its own.
            sqlSetting mssql = new sqlSetting(this);

            return mssql.Delete(conn);
        }

        /// <summary>
        /// Insert a setting record and add it to the cache.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        /// <returns></returns>
        public bool Insert(string settingName, string settingValue)
        {
            sqlSetting mssql = new sqlSetting();

            bool result = mssql.Insert(settingName, settingValue);

            // The cache is updated whether or not the insert succeeded, replacing any marker or
            // converted object a helper left under this name.
            DM2Cache.CacheImpl.Add(settingName, settingValue, DM2Cache.CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);

            return result;
        }

        /// <summary>
        /// Check whether the journal envelope has to be removed from downloaded journal emails
        /// </summary>
        public static bool HasForceRemoveJournalEnvelopeSetting
        {
            get
            {
                EvDebugDM2Wrapper dbg = LogUtil.getLogger();
                // The registry value is checked first, and when it is above 0 the setting is not
                // read. A missing or non-boolean setting counts as false.
                bool removeEnvelope = dmConf.GetWebSearchServerRegistrySettingAsNumber("nRemoveJournal", 0L) > 0L
                    || GetSettingBoolValue("DownloadJournalEmailWithoutEnvelope", false);
                if (removeEnvelope)
                {
                    dbg.DebugLvl("dmSetting:HasForceRemoveJournalEnvelopeSetting", (int)debuglevel.CVD_TRACE, "Setting to remove journal envelope is set to True.");
                }
                else
                {
                    dbg.DebugLvl("dmSetting:HasForceRemoveJournalEnvelopeSetting", 4, "Setting to remove journal envelope is not set.");
                }
                return removeEnvelope;
            }
        }
    }	//	close class dmSetting
}	//	close namespace

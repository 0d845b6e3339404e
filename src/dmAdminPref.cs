/*
 * Reads administrator preferences and view or user lists through sqlAdminPref. Single preference
 * values are served from an in-memory cache, keyed by the preference name with a fixed prefix.
 * GetPreference looks in the cache first and queries the database only on a miss. For names with
 * no stored value it caches a marker string, so repeated misses skip the database too.
 */
using DM2WebDB.SQL2005;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using System;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAdminPref : dmBase
    {
        public const String PreferenceDirectKeyPrefix = "DirectPreference_";
        public enum ePreferenceValue
        { ViewName = 0
            , PrefName
            , PrefValue
            , CreatedBy
            , CreatedTime
            , ModifiedBy 
            ,ModifiedTime}
        public enum eFilterCondition
        { ViewNames = 0, IsCustom,PrefNames,}
        public enum eDefaultFields
        { FieldLabel = 0
            , DataType
            , UIControlType
            , DefaultValues
            , InitialDefaultValue}

        public enum columns
        { PreferenceValue = 0, FilterCondition }

        /// <summary>
        /// Example: prefName "Theme" gives the key "DirectPreference_Theme".
        /// </summary>
        public static string getCacheKey(string prefName)
        {
            return PreferenceDirectKeyPrefix + prefName;
        }
        public  DataTable getDefaultAdminPref(string prefNames, bool isCustom, string siteMode)
        {
            
            sqlAdminPref oAdminPref = new sqlAdminPref(this);

            return oAdminPref.getDefaultAdminPref(prefNames,isCustom,siteMode);//gets data from Database
        }
        public DataTable getAdminPref()
        {

            sqlAdminPref oAdminPref = new sqlAdminPref(this);

            return oAdminPref.getAdminPref();//gets data from Database
        }

        /// <summary>
        /// Returns null for blank names, missing preferences and database failures alike, so
        /// callers cannot tell these cases apart from the result.
        /// </summary>
        public object GetPreference( string prefName)
        {

            object ret = null;
            // This marker stands for a preference known to be absent. It is cached in place of
            // null and mapped back to null before the method returns.
            string csNullValueOrNullString = String.Format("CV0X12NULLCV0X12VALUECV0X12");

            // try to get the preference in memory cache
            if (!String.IsNullOrWhiteSpace(prefName))
            {
                if ((ret = CacheImpl.Get(getCacheKey(prefName))) == null)
                {
                    var log = LogUtil.getLogger();
                    // Get the information from storage
                    if (prefName != null && prefName.Length > 0)
                    {
                        try
                        {
                            // This lookup uses the parameterless sqlAdminPref constructor, unlike
                            // the other methods, which pass this object along.
                            DataTable dt = new sqlAdminPref().selectPreference(prefName);
                            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                            {
                                // Only the first row's PrefValue is used if several rows come
                                // back.
                                ret = dt.Rows[0][dmAdminPref.ePreferenceValue.PrefValue.ToString()];
                            }
                            // The cache is written even when nothing was found, so later calls for
                            // a missing name return from the cache without querying.
                            CacheImpl.Add(getCacheKey(prefName), ( ret ?? csNullValueOrNullString));
                            if (ret == null)
                            {
                                log.DebugLvl("dmAdminPref::GetPreference", 2, "Value for preference [{0}] not found in database", prefName);
                            } else
                            {
                                log.DebugLvl("dmAdminPref::GetPreference", 2, "Adding preference [{0}] with value [{1}] to cache",prefName,ret);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.logException("dmAdminPref::GetPreference", ex);
                            // Nothing is cached on failure, so the next call tries the database
                            // again.
                            ret = null;
                        }
                    }
                    else
                    {
                       log.DebugLvl("dmAdminPref::GetPreference", 2, "Input Name is empty.");
                    }
                }

            }

            // A cache hit may hold the marker, so this check runs after both the cache path and
            // the database path.
            if ((ret != null) && (ret.ToString().Equals(csNullValueOrNullString)))
            {
                ret = null;
            }
            return ret;
        }
        public DataTable adminPrefOperation(string iXml)
        {
            sqlAdminPref objSqlAdminPref = new sqlAdminPref(this);

            return objSqlAdminPref.select(iXml);
        }

        public DataTable getViewNames(string notEqual = " ")
        {
            sqlAdminPref oAdminPref = new sqlAdminPref(this);

            return oAdminPref.selectViewName();
        }
        /// <summary>
        /// Static and stateless: the weight is handed straight to sqlAdminPref.getViewId.
        /// </summary>
        public static string getViewId(int binaryWeightage)
        {
            return sqlAdminPref.getViewId(binaryWeightage);
        }
        public DataTable getUserNames()
        {
            sqlAdminPref oAdminPref = new sqlAdminPref(this);

            return oAdminPref.selectUserName();
        }
        
    }
}

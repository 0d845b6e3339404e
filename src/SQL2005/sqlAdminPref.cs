/*
 * Reads administrator preference data from the DM2 SQL database, mostly through stored procedures,
 * and returns each result as a DataTable. An instance is filled from another dbBase by the copying
 * constructor, which carries over either the preference-value fields or the filter-condition
 * fields. getAdminPref later turns those filter-condition fields into stored procedure parameters,
 * while the other methods take everything from their arguments or need no input. Apart from
 * selectPreference, every method here logs failures and returns null, or an empty string, instead
 * of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2ContentIndexingMsg;
using DM2WebDB.DorneNia;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// Field values are held in the indexer inherited through sqlBase, and the code here treats a
    /// null value as an unset field.
    /// </summary>
    class sqlAdminPref : DM2WebDB.SQL2005.sqlBase
    {
        public sqlAdminPref()
            : base()
        {
        }

        /// <summary>
        /// Which group of fields is copied depends on whether v has a PreferenceValue entry. If it
        /// does, only names from dmAdminPref.ePreferenceValue are copied; otherwise only names from
        /// dmAdminPref.eFilterCondition are copied. Null entries in v are skipped, so they never
        /// overwrite anything on this instance.
        /// </summary>
        public sqlAdminPref(dbBase v)
            : base()
        {
            if (v[dmAdminPref.columns.PreferenceValue.ToString()] != null)
            {
                string[] prefValue = Enum.GetNames(typeof(dmAdminPref.ePreferenceValue));
                foreach (string sP in prefValue)
                {
                    if (v[sP] != null)
                    {
                        this[sP] = v[sP];
                    }
                }
            }
            else
            {
                string[] fCon = Enum.GetNames(typeof(dmAdminPref.eFilterCondition));
                foreach (string sP in fCon)
                {
                    if (v[sP] != null)
                    {
                        this[sP] = v[sP];
                    }
                }
            }
        }

        public DataTable getDefaultAdminPref(string prefNames, bool isCustom, string siteMode)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                SqlCommand sqlSelectCommand = new SqlCommand("sp_dm2_GetDefaultAdminPreference");
                sqlSelectCommand.CommandType = CommandType.StoredProcedure;
                if (string.IsNullOrEmpty(prefNames))
                {
                    prefNames = "";
                }

                if (string.IsNullOrEmpty(siteMode))
                {
                    siteMode = nameof(SiteMode.Admin);
                }
                sqlSelectCommand.Parameters.AddWithValue("@i_PrefNames", prefNames);
                sqlSelectCommand.Parameters.AddWithValue("@i_siteMode", siteMode);
                sqlSelectCommand.Parameters.AddWithValue("@i_IsCustom", isCustom ? 1 : 0);

                return sqlBase.doSelectCommand(sqlSelectCommand);
            }
            catch (Exception x)
            {
                logger.logException("sqlAdminPref::getDefaultAdminPref", x);
                return null;
            }
        }

        public DataTable getAdminPref()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                SqlCommand sqlSelectCommand = new SqlCommand("sp_dm2_GetAdminPref");
                sqlSelectCommand.CommandType = CommandType.StoredProcedure;
                // Only filter-condition fields set on this instance become parameters, each named
                // @i_ followed by the enum member name. Unset fields are left off the command
                // entirely rather than being sent as null.
                string[] fCon = Enum.GetNames(typeof(dmAdminPref.eFilterCondition));
                foreach (string sP in fCon)
                {
                    if (this[sP] != null)
                    {
                        sqlSelectCommand.Parameters.AddWithValue("@i_" + sP, this[sP]);
                    }
                }

                return sqlBase.doSelectCommand(sqlSelectCommand);
            }
            catch (Exception x)
            {
                logger.logException("sqlAdminPref::getAdminPref", x);
                return null;
            }
        }

        public DataTable select(string iXml)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                SqlCommand sqlSelectCommand = new SqlCommand("sp_dm2_AdminPreferenceOperation");
                sqlSelectCommand.CommandType = CommandType.StoredProcedure;
                sqlSelectCommand.Parameters.AddWithValue("@i_input", iXml);

                return sqlBase.doSelectCommand(sqlSelectCommand);
            }
            catch (Exception x)
            {
                logger.logException("sqlAdminPref::select", x);
                return null;
            }
        }

        public DataTable selectViewName()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                // Both view names are bound as parameters from the SiteMode enum names Compliance
                // and EndUser, so only the Id and ViewName rows for those two views come back.
                SqlCommand sqlSelectCommand = new SqlCommand("select Id,ViewName from DMSearchView where ViewName in (@compliance,@enduser)");
                sqlSelectCommand.Parameters.AddWithValue("@compliance", SiteMode.Compliance.ToString());
                sqlSelectCommand.Parameters.AddWithValue("@enduser", SiteMode.EndUser.ToString());
                return sqlBase.doSelectCommand(sqlSelectCommand);
            }
            catch (Exception x)
            {
                logger.logException("sqlAdminPref::selectViewName", x);
                return null;
            }
        }

        /// <summary>
        /// Static, so callers need no instance. Returns the Id from the first matching DMSearchView
        /// row as text, or an empty string when the table is null, has no rows, or the query
        /// throws.
        /// </summary>
        public static string getViewId(int binaryWeightage)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string sViewId = string.Empty;
            try
            {
                // binaryWeightage is an int, so it is appended to the SQL text as a plain number.
                DataTable dt = sqlBase.doSelectCommand(new SqlCommand("select Id from DMSearchView where BinaryWeightage = " + binaryWeightage));
                if (dt != null)
                {
                    if (dt.Rows != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            sViewId = dt.Rows[0][0].ToString();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                logger.logException("sqlAdminPref::selectUserName", x);
            }

            return sViewId;
        }

        /// <summary>
        /// Collects each distinct user GUID found in DMUserSession and joins them into one
        /// comma-separated string. That string is handed to csSecurity.filterActiveUsers, and its
        /// table is returned. The result is null when there are no session rows or anything throws.
        /// </summary>
        public DataTable selectUserName()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                DataTable dt = sqlBase.doSelectCommand(new SqlCommand("select distinct UserGUID, UserName from DMUserSession WITH(NOLOCK)"));

                if (dt != null && dt.Rows.Count > 0)
                {
                    string guids = StringUtil.ToCommaSepValue(dt.Select(), r => Convert.ToString(r["UserGuid"]));

                    return new csSecurity().filterActiveUsers(guids);
                }
            }
            catch (Exception x)
            {
                logger.Error("sqlAdminPref::selectUserName",
                    "Failed to execute the select statement for retrieving UserNames.");
                logger.logException("sqlAdminPref::selectUserName", x);
            }
            return null;
        }

        /// <summary>
        /// Unlike the other methods here, this one has no catch of its own, so anything
        /// doSelectCommand throws reaches the caller. A null prefName is sent as an empty string.
        /// </summary>
        public DataTable selectPreference(string prefName)
        {
            string sSql = string.Empty;
            sSql = "SELECT Prefvalue FROM DMAdminPref WITH(NOLOCK) WHERE PrefName = @prefName";
            SqlCommand sqlSelectCommand = new SqlCommand(sSql);
            sqlSelectCommand.Parameters.AddWithValue("@prefName", prefName ?? string.Empty);
            return sqlBase.doSelectCommand(sqlSelectCommand);
        }
    }
}

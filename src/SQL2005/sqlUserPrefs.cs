/*
 * Reads and deletes per-user preference rows in SQL Server and lists user sessions. The
 * constructor copies the non-null columns of a dbBase by the names in dmUserPref.Columns. Delete
 * removes one named preference for one user; on any exception it logs and returns false. Both
 * select methods first normalise their paging and ordering arguments, then call a procedure that
 * has a BigInt output count. They return the rows and write that count to the ref argument, and
 * they do not catch exceptions.
 */
using DM2WebLib.Utils;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace DM2WebDB.SQL2005
{
    internal sealed class sqlUserPrefs : sqlBase
    {
        #region Constructors
        internal sqlUserPrefs()
        {
        }

        /// <summary>
        /// Copies each dmUserPref column whose value in v is non-null; the other columns on this
        /// object are left as they are.
        /// </summary>
        internal sqlUserPrefs(dbBase v)
        {
            foreach (string str in Enum.GetNames(typeof(dmUserPref.Columns)))
            {
                if (v[str] != null)
                    this[str] = v[str];
            }
        }
        #endregion

        #region Base Methods
        /// <summary>
        /// A preference is identified by both user GUID and preference name; nulls become empty
        /// strings so both parameters are always sent.
        /// </summary>
        internal bool Delete(string userPrefName, string userGUID)
        {
            var debug = LogUtil.getLogger();
            if (userPrefName == null)
                userPrefName = "";
            if (userGUID == null)
                userGUID = "";

            debug.DebugLvl("sqlUserPrefs::Delete", 5, "Received Parameters: userPrefName[{0}], userGUID[{1}]", userPrefName, userGUID);

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_PruneUserPref");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmUserPref.Columns.UserGUID.ToString(), userGUID);
                cmd.Parameters.AddWithValue("@i_" + dmUserPref.Columns.UserPrefName.ToString(), userPrefName);
                doCommand(cmd);
            }
            catch (Exception e)
            {
                debug.Error("sqlUserPrefs::Delete", "Failed to execute the command [sp_dm2_PruneUserPref].");
                debug.Error("sqlUserPrefs::Delete", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                debug.DebugLvl("sqlUserPrefs::Delete", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (e.InnerException != null)
                {
                    debug.Error("sqlUserPrefs::Delete", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    debug.DebugLvl("sqlUserPrefs::Delete", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
                return false;
            }
            return true;
        }

        internal DataTable Select(string userGUID, string viewId, string preferenceList, string siteMode,
                                    int offset, int limit, string orderByClause, string groupGUIDs,
                                    ref long totalCount, bool showDefault = true)
        {

            var debug = LogUtil.getLogger();
            if (String.IsNullOrEmpty(userGUID))
                userGUID = string.Empty;

            // Zero or negative offset and limit both become 0, and a limit of 0 is passed through
            // as is; SelectSession replaces it with 10 instead.
            if (offset <= 0)
                offset = 0;
            if (limit <= 0)
                limit = 0;

            // Null or empty ordering falls back to "ViewName"; the string goes to the procedure as
            // a parameter, not into SQL text built here.
            if (String.IsNullOrEmpty(orderByClause))
                orderByClause = "ViewName";          //Default by ViewPref Name;

            if (String.IsNullOrEmpty(preferenceList))
                preferenceList = string.Empty;

            // Both a null site mode and the "nonSite" mode name are sent as an empty string, so
            // the procedure cannot tell them apart.
            if (siteMode == null || siteMode.Equals(DM2ContentIndexingMsg.SiteMode.nonSite.ToString()))
                siteMode = string.Empty;

            debug.DebugLvl("sqlUserPrefs::Select", 5, "Received Parameters: userGUID: [{3}]," +
                                                        "viewName : [{4}], Offset[{0}], Limit[{1}] ,OrderByClause [{2}], " +
                                                        "preferenceList : [{5}], siteMode: [{6}], GroupGUIDs[{7}]",
                                                        offset, limit, orderByClause, userGUID, viewId, preferenceList, siteMode, groupGUIDs);

            SqlCommand cmd = new SqlCommand("sp_dm2_GetUserPref");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_UserGUID", userGUID);
            cmd.Parameters.AddWithValue("@i_ViewNames", viewId);
            cmd.Parameters.AddWithValue("@i_PrefNames", preferenceList);
            cmd.Parameters.AddWithValue("@i_SiteMode", siteMode);
            cmd.Parameters.AddWithValue("@i_Offset", offset);
            cmd.Parameters.AddWithValue("@i_Limit", limit);
            cmd.Parameters.AddWithValue("@i_OrderByClause", orderByClause);
            cmd.Parameters.AddWithValue("@i_groupGuids", groupGUIDs);
            // The bool travels as an int: true becomes 1 and false becomes 0.
            cmd.Parameters.AddWithValue("@i_showDefault", Convert.ToInt32(showDefault));
            // The output parameter has a value only after the command has run, so it is read after
            // doSelectCommand returns.
            SqlParameter countParam = cmd.Parameters.Add("@o_Count", SqlDbType.BigInt);
            countParam.Direction = ParameterDirection.Output;

            DataTable dt = doSelectCommand(cmd);
            // totalCount comes from the procedure's @o_Count output, not from the number of rows
            // in dt.
            if (countParam != null)
                totalCount = (long)countParam.Value;

            return dt;
        }

        /// <summary>
        /// Pages through all user sessions, with the total written to totalCount from the same kind
        /// of output parameter as Select.
        /// </summary>
        internal DataTable SelectSession(int offset, int limit, string orderByClause, ref long totalCount, string userGUIDs = null)
        {
            var debug = LogUtil.getLogger();
            if (offset <= 0)
                offset = 0;
            // Here a zero or negative limit becomes a page of 10, unlike Select, which keeps 0.
            if (limit <= 0)
                limit = 10;

            // Only null is replaced, so an empty ordering string is sent unchanged, whereas Select
            // also replaces an empty string.
            if (orderByClause == null)
                orderByClause = "UserName";

            debug.DebugLvl("sqlUserPrefs::SelectSession", 5, "Received Parameters: Offset[{0}], Limit[{1}] ,OrderByClause [{2}]", offset, limit, orderByClause);

            SqlCommand cmd = new SqlCommand("sp_dm2_GetAllUserSession");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_Offset", offset);
            cmd.Parameters.AddWithValue("@i_Limit", limit);

            // The GUID filter is added only when non-empty; otherwise the parameter is left out
            // and the procedure's own handling of a missing @i_UserGUID applies.
            if (!String.IsNullOrEmpty(userGUIDs))
                cmd.Parameters.AddWithValue("@i_UserGUID", userGUIDs);

            cmd.Parameters.AddWithValue("@i_OrderByClause", orderByClause);
            SqlParameter countParam = cmd.Parameters.Add("@o_Count", SqlDbType.BigInt);
            countParam.Direction = ParameterDirection.Output;

            DataTable dt = doSelectCommand(cmd);
            if (countParam != null)
                totalCount = (long)countParam.Value;

            return dt;
        }
        #endregion
    }
}

/*
 * Loads advanced-search field data for one site mode and group by calling the
 * sp_dm2_GetAdvSearchFieldData stored procedure. The copying constructor carries over non-null
 * values whose names come from dmAdvSearchGroupData.Columns, and Select passes its two arguments
 * straight to the procedure.
 */
using System.Data;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    internal sealed class sqlAdvSearchFieldData : sqlBase
    {
        internal sqlAdvSearchFieldData()
            : base()
        {

        }

        internal sqlAdvSearchFieldData(dbBase v) :
            base()
        {
            string[] columnNames = System.Enum.GetNames(typeof(dmAdvSearchGroupData.Columns));
            foreach (string sP in columnNames)
            {
                if (v[sP] != null)
                {
                    this[sP] = v[sP];
                }
            }

        }

        /// <summary>
        /// There is no catch here, so anything doSelectCommand throws goes to the caller. groupId
        /// is sent as an int parameter.
        /// </summary>
        internal DataTable Select(string siteMode, int groupId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            logger.DebugLvl("sqlSetting::Select", 5, "Received Parameters: groupId[{0}] and sitemode[{1}]", groupId, siteMode);

            SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetAdvSearchFieldData");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.AddWithValue("@i_SiteMode", siteMode);
            sqlCmd.Parameters.AddWithValue("@i_GroupID", groupId);

            return sqlBase.doSelectCommand(sqlCmd);
        }
    }
}

/*
 * Loads advanced-search group data for a site mode and group id through the
 * sp_dm2_GetAdvSearchGroupData stored procedure. The copying constructor copies each non-null
 * value of v whose name appears in dmAdvSearchGroupData.Columns.
 */
using System.Data;
using System.Data.SqlClient;

using DM2WebLib.Utils;
using DM2WebLib;


namespace DM2WebDB.SQL2005
{
    internal sealed class sqlAdvSearchGroupData : sqlBase
    {
        internal sqlAdvSearchGroupData()
            : base()
        {

        }
        
        internal sqlAdvSearchGroupData(dbBase v):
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

        internal DataTable Select(string siteMode, int groupId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            logger.DebugLvl("sqlSetting::Select", 5, "Received Parameters: SiteMode[{0}]", siteMode);

            SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetAdvSearchGroupData");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.AddWithValue("@i_SiteMode", siteMode);
            sqlCmd.Parameters.AddWithValue("@i_GroupId", groupId);

            return  DM2WebDB.SQL2005.sqlBase.doSelectCommand(sqlCmd);
        }
        
    }
}

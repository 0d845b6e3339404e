/*
 * Runs two archiving-related stored procedures, one for analytics servers and one for
 * pseudo-client properties, through the csBase helpers, and turns each result set into a plain
 * string or a success flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Class which holds stored procedures related to archiving in DM2 database
    /// </summary>
    ///
    internal sealed class csArchiving : csBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        internal csArchiving()
        {
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Gets the list of servers with analytics jobs
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>the server list string</returns>
        internal string GetServerList(int userId)
        {
            LogUtil.getLogger();
 
            string strServerList = string.Empty;
                        
            var cmd = new SqlCommand(
                string.Format("SIMGetclientswithAnalyticsJobs"))
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@i_UserId", userId);
            
            // Concatenates the first column of every returned row with no separator, so rows "x"
            // and "y" give "xy"; with no rows the result stays the empty string.
            foreach (DataRow dr in doSelectCommand(cmd).Rows)
            {                
                strServerList = strServerList + dr[0];
            }
            
            return strServerList;
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Returns true when the procedure's first result cell is 0, and also when the table is
        /// null or empty because results then keeps its 0 default; any other value, such as 3,
        /// gives false.
        /// </summary>
        internal bool UpdatePsedoClientProperties(int clientId, int idxDSId, String clientDescription,int subclientId,int requestType)
        {
            LogUtil.getLogger();

            int results = 0;
            
            var cmd = new SqlCommand(
                string.Format("dbo.SimSetClientProp"))
            {
                CommandType = CommandType.StoredProcedure
            };

            // These parameter names are passed without a leading @.
            cmd.Parameters.AddWithValue("i_type", requestType);
            cmd.Parameters.AddWithValue("i_clientID", clientId);
            cmd.Parameters.AddWithValue("i_idxDSId", idxDSId);
            cmd.Parameters.AddWithValue("i_subclientID", subclientId);
            cmd.Parameters.AddWithValue("i_clientDescription", clientDescription);

            var dTable = doSelectCommand(cmd);
            if(dTable != null && dTable.Rows.Count > 0)
            {
                // The direct cast requires the cell to hold a boxed Int32; any other type throws.
                results = (Int32)dTable.Rows[0][0];
            }
            if (results == 0)
            {
                return true;
            }
            else
            {
                return false;
            }             
        }
        #endregion
    }//End of csArchiving class
}

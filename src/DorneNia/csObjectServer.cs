using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Lists the object servers (clients and their object store subclients) a user can reach.
    /// The rows carry the columns of dmObjectServer.Columns_GetObjectServers.
    /// </summary>
    internal sealed class csObjectServer : csBase
    {
        #region constructors

        internal csObjectServer() { ; }

        /// <summary>
        /// Copies every key of the source, nulls included.
        /// </summary>
        internal csObjectServer(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        #endregion

        /// <summary>
        /// Runs DM2GetObjectServerClients for the user and service type. Returns an empty table when
        /// the call fails, with the error logged.
        /// </summary>
        internal DataTable GetObjectServers(string userGUID, int serviceType)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();

            logger.DebugLvl("csObjectServer::GetObjectServers", 5, "Received params: userGUID[{0}], serviceType[{1}]", userGUID, serviceType);

            string sSPName = "";
            if (!GetSPToExecute("DM2GetObjectServerClients", dmConstants.CV_SP_REVISION_DM2GetObjectServerClients, ref sSPName))
            {
                return dt;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(sSPName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userGUID", userGUID ?? string.Empty);
                cmd.Parameters.AddWithValue("@i_serviceType", serviceType);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logger.DebugLvl("csObjectServer::GetObjectServers", 1, "Failed to get object servers, userGUID[{0}], serviceType[{1}]", userGUID, serviceType);
                logger.logException("csObjectServer::GetObjectServers", e);
            }
            return dt;
        }
    }
}

/*
 * Reads the enabled message-level handler rows, each joined to its client, with one plain SQL
 * query.
 */
using System.Data.SqlClient;
using System.Data;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Security.Cryptography;

namespace DM2WebDB
{
    namespace DorneNia
    {
        internal class csMessageHandler : csBase
        {
            #region public Methods
            internal csMessageHandler()
            {
            }

            internal DataTable GetWebServerAPIWorkFlowMapping()
            {
                // The left join keeps handlers whose clientId matches no APP_CLIENT row; for those
                // ClientId is null and WorkFlowClientStatus is 0, otherwise it is 1.
                string queryText = "SELECT A.*, (CASE WHEN b.id IS NULL THEN 0 ELSE 1 END) WorkFlowClientStatus, b.id as ClientId\r\n"
                    + "FROM App_MessageHandler A WITH(NOLOCK)\r\n"
                    + "LEFT JOIN APP_CLIENT B WITH(NOLOCK) on A.clientId = B.id\r\n"
                    + "WHERE A.level = 'messageLevel' AND enabled = 1";

                SqlCommand cmd = new SqlCommand(queryText)
                {
                    CommandType = CommandType.Text
                };

                // The logger's IsLOG_WCF_DIAGNOSTIC flag is passed to doSelectCommand as its
                // second argument.
                return doSelectCommand(cmd, LogUtil.getLogger().IsLOG_WCF_DIAGNOSTIC);
            }
            #endregion
        }
    }
}

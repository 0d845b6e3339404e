/*
 * Fetches the WebConsoleURL global parameter through the base select helper, using the connection
 * string the caller passes in.
 */
using System.Data;
using System.Data.SqlClient;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia.sea
{
    public class csSECommcellHandler : dbBase
    {
        public DataTable GetWebconsoleUrl(string connectionString)
        {
            string apiName = "csSECommcellHandler:GetWebconsoleUrl";
            // TOP 1 keeps at most one row even if the name appears more than once.
            SqlCommand cmd = new SqlCommand("select TOP 1 value from GXGlobalParam where name = 'WebConsoleURL'");
            cmd.CommandType = CommandType.Text;
            return doSelectCommand(cmd, apiName, connectionString, false);
        }
    }
}

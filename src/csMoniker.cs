/*
 * Reads search moniker data: one value by name through a parameterized text query, and names for a
 * moniker type and locale through the GetSearchMonikerNames procedure, each returned as the
 * DataTable from doSelectCommand.
 */
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2ContentIndexingMsg;

namespace DM2WebDB
{
    namespace DorneNia
    {
        internal sealed class csMoniker : csBase
        {
            internal csMoniker() { }

            /// <summary>
            /// Copies each key from v, as the other csBase subclasses do.
            /// </summary>
            internal csMoniker(dbBase v)
            {
                foreach (string key in v.dmKeys())
                {
                    this[key] = v[key];
                }
            }

            internal DataTable GetMonikerValue(string monikerValue)
            {
                SqlCommand cmd = new SqlCommand("SELECT Value from SearchMonikerInfo WITH (NOLOCK) where Name=@name");

                // The name is bound as a parameter rather than joined into the SQL text.
                cmd.Parameters.AddWithValue("@name", monikerValue);

                return doSelectCommand(cmd);
            }

            internal DataTable GetMonikerNames(MonikerType type, int localeId)
            {
                SqlCommand cmd = new SqlCommand("GetSearchMonikerNames");

                cmd.CommandType = CommandType.StoredProcedure;

                // The MonikerType value is sent as its integer value.
                cmd.Parameters.AddWithValue("@i_monikerType", (int)type);

                cmd.Parameters.AddWithValue("@i_localeId", localeId);

                return doSelectCommand(cmd);
            }
        }
    }
}

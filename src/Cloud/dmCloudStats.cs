using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

using DM2WebDB.DorneNia;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2ContentIndexingDataContract;

namespace DM2WebDB.Cloud
{
    /// <summary>
    /// Base for data access against the cloud database: both its query helpers and its connection
    /// string point at the cloud connection string instead of the default one.
    /// </summary>
    abstract class cloudBase : dbBase
    {
        /// <summary>
        /// Logging is on unless the two-argument overload is used.
        /// </summary>
        protected static DataTable doSelectCommand(SqlCommand cmd)
        {
            return doSelectCommand(cmd, true);
        }

        /// <summary>
        /// Always uses the cloud connection and tags the query with the name
        /// "cloudBase::doSelectCommand".
        /// </summary>
        protected static DataTable doSelectCommand(SqlCommand cmd, bool performLogging)
        {
            return doSelectCommand(cmd, "cloudBase::doSelectCommand", dmConf.GetCloudDBConnectionString(), performLogging);
        }

        protected override string getConnectionString()
        {
            return dmConf.GetCloudDBConnectionString();
        }

        // Utility Funcs.
        /// <summary>
        /// Wrapper function when we are expecting the response as XML
        /// XML response should then be converted to equivalent C# objects and returned as object.
        /// </summary>
        internal object executeXMLOnSP(object req, string storedProc, Hashtable argsToStoreProcedure)
        {
            // Fixes both message type names and always passes false for the final flag, so callers
            // supply only the request, procedure name and arguments.
            return executeXMLOnSP("WebReportMsg", "XMLManagedMsg", storedProc, req, argsToStoreProcedure, false);
        }
    }


    /// <summary>
    /// Sealed, with an internal constructor, so it is created only inside this assembly and only to
    /// reach the cloudBase helpers.
    /// </summary>
    internal sealed class DBLayer : cloudBase
    {
        internal DBLayer() { }
    }
}

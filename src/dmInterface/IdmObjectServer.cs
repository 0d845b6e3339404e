/*
 * Declares an object server lookup for a user and service type, returned as a DataTable.
 */
using System.Data;
using System.Data.Common;

namespace DM2WebDB.dmInterface
{
    public interface IdmObjectServer
    {
        DataTable GetObjectServers(string userGUID, int serviceType);
    }
}

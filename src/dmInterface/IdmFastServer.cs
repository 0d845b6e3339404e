/*
 * Declares two lookups: GetFastServers returns a DataTable, and GetSharepointInfo returns a
 * CIServer for a client id.
 */
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using System.Data;


namespace DM2WebDB.dmInterface
{
    public interface IdmFastServer
    {
        DataTable GetFastServers();
        CIServer GetSharepointInfo(int ClientId);
    }
}

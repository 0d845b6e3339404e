/*
 * Forwards preview-engine configuration and port setup to a new csPreviewEngine on each call,
 * returning its results unchanged.
 */
using DM2WebDB.DorneNia;

namespace DM2WebDB
{
    public class dmPreviewEngine : dbBase
    {
        public AppMsg.GenericResp ConfigurePreviewEngine(int clientId, string dataLocation)
        {
            return new csPreviewEngine().ConfigurePreviewEngine(clientId, dataLocation);
        }
        public int SetupCATppmPort(int srcClientId, int destClientId, int caPortNo)
        {
            return new csPreviewEngine().SetupCATppmPort(srcClientId, destClientId, caPortNo);
        }
    }
}

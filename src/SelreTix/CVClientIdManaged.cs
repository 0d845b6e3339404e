using DM2WebLib;

namespace SelreTix
{
    /*
     * Class: CVClientIdManaged
     * Component: gives the id of the local client, as the machine's settings record it.
     */
    public class CVClientIdManaged
    {
        /// <summary>
        /// Fills clientId with the local client's id (setting nClientId); 0 when it is not
        /// recorded. Returns 0.
        /// </summary>
        public static int getClientId(ref uint clientId)
        {
            clientId = (uint)dmConf.GetWebSearchServerRegistrySettingAsNumber("nClientId", 0);
            return 0;
        }
    }
}

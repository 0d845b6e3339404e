/*
 * Returns the app type mapping, six id and flag columns from DMUIAppTypeMap, read with the
 * configured database connection string.
 */
using System.Data;

namespace DM2WebDB
{
    public class dmAppTypes : dmBase
    {
        public DataTable GetAppTypes ()
        {
            var log = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable dt = dbBase.doSelect("select AppTypeId, AppTypeGroupId, IsEmailAppType, IsFileAppType, IsOnlineAppType, IsOfflineAppType from DMUIAppTypeMap", "csFastServer::GetAppTypes",DM2WebLib.dmConf.GetDBConnectionString());
            return dt;
        }
    }
}

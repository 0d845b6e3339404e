/*
 * Passes software store requests straight to a new DorneNia csSoftwareStore created for each call
 * and returns its result unchanged. Only GetQuickAccessTools adds anything of its own: it logs the
 * number of tools found or a failure, and it catches and logs exceptions, returning null in that
 * case. The other methods have no handler, so exceptions from csSoftwareStore reach their callers.
 */
using DbDorneNia = DM2WebDB.DorneNia;
using System;

namespace DM2WebDB.SoftwareStore
{
    public class dmSoftwareStore: dmBase
    {
        public dmSoftwareStore(): base()
        {
        }

        /// <summary>
        /// Gets all quick access tools
        /// </summary>
        /// <returns></returns>
        public AppMsg.GetAllToolsResp GetQuickAccessTools(Int32 userId, Int32 showPublic)
        {
            AppMsg.GetAllToolsResp resp = null;
            try
            {
                DbDorneNia.SoftwareStore.csSoftwareStore csSoftwareStore = new DbDorneNia.SoftwareStore.csSoftwareStore();
                resp = csSoftwareStore.GetQuickAccessTools(userId, showPublic);
                if (resp != null)
                {
                    // A response with a null toolsList is logged as 0 tools rather than as a
                    // failure; only a null response logs at level 1.
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("dmSoftwareStore::GetQuickAccessTools", 4, "Total number of quick access tools found: [{0}]" , resp.toolsList != null? resp.toolsList.Count: 0);
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("dmSoftwareStore::GetQuickAccessTools", 1, "Failed to get quick access tools");
                }
            }
            catch (Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("dmSoftwareStore::GetQuickAccessTools", e);
            }
            // Null when the store returned nothing or threw, so callers must check it before
            // reading toolsList.
            return resp;
        }

        public AppMsg.DCSaveLookupEntityResp GetStoreCategories()
        {
            DbDorneNia.SoftwareStore.csSoftwareStore csSoftwareStore = new DbDorneNia.SoftwareStore.csSoftwareStore();
            return csSoftwareStore.GetStoreCategories();
        }

        public AppMsg.StoreAppListResp GetCVApps(Int32 userId, Int32 appId)
        {
            DbDorneNia.SoftwareStore.csSoftwareStore csSoftwareStore = new DbDorneNia.SoftwareStore.csSoftwareStore();
            return csSoftwareStore.GetCVApps(userId, appId);
        }

        public AppMsg.GenericResp DeleteCVApp(Int32 userId, Int32 appId)
        {
            DbDorneNia.SoftwareStore.csSoftwareStore csSoftwareStore = new DbDorneNia.SoftwareStore.csSoftwareStore();
            return csSoftwareStore.DeleteCVApp(userId, appId);
        }

        public AppMsg.StoreApp SetCVApp(Int32 userId, AppMsg.StoreAppReq storeAppReq)
        {
            DbDorneNia.SoftwareStore.csSoftwareStore csSoftwareStore = new DbDorneNia.SoftwareStore.csSoftwareStore();
            return csSoftwareStore.SetCVApp(userId, storeAppReq);
        }
    }
}

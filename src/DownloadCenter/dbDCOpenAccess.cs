/*
 * Reads every download-center lookup entity through csDCOpenAccess, maps each returned row to a
 * DCLookupEntity and logs how many were found.
 */
using AppMsg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public class dbDCOpenAccess
    {
        /// <summary>
        /// Never returns null. A null table, a table with no rows or any exception gives an empty
        /// list, and errors are logged, not thrown.
        /// </summary>
        public List<DCLookupEntity> GetEntities()
        {
            string functionName = "dbDCOpenAccess::GetEntities";

            DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            List<DCLookupEntity> entities = new List<DCLookupEntity>();
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csDCOpenAccess dcOpenAccess = new DM2WebDB.DorneNia.DownloadCenter.csDCOpenAccess();
                DataTable entitiesTable = dcOpenAccess.GetEntities();
                if(entitiesTable != null && entitiesTable.Rows != null && entitiesTable.Rows.Count > 0)
                { 
                    // Columns id, type, name and attribute must exist. A DBNull in id, type or
                    // attribute makes Convert.ToInt32 throw, which drops the whole mapping and
                    // leaves the initial empty list in place.
                    entities = entitiesTable.AsEnumerable().Select(row => new DCLookupEntity
                    {
                        id = Convert.ToInt32(row["id"]),
                        entityType = (DCEntityType)Convert.ToInt32(row["type"]),
                        name = row["name"].ToString(),
                        attribute = Convert.ToInt32(row["attribute"]),
                    }).ToList();
                    logger.DebugLvl(functionName, 3,"Found [{0}] entities",entities.Count);
                }
				else
                {
                    logger.DebugLvl(functionName, 1,"No entities found.");
                }
            }
            catch(Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(functionName, 1,"Error getting entities");
                DM2WebLib.Utils.LogUtil.getLogger().logException(functionName, ex);
            }

            return entities;
        }
    }
}

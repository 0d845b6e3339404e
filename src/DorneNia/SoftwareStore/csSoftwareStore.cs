/*
 * Serves software store data for a user. Quick-access tools and store apps go through named stored
 * procedures via the inherited executeXMLOnSP call. The category tree comes from an inline SQL
 * query and is regrouped in memory into categories with nested subcategories. The three app
 * methods log any exception and return null, so callers must check for null. GetStoreCategories
 * always returns a response object and reports problems through the error code in its errorDetail.
 * No state is kept between calls; each method builds its own parameter table or command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia.SoftwareStore
{
    class csSoftwareStore : csBase
    {
        /// <summary>
        /// Get all the SoftwareStore tools with in a category which has RunCommand response as a present 
        /// </summary>
        /// <param name="userId"> this UserId</param>
        /// <param name="showPublic">flag to show / hide public tools</param>
        /// <returns>AppMsg.GetAllToolsResp that is a list of Tools</returns>
        internal AppMsg.GetAllToolsResp GetQuickAccessTools(int userId, int showPublic)
        {
            // The keys are the stored procedure's parameter names, so they must match
            // AppGetQuickRunTools exactly; showPublic is passed through as an int rather than a
            // bool.
            Hashtable paramTable = new Hashtable();
            paramTable["@i_userid"] = userId;
            paramTable["@i_showPublic"] = showPublic;
            LogUtil.getLogger().DebugLvl("csSoftwareStore::GetQuickAccessTools", DM2WebLib.DebugLvls.TOOLS_API, "Fetching quick access tools for userId[{0}] with showPublic[{1}]", userId, showPublic);
            // The "as" cast gives null instead of throwing when the procedure result is some other
            // message type. Exceptions from the call itself are not caught here and reach the
            // caller.
            return this.executeXMLOnSP(null, null, "AppGetQuickRunTools", null, paramTable, false) as AppMsg.GetAllToolsResp;
        }

        /// <summary>
        /// Gets the categories and subcategories from database
        /// </summary>
        /// <returns>List of parent categories with sub categories</returns>
        internal AppMsg.DCSaveLookupEntityResp GetStoreCategories()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            SqlCommand dbCmd = null; ;
            // errorDetail is created up front so the no-data branch and the outer catch can set
            // codes on it without a null check.
            AppMsg.DCSaveLookupEntityResp storeCategories = new AppMsg.DCSaveLookupEntityResp();
            storeCategories.errorDetail = new AppMsg.GenericResp();

            try
            {
                // The query below keeps only categories flagged IsPublic = 'true'. Of those, it
                // keeps a category only if some package refers to it or its InternalName is
                // 'community'. Subcategories are limited to the ones packages use, and ISNULL
                // turns a missing subcategory into id 0 with an empty name. A community category
                // with no packages therefore comes back as a single row with SubCategoryId 0.
                logger.DebugLvl("csDataSource::GetStoreCategories", DebugLvls.ME_API_CALLS, "Store category and subcategory details requested");
                //Get categories from Database
                dbCmd = new SqlCommand("SELECT C.CategoryId, C.CategoryName, ISNULL(S.SubCategoryId, 0) AS SubCategoryId,\r\n" +
                                            "ISNULL(S.SubCategoryName, '') AS SubCategoryName\r\n" +
                                            "FROM DCCategory C WITH (NOLOCK)\r\n" +
                                            "INNER JOIN DCEntityProperty E1 WITH (NOLOCK) ON C.CategoryID = E1.EntityId AND E1.EntityType = 0 AND E1.PropertyName = 'IsPublic' AND E1.PropertyValue = 'true'\r\n" +
                                            "LEFT JOIN DCEntityProperty E2 WITH (NOLOCK) ON C.CategoryID = E2.EntityId AND E2.EntityType = 0 AND E2.PropertyName = 'InternalName' AND E2.PropertyValue = 'community'\r\n" +
                                            "LEFT JOIN (SELECT DISTINCT categoryID, subcategoryId from DCPackage WITH (NOLOCK)) P ON P.CategoryId = C.CategoryId\r\n" +
                                            "LEFT JOIN DCSubCategory S WITH (NOLOCK) ON S.CategoryID = C.CategoryId AND S.SubCategoryId = P.SubCategoryId\r\n" +
                                            "WHERE P.CategoryId IS NOT NULL OR E2.EntityId IS NOT NULL"
                                            );
                DataTable categoriesTable = null;
                // A query failure records STORE_CATEGORIES_QUERY_FAILED, logs the exception and
                // returns at once, so that code is not replaced with NO_DATA_FOUND.
                try
                {
                    // A null table is not an error here; it falls to the NO_DATA_FOUND branch
                    // below.
                    categoriesTable = csBase.doSelectCommand(dbCmd);
                }
                catch (Exception ex)
                {
                    storeCategories.errorDetail = new AppMsg.GenericResp();
                    storeCategories.errorDetail.errorCode = ((int)dmError.ErrorCodes.STORE_CATEGORIES_QUERY_FAILED);
                    storeCategories.errorDetail.errorMessage = ex.ToString();
                    logger.logException("csDataSource::GetStoreCategories", ex);
                    return storeCategories;
                }

                // When the table is null or has no rows, entitiesToSave stays unset and only the
                // error code tells the caller why.
                if (categoriesTable != null && categoriesTable.Rows != null && categoriesTable.Rows.Count > 0)
                {
                    // Rows are grouped by CategoryId, and each group is sorted by id ascending.
                    // For example, rows (5,"Tools",0,""), (3,"Reports",7,"Daily") and
                    // (3,"Reports",9,"Weekly") give group 3 with two entries and then group 5 with
                    // one.
                    var distinctCategories = categoriesTable.AsEnumerable()
                                            .Select(row => new
                                            {
                                                categoryId = Convert.ToInt32(row["CategoryId"]),
                                                row
                                            })
                                            .GroupBy(a => a.categoryId, a =>
                                                    new
                                                    {
                                                        categoryName = Convert.ToString(a.row["CategoryName"]),
                                                        subCategoryName = Convert.ToString(a.row["SubCategoryName"]),
                                                        subcategoryId = Convert.ToInt32(a.row["SubCategoryId"])
                                                    })
                                            .OrderBy(categoryGroup => categoryGroup.Key);

                    List<AppMsg.DCLookupEntity> categoriesList = new List<AppMsg.DCLookupEntity>();

                    foreach (var category in distinctCategories)
                    {
                        AppMsg.DCLookupEntity storeCategory = new AppMsg.DCLookupEntity();
                        storeCategory.id = category.Key;
                        storeCategory.relatedEntity = new List<AppMsg.DCLookupEntity>();
                        foreach (var subcat in category)
                        {
                            // The name is rewritten on every row of the group; all rows in a group
                            // come from the same DCCategory row, so the value does not change.
                            storeCategory.name = subcat.categoryName;
                            // Id 0 is the ISNULL fallback for "no subcategory", so no child is
                            // added. In the example, category 3 gets children 7 and 9, while
                            // category 5 gets an empty relatedEntity list rather than null.
                            if (subcat.subcategoryId > 0)
                            {
                                AppMsg.DCLookupEntity sub = new AppMsg.DCLookupEntity();
                                sub.id = subcat.subcategoryId;
                                sub.name = subcat.subCategoryName;
                                storeCategory.relatedEntity.Add(sub);
                            }
                        }
                        categoriesList.Add(storeCategory);
                    }

                    // The finished tree is returned in the entitiesToSave field of this lookup
                    // response type.
                    storeCategories.entitiesToSave = categoriesList;
                }
                else
                {
                    storeCategories.errorDetail.errorCode = ((int)dmError.ErrorCodes.NO_DATA_FOUND);
                    storeCategories.errorDetail.errorMessage = string.Format("Categories and subcategories not found");
                    logger.DebugLvl("csDataSource::GetStoreCategories", 1, storeCategories.errorDetail.errorMessage);
                }
            }
            catch (Exception ex)
            {
                // This catches failures after the query, such as a conversion error while
                // grouping. The errorDetail from the start is reused, entitiesToSave is left
                // unset, and the exception text is written through DebugLvl rather than
                // logException.
                logger.DebugLvl("csDataSource::GetStoreCategories", 1, "Failed to fetch categories and subcategories");
                storeCategories.errorDetail.errorCode = ((int)dmError.ErrorCodes.FETCH_STORE_CATEGORIES_FAILED);
                storeCategories.errorDetail.errorMessage = ex.ToString();
                logger.DebugLvl("csDataSource::GetStoreCategories", 1, storeCategories.errorDetail.errorMessage);
            }

            return storeCategories;
        }


        /// <summary>
        /// Gets a list of all cvApps that is a list of tools
        /// </summary>
        /// <param name="userId">this userid</param>
        /// <returns>List of user apps</returns>
        internal AppMsg.StoreAppListResp GetCVApps(int userId, int appId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            AppMsg.StoreAppListResp response = null;
            
            try
            {
                Hashtable paramTable = new Hashtable();
                paramTable["@i_UserId"] = userId;
                paramTable["@i_AppId"] = appId;
                LogUtil.getLogger().DebugLvl("csSoftwareStore::GetCVApps", DebugLvls.TOOLS_API, "Fetching CVApps for userId[{0}]", userId);

                // A direct cast is used, so a result of another type throws InvalidCastException,
                // which the catch below turns into a null return.
                response = (AppMsg.StoreAppListResp)this.executeXMLOnSP(null, null, "GetStoreApp", null, paramTable, false);
            }
            catch(Exception ex)
            {
                // The exception is logged and swallowed, so a null response is the only sign of
                // failure.
                logger.logException("csSoftwareStore::GetCVApps", ex);
            }

            return response;
        }


        /// <summary>
        /// Sends storeAppReq as the request object to SetStoreApp, with the user id as the only
        /// extra parameter. It returns the saved app, or null if the call or the cast failed.
        /// </summary>
        internal AppMsg.StoreApp SetCVApp(int userId, AppMsg.StoreAppReq storeAppReq)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            AppMsg.StoreApp response = null;

            try
            {
                Hashtable paramTable = new Hashtable();
                paramTable["@i_UserId"] = userId;
                LogUtil.getLogger().DebugLvl("csSoftwareStore::SetCVApp", DebugLvls.TOOLS_API, "Saving CVApp for userId[{0}]", userId);

                response = (AppMsg.StoreApp)this.executeXMLOnSP(null, null, "SetStoreApp", storeAppReq, paramTable, false);
            }
            catch (Exception ex)
            {
                logger.logException("csSoftwareStore::SetCVApp", ex);
            }

            return response;
        }


        /// <summary>
        /// Removes one app for the user through DeleteStoreApp. It returns that procedure's
        /// GenericResp, or null after logging when anything throws.
        /// </summary>
        internal AppMsg.GenericResp DeleteCVApp(int userId, int appId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            AppMsg.GenericResp response = null;

            try
            {
                Hashtable paramTable = new Hashtable();
                paramTable["@i_UserId"] = userId;
                paramTable["@i_AppId"] = appId;
                LogUtil.getLogger().DebugLvl("csSoftwareStore::DeleteCVApp", DebugLvls.TOOLS_API, "Deleting CVApp (appID: [{0}]) for userId[{1}]", appId, userId);

                response = (AppMsg.GenericResp)this.executeXMLOnSP(null, null, "DeleteStoreApp", null, paramTable, false);
            }
            catch (Exception ex)
            {
                logger.logException("csSoftwareStore::DeleteCVApp", ex);
            }

            return response;
        }
    }
}

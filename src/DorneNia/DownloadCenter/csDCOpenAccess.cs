/*
 * Returns one table of download center categories and subcategories whose attribute has bit 16 or
 * bit 32 set, tagging each row with type 0 for a category or 1 for a subcategory. A query failure
 * is logged and null is returned.
 */
using System;
using System.Data;
using DM2WebLib.Utils;
using System.Data.SqlClient;
using AppMsg;

namespace DM2WebDB.DorneNia.DownloadCenter
{
    class csDCOpenAccess : csBase
    {
        internal DataTable GetEntities()
        {
            const string FUNCTION_NAME = "csDCOpenAccess::GetEntities";
            // Both halves name their columns alike, so the UNION yields one id, name, type,
            // attribute schema. The bit tests match a row with either flag set, for example
            // attribute 16 or 48.
            const string SQL_QUERY_GET_CATEOGRY_SUBCATEGORY_INFO = @"SELECT categoryId AS id, categoryName AS name, 0 AS type, attribute 
                                FROM DCCategory WITH(NOLOCK) WHERE attribute & 16 = 16 OR attribute & 32 = 32
                            UNION
                            SELECT subCategoryId AS id, subCategoryName AS name, 1 AS type, attribute 
                                FROM DCSubCategory WITH(NOLOCK) WHERE attribute & 16 = 16 OR attribute & 32 = 32";
            var evLogger = LogUtil.getLogger();
            try
            {
                SqlCommand cmd = new SqlCommand(SQL_QUERY_GET_CATEOGRY_SUBCATEGORY_INFO);
                return doSelectCommand(cmd);
            }
            catch (Exception ex)
            {
                evLogger.DebugLvl(FUNCTION_NAME, (int)DBG_LEVEL.DBG_INV, "Error getting entities");
                evLogger.logException(FUNCTION_NAME, ex);
            }
            return null;
        }
    }
}

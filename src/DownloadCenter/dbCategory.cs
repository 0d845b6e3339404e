/*
 * Saves a download-center category by passing it to csCategory and reducing the outcome to a
 * true/false result. Any exception is logged and written into the local category's error detail.
 * The caller receives only the bool.
 */
using System;
using System.Data.SqlTypes;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia.sea;
using DM2WebDB.DorneNia.DownloadCenter;

namespace DM2WebDB.DownloadCenter
{
	public class dbCategory : dbDCLookupEntity
    {
		protected override bool Save(Object oCategory)
		{
			AppMsg.DCLookupEntity category = (AppMsg.DCLookupEntity)oCategory;

			bool retVal = false;
			try
			{
				DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("dbCategory::Save", 3, "Inputs for category: id: [{0}] name: [{1}] description: [{2}] and attribute: [{3}]", category.id, category.name, category.description, category.attribute);
				category = new csCategory().saveCategory(category);
				// Success means the returned category has no error detail, or an error code of 0.
				retVal = (category.errorDetail == null || category.errorDetail.errorCode == 0);
			}
			catch (Exception oEx)
			{
				DM2WebLib.Utils.LogUtil.getLogger().logException("dbCategory::Save", oEx);
				// Category is null here only when oCategory was null, because the log call inside
				// the try dereferences it.
				if (category == null)
					category = new AppMsg.DCLookupEntity();
				if (category.errorDetail == null)
					category.errorDetail = new AppMsg.GenericResp();

				category.errorDetail.errorMessage = oEx.ToString();
				category.errorDetail.errorCode = ErrorCode.EDLP_SQL_QUERY;
				
			}
			return retVal;
		}
	}
}

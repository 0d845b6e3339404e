/*
 * Saves download-center subcategories one at a time through csSubCategory and reports an overall
 * Saved, PartiallySaved or Failed result for a batch. SaveSubCategories sets each subcategory's
 * attribute from the request and calls the typed Save. The Save(object) override lets the base
 * class's SaveLookupEntities send SubCategory entities to that same typed Save.
 */
using AppMsg;
using System;
using System.Collections.Generic;


namespace DM2WebDB.DownloadCenter
{
    public class dbSubCategory : dbDCLookupEntity
    {
        /// <summary>
        /// Unlike SaveLookupEntities, it returns every subcategory whether it saved or failed,
        /// REMOVE requests included. Exceptions are caught per item inside Save rather than
        /// escaping. The result rule is the same: no failures gives Saved, all failing gives
        /// Failed, and anything between gives PartiallySaved.
        /// </summary>
        public DCSaveSubCategoriesMsg SaveSubCategories(DCSaveSubCategoriesMsg categoriesOperationReq)
        {
            DCSaveSubCategoriesMsg response = new DCSaveSubCategoriesMsg();
            response.subCategories = new List<DCSubCategory>();
            response.result = default(DCOperationResult);

            bool isBulkRemove = (categoriesOperationReq != null) && (categoriesOperationReq.operation == CommonMsg.OperationType.REMOVE);
            int errorCounter = 0;
            if (categoriesOperationReq != null && categoriesOperationReq.subCategories != null && categoriesOperationReq.subCategories.Count > 0)
            {
                foreach (DCSubCategory subCategory in categoriesOperationReq.subCategories)
                {
                    if (isBulkRemove)
                    {
                        subCategory.attribute = DCEntityAttrib.REMOVE;
                    }
                    else if (subCategory.attribute == DCEntityAttrib.UNKNOWN)
                    {
                        subCategory.attribute = DCEntityAttrib.NEW;
                    }

                    // This binds to the public Save(DCSubCategory) overload; SaveLookupEntities
                    // reaches the same save through the Save(object) override below.
                    bool saveStatus = Save(subCategory);
                    errorCounter = (saveStatus) ? errorCounter : errorCounter + 1;
                    response.subCategories.Add(subCategory);
                }
            }

            if (categoriesOperationReq != null && categoriesOperationReq.subCategories != null)
            {
                response.result = (errorCounter <= 0) ? DCOperationResult.Saved : (errorCounter == categoriesOperationReq.subCategories.Count) ? DCOperationResult.Failed : DCOperationResult.PartiallySaved;
            }

            return response;
        }

        /// <summary>
        /// The save SaveLookupEntities calls for a SubCategory entity; an entity that is not a
        /// DCSubCategory arrives as null and counts as a failure.
        /// </summary>
        protected override bool Save(object entityToSave)
        {
            return Save(entityToSave as DCSubCategory);
        }

        /// <summary>
        /// Succeeds only when the data source returns a subcategory whose errorDetail is null or
        /// has code 0. The returned object replaces only the local parameter, so the caller's
        /// object is not swapped for it. A null input logs and returns false without touching any
        /// caller object. An exception from the data source writes code 10062 and the exception
        /// text onto the caller's own object, because the parameter still refers to it then.
        /// </summary>
        public bool Save(DCSubCategory subCategory)
        {
            DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            bool result = false;
            try
            {
                if (subCategory != null)
                {
                    logger.DebugLvl("dbSubCategory::Save", 3, "Inputs for sub category: id: [{0}] name: [{1}] description: [{2}] and attribute: [{3}] categoryid: [{4}]", subCategory.id, subCategory.name, subCategory.description, subCategory.attribute, subCategory.categoryId);
                    DM2WebDB.DorneNia.DownloadCenter.csSubCategory subCategoryDataSource = new DM2WebDB.DorneNia.DownloadCenter.csSubCategory();
                    subCategory = subCategoryDataSource.saveSubCategory(subCategory);
                    result = (subCategory != null && ((subCategory.errorDetail == null) || (subCategory.errorDetail.errorCode == 0)));
                }
                else
                {
                    logger.DebugLvl("dbSubCategory::Save", 1, "No Input Supplied");
                    subCategory = new DCSubCategory();
                    subCategory.errorDetail = new GenericResp();
                    subCategory.errorDetail.errorCode = 10061;
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("dbSubCategory::Save", ex);
                if (subCategory != null)
                {
                    subCategory.errorDetail = new GenericResp();
                    subCategory.errorDetail.errorMessage = ex.ToString();
                    subCategory.errorDetail.errorCode = 10062;
                }
            }

            return result;
        }
    }
}

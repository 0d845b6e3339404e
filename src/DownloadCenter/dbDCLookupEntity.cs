/*
 * Saves category and subcategory lookup entities, and forwards a set of other download-center
 * reads and writes to a csDataSource object. SaveLookupEntities walks the request's entities and
 * sets each one's attribute from the request operation. It then picks a per-type saver with
 * getEntity and calls the virtual Save, which derived types such as dbSubCategory override. Every
 * data-source method builds a new csDataSource for its one call, so no connection or state is kept
 * between calls. Only GetPlatformMap keeps a result, in the application cache.
 */
using AppMsg;
using CommonMsg;
using System;
using System.Collections.Generic;

namespace DM2WebDB.DownloadCenter
{
    public class dbDCLookupEntity
    {
        /// <summary>
        /// Returns the entities to report back plus an overall result. In a REMOVE request,
        /// entities removed successfully are left out, so the list holds only failures. In other
        /// requests it holds every entity, whether it saved or not. An exception from a saver is
        /// not caught here: the finally still sets the result from the errors counted so far, and
        /// then the exception reaches the caller.
        /// </summary>
        public DCSaveLookupEntityResp SaveLookupEntities(DCSaveLookupEntityReq categoriesOperationReq)
        {
            DCSaveLookupEntityResp response = new DCSaveLookupEntityResp();
            response.entitiesToSave = new List<DCLookupEntity>();
            int errorCounter = 0;
            // Stays at the enum default when the request or its list is null, because the finally
            // only assigns a result when both exist.
            response.result = default(DCOperationResult);

            try
            {
                if (categoriesOperationReq != null && categoriesOperationReq.entitiesToSave != null && categoriesOperationReq.entitiesToSave.Count > 0)
                {
                    foreach (DCLookupEntity category in categoriesOperationReq.entitiesToSave)
                    {
                        // A REMOVE operation overrides each entity's own attribute. Otherwise only
                        // an UNKNOWN attribute is changed, to NEW, and any other attribute already
                        // set is kept.
                        if (categoriesOperationReq.operation == OperationType.REMOVE)
                        {
                            category.attribute = DCEntityAttrib.REMOVE;
                        }
                        else if (category.attribute == DCEntityAttrib.UNKNOWN)
                        {
                            category.attribute = DCEntityAttrib.NEW;
                        }

                        // getEntity returns null for any type other than Category or SubCategory,
                        // so such an entity is counted as failed.
                        dbDCLookupEntity entity = getEntity(category.entityType);
                        // Save is protected, but it can be called here because the call is made
                        // from dbDCLookupEntity code on a dbDCLookupEntity reference. The returned
                        // derived type's override is the one that runs.
                        if (entity != null && entity.Save(category))
                        {
                            if (categoriesOperationReq.operation != OperationType.REMOVE)
                            {
                                response.entitiesToSave.Add(category);
                            }
                        }
                        else
                        {
                            errorCounter = errorCounter + 1;
                            response.entitiesToSave.Add(category);
                        }
                    }
                }
            }
            finally
            {
                if (categoriesOperationReq != null && categoriesOperationReq.entitiesToSave != null)
                {
                    // Example: three entities with one failure give errorCounter 1, which is
                    // neither 0 nor 3, so the result is PartiallySaved. All three failing gives
                    // Failed. An empty list skips the loop and gives Saved.
                    response.result = (errorCounter <= 0) ? DCOperationResult.Saved : (errorCounter == categoriesOperationReq.entitiesToSave.Count) ? DCOperationResult.Failed : DCOperationResult.PartiallySaved;
                }
            }

            return response;
        }

        /// <summary>
        /// Returns a new saver instance on each call; the caller uses it for a single Save.
        /// </summary>
        public dbDCLookupEntity getEntity(DCEntityType type)
        {
            if (DCEntityType.Category == type)
            {
                return new dbCategory();
            }
            else if (DCEntityType.SubCategory == type)
            {
                return new dbSubCategory();
            }

            return null;
        }

        /// <summary>
        /// The base version reports success without writing anything; derived savers such as
        /// dbSubCategory override it to do the real save.
        /// </summary>
        protected virtual bool Save(object entityToSave)
        {
            return true;
        }

        /// <summary>
        /// count is set by the data-source call, and the GenericResp it returns is passed through
        /// unchanged.
        /// </summary>
        public GenericResp getSavedPackagesCount(out int count)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.getSavedPackagesCount(out count);
        }

        /// <summary>
        /// restrictServersToList is forwarded as given; the data source decides how it limits the
        /// servers.
        /// </summary>
        public DCGetDataToCreatePackageResp getDownloadCenterLookupData(DCGetDataToCreatePackageReq request, string restrictServersToList)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.getDownloadCenterLookupData(request, restrictServersToList);
        }

        public DCPackageRepository getPackageRepository(int id)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.getPackageRepository(id);
        }

        /// <summary>
        /// Never returns null. A missing repository, one whose repositoryId is 0 or less, or any
        /// exception from the data source is replaced by a new DCPackageRepository that carries
        /// only errorDetail.
        /// </summary>
        public DCPackageRepository getLocalPackageRepository(int webServerClientId)
        {
            DCPackageRepository repository = null;
            Exception exception = null;
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
                repository = dcDataSource.getLocalPackageRepository(webServerClientId);
                if(repository != null)
                {
                    //clearing out password content being sent to the wrapper
                    repository.encodedPassword = string.Empty;
                }
            }
            catch(Exception ex)
            {
                exception = ex;
            }

            // The second test already implies a non-null repository; a repository without a
            // positive id is treated as not found.
            if(repository == null || (repository != null && repository.repositoryId <= 0))
            {
                repository = new DCPackageRepository();
                repository.errorDetail = new GenericResp();
                // Code 10063 with the exception text when the lookup threw, otherwise 10064 with a
                // fixed not-found message, so callers can tell a thrown failure from a missing
                // row.
                repository.errorDetail.errorCode = (exception != null) ? 10063 : 10064;
                repository.errorDetail.errorMessage = (exception != null) ? exception.ToString() : "Package repository not found";
            }

            return repository;
        }

        public GenericResp getPackageRepositoryCount(out int count)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.getPackageRepositoryCount(out count);
        }

        public Dictionary<int, object> GetEntityProperties(int entityType, string propName)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            return dcDataSource.GetEntityProperties(entityType, propName);
        }

        public Dictionary<string, string> GetAllEntityProperties(int entityType, int entityId = 0)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            return dcDataSource.GetAllEntityProperties(entityType,entityId);
        }

        public DCPackage GetPackagePublishInfo(string packageName)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            return dcDataSource.GetPackagePublishInfo(packageName);
        }

        public Dictionary<int, string> GetCategoryMap()
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            return dcDataSource.GetCategoryMap();
        }

        /// <summary>
        /// Reads the map from the application cache under the key DCPlatformMap and queries the
        /// data source only when that key gives null; the loaded map is then added for later calls.
        /// The cached object must be a Dictionary&lt;int, string&gt;, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public Dictionary<int, string> GetPlatformMap()
        {
            Object cacheObject = DM2WebLib.DM2Cache.CacheImpl.Get("DCPlatformMap");
            Dictionary<int, string> dictionary = null;
            if(cacheObject != null)
            {
                dictionary = (Dictionary<int, string>)cacheObject;
            }
            else
            {
                DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
                dictionary = dcDataSource.GetPlatformMap();
                DM2WebLib.DM2Cache.CacheImpl.Add("DCPlatformMap", dictionary);
            }
            
            return dictionary;
        }

        public GenericResp SaveEntityProperties(Object xml)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.SaveEntityProperties(xml);
        }

        public GenericResp AddPackageRepository(DCPackageRepository repository)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.AddPackageRepository(repository);
        }

        public DCPackageRepositoryResp GetAvailableRepositories(int wsClient)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.GetAvailableRepositories(wsClient);
        }

        public DCPackageRepositoryResp GetConfiguredRepositories()
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.GetConfiguredRepositories();
        }

        public string GetWebconsoleUrl(int repositoryId)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();

            return dcDataSource.GetWebconsoleUrl(repositoryId);
        }

        /// <summary>
        /// Gets the UserInfo details for the download center admin 
        /// </summary>
        /// <returns>UserInfo object for the download center admin</returns>
        public DM2ContentIndexingDataContract.UserInfo GetDownloadCenterAdmin()
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            return dcDataSource.GetDownloadCenterAdmin();
        }
        public bool IsDCFullImportNeededPostUpgrade(int downloadCenterClientID)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            return dcDataSource.IsDCFullImportNeededPostUpgrade(downloadCenterClientID);
        }
        public void UpdateDCFullImportNeeded(bool isFullImportNeeded)
        {
            DM2WebDB.DorneNia.DownloadCenter.csDataSource dcDataSource = new DM2WebDB.DorneNia.DownloadCenter.csDataSource();
            dcDataSource.UpdateDCFullImportNeeded(isFullImportNeeded);
        }
    }
}

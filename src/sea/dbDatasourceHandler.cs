/*
 * Data-source lookups and updates for the search engine layer. Most methods make a new
 * csDatasourceHandler for each call and pass their arguments through. Some reshape the DataTable
 * it returns into lists, dictionaries or report objects, and two of them memoise job id lists in
 * CacheImpl. The class holds no instance fields, so calls share no state except those cache
 * entries. Error handling differs by method: some catch, log and return null, some throw to the
 * caller, and others report through ref error code and message pairs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

using AppMsg;
using static DM2WebDB.DbHelper;
using DM2ContentIndexingMsg;
using DM2WebDB.DorneNia.sea;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using CvEntitiesMsg;
using DM2WebLib.DM2Cache;
using TMMsgMsg;
using static DM2WebDB.DorneNia.sea.csDatasourceHandler;
using static DM2ContentIndexingMsg.ContentIndexingConstants;

namespace DM2WebDB.sea
{
    public class dbDatasourceHandler
    {
        #region Enums
        /// <summary>
        /// Member names match columns of the data-source type rows; values start at 0 and rise by
        /// one in declaration order.
        /// </summary>
        public enum ESEDataSourceType
        {
            TypeId = 0,
            TypeGuid,
            TypeName,
            TypeDisplayName,
            Description,
            ParentTypeGuid,
            Status,
            Attribute,
            Revision,
            ModifiedTime,
            ParentTypeName
        }

        /// <summary>
        /// Member names match connection property columns, numbered from 0 in declaration order.
        /// </summary>
        public enum ESEConnectionProperty
        {
            ConnPropId = 0,
            ConnName,
            MachineName,
            UserName,
            Password,
            Domain,
            Port,
            URL,
            OwnerUserID,
            CreateTime,
            ModifiedTime,
            attribute
        }

        /// <summary>
        /// Member names match data-source row columns, numbered from 0 in declaration order.
        /// </summary>
        public enum ESEDataSource
        {
            DataSourceId = 0,
            DataSourceGuid,
            CoreId,
            DataSourceName,
            DataSourceType,
            Description,
            InformationMsg,
            ConnPropId,
            OwnerUserID,
            Status,
            CreateTime,
            Attribute,
            ModifiedBy,
            ModifiedTime

        }

        /// <summary>
        /// Member names are read through ToString() as column names of the data-source table in
        /// GetReportSearchEntities, so renaming a member changes which column is read.
        /// </summary>
        public enum ESEGetDataSourcesAsTable
        {
            DataSourceId = 0,
            DataSourceName,
            DataSourceType,
            CoreId,
            CloudID,
            ClientId,
            CoreName,
            ActualCoreName,
            DataSourceAttribute,
            CoreAttribute,
            SolrUrl,
            ownerType,
            PermissionIds,
            ErrorId,
            ErrorMsg,
            DisplayName,
            MultinodeDSId
        }

        /// <summary>
        /// Names are used as column names through ToString(). GetDataSourceProperties also casts
        /// PropertyId to int and reads it as a column ordinal, so moving PropertyId away from the
        /// first position changes which column that method keys on.
        /// </summary>
        public enum ESEProperty
        {
            PropertyId = 0,
            PropertyGuid,
            PropertyName,
            PropertyDisplayName,
            SeaPropertyName,
            PropertyType,
            Description,
            DSTypeAttribute,
            Attribute,
            ModifiedTime
        }

        /// <summary>
        /// This enum is a bitmap; so set next value as power of 2 *
        /// </summary>
        public enum ESEPropertyAttribute
        {
            /// <summary>
            /// PopulateInfo tests only EXCLUDE_ATTRIBUTE; any other bits in a row's attribute do
            /// not affect its result.
            /// </summary>
            NOERROR                    = 0x000,
            PROPERTY_TO_SECONNECTIONPROP = 0x001,
            EXCLUDE_ATTRIBUTE = 0x002,
            DELETED  = 0x004,
            SENSITIVE_KEY = 0x008,
        }

        /// <summary>
        /// PropertyValue supplies the value column name read by GetDatasourceProperty and
        /// GetDataSourceProperties.
        /// </summary>
        public enum ESEDataSourceProperty
        {
            DataSourceId=0,
            PropertyId,
            PropertyValue,
            ModifiedTime
        }

        /// <summary>
        /// Member names match data-source job columns, numbered from 0 in declaration order.
        /// </summary>
        public enum ESEDataSourceJobInfo
        {
            DataSourceId = 0,
            jobID,
            status,
            jobStartTime,
            jobEndTime,
            totalNumOfFiles,
            totalFailedFiles,
            pendingReasonErrorCode,
            pendingReason
        }

        /// <summary>
        /// Member names are the project and data-source column names read by
        /// GetEdiscoveryDatasourcesFromProjects.
        /// </summary>
        public enum ESEEdiscoveryDataSource
        {
            ProjectId = 0,
            DatasourceId
        }
        #endregion

        #region Add Datasource

        public int UpdateConnectionProperties(SEConnectionProperty connectionProperty, int userId,
            ref int errorCode, ref string errorMessage)
        {
            // The id, code and message are whatever csDatasourceHandler produces; errorCode and
            // errorMessage are passed by ref, so the caller sees the values it sets.
            return new csDatasourceHandler().UpdateConnectionProperties(connectionProperty,
                userId, ref errorCode, ref errorMessage);
        }

        public DataTable GetConnectionProperties(int userId, int connectionPropId)
        {
            return new csDatasourceHandler().GetConnectionProperties(userId, connectionPropId);
        }

        public int UpdateDataSource(SEDataSource ds, int userId, int coreId, ref int errorCode, ref string errorMessage)
        {
            return new csDatasourceHandler().UpdateDataSource(ds, userId, coreId,
                ref errorCode, ref errorMessage);
        }

        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int type,
            int summary, int cloudId = 0, int permissionType = 0,
            bool retrieveOnlyIfHandlerExists = false, bool ignoreFedSearch = false,string dsList = null)
        {
            // A positive type is turned into its SEDSType member name, and 0 or a negative type
            // becomes an empty string. For example, type 0 passes "" and a type equal to some
            // SEDSType value passes that member's name. This overload always passes true for
            // ignoreMarkedForDelete.
            return new csDatasourceHandler().GetDataSources(userId, datasourceId, coreId,
                ((type > 0) ? ((SEDSType)type).ToString() : string.Empty), summary, cloudId, permissionType,
                retrieveOnlyIfHandlerExists, ignoreFedSearch : ignoreFedSearch,true, dsList);
        }

        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int type,
            int summary, bool ignoreMarkedForDelete, int cloudId = 0,
            int permissionType = 0,
            bool retrieveOnlyIfHandlerExists = false, bool ignoreFedSearch = false, string dsList = null)
        {
            // Same conversion as the overload above, but the caller chooses ignoreMarkedForDelete
            // instead of it being fixed to true.
            return new csDatasourceHandler().GetDataSources(userId, datasourceId, coreId,
                ((type > 0) ? ((SEDSType)type).ToString() : string.Empty), summary, cloudId, permissionType,
                retrieveOnlyIfHandlerExists, ignoreFedSearch : ignoreFedSearch, ignoreMarkedForDelete, dsList);
        }

        public DataTable GetDataSourceInfo(int datasourceId, int userId)
        {
            return new csDatasourceHandler().GetDataSourceInfo(datasourceId, userId);
        }
        public int GetDataSourceOwnerInfo(int datasourceId)
        {
            // Reads the owner from the object GetDSInfo returns; this method has no null check of
            // its own on that object.
            var ds = new csDatasourceHandler().GetDSInfo(datasourceId);
            return ds.OwnerUserId;


        }

        public DataTable GetBasicDSInfo(int userId, int datasourceId)
        {
            // Short overload: zero core, type and cloud ids, zero permission type and no handler
            // requirement.
            return GetBasicDSInfo(userId, datasourceId, 0, 0, 0, 0, false);
        }
        public DataTable GetBasicDSInfo(int userId, int datasourceId, int permissionType)
        {
            // Like the two-argument overload, but with the caller's permission type.
            return GetBasicDSInfo(userId, datasourceId, 0, 0, 0, permissionType, false);
        }
        public DataTable GetBasicDSInfo(int userId, int datasourceId, int coreId, int type,
            int cloudId, int permissionType, bool retrieveOnlyIfHandlerExists)
        {
            // The last argument is always true for every GetBasicDSInfo overload.
            return new csDatasourceHandler().GetDataSourcesAsTbl(userId, datasourceId, coreId,
                type, cloudId, permissionType, retrieveOnlyIfHandlerExists, true);
        }

        public bool UpdateDSStatus(int dsId, int attribute, int userId, string infoMsg)
        {
            return new csDatasourceHandler().UpdateDSStatus(dsId, attribute, userId, infoMsg);
        }

        public Tuple<int, int> GetCloudId(int datasourceId, int userId, int coreId = 0)
        {
            // Note the argument order: the core id comes before the user id in the downstream
            // call. This overload always passes true for ignoreMarkedForDelete.
            return new csDatasourceHandler().GetCloudId(datasourceId, coreId, userId, true);
        }

        public Tuple<int, int> GetCloudId(int datasourceId, int userId, bool ignoreMarkedForDelete, int coreId = 0)
        {
            return new csDatasourceHandler().GetCloudId(datasourceId, coreId, userId, ignoreMarkedForDelete);
        }

        public int GetCoreId(int datasourceId, int userId)
        {
            return new csDatasourceHandler().GetCoreId(datasourceId, userId);
        }

        public string GetDataSourceName(int datasourceId)
        {
            return new csDatasourceHandler().GetDataSourceName(datasourceId);
        }

        public int UpdateSchedule(int datasourceId, int repeatUnits, bool isactive, int hour,
            int minute, int day, ref int errorCode, ref string errorMessage)
        {
            return new csDatasourceHandler().UpdateSchedule(datasourceId, repeatUnits, isactive,
                hour, minute, day, ref errorCode, ref errorMessage);
        }

        public Error DeleteCloudDataSource(int userId, int cloudId)
        {
            int errCode = 0;
            string sMsg = null;
            // The cloud is removed by cloud id alone: data-source id and core id are 0 and force
            // delete is on. The boolean result is discarded, and the outcome is reported only
            // through the error code and message placed in the returned Error.
            new csDatasourceHandler().DeleteDataSource(userId, 0, 0,
                true, cloudId, ref errCode, ref sMsg);
            Error error = new Error() { errorCode = errCode, errLogMessage = sMsg };
            return error;
        }

        public bool DeleteDataSource(int userId, int datasourceId, int coreId, bool forceDelete,
            ref int errorCode, ref string errorMessage)
        {
            // The cloud id argument is fixed at 0, so this overload deletes by data-source and
            // core id.
            return new csDatasourceHandler().DeleteDataSource(userId, datasourceId, coreId, forceDelete,0,
                ref errorCode, ref errorMessage);
        }

        public int UpdateDSExternalProperty(SEDataSource ds, int userId, ref string errorMessage)
        {
            return new csDatasourceHandler().UpdateDSExternalProperty(ds, userId, ref errorMessage);
        }

        public DataTable GetDataSourceTypes()
        {
            return new csDatasourceHandler().GetDataSourceTypes();
        }

        public int GetDataSourceType(int datasourceId)
        {
            return new csDatasourceHandler().GetDataSourceType(datasourceId);
        }

        public int GetDataSourceId(int cloudId, string coreName, int dsType)
        {
            return new csDatasourceHandler().GetDataSourceId(cloudId, coreName, dsType);
        }

        public DataTable GetApplicationDetails(int providerId)
        {
            return new csDatasourceHandler().GetApplicationDetails(providerId);
        }

        /// <summary>
        /// One property-name row from a data-source type. IsExternalAttribute is derived from the
        /// EXCLUDE_ATTRIBUTE bit of Attribute by PopulateInfo.
        /// </summary>
        public class DSPropertyInfo
        {
            public string PropertyName;
            public int Attribute;
            public bool IsExternalAttribute;
        }

        /// <summary>
        /// Pairs a project with one data source. OperationType defaults to the eDiscovery
        /// data-source operation. The parameterless constructor leaves both ids at 0 and
        /// GenericEntity null.
        /// </summary>
        public class EdiscoveryDatasourcesInfo
        {
            public int ProjectId { get; set; }
            public int DatasourceId { get; set; }
            public GenericEntity GenericEntity { get; set; }
            public TaskOperationType OperationType { get; set; } = TaskOperationType.OP_EDISCOVERY_DATASOURCE;

            public EdiscoveryDatasourcesInfo(int pjId, int dsId)
            {
                ProjectId = pjId;
                DatasourceId = dsId;
            }

            public EdiscoveryDatasourcesInfo()
            {
            }
        }

        public List<DSPropertyInfo> GetDataSourceTypePropertyNames(string typeName)
        {
            List<DSPropertyInfo> result = null;
            // Each returned row becomes one DSPropertyInfo through PopulateInfo. A null or empty
            // table yields an empty list rather than null, so callers can iterate without a null
            // check.
            DataTable dataTable = new csDatasourceHandler().GetDataSourceTypePropertyNames(typeName);
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                result = dataTable.AsEnumerable().Select(i => { return (PopulateInfo(i)); }).ToList();
            }
            else
            {
                result = new List<DSPropertyInfo>();
            }

            return (result);
        }
        #endregion

        #region ReportDetails
        public List<CIServer> GetReportSearchEntities(int userId, List<int> permissionIdList,
            EntityType entityType, string reportType, string entityId, int nodeclientId,
            ref int errorCode, ref string errorMsg)
        {
            List<CIServer> returnList = null;
            try
            {
                // A null or empty permission list skips the database call: a debug message is
                // logged and null is returned.
                if (permissionIdList == null || !permissionIdList.Any())
                {
                    LogUtil.getLogger().DebugLvl($"{nameof(dbDatasourceHandler)}:" +
                        $"{nameof(GetReportSearchEntities)}" +
                        $"", 1, "Empty permission list provided for userId [{0}], " +
                        "entityId[{1}], entityType [{2}]",
                        userId,entityId, entityType);
                }
                else
                {
                    DataTable dataTable = new csDatasourceHandler().GetReportSearchEntities(userId, permissionIdList,
                        entityType, reportType, entityId, nodeclientId, ref errorCode, ref errorMsg);
                    // Rows are read only when the call reports error code 0. Otherwise returnList
                    // stays null, just as it does when there are no rows.
                    if (dataTable != null && dataTable.Rows?.Count > 0 && errorCode == 0)
                    {
                        returnList = new List<CIServer>();
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // Each row becomes its own CIServer, so one server that appears in
                            // several rows produces several entries with one collection each. Null
                            // cloud or client ids become 0.
                            CIServer server = new CIServer
                            {
                                cloudID = row.Field<int?>(ESEGetDataSourcesAsTable.CloudID.ToString()) ?? default,
                                clientId = row.Field<int?>(ESEGetDataSourcesAsTable.ClientId.ToString()) ?? default,
                                cIServerURL = row.Field<string>(ESEGetDataSourcesAsTable.SolrUrl.ToString()),
                                collections = new List<string>()
                            };
                            server.collections.Add(row.Field<string>(ESEGetDataSourcesAsTable.CoreName.ToString()));
                            returnList.Add(server);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so null can mean no permissions, no rows,
                // a nonzero error code or a failure.
                LogUtil.getLogger().logException($"{nameof(dbDatasourceHandler)}:" +
                    $"{nameof(GetReportSearchEntities)}", e);
            }
            return (returnList);
        }

        /// <summary>
        /// Get Datasource Property details for Cloud federated with web/Local index
        /// </summary>
        /// <param name="inputList"></param>
        /// <returns></returns>
        public static NameValueMapsList GetDataSourceProperty(NameValueMaps inputList)
        {
            NameValueMapsList outputPropertyList = new NameValueMapsList
            { nameValueMaps = new List<NameValueMaps>() };
            // A missing or non-positive id throws CustomException with
            // APP_ERROR_UNEXPECTED_INPUT_DATA. This static method does not catch it, so the
            // exception reaches the caller.
            int datasourceId = inputList.GetValue<int>(DbInOutParam.DataSourceId);
            if (datasourceId <= default(int))
            {
                throw new CustomException(APP_ERROR_UNEXPECTED_INPUT_DATA, 
                    $"DataSourceId [{datasourceId}] is missing or not valid");
            }
            // The names are required up front. GetDatasourceProperty would otherwise return null
            // for an empty list, which the check below would treat as no results.
            List<string> propertyNames = inputList.GetValues(DbInOutParam.DataSourcePropertiesName);
            if (propertyNames == null || propertyNames.Count == 0)
            {
                throw new CustomException(APP_ERROR_UNEXPECTED_INPUT_DATA,"PropertiesNames input is missing");
            }
            // Get property names from datasource properties table based on input property names
            Dictionary<string, string> outputList = new dbDatasourceHandler()
                .GetDatasourceProperty(datasourceId, propertyNames);
            // Each name/value pair becomes its own NameValueMaps entry. When nothing matches, an
            // empty list is returned, never null.
            if (outputList?.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvp in outputList)
                {
                    NameValueMaps nameValue = new NameValueMaps();
                    nameValue.AddValue(DbInOutParam.DataSourcePropertyName, kvp.Key);
                    nameValue.AddValue(DbInOutParam.DataSourcePropertyValue, kvp.Value);
                    outputPropertyList.nameValueMaps.Add(nameValue);
                }
            }
            return (outputPropertyList);
        }

        /// <summary>
        /// Get Datasource Property details for Cloud federated with web/Local index
        /// </summary>
        /// <param name="datasourceId">datasourceId</param>
        /// <param name="propertyNames"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDatasourceProperty(int datasourceId, List<string> propertyNames)
        {
            Dictionary<string, string> resultList = null;
            // Returns null when no names are given or no rows match. Callers such as
            // GetDataSourceProperty use a null-conditional count check to allow for this.
            if(propertyNames!=null && propertyNames.Count > 0)
            {
                DataTable dataTable = new csDatasourceHandler()
                    .GetDataSourceProperties(datasourceId, null, null, propertyNames);
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                        // Maps property name to value. If two rows share a property name, or a
                        // name is null, ToDictionary throws and the exception reaches the caller.
                        resultList = dataTable.AsEnumerable().ToDictionary(
                        i => i.Field<string>(ESEProperty.PropertyName.ToString()),
                        j => j.Field<string>(ESEDataSourceProperty.PropertyValue.ToString()));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Get property id list for datasources
        /// </summary>
        /// <param name="datasourceIds"></param>
        /// <param name="propertyName"></param>
        /// <param name="propertyNames"></param>
        /// <returns></returns>
        public Dictionary<int, Dictionary<string, string>> GetDataSourceProperties(int datasourceId,
            List<int> datasourceIds, string propertyName, List<string> propertyNames
            )
        {
            Dictionary<int, Dictionary<string, string>> resultList = new Dictionary<int, Dictionary<string, string>>();
            int index = default;
            string propertyNameString = default;
            string propertyValueString = default;
            // Any combination of the single id, the id list, the single name and the name list is
            // passed straight through. The filtering happens in csDatasourceHandler.
            DataTable dataTable = new csDatasourceHandler().GetDataSourceProperties(datasourceId, datasourceIds,
                propertyName,propertyNames);
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTable.AsEnumerable())
                {
                    // The outer key is the int in column ordinal 0, which is where
                    // ESEProperty.PropertyId sits. For example, rows (5,"a","x"), (5,"b","y") and
                    // (7,"a","z") give {5:{a:x, b:y}, 7:{a:z}}.
                    index = dataRow.Field<int>((int)ESEProperty.PropertyId);
                    propertyNameString = dataRow.Field<string>(ESEProperty.PropertyName.ToString());
                    propertyValueString = dataRow.Field<string>(ESEDataSourceProperty.PropertyValue.ToString());
                    // The first row for a key creates its inner dictionary, and later rows add to
                    // it. A repeated property name under the same key makes the inner Add throw.
                    if (!resultList.ContainsKey(index))
                    {
                        Dictionary<string, string> dictionaryInCell = new Dictionary<string, string>();
                        dictionaryInCell.Add(propertyNameString, propertyValueString);
                        resultList.Add(index, dictionaryInCell);
                    }
                    else
                    {
                        if (resultList.TryGetValue(index, out Dictionary<string, string> dictionaryInValue))
                        {
                            dictionaryInValue.Add(propertyNameString, propertyValueString);
                        }
                    }
                }
            }
            // Always returns a dictionary, which is empty when the table is null or has no rows.
            return (resultList);
        }



        /// <summary>
        /// Gets the collectionstatus information for user
        /// </summary>
        public DataTable GetStatusInfoDataSources()
        {
            return new csDatasourceHandler().GetStatusInfoDataSources();
        }

        /// <summary>
        /// Ensured by filter list of datasource as per user permission
        /// </summary>
        /// <param name="userId">userId</param>
        public DataTable GetStatusInfoForUserDataSources(int userId)
        {
            // Filtering the data sources by the user's permissions is left to csDatasourceHandler.
            return new csDatasourceHandler().GetStatusInfoForUserDataSources(userId);
        }

        private DSPropertyInfo PopulateInfo(DataRow row)
        {
            DSPropertyInfo info = new DSPropertyInfo();
            info.PropertyName = row.Field<string>(ESEProperty.PropertyName.ToString());
            // A null attribute counts as 0, so such a property is never marked external.
            info.Attribute = row.Field<int?>(ESEProperty.Attribute.ToString()).GetValueOrDefault();
            //check attribute is external or not
            if ((info.Attribute & (int)ESEPropertyAttribute.EXCLUDE_ATTRIBUTE) == (int)ESEPropertyAttribute.EXCLUDE_ATTRIBUTE)
            {
                info.IsExternalAttribute = true;
            }
            return info;
        }

        public EntityDetailsResp GetEntity(int userId, int entityId, bool getDisabled, int eeEntityType = 0)
        {
            return new csDatasourceHandler().GetEntity(userId, entityId, getDisabled, eeEntityType);
        }

        public int UpdateEntityById(int userId, int entityId, EntityDetails entityDetails, 
            int operationType, ref int o_errorCode, ref string o_errorMsg)
        {
            return new csDatasourceHandler().UpdateEntityById(userId, entityId, entityDetails, 
                operationType, ref o_errorCode, ref o_errorMsg);
        }
        #endregion

        public EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            return new csDatasourceHandler().GetEntitiesBySensitivity();
        }

        public SESearchViewGenericResp GetHandlerByHandlerName(int userId, int dsId, string handlerName)
        {
            return new csDatasourceHandler().GetHandlerByHandlerName(userId, dsId, handlerName);
        }

        public List<int> GetReportHandlers(int reportId)
        {
            return new csDatasourceHandler().GetReportHandlers(reportId);
        }

        /// <summary>
        /// Get DatasourceIds for CI Online jobs
        /// </summary>
        /// <param name="datasourceIds"></param>
        /// <param name="jobId"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public DataTable GetDataSourceOnlineCrawlJobInfo(List<int> datasourceIds, int jobId, int limit, int category)
        {
            return new csDatasourceHandler().GetDataSourceOnlineCrawlJobInfo(datasourceIds, jobId, limit, category);
        }

        public int GetDataSourceByCloudId(int cloudId, string propertyName, string propertyValue)
        {
            int retVal = default;
            dmCloud cloudPlugin = new dmCloud();
            // Looks up collections in the cloud that have the given property name and value. The
            // other filters are passed as null or default.
            List<dmCloud.InternalCloudCollectionInfo> resp = cloudPlugin
                .GetCollectionInfoByProperties(cloudId, null, null, default, propertyName, propertyValue);
            // When several collections match, the first one returned wins. When none match, the
            // result stays 0.
            if(resp != null && resp.Count > default(int))
            {
                retVal = resp.First().DataSourceId;
            }

            return retVal;
        }

        #region CIStatistics
        /// <summary>
        /// Get ci jobId for the  datasourceId
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public List<int> GetCIJobListForDatasource(int datasourceId)
        {
            string logMethod = $"{nameof(dbDatasourceHandler)}:{nameof(GetCIJobListForDatasource)}";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            List<int> resultJobList = null;
            try
            {
                // A non-positive id throws inside the try block, so it is logged and the method
                // returns null.
                if(datasourceId <= default(int))
                {
                    throw new Exception($"Invalid datasource Id: [{datasourceId}]");
                }
                // The cache key holds only the data-source id, so every caller for that id gets
                // the same cached list until it expires.
                string cacheKey = $"DatasourceCIJobId_{datasourceId}";
                object cachedValue = CacheImpl.Get(cacheKey);
                if (cachedValue != null)
                {
                    logger.DebugLvl(logMethod, 10, $"Get values from cache. " +
                        $"DatasourceId: [{datasourceId}]");
                    // The cached object is cast straight to List<int>. This relies on the entry
                    // under this key having been stored only by this method.
                    resultJobList = (List<int>)cachedValue;
                }
                else
                {
                    logger.DebugLvl(logMethod, 10, $"Get values from DB. " +
                        $"DatasourceId: [{datasourceId}]");
                    DataTable resultTable = new csDatasourceHandler()
                        .GetCIJobListForDatasource(datasourceId);
                    // Each row's job id is read from the column named by EJMMisc.JobId. A null
                    // table leaves the result null.
                    resultJobList = resultTable?.AsEnumerable().Select(
                        t => t.Field<int>(EJMMisc.JobId.ToString())).ToList();

                    // Empty results are not cached, so a data source with no jobs queries the
                    // database on every call.
                    if (resultJobList?.Count > default(int))
                    {
                        logger.DebugLvl(logMethod, 10, $"Add values to cache. " +
                            $"DatasourceId: [{datasourceId}]");
                        CacheImpl.AddWithExpiry(cacheKey, resultJobList);
                    }
                }
            }
            catch (Exception e)
            {
                logger.logException(logMethod, e);
            }

            return (resultJobList);
        }

        public List<int> GetEdiscoveryDatasources(int userId, string projectIdsList)
        {
            List<int> resultJobList = null;
            try
            {
                // Validation failures throw inside the try block and are logged, so the caller
                // just gets null.
                if (userId <= default(int))
                {
                    throw new Exception($"Invalid user Id: [{userId}]");
                }
                if (string.IsNullOrEmpty(projectIdsList))
                {
                    throw new Exception($"Empty project Id list");
                }

                DataTable resultTable = new csDatasourceHandler()
                    .GetEdiscoveryDatasources(userId, projectIdsList, out int errorCode, out string errorMsg);

                // A nonzero error code from the database layer is turned into an exception
                // carrying its message, which is then logged. The method returns null.
                if (errorCode != default(int))
                {
                    throw new Exception(errorMsg);
                }

                // Reads a column literally named "datasourceId"; the name is not taken from an
                // enum.
                resultJobList = resultTable?.AsEnumerable().Select(
                    t => t.Field<int>("datasourceId")).ToList();
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(
                    $"{nameof(dbDatasourceHandler)}:{nameof(GetEdiscoveryDatasources)}", e);
            }

            return (resultJobList);
        }
        #endregion //CIStatistics

        #region Subclient mapping with Datasource

        /// <summary>
        /// Get list of Content indexed subclients
        /// </summary>
        /// <param name="subclientId"></param>
        /// <returns></returns>
        public List<int> CheckCIedSubclients(List<int> subclientId, List<int> jobTypes)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            List<int> resultAppIdList = null;
            try
            {
                // A null or empty subclient list and a null or empty job type list are both
                // rejected. Each causes a logged exception and a null result.
                if (!(subclientId?.Count > default(int)))
                {
                    throw new Exception($"Empty subclient list");
                }
                if (!(jobTypes?.Count > default(int)))
                {
                    throw new Exception($"Empty job types");
                }
                DataTable resultTable = new csDatasourceHandler()
                    .CheckCIedSubclients(subclientId, jobTypes);
                // Returns the app ids from rows found for the given subclients and job types, one
                // entry per row.
                resultAppIdList = resultTable?.AsEnumerable().Select(
                    t => t.Field<int>(EJMAdminJobStatsTable.appID.ToString())).ToList();
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(
                    $"{nameof(dbDatasourceHandler)}:{nameof(CheckCIedSubclients)}", e);
            }

            return (resultAppIdList);
        }

        /// <summary>
        /// Get jobid associated wkith the subclient from EJM_AdminJobStats
        /// </summary>
        /// <param name="subclientId"></param>
        /// <returns></returns>
        public List<int> GetJobIdFromAdminJobStats(int subclientId)
        {
            string logMethod = $"{nameof(dbDatasourceHandler)}:{nameof(GetJobIdFromAdminJobStats)}";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            List<int> resultJobList = null;
            try
            {
                // A non-positive subclient id is logged as an error, and the method returns null.
                if (subclientId <= default(int))
                {
                    throw new Exception($"Invalid subclient Id: [{subclientId}]");
                }
                // Uses the same cache pattern as GetCIJobListForDatasource, keyed by subclient id.
                // Empty results are not stored, so they are looked up again on every call.
                string cacheKey = $"SubclientJobIdFromAdminJobStats_{subclientId}";
                object cachedValue = CacheImpl.Get(cacheKey);
                if (cachedValue != null)
                {
                    logger.DebugLvl(logMethod, 10, $"Get values from cache. " +
                        $"SubclientId: [{subclientId}]");
                    resultJobList = (List<int>)cachedValue;
                }
                else
                {
                    logger.DebugLvl(logMethod, 10, $"Get values from DB. " +
                        $"SubclientId: [{subclientId}]");
                    DataTable resultTable = new csDatasourceHandler()
                        .GetJobIdFromAdminJobStats(subclientId);
                    resultJobList = resultTable?.AsEnumerable().Select(
                        t => t.Field<int>(EJMAdminJobStatsTable.jobId.ToString())).ToList();

                    if (resultJobList?.Count > default(int))
                    {
                        logger.DebugLvl(logMethod, 10, $"Add value to cache. " +
                            $"SubclientId: [{subclientId}]");
                        CacheImpl.AddWithExpiry(cacheKey, resultJobList);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(
                    $"{nameof(dbDatasourceHandler)}:{nameof(GetJobIdFromAdminJobStats)}", e);
            }

            return (resultJobList);
        }

        #endregion

        /// <summary>
        /// Get datasource mapped with project
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="projectIds"></param>
        /// <returns></returns>
        public Dictionary<int, List<int>> GetEdiscoveryDatasourcesFromProjects(int userId, List<int> projectIds)
        {
            string logMethod = $"{nameof(dbDatasourceHandler)}:{nameof(GetEdiscoveryDatasourcesFromProjects)}";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            // Unlike the nearby methods, this one has no try/catch: invalid input and database
            // errors throw to the caller.
            if (userId <= default(int))
            {
                throw new Exception($"Invalid user Id: [{userId}]");
            }
            if (!(projectIds?.Count > default(int)))
            {
                throw new Exception($"Empty project Id list");
            }

            // The ids are joined into a comma-separated string for the stored-procedure call, for
            // example [3,8] becomes "3,8".
            string projectIdString = string.Join(",", projectIds);
            logger.DebugLvl(logMethod, 5, $"userid: [{userId}], " +
                $"projectIds: [{projectIdString}]");
            DataTable resultTable = new csDatasourceHandler()
                .GetEdiscoveryDatasourcesFromProjects(userId, string.Join(",", projectIdString), out int errorCode,
                out string errorMsg);
            logger.DebugLvl(logMethod, 5, $"Errorcode: {errorCode}, ErrorMessage: [{errorMsg}]");
            // A nonzero error code becomes an exception carrying the database message.
            if(errorCode!=default(int))
            {
                throw new Exception(errorMsg);
            }
            // Convert dataTable to dictionary<projectId,list of datasource>
            if (resultTable == null)
            {
                return (null);
            }
            // Rows are grouped by project, and each group keeps its data-source ids in row order.
            // For example, rows (1,10), (1,11) and (2,10) give {1:[10,11], 2:[10]}. A null value
            // in either column makes Field<int> throw.
            return resultTable.AsEnumerable().Select(
                t => new EdiscoveryDatasourcesInfo(
                    t.Field<int>(ESEEdiscoveryDataSource.ProjectId.ToString()),
                    t.Field<int>(ESEEdiscoveryDataSource.DatasourceId.ToString()))).GroupBy(
                         u => u.ProjectId).ToDictionary(
                         g => g.Key,
                         g => g.Select(c => c.DatasourceId).ToList());
        }

        /// <summary>
        /// Get eDiscovery Clients for MG
        /// </summary>
        /// <param name="dbConnectionString"></param>
        /// <param name="commandName"></param>
        /// <param name="commandParams"></param>
        /// <returns></returns>
        public CvSqlDataReader GeteDiscoveryClientsForInventory(string dbConnectionString, string commandName,
            Dictionary<string, object> commandParams = null)
        {
            // The connection string and command name are supplied by the caller and used by the
            // returned reader. The reader is returned to the caller.
            return new csDatasourceHandler().GeteDiscoveryClientsForInventory(dbConnectionString, commandName, commandParams);
        }

        /// <summary>
        /// Builds the CvSqlDataReader object for the specified Query string for customer portal DB
        /// </summary>
        /// <param name="commandName">Query string</param>
        /// <returns>CvSqlDataReader</returns>
        public CvSqlDataReader BuildSqlDataReaderForQuery(string dbConnectionString, string commandName)
        {
            // Builds a reader for the caller-supplied command text against the given connection
            // string.
            return new csDatasourceHandler().BuildSqlDataReaderForQuery(dbConnectionString, commandName);
        }

        public CvSqlDataReader GeteDiscoveryUsersForInventory(string dbConnectionString, string commandName,
            Dictionary<string, object> commandParams = null)
        {
            // Same pattern as GeteDiscoveryClientsForInventory, for users instead of clients.
            return new csDatasourceHandler().GeteDiscoveryUsersForInventory(dbConnectionString, commandName, commandParams);
        }

        public int GetMultinodeFederatedDataSourceId(int cloudId, CloudSourceType sourceType,
            CloudSubSourceType subSourceType, ref int errorCode, ref string errorMsg)
        {
            // The id comes back as the return value, and any failure comes back through the ref
            // error code and message.
            return new csDatasourceHandler().GetMultinodeFederatedDataSourceId(cloudId,
                sourceType, subSourceType, ref errorCode, ref errorMsg);
        }

        public string getEdiscoveryProjNameFromDatasource(int datasourceId, ref int errorCode)
        {
            // The project name is returned, and errorCode is set by csDatasourceHandler.
            return new csDatasourceHandler().getEdiscoveryProjNameFromDatasource(datasourceId, ref errorCode);
        }

        public string GetAuditCoreUrl(int userId, string requestXml)
        {
            return new csDatasourceHandler().GetAuditCoreUrl(userId, requestXml);
        }

        public static SEDSType IsInputSubClass(SEDSType input)
        {
            // ESXSubClient and ExchangeOnlineSubClient both map to VMCloudSubClient, and any other
            // input maps to All. For example, ESXSubClient gives VMCloudSubClient, while
            // VMCloudSubClient itself gives All.
            var output = SEDSType.All;
            if (input == SEDSType.ESXSubClient || input == SEDSType.ExchangeOnlineSubClient)
            {
                output = SEDSType.VMCloudSubClient;
            }
            return output;
        }
    }
}

// Stand-in for the AppMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace AppMsg
{
    public partial class Association
    {
        public List<AppMsg.EntityItem> entity { get; set; } = new List<AppMsg.EntityItem>();
    }

    public partial class Associations
    {
        public List<CvEntitiesMsg.GenericEntity> entity { get; set; } = new List<CvEntitiesMsg.GenericEntity>();
    }

    public partial class BacklistClientsRequest
    {
        public AppMsg.BlackListOperation operation { get; set; }
        public CvEntitiesMsg.SubClientEntity subclient { get; set; }
        public List<CvEntitiesMsg.ClientEntity> clients { get; set; } = new List<CvEntitiesMsg.ClientEntity>();
    }

    public partial class BacklistClientsResponse
    {
        public AppMsg.GenericResp status { get; set; }
    }

    public partial class BlackListOperation
    {
    }

    public partial class ClientProperty
    {
        public AppMsg.ClientInfo client { get; set; }
        public AppMsg.ClientProps clientProps { get; set; }
    }

    public partial class ClientInfo
    {
        public CvEntitiesMsg.ClientEntity clientEntity { get; set; }
    }

    public partial class ClientProps
    {
        public CvEntitiesMsg.StoragePolicyEntity dataBackupStoragePolicy { get; set; }
    }

    public partial class CloudInfo
    {
        public AppMsg.CloudServerType type { get; set; }
        public CommonMsg.OperationType opType { get; set; }
    }

    public enum CloudServerType
    {
        CVClient,
        VSA,
        V2CLOUD_EXCHANGE,
        Amazon,
        INDEX_SERVER_POOL,
        ZOO_KEEPER,
    }

    public partial class CvEvent
    {
        public List<AppMsg.CvEventQuestion> eventQuestions { get; set; } = new List<AppMsg.CvEventQuestion>();
        public string eventTitle { get; set; }
        public int eventID { get; set; }
        public AppMsg.CvEventMailContent eventMailContent { get; set; }
        public int eventType { get; set; }
        public long eventExpiryDate { get; set; }
        public List<DM2ContentIndexingDataContract.CvEventUser> eventParticipants { get; set; } = new List<DM2ContentIndexingDataContract.CvEventUser>();
        public AppMsg.EventAddr eventAddr { get; set; }
        public AppMsg.EventAddr eventOldAddr { get; set; }
    }

    public enum CvEventErrorCodes
    {
        FAILED_TO_ADD_EVENT = 1,
        UNEXPECTED_DB_ERROR,
        MISSING_USER_GUID,
        MISSING_EVENT_ID,
        EVENT_NOT_FOUND,
        EVENT_DETAIL_NOT_FOUND,
        MAIL_SERVER_DETAILS_NOT_FOUND,
        EVENT_FILE_NOT_PROVIDED,
        FAILED_TO_UPDATE_EVENT_IMAGE,
        FAILED_TO_RESET_OLD_EVENT_DETAILS,
        FAILED_TO_SEARCH_EVENT_MAIL_CONTENT,
        FAILED_TO_ADD_EVENT_MAIL_CONTENT,
        FAILED_TO_DELETE_GROUP,
        GROUP_ID_MISSING,
        GROUP_NOT_FOUND,
        NOTIFICATION_NOT_FOUND,
        USER_INFORMATION_NOT_FOUND,
    }

    public partial class CvEventMailContent
    {
        public AppMsg.CvEventMailContentData cvEventMailContentData { get; set; }
        public AppMsg.CvEventMailContentOperation mailContentOperation { get; set; }
    }

    public partial class CvEventMailContentData
    {
        public List<AppMsg.CvEventMailTypeWithContent> mailContentList { get; set; } = new List<AppMsg.CvEventMailTypeWithContent>();
    }

    public enum CvEventMailContentOperation
    {
        SEARCH_MAIL_CONTENT,
        ADD_MAIL_CONTENT,
        EDIT_MAIL_CONTENT,
        DELETE_MAIL_CONTENT,
    }

    public enum CvEventMailType
    {
        EVENT_TITLE,
    }

    public partial class CvEventMailTypeWithContent
    {
        public AppMsg.CvEventMailType mailContentType { get; set; }
        public string mailContent { get; set; }
    }

    public partial class CvEventQuestion
    {
        public int eventQuestionID { get; set; }
    }

    public enum CvEventType
    {
        TEMPLATE_EVENT,
    }

    public static partial class DCEntityAttrib
    {
        public const int REMOVE = 2;
        public const int UNKNOWN = 0;
        public const int NEW = 1;
    }

    public enum DCEntityType
    {
        Category,
        SubCategory,
    }

    public partial class DCGetDataToCreatePackageReq
    {
        public bool getListOfUsers { get; set; }
        public bool getListOfGroups { get; set; }
        public bool getCategories { get; set; }
        public bool getSubCategories { get; set; }
        public bool getPlatforms { get; set; }
        public bool getDownloadTypes { get; set; }
        public bool getProductVersions { get; set; }
        public bool getRecutNumbers { get; set; }
        public bool getVendors { get; set; }
        public bool getServerTypes { get; set; }
        public bool getDownloadedPackageUsers { get; set; }
        public string packageId { get; set; }
    }

    public partial class DCGetDataToCreatePackageResp
    {
        public AppMsg.GenericResp errorDetail { get; set; }
    }

    public partial class DCLookupEntity
    {
        public int attribute { get; set; }
        public AppMsg.DCEntityType entityType { get; set; }
        public AppMsg.GenericResp errorDetail { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public List<AppMsg.DCLookupEntity> relatedEntity { get; set; } = new List<AppMsg.DCLookupEntity>();
    }

    public enum DCOperationResult
    {
        Success,
        Failed,
        Saved,
        PartiallySaved,
    }

    public partial class DCPackage
    {
        public AppMsg.GenericResp errorDetail { get; set; }
        public int packageId { get; set; }
        public bool isPresentOnVisibleTo { get; set; }
        public bool isPresentOnEarlyPreview { get; set; }
        public AppMsg.DCProperties extraPropContainer { get; set; }
        public string packageIconFileName { get; set; }
        public int rank { get; set; }
        public int priceWeightage { get; set; }
        public long createdTime { get; set; }
        public long modifiedTime { get; set; }
        public List<AppMsg.DCPlatform> platforms { get; set; } = new List<AppMsg.DCPlatform>();
    }

    public partial class DCPackageRepository
    {
        public string encodedPassword { get; set; }
        public int repositoryId { get; set; }
        public AppMsg.GenericResp errorDetail { get; set; }
        public int clientId { get; set; }
        public string networkPath { get; set; }
        public int serverType { get; set; }
        public string respositoryName { get; set; }
        public string domainAndUserName { get; set; }
        public AppMsg.DCProperties properties { get; set; }
        public string virtualPath { get; set; }
    }

    public partial class DCPackageRepositoryResp
    {
        public List<AppMsg.DCPackageRepository> repositories { get; set; } = new List<AppMsg.DCPackageRepository>();
        public AppMsg.GenericResp error { get; set; }
    }

    public partial class DCPlatform
    {
        public AppMsg.GenericResp errorDetail { get; set; }
        public AppMsg.DCPackageRepository pkgRepository { get; set; }
        public string location { get; set; }
        public int pkgPlatformMapId { get; set; }
        public AppMsg.DCPackageRepository readmeRepository { get; set; }
        public string readMeLocation { get; set; }
        public int id { get; set; }
        public string name { get; set; }
    }

    public partial class DCPlatformMsg
    {
        public List<AppMsg.DCPlatform> platforms { get; set; } = new List<AppMsg.DCPlatform>();
        public AppMsg.GenericResp errorDetail { get; set; }
        public AppMsg.DCOperationResult result { get; set; }
    }

    public partial class DCProperties
    {
        public List<DM2WebLib.Utils.NameValue> extraProperties { get; set; } = new List<DM2WebLib.Utils.NameValue>();
        public DM2ContentIndexingMsg.CustomScriptDescription customScriptDescription { get; set; }
    }

    public enum DCRepositoryType
    {
        RT_CLOUD,
    }

    public partial class DCSaveLookupEntityReq
    {
        public List<AppMsg.DCLookupEntity> entitiesToSave { get; set; } = new List<AppMsg.DCLookupEntity>();
        public CommonMsg.OperationType operation { get; set; }
    }

    public partial class DCSaveLookupEntityResp
    {
        public List<AppMsg.DCLookupEntity> entitiesToSave { get; set; } = new List<AppMsg.DCLookupEntity>();
        public AppMsg.DCOperationResult result { get; set; }
        public AppMsg.GenericResp errorDetail { get; set; }
    }

    public partial class DCSaveSubCategoriesMsg
    {
        public List<AppMsg.DCSubCategory> subCategories { get; set; } = new List<AppMsg.DCSubCategory>();
        public AppMsg.DCOperationResult result { get; set; }
        public CommonMsg.OperationType operation { get; set; }
    }

    public partial class DCSubCategory : AppMsg.DCLookupEntity
    {
        public string categoryId { get; set; }
    }

    public enum EdgeSystemDriveTypes
    {
        NTFS,
        FILE_SYSTEM,
    }

    public partial class EmailInfo
    {
        public bool isHTML { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        public List<string> toEmail { get; set; } = new List<string>();
    }

    public partial class EntityItem
    {
        public CvEntitiesMsg.EntityFlags flags { get; set; }
    }

    public partial class EventAddr
    {
        public string eventAddressLine1 { get; set; }
    }

    public partial class ExchangeOnePassProperties
    {
        public DM2ContentIndexingMsg.ExchangeOnePassIdaProp onePassProp { get; set; }
    }

    public enum ExchangeVersion
    {
    }

    public partial class FSSubclientProp
    {
        public string diskCleanupRules { get; set; }
    }

    public partial class GenericEntityResp
    {
    }

    public partial class GenericEntityResponse
    {
        public int errorCode { get; set; }
        public string errorString { get; set; }
    }

    public enum GenericErrorCodes
    {
        DEBUG_MESSAGE,
    }

    public partial class GenericResp
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public List<DM2ContentIndexingMsg.Error> errList { get; set; } = new List<DM2ContentIndexingMsg.Error>();
        public string genericRespObject { get; set; }
        public string messageName { get; set; }
        public int warningCode { get; set; }
        public string warningMessage { get; set; }
    }

    public partial class GenericResponse
    {
        public List<AppMsg.ResponseItem> response { get; set; } = new List<AppMsg.ResponseItem>();
    }

    public partial class GetAgentPropertiesRequest
    {
        public AppMsg.Associations association { get; set; }
        public AppMsg.ListOptions filterOptions { get; set; }
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo { get; set; }
    }

    public partial class GetAllToolsResp
    {
        public List<AppMsg.StoreApp> toolsList { get; set; } = new List<AppMsg.StoreApp>();
    }

    public partial class GetBackupsetPropertiesRequest
    {
        public AppMsg.Associations association { get; set; }
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo { get; set; }
        public AppMsg.ListOptions filterOptions { get; set; }
    }

    public partial class GetClientPropertiesRequest
    {
        public AppMsg.Associations association { get; set; }
    }

    public partial class GetClientPropertiesResponse
    {
        public List<AppMsg.ClientProperty> clientProperties { get; set; } = new List<AppMsg.ClientProperty>();
        public List<AppMsg.GenericEntityResponse> errors { get; set; } = new List<AppMsg.GenericEntityResponse>();
    }

    public partial class GetEntityHierarchyRequest
    {
    }

    public partial class GetEntityHierarchyResponse
    {
    }

    public partial class GetInstancePropertiesRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo { get; set; }
        public AppMsg.ListOptions filterOptions { get; set; }
        public AppMsg.Associations association { get; set; }
    }

    public partial class GetObjectStoreDetailsReq
    {
        public uint subclientId { get; set; }
    }

    public partial class GetObjectStoreDetailsResp
    {
        public bool isCaseSensitive { get; set; }
        public string delimiter { get; set; }
        public int bulkDeletedhreshold { get; set; }
        public AppMsg.VMDetails vmDetails { get; set; }
    }

    public partial class GetSubClientPropertiesRequest
    {
    }

    public partial class GetSubClientPropertiesResponse
    {
        public List<AppMsg.SubClientInfo> subClientProperties { get; set; } = new List<AppMsg.SubClientInfo>();
        public List<AppMsg.GenericEntityResponse> errors { get; set; } = new List<AppMsg.GenericEntityResponse>();
    }

    public enum IDAType
    {
        _IDA_NAME_CVPD,
    }

    public partial class IdxRetentionReq
    {
        public string indexServerClientId { get; set; }
        public string appType { get; set; }
    }

    public enum ListOperationType
    {
        LIST_TYPE_UPDATE,
        del,
        insert,
    }

    public partial class ListOptions
    {
        public AppMsg.ListPropertyLevels propertyLevel { get; set; }
    }

    // The product's level names are unknown here: the levels stand by number (the library's
    // default is 1), so a request carries the level its caller passes.
    public enum ListPropertyLevels
    {
        LEVEL_0 = 0,
        LEVEL_1 = 1,
        LEVEL_2 = 2,
        LEVEL_3 = 3,
    }

    public partial class NameValueMap
    {
        public string value { get; set; }
        public string name { get; set; }
    }

    /// <summary>Named values passed to and from the database message handlers.</summary>
    public partial class NameValueMaps
    {
        public List<AppMsg.NameValueMap> nameValues { get; set; } = new List<AppMsg.NameValueMap>();

        public void AddValue(string name, string value)
        {
            nameValues.Add(new AppMsg.NameValueMap { name = name, value = value });
        }

        /// <summary>The first value of that name, converted; the type's default when there is none.</summary>
        public T GetValue<T>(string name)
        {
            AppMsg.NameValueMap entry = nameValues.Find(n => n.name == name);
            return entry == null || entry.value == null ? default(T) : (T)Convert.ChangeType(entry.value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Every value of that name; a value may also hold a comma separated list.</summary>
        public List<string> GetValues(string name)
        {
            var values = new List<string>();
            foreach (AppMsg.NameValueMap entry in nameValues.FindAll(n => n.name == name && n.value != null))
            {
                values.AddRange(entry.value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return values;
        }
    }

    public partial class NameValueMapsList
    {
        public List<AppMsg.NameValueMaps> nameValueMaps { get; set; } = new List<AppMsg.NameValueMaps>();
    }

    public partial class NodeOperation
    {
    }

    public enum OperationStatus
    {
        NONE,
    }

    public partial class PermissionList
    {
        public List<DM2ContentIndexingMsg.PermissionEntity> permissions { get; set; } = new List<DM2ContentIndexingMsg.PermissionEntity>();
    }

    public partial class ResponseItem
    {
        public uint errorCode { get; set; }
        public string errorString { get; set; }
    }

    public partial class RoleOperation
    {
    }

    public partial class SMTPInfo
    {
        public bool useAuthentication { get; set; }
        public bool istimeoutSet { get; set; }
        public int timeout { get; set; }
        public bool isfilterInvalidEmailsSet { get; set; }
        public bool filterInvalidEmails { get; set; }
    }

    public partial class SecurityAssociationForEntityList
    {
        public List<DM2ContentIndexingMsg.SecurityAssociationForEntity> associations { get; set; } = new List<DM2ContentIndexingMsg.SecurityAssociationForEntity>();
        public AppMsg.ListOperationType associationsOperationType { get; set; }
    }

    public partial class ServiceCommcellProperties
    {
        public string webconsoleUrl { get; set; }
    }

    public partial class StoreApp
    {
    }

    public partial class StoreAppListResp
    {
    }

    public partial class StoreAppReq
    {
    }

    public partial class SubClientInfo
    {
        public CvEntitiesMsg.SubClientEntity subClientEntity { get; set; }
        public AppMsg.FSSubclientProp fsSubClientProp { get; set; }
        public string content { get; set; }
    }

    public partial class SubclientDataSourceInfo
    {
        public int AppType { get; set; }
        public AppMsg.CloudServerType CloudType { get; set; }
        public bool CaseClient { get; set; }
        public string Property { get; set; }
        public int DataSourceId { get; set; }
        public int CloudId { get; set; }
        public int SubClientId { get; set; }
    }

    public enum TagType
    {
        MA_GENERIC_RESP = 11,
        CV_GEN_GENERIC_RESPONSE = 12,
    }

    public partial class VMDetails
    {
    }
}

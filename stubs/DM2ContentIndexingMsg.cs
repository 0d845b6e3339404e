// Stand-in for the DM2ContentIndexingMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public partial class AdvancedFilter
    {
        public List<DM2ContentIndexingMsg.FilterCondition> whereClauses { get; set; } = new List<DM2ContentIndexingMsg.FilterCondition>();
    }

    public partial class AnalyticsGroupResp
    {
        public DM2ContentIndexingMsg.Error err { get; set; }
    }

    public partial class AnalyticsNodeInfo
    {
        public List<int> rolesInfo { get; set; } = new List<int>();
        public int cloudID { get; set; }
        public string engineName { get; set; }
        public AppMsg.CloudServerType serverType { get; set; }
        public int indexServerClientId { get; set; }
        public string internalCloudName { get; set; }
        public string cIServerURL { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string clientMangledName { get; set; }
        public string hostName { get; set; }
        public int basePort { get; set; }
        public int indexSrvPoolClientId { get; set; }
        public AppMsg.OperationStatus cloudStatus { get; set; }
        public AppMsg.OperationStatus nodeStatus { get; set; }
    }

    public partial class AnalyticsNodesInfo
    {
        public List<DM2ContentIndexingMsg.AnalyticsNodeInfo> nodesInfo { get; set; } = new List<DM2ContentIndexingMsg.AnalyticsNodeInfo>();
    }

    public partial class AnalyticsRoleInfo
    {
        public int roleId { get; set; }
        public string roleName { get; set; }
        public string roleVersion { get; set; }
        public int roleServerTypes { get; set; }
    }

    public partial class AnalyticsRolesInfo
    {
        public List<DM2ContentIndexingMsg.AnalyticsRoleInfo> rolesInfo { get; set; } = new List<DM2ContentIndexingMsg.AnalyticsRoleInfo>();
    }

    public partial class ArchivingSubclientInfo
    {
        public CvEntitiesMsg.SubClientEntity subClientEntity { get; set; }
        public string adHocRuleProp { get; set; }
    }

    public partial class BasicCaseInfo
    {
        public CvEntitiesMsg.ClientEntity refCopyClient { get; set; }
        public DM2ContentIndexingMsg.CaseStatus status { get; set; }
        public string caseName { get; set; }
        public string caseNotes { get; set; }
        public string caseNumber { get; set; }
        public CvEntitiesMsg.StoragePolicyEntity storagePolicy { get; set; }
        public int caseId { get; set; }
        public int retainUtil { get; set; }
    }

    public partial class CIServer
    {
        public List<string> collections { get; set; } = new List<string>();
        public AppMsg.CloudServerType serverType { get; set; }
        public string cIServerURL { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int cloudID { get; set; }
        public int basePort { get; set; }
        public string hostName { get; set; }
        public string version { get; set; }
        public string context { get; set; }
        public string entityGUID { get; set; }
        public int indexServerClientId { get; set; }
        public int recoveryPointId { get; set; }
        public string entityType { get; set; }
    }

    public partial class CIServers
    {
        public List<DM2ContentIndexingMsg.CIServer> listOfCIServer { get; set; } = new List<DM2ContentIndexingMsg.CIServer>();
    }

    public partial class CVGalaxySecurityClient
    {
        public int clientId { get; set; }
    }

    public partial class CVGalaxySecurityGroup
    {
    }

    public partial class CVSearchReq
    {
    }

    public partial class CaseClientEntities
    {
        public CvEntitiesMsg.EntityType type { get; set; }
        public DM2ContentIndexingMsg.PagingConfig pageConfig { get; set; }
        public int holdType { get; set; }
        public string matchText { get; set; }
        public List<DM2ContentIndexingMsg.CaseClientEntity> caseClients { get; set; } = new List<DM2ContentIndexingMsg.CaseClientEntity>();
        public DM2ContentIndexingMsg.Error error { get; set; }
        public int totalCount { get; set; }
    }

    public partial class CaseClientEntity
    {
        public CvEntitiesMsg.GenericEntity galaxyEntity { get; set; }
    }

    public partial class CaseInfo
    {
        public DM2ContentIndexingMsg.BasicCaseInfo basicCaseInfo { get; set; }
        public string auditComment { get; set; }
        public string holdStatusDetails { get; set; }
    }

    public partial class CaseJobResponse
    {
        public int resultOffset { get; set; }
        public int totalResults { get; set; }
    }

    public partial class CaseOperation
    {
        public List<DM2ContentIndexingMsg.CaseInfo> caseList { get; set; } = new List<DM2ContentIndexingMsg.CaseInfo>();
        public List<DM2ContentIndexingMsg.Error> errors { get; set; } = new List<DM2ContentIndexingMsg.Error>();
        public int totalResults { get; set; }
    }

    public enum CaseStatus
    {
        Invalid,
        Connected,
    }

    // Source and sub source types as the library's comments name them; they are parsed from and
    // sent as their names.
    public enum CloudSourceType
    {
        ClientBasedDataSource,
    }

    public enum CloudSubSourceType
    {
        fsdfile,
        fsdb,
        CIFS_FS_AGGR,
    }

    public partial class CommcellProfileResp
    {
    }

    public enum CommcellTypeInMultiCommcell
    {
    }

    public partial class CommonDataItem
    {
        public string? name { get; set; }
        public string id { get; set; }
    }

    public partial class ComplianceDirector
    {
        public string description { get; set; }
        public long complianceId { get; set; }
        public string userId { get; set; }
        public uint cloudId { get; set; }
        public string compliancePolicyName { get; set; }
        public DM2ContentIndexingMsg.ComplianceSelection complianceSteps { get; set; }
        public long searchId { get; set; }
        public DM2ContentIndexingMsg.ComplianceOptions options { get; set; }
        public int startJob { get; set; }
        public bool isBulkJobFromWebUI { get; set; }
        public int stagingClientId { get; set; }
        public string stagingPath { get; set; }
    }

    public partial class ComplianceDirectorResp
    {
        public uint jobId { get; set; }
        public string errorString { get; set; }
        public uint errorCode { get; set; }
        public uint complianceId { get; set; }
        public uint searchId { get; set; }
    }

    public partial class ComplianceOptions
    {
        public long searchId { get; set; }
        public List<DM2ContentIndexingMsg.RstSearchItem> searchPaths { get; set; } = new List<DM2ContentIndexingMsg.RstSearchItem>();
        public long complianceId { get; set; }
        public string moss { get; set; }
        public string legalHold { get; set; }
        public string restoreToResultSet { get; set; }
        public string saveToFile { get; set; }
        public string searchRequest { get; set; }
        public string sendMail { get; set; }
        public string tags { get; set; }
        public List<DM2ContentIndexingMsg.TagItem> webUITags { get; set; } = new List<DM2ContentIndexingMsg.TagItem>();
        public DM2ContentIndexingDataContract.DownloadOptions downloadOptions { get; set; }
    }

    public partial class ComplianceSelection
    {
        public bool tag { get; set; }
        public bool referenceCopy { get; set; }
    }

    public partial class Container
    {
        public string containerGuid { get; set; }
        public string containerName { get; set; }
        public DM2ContentIndexingMsg.DM2EntityType containerType { get; set; }
        public DM2ContentIndexingDataContract.UserInfo ownerInfo { get; set; }
        public int attribute { get; set; }
        public int containerId { get; set; }
        public string comment { get; set; }
        public int cloudId { get; set; }
        public enum Columns
        {
            containerGuid,
            containerType,
        }
    }

    public partial class ContentAnalyzerDetails
    {
    }

    public static class ContentIndexingConstants
    {
        public const int APP_ERROR_UNEXPECTED_INPUT_DATA = 1003;
    }

    public partial class CustomScriptDescription
    {
        public bool certified { get; set; }
    }

    public partial class CvAdvancedSearchGroup
    {
    }

    public enum DM2EntityType
    {
        None = 0,
        ReviewSet = 9501,
        QuerySet = 9502,
        DownloadSet = 9503,
        DM2_REVIEW_CONTAINER = ReviewSet,
        DM2_QUERY_CONTAINER = QuerySet,
        DM2_EXPORT_CONTAINER = DownloadSet,
    }

    public partial class DMItemInfo
    {
        public string commcellId { get; set; }
        public string fileNameConv { get; set; }
    }

    public partial class DataSourceCollectionInfo
    {
        public int DataSourceId { get; set; }
        public int CloudId { get; set; }
        public string CollectionName { get; set; }
        public DM2ContentIndexingMsg.CloudSourceType SourceType { get; set; }
        public DM2ContentIndexingMsg.CloudSubSourceType SubSourceType { get; set; }
        public int MultiNodeDataSourceId { get; set; }
        public int SchemaVersion { get; set; }
    }

    public partial class DataSourceDetailsInfo
    {
        public int AppId { get; set; }
        public int dataSourceId { get; set; }
        public int cloudID { get; set; }
        public string engineID { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string hostName { get; set; }
        public int basePort { get; set; }
        public string cIServerURL { get; set; }
        public bool IsCloud { get; set; }
        public long MinDocSize { get; set; }
        public long MaxDocSize { get; set; }
        public bool PushOnlyMetadata { get; set; }
        public string IncludeFilters { get; set; }
        public string ExcludeFilters { get; set; }
        public AppMsg.CloudServerType serverType { get; set; }
        public string CaConfig { get; set; }
        public string LiteralProperties { get; set; }
        public int indexServerClientId { get; set; }
        public string internalCloudName { get; set; }
        public int DCPlanId { get; set; }
        public string datasourceName { get; set; }
        public DM2ContentIndexingMsg.SearchProvider type { get; set; }
    }

    public partial class DataSourceDetailsInfoList
    {
        public List<DM2ContentIndexingMsg.DataSourceDetailsInfo> listofDataSourceDetailsInfo { get; set; } = new List<DM2ContentIndexingMsg.DataSourceDetailsInfo>();
    }

    public enum EAppClientOs
    {
        Netapp_Filer_OS,
        NDMP_NETAPP,
        HITACHI,
        HITACHI_DIRECT,
        ISILON,
        EMC_ATMOS,
        NDMP,
    }

    public enum EEEntityOperationType
    {
        CREATE,
    }

    public enum EEEntityType
    {
        VALIDATOR,
        GLOBAL,
        FILE_GLOBAL,
    }

    public enum EJMMisc
    {
        JobId,
        jobId,
    }

    public enum EJobStatus
    {
        Waiting,
        Running,
        Pending,
        PelveVelIntervention,
        JobManagerRestoreInitiated,
        DownloadSucceeded,
        Completed,
        CompletedwithErrors,
        Suspended,
        Failed,
        Killed,
        Queued,
        NA,
        Skipped,
        Failedtoscheduleocal,
        Schedulingocal,
        OcalscheduleError,
        Networkerror,
        All,
    }

    public partial class EdgeAuditPolicy
    {
    }

    public partial class EntitiesBySensitivity
    {
    }

    public partial class EntityDetails
    {
        public DM2ContentIndexingMsg.EEEntityType entityType { get; set; }
        public string? regularExpression { get; set; }
        public bool parentEntityIdFieldSpecified { get; set; }
        public int parentEntityId { get; set; }
    }

    public partial class EntityDetailsResp
    {
    }

    public partial class Error
    {
        public int errorCode { get; set; }
        public string errLogMessage { get; set; }
    }

    public partial class ExchangeAdminAccount
    {
        public DM2ContentIndexingMsg.ServiceType serviceType { get; set; }
    }

    public partial class ExchangeAdminAccounts
    {
        public List<DM2ContentIndexingMsg.ExchangeAdminAccount> adminAccounts { get; set; } = new List<DM2ContentIndexingMsg.ExchangeAdminAccount>();
    }

    public partial class ExchangeOnePassIdaProp
    {
        public string autoDiscoverURL { get; set; }
        public string cloudRegion { get; set; }
        public DM2ContentIndexingMsg.ExchangeAdminAccounts accounts { get; set; }
    }

    public partial class FilterCondition
    {
        public List<string> values { get; set; } = new List<string>();
        public string columnName { get; set; }
        public bool ignorePrecise { get; set; }
    }

    public partial class FilteredContainerItem
    {
        public DM2ContentIndexingDataContract.GResultItem result { get; set; }
        public DM2ContentIndexingMsg.Container containerInfo { get; set; }
    }

    public partial class GenericActivateSummary
    {
        public int totalCount { get; set; }
        public long totalDocs { get; set; }
        public long totalSizeOfFiles { get; set; }
        public long lastSyncTime { get; set; }
        public long totalEntitiesCount { get; set; }
    }

    public partial class GetAllUserAndGroupListReq
    {
    }

    public partial class GetAllUserAndGroupListResp
    {
    }

    public partial class GetBrowseIndexingPathReq
    {
        public string nsfFileOrGUID { get; set; }
        public string clientName { get; set; }
    }

    public partial class GetBrowseIndexingPathResp
    {
    }

    public partial class GetCloudCollectionsForSearch
    {
    }

    public partial class GetCollectionsResp
    {
        public List<DM2ContentIndexingMsg.SECollectionInfo> collections { get; set; } = new List<DM2ContentIndexingMsg.SECollectionInfo>();
    }

    public partial class GetFilterContainerItemResp
    {
        public List<DM2ContentIndexingMsg.FilteredContainerItem> containerItems { get; set; } = new List<DM2ContentIndexingMsg.FilteredContainerItem>();
    }

    public partial class GetFilteredResultItemsMetaDataReq
    {
        public DM2ContentIndexingMsg.GetFilterContainerItemResp input { get; set; }
    }

    public partial class GetRecordCentersReq
    {
        public bool isTableOutput { get; set; }
    }

    public partial class GetSecurityAssociationRequest
    {
    }

    public partial class GetSecurityAssociationResponse
    {
    }

    public partial class GroupItem
    {
        public long count { get; set; }
        public string columnValue { get; set; }
    }

    public partial class IndexServerListResp
    {
    }

    public partial class IndexServerNodeDiskResp
    {
    }

    public partial class IndexServerNodeShards
    {
    }

    public partial class LegalHoldItemMetaData
    {
        public DM2ContentIndexingMsg.Container containerInfo { get; set; }
        public DM2ContentIndexingMsg.ContainerItemList containerItems { get; set; }
    }

    public enum MonikerType
    {
    }

    public partial class NASClientAggregatesResp
    {
    }

    public partial class NASClientLUNsResp
    {
    }

    public partial class NASClientSnapsResp
    {
    }

    public partial class NASClientVolumesResp
    {
    }

    public partial class NASClientsResp
    {
    }

    public partial class OneDriveInstance
    {
    }

    public partial class PagingConfig
    {
        public string sortField { get; set; }
        public DM2ContentIndexingMsg.SortDir sortDirection { get; set; }
        public int offset { get; set; }
        public int limit { get; set; }
    }

    public partial class PermissionEntity
    {
        public uint permissionId { get; set; }
        public CvEntitiesMsg.EntityType _type_ { get; set; }
    }

    public enum ProviderServiceType
    {
        Unknown,
    }

    public enum ProxyRole
    {
        None,
        Responsible,
        Helper,
    }

    public partial class ProxyRoleResp
    {
        public DM2ContentIndexingMsg.ProxyRole proxyRole { get; set; }
        public DM2ContentIndexingMsg.Error error { get; set; }
    }

    public partial class RecordCenterDeleteReq
    {
    }

    public partial class RecordCenterOperation
    {
    }

    public partial class RecordConnectorDeleteReq
    {
    }

    public partial class RecordConnectorListReq
    {
    }

    public partial class RecordConnectorOperation
    {
    }

    public partial class RenewSessionResp
    {
        public DM2ContentIndexingMsg.Error error { get; set; }
        public string token { get; set; }
    }

    public partial class RetentionTagInfo
    {
        public string tagId { get; set; }
        public string tagName { get; set; }
        public string tagValue { get; set; }
    }

    public partial class RstSearchItem
    {
        public string exchLinkName { get; set; }
        public string turboGuid { get; set; }
        public long archiveFileOffset { get; set; }
        public int archiveFileId { get; set; }
        public int ccId { get; set; }
        public string fileName { get; set; }
        public int appType { get; set; }
    }

    public partial class SECollectionInfo
    {
        public long createUTCTime { get; set; }
        public string coreName { get; set; }
        public string computedCoreName { get; set; }
        public string schemaType { get; set; }
        public int coreId { get; set; }
        public int cloudId { get; set; }
        public int clientId { get; set; }
        public int attribute { get; set; }
        public int ownerUserId { get; set; }
    }

    public partial class SEConnectionProperty
    {
        public string connectionName { get; set; }
        public string connectionId { get; set; }
        public string machineName { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string domain { get; set; }
        public string port { get; set; }
        public string url { get; set; }
        public string attribute { get; set; }
    }

    public enum SEDSType
    {
        All,
        ESXSubClient,
        ExchangeOnlineSubClient,
        VMCloudSubClient,
    }

    public partial class SEDataSource
    {
        public string datasourceType { get; set; }
        public int datasourceId { get; set; }
        public string datasourceName { get; set; }
        public string displayName { get; set; }
    }

    public partial class SEDataSourceRouteEntry
    {
        public DM2ContentIndexingMsg.SEDataSourceRouteNode routeNode { get; set; }
        public string coreName { get; set; }
    }

    public partial class SEDataSourceRouteNode
    {
        public CvEntitiesMsg.ClientEntity clientEntity { get; set; }
        public int portNumber { get; set; }
    }

    public partial class SEDataSourceRoutes
    {
        public List<DM2ContentIndexingMsg.SEDataSourceRoutesFDS> routes { get; set; } = new List<DM2ContentIndexingMsg.SEDataSourceRoutesFDS>();
    }

    public partial class SEDataSourceRoutesFDS
    {
        public int federatedDataSourceId { get; set; }
        public List<DM2ContentIndexingMsg.SEDataSourceRouteEntry> entries { get; set; } = new List<DM2ContentIndexingMsg.SEDataSourceRouteEntry>();
    }

    public partial class SEGetDataSourceRoutesReq
    {
        public List<int> federatedDataSourceIds { get; set; } = new List<int>();
    }

    public partial class SEGetDataSourceRoutesResp
    {
        public DM2ContentIndexingMsg.SEDataSourceRoutes routes { get; set; }
    }

    public partial class SESearchView
    {
        public string dataSourceId { get; set; }
        public string searchViewName { get; set; }
        public string viewInfo { get; set; }
        public string searchViewId { get; set; }
        public string attribute { get; set; }
        public int referenceId { get; set; }
    }

    public partial class SESearchViewGenericResp
    {
        public List<DM2ContentIndexingMsg.SESearchView> searchViewList { get; set; } = new List<DM2ContentIndexingMsg.SESearchView>();
        public DM2ContentIndexingMsg.Error error { get; set; }
    }

    public partial class SPVersionInfo
    {
        public int release { get; set; }
        public int SP { get; set; }
        public int transactionID { get; set; }
        public int hotfix { get; set; }
        public string SPVersionInfoText { get; set; }
    }

    public partial class SaveTagReq
    {
        public string userGuid { get; set; }
        public DM2ContentIndexingDataContract.GResultItems items { get; set; }
        public List<DM2ContentIndexingDataContract.Tag> tags { get; set; } = new List<DM2ContentIndexingDataContract.Tag>();
        public DM2ContentIndexingMsg.Container container { get; set; }
    }

    public enum SearchProvider
    {
        AUTO_INDEX,
    }

    public enum SearchProviderSubType
    {
        MAILBOX,
        PRIMARY,
        NA,
        REPORTS,
    }

    public enum SearchReqType
    {
    }

    public partial class SearchRequest
    {
        public DM2ContentIndexingMsg.CVSearchReq searchReq90 { get; set; }
    }

    /// <summary>
    /// Converts a saved legacy search request to the current request format: the current form
    /// that the legacy request carries. The conversion itself belongs to the product's library,
    /// which is not available here, so a request without that form is refused.
    /// </summary>
    public class SearchRequestConverter
    {
        private readonly DM2ContentIndexingMsg.SearchRequest legacy;

        public SearchRequestConverter(DM2ContentIndexingMsg.SearchRequest legacy)
        {
            this.legacy = legacy;
        }

        public DM2ContentIndexingMsg.CVSearchReq getNewRequest()
        {
            if (legacy == null || legacy.searchReq90 == null)
            {
                throw new NotSupportedException("This stand-in cannot convert a legacy search request that carries no current form.");
            }
            return legacy.searchReq90;
        }
    }

    public partial class SearchRequestOption
    {
        public DM2ContentIndexingMsg.SearchRequest searchRequest { get; set; }
    }

    public partial class SearchServerNodeShardProp
    {
    }

    public partial class SearchSubClientInfo
    {
        public List<string> EndUserSearchSubClients { get; set; } = new List<string>();
        public List<string> AdminSearchSubClients { get; set; } = new List<string>();
        public List<string> AdminSearchVmClients { get; set; } = new List<string>();
    }

    public partial class SecureLoginDetailsResp
    {
    }

    public partial class SecurityAssociationForEntity
    {
        public List<CvEntitiesMsg.GenericEntity> userOrGroup { get; set; } = new List<CvEntitiesMsg.GenericEntity>();
        public DM2ContentIndexingMsg.SecurityAssociationProperties properties { get; set; }
    }

    public partial class SecurityAssociationProperties
    {
        public List<DM2ContentIndexingMsg.PermissionEntity> permissions { get; set; } = new List<DM2ContentIndexingMsg.PermissionEntity>();
    }

    public enum ServiceType
    {
        SystemAccount,
    }

    public partial class SessionInformation
    {
    }

    public enum SiteMode
    {
        nonSite,
        Admin,
        Compliance,
        EndUser,
        COMPANY_ADMIN_MODE,
        END_USER_MODE,
    }

    public enum SortDir
    {
        ascending,
    }

    public partial class SpOffice365BackupSetProp
    {
    }

    public partial class StartLegalHoldRestoreReq
    {
        public int destClientId { get; set; }
        public string containerId { get; set; }
        public string userId { get; set; }
        public int backupsetId { get; set; }
        public string? downloadId { get; set; }
    }

    public partial class TagItem
    {
        public List<DM2ContentIndexingMsg.TagOperation> TagInfo { get; set; } = new List<DM2ContentIndexingMsg.TagOperation>();
        public int archiveFileId { get; set; }
        public long archiveFileOffset { get; set; }
        public int ccId { get; set; }
        public DM2ContentIndexingMsg.TaggingType type { get; set; }
        public string documentId { get; set; }
    }

    public partial class TagOperation
    {
        public DM2ContentIndexingMsg.TagOperationType operationType { get; set; }
        public string tagId { get; set; }
    }

    public partial class TagOperationReq
    {
    }

    public partial class TagOperationResp
    {
        public List<DM2ContentIndexingMsg.Error> errList { get; set; } = new List<DM2ContentIndexingMsg.Error>();
    }

    public enum TagOperationType
    {
        ADD = 1,
        DELETE = 2,
    }

    public enum TaggingType
    {
        EDiscovery,
    }

    public partial class UserSessionDetail
    {
        public string userGUID { get; set; }
        public string userName { get; set; }
        public int timeout { get; set; }
        public string sessionID { get; set; }
        public string ipAddress { get; set; }
        public long lastLoginTime { get; set; }
        public long lastAccessTime { get; set; }
        public int siteMode { get; set; }
    }

    public partial class V2CloudAppsInstance
    {
    }

    public enum VSVendor
    {
        VMWARE,
        VMWARE_AGGREGATE,
        HYPERV,
        HYPERV_AGGREGATE,
        RHEV,
        RHEV_AGGREGATE,
        HYPERV_SCVMM,
        HYPERV_AGGREGATE_SCVMM,
        AMAZON_EC2,
        AMAZON_EC2_AGGREGATE,
        AGENT_BASED,
        NETFLEX,
        NETFLEX_AGGREGATE,
        AZURE,
        AZURE_AGGREGATE,
        VMWARE_SDK,
        AMAZON_RHV_GOOGLE,
        AMAZON_RHV_GOOGLE_AGGREGATE,
        UNKNOWN,
    }

    public partial class ViewFilterCriteria
    {
        public string RequestId { get; set; }
        public string CriteriaFieldId { get; set; }
        public bool IsRange { get; set; }
        public string Seperator { get; set; }
        public string FilterValues { get; set; }
        public string GroupId { get; set; }
        public int intraFieldOperator { get; set; }
    }

    public enum VirtualServerInstanceType
    {
        VSA_SERVER_TYPE,
        VSA_SERVER_AGGREGATE_TYPE,
        HYPERV_SERVER_TYPE,
        HYPERV_SERVER_AGGREGATE_TYPE,
        RHEV_SERVER_TYPE,
        RHEV_SERVER_AGGREGATE_TYPE,
        HYPERV_SERVER_SCVMM_TYPE,
        HYPERV_SERVER_AGGREGATE_SCVMM_TYPE,
        CISCO_UCS_SERVER_TYPE,
        CISCO_UCS_SERVER_AGGREGATE_TYPE,
        SERVER_WITH_AGENT_TYPE,
        VNC_NETFLEX_SERVER_TYPE,
        VNC_NETFLEX_SERVER_AGGREGATE_TYPE,
        VNC_AZURE_SERVER_TYPE,
        VNC_AZURE_SERVER_AGGREGATE_TYPE,
        VSA_SDK_SERVER_TYPE,
        VNC_GOOGLE_COMPUTE_ENGINE_SERVER_TYPE,
        VNC_GOOGLE_COMPUTE_ENGINE_AGGREGATE_TYPE,
    }

    public enum XmlMessageID
    {
        GetAuditCoreUrlReq = 1,
    }

    public enum cloudProperties
    {
        CloudProps_DataDir,
        CloudProps_IndexServerLanguageProperties,
    }

    public enum eAPPCLIENT
    {
        EXCHANGE_GLOBAL_JOURNAL,
        EXCHANGE_DATABASE,
    }
}

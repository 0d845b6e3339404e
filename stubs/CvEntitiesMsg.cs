// Stand-in for the CvEntitiesMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace CvEntitiesMsg
{
    public partial class AdminOption
    {
        public CvEntitiesMsg.InfoMgmtOption infoMgmtOption { get; set; }
    }

    public partial class BackupSetEntity
    {
        public int backupsetId { get; set; }
        public int clientId { get; set; }
    }

    public partial class BrowseOption
    {
        public CvEntitiesMsg.BackupSetEntity backupset { get; set; }
        public bool noImage { get; set; }
        public List<string> browseViewNameList { get; set; } = new List<string>();
        public CvEntitiesMsg.CVTimeRange timeRange { get; set; }
        public CvEntitiesMsg.MediaBrowseOption mediaOption { get; set; }
    }

    public partial class CVReportSearchMetadata
    {
        public string reportName { get; set; }
        public string tableName { get; set; }
        public string handlerName { get; set; }
        public string description { get; set; }
        public string hyperLink { get; set; }
        public string columnList { get; set; }
    }

    public partial class CVReportSearchMsg
    {
        public CvEntitiesMsg.CVReportSearchMetadata metaData { get; set; }
        public int reportId { get; set; }
        public int federationId { get; set; }
        public int datasourceId { get; set; }
        public string dataSourceName { get; set; }
        public CvEntitiesMsg.CVReportSearchMsgType type { get; set; }
    }

    public partial class CVReportSearchMsgList
    {
        public List<CvEntitiesMsg.CVReportSearchMsg> dataSourceList { get; set; } = new List<CvEntitiesMsg.CVReportSearchMsg>();
    }

    public enum CVReportSearchMsgType
    {
    }

    public partial class CVTimeRange
    {
        public int fromTime { get; set; }
        public int toTime { get; set; }
    }

    public partial class ClientEntity
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public string hostName { get; set; }
    }

    public partial class CloudMetricsUserReq
    {
        public CvEntitiesMsg.UserEntity user { get; set; }
    }

    public partial class CommonOption
    {
        public string jobCompletionCallbackURL { get; set; }
    }

    public partial class CopyPrecedence
    {
        public uint copyPrecedence { get; set; }
        public bool copyPrecedenceApplicable { get; set; }
    }

    public partial class DiskLevelVMRestoreOption
    {
        public bool endUserVMRestore { get; set; }
    }

    public partial class EntityFlags
    {
        public bool exclude { get; set; }
    }

    public enum EntityType
    {
        ENTERPRISE_DATA_CUBE_ENTITY,
        DC_ENTERPRISE_DATA_CUBE_ENTITY,
        ANALYTICS_DATA_CUBE_ENTITY,
        User,
        UserGroup,
        ExternalUserGroup,
        CLIENT,
        CLIENT_GROUP,
        APP_TYPE,
        INSTANCE,
        BACKUP_SET,
        SUBCLIENT,
        k_EntityType_ClientGroup,
        k_EntityType_DFConfiguredMailbox,
        BROWSEVIEW,
        SEARCH_HANDLER,
    }

    public partial class FileRstOption
    {
        public List<string> sourceItem { get; set; } = new List<string>();
        public List<string> filterItem { get; set; } = new List<string>();
        public List<string> versionGuids { get; set; } = new List<string>();
    }

    public partial class GenericEntity
    {
        public CvEntitiesMsg.EntityType _type_ { get; set; }
        public string userName { get; set; }
        public int userId { get; set; }
        public string userGUID { get; set; }
        public string userGroupName { get; set; }
        public int userGroupId { get; set; }
        public string externalGroupName { get; set; }
        public int groupId { get; set; }
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int clientGroupId { get; set; }
        public string clientGroupName { get; set; }
        public int commCellId { get; set; }
        public int applicationId { get; set; }
        public int backupsetId { get; set; }
        public int instanceId { get; set; }
        public int subclientId { get; set; }
        public string appName { get; set; }
        public string instanceName { get; set; }
        public string backupsetName { get; set; }
        public string subclientName { get; set; }
        public int appGroupId { get; set; }
        public string appGroupName { get; set; }
        public int entityType { get; set; }
        public CvEntitiesMsg.EntityFlags flags { get; set; }
    }

    public partial class Impersonate
    {
        public CommonMsg.UserPassword user { get; set; }
        public bool useImpersonation { get; set; }
    }

    public partial class InfoMgmtOption
    {
        public CvEntitiesMsg.LegalHoldOption lhOpt { get; set; }
        public int complianceId { get; set; }
        public int runSearchPhase { get; set; }
    }

    public partial class JobOption
    {
        public CvEntitiesMsg.AdminOption adminOpts { get; set; }
        public CvEntitiesMsg.ServerOptions serverOptions { get; set; }
        public CvEntitiesMsg.RestoreOption restoreOptions { get; set; }
        public CvEntitiesMsg.CommonOption commonOpts { get; set; }
    }

    public partial class LHRestoreOption
    {
        public string downLoadGuid { get; set; }
    }

    public partial class LegalHoldOption
    {
        public string containerId { get; set; }
        public string userGuid { get; set; }
    }

    public partial class LocaleEntity
    {
        public int localeId { get; set; }
    }

    public partial class LockedAccount
    {
        public CvEntitiesMsg.UserEntity user { get; set; }
        public long modifiedTime { get; set; }
    }

    public partial class MediaBrowseOption
    {
        public CvEntitiesMsg.CopyPrecedence copyPrecedence { get; set; }
    }

    public partial class ProcessingInstructionInfo
    {
        public CvEntitiesMsg.UserEntity user { get; set; }
        public CvEntitiesMsg.LocaleEntity locale { get; set; }
    }

    public enum RestoreACLsType
    {
        RESTORE_ACLS_NONE,
        RESTORE_ALL_ACLS,
        RESTORE_DATA_ONLY,
    }

    public partial class RestoreCommonOptions
    {
        public bool isFromBrowseBackup { get; set; }
        public bool overwriteFiles { get; set; }
        public bool unconditionalOverwrite { get; set; }
        public CvEntitiesMsg.StripLevelType stripLevelType { get; set; }
        public bool skipErrorsAndContinue { get; set; }
        public bool indexFreeRestore { get; set; }
        public bool zipFileRestore { get; set; }
        public bool powerRestore { get; set; }
        public bool complianceUserRestore { get; set; }
        public bool legalHoldRestore { get; set; }
        public bool legalHoldSkipRestore { get; set; }
        public bool zipFolderRestore { get; set; }
        public bool vmDownload { get; set; }
        public bool convertToEml { get; set; }
        public bool convertToPDF { get; set; }
        public bool folderHierarchy { get; set; }
        public bool powerRestoreCustomLocation { get; set; }
    }

    public partial class RestoreDestination
    {
        public List<string> destPath { get; set; } = new List<string>();
        public bool inPlace { get; set; }
        public CvEntitiesMsg.ClientEntity destClient { get; set; }
    }

    public partial class RestoreOption
    {
        public CvEntitiesMsg.RestoreDestination destination { get; set; }
        public CvEntitiesMsg.RestoreCommonOptions commonOptions { get; set; }
        public CvEntitiesMsg.LHRestoreOption lhRestoreOption { get; set; }
        public CvEntitiesMsg.SearchRstOption searchOption { get; set; }
        public CvEntitiesMsg.BrowseOption browseOption { get; set; }
        public CvEntitiesMsg.RestoreACLsType restoreACLsType { get; set; }
        public CvEntitiesMsg.Impersonate impersonation { get; set; }
        public CvEntitiesMsg.FileRstOption fileOption { get; set; }
        public CvEntitiesMsg.VirtualServerRestoreOption virtualServerRstOption { get; set; }
    }

    public partial class SearchRstOption
    {
        public ulong powerSearchId { get; set; }
    }

    public partial class ServerOptions
    {
        public bool webServerViewRestore { get; set; }
        public bool lhIndexFreeRestore { get; set; }
        public long jobId { get; set; }
    }

    public partial class StoragePolicyEntity
    {
        public int storagePolicyId { get; set; }
        public string storagePolicyName { get; set; }
    }

    public enum StripLevelType
    {
        STRIP_LVL_DO_NOT_STRIP,
    }

    public partial class SubClientEntity
    {
        public int subclientId { get; set; }
        public string subclientName { get; set; }
        public int backupsetId { get; set; }
        public int instanceId { get; set; }
        public int clientId { get; set; }
        public int applicationId { get; set; }
        public int commCellId { get; set; }
        public string subclientGUID { get; set; }
    }

    public partial class UnlockAccountsReq
    {
        public List<CvEntitiesMsg.LockedAccount> lockedAccounts { get; set; } = new List<CvEntitiesMsg.LockedAccount>();
    }

    public partial class UserEntity
    {
        public int userId { get; set; }
        public string userName { get; set; }
        public string userGUID { get; set; }
    }

    public partial class UserStoragePolicyMsg
    {
        public List<CvEntitiesMsg.StoragePolicyEntity> policies { get; set; } = new List<CvEntitiesMsg.StoragePolicyEntity>();
    }

    public partial class VirtualServerRestoreOption
    {
        public bool isFileBrowse { get; set; }
        public bool isDiskBrowse { get; set; }
        public bool isVolumeBrowse { get; set; }
        public CvEntitiesMsg.DiskLevelVMRestoreOption diskLevelVMRestoreOption { get; set; }
    }
}

/*
 * Collects shared constants for the data layer: a long run of CV_SP_REVISION_ strings, a fixed
 * sequence string, a cloud id key, input and output parameter-name prefixes, and the two process
 * id keys combined into a query-style format string.
 */
namespace DM2WebDB
{
    public class dmConstants
    {
        /// <summary>
        /// Every CV_SP_REVISION_ constant in this class holds the same twenty-digit string. Keeping
        /// it a string matters: the value is larger than ulong.MaxValue (18446744073709551615), so
        /// long.Parse or ulong.Parse would overflow, while decimal can hold it.
        /// </summary>
        public const string CV_SP_REVISION_SchedInsertPowerRstSearchPath = "99999999999999999999";
        public const string CV_SP_REVISION_SchedPowerRstSearch = "99999999999999999999";
        public const string CV_SP_REVISION_GetOEMId = "99999999999999999999";
        public const string CV_SP_REVISION_getClientListAndInitialProps = "99999999999999999999";
        public const string CV_SP_REVISION_AppGetFastServerList = "99999999999999999999";
        public const string CV_SP_REVISION_AppGetShareNamePairInfo = "99999999999999999999";
        public const string CV_SP_REVISION_AppCreateOnDemandBackupSet = "99999999999999999999";
        public const string CV_SP_REVISION_DM2AddLegalHold = "99999999999999999999";
        public const string CV_SP_REVISION_DM2UpdateLegalHold = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetLegalHold = "99999999999999999999";
        public const string CV_SP_REVISION_DM2PruneLegalHold = "99999999999999999999";
        public const string CV_SP_REVISION_IsValidLegalHoldLicense = "99999999999999999999";
        public const string CV_SP_REVISION_SchedLHGetStoragePolicyList = "99999999999999999999";
        public const string CV_SP_REVISION_SchedLHGetLegalHoldFromBackuSet = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetLegalHoldList = "99999999999999999999";
        public const string CV_SP_REVISION_SchedLHGetAdminLegalHoldFromBackuSet = "99999999999999999999";
        public const string CV_SP_REVISION_SchedLHIndexFreeRestore = "99999999999999999999";
        public const string CV_SP_REVISION_SchedLHGetUGroupsFromBackupSet = "99999999999999999999";
        public const string CV_SP_REVISION_AppDeleteBackupSet = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetStateXML = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetTagsXML = "99999999999999999999";
        public const string CV_SP_REVISION_JMGetJobStatusForLegalHoldJobs = "99999999999999999999";
        public const string CV_SP_REVISION_JMGetBackupHistory = "99999999999999999999";
        public const string CV_SP_REVISION_archPinJobsOnPrimaryCopyWrapper = "99999999999999999999";
        public const string CV_SP_REVISION_deleteBackupByJobsOnAllCopy = "99999999999999999999";
        public const string CV_SP_REVISION_archPinJobsByCopyPrecedenceWrapper = "99999999999999999999";
        public const string CV_SP_REVISION_MMPinMedia = "99999999999999999999";
        public const string CV_SP_REVISION_archFileMediaByOffsetWrapper = "99999999999999999999";
        public const string CV_SP_REVISION_archViewSearchedJobsWrapper = "99999999999999999999";
        public const string CV_SP_REVISION_sec_getRestoreClients = "99999999999999999999";
        public const string CV_SP_REVISION_JMGetJobStatusForJobIdList = "99999999999999999999";
        
        /// <summary>
        /// Being const, each value is compiled into any assembly that references it, so changing
        /// one here requires rebuilding those callers before they see the new value.
        /// </summary>
        public const string CV_SP_REVISION_IsValidGalaxyUser = "99999999999999999999";
        public const string CV_SP_REVISION_sec_ADUserLogin = "99999999999999999999";
        public const string CV_SP_REVISION_sec_getProviderList = "99999999999999999999";
        public const string CV_SP_REVISION_IsValidLicense = "99999999999999999999";
        public const string CV_SP_REVISION_AppGetInstalledWebServerList = "99999999999999999999";
        public const string CV_SP_REVISION_GetOnlineHelpLink = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetTagList = "99999999999999999999";
        public const string CV_SP_REVISION_SchedInsertComplianceJobOptions = "99999999999999999999";
        public const string CV_SP_REVISION_SchedCreateJobForComplinaceDirector = "99999999999999999999";
        public const string CV_SP_REVISION_DM2AddUserGUID = "99999999999999999999";
        public const string CV_SP_REVISION_IsValidTaggingLicense = "99999999999999999999";
        public const string CV_SP_REVISION_IsValidRecordCenterLicense = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetCIClientsAndProps = "99999999999999999999";

        public const string CV_SP_REVISION_DM2GetRecordCenterList = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetDelegateList = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetWebServerProxyClient = "99999999999999999999";
       
        
        public const string CV_SP_REVISION_DM2PerformTagOperation = "99999999999999999999";

        public const string CV_SP_REVISION_DM2AuditSearchQuery = "99999999999999999999";
        public const string CV_SP_REVISION_DM2PerformRecordCenterCreate = "99999999999999999999";
        public const string CV_SP_REVISION_DM2PerformRecordConnectorCreate = "99999999999999999999";

        public const string CV_SP_REVISION_DM2GetRecordConnectorList = "99999999999999999999";
	public const string CV_SP_REVISION_AppGetGlobalParam="99999999999999999999";
        public const string CV_SP_REVISION_JMGetJobStatusForComplianceJobs = "99999999999999999999";
		public const string CV_SP_REVISION_IsSAMLAutoRedirectRuleEnableForUser = "99999999999999999999";
        public const string CV_SP_REVISION_AppGetClientListForProxy = "99999999999999999999";
        
        public const string CV_SP_REVISION_DM2PerformContainerOperation = "99999999999999999999";
        public const string CV_SP_REVISION_DM2GetContainerList = "99999999999999999999";
        public const string CV_SP_REVISION_sec_canEditDM2EntityType = "99999999999999999999";
        
        public const string CV_SP_REVISION_sec_getDM2UserAndGroupListSharingCap = "99999999999999999999";
        /// <summary>
        /// generic_revision carries the same shared value as the named revision constants.
        /// </summary>
        public const string CV_SP_REVISION_generic_revision = "99999999999999999999";

        public const string CV_SP_REVISION_AppCIEntityTokenList = "99999999999999999999";

        public const string CV_SP_REVISION_DM2GetCVBrowseClients = "99999999999999999999";

        public const string CV_SP_REVISION_DM2AuditOperation = "99999999999999999999";

        public const string CV_SP_REVISION_DM2GetObjectServerClients = "99999999999999999999";

        public const string CV_SP_REVISION_DM2GetBlackListedTags = "99999999999999999999";
        public const string CV_SP_REVISION_DM2ValidateDDSUSer = "99999999999999999999";
        public const string CV_SP_REVISION_sec_getProviderListAttributeMap = "99999999999999999999";

        /// <summary>
        /// A constant string; despite the name, its value is the same on every use.
        /// </summary>
        public const string DM2_RANDOM_SEQ_NUM = "123";

        /// <summary>
        /// Its value is spelled exactly as its name.
        /// </summary>
        public const string DownloadCenterCloudId = "DownloadCenterCloudId";

        public const string InputArgPrefix = "@i_";
        public const string OutputArgPrefix = "@o_";

        /// <summary>
        /// Key names for the two process ids, combined into JobResultsProcessIdFormat below.
        /// </summary>
        public const string ProcessIDString = "ProcessID";
        public const string PhpProcessIDString = "PhpProcessID";

        /// <summary>
        /// Formatted once at type initialization into the second-level template
        /// ProcessID={0}&amp;PhpProcessID={1}, because string.Format cannot run in a const.
        /// Example: string.Format(JobResultsProcessIdFormat, 12, 34) gives
        /// ProcessID=12&amp;PhpProcessID=34. It is a plain static field, not constant, so any code
        /// can reassign it.
        /// </summary>
        public static string JobResultsProcessIdFormat = string.Format("{0}={1}&{2}={3}",
            ProcessIDString, "{0}",
            PhpProcessIDString, "{1}");
    }
}

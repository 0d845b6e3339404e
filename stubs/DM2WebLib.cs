// Stand-in for the DM2WebLib namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace DM2WebLib
{
    public static partial class APPTYPECONSTANTS
    {
        public const int CV_APPTYPE_DOCUMENTUM_RENDITION_ARCHIVE = 1;
        public const int CV_REMOTE_ARCHIVE_LOCATION = 2;
        public const int CV_APPTYPE_QUICKARCHIVER = 3;
        public const int CV_APPTYPE_SHP_WEB_CONTENT_INDEXING = 4;
        public const int CV_APPTYPE_DATAARCHIVER = 5;
        public const int CV_APPTYPE_ACS_M365_EXCHANGE_BACKUPSET = 6;
        public const int CV_APPTYPE_SALESFORCE = 7;
        public const int CV_APPTYPE_FILTERINGAGENT = 8;
        public const int APPTYPE_FSAGENT = 9;
        public const int CV_APPTYPE_CLOUD_APPS = 10;
        public const int CV_APPTYPE_EXCHANGE_MAILBOX = 137;
    }

    public partial class CSGlobalConstants
    {
    }

    public static partial class CVXmlApiTypeEnum
    {
        public const int kAzureCloudApplications = 11;
        public const int kCloudApplications = 12;
        public const int kAWSCloudApplications = 13;
        public const int kAZURECloudApplications = 14;
        public const int kMergedCloudApplications = 15;
        public const int kOpenstackCloudApplications = 16;
    }

    public static partial class Constants
    {
        public const int REFERENCE_COPY_CLIENT_FLAG = 1;
        public const string SCHEDULE_NAME_FORMAT = "CaseManagerSchedule_{0}";
        public const string CASE_REF_COPY_CLIENT_NAME_FORMAT = "{0}_{1}";
        public const string ADMIN_DELETE_ALLOWABLE_APPTYPES = "AdminDeleteAllowableAppTypes";
    }

    public partial class DM2Exception : Exception
    {
    }

    public enum DM2PreferredClientSortClause
    {
    }

    public static class Debug
    {
        public const int LOG_LEVEL_NOTICE = 1;
        public const int LOG_LEVEL_INFO = 2;
        public const int LOG_LEVEL_QUERY = 5;
    }

    public static class DebugLvls
    {
        public const int DB_USER_ACCOUNT_API = 3;
        public const int TOOLS_API = 3;
        public const int ME_API_CALLS = 3;
    }

    public enum EAPPEmailConfigPolicyAssoc
    {
        USERGUID,
        userGUID,
        ClientId,
        SubClientId,
        ExchVersion,
        subClientId,
        clientId,
        mailBoxType,
        modified,
        userGuid,
        mailType,
        smtpAddress,
        emailAddress,
    }

    public enum EAppClient
    {
        simOperatingSystemId,
        isWindows,
    }

    public enum ESimOperatingSystem
    {
        Type,
    }

    public enum IndexingClientType
    {
        Unknown,
        Documentum,
        QuickArchiver,
        Edge,
        V1Exchange,
        Livelink,
        Salesforce,
        FileArchive,
        FileArchiveAgent,
        V1ZLA,
    }

    public enum ProcessExitCode
    {
        Success,
        SUCCESS,
        Failed,
        Exception,
        FAILURE,
        WITH_ERRORS,
    }

    public partial class dmQueryResults
    {
        public enum Columns
        {
            ErrorCode,
            ErrorString,
        }
        public string ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }
}

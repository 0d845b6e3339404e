// Stand-in for the DM2ContentIndexingDataContract namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public partial class AnalyticsApplicationsResponse
    {
        public bool IsFileAnalytics { get; set; }
        public bool IsEmailAnalytics { get; set; }
        public bool IsDataConnector { get; set; }
        public bool IsWebAnalytics { get; set; }
    }

    public partial class AttributeFlag
    {
        public bool all { get; set; }
    }

    public partial class CheckCredentialReq
    {
        public string username { get; set; }
        public string password { get; set; }
        public string ccn { get; set; }
    }

    public partial class CheckCredentialResp
    {
        public List<DM2ContentIndexingMsg.Error> errList { get; set; } = new List<DM2ContentIndexingMsg.Error>();
        public object userName { get; set; }
        public string aliasName { get; set; }
        public string userGUID { get; set; }
        public string ccn { get; set; }
        public string smtpAddress { get; set; }
    }

    public partial class CvEventGroup
    {
        public int groupId { get; set; }
        public string groupName { get; set; }
    }

    public partial class CvEventGroups
    {
        public List<DM2ContentIndexingDataContract.CvEventGroup> groups { get; set; }
    }

    public partial class CvEventReq
    {
        public List<AppMsg.CvEvent> events { get; set; }
        public DM2ContentIndexingDataContract.UserInfo userInformation { get; set; }
        public bool getMailContent { get; set; }
        public string isOrganizerSearch { get; set; }
        public string participantWithResp { get; set; }
        public string filter { get; set; }
        public string fetchCount { get; set; }
        public string offset { get; set; }
        public string getInterestedParticipants { get; set; }
        public List<DM2ContentIndexingDataContract.CvEventGroup> groups { get; set; }
    }

    public partial class CvEventResp
    {
        public AppMsg.GenericResp errorDetail { get; set; }
        public List<AppMsg.CvEvent> events { get; set; } = new List<AppMsg.CvEvent>();
        public List<DM2ContentIndexingDataContract.CvEventUser> users { get; set; } = new List<DM2ContentIndexingDataContract.CvEventUser>();
        public string totalEvents { get; set; }
        public List<DM2ContentIndexingDataContract.CvEventGroup> groups { get; set; } = new List<DM2ContentIndexingDataContract.CvEventGroup>();
        public List<AppMsg.CvEvent> notifications { get; set; } = new List<AppMsg.CvEvent>();
        public string tags { get; set; }
    }

    public partial class CvEventUser
    {
        public string userGuid { get; set; }
        public string smtpAddress { get; set; }
        public string displayName { get; set; }
    }

    public enum DM2GetEntityOptions
    {
        OWNED_CONTAINER,
    }

    public partial class DM2TimeZone
    {
        public string timezoneStdName { get; set; }
        public int tzId { get; set; }
        public string timezoneDisplayName { get; set; }
    }

    public partial class DownloadOptions
    {
        public string downloadLink { get; set; }
        public bool zipEML { get; set; }
        public bool folderHierarchy { get; set; }
    }

    public partial class GAppSpecificResult
    {
        public DM2ContentIndexingDataContract.GEMailResult eMail { get; set; }
    }

    public partial class GEMailResult
    {
        public string links { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string cc { get; set; }
        public string bcc { get; set; }
        public string mailBox { get; set; }
        public string subject { get; set; }
    }

    public partial class GResultItem
    {
        public long itemAddedTime { get; set; }
        public DM2ContentIndexingDataContract.GResultItemMetaData metaData { get; set; }
        public string ResultItemID { get; set; }
        public int restoreStatus { get; set; }
        public long aFileId { get; set; }
        public long aFileOffset { get; set; }
        public int commcellNo { get; set; }
        public int appType { get; set; }
        public int appId { get; set; }
        public string documentId { get; set; }
        public string turboGuid { get; set; }
        public string filePath { get; set; }
        public int clientId { get; set; }
        public string folderPath { get; set; }
        public DM2ContentIndexingDataContract.GAppSpecificResult appSpecific { get; set; }
        public string fileName { get; set; }
        public long sizeKB { get; set; }
        public int modifiedTime { get; set; }
        public string tags { get; set; }
        public string jobId { get; set; }
        public List<DM2WebLib.Utils.NameValue> customProps { get; set; } = new List<DM2WebLib.Utils.NameValue>();
    }

    public partial class GResultItemMetaData
    {
        public string destinationPath { get; set; }
        public string containerIdList { get; set; }
        public string DBtagIdList { get; set; }
        public string tagIdList { get; set; }
        public string legalHoldList { get; set; }
        public int legalHoldStatus { get; set; }
        public string comments { get; set; }
        public string comment { get; set; }
        public int ermStatus { get; set; }
    }

    public partial class GResultItems
    {
        public List<DM2ContentIndexingDataContract.GResultItem> resultItem { get; set; } = new List<DM2ContentIndexingDataContract.GResultItem>();
    }

    public partial class GetAnnotationReq
    {
        public string resultSetID { get; set; }
        public string containerGuid { get; set; }
    }

    public partial class GetAnnotationResp
    {
        public string comments { get; set; }
    }

    public partial class GetContainersReq
    {
        public DM2ContentIndexingDataContract.AttributeFlag attribute { get; set; }
        public DM2ContentIndexingDataContract.DM2GetEntityOptions getContainerOptions { get; set; }
        public string userGuid { get; set; }
        public DM2ContentIndexingMsg.DM2EntityType entityType { get; set; }
    }

    public partial class GetContainersResp
    {
        public List<DM2ContentIndexingMsg.Container> containers { get; set; } = new List<DM2ContentIndexingMsg.Container>();
    }

    public partial class GetResultItemsMetaDataReq
    {
        public string userGuid { get; set; }
        public string sharedEntities { get; set; }
        public string engineId { get; set; }
        public string currentContainer { get; set; }
        public DM2ContentIndexingDataContract.GResultItems input { get; set; }
    }

    public partial class MailServerDetails
    {
        public string smtpServer { get; set; }
        public int smtpPort { get; set; }
        public string mailFrom { get; set; }
        public int credRequired { get; set; }
        public string smtpUsername { get; set; }
        public string smtpPassword { get; set; }
        public int smtpssl { get; set; }
        public string docURL { get; set; }
        public string customTFAEmailWithSecret { get; set; }
        public string customTFAEmailWithoutSecret { get; set; }
        public string customTFAEmailSubject { get; set; }
        public AppMsg.GenericResp errorDetail { get; set; }
    }

    public partial class Tag
    {
        public string name { get; set; }
        public string id { get; set; }
        public int tagId { get; set; }
    }

    public partial class TimeZoneList
    {
        public List<DM2ContentIndexingDataContract.DM2TimeZone> timezones { get; set; }
        public int defaultTimeZone { get; set; }
    }

    public partial class UserInfo
    {
        public string? userGuid { get; set; }
        public CvEntitiesMsg.UserEntity userEntity { get; set; }
        public byte[] password { get; set; }
        public string userName { get; set; }
        public string fullName { get; set; }
        public string email { get; set; }
    }
}

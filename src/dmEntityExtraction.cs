/*
 * Serves entity-extraction notification data. EntityExtractionNotificationUser is a plain record
 * of one receiver: identity, configured entity ids, last notification time and the saved search
 * request. dmEntityExtraction is a dbBase that builds receiver records and forwards
 * content-analyzer and entity-extractor lookups to csPreviewEngine and csEntityToken.
 * GetEntityExtractionNotificationUsers builds its receiver in memory and turns an XML literal into
 * a CVSearchReq.
 */
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using System;

using DM2WebLib;
using DM2WebDB.DorneNia;
using XmlManagedMsg;

namespace DM2WebDB
{
    /// <summary>
    /// Public fields only, with no validation; an instance is set up field by field by whoever
    /// builds it.
    /// </summary>
    public class EntityExtractionNotificationUser
    {
        //user info
        public Int32 userID;
        public String userGUID;
        public String userSmtpAddr;
        public String userName;
        public String domainName;

        //entities configured		
        public Int32[] entitiesConfigured;
        /// <summary>
        /// Compared with later times by readers of this record;
        /// GetEntityExtractionNotificationUsers stores it in UTC.
        /// </summary>
        public DateTime lastNotificationTime;
        public Int32 notificationID;
        /// <summary>
        /// The search whose results make up the notification; it is built by decoding XML into a
        /// CVSearchReq.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchReq criteriaReq;
    }


    public class dmEntityExtraction : dbBase
    {
        public dmEntityExtraction() : base() { }

        /// <summary>
        /// Copies every key that v.dmKeys() reports, null values included; a null v throws
        /// NullReferenceException at the loop.
        /// </summary>
        public dmEntityExtraction(dbBase v)
        {
            foreach (String key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Returns a one-element array whose fields are set from constants in the code.
        /// </summary>
        public EntityExtractionNotificationUser[] GetEntityExtractionNotificationUsers(int startNotificationID, int count)
        {
            EntityExtractionNotificationUser[] Receivers = new EntityExtractionNotificationUser[1];

            Receivers[0] = new EntityExtractionNotificationUser();
            Receivers[0].userID = 2;
            Receivers[0].userGUID = "E14702FB-8ACC-4C1D-959F-4A782D2D198B";
            Receivers[0].userName = "testuser";
            Receivers[0].domainName = "testdomain";
            Receivers[0].userSmtpAddr = "testuser@mail.example";
            Receivers[0].entitiesConfigured = new int[] { 1, 2 };
            // Local midnight of the previous day, converted to UTC. Example: in a zone at UTC+2,
            // that midnight becomes 22:00 UTC two calendar days before today.
            Receivers[0].lastNotificationTime = DateTime.Today.AddDays(-1).ToUniversalTime();
            Receivers[0].notificationID = 1;
            string sXml = "<DM2ContentIndexingMsg_CVSearchReq includeDefaultFacets='0' searchRequestID='e29e01a9-f28a-4c1a-94a7-a6e04d8c363a_1413484800502' requestId='e29e01a9-f28a-4c1a-94a7-a6e04d8c363aSEARCH_TARGET_2' requestFired='1413485024515' mode='1' sessionId='e29e01a9-f28a-4c1a-94a7-a6e04d8c363a' queryId='' clientType='1'>\r\n\t<facetRequests />\r\n\t<advSearchGrp emailsToSupplementaryOperator='0' rawQuery='' isRawQueryRequest='0' modeOfQuerying='0'>\r\n\t\t<galaxyFilter ccn='0' searchType='0' applicationType='0' searchByAppTypeGroupNames='0'>\r\n\t\t\t<clients ccn='0' clientName='' clientId='0' />\r\n\t\t</galaxyFilter>\r\n\t\t<backupset commCellName='' backupsetName='' backupsetGUID='' clientGUID='' GUID='' instanceGUID='' instanceId='0' applicationId='0' csGUID='' _type_='6' newName='' commCellId='0' type='0' backupsetId='0' clientId='0' appName='' instanceName='' clientName='' hostName='' applicationGUID=''>\r\n\t\t\t<flags exclude='0' deleted='0' disabled='0' includeAll='0' include='0' />\r\n\t\t</backupset>\r\n\t\t<emailSupplementaryGroup interGroupOPStr='None' groupId='0' oldCriteria='1'>\r\n\t\t\t<filter interFilterOPStr='None' filterName=''>\r\n\t\t\t\t<shareFolder GUID='' syncWebFolderName='' syncWebFolderId='0' _type_='111' newName=''>\r\n\t\t\t\t\t<flags exclude='0' deleted='0' disabled='0' includeAll='0' include='0' />\r\n\t\t\t\t</shareFolder>\r\n\t\t\t</filter>\r\n\t\t</emailSupplementaryGroup>\r\n\t\t<commonFilter interGroupOPStr='None' groupId='3' oldCriteria='1' groupIdentifier='3' interGroupOP='1'>\r\n\t\t\t<filter interFilterOPStr='None' filterName='' interFilterOP='2'>\r\n\t\t\t\t<shareFolder GUID='' syncWebFolderName='' syncWebFolderId='0' _type_='111' newName=''>\r\n\t\t\t\t\t<flags exclude='0' deleted='0' disabled='0' includeAll='0' include='0' />\r\n\t\t\t\t</shareFolder>\r\n\t\t\t\t<filters field='CISTATE' displayFieldName='CI State' intraFieldOp='0' intraFieldOpStr='None' fieldGuid=''>\r\n\t\t\t\t\t<fieldValues isRange='0'>\r\n\t\t\t\t\t\t<values val='0' />\r\n\t\t\t\t\t\t<values val='1' />\r\n\t\t\t\t\t\t<values val='12' />\r\n\t\t\t\t\t\t<values val='13' />\r\n\t\t\t\t\t\t<values val='14' />\r\n\t\t\t\t\t\t<values val='15' />\r\n\t\t\t\t\t\t<values val='1014' />\r\n\t\t\t\t\t\t<valtype valTyp='0'>\r\n\t\t\t\t\t\t\t<modifiers valDataType='0' field='NONE' value='' />\r\n\t\t\t\t\t\t</valtype>\r\n\t\t\t\t\t\t<detailValues displayString='Success' rangeIndicator='0' />\r\n\t\t\t\t\t</fieldValues>\r\n\t\t\t\t</filters>\r\n\t\t\t</filter>\r\n\t\t</commonFilter>\r\n\t\t<cvSearchKeyword keyword='*' keywordIntraOperator='1' />\r\n\t</advSearchGrp>\r\n\t<searchProcessingInfo resultOffset='0' sampleSize='1' pageSize='50'>\r\n\t\t<queryParams param='LANGUAGE' value='ENGLISH'>\r\n\t\t\t<valtype valTyp='4'>\r\n\t\t\t\t<modifiers valDataType='4' field='MODE' value='ANY' />\r\n\t\t\t</valtype>\r\n\t\t</queryParams>\r\n\t\t<queryParams param='SORT_STYLE' value='DESCENDING'>\r\n\t\t\t<valtype valTyp='4'>\r\n\t\t\t\t<modifiers valDataType='4' field='MODE' value='PHRASE' />\r\n\t\t\t</valtype>\r\n\t\t</queryParams>\r\n\t\t<queryParams param='SORTFIELD' value='modifiedTime'>\r\n\t\t\t<valtype valTyp='4'>\r\n\t\t\t\t<modifiers valDataType='4' field='MODE' value='PHRASE' />\r\n\t\t\t</valtype>\r\n\t\t</queryParams>\r\n        <queryParams param='ENABLE_NOTIFICATION' value='true' />\r\n\t</searchProcessingInfo>\r\n\t<searchRefinementOptions origQueryString='' ID='' engineID='' />\r\n    <userInformation smtpAddress='testuser@mail.example' userName='testuser' password='' userGuid='e14702fb-8acc-4c1d-959f-4a782d2d198b'>\r\n        <domain domainName='testdomain'/>\r\n    </userInformation>\r\n</DM2ContentIndexingMsg_CVSearchReq>";
            // An empty CVSearchReq is given to XMLDecoder.ReadXml as the target type, and the
            // decoded object, cast back, replaces it.
            Receivers[0].criteriaReq = new CVSearchReq();
            Receivers[0].criteriaReq = (CVSearchReq)XMLDecoder.ReadXml(sXml, Receivers[0].criteriaReq);
            return Receivers;
        }

        /// <summary>
        /// Forwards to the static csPreviewEngine lookup for the given user id.
        /// </summary>
        public ContentAnalyzerDetails GetContentAnalyzerCloud(int userId)
        {
            return csPreviewEngine.GetContentAnalyzerCloud(userId);
        }

        /// <summary>
        /// Passes the entity details string to a new csEntityToken and returns its response as is.
        /// </summary>
        public DM2ContentIndexingMsg.EntityDetailsResp GetEntityExtractorInfo(String strEntityDetails)
        {
            return new csEntityToken().GetEntityExtractorInfo(strEntityDetails);
        }
    }
}

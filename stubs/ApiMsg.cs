// Stand-in for the ApiMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace ApiMsg
{
    public enum ContentIndexing_Target_App
    {
        None,
        Fabric,
        File,
        APP_VISUALIZER,
        APP_GDPR,
    }

    public partial class GetAssociatedClientListResp
    {
        public List<CvEntitiesMsg.ClientEntity> clients { get; set; } = new List<CvEntitiesMsg.ClientEntity>();
    }

    public partial class GetEdgeAuditNotificationFlagsRequest
    {
        public CvEntitiesMsg.ClientEntity edgeClient { get; set; }
    }

    public partial class GetEdgeAuditNotificationFlagsResponse
    {
        public AppMsg.GenericResp error { get; set; }
        public int flags { get; set; }
    }

    public partial class GetEdgeAuditPolicyRequest
    {
        public CvEntitiesMsg.ClientEntity edgeClient { get; set; }
    }

    public partial class GetEdgeAuditPolicyResponse
    {
        public AppMsg.GenericResp error { get; set; }
        public List<DM2ContentIndexingMsg.EdgeAuditPolicy> policyList { get; set; } = new List<DM2ContentIndexingMsg.EdgeAuditPolicy>();
    }

    public partial class GetIdxRetentionInfoResp
    {
    }

    public partial class GetSessionInfoRequest
    {
        public string sessionGuid { get; set; }
    }

    public partial class GetSessionInfoResponse
    {
        public AppMsg.GenericResp error { get; set; }
        public DM2ContentIndexingMsg.SessionInformation session { get; set; }
    }

    public partial class LogoffUsersRequest
    {
        public List<string> sessions { get; set; } = new List<string>();
    }

    public partial class SendEmailTemplateMailRequest
    {
        public List<DM2WebLib.Utils.NameValue> tokenValues { get; set; } = new List<DM2WebLib.Utils.NameValue>();
        public int templateTypeId { get; set; }
        public List<string> toEmails { get; set; } = new List<string>();
    }

    public partial class SessionAudit
    {
        public CvEntitiesMsg.UserEntity user { get; set; }
        public string location { get; set; }
        public string sessionId { get; set; }
        public long lastAccessedTime { get; set; }
        public string host { get; set; }
    }
}

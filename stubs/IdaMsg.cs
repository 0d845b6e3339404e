// Stand-in for the IdaMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace IdaMsg
{
    public enum AppDiscoverType
    {
        APP_DISCOVER_NEW_STORE_PROVIDER = 1,
    }

    public enum CVApptype
    {
        CV_APPTYPE_DATAARCHIVER = 1,
    }

    public enum CVMBSType
    {
        Journal_Archive = 1,
        Ediscovery_Journal_Archive,
    }

    public partial class GetConfigurationPolicyReq
    {
    }

    public partial class GetEmailPolicyAssociationReq
    {
    }

    public enum MailboxType
    {
        EML,
        Journal,
        HasValue,
        USERMAILBOX,
        OFFLINEUSERMAILBOX,
        ONLINEUSERMAILBOX,
    }
}

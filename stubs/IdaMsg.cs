// Stand-in for the IdaMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace IdaMsg
{
    public enum AppDiscoverType
    {
        APP_DISCOVER_NEW_STORE_PROVIDER,
    }

    public enum CVApptype
    {
        CV_APPTYPE_DATAARCHIVER,
    }

    public enum CVMBSType
    {
        Journal_Archive,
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

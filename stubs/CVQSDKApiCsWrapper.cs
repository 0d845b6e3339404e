// Stand-in for the CVQSDKApiCsWrapper namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace CVQSDKApiCsWrapper
{
    public partial class Client64xConstants
    {
        public enum ClientType
        {
            CLIENT_TYPE_COMPLIANCE_SEARCH = 1,
            CLIENT_TYPE_ENDUSER_SEARCH,
            CLIENT_TYPE_OUTLOOK_ADDIN,
            CLIENT_TYPE_WEB_CONSOLE,
            CLIENT_TYPE_WEB_SEARCH_ADMIN,
        }
        public enum SiteMode
        {
            SITE_MODE_COMPLIANCE_SEARCH = 1,
            SITE_MODE_WEB_ADMIN_CONSOLE,
            SITE_MODE_WEB_ENDUSER_SEARCH,
            SITE_MODE_WEB_SEARCH_ADMIN,
        }
        public int CLIENT_TYPE_WEB_CONSOLE { get; set; }
        public int SITE_MODE_WEB_ADMIN_CONSOLE { get; set; }
        public int CLIENT_TYPE_OUTLOOK_ADDIN { get; set; }
        public int CLIENT_TYPE_ENDUSER_SEARCH { get; set; }
        public int SITE_MODE_WEB_ENDUSER_SEARCH { get; set; }
        public int CLIENT_TYPE_COMPLIANCE_SEARCH { get; set; }
        public int SITE_MODE_COMPLIANCE_SEARCH { get; set; }
        public int CLIENT_TYPE_WEB_SEARCH_ADMIN { get; set; }
        public int SITE_MODE_WEB_SEARCH_ADMIN { get; set; }
    }

    public partial class DM2Constants
    {
        public enum ErrorCode
        {
            ERROR_SUCCESS,
        }
        public int ERROR_SUCCESS { get; set; }
    }

    public static class DMSysLogging
    {
        public const int Log_Error = 1;
        public const int Log_Max = 10;
    }

    public enum SessionMgmt
    {
        USER_OPERATION_LOGGED_OUT = 1,
    }
}

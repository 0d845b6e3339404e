// Plain stand-ins for the outside services and native code that DM2WebDB calls and that are not
// rebuilt here: the native AppMgr bridge (AppMgrCppSharp), the QSDK API, the AD/LDAP authenticator
// and the SMTP template mailer. None of them reaches a server: each reports that it could not do
// the work, so the callers take their own failure paths. What is plainly local (the list of AD
// firewall proxies, the split of a mail list) is computed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AppMgrCppSharp
{
    /// <summary>Stand-in for the native bridge that runs an AppMgr stored procedure.</summary>
    public class App_ExecuteSPExternCppSharp
    {
        public const int ErrorNotAvailable = 1;

        public int executeStoredProcedure(uint messageId, string xmlInput, out string xmlOutput)
        {
            xmlOutput = string.Empty;
            DM2WebLib.Utils.LogUtil.getLogger().Error("App_ExecuteSPExternCppSharp::executeStoredProcedure", "The native AppMgr bridge is not available here; message [{0}] was not run.", messageId);
            return ErrorNotAvailable;
        }
    }

    /// <summary>Stand-in for the native handler that sends an XML request to the CommServe.</summary>
    public class XMLHandlerCppSharp
    {
        public const int ErrorNotAvailable = 1;

        public int handleXMLRequest(uint userId, uint localeId, uint messageType, ref string xml, ref string error)
        {
            return handleXMLRequest(userId, localeId, messageType, ref xml, ref error, null);
        }

        public int handleXMLRequest(uint userId, uint localeId, uint messageType, ref string xml, ref string error, string feature)
        {
            error = "The native XML handler is not available here; message " + messageType + " was not sent.";
            DM2WebLib.Utils.LogUtil.getLogger().Error("XMLHandlerCppSharp::handleXMLRequest", error);
            return ErrorNotAvailable;
        }
    }

    /// <summary>Stand-in for the native password class; the managed wrapper never calls into it.</summary>
    public class CVPasswordCppSharp
    {
    }
}

namespace QSDKApiCsWrapper.QSDKApi
{
    /// <summary>Stand-in for the QSDK API: it has no CommServe to ask for the mail template.</summary>
    public static class QsdkApiWrapper
    {
        public const int ErrorNotAvailable = 1;

        public static int QSDKGetEmailDetails(string login, string documentationUrl, string secret, string pin, StringBuilder subject, int subjectSize,
            StringBuilder body, int bodySize, string relativeDocumentationUrl)
        {
            return ErrorNotAvailable;
        }
    }
}

namespace DM2WebLib.Security
{
    /// <summary>Stand-in for the AD/LDAP authenticator: there is no directory to bind to.</summary>
    public class ADAuthenticator
    {
        public ADAuthenticator(string server)
        {
            Server = server;
        }

        public string Server { get; private set; }

        public string SearchUserName { get; set; }

        public string ADUserGUID { get; private set; } = string.Empty;

        public string UserDisplayName { get; private set; } = string.Empty;

        public List<string> ADUserGroupCommonNames { get; private set; } = new List<string>();

        public bool AuthenticateUser(string userName, string password, string domain, bool useSecureLdap, bool onlySearch)
        {
            Utils.LogUtil.getLogger().DebugLvl("ADAuthenticator::AuthenticateUser", 1, "No directory server is reachable here; user [{0}] of domain [{1}] is not authenticated against [{2}].", userName, domain, Server);
            return false;
        }
    }

    public static class ADAuthenticatorFactory
    {
        public static ADAuthenticator GetADAuthenticatorobject(string server)
        {
            return new ADAuthenticator(server);
        }
    }
}

namespace DM2WebLib.Security.utils
{
    /// <summary>The firewall proxies registered for AD domain hosts, kept in this process.</summary>
    public static class ADConnectionHelper
    {
        private static readonly ConcurrentDictionary<string, string> proxies = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static bool isDomainHasFirewallProxy(string hostName, ref string error)
        {
            error = string.Empty;
            return hostName != null && proxies.ContainsKey(hostName);
        }

        public static void AddProxyMap(string hostName, string proxyName)
        {
            proxies[hostName] = proxyName;
        }
    }
}

namespace CV.WebServer.Handlers
{
    /// <summary>Stand-in for the SMTP template mailer: there is no mail server to send through.</summary>
    public class cvSMTPEmailTemplateMgr
    {
        public const int ErrorNoMailServer = 1;

        public static List<string> GetEmailList(string mailTo)
        {
            return (mailTo ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Trim()).Where(m => m.Length > 0).ToList();
        }

        public AppMsg.GenericResp SendEmailTemplateMail(int userId, int localeId, string requestXml)
        {
            return new AppMsg.GenericResp { errorCode = ErrorNoMailServer, errorMessage = "No mail server is configured; the templated mail was not sent." };
        }

        public void SendEmail(AppMsg.EmailInfo mail)
        {
            throw new InvalidOperationException("No mail server is configured; the mail to " + string.Join(";", mail.toEmail) + " was not sent.");
        }
    }
}

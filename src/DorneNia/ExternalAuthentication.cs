using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Net;
using System.IO;
using System.Text;
using System.Xml.XPath;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// This class is responsible for carrying out external authentication for external users.
    /// For instance in vcloud environment tenant users are NOT authenticated using the product's own authentication 
    /// process.Rather an external login flow has to be carried out as per the instructions given by vCloud 
    /// director team. Initially this class is composed of functions to carry out external login authentication
    /// for vcloud director users but eventually use cases may change.
    /// </summary>
    public class ExternalAuthentication
    {
        private EvDebugDM2Wrapper logger;
        ExternalAuthenticationModel data;
        /// <summary>
        /// Per-user lookup result. After a successful lookup this instance's model is itself stored
        /// in the cache for 7 days, so a cache hit yields one of these objects.
        /// </summary>
        private class ExternalAuthenticationModel
        {
            /// <summary>
            ///  User Id in the database
            /// </summary>
            public int userId = 0;

            /// <summary>
            /// Unique identifier assigned to every user
            /// </summary>
            public String userGuid = "";

            /// <summary>
            /// Email of the user in the database.
            /// </summary>
            public String email = "";

            /// <summary>
            /// Vcloud external login url
            /// </summary>
            public String externalAuthenticationUrl = "";

            /// <summary>
            /// URL responsible for token validation after login
            /// </summary>
            public String externalTokenvalidationUrl = "";

            /// <summary>
            /// Vcloud group count.
            /// Greater than 0 if user is a vcloud user
            /// -1 (Default) if not known
            /// </summary>
            public int vcloudUserGroupCount = -1;
        }
        /// <summary>
        /// The user name is lower-cased before formatting, so "Alice" and "alice" share the entry
        /// "vCloudUserPropCacheKey_alice".
        /// </summary>
        private const string vcloudUserPropCacheKey = "vCloudUserPropCacheKey_{0}";

        /// <summary>
        /// Class constructor
        /// </summary>
        public ExternalAuthentication()
        {
            logger = LogUtil.getLogger();
            data = new ExternalAuthenticationModel();
        }

        /// <summary>
        /// This method checks whether user trying to login is a vcloud user or not
        /// </summary>
        /// <param name="userName">name of the user trying to login</param>
        /// <returns>true if user is a vcloud user.false otherwise</returns>
        public bool isVCloudUser(string userName)
        {
            //Check if Cop server has Virtual server instance type = 103 (vCloud director)
            if (IsVcloudDirectorClientPresent())
            {
                // GetVcloudUserGroupProp fills this.data as a side effect, and doExternalLogin
                // reads its URLs, user id, guid and email from it. Call this first on the same
                // instance; otherwise both URLs stay empty and login fails with error 1146.
                if (GetVcloudUserGroupProp(userName) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method checks whether current app instance where this app is been running
        /// is a vCloud director client or not.
        /// </summary>
        /// <returns>true if Cop server has Virtual server instance type = 103 (vCloud director).
        /// false otherwise</returns>
        private bool IsVcloudDirectorClientPresent()
        {
            // ISNULL around a scalar count always yields exactly one row, so the Rows.Count == 1
            // test below only fails when the query itself fails.
            SqlCommand cmd = new SqlCommand("select ISNULL((select count(*) from App_InstanceProp (nolock) where attrName = 'Virtual Server Instance Type' and attrVal = 103),0)");
            DataTable dataTable = csBase.doSelectCommand(cmd);
            // If dataTable is null, the null-conditional chain yields null, the comparison is
            // false and the method reports no vCloud director.
            if (dataTable?.Rows?.Count == 1 && 
                dataTable.Rows[0][0] != DBNull.Value && Convert.ToInt32(dataTable.Rows[0][0]) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This method returns Vcloud user group propeties from database for the user being logged in.
        /// </summary>
        /// <param name="userName">name of the user trying to login</param>
        public int GetVcloudUserGroupProp(String userName)
        {
            // -1 means the lookup failed. 0 or less means a known non-vCloud user. Only values
            // above 0 make isVCloudUser return true.
            int count = -1;
            ExternalAuthenticationModel cacheData = null;
            logger.DebugLvl("ExternalAuthentication::GetVcloudUserGroup", 4, "Param: login : [{0}]", userName);
            object obj = CacheImpl.Get(string.Format(vcloudUserPropCacheKey, userName.ToLower()), CacheImpl.CacheEntity.VcloudUserProps);
            if (obj != null)
            {
                // Only counts above 0 are ever written under this key, so a hit from this method
                // always returns a positive count.
                cacheData = (ExternalAuthenticationModel)obj;
                count = cacheData.vcloudUserGroupCount;
                // Fields are copied one by one, so this.data keeps its own reference while taking
                // the cached values.
                this.data.userId = cacheData.userId;
                this.data.userGuid = cacheData.userGuid;
                this.data.email = cacheData.email;
                this.data.externalAuthenticationUrl = cacheData.externalAuthenticationUrl;
                this.data.externalTokenvalidationUrl = cacheData.externalTokenvalidationUrl;
                logger.DebugLvl("ExternalAuthentication::GetVcloudUserGroup", 5, "VCloud user group properties found in cache itself. using cache valuesvcloudUserGroupCount: [{0}], userId:[{1}], userGuid:[{2}], email:[{3}], externalAuthenticationUrl:[{4}], externalTokenvalidationUrl:[{5}]", count, this.data.userId, this.data.userGuid, this.data.email, this.data.externalAuthenticationUrl, this.data.externalTokenvalidationUrl);
            }
            else
            {
                SqlCommand cmd = new SqlCommand("sec_getVcloudUserGroupProp");

                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                SqlParameter sqlParamLogin = new SqlParameter();
                sqlParamLogin.ParameterName = "@i_login";
                sqlParamLogin.DbType = DbType.String;
                sqlParamLogin.Value = userName;
                cmd.Parameters.Add(sqlParamLogin);

                DataTable dataTable = csBase.doSelectCommand(cmd);

                // The procedure must return exactly one row, with columns in this order: 0 count,
                // 1 userId, 2 userGuid, 3 email, 4 authentication URL, 5 token validation URL.
                // Zero or several rows are logged as an error and leave count at -1.
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count == 1)
                {
                    count = Convert.ToInt32(dataTable.Rows[0][0]);
                    if (count > 0)
                    {
                        this.data.userId = Convert.ToInt32(dataTable.Rows[0][1]);
                        this.data.userGuid = Convert.ToString(dataTable.Rows[0][2]);
                        this.data.email = Convert.ToString(dataTable.Rows[0][3]);
                        this.data.externalAuthenticationUrl = Convert.ToString(dataTable.Rows[0][4]);
                        this.data.externalTokenvalidationUrl = Convert.ToString(dataTable.Rows[0][5]);
                        data.vcloudUserGroupCount = count;
                        logger.DebugLvl("ExternalAuthentication::GetVcloudUserGroup", 5, "Vcloud group properties for username [{0}] with userId [{1}] and userGuid [{2}] are externalAuthenticationUrl = [{3}] and externalTokenvalidationUrl = [{4}]", userName, this.data.userId, this.data.userGuid, this.data.externalAuthenticationUrl, this.data.externalTokenvalidationUrl);
                        // 7 * 24 * 3600 = 604800 seconds. Non-vCloud and failed lookups are not
                        // cached, so every such call goes to the database again.
                        CacheImpl.AddWithExpiry(string.Format(vcloudUserPropCacheKey, userName.ToLower()), this.data, CacheImpl.CacheEntity.VcloudUserProps, 7 * 24 * 3600); //7 days
                    }
                    else
                    {
                        logger.DebugLvl("ExternalAuthentication::GetVcloudUserGroup", 5, "User with username [{0}] is not a vcloud user", userName);
                    }
                }
                else
                {
                    logger.Error("ExternalAuthentication::GetVcloudUserGroup", "Error in executing stored procedure sec_getVcloudUserGroup for input [{0}]", userName);
                }

            }
            return count;
        }

        /// <summary>
        /// Return Versions request UrL based on the external Authentication URL
        /// </summary>
        private String getVersionsUrl()
        {
            return data.externalAuthenticationUrl.Substring(0, data.externalAuthenticationUrl.IndexOf("api/") + 4) + "versions";
        }

        /// <summary>
        /// Creates a HTTP GET request for the specified url
        /// </summary>
        /// <param name="api">Request url for which the request must be created</param>
        /// <returns>Returns the  HttpWebRequest object that is set to "GET"</returns>
        private HttpWebRequest createHTTPGetRequest(string api)
        {
            // For a URL whose scheme is not http or https, the "as" cast yields null and setting
            // Method throws.
            HttpWebRequest httpGetReq = WebRequest.Create(api) as HttpWebRequest;
            httpGetReq.Method = "GET";
            return httpGetReq;
        }

        /// <summary>
        /// Sets version with the first vcloud version found on vcloud server
        /// </summary>
        /// <param name="version">reference to the version string which is to be set</param>
        /// <returns>Returns true if a valid version is found,returns false otherwise</returns>
        private bool getOneSuppportedVersionFromVcloudServer(ref string version)
        {            
            String versionUrl = getVersionsUrl();
            bool success = false;
            relaxSSLWarning();
            HttpWebRequest httpGetReq = createHTTPGetRequest(versionUrl);
            // GetResponse throws WebException for 4xx and 5xx statuses, so the non-OK branch below
            // sees only statuses that do not throw. The caller's try/catch handles the exception.
            HttpWebResponse versionsResponse = httpGetReq.GetResponse() as HttpWebResponse;
            string responseData = string.Empty;
            if (versionsResponse.StatusCode.Equals(HttpStatusCode.OK))
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (StreamReader reader = new StreamReader(versionsResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    responseData = reader.ReadToEnd();
                }
                xmlDoc.LoadXml(responseData);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                string nameSpace = "ns_versions";
                // The versions document uses this XML namespace. XPath names without a bound
                // prefix would match no element.
                nsmgr.AddNamespace(nameSpace, "http://www.vmware.com/vcloud/versions");
                nameSpace += ":";
                // Only non-deprecated entries are considered. The first one in document order that
                // has a Version child wins.
                XmlNodeList versionsList = xmlDoc.SelectNodes("//" + nameSpace + "VersionInfo[@deprecated='false']", nsmgr);
                foreach (XmlNode versionInfo in versionsList) {
                    XmlNode versionNode = versionInfo.SelectSingleNode(nameSpace + "Version", nsmgr);
                    if (versionNode != null) {
                        String versionValue = versionNode.InnerText;
                        logger.DebugLvl("ExternalAuthentication::getOneSuppportedVersion", 5, "Picked version:[{0}] from the URL {1}", versionValue, versionUrl);
                        version = versionValue;
                        success = version != null;
                        break;
                    }
                    else {
                        logger.Error("ExternalAuthentication::getOneSuppportedVersion", "Internal processing error. Please escalate it");
                    }
                }
                if (!success)
                {
                    logger.Error("ExternalAuthentication::getOneSuppportedVersion", "Got proper response from server(http status:OK), still version info was not found. versionURL used:[{0}], Response received is {1}", versionUrl, responseData);
                }
            }
            else
            {
                logger.Error("ExternalAuthentication::getOneSuppportedVersion", "Invalid http response. HTTP status code is {0}", versionsResponse.StatusCode);
            }
            return success;
        }

        /// <summary>
        /// Gets one of the supported vcloud versions
        /// </summary>
        /// <returns>a version string on success. Throws exception if version cannot be retreived</returns>
        private string getVersion()
        {
            // "0.0" is returned only when there is no cache entry and the authentication URL is
            // blank. doExternalLogin rejects a blank URL before calling this.
            String version = "0.0";
            String versionUrl = getVersionsUrl();
            // The cache key is the versions URL, so all users of one vCloud endpoint share a
            // single version lookup for 7 days.
            object o = CacheImpl.Get(versionUrl, CacheImpl.CacheEntity.Default);
            if (o != null)
            {
                version = (string)o;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(data.externalAuthenticationUrl))
                {
                    if (!getOneSuppportedVersionFromVcloudServer(ref version))
                    {
                        // doExternalLogin catches this and reports the generic external login
                        // error 1146.
                        throw new Exception("error in finding version info.Please check the logs.");
                    }
                    //Cache the captured version for 7 days
                    CacheImpl.AddWithExpiry(versionUrl, version, CacheImpl.CacheEntity.Default, 7 * 24 * 3600);
                }
            }
            return version;
        }

        /// <summary>
        /// Sets the certificate validation and the TLS protocols used while connecting
        /// to the vcloud server.
        /// </summary>
        private void relaxSSLWarning()
        {
            // Both assignments are process-wide. They apply to every HttpWebRequest in the
            // application domain, not only vCloud calls. The callback accepts a certificate only
            // when SslPolicyErrors is None.
            ServicePointManager.ServerCertificateValidationCallback = (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                                        System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
            // Allows TLS 1.0, 1.1 and 1.2 for all later connections in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
        }

        /// <summary>
        /// Does the vCloud external login process
        /// Two request will be sent to the server. 
        /// 1. On the first request is a POST request with username and password as parameter.
        ///    If the status code is HTTP status Ok, then continue with 2
        /// 2. On the second request, the response header for the above request x-vcloud-authorization
        ///    will come . This value has to be sent as a header parameter to the login token validation
        ///    request along with the field "GET". The response status should be HTTP status OK to proceed.
        /// </summary>
        /// <param name="loginReq">Login request that has to be authenticated</param>
        /// <param name="loginResp">Login response. This will be modified and sent back in case of failure</param>
        /// <returns>true if external login is success, false otherwise</returns>
        public bool doExternalLogin(CheckCredentialReq loginReq, CheckCredentialResp loginResp)
        {
            // Error that will be returned if the external login failes
            Error err = new Error();
            // One error object serves every failure path, and it is added to errList exactly once
            // per failed call.
            err.errLogMessage =  "External Login Failed";
            err.errorCode =  1146; // Error code for external login failure
            // These checks come before Trim and before any call to getVersionsUrl, whose Substring
            // cannot handle an empty URL.
            if (String.IsNullOrWhiteSpace(data.externalAuthenticationUrl))
            {
                logger.Error("ExternalAuthentication::doExternalLogin", "External Authentication Url is empty.");
                loginResp.errList.Add(err); 
                return false;
            }
            if (String.IsNullOrWhiteSpace(data.externalTokenvalidationUrl))
            {
                logger.Error("ExternalAuthentication::doExternalLogin", "External Token Validation Url is empty.");
                loginResp.errList.Add(err); 
                return false;
            }
            // remove any starting and trailing spaces in the url.
            this.data.externalAuthenticationUrl = this.data.externalAuthenticationUrl.Trim();
            this.data.externalTokenvalidationUrl = this.data.externalTokenvalidationUrl.Trim();

            try
            {

                // Preparing the message with username and password
                string message = loginReq.username.Trim() + ":" + loginReq.password;

                // The acceptable content type. This has been given by vCloud team
                string acceptVal = "application/*+xml;version=" + getVersion();
                
                relaxSSLWarning();
                
                HttpWebRequest httpPostReq = WebRequest.Create(data.externalAuthenticationUrl) as HttpWebRequest;
                httpPostReq.Method = "POST";
                httpPostReq.Accept = acceptVal;
                httpPostReq.Headers.Add("Authorization", "Basic " + dmConf.encodePass(message));
                // This using has no braces, so it covers the whole following if/else. The response
                // is disposed when that statement ends, including on the return true path.
                using (HttpWebResponse postResp = httpPostReq.GetResponse() as HttpWebResponse)
             
                if (postResp.StatusCode.Equals(HttpStatusCode.OK))
                {
                    // Get the header content 
                    WebHeaderCollection headers = postResp.Headers;
                    String key = "x-vcloud-authorization";  // The value that is expected to be present in the headers
                    String tokenValue = "";

                    // Matching is ordinal and case-sensitive. If the header name repeats, the last
                    // match wins, and only its first value is used.
                    for (int i = 0; i < headers.Count; ++i)
                    {
                        string header = headers.GetKey(i);
                        string[] values = headers.GetValues(header);
                        if (values.Length > 0 && String.Equals(header, key))
                        {
                            tokenValue = values[0];
                            logger.DebugLvl("ExternalAuthentication::doExternalLogin", 2, "The header key [{0}] was found in the response", header);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(tokenValue))
                    {
                        // Additional token validation. Most of the authentication is done in the prevoius phase.
                        HttpWebRequest httpGetReq = WebRequest.Create(data.externalTokenvalidationUrl) as HttpWebRequest;
                        httpGetReq.Method = "GET";
                        httpGetReq.Accept = acceptVal;
                        // The token from the login response is sent back under the same header
                        // name.
                        httpGetReq.Headers.Add(key, tokenValue);
                        using (HttpWebResponse getResp = httpGetReq.GetResponse() as HttpWebResponse)
                      
                        if (getResp.StatusCode.Equals(HttpStatusCode.OK))
                        {
                            //Token authorization successful
                            logger.DebugLvl("ExternalAuthentication::doExternalLogin", 2, "Vcloud external login for user with username [{0}] is successful.", loginReq.username);
                            loginResp.userName = loginReq.username;
                            // aliasName carries the numeric database user id as text.
                            loginResp.aliasName = data.userId.ToString();
                            loginResp.userGUID = data.userGuid;
                            loginResp.ccn = loginReq.ccn;
                            loginResp.smtpAddress = data.email;
                            return true;
                        }
                        else
                        {
                            logger.Error("ExternalAuthentication::doExternalLogin", "Vcloud external token validation for user name [{0}] failed with error [{1} : {2}] ", loginReq.username, getResp.StatusCode, getResp.StatusDescription);
                        }
                    }
                    else
                    {
                        logger.Error("ExternalAuthentication::doExternalLogin", "Vcloud external login for user name [{0}] failed as authorization token received is empty.", loginReq.username);
                    }
                }
                else
                {
                    logger.Error("ExternalAuthentication::doExternalLogin", "Vcloud external login for user name [{0}] failed with error [{1} : {2}] ", loginReq.username, postResp.StatusCode, postResp.StatusDescription);
                }

            }
            catch (Exception ex)
            {
                logger.logException("ExternalAuthentication::doExternalLogin", ex);
                logger.Error("ExternalAuthentication::doExternalLogin", "Vcloud external login failed for user name [{0}]", loginReq.username);
            }
            // Every failure path ends here, including caught exceptions.
            loginResp.errList.Add(err);
            return false;
        }
        
    }
}

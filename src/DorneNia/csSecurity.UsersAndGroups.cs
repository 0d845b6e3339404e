/*
 * Database access methods for users, groups, application keys and storage clients. They are one
 * part of the partial class csSecurity. Most methods build a SqlCommand for a stored procedure or
 * for inline SQL, then hand it to inherited helpers: doSelectCommand, doSelectSet, doCommand,
 * readXMLFromCommand or executeXMLOnSP. Several methods first call GetSPToExecute to resolve which
 * procedure name to run, and they stop early when that lookup fails. Failures are mostly logged
 * and turned into false, null, an empty string or an empty table rather than rethrown, so callers
 * must check the return value instead of catching exceptions.
 */
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static DM2WebLib.Constants;

namespace DM2WebDB.DorneNia
{
    internal sealed partial class csSecurity : csBase
    {
        #region Internal methods
        /// <summary>
        /// Registers or looks up a user GUID through the resolved DM2AddUserGUID procedure. Returns
        /// true whenever the procedure reports error code 0, even if userGUID is left unchanged.
        /// errorStr is written only when the procedure returns a non-zero error code.
        /// </summary>
        internal bool AddUserGUID(string userName, string canonicalName, ref string userGUID, ref string errorStr)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            // Despite its name, this flag is set only in the branch where userName contains no
            // backslash. It later allows the returned GUID to be accepted even when canonicalName
            // is empty.
            bool bIsDomainNamePresent = false;
            string returnString = String.Empty;

            // Null inputs are normalised to empty strings so that the length checks and
            // String.Format below never see null.
            if (string.IsNullOrEmpty(userName))
            {
                userName = string.Empty;
            }

            if (string.IsNullOrEmpty(userGUID))
            {
                userGUID = string.Empty;
            }

            if (string.IsNullOrEmpty(canonicalName))
            {
                canonicalName = string.Empty;
            }

            // A user name is mandatory. Without one, nothing is sent to the database and the
            // caller gets false with errorStr untouched.
            if (userName.Length == 0)
            {
                logger.DebugLvl("csSecurity::AddUserGUID", (int)Enums.DEBUG_LEVEL.VERBOSE
                    ,"UserName is not provided : userName[{0}]", userName);

                return false;
            }

            logger.DebugLvl("csSecurity::AddUserGUID", (int)Enums.DEBUG_LEVEL.VERBOSE
                 , "Received params: userName[{0}], userGUID[{1}], canonicalName : [{2}]"
                 , userName, userGUID, canonicalName);

            DataTable dt = new DataTable();

            String commandName = "";
            try
            {
                //Get corresponding SP to execute according to ServConfig.
                if (!GetSPToExecute("DM2AddUserGUID", "99999999999999999999", ref commandName))
                {
                    return false;
                }
                string xmlstring = string.Empty;
                // The four placeholders are filled in order: GUID, login, domain, canonical name.
                // The login, domain and canonical name pass through EscapeInvalidXMLChar so they
                // stay valid inside the attribute quotes.
                xmlstring = "<DM2ContentIndexing_AddUserGUIReq  userGUID=\"{0}\" userLogin=\"{1}\" domainName=\"{2}\" canonicalName=\"{3}\" />";
                // A name written as "DOMAIN\login" is split on the backslash. For example
                // "CORP\jdoe" gives domainName "CORP" and userLogin "jdoe". Only the first two
                // segments of the split are used.
                if (userName.IndexOf("\\") > -1)
                {
                    string[] splitarray = userName.Split("\\".ToCharArray());
                    xmlstring = String.Format(xmlstring, userGUID, dbBase.EscapeInvalidXMLChar(splitarray[1])
                        , dbBase.EscapeInvalidXMLChar(splitarray[0]), dbBase.EscapeInvalidXMLChar(canonicalName));
                }
                else
                {
                    bIsDomainNamePresent = true;
                    // With no backslash, the whole name becomes the login and the domain attribute
                    // is left empty.
                    xmlstring = String.Format(xmlstring, userGUID, dbBase.EscapeInvalidXMLChar(userName), string.Empty, dbBase.EscapeInvalidXMLChar(canonicalName));
                }

                SqlCommand cmd = new SqlCommand(commandName);
                cmd.CommandType = CommandType.StoredProcedure;

                // The request is issued with a fixed user id of 1, and the XML built above is
                // passed as text.
                cmd.Parameters.AddWithValue("@i_userId", 1);
                cmd.Parameters.AddWithValue("@i_xmlText", xmlstring);

                dt = doSelectCommand(cmd);

                // Success depends on the first returned row. An empty or missing result is treated
                // as a failure.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    int errCode = Convert.ToInt32(dt.Rows[0][Columns_AddUserGUID.errorCode.ToString()]);
                    returnString = Convert.ToString(dt.Rows[0][Columns_AddUserGUID.errorString.ToString()]);
                    if (errCode != 0)
                    {
                        logger.Error("csSecurity::AddUserGUID", String.Format("Failed to execute the command [ {0} ].With errorString : [{1}]"
                            , commandName, returnString));
                        errorStr = returnString;
                        return false;
                    }
                    else if ((!string.IsNullOrEmpty(canonicalName) || bIsDomainNamePresent) && (!string.IsNullOrEmpty(returnString)) &&
                        Utilities.isValidGUID(returnString))
                    {
                        logger.DebugLvl("csSecurity::AddUserGUID", (int)Enums.DEBUG_LEVEL.VERBOSE,
                         "User GUID returned from CS DB :[{0}]", returnString);
                        userGUID = returnString;
                    }
                }
                else
                {
                    logger.Error("csSecurity::AddUserGUID", "Failed to execute the command [" + commandName + "].");
                    return false;
                }
            }
            catch (Exception e)
            {

                logger.Error("csSecurity::AddUserGUID", "Failed to execute the command [" + commandName + "].");
                logger.Error("csSecurity::AddUserGUID", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                logger.DebugLvl("csSecurity::AddUserGUID",
                (int)Enums.DEBUG_LEVEL.HIGH, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (e.InnerException != null)
                {
                    logger.Error("csSecurity::AddUserGUID", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    logger.DebugLvl("csSecurity::AddUserGUID",
                    (int)Enums.DEBUG_LEVEL.HIGH, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs GetBrowseIndexingPath on the given XML request. The exchange format GUID is added
        /// as an extra parameter only when it is not blank. Otherwise a null argument table is
        /// passed.
        /// </summary>
        internal object getBrowseIndexingPath(object input, string exchFormatGuid)
        {
            Hashtable arg = null;
            if (!string.IsNullOrWhiteSpace(exchFormatGuid))
            {
                arg = new Hashtable();
                arg.Add("@i_newExchFormarGuid", exchFormatGuid);
            }
            var result =  this.executeXMLOnSP(input, "GetBrowseIndexingPath", arg);
            return result;
        }
        /// <summary>
        /// Looks up the token and secret stored for an application key. Both out values start as
        /// empty strings. On every early return before the token is read they remain empty, so
        /// callers should use them only when the method returns true.
        /// </summary>
        internal bool getSecretForAppkey(string appKey, out string token, out string secret)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);

            int exportErrorCode = 0;
            token = String.Empty;
            secret = String.Empty;
            int isEnabled = 0;

            try
            {


                SqlCommand cmd = new SqlCommand("AppGetThirdPartyEncryptedKeys");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@i_AppKey", appKey);

                DataTable dt = doSelectCommand(cmd);
                // Exactly one row is required. Zero rows, or more than one, mean the key is
                // unknown or ambiguous, and the method returns false.
                if (dt == null || dt.Rows == null || dt.Rows.Count != 1)
                {
                    return false;
                }
                DataRow row = dt.Rows[0];
                Object val = null;
                // A DBNull or missing errorCode counts as 0, that is, no error.
                val = row["errorCode"];
                if (val != null && !DBNull.Value.Equals(val))
                {
                    exportErrorCode = Convert.ToInt32(val);
                }
                if (exportErrorCode != 0)
                {
                    return false;
                }
                // A DBNull isEnabled counts as 0, so a key whose enabled flag is unset is rejected
                // the same way as a disabled one.
                val = row["isEnabled"];
                if (val != null && !DBNull.Value.Equals(val))
                {
                    isEnabled = Convert.ToInt32(val);
                }
                if (isEnabled == 0)
                {
                    return false;
                }

                // Token and secret are read independently. A DBNull in either column leaves that
                // value as an empty string while still returning true.
                val = row["token"];
                if (val != null && !DBNull.Value.Equals(val))
                {
                    token = Convert.ToString(val);
                }
                val = row["secret"];
                if (val != null && !DBNull.Value.Equals(val))
                {
                    secret = Convert.ToString(val);
                }
            }
            catch (Exception ex)
            {
                logger.logException("getSecretForAppkey", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the parameter table for APPGetFLAAllClients and returns the deserialized result
        /// of executeXMLOnSP.
        /// </summary>
        internal object getAnalyticsGroups(string userGuid, int capability, int analyticsReqType, string clientId, string clientGrpId)
        {
            Hashtable arg = null;
            arg = new Hashtable();           
            // The user GUID is optional and is sent only when it is not blank. The other four
            // parameters are always sent.
            if (!string.IsNullOrWhiteSpace(userGuid))
            {
                arg.Add("@i_userGuid", userGuid);    
            }
            arg.Add("@i_capability", capability);
            arg.Add("@i_analyticsReqType", analyticsReqType);
            // The client and client group ids arrive as strings. Convert.ToInt32 turns null into 0
            // and throws FormatException for non-numeric text, which propagates to the caller
            // because there is no catch here.
            arg.Add("@i_clientId", Convert.ToInt32(clientId));
            arg.Add("@i_clientGrpId", Convert.ToInt32(clientGrpId));
            var result = csBase.executeXMLOnSP("APPGetFLAAllClients", arg);
            return result;
        }

        internal object GetNASClients()
        {
            // NASClients takes no parameters, so a null argument table is passed explicitly. The
            // cast selects the Hashtable overload of executeXMLOnSP.
            var result = csBase.executeXMLOnSP("NASClients", (Hashtable)null);
            return result;
        }

        internal object GetNASClientAggregates(int clientId)
        {
            Hashtable arg = null;
            arg = new Hashtable();
            arg.Add("@clientId", clientId);            
            var result = csBase.executeXMLOnSP("NASClientAggregates", arg);
            return result;
        }

        /// <summary>
        /// Sends a client id together with a list of aggregate ids, serialised as XML, to
        /// NASClientVolumes. For ids [3, 7] the XML string is an AggregateIDs element holding two
        /// AggregateID children with values 3 and 7. An empty list gives a self-closing
        /// AggregateIDs element.
        /// </summary>
        internal object GetNASClientVolumes(int clientId, List<int> aggregateIds)
        {
            var aggregateIdsElementForSql = new XElement[aggregateIds.Count];
            for (int i = 0; i < aggregateIds.Count; i++)
            {
                aggregateIdsElementForSql[i] = new XElement("AggregateID", aggregateIds[i]);
            }
            var aggregates = new XElement("AggregateIDs", aggregateIdsElementForSql);

            Hashtable arg = null;
            arg = new Hashtable();
            arg.Add("@clientId", clientId);
            // The aggregate XML is passed under the @StoragePoolIds parameter name as an indented
            // string produced by XElement.ToString.
            arg.Add("@StoragePoolIds", aggregates.ToString());
            var result = csBase.executeXMLOnSP("NASClientVolumes", arg);
            return result;
        }

        /// <summary>
        /// Wraps each volume id in an ArrayVolumeID element under an ArrayVolumeIDs root and passes
        /// that XML string to NASClientLUNs. Duplicate ids are sent as repeated elements.
        /// </summary>
        internal object GetNASClientLUNs(List<int> volumeIds)
        {
            var volumeIdsElementForSql = new XElement[volumeIds.Count];
            for (int i = 0; i < volumeIds.Count; i++)
            {
                volumeIdsElementForSql[i] = new XElement("ArrayVolumeID", volumeIds[i]);
            }
            var volumes = new XElement("ArrayVolumeIDs", volumeIdsElementForSql);

            Hashtable arg = null;
            arg = new Hashtable();
            arg.Add("@ArrayVolumeIDs", volumes.ToString());
            var result = csBase.executeXMLOnSP("NASClientLUNs", arg);
            return result;
        }

        /// <summary>
        /// Builds the same ArrayVolumeIDs XML as GetNASClientLUNs but sends it to NASClientSnaps.
        /// </summary>
        internal object GetNASClientSnaps(List<int> volumeIds)
        {
            var volumeIdsElementForSql = new XElement[volumeIds.Count];
            for (int i = 0; i < volumeIds.Count; i++)
            {
                volumeIdsElementForSql[i] = new XElement("ArrayVolumeID", volumeIds[i]);
            }
            var volumes = new XElement("ArrayVolumeIDs", volumeIdsElementForSql);

            Hashtable arg = null;
            arg = new Hashtable();
            arg.Add("@ArrayVolumeIDs", volumes.ToString());
            var result = csBase.executeXMLOnSP("NASClientSnaps", arg);
            return result;
        }

        internal object GetMasterUserCredentialForBrowse()
        {
            var result = csBase.executeXMLOnSP("GetMasterUserInfo", (Hashtable)null);
            return result;
        }

        /// <summary>
        /// Rewrites the GUID of every UmUsers row whose GUID equals exUserGuid, using parameterised
        /// inline SQL. The return value is whatever doCommand reports. If no row matches, no row
        /// changes.
        /// </summary>
        internal bool updateUserGuid(string exUserGuid,string newUserGuid)
        {
            var cmd = new SqlCommand("UPDATE UmUsers SET UserGUID = @newUserGuid WHERE UserGUID = @exUserGuid");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@newUserGuid", newUserGuid);
            cmd.Parameters.AddWithValue("@exUserGuid", exUserGuid);

            return doCommand(cmd);
        }

        /// <summary>
        /// Description : Populates DM2ContentIndexingMsg.CvEventUsers from the result(s) of DB Call : sec_GetUserAndGroupSuggestions  
        /// </summary>
        /// <param name="searchText">Search Text</param>
        /// <param name="pageSize">Number of results to be sent in a page.</param>
        /// <param name="getUsersFlag">True : Result will contain Users</param>
        /// <param name="getGroupsFlag">True : Result will contain Groups</param>
        /// <param name="searchOnAlias">True : Search will be on Alias field</param>
        /// <param name="searchOnDisplayName">True : Search will be on Display name field</param>
        /// <param name="searchOnSmtp">True : Search will be on SMTP field</param>
        /// <param name="ignoreSmtpRule">True : Suggestions will include Users/Group withoug SMTP.</param>
        /// <param name="exactMatch">True : Searchtext should match exactly with any of the internal(CS) fields.</param>
        /// <param name="getOrganizationUsersAlso">True : Suggestions will include organizations group and users, requires logged in user. 
        /// It will always put a matching org users on top. Only groups will have org suggested, not the org root.  : ONLY FOR NON-DISCOVERY CASE</param>
        /// <param name="loggedInUser">logged in user id</param>
        /// <param name="blackListDomains">list of domains -  seperated by ','. Users/groups addresses in the dorneniae db not allowed by these domains will be filtered
        /// , surpressing their capability to deliver an email. You could pass */email to remove capability to send any email.</param>
        /// <param name="reqserviceCommcell">True : Restricts returning normal users in service commcell(then it would return only Users corresponding to service commcell users)
        /// else normal result.</param>
        /// <param name="remoteCommcellName">Service commcell name.</param>
        /// <param name="returnDomain">True : Return would include domain name</param>
        /// <param name="domainName">Domain name calling the stored proc.</param>
        /// <returns>Instance of the class DM2ContentIndexingMsg.CvEventUsers </returns>
        internal CvEventUsers getCommCellUserSuggestions(string searchText, int pageSize, bool getUsersFlag = true, bool getGroupsFlag = false, bool searchOnAlias = false,
           bool searchOnDisplayName = true, bool searchOnSmtp = true, bool ignoreSmtpRule = false, bool exactMatch = false, bool getOrganizationUsersAlso = false, int loggedInUser = 1,
           string blackListDomains = "", bool reqserviceCommcell = false, string remoteCommcellName = "", bool returnDomain = false,
           string domainName = "", int requestedProviderType = -1, int getAllTenantGroups = 0)
        {
            CvEventUsers results = new CvEventUsers();

            // A page size of zero or less is replaced with 5, so the procedure always receives a
            // positive page size.
            if (pageSize <= 0)
                pageSize = 5;

            SqlCommand cmd = new SqlCommand("sec_GetUserAndGroupSuggestions");
            cmd.CommandType = CommandType.StoredProcedure;
            // The search pattern is declared explicitly as NVarChar of size 100.
            SqlParameter para1 = new SqlParameter("@i_NamePattern", SqlDbType.NVarChar, 100);
            para1.Value = searchText;
            cmd.Parameters.Add(para1);
            // Boolean options are sent as integers 1 or 0. The one exception is @i_returnDomain,
            // which is passed as a bool and lets SqlClient infer its type.
            SqlParameter para2 = new SqlParameter("@i_GetUsersFlag", getUsersFlag ? 1 : 0);
            cmd.Parameters.Add(para2);
            SqlParameter para3 = new SqlParameter("@i_GetGroupsFlag", getGroupsFlag ? 1 : 0);
            cmd.Parameters.Add(para3);
            SqlParameter para4 = new SqlParameter("@i_PageSize", pageSize);
            cmd.Parameters.Add(para4);
            SqlParameter para5 = new SqlParameter("@i_SearchOnAlias", searchOnAlias ? 1 : 0);
            cmd.Parameters.Add(para5);
            SqlParameter para6 = new SqlParameter("@i_SearchOnDisplayName", searchOnDisplayName ? 1 : 0);
            cmd.Parameters.Add(para6);
            SqlParameter para7 = new SqlParameter("@i_SearchOnSmtp", searchOnSmtp ? 1 : 0);
            cmd.Parameters.Add(para7);
            SqlParameter para8 = new SqlParameter("@i_IgnoreSmtpRule", ignoreSmtpRule ? 1 : 0);
            cmd.Parameters.Add(para8);
            SqlParameter para9 = new SqlParameter("@i_ExactMatch", exactMatch ? 1 : 0);
            cmd.Parameters.Add(para9);
            SqlParameter para10 = new SqlParameter("@i_GetOrganizationUsers", getOrganizationUsersAlso ? 1 : 0);
            cmd.Parameters.Add(para10);
            SqlParameter para11 = new SqlParameter("@i_loggedInUser", loggedInUser);
            cmd.Parameters.Add(para11);
            SqlParameter para12 = new SqlParameter("@i_BlackListedDomains", blackListDomains);
            cmd.Parameters.Add(para12);
            SqlParameter para13 = new SqlParameter("@i_reqserviceCommcell", reqserviceCommcell ? 1 : 0);
            cmd.Parameters.Add(para13);
            SqlParameter para14 = new SqlParameter("@i_serviceCommcellName", remoteCommcellName);
            cmd.Parameters.Add(para14);
            SqlParameter para15 = new SqlParameter("@i_returnDomain", returnDomain);
            cmd.Parameters.Add(para15);

            // The domain name is declared explicitly as NVarChar of size 512.
            SqlParameter para16 = new SqlParameter("@i_domainName", SqlDbType.NVarChar, 512);
            para16.Value = domainName;
            cmd.Parameters.Add(para16);

            // These last two parameters are passed through unchanged. Their defaults are -1 and 0.
            SqlParameter para17 = new SqlParameter("@i_requestedProviderType", requestedProviderType);
            cmd.Parameters.Add(para17);
            SqlParameter paraforSSO = new SqlParameter("@i_getAllTenantGroups", getAllTenantGroups);
            cmd.Parameters.Add(paraforSSO);
            // The procedure returns its result as XML text. If that text is null or empty, the
            // freshly created empty CvEventUsers is returned instead of null.
            string resultXML = readXMLFromCommand(cmd);
            if (!string.IsNullOrEmpty(resultXML))
            {
                results = (CvEventUsers)DM2WebLib.XMLHelper.ReadXml(resultXML, results);
            }
            return results;
        }

        /// <summary>
        /// Sends the whole user list to sec_ValidateUsers through the XML-serialising
        /// executeXMLOnSP overload. If the call returns nothing, or something that is not a
        /// CvEventUsers, the same input instance is handed back unchanged.
        /// </summary>
        internal CvEventUsers validateUsers(CvEventUsers inputList)
        {
            CvEventUsers result = inputList;
            var resultData = executeXMLOnSP(nameof(DM2ContentIndexingMsg), dbBase.GetXmlAssembly(), "sec_ValidateUsers", inputList, null, false);

            if (resultData != null && resultData is CvEventUsers)
            {
                result = (CvEventUsers)resultData;
            }
            return result;
        }

        /// <summary>
        /// Uses the same pattern as validateUsers but calls sec_FetchGuidsBySmtp. The caller's list
        /// is the fallback when the result is null or of another type.
        /// </summary>
        internal CvEventUsers fetchUserGuidsBySmtp(CvEventUsers inputList)
        {
            CvEventUsers result = inputList;
            var resultData = executeXMLOnSP(nameof(DM2ContentIndexingMsg), dbBase.GetXmlAssembly(), "sec_FetchGuidsBySmtp", inputList, null, false);

            if (resultData != null && resultData is CvEventUsers)
            {
                result = (CvEventUsers)resultData;
            }
            return result;
        }
        /// <summary>
        /// Splits a comma-separated GUID list with dbo.SplitString and joins it to UMUsers. Only
        /// enabled users are kept, returned as UserName and UserGUID columns. GUIDs with no enabled
        /// match are dropped silently.
        /// </summary>
        internal DataTable filterActiveUsers(string userGuidList)
        {           
            SqlCommand cmd = new SqlCommand("SELECT B.Login as UserName, B.UserGUID As UserGUID FROM dbo.SplitString(@UserGUIDList, ',') A JOIN UMUsers B WITH(NOLOCK) ON A.Data = B.UserGuid WHERE B.enabled = 1");
          

            cmd.CommandType = CommandType.Text;

            SqlParameter para = new SqlParameter();
            para.ParameterName = "@UserGUIDList";
            para.Size = -1; // For NVARCHAR(MAX)
            para.SqlDbType = SqlDbType.NVarChar;
            // A null list becomes an empty string, so the query runs and simply matches nothing.
            para.Value = userGuidList ?? string.Empty;
            cmd.Parameters.Add(para);

            return doSelectCommand(cmd);
        }
        /// <summary>
        /// Returns the numeric application type ids allowed for admin delete, as a comma-separated
        /// string. The allowed type names are read from a global parameter, and each name is mapped
        /// to its APP_iDAType type.
        /// </summary>
        internal string GetAllowedAppTypesForAdminDelete()
        {
            string value = string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("declare @appTypeNames nvarchar(max);");
            sb.AppendLine("declare @appTypes nvarchar(max);");
            sb.AppendLine("select @appTypeNames = value from GxGlobalParam WITH(NOLOCK) where name = @settingName;");
            // CR/LF pairs in the setting value are replaced by commas, so the stored list may be
            // separated by newlines, commas or a mix of the two before SplitString runs.
            sb.AppendLine("select @appTypeNames = Replace(@appTypeNames, char(13)+char(10), ',')");
            // When the setting is missing or empty, no SELECT result is produced. The table is
            // then null or empty, and the method returns an empty string.
            sb.AppendLine("if ISNULL(@appTypeNames, '') <> ''");
            sb.AppendLine("BEGIN");
            sb.AppendLine("select type from APP_iDAType A WITH(NOLOCK) JOIN dbo.SplitString(@appTypeNames, ',') B on A.name = B.Data");
            sb.AppendLine("END");

            string AllowedAppTypesForAdminDeletesqlQry = sb.ToString();

            SqlCommand AllowedAppTypesForAdminDeletecmd = new SqlCommand(AllowedAppTypesForAdminDeletesqlQry);
            AllowedAppTypesForAdminDeletecmd.CommandText = AllowedAppTypesForAdminDeletesqlQry;
            AllowedAppTypesForAdminDeletecmd.Parameters.AddWithValue("@settingName", DM2WebLib.Constants.ADMIN_DELETE_ALLOWABLE_APPTYPES);
            DataTable dt = doSelectCommand(AllowedAppTypesForAdminDeletecmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                string[] values = new string[dt.Rows.Count];
                // The first column of each row is joined with commas. For example, rows 33 and 45
                // yield "33,45".
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    values[i] = dt.Rows[i][0].ToString();
                }
                value = string.Join(",", values);
            }
            return value;
        }
        internal object getDiscoveryComplianceUsersAndGroups(object userAndGroupsReq)
        {            
            // Passes the request object straight to sec_getSecureComplianceUsersAndGroupsList and
            // returns its deserialized result.
            var result = this.executeXMLOnSP(userAndGroupsReq, "sec_getSecureComplianceUsersAndGroupsList");
            return result;
        }

        /// <summary>
        /// Description : DM2WebDB.DorneNia.Security. Get the Groups of user list by putting it in a DataSet
        /// </summary>
        /// <param name="userGuid"></param>
        /// <returns></returns>

        internal DataSet getGroupsForUser(string userGuid)
        {
            LogUtil.getLogger(appName).DebugLvl("csSecurity::getGroupsForUser", (int)Enums.DEBUG_LEVEL.VERY_HIGH,
                        "User Guid given:{0}", userGuid);

            SqlCommand cmd = new SqlCommand("DCGetCommCellGroups");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userGuid", userGuid);

            // doSelectSet returns a DataSet rather than a single table, so every result set
            // produced by DCGetCommCellGroups reaches the caller.
            return this.doSelectSet(cmd);
        }
        /// <summary>
        /// Returns the local user groups of a user, identified by numeric id, as a single table
        /// from sec_getLocalUserGroupsOfUser.
        /// </summary>
        internal DataTable getLocalGroupsForUser(int userId)
        {
            SqlCommand cmd = new SqlCommand("sec_getLocalUserGroupsOfUser");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Sends the request XML to AppSharingGetIdsFromUserAndGroupNames and returns the
        /// o_xmlString column of the first row. The result is an empty string when no row comes
        /// back.
        /// </summary>
        internal string PopulateIdsFromUserAndGroupNames(string xmlReq)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            DataTable resultDt = null;
            string result = string.Empty;
            logger.DebugLvl("csSecurity::PopulateIdsFromUserAndGroupNames", (int)Enums.DEBUG_LEVEL.VERBOSE,
            "Request xml: [{0}]", xmlReq);

            SqlCommand cmd = new SqlCommand("AppSharingGetIdsFromUserAndGroupNames");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_xmlString", xmlReq);
            resultDt = doSelectCommand(cmd);
            if (resultDt != null && resultDt.Rows.Count > 0)
            {
                result = resultDt.Rows[0]["o_xmlString"].ToString();
            }

            logger.DebugLvl("csSecurity::PopulateIdsFromUserAndGroupNames", (int)Enums.DEBUG_LEVEL.VERBOSE,
            "Response xml: [{0}]",result);
            return result;
        }

        /// <summary>
        /// Runs the resolved sec_updateUserCredentials procedure, passing force as 1 or 0. Returns
        /// true only when the name lookup succeeds and doCommand reports success. Lookup failure
        /// and exceptions both produce false.
        /// </summary>
        internal bool updateUserCredential(int userId, bool force)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            bool bIsSuccess = false;
            try
            {
                logger.DebugLvl("csSecurity::updateUserCredential", (int)Enums.DEBUG_LEVEL.VERY_HIGH, "Param: userId : [{0}],force : [{1}]", userId, force);
                string resStoreProc = "";

                //Get corresponding SP to execute according to ServConfig.
                if (GetSPToExecute("sec_updateUserCredentials", "99999999999999999999", ref resStoreProc))
                {
                    SqlCommand cmd = new SqlCommand(resStoreProc);
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@userId", userId);
                    cmd.Parameters.AddWithValue("@force", force ? 1 : 0);

                    if (doCommand(cmd))
                        bIsSuccess = true;
                }
                else
                {
                    logger.DebugLvl("csSecurity::updateUserCredential", (int)Enums.DEBUG_LEVEL.NORMAL, "sec_updateUserCredentials is not executed");
                }
            }
            catch (Exception e)
            {
                logger.logException("csSecurity::updateUserCredential", e);
            }

            return bIsSuccess;
        }
        /// <summary>
        /// Returns the old canonical names linked to a new one, as reported by
        /// DM2GetOldCanonicalNames. The result is null when the input is null, empty or whitespace,
        /// and also when the call throws.
        /// </summary>
        internal DataTable GetOldCanonicalNames(string newCanonicalName)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            DataTable dt = null;

            if (string.IsNullOrEmpty(newCanonicalName) || newCanonicalName.Trim().Length == 0)
            {
                logger.DebugLvl("csSecurity::newCanonicalName", (int)Enums.DEBUG_LEVEL.NORMAL, "The input canonical name is empty.");
            }
            else
            {
                string cmdName = string.Empty;
                try
                {


                    SqlCommand cmd = new SqlCommand("DM2GetOldCanonicalNames");
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@i_newCanonicalName", newCanonicalName);

                    dt = doSelectCommand(cmd);
                }
                catch (Exception e)
                {
                    LogCommandError(cmdName, e, logger, "csSecurity::newCanonicalName");
                }
            }

            return dt;
        }

        /// <summary>
        /// Checks a user through the resolved DM2ValidateDDSUSer procedure and returns the first
        /// column of its single result row as a string. An empty string is returned for invalid
        /// input, a failed lookup, any row count other than one, or an exception.
        /// </summary>
        internal string ValidateDDSUser(string userName, string domainName, string inputCanonicalName)
        {
            string retVal = string.Empty;
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
         
            try
            {

                logger.DebugLvl("csSecurity::ValidateDDSUser", (int)Enums.DEBUG_LEVEL.VERBOSE,
                   "Received params: userName: [{0}],domanName:[{1}], newCanonicalName[{2}]", userName, domainName, inputCanonicalName);

                // A canonical name that is not blank and a non-empty user name are both required.
                // The domain is optional.
                if (string.IsNullOrEmpty(inputCanonicalName) || inputCanonicalName.Trim().Length == 0
                    || string.IsNullOrEmpty(userName))
                {
                    logger.DebugLvl("csSecurity::ValidateDDSUser", (int)Enums.DEBUG_LEVEL.NORMAL, "Invalid input .");
                }
                else
                {
                    // A null domain is sent as an empty string rather than as a missing parameter.
                    if (string.IsNullOrEmpty(domainName))
                        domainName = string.Empty;

                    // The procedure name is pre-filled and passed by reference, so GetSPToExecute
                    // can replace it with the name to run.
                    string resStoreProc = "DM2ValidateDDSUSer";

                    //Get corresponding SP to execute according to ServConfig.
                    if (GetSPToExecute("DM2ValidateDDSUSer", "99999999999999999999", ref resStoreProc))
                    {
                        SqlCommand cmd = new SqlCommand(resStoreProc);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@i_userName", userName);
                        cmd.Parameters.AddWithValue("@i_domainName", domainName);
                        cmd.Parameters.AddWithValue("@i_canonicalName", inputCanonicalName);

                        DataTable dt = doSelectCommand(cmd);
                        if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                        {
                            retVal = System.Convert.ToString(dt.Rows[0][0]);
                            logger.DebugLvl("csSecurity::ValidateDDSUser", (int)Enums.DEBUG_LEVEL.VERBOSE,
                   "Output: {0}", retVal);
                        }
                        else
                        {
                            logger.DebugLvl("csSecurity::ValidateDDSUser", (int)Enums.DEBUG_LEVEL.NORMAL, "Sp returnd 0 rows");
                        }
                    }
                    else
                    {
                        logger.DebugLvl("csSecurity::ValidateDDSUser", (int)Enums.DEBUG_LEVEL.NORMAL, "Sp DM2ValidateDDSUSer doesnt exists in the DB");
                    }
                }
            }

            catch (Exception ex)
            {
                logger.logException("csSecurity::ValidateDDSUser", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns client contents for browsing from the resolved DM2GetCVBrowseClients procedure.
        /// The table starts out empty, so a failed name lookup or an exception before assignment
        /// gives the caller an empty table instead of null.
        /// </summary>
        internal DataTable getBrowseClientsContents(string userGuid, int fromTime, int toTime, int clientId, int serviceType, string mailBoxOrNFS, int mode)
        {
            DataTable dt = new DataTable();
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            try
            {
                logger.DebugLvl("csSecurity::getBrowseClientsContents", (int)Enums.DEBUG_LEVEL.HIGH, string.Format("Input --> userGuid : [{0}], fromTime : [{1}], toTime : [{2}]\r\n                                                          clientId : [{3}, serviceType : [{4}], mailBoxorNFS : [{5}],mode = [{6}]", userGuid, fromTime, toTime, clientId,serviceType,mailBoxOrNFS, mode));

                string resStoreProc = string.Empty;

                if (!GetSPToExecute("DM2GetCVBrowseClients", "99999999999999999999", ref resStoreProc))
                {
                    logger.DebugLvl("csSecurity::getBrowseClientsContents", (int)Enums.DEBUG_LEVEL.HIGH, "DM2GetCVBrowseClients doesnt exists");
                    return dt;
                }
                SqlCommand cmd = new SqlCommand(resStoreProc);
                cmd.CommandType = CommandType.StoredProcedure;

                // All seven inputs are forwarded unchanged. Range checks on the times or mode, if
                // any, happen inside the procedure.
                cmd.Parameters.AddWithValue("@i_UserGuid", userGuid);
                cmd.Parameters.AddWithValue("@i_FromTime", fromTime);
                cmd.Parameters.AddWithValue("@i_ToTime", toTime);
                cmd.Parameters.AddWithValue("@i_ClientId", clientId);
                cmd.Parameters.AddWithValue("@i_Mode", mode);
                cmd.Parameters.AddWithValue("@i_ServiceType", serviceType);
                cmd.Parameters.AddWithValue("@i_mailBoxOrNFS", mailBoxOrNFS);


                dt = doSelectCommand(cmd); 
            }
            catch (Exception ex)
            {
                logger.logException("csSecurity::getBrowseClientsContents", ex);
            }

            return dt;


        }

        /// <summary>
        /// Description : DM2WebDB.DorneNia.csSecurity Get users from DorneNiae DB
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="offset">Offset</param>
        /// <param name="pageSize">PageSize</param>
        /// <returns></returns>
        internal DataTable GetSuggestion(string name, int offset, int pageSize)
        {
            // The result stays null when DM2GetSMTPAddressSuggestion throws. Callers must check
            // for null as well as for an empty table.
            DataTable dt = null;
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            try
            {
                logger.DebugLvl("csSecurity::GetSuggestion", (int)Enums.DEBUG_LEVEL.VERBOSE, "Received params: name: [{0}], offset: [{1}], pageSize: [{2}]"
                        , name, offset, pageSize);

                SqlCommand cmd = new SqlCommand("DM2GetSMTPAddressSuggestion");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@inputVal", name);
                cmd.Parameters.AddWithValue("@offset", offset);
                cmd.Parameters.AddWithValue("@pageSize", pageSize);

                dt = doSelectCommand(cmd);
               
            }

            catch (Exception ex)
            {
                logger.logException("csSecurity::GetSuggestion", ex);
            }
            return dt;
        }

        /// <summary>
        /// Description : To get user info from DBName
        /// </summary>
        /// <param name="canonicalName"></param>
        /// <returns></returns>
        internal DataTable GetUserInfoFromDNName(string canonicalName)
        {
            DataTable result = null;
            EvDebugDM2Wrapper logger = LogUtil.getLogger(appName);
            try
            {

                // A null, empty or whitespace canonical name returns null at once, without a
                // database call.
                if (string.IsNullOrWhiteSpace(canonicalName))
                {
                    result = null;
                    logger.DebugLvl("csSecurity::GetUserInfoFromDNName", (int)Enums.DEBUG_LEVEL.HIGH, " Input canonical name is empty");
                    return result;
                }

                SqlCommand cmd = new SqlCommand("DM2GetLoginNameFromDNName");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@i_dnName", canonicalName);

                result = doSelectCommand(cmd); 
            }
            catch (Exception ex)
            {
                logger.logException("csSecurity::GetUserInfoFromDNName", ex);
            }

            return result;


        }

        /// <summary>
        /// Resolves a user from whichever identifier is given and fills in the other two through
        /// the ref parameters. Returns true only when exactly one enabled user is found.
        /// </summary>
        internal bool GetUserInfo(ref int userId, ref string userGuid, ref string userName)
        {
            var logger = LogUtil.getLogger(appName);
            var result = false;

            if (string.IsNullOrEmpty(userGuid))
                userGuid = "";
            if (string.IsNullOrEmpty(userName))
                userName = "";
            // Negative ids are clamped to 0, which the branch below treats as no id supplied.
            if (userId < 0)
                userId = 0;

            
            logger.DebugLvl("csClient::GetUserInfo", (int)Enums.DEBUG_LEVEL.VERBOSE, "Received input param: userId : [{0}] userName :[{1}] userGuid :[{2}]", userId, userName, userGuid);

            SqlCommand cmd = null;

            // Only the first matching enabled user is taken. The condition for the WHERE clause is
            // appended below, and the value itself is always bound as a parameter.
            string sqlQuery = "select top 1 id as UserId,userGuid as UserGuid,login as UserName from umusers with (nolock) where enabled = 1 and ";

            // The lookup key is chosen by priority: GUID first, then a positive id, then the login
            // name. For example, with userGuid "" and userId 5, the query filters on id = 5 and
            // the name is ignored.
            if (userGuid.Length > 0)
            {
                cmd = new SqlCommand(string.Format("{0} userGuid = @userGuid", sqlQuery));
                cmd.Parameters.AddWithValue("@userGuid", userGuid);
            }
            else if (userId > 0)
            {
                cmd = new SqlCommand(string.Format("{0} id = @userId", sqlQuery));
                cmd.Parameters.AddWithValue("@userId", userId);
            }
            else if (userName.Length > 0)
            {
                cmd = new SqlCommand(string.Format("{0} login = @userName", sqlQuery));
                cmd.Parameters.AddWithValue("@userName", userName);
            }
            else
                return false;


            try
            {
                DataTable dt = doSelectCommand(cmd);
                // All three refs are overwritten from the row only on success. When no row
                // matches, they keep their normalised input values.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                {
                    userName = Convert.ToString(dt.Rows[0]["UserName"]);
                    userId = System.Convert.ToInt32(dt.Rows[0]["UserId"]);
                    userGuid = Convert.ToString(dt.Rows[0]["UserGuid"]);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                logger.logException("csClient::GetUserInfo", ex);
                result = false;
            }

            return result;

        }
        #endregion 
    }
}

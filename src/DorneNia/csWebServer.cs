/*
 * Runs stored procedures and a few direct queries against the CommServe database on behalf of the
 * web server. Covered areas are license checks, the installed web server list, the help link,
 * shared-folder lookup, client blacklisting, SSO and redirect URLs, linking and unlinking pelvevel
 * ids, router CS settings and user sync. Each method builds either an exec string or a SqlCommand
 * and runs it through the inherited doSafeSelect or doSelectCommand helpers. It then reads the
 * first row by column name or position and hands results back as a return value or through ref
 * parameters. Most methods catch any exception, log it and return false, null or an empty value
 * instead of rethrowing. The only shared state is the inherited key/value storage, which the copy
 * constructor fills from another dbBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using XmlManagedMsg;
using CvEntitiesMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using AppMsg;
using System.Security.Cryptography;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Database accessor for web-server features, built on csBase. Its methods hold no fields of
    /// their own, so they can be called in any order on one instance. Each call opens its own
    /// command through the base helpers.
    /// </summary>
    sealed internal class csWebServer : csBase
    {
        enum Columns
        {
            clientId, name
        }

        /// <summary>
        /// Member names are turned into column names with ToString(). GetBookOnlineURL reads the
        /// IISServer column by that name, so renaming a member changes which result column is
        /// looked up.
        /// </summary>
        enum Columns_GetIISConfig
        {
            IISServer,
            IISAlias,
            docServer,
        }

        internal csWebServer()
        {
        }

        /// <summary>
        /// Builds an instance holding the same keyed data as v. It assigns every key returned by
        /// v.dmKeys() into this object through the inherited indexer.
        /// </summary>
        internal csWebServer(dbBase v)
        {
            var keys = v.dmKeys();
            foreach (var key in keys)
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Returns true when the first column of the first row returned by the looked-up license
        /// procedure is greater than zero. There is no try/catch here, so an exception from the
        /// lookup or the select reaches the caller, unlike HasLicenseForWebSearch.
        /// </summary>
        internal Boolean IsValidComplianceLicense()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Boolean result = false;
            String proc = "";

            // GetSPToExecute fills proc with the procedure text to run. When it reports false, the
            // method returns false without touching the database.
            if (!GetSPToExecute("IsValidLicense", "99999999999999999999", ref proc))
            {
                return result;
            }

            // The arguments are appended directly after the procedure text, so proc must end in a
            // form that accepts this trailing argument list.
            DataTable returnDataTable = csBase.doSafeSelect("exec " + proc + " 0, 141, 1075");
            if (returnDataTable != null && returnDataTable.Rows != null && returnDataTable.Rows.Count > 0)
            {
                // A value of 3 gives true, while 0 or a negative value gives false. With no rows,
                // result keeps its initial false.
                result = Convert.ToInt32(returnDataTable.Rows[0][0]) > 0;

                logger.DebugLvl("csWebServer::IsValidComplianceLicense", (int)CommcellDebugLevels.CommcellHigh, "IsValidComplianceLicense check succeeded, returned [{0}]", (result) ? "yes" : "no");
            }

            returnDataTable = null;
            return result;
        }

        /// <summary>
        /// Same license check as IsValidComplianceLicense but with a different argument list. Here
        /// any exception during the select or the conversion is logged and the method returns false
        /// rather than throwing.
        /// </summary>
        internal Boolean HasLicenseForWebSearch()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Boolean result = false;
            String proc = "";

            if (!GetSPToExecute("IsValidLicense", "99999999999999999999", ref proc))
            {
                return result;
            }

            try
            {
                DataTable returnDataTable = csBase.doSafeSelect("exec " + proc + " 0, 137, 1070");
                if (returnDataTable != null && returnDataTable.Rows != null && returnDataTable.Rows.Count > 0)
                {
                    result = Convert.ToInt32(returnDataTable.Rows[0][0]) > 0;

                    logger.DebugLvl("csWebServer::HasLicenseForWebSearch", (int)CommcellDebugLevels.CommcellHigh, "HasLicenseForWebSearch check succeeded, returned [{0}]", (result) ? "yes" : "no");
                }
                returnDataTable = null;
            }
            catch (Exception e)
            {
                logger.DebugLvl("csWebServer::HasLicenseForWebSearch", (int)CommcellDebugLevels.CommcellHigh, "HasLicenseForWebSearch check failed, Error[{0}]", e.Message);
            }
            

            return result;
        }

        /// <summary>
        /// Returns the rows of the installed web server list procedure. If the procedure lookup
        /// fails, or the select throws, the caller gets the empty DataTable created at the start.
        /// Otherwise it gets whatever doSafeSelect returned.
        /// </summary>
        internal DataTable GetWebServers()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable returnDataTable = new DataTable();
            String proc = "";

            if (!GetSPToExecute("AppGetInstalledWebServerList","99999999999999999999", ref proc))
            {
                return returnDataTable;
            }

            try
            {
                returnDataTable = csBase.doSafeSelect("exec " + proc);
            }
            catch (Exception e)
            {
                logger.DebugLvl("csWebServer::GetWebServers", (int)CommcellDebugLevels.CommcellHigh, "Error[{0}]", e.Message);
            }

            

            return returnDataTable;
        }

        /// <summary>
        /// Returns the help link text, or null when the procedure lookup fails, no row comes back,
        /// or anything throws. Only the first row is used when several are returned.
        /// </summary>
        internal String GetBookOnlineURL()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            String result = null;
            DataTable returnDataTable = new DataTable();
            String proc = "";

            if (!GetSPToExecute("GetOnlineHelpLink", "99999999999999999999", ref proc))
            {
                return result;
            }

            try
            {
                returnDataTable = csBase.doSafeSelect("exec " + proc);
                if (returnDataTable != null && returnDataTable.Rows != null && returnDataTable.Rows.Count >= 1)
                {
                    // The link is read from the column named by Columns_GetIISConfig.IISServer, so
                    // the procedure's result must expose a column with that name.
                    result = Convert.ToString(returnDataTable.Rows[0][csWebServer.Columns_GetIISConfig.IISServer.ToString()]);
                    logger.DebugLvl("csWebServer::GetBookOnlineURL", (int)CommcellDebugLevels.CommcellHigh, "Got bookOnlineURL[{0}]", (result == null) ? "null" : result);
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("csWebServer::GetBookOnlineURL", (int)CommcellDebugLevels.CommcellHigh, "Error[{0}]", e.Message);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Each member name, via ToString(), is used as a parameter name for
        /// AppSharingGetSharedFolderInfo, so the names must match the procedure's parameters. Only
        /// i_shareId is given an @ prefix when added.
        /// </summary>
        enum InputColumns_GetShareFolderInfo
        {
            i_shareId,
            io_sharePath,
            o_shareName,
            o_clientId,
             o_clientName,
             o_appTypeId ,
             o_subclientId ,
             o_userId,
             o_userName,
             o_userGuid ,
             o_status,
             o_ciEnabled,
             o_cloudId,
             o_directory ,
             o_xmlConfig,
             o_sharedBy
        }

        /// <summary>
        /// Looks up a shared folder by shareId. It passes sourcePath in and reads four outputs back
        /// into the caller's ref arguments: path, client id, status and user guid. Returns false if
        /// anything throws, and true otherwise. The other output parameters are declared for the
        /// call but their values are not read here.
        /// </summary>
        internal Boolean GetShareFolderInfo(int shareId, ref String sourcePath, ref Int32 clientId, ref int status, ref String userGuid)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("csQuery::GetShareFolderInfo", (int)CommcellDebugLevels.CommcellHigh, "Received input param: shareId [{0}]", shareId);
            String theSP = "AppSharingGetSharedFolderInfo";

            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand(theSP);
                theCmd.CommandType = CommandType.StoredProcedure;
                theCmd.Parameters.AddWithValue("@" + csWebServer.InputColumns_GetShareFolderInfo.i_shareId.ToString(), shareId);


                // A size of -1 declares nvarchar(max). The caller's sourcePath is sent in, and the
                // procedure's value replaces it afterwards because the direction is InputOutput.
                SqlParameter sharePath = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.io_sharePath.ToString(), SqlDbType.NVarChar, -1);
                sharePath.Value = sourcePath;
                sharePath.Direction = ParameterDirection.InputOutput;
                theCmd.Parameters.Add(sharePath);

                // Output-only parameter. Its Value is available only after the command has
                // executed.
                SqlParameter clientIdParam = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_clientId.ToString(), SqlDbType.Int);
                clientIdParam.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(clientIdParam);

                SqlParameter shareName = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_shareName.ToString(), SqlDbType.NVarChar, -1);
                shareName.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(shareName);

                SqlParameter clientName = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_clientName.ToString(), SqlDbType.NVarChar, -1);
                clientName.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(clientName);

                SqlParameter appTypeId = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_appTypeId.ToString(), SqlDbType.Int);
                appTypeId.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(appTypeId);

                SqlParameter subclientId = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_subclientId.ToString(), SqlDbType.Int);
                subclientId.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(subclientId);

                SqlParameter userId = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_userId.ToString(), SqlDbType.Int);
                userId.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(userId);

                SqlParameter userName = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_userName.ToString(), SqlDbType.NVarChar, -1);
                userName.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(userName);

                SqlParameter userGuidP = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_userGuid.ToString(), SqlDbType.NVarChar, -1);
                userGuidP.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(userGuidP);

                SqlParameter statusP = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_status.ToString(), SqlDbType.Int);
                statusP.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(statusP);

                SqlParameter ciEnabled = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_ciEnabled.ToString(), SqlDbType.Int);
                ciEnabled.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(ciEnabled);

                SqlParameter cloudId = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_cloudId.ToString(), SqlDbType.Int);
                cloudId.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(cloudId);

                SqlParameter directory = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_directory.ToString(), SqlDbType.Int);
                directory.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(directory);

                SqlParameter xmlConfig = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_xmlConfig.ToString(), SqlDbType.Xml);
                xmlConfig.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(xmlConfig);

                SqlParameter sharedBy = new SqlParameter(csWebServer.InputColumns_GetShareFolderInfo.o_sharedBy.ToString(), SqlDbType.Int);
                sharedBy.Direction = ParameterDirection.Output;
                theCmd.Parameters.Add(sharedBy);

                
                // Running the command populates the Value of every output parameter. The returned
                // table is not used; the method's results come only from the parameters read
                // below.
                result = doSelectCommand(theCmd);

                
                // The ref arguments are updated in this order: path, client id, status, then guid.
                // If a later conversion throws, for example a cast of a database NULL to Int32,
                // the earlier ones are already overwritten and the method then returns false.
                if (sharePath != null)
                    sourcePath = sharePath.Value.ToString();

                if (clientIdParam != null)
                    clientId = (Int32)clientIdParam.Value;

                if (statusP != null)
                    status = (int)statusP.Value;

                if (userGuidP != null)
                    userGuid = (userGuidP.Value).ToString();

                logger.DebugLvl("csQuery::GetShareFolderInfo", (int)CommcellDebugLevels.CommcellMedium, "sharePath - [{0}], clientId - [{1}], status - [{2}], userGuid - [{3}]", sourcePath, clientId, status, userGuid);
            }
            catch (Exception e)
            {
                logger.DebugLvl("csQuery::GetShareFolderInfo", (int)CommcellDebugLevels.CommcellHigh, "GetShareFolderInfo failed, shareId[{0}]", shareId);
                logger.DebugLvl("csQuery::GetShareFolderInfo", (int)CommcellDebugLevels.CommcellNone, "Exception: {0}", e.ToString());
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// Sends one XML request to AppSyncBlackList asking it to apply operation to the given
        /// client ids for one subclient. The return value only tells whether an exception occurred.
        /// A nonzero errorCode in the decoded response is logged but still returns true.
        /// </summary>
        internal Boolean blackListEdgeDriveClients(
            int subclientId,
            List<int> clientIdList,
            BlackListOperation operation)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            String theSP = "AppSyncBlackList";

            String stringXML = String.Empty;

            BacklistClientsRequest request = new BacklistClientsRequest();
            BacklistClientsResponse response = new BacklistClientsResponse();

            request.operation = operation;
            request.subclient = new SubClientEntity();
            request.subclient.subclientId = subclientId;
            request.clients = new List<ClientEntity>();
            
            // One ClientEntity is added per id, in list order. Duplicate ids produce duplicate
            // entries, and an empty list sends a request with no clients.
            foreach (int clientId in clientIdList)
            {
                ClientEntity client = new ClientEntity();
                client.clientId = clientId;
                request.clients.Add(client);
            }

            // Encoding happens outside the try block, so an exception here propagates to the
            // caller instead of returning false.
            stringXML = XMLEncoder.encode(request);

            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand(theSP);
                theCmd.CommandType = CommandType.StoredProcedure;

                SqlParameter inputXMLString = new SqlParameter("i_xmlString", SqlDbType.NVarChar, -1);
                inputXMLString.Value = stringXML;
                inputXMLString.Direction = ParameterDirection.Input;
                theCmd.Parameters.Add(inputXMLString);

                logger.DebugLvl("csQuery::blackListEdgeDriveClients", (int)CommcellDebugLevels.CommcellHigh, "Calling {0} with value [{1}].", theSP, stringXML);
                result = doSelectCommand(theCmd);

                // The procedure's reply is read from the o_xmlString column only when exactly one
                // row comes back.
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    stringXML = Convert.ToString(result.Rows[0]["o_xmlString"]);
                    logger.DebugLvl("csQuery::blackListEdgeDriveClients", (int)CommcellDebugLevels.CommcellHigh, "Response from {0} is [{1}].", theSP, stringXML);
                }

                logger.DebugLvl("csQuery::blackListEdgeDriveClients", (int)CommcellDebugLevels.CommcellNone, "Blacklisting edge drive client(s) for subclientId [{0}] clientList [{1}].", subclientId, clientIdList.ToString());
                XMLDecoder.ReadXml(stringXML, response);
                // A missing status object is treated the same as errorCode 0, and is logged as
                // success.
                if (response.status != null && response.status.errorCode != 0)
                {
                    logger.DebugLvl("csQuery::blackListEdgeDriveClients", (int)CommcellDebugLevels.CommcellNone, "Failed to blacklisted edge drive client(s) for subclientId [{0}] clientList [{1}]. Proc returned error [{2} - {3}]", subclientId, clientIdList.ToString(), response.status.errorCode, response.status.errorMessage);
                }
                else
                {
                    logger.DebugLvl("csQuery::blackListEdgeDriveClients", (int)CommcellDebugLevels.CommcellNone, "Blacklisted edge drive client(s) for subclientId [{0}] clientList [{1}].", subclientId, clientIdList.ToString());
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("csQuery::blackListEdgeDriveClients", (int)CommcellDebugLevels.CommcellHigh, "{0} failed.", theSP);
                logger.logException("csQuery::blackListEdgeDriveClients", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fetches the SSO console URL data for a client from CVAccounts_ssoUrlforClient into
        /// urllist. True means no exception was thrown. urllist changes only when exactly one row
        /// is returned; otherwise it keeps the caller's value.
        /// </summary>
        internal bool cvAccountsSSOconsoleUrl(ref string urllist, string client)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("cvAccountsSSOconsoleUrl", (int)CommcellDebugLevels.CommcellHigh, "Received params: client[{0}]", client);

            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("CVAccounts_ssoUrlforClient");
                theCmd.CommandType = CommandType.StoredProcedure;
                theCmd.Parameters.AddWithValue("@client", client);
                result = doSelectCommand(theCmd, false);
                // The value is read from the out_xml column by name.
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    urllist = Convert.ToString(result.Rows[0]["out_xml"]);
                    logger.DebugLvl("cvAccountsSSOconsoleUrl", (int)CommcellDebugLevels.CommcellHigh, "Response from CVAccounts_ssoUrlforClient Stored proc :: {0}", urllist);
                }
            }
            catch
            {
                logger.DebugLvl("cvAccountsSSOconsoleUrl", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a single integer from MCC_IsRedirectEnabledOnAnyApp into isEnabled. The return
        /// value reports only whether the call threw. isEnabled is left unchanged when the row
        /// count is not one.
        /// </summary>
        internal Boolean GetIsCommcellRedirectEnabled(ref int isEnabled)
        {

            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("GetIsCommcellRedirectEnabled", (int)CommcellDebugLevels.CommcellHigh, "Called");
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_IsRedirectEnabledOnAnyApp");
                theCmd.CommandType = CommandType.StoredProcedure;
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    // Any integer is passed through. The log reports yes only for exactly 1, so a
                    // value of 2 is stored but logged as no.
                    isEnabled = Convert.ToInt32(result.Rows[0][0]);
                    logger.DebugLvl("GetIsCommcellRedirectEnabled", (int)CommcellDebugLevels.CommcellHigh, "GetIsCommcellRedirectEnabled check succeeded, returned [{0}]", (isEnabled==1) ? "yes" : "no");
                }
            }
            catch
            {
                logger.DebugLvl("GetIsCommcellRedirectEnabled", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Passes one web server setting to DM2MigrateWebServerSetting and returns the SettingValue
        /// column of the first result row, or an empty string when no row comes back. There is no
        /// try/catch, so database errors propagate to the caller.
        /// </summary>
        internal String MigrateWebServerSetting(int clientid, String setting, String value,  String section, String type)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            SqlCommand theCmd = new SqlCommand("DM2MigrateWebServerSetting");
            theCmd.CommandType = CommandType.StoredProcedure;
            theCmd.Parameters.AddWithValue("@i_SettingName", setting);
            theCmd.Parameters.AddWithValue("@i_ClientId", clientid);
            theCmd.Parameters.AddWithValue("@i_SettingValue", value);
            theCmd.Parameters.AddWithValue("@i_SettingType", type);
            theCmd.Parameters.AddWithValue("@i_RelativePath", section);
            
            DataTable resultTable = doSelectCommand(theCmd);

            // The OperationMessage is written through logger.Error for every returned row set,
            // whatever the message says. Rows after the first are ignored.
            if (resultTable != null && resultTable.Rows.Count > 0)
            {
                String settingValue = Convert.ToString(resultTable.Rows[0]["SettingValue"]);
                String message = Convert.ToString(resultTable.Rows[0]["OperationMessage"]);
                logger.Error("csWebServer:MigrateWebServerSetting", "Setting [" + setting + "] status: [" + message + "]");
                return settingValue;
                
            }

            return String.Empty;
        }

        /// <summary>
        /// Calls MCC_HandleRedirectsForUser for userName and protocol and puts the first column of
        /// the single result row into urllist. It returns false only on an exception.
        /// </summary>
        internal Boolean GetRedirectListforUser(ref string urllist, string userName, int protocol, string webconsoleURL)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("GetRedirectListforUser", (int)CommcellDebugLevels.CommcellHigh, "Called with{0}", userName);
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_HandleRedirectsForUser");
                theCmd.CommandType = CommandType.StoredProcedure;
                theCmd.Parameters.AddWithValue("@USER", userName);
                theCmd.Parameters.AddWithValue("@PROTOCOL", protocol);
                // AppType and isWebRequest are fixed values for this call and are not taken from
                // the caller.
                theCmd.Parameters.AddWithValue("@AppType", 0);
                theCmd.Parameters.AddWithValue("@webconsoleURL", webconsoleURL);
                theCmd.Parameters.AddWithValue("@isWebRequest", 1);

                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    urllist = Convert.ToString(result.Rows[0][0]);
                    logger.DebugLvl("GetRedirectListforUser", (int)CommcellDebugLevels.CommcellHigh, "list returned [{0}]", urllist);
                }
            }
            catch
            {
                logger.DebugLvl("GetRedirectListforUser", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls MCC_LinkPelvevelIdInCloud with the given id, commcell id and user entity. outXML
        /// is set from the first column only when exactly one row is returned. Returns false only
        /// when an exception occurs.
        /// </summary>
        internal Boolean linkPelvevelId (ref string outXML, string pelvevelId, int commcellId, string userEntity)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("linkPelvevelId", (int)CommcellDebugLevels.CommcellHigh, "Called");
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_LinkPelvevelIdInCloud");
                theCmd.CommandType = CommandType.StoredProcedure;
                theCmd.Parameters.AddWithValue("@pelvevelId ", pelvevelId);
                theCmd.Parameters.AddWithValue("@commcellId ", commcellId);
                theCmd.Parameters.AddWithValue("@userEntity ", userEntity);
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    outXML = Convert.ToString(result.Rows[0][0]);
                    logger.DebugLvl("linkPelvevelId", (int)CommcellDebugLevels.CommcellHigh, "output returned [{0}]", outXML);
                }
            }
            catch
            {
                logger.DebugLvl("linkPelvevelId", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls MCC_UnLinkPelvevelId and, on a single result row, copies its first column into
        /// outXML. Otherwise outXML is left as passed in.
        /// </summary>
        internal Boolean unlinkPelvevelId(ref string outXML, int commcellId, string localuserGUID, string PelvevelIdGUID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("unlinkPelvevelId", (int)CommcellDebugLevels.CommcellHigh, "Called");
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_UnLinkPelvevelId");
                theCmd.CommandType = CommandType.StoredProcedure;
                theCmd.Parameters.AddWithValue("@commcellId ", commcellId);
                theCmd.Parameters.AddWithValue("@pelvevelUserGuid ", PelvevelIdGUID);
                theCmd.Parameters.AddWithValue("@localUserGuid ", localuserGUID);
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    outXML = Convert.ToString(result.Rows[0][0]);
                    logger.DebugLvl("unlinkPelvevelId", (int)CommcellDebugLevels.CommcellHigh, "output returned [{0}]", outXML);
                }
            }
            catch
            {
                logger.DebugLvl("unlinkPelvevelId", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the redirect rules from MCC_FetchRedirectsforRouterCommcell into outXML when
        /// exactly one row comes back. Returns false only on an exception.
        /// </summary>
        internal Boolean fetchRedirectRulesforRouterCS(ref string outXML)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("fetchRedirectRulesforRouterCS", (int)CommcellDebugLevels.CommcellHigh, "Called");
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_FetchRedirectsforRouterCommcell");
                theCmd.CommandType = CommandType.StoredProcedure;
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    outXML = Convert.ToString(result.Rows[0][0]);
                    logger.DebugLvl("fetchRedirectRulesforRouterCS", (int)CommcellDebugLevels.CommcellHigh, "output returned [{0}]", outXML);
                }
            }
            catch
            {
                logger.DebugLvl("fetchRedirectRulesforRouterCS", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern for MCC_ServiceCS_GetUMSpace: the first column of a single result row
        /// becomes outXML.
        /// </summary>
        internal Boolean fetchUMSpacefromServiceCS(ref string outXML)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("fetchUMSpacefromServiceCS", (int)CommcellDebugLevels.CommcellHigh, "Called");
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_ServiceCS_GetUMSpace");
                theCmd.CommandType = CommandType.StoredProcedure;
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    outXML = Convert.ToString(result.Rows[0][0]);
                    logger.DebugLvl("fetchUMSpacefromServiceCS", (int)CommcellDebugLevels.CommcellHigh, "output returned [{0}]", outXML);
                }
            }
            catch
            {
                logger.DebugLvl("fetchUMSpacefromServiceCS", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads two values from one row of MCC_ServiceCS_GetUserCred: column 0 into outXML and
        /// column 1 into commcellGuid. Neither is logged, and both stay unchanged unless exactly
        /// one row is returned.
        /// </summary>
        internal Boolean fetchUserCredsfromServiceCS(ref string outXML, ref String commcellGuid)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("fetchUserCredsfromServiceCS", (int)CommcellDebugLevels.CommcellHigh, "Called");
            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("MCC_ServiceCS_GetUserCred");
                theCmd.CommandType = CommandType.StoredProcedure;
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    outXML = Convert.ToString(result.Rows[0][0]);
                    commcellGuid = Convert.ToString(result.Rows[0][1]);
                }
            }
            catch
            {
                logger.DebugLvl("fetchUserCredsfromServiceCS", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the query yields exactly one row whose longVal equals 1. No row,
        /// several rows, any other value, or an exception all give false.
        /// </summary>
        internal Boolean isConfiguredAsRouterCS()
        {
            Boolean isConfigured = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                // This is a parameterized text query, not a stored procedure, so CommandType stays
                // at its Text default. WITH(NOLOCK) reads without taking shared locks, so the
                // value may come from uncommitted data.
                SqlCommand theCmd = new SqlCommand("SELECT longVal from APP_ComponentProp WITH(NOLOCK) where componentType = @componentType and propertyTypeId = @propertyTypeId  and componentId = @componentId");
                theCmd.Parameters.AddWithValue("@componentType", RouterCSConstants.CV_COMPONENT_ROUTERCOMMCELL_CS_TYPE);
                theCmd.Parameters.AddWithValue("@propertyTypeId", RouterCSConstants.CV_COMPONENT_ROUTERCS);
                theCmd.Parameters.AddWithValue("@componentId", 2);
                DataTable result = doSelectCommand(theCmd);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    // For example, longVal 1 gives true, while 0 or 2 leaves isConfigured false.
                    if (Convert.ToInt32(result.Rows[0][0]) == 1)
                    {
                        isConfigured = true;
                    }
                    
                }
            }
            catch
            {
                logger.DebugLvl("isConfiguredAsRouterCS", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return isConfigured;
            }

            return isConfigured;
        }

        /// <summary>
        /// outXML serves as both input and output. Its incoming value is sent as the users XML, and
        /// it is replaced by the first column of the single result row. The operation defaults to
        /// LIST_TYPE_UPDATE. Returns false only on an exception.
        /// </summary>
        internal Boolean syncUsersonRouterCS(ref string outXML, String commcellGUID, ListOperationType operationType = ListOperationType.LIST_TYPE_UPDATE)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            try
            {
                DataTable result = new DataTable();
                SqlCommand theCmd = new SqlCommand("sec_SyncUsersFromRemoteCommcell");
                theCmd.CommandType = CommandType.StoredProcedure;
                // The caller's XML is read here, before doSelectCommand may overwrite outXML with
                // the procedure's reply.
                theCmd.Parameters.AddWithValue("@i_usersXml ", outXML);
                theCmd.Parameters.AddWithValue("@commcellGUID ", commcellGUID);
                theCmd.Parameters.AddWithValue("@operationType ", operationType);
                result = doSelectCommand(theCmd, false);
                if (result != null && result.Rows != null && result.Rows.Count == 1)
                {
                    outXML = Convert.ToString(result.Rows[0][0]);
                    logger.DebugLvl("syncUseronRouterCS", (int)CommcellDebugLevels.CommcellHigh, "output returned [{0}]", outXML);
                }
            }
            catch
            {
                logger.DebugLvl("syncUseronRouterCS", (int)CommcellDebugLevels.CommcellNone, "Error Occcured");
                return false;
            }

            return true;
        }
    }
}

/*
 * Gives web reports a single entry point for cloud-database and management-server work. Most
 * public methods create a new SPDorneNiaExecutor (or QueryDorneNiaExecutor) for each call and
 * return its result unchanged, so no state is kept between calls. The remaining methods build
 * SqlCommand objects and pass them to one of three internal executors. Each executor opens its own
 * connection, retries a failing command up to five attempts with a growing timeout, and rethrows
 * the last error. The two XML executors concatenate every top-level element the command returns
 * into a caller-supplied string, and the public methods either catch the rethrown exception and
 * log it or let it propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;
using DM2WebDB.WebReports.DBLayer;
using DM2WebLib;
using DM2WebLib.Utils;


namespace DM2WebDB.WebReports
{
    /// <summary>
    /// Holds no instance fields of its own, only a constant, so separate instances behave the same
    /// and each public call stands alone.
    /// </summary>
    public class dmReportHandler : dbBase
    {
        #region Members
        /// <summary>
        /// Fixed client group name that RefreshMetricsCommCellsCG resolves to an id before asking
        /// for a refresh; changing it changes which group is refreshed.
        /// </summary>
        const string MetricsCommCellsCGName = "MetricsCommcells";
        #endregion

        #region constructor
        /// <summary>
        /// Sets up nothing beyond what the parameterless base constructor does.
        /// </summary>
        public dmReportHandler()
            : base()
        {

        }
        #endregion

        /// <summary>
        /// Pushes client group membership to the cloud database. If operation is 2, a DeletedGroup
        /// element is sent instead of a query to the management server. groupName is XML-escaped
        /// before it goes into the attribute.
        /// </summary>
        public void SyncCommCellGroupAssociation(string groupName, int operation, int groupType = 1)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            string outputXML;

            // Any operation value other than 2 takes the query path, so callers using other codes
            // still get the full association XML.
            if (operation != 2)
            {
                SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();
                outputXML = DorneNiaExeObj.RptGetCommCellGroupsXML(groupName, groupType);
            }
            else
            {
                // SecurityElement.Escape replaces &, <, >, quotes and apostrophes, so a name like
                // A&B is sent as A&amp;B and the attribute stays well formed.
                outputXML = string.Format(@"<DeletedGroup GroupName=""{0}"" GroupType=""{1}""/>", System.Security.SecurityElement.Escape(groupName), groupType);
            }

            debug.DebugLvl("dmReportHandler::SyncCommCellGroupAssociation", 5, "RptGetCommCellGroupsXML output [{0}]", outputXML);

            // Whichever XML was built is sent as the single @i_Association argument; there is no
            // try/catch here, so an exception rethrown by the executor after its fifth failed
            // attempt reaches the caller.
            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "UpdateCommCellGroupAssociation";
            command.Parameters.AddWithValue("@i_Association", outputXML);

            // The executor returns true whenever it returns at all, so in practice the failure log
            // below is reached only if that contract changes.
            if (executeCommandInCVCloudDB(command))
            {
                debug.DebugLvl("dmReportHandler::SyncCommCellGroupAssociation", 5, "Sync up done successfully");
            }
            else
            {
                debug.DebugLvl("dmReportHandler::SyncCommCellGroupAssociation", 5, "Sync up failed");
            }
        }

        #region Commcell InfoManagement
        /// <summary>
        /// Returns zero or more WebReport_CommCell elements run together as one string, one per row
        /// the table function yields for this user and commcell scope. For example, two visible
        /// commcells give "&lt;WebReport_CommCell commcellId=.../&gt;&lt;WebReport_CommCell
        /// .../&gt;", and no rows give "".
        /// </summary>
        public string GetCommCellInfo(int userId, int commUniId)
        {
            EvDebugDM2Wrapper debugger = LogUtil.getLogger();
            // Starts empty because the XML executor appends to it rather than overwriting it.
            string retVal = "";

            try
            {
                SqlCommand command = new SqlCommand();

                command.CommandType = CommandType.Text;
                // In FOR XML PATH, column aliases that begin with @ become attributes, so each row
                // yields an element named WebReport_CommCell with attributes commcellId,
                // commcellName, commCellGUID, timeZone and version.
                command.CommandText = @"select CommCellID AS '@commcellId', DisplayName AS '@commcellName',
                                       DorneNiaGUID AS '@commCellGUID', DorneNiaTimeZone AS '@timeZone', DorneNiaVersion AS '@version'
                                from cf_SurveyResultFuncV1(2, @i_commUniId, 1, NULL, NULL, @i_userId, -1)
                                FOR XML PATH('WebReport_CommCell')";
                // Both ids are bound as parameters of the query text rather than spliced into it.
                command.Parameters.AddWithValue("@i_commUniId", commUniId);
                command.Parameters.AddWithValue("@i_userId", userId);

                debugger.DebugLvl("dmReportHandler::GetCommCellInfo", 5, "Requesting to fetch Commcell info commUniId [%d]", commUniId);

                if (!executeCommandInCVCloudDBforxmlReader(command, ref retVal))
                {
                    debugger.DebugLvl("dmReportHandler::GetCommCellInfo", 1, "Failed to receive Commcell info commUniId [%d]", commUniId);
                    // On a false result the caller receives this fixed closing-tag literal instead
                    // of an empty string.
                    retVal = "</ WebReport_CommCell>";
                    return retVal;
                }

                debugger.DebugLvl("dmReportHandler::GetCommCellInfo", 5, "Successfully received Commcell info commUniId [%d]", commUniId);
            }
            catch (Exception e)
            {
                // After an exception the method logs it and returns whatever retVal already holds
                // instead of rethrowing.
                debugger.DebugLvl("dmReportHandler::GetCommCellInfo", 1, "Query to fetch Commcell Info got exeception");
                debugger.logException("dmReportHandler::GetCommCellInfo", e);
            }

            return retVal;
        }

        public void SyncUserSecurity(int userId)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();

            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();
            string outputXML = DorneNiaExeObj.RptGetCommCellUserSecurity(userId);

            // Logged at level 10 instead of 5, so the possibly large security XML appears only at
            // a higher debug level.
            debug.DebugLvl("dmReportHandler::SyncUserSecurity", 10, "RptGetCommCellUserSecurity output [{0}]", outputXML);

            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "ManageMetricsUsers";
            command.Parameters.AddWithValue("@Operation", 1);
            command.Parameters.AddWithValue("@UserId", userId);
            command.Parameters.AddWithValue("@UserProp", outputXML);

            if (executeCommandInCVCloudDB(command))
            {
                debug.DebugLvl("dmReportHandler::SyncUserSecurity", 5, "Sync up done successfully");
            }
            else
            {
                debug.DebugLvl("dmReportHandler::SyncUserSecurity", 5, "Sync up failed");
            }
        }

        /// <summary>
        /// to retrieves a (CommcellLicenseInfo, ServicesLicenseInfo etc.,) given CommcellGuid and 
        /// </summary>
        /// <returns></returns>
        public string GetCustomerLicenseUsage(string ccguid)
        {
            string retVal = "";

            EvDebugDM2Wrapper debugger = LogUtil.getLogger();

            try
            {
                SqlCommand command = new SqlCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "RptGetLicenseServerUpdate";
                command.Parameters.AddWithValue("@i_commcellGUID", ccguid);
                // Size -1 makes the XML parameter unbounded. The returned text is collected from
                // the XmlReader, not from this parameter's Value after execution.
                SqlParameter returnIDParam = new SqlParameter("@response", SqlDbType.Xml, -1);
                returnIDParam.Value = string.Empty;
                returnIDParam.Direction = ParameterDirection.ReturnValue;
                command.Parameters.Add(returnIDParam);

                debugger.DebugLvl("dmReportHandler::GetCustomerLicenseUsage", 5, "Requesting to execute RptGetLicenseServerUpdate now for CommCell [%s]", ccguid);

                if (!executeCommandInCVCloudDBforxmlReader(command, ref retVal))
                {
                    debugger.DebugLvl("dmReportHandler::GetCustomerLicenseUsage", 1, "Failed to receive license usage for CommCell [%s]", ccguid);
                    retVal = "";
                }
                else
                {
                    debugger.DebugLvl("dmReportHandler::GetCustomerLicenseUsage", 5, "Successfully received license usage for CommCell [%s]", ccguid);
                }
            }
            catch (Exception e)
            {
                debugger.DebugLvl("dmReportHandler::GetCustomerLicenseUsage", 1, "LicDB store procedure got exeception");
                debugger.logException("dmReportHandler::GetCustomerLicenseUsage", e);
            }

            // After an exception this still returns normally, with retVal either empty or holding
            // whatever the reader appended before the failure.
            return retVal;
        }

        /// <summary>
        /// Ensures the global parameter holds exactly "1". A missing, empty or any other value,
        /// such as "0" or "true", is overwritten, and a value already equal to "1" causes no write,
        /// so repeated calls are harmless.
        /// </summary>
        public void CheckAndSetMetricsServerKey()
        {
            EvDebugDM2Wrapper debugger = LogUtil.getLogger();
            dmGlobalParam paramLib = new dmGlobalParam();

            string serverKeyVal = (string)paramLib.GetGlobalParam("dorneniaMetricsReportingServerEnabled");

            // The IsNullOrEmpty test is covered by the inequality test, since null or "" never
            // equals "1"; both simply lead to the update.
            if (String.IsNullOrEmpty(serverKeyVal) || serverKeyVal != "1")
            {
                debugger.DebugLvl("dmReportHandler::CheckAndSetMetricsServerKey", 2, "Converting to Full-Fledge Metrics Server.");

                dmGlobalParam.UpdateGlobalParam("dorneniaMetricsReportingServerEnabled", "1", false);
            }
        }
        #endregion

        /// <summary>
        /// Both software store methods pass the request text to the executor unchanged and return
        /// its reply as is.
        /// </summary>
        public string SoftwareStoreAutoUpdateReq(string Req)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.SoftwareStoreAutoUpdateReq(Req);
        }

        public string SoftwareStoreItemReq(string Req)
        {
            SPDorneNiaExecutor ComServExeObj = new SPDorneNiaExecutor();

            return ComServExeObj.SoftwareStoreItemReq(Req);
        }

        #region Tiles Specific
        /// <summary>
        /// This method and the lookups below it are thin pass-throughs. Each builds a new executor,
        /// forwards its arguments, including ref parameters, and returns the executor's value with
        /// no logging or exception handling here.
        /// </summary>
        public string GetTilesInfoFromDorneNiaer(string req, int userId, int localeId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();
            return DorneNiaExeObj.GetTilesInfoFromDorneNiaer(req, userId, localeId);
        }

        public int RptGetUserGroupId(string userGroupName)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetUserGroupId(userGroupName);
        }

        public string RptGetCGProfilefolderGUID(int clientGroupId, ref string customerName)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetCGProfilefolderGUID(clientGroupId, ref customerName);
        }

        public bool SetCommCellClientGroupFlag(int clientGroupId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.SetCommCellClientGroupFlag(clientGroupId);
        }

        public int getUserToExecuteCompanySubGroupingWorkflow()
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.getUserToExecuteCompanySubGroupingWorkflow();
        }

        public int RptGetClientGroupId(string clientGroupName)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetClientGroupId(clientGroupName);
        }

        public uint RptGetRoleId(string roleName)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetRoleId(roleName);
        }

        public int RptGetVirtualClientIdOfCluster(int physicalNodeclientId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetVirtualClientIdOfCluster(physicalNodeclientId);
        }

        public int IsMetricsReportingServer(int clientId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.IsMetricsReportingServer(clientId);
        }

        /// <summary>
        /// Refreshes the smart client group named by MetricsCommCellsCGName for the given user. A
        /// group id of zero or less is treated as not found, and nothing is refreshed.
        /// </summary>
        public void RefreshMetricsCommCellsCG(int userId)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            int clientGroupId = DorneNiaExeObj.RptGetClientGroupId(MetricsCommCellsCGName);
            if (clientGroupId > 0)
            {
                // A non-zero result from the refresh call is logged as a failure and zero as
                // success. Neither outcome is reported to the caller, because the method returns
                // void.
                if (DorneNiaExeObj.RefreshSmartClientGroup(userId, clientGroupId) != 0)
                {
                    debug.DebugLvl("dmReportHandler::RefreshMetricsCommCellsCG", 1, "Failed to refresh MetricsCommCells smart client group");
                }
                else
                {
                    debug.DebugLvl("dmReportHandler::RefreshMetricsCommCellsCG", 5, "Refresh MetricsCommCells smart client group - success");
                }
            }
            else
            {
                debug.DebugLvl("dmReportHandler::RefreshMetricsCommCellsCG", 5, "Refresh MetricsCommCells smart client group - not needed. Group not found.");
            }
        }

        public string RptGetClientGroupName(int clientGroupId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetClientGroupName(clientGroupId);
        }

        public string RptGetClientName(int clientId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetClientName(clientId);
        }

        public int DeleteProfileGroup(int userId, int clientGroupId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.DeleteProfileGroup(userId, clientGroupId);
        }

        public string GetCustomerUserOrGroupInfo(string Req)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetCustomerUserOrGroupInfo(Req);
        }

        /// <summary>
        /// The user name and user GUID come back through the ref parameters; the bool is the
        /// executor's own success flag.
        /// </summary>
        public bool GetAdminCredentials(ref string user, ref string userGUID)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetAdminCredentials(ref user, ref userGUID);
        }

        public int GetCloudId()
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetCloudId();
        }

        public bool GetAnalyticWebServerURL(ref string AnalyticWebServerURL)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetAnalyticWebServerURL(ref AnalyticWebServerURL);
        }

        public int GetReportAnalyticClient()
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetReportAnalyticClient();
        }

        public bool GetWebURL(ref string weburl, int webserverClient)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetWebURL(ref weburl, webserverClient);
        }

        public bool GetExcludedReportInfo(ref string ExcludedReportInfo)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetExcludedReportInfo(ref ExcludedReportInfo);
        }

        /// <summary>
        /// The executor fills all four federation values through ref, so callers must pass
        /// variables that can be overwritten.
        /// </summary>
        public bool GetFederationDetail(int type, ref int FederationId, ref int DatasourceID, ref string DataSourceName, ref string SearchMetadata)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetFederationDetail(type, ref FederationId, ref DatasourceID, ref DataSourceName, ref SearchMetadata);
        }

        public bool isMetricInstalled(int nClientId = 0)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.isMetricInstalled(nClientId);
        }

        /// <summary>
        /// The caller's list is passed by ref, so the executor may replace the list object itself
        /// and not only its contents.
        /// </summary>
        public bool GetReportsWithStatus(int type, int status, ref List<KeyValuePair<int, int>> ReportDSList)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetReportsWithStatus(type, status, ref ReportDSList);
        }

        public bool DeleteReportWithStatus(int nreportId, int type, int status)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.DeleteReportWithStatus(nreportId, type, status);
        }

        public bool UpdateReportsWithStatus(int nreportId, int type, int status)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.UpdateReportsWithStatus(nreportId, type, status);
        }

        public bool GetDataSourceId(string datasourcename, ref int datasourceId, ref int coreId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetDataSourceId(datasourcename, ref datasourceId, ref coreId);
        }

        public bool UpdateCVReportSearch(int reportId, string dataSourceName, int datasourceId, int federationId, int ntype, string handlerName, string metaData, int Flags, int status)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.UpdateCVReportSearch(reportId, dataSourceName, datasourceId, federationId, ntype, handlerName, metaData, Flags, status);
        }

        public bool UpdateFederationIDs(int federationId, int ntype, string ReportList)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.UpdateFederationIDs(federationId, ntype, ReportList);
        }

        public bool AddCVReportSearchRow(int reportId, string dataSourceName, int datasourceId, int federationId, int ntype, string metaData, int Flags, int status)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.AddCVReportSearchRow(reportId, dataSourceName, datasourceId, federationId, ntype, metaData, Flags, status);
        }

        public bool UpdateFederationInfo(int datasourceId, int federationId, int ntype, string metaData)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.UpdateFederationInfo(datasourceId, federationId, ntype, metaData);
        }

        /// <summary>
        /// Reads the named parameter through the executor. This is a separate path from
        /// dmGlobalParam, which CheckAndSetMetricsServerKey uses.
        /// </summary>
        public string RptGetGxGlobalParamValue(string name)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.RptGetGxGlobalParamValue(name);
        }

        /// <summary>
        /// Runs a non-query command against the cloud database. It returns true on success and
        /// otherwise throws the last exception after five failed attempts, so false is never
        /// returned. The caller's command is modified in place: its Connection is set to a
        /// connection that is disposed when the method ends, and its CommandTimeout is left at the
        /// last value used.
        /// </summary>
        internal bool executeCommandInCVCloudDB(SqlCommand cmd)
        {
            EvDebugDM2Wrapper debugger = LogUtil.getLogger();

            int cmdRetryCount = 0;
            // CommandTimeout is in seconds, so the first attempt may run for two minutes.
            int cmdTimeout = 120; //Default timeout
            bool dbExecutionStatus = false;

            /* Create and open conncetion */
            string connectionString = dmConf.GetCloudDBConnectionString();
            // A new connection is opened for every call and disposed by the using block, even when
            // the rethrow leaves early.
            using (SqlConnection cloudDBConn = new SqlConnection(connectionString))
            {
                bool bIncreasedTimeout = false;
                cloudDBConn.Open();
                cmd.Connection = cloudDBConn;

                while (true)
                {
                    // If a failed attempt left the connection closed, it is reopened so the retry
                    // does not fail on a closed connection.
                    if (cloudDBConn.State == ConnectionState.Closed)
                    {
                        cloudDBConn.Open();
                    }

                    cmd.CommandTimeout = cmdTimeout;
                    try
                    {
                        // Any exception counts as a failure, not only timeouts, so constraint or
                        // syntax errors are also retried, with the same growing timeout.
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        cmdRetryCount++;
                        // The counter is incremented before this test, so the command runs at most
                        // five times: the first run plus four retries at 1200, 2400, 3600 and 4800
                        // seconds. The fifth failure goes to the else branch.
                        if (cmdRetryCount < 5)
                        {
                            debugger.DebugLvl("dmReportHandler::executeCommandInCVCloudDB", 3, "Retrying the sql command for [{0}] time.", cmdRetryCount);
                            // Each retry scales the 120s default by the retry count: 1200 after
                            // the first failure, 2400 after the second, 3600 after the third,
                            // 4800 after the fourth.
                            cmdTimeout = 120 * cmdRetryCount * 10;
                            debugger.DebugLvl("dmReportHandler::executeCommandInCVCloudDB", 1, "CommandTime increased to [{0}]sec.", cmdTimeout);
                            if (!bIncreasedTimeout)
                            {
                                bIncreasedTimeout = true;
                            }
                            continue;
                        }
                        else
                        {
                            debugger.DebugLvl("dmReportHandler::executeCommandInCVCloudDB", 3, "Returning failure after retrying the SQL command for 5 times...");
                            cloudDBConn.Close();
                            // Rethrowing sends the error to the caller, which either catches it,
                            // as the getter methods do, or lets it propagate, as the sync methods
                            // do.
                            throw e;
                        }
                    }
                    // Reached only when ExecuteNonQuery completed without throwing, and it is the
                    // only normal exit from the loop.
                    break;
                }
                cloudDBConn.Close();
                // Set only after the loop, so a true result means one attempt succeeded.
                dbExecutionStatus = true;
            }
            return dbExecutionStatus;
        }

        /// <summary>
        /// Works like executeCommandInCVCloudDB, with the same connection handling, retry count and
        /// timeout growth, but reads the command result with ExecuteXmlReader and appends each
        /// top-level element's markup to retVal. The caller's retVal is appended to, never cleared,
        /// which is why each caller starts it as "".
        /// </summary>
        internal bool executeCommandInCVCloudDBforxmlReader(SqlCommand cmd, ref string retVal)
        {
            EvDebugDM2Wrapper debugger = LogUtil.getLogger();

            int cmdRetryCount = 0;
            int cmdTimeout = 120; //Default timeout
            bool dbExecutionStatus = false;

            /* Create and open conncetion */
            string connectionString = dmConf.GetCloudDBConnectionString();
            using (SqlConnection cloudDBConn = new SqlConnection(connectionString))
            {
                bool bIncreasedTimeout = false;
                cloudDBConn.Open();
                cmd.Connection = cloudDBConn;

                while (true)
                {
                    if (cloudDBConn.State == ConnectionState.Closed)
                    {
                        cloudDBConn.Open();
                    }

                    cmd.CommandTimeout = cmdTimeout;
                    try
                    {
                        // ExecuteXmlReader requires the command to return XML, such as a FOR XML
                        // query. The reader is disposed before the next attempt or return.
                        using (XmlReader reader1 = cmd.ExecuteXmlReader())
                        {
                            // Moves to the first node. If the result is empty, EOF is already true
                            // and retVal is left unchanged.
                            reader1.Read();
                            while (!reader1.EOF)
                            {
                                // ReadOuterXml returns the whole element, including children, and
                                // moves past it, so sibling elements are joined with nothing
                                // between them. Any other node type is skipped with Read, which
                                // avoids an endless loop on whitespace or text.
                                if (reader1.NodeType == XmlNodeType.Element)
                                    retVal += reader1.ReadOuterXml();
                                else
                                    reader1.Read();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        cmdRetryCount++;
                        if (cmdRetryCount < 5)
                        {
                            debugger.DebugLvl("dmReportHandler::executeCommandInCVCloudDBforxmlReader", 3, "Retrying the sql command for [{0}] time.", cmdRetryCount);
                            // Same growth as the other executors: 120 becomes 1200, then 2400,
                            // and so on.
                            cmdTimeout = 120 * cmdRetryCount * 10;
                            debugger.DebugLvl("dmReportHandler::executeCommandInCVCloudDBforxmlReader", 1, "CommandTime increased to [{0}]sec.", cmdTimeout);
                            if (!bIncreasedTimeout)
                            {
                                bIncreasedTimeout = true;
                            }
                            continue;
                        }
                        else
                        {
                            debugger.DebugLvl("dmReportHandler::executeCommandInCVCloudDBforxmlReader", 3, "Returning failure after retrying the SQL command for 5 times...");
                            cloudDBConn.Close();
                            throw e;
                        }
                    }
                    // Leaves the retry loop only after the whole reader has been consumed without
                    // an exception.
                    break;
                }
                cloudDBConn.Close();
                dbExecutionStatus = true;
            }
            return dbExecutionStatus;
        }

        /// <summary>
        /// Same read-and-append logic as executeCommandInCVCloudDBforxmlReader, but the connection
        /// string comes from GetLGDBConnectionString, so the command runs against that database
        /// even though the local variable is named cloudDBConn. Its log entries use the label
        /// executeCommandInLicDB.
        /// </summary>
        internal bool executeCommandInLicDBforxmlReader(SqlCommand cmd, ref string retVal)
        {
            EvDebugDM2Wrapper debugger = LogUtil.getLogger();

            int cmdRetryCount = 0;
            int cmdTimeout = 120; //Default timeout
            bool dbExecutionStatus = false;

            /* Create and open conncetion */
            string connectionString = dmConf.GetLGDBConnectionString();
            using (SqlConnection cloudDBConn = new SqlConnection(connectionString))
            {
                bool bIncreasedTimeout = false;
                cloudDBConn.Open();
                cmd.Connection = cloudDBConn;

                while (true)
                {
                    if (cloudDBConn.State == ConnectionState.Closed)
                    {
                        cloudDBConn.Open();
                    }

                    cmd.CommandTimeout = cmdTimeout;
                    try
                    {
                        using (XmlReader reader1 = cmd.ExecuteXmlReader())
                        {
                            // As in the cloud reader, an empty result leaves retVal as passed in,
                            // and each top-level element is appended in document order.
                            reader1.Read();
                            while (!reader1.EOF)
                            {
                                if (reader1.NodeType == XmlNodeType.Element)
                                    retVal += reader1.ReadOuterXml();
                                else
                                    reader1.Read();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        cmdRetryCount++;
                        if (cmdRetryCount < 5)
                        {
                            debugger.DebugLvl("dmReportHandler::executeCommandInLicDB", 3, "Retrying the sql command for [{0}] time.", cmdRetryCount);
                            cmdTimeout = 120 * cmdRetryCount * 10;
                            debugger.DebugLvl("dmReportHandler::executeCommandInLicDB", 1, "CommandTime increased to [{0}]sec.", cmdTimeout);
                            if (!bIncreasedTimeout)
                            {
                                bIncreasedTimeout = true;
                            }
                            continue;
                        }
                        else
                        {
                            debugger.DebugLvl("dmReportHandler::executeCommandInLicDB", 3, "Returning failure after retrying the SQL command for 5 times...");
                            cloudDBConn.Close();
                            throw e;
                        }
                    }
                    break;
                }
                cloudDBConn.Close();
                dbExecutionStatus = true;
            }
            return dbExecutionStatus;
        }

        /// <summary>
        /// Sends the caller's XML request to the GetSKUQuantityInfo procedure through the
        /// license-database executor and returns the concatenated XML result. It returns "" when
        /// the executor reports failure, and after an exception it returns whatever retVal holds.
        /// </summary>
        public string GetSKUQuantityInfo(string reqXml)
        {
            EvDebugDM2Wrapper debugger = LogUtil.getLogger();
            string retVal = "";
            try
            {
                SqlCommand command = new SqlCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "GetSKUQuantityInfo";
                SqlParameter xmlParam = null;
                // Typing the parameter as Xml lets SQL Server parse reqXml as XML, so malformed
                // input fails inside the procedure call, is retried, and is finally caught by the
                // catch below.
                xmlParam = new SqlParameter("@i_xml", SqlDbType.Xml);
                xmlParam.Value = reqXml;
                xmlParam.Direction = ParameterDirection.Input;
                command.Parameters.Add(xmlParam);
                // A return-value parameter of unbounded XML type, set up the same way as in
                // GetCustomerLicenseUsage. The text returned to the caller comes from the reader.
                SqlParameter returnIDParam = new SqlParameter("@response", SqlDbType.Xml, -1);
                returnIDParam.Value = string.Empty;
                returnIDParam.Direction = ParameterDirection.ReturnValue;
                command.Parameters.Add(returnIDParam);

                debugger.DebugLvl("dmReportHandler::GetSKUQuantityInfo", 5, "requesting to execute store procedure now");

                if (this.executeCommandInLicDBforxmlReader(command, ref retVal) != true)
                {
                    debugger.DebugLvl("dmReportHandler::GetSKUQuantityInfo", 1, "LicDB get failed");
                    return "";
                }
                debugger.DebugLvl("dmReportHandler::GetSKUQuantityInfo", 5, "execute store procedure successfully");
            }
            catch (Exception e)
            {
                debugger.DebugLvl("dmReportHandler::GetSKUQuantityInfo", 1, "LicDB store procedure got exeception");
                debugger.logException("dmReportHandler::GetSKUQuantityInfo", e);
            }
            return retVal;
        }
        #endregion
        #region Search
        /// <summary>
        /// With the default false, only the executor's normal data source information is requested;
        /// passing true forwards the flag that asks for failed entries as well.
        /// </summary>
        public string ReportSearchDataSourceInfo(bool bneedFailureaswell = false)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.ReportSearchDataSourceInfo(bneedFailureaswell);
        }

        public string GetReportUserSecurityAssocicationRequest(string userGUID, string Req)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.GetReportUserSecurityAssocicationRequest(userGUID, Req);
        }
        #endregion
        /// <summary>
        /// Returns the executor's permission result for one entity of the given type; the meaning
        /// of the int is defined by the executor.
        /// </summary>
        public int CheckEntityPermission(int userId, int entitytype, int entityId)
        {
            SPDorneNiaExecutor DorneNiaExeObj = new SPDorneNiaExecutor();

            return DorneNiaExeObj.CheckEntityPermission(userId, entitytype, entityId);
        }

        /// <summary>
        /// This method and CheckTaskNameExist use QueryDorneNiaExecutor instead of
        /// SPDorneNiaExecutor, unlike the other lookups in this class.
        /// </summary>
        public int GetTaskOwnerId(int taskId)
        {
            QueryDorneNiaExecutor DorneNiaExeObj = new QueryDorneNiaExecutor();

            return DorneNiaExeObj.GetTaskOwnerId(taskId);
        }

        public bool CheckTaskNameExist(string taskName)
        {
            QueryDorneNiaExecutor DorneNiaExeObj = new QueryDorneNiaExecutor();
            return DorneNiaExeObj.CheckTaskNameExist(taskName);
        }

        /// <summary>
        /// Deletes a task through the wr_DeleteEDiscoveryTask stored procedure, passing userId and
        /// taskId in that order, and maps the result into a GenericResp. Exceptions from the call
        /// do not escape this method; they are turned into a response.
        /// </summary>
        public AppMsg.GenericResp DeleteEDiscoveryTask(int userId, int taskId)
        {
            const string strFN = "dmReportHandler:DeleteEDiscoveryTask";
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            AppMsg.GenericResp objGenericResp = new AppMsg.GenericResp();
            try
            {
                // On success the pre-built response object is replaced by the one the helper
                // builds from the procedure's output.
                objGenericResp = DBLayer.DorneNia.GetMsgObjectFromStoredProc<AppMsg.GenericResp>("wr_DeleteEDiscoveryTask", userId, taskId);
            }
            catch (Exception ex)
            {
                debug.logException(strFN, ex);
                // On any exception the caller receives errorCode 1003 with the exception's
                // message, so callers must check errorCode and cannot rely on catching an
                // exception.
                objGenericResp.errorCode = 1003;
                objGenericResp.errorMessage = ex.Message;
            }

            return objGenericResp;
        }
    }
}

/*
 * Runs SQL Server stored procedures and parameterized text queries for eDiscovery and SEA
 * features, and turns their results into XML strings, scalars or message objects. Each method
 * builds its own SqlCommand, attaches parameters, writes a trace through the shared logger and
 * passes the command to csBase helpers (doSelectCommand, executeScalar, readXMLFromCommand,
 * executeXMLOnSP). The XML methods send request XML in a parameter and read the reply from an
 * output parameter or from readXMLFromCommand. The table-based methods map the first row, the last
 * row or every row into response objects. Some methods catch and log exceptions and return
 * defaults, while others let them reach the caller. Apart from the logger, the methods share no
 * state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml;
using System.Xml.Serialization;
using XmlManagedMsg; 
using TMMsgBaseMsg = XmlManagedMsg; 
using DM2WebLib; 
using System.Linq;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia.sea {
    /// <summary>
    /// csEdiscovery class: SEA Ediscovery data operations
    /// </summary>
    internal class csEdiscovery: csBase
    {
        #region Enums

        /// <summary>
        /// The member names, passed through ToString(), are the column names read from the first
        /// row of the summary result sets. Renaming a member changes the column that is looked up.
        /// getFSOSummary reads the FSO members, getGDPRSummary reads the GDPR and entity members,
        /// and both read LastSyncTime.
        /// </summary>
        private enum ESEdiscoverySummary
        {
            TotalFSOClients, TotalFSODocs, TotalEntitiesCount, TotalFSOFileSize,
            TotalGDPRProjects, TotalGDPRDocs, FSSizeAnalyzedGDPR, LastSyncTime
        };

        /// <summary>
        /// The member names are spliced as table and column identifiers into the SQL text of the
        /// job id queries. Each name must match the database identifier as written, because
        /// ToString() yields exactly the member name.
        /// </summary>
        internal enum JMTableAndColumns
        {
            JMAdminJobInfoTable, JMAdminJobStatsTable, jobId,
            opType, LibraryID
        };


        #endregion 

        #region Private Fields
        /// <summary>
        /// One logger per instance. Methods trace full requests and responses at level 10 and
        /// shorter outcome messages at levels 5, 2 and 1.
        /// </summary>
        private DM2WebLib.EvDebugDM2Wrapper _logger = DM2WebLib.Utils.LogUtil.getLogger();
        #endregion

        #region Internal methods
        /// <summary>
        /// Set Ediscoveryclient properties.
        /// </summary>
        internal string SetEDiscoveryClientProperties(string request) 
        {
            // The request XML goes in through the single @xmlText parameter, and the procedure's
            // reply is read back from that same parameter.
            SqlCommand dbCommand = new SqlCommand("EDiscoverySetClientProperties"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl("csEdiscovery:SetEDiscoveryClientProperties", 10, 
                "Execute EDiscoverySetClientProperties with request: [" + request + "]");

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@xmlText"; sqlpXmlText.Value = request;
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            // InputOutput lets one parameter carry both directions. After execution, Value holds
            // whatever the procedure wrote, so the original request is no longer in it.
            sqlpXmlText.Direction = System.Data.ParameterDirection.InputOutput;
            dbCommand.Parameters.Add(sqlpXmlText);

            // The table returned by doSelectCommand is discarded. Only the output value of the
            // parameter makes up the result.
            csBase.doSelectCommand(dbCommand);
            // A NULL written by the procedure comes back as DBNull, not null. It is mapped to an
            // empty string so callers can test with String.IsNullOrEmpty instead of getting the
            // text of DBNull.
            if (sqlpXmlText.Value == System.DBNull.Value)
            {
                return String.Empty;
            }

            return sqlpXmlText.Value.ToString();
        }
        /// <summary>
        /// Get Global FileSystem Extraction Rules (for a provided level) 
        /// </summary>
        /// <param name="level">List at this level</param>
        /// <param name="getDisabled">Flag to get only the threshold enabled settings </param>
        /// <param name="localeId">localeId</param>
        /// <param name="userId">userId</param>
        /// <returns>Error code, error message and the extraction rules xml</returns>
        internal Tuple<int, string, string> GetEntityExtractionRulesSet(AppMsg.ListPropertyLevels level,
           bool getDisabled, int userId, int localeId) 
        {
            // Returns a tuple of (error code, error message, rules XML), all read from output
            // parameters after the procedure runs.
            string SubComponent = "csEdiscovery:GetEntityExtractionRulesSet";
            SqlCommand dbCommand = new SqlCommand("AppEntityExtractionRulesGet"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, "Execute AppEntityExtractionRulesGet" + 
                " with level: [" + level.ToString() + "], " 
                + String.Format("getDisabled: [{0}], userId: [{1}], localeId: [{2}]", 
                getDisabled, userId, localeId));

            dbCommand.Parameters.AddWithValue("@i_userId", userId);
            dbCommand.Parameters.AddWithValue("@i_localeId", localeId);
            // The enum is sent as its integer value, not its name, so changing the numeric values
            // of ListPropertyLevels changes what the procedure receives.
            dbCommand.Parameters.AddWithValue("@i_propertyLevel", (int)level);
            // The boolean travels as the integer 1 or 0.
            dbCommand.Parameters.AddWithValue("@i_getDisabled", getDisabled ? 1 : 0);

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@o_xmlText";
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            // An output-only parameter needs no initial value. If the procedure never sets it, it
            // reads back as DBNull and becomes an empty string.
            sqlpXmlText.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(sqlpXmlText);

            // The procedure must assign this parameter. Convert.ToInt32 throws
            // InvalidCastException on DBNull and OverflowException on a bigint outside the Int32
            // range, so the code has to fit in an int.
            SqlParameter sqlpErrorcode = new SqlParameter("@o_errCode", System.Data.SqlDbType.BigInt);
            sqlpErrorcode.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(sqlpErrorcode);

            // Built from an empty string, this parameter is inferred as nvarchar; a size of -1
            // makes the output nvarchar(max).
            SqlParameter sqlpErrorMessage = new SqlParameter("@o_errString", string.Empty);
            // Without Size = -1, an output parameter inferred from an empty string would have zero
            // length and could not carry the message back.
            sqlpErrorMessage.Size = -1;
            sqlpErrorMessage.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(sqlpErrorMessage);

            doSelectCommand(dbCommand);

            // Convert.ToString turns DBNull into an empty string, so a NULL message becomes ""
            // rather than throwing.
            string errorMessage = Convert.ToString(sqlpErrorMessage.Value);
            int errorCode = Convert.ToInt32(sqlpErrorcode.Value);
            string returnResult = sqlpXmlText.Value != System.DBNull.Value ? sqlpXmlText.Value.ToString() : string.Empty;

            _logger.DebugLvl(SubComponent, 5, String.Format("Errorcode: [{0}], ErrorMessage: [{1}]", 
                errorCode, errorMessage) + "Response: [" + returnResult + "]");
            // The tuple is filled in the order code, message, XML. Callers read Item1, Item2 and
            // Item3 by position.
            return new Tuple<int, string, string>(errorCode, errorMessage, returnResult);
        }
        /// <summary>
        /// Get the applicable Dataclassification plans.
        /// </summary>
        /// <param name="userId">Locally logged in user</param>
        /// <param name="simPackageId">srm package id</param>
        /// <param name="contentAnalyzerEnabled">Flag to get content analyzed dc plans</param>
        /// <param name="entityPolicyEnabled">Flag to get entity policy enabled plans</param>
        /// <param name="ciPolicyEnabled">Flag to get CI policy enabled plans</param>
        /// <param name="appType">Target application</param>
        /// <returns>List of data classification plans, [APP_EMPlan]</returns>
        internal string GetEligibleDCPlans(int userId, int simPackageId, bool contentAnalyzerEnabled,
            bool entityPolicyEnabled, bool ciPolicyEnabled, ApiMsg.ContentIndexing_Target_App appType)
        {
            // Returns the data classification plans as XML taken from the @o_xmlText output
            // parameter, or an empty string when the procedure leaves it NULL.
            string SubComponent = "csEdiscovery:GetEligibleDCPlans";
            SqlCommand dbCommand = new SqlCommand("AppGetEligibleDCPlans"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            string simPackageIds = String.Empty;
            // For the visualizer and GDPR target apps, the caller's simPackageId is ignored and a
            // fixed list of four package ids is sent instead. For example, APP_GDPR with
            // simPackageId 7 sends "252,1174,263,1156".
            if (appType == ApiMsg.ContentIndexing_Target_App.APP_VISUALIZER ||
                appType == ApiMsg.ContentIndexing_Target_App.APP_GDPR)
            {
                simPackageIds = String.Join(",", new int[] { 252, 1174, 263, 1156 });
            }
            else
            {
                // With a single int argument, String.Join uses its params object[] overload, so
                // the result is just that number as text. For example, simPackageId 7 gives "7".
                simPackageIds = String.Join(",", simPackageId);
            }

            _logger.DebugLvl(SubComponent, 10, "Execute AppGetEligibleDCPlans" + 
                String.Format(" with userId: [{0}], simPackageIds: [{1}], ", userId, simPackageIds) 
                + String.Format("contentAnalyzerEnabled: [{0}], entityPolicyEnabled: [{1}], ciPolicyEnabled: [{2}]",
                contentAnalyzerEnabled, entityPolicyEnabled, ciPolicyEnabled));

            dbCommand.Parameters.AddWithValue("@i_userId", userId);
            // The package ids travel as one comma-separated string, not as a table-valued
            // parameter.
            dbCommand.Parameters.AddWithValue("@i_simPackageIds", simPackageIds);

            // The three filter flags are sent as integers 1 or 0, in the same way as getDisabled
            // in GetEntityExtractionRulesSet.
            dbCommand.Parameters.AddWithValue("@i_contentAnalyzerEnabled", contentAnalyzerEnabled ? 1 : 0);
            dbCommand.Parameters.AddWithValue("@i_entityPolicyEnabled", entityPolicyEnabled ? 1 : 0);
            dbCommand.Parameters.AddWithValue("@i_ciPolicyEnabled", ciPolicyEnabled ? 1 : 0);

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@o_xmlText";
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.Output;
            dbCommand.Parameters.Add(sqlpXmlText);

            // As in the other output-parameter methods, the returned table is ignored and only
            // @o_xmlText is read.
            csBase.doSelectCommand(dbCommand);

            string returnResult = sqlpXmlText.Value != System.DBNull.Value ? sqlpXmlText.Value.ToString() : string.Empty;

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }
        /// <summary>
        /// Get the named server configuration
        /// </summary>
        /// <param name="userId">Locally logged in user</param>
        /// <param name="localeId">clientApp's locale Id</param>
        /// <param name="requestXml">Request xml</param>
        /// <returns>[formatted XML string containing UMDSP]</returns>
        internal string GetNamedServer(int userId, int localeId, string requestXml)
        {
            // Sends the user, locale and request XML to sec_UMDSProviderListReq and returns the
            // XML produced by readXMLFromCommand.
            string SubComponent = "csEdiscovery:GetNamedServer";
            SqlCommand dbCommand = new SqlCommand("sec_UMDSProviderListReq"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, "Execute sec_UMDSProviderListReq" + 
                String.Format(" with userId: [{0}], localeId: [{1}], ", userId, localeId) 
                + "requestXml: [" + requestXml + "]");

            dbCommand.Parameters.AddWithValue("@ownerID", userId);
            dbCommand.Parameters.AddWithValue("@locale_in", localeId);
            // The XML request is added with AddWithValue, so its SQL type is inferred from the
            // .NET string rather than set to Xml as in the other methods.
            dbCommand.Parameters.AddWithValue("@xmlString", requestXml);
            
            string returnResult = readXMLFromCommand(dbCommand);

            // Only whether a response came back is logged, not its content, unlike the methods
            // that log the whole response.
            _logger.DebugLvl(SubComponent, 5, String.Format("Response is valid: [{0}]", !String.IsNullOrEmpty(returnResult)));
            return returnResult;
        }
        /// <summary>
        /// Get clients and their hierarchy.
        /// </summary>
        internal string GetClientHierarchy(string request)
        {
            // Same in-and-out pattern as SetEDiscoveryClientProperties: the hierarchy request goes
            // in through @xmlText and the reply comes back in it.
            SqlCommand dbCommand = new SqlCommand("APPGetClientHierarchy"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl("csEdiscovery:SetClientHierarchy", 10, 
                "Execute APPGetClientHierarchy with request: [" + request + "]");
            
            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@xmlText"; sqlpXmlText.Value = request;
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            // InputOutput, so the value read after execution is the procedure's reply, not the
            // request that was sent.
            sqlpXmlText.Direction = System.Data.ParameterDirection.InputOutput;
            dbCommand.Parameters.Add(sqlpXmlText);

            csBase.doSelectCommand(dbCommand);
            // A NULL reply becomes an empty string.
            if (sqlpXmlText.Value == System.DBNull.Value)
            {
                return String.Empty;
            }

            return sqlpXmlText.Value.ToString();
        }
        /// <summary>
        /// Get entities attached to the client.
        /// </summary>
        internal string GetAssociatedEntities(string request)
        {
            // Same in-and-out pattern, except that the procedure's XML parameter is named
            // @inputxml. The name must match the procedure's declaration exactly.
            SqlCommand dbCommand = new SqlCommand("GetAssociatedEntities"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl("csEdiscovery:GetAssociatedEntities", 10, 
                "Execute GetAssociatedEntities with request: [" + request + "]");

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@inputxml";
            sqlpXmlText.Value = request;
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.InputOutput;
            dbCommand.Parameters.Add(sqlpXmlText);

            csBase.doSelectCommand(dbCommand);
            // A NULL reply becomes an empty string rather than DBNull text.
            if (sqlpXmlText.Value == System.DBNull.Value)
            {
                return String.Empty;
            }

            return sqlpXmlText.Value.ToString();
        }
        /// <summary>
        /// Get the list of instances (the search backup sets)
        /// </summary>
        /// <param name="requestXml">Request xml</param>
        /// <returns>formatted XML string containing backup properties or error string</returns>
        internal string GetAllInstances(string requestXml)
        {
            // Sends request XML as an input-only parameter. The result comes from
            // readXMLFromCommand, not from an output parameter.
            string SubComponent = "csEdiscovery:GetAllInstances";
            SqlCommand dbCommand = new SqlCommand("AppGetInstanceProperties"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, 
                "Execute AppGetInstanceProperties with request: [" + requestXml + "]");

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@xmlText"; 
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Value=requestXml;
            // Input-only here, unlike the InputOutput methods above. The reply is whatever
            // readXMLFromCommand extracts from the command's execution.
            sqlpXmlText.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(sqlpXmlText);

            string returnResult = readXMLFromCommand(dbCommand);

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }

        /// <summary>
        /// Get the list of backup task attached to this instance
        /// </summary>
        /// <param name="requestXml">Request xml</param>
        /// <returns>formatted XML string containing backup properties or error string</returns>
        internal string GetAllBackupsets(string requestXml)
        {
            // Same pattern as GetAllInstances, but the procedure expects the XML in @i_xml.
            string SubComponent = "csEdiscovery:GetAllBackupsets";
            SqlCommand dbCommand = new SqlCommand("APPGetBackupSetProperties"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, 
                "Execute APPGetBackupSetProperties with request: [" + requestXml + "]");

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@i_xml"; 
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Value=requestXml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(sqlpXmlText);

            // The whole response is logged at level 10.
            string returnResult = readXMLFromCommand(dbCommand);

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }

        /// <summary>
        /// Get the iDA list (the agents from where files and folders would be collected)
        /// </summary>
        /// <param name="requestXml">Request xml</param>
        /// <returns>formatted XML string containing idas or error string</returns>
        internal string GetAllAgents(string requestXml)
        {
            // Same pattern again. This procedure names its XML parameter @xmlTxt, and the name
            // must match exactly or the call fails.
            string SubComponent = "csEdiscovery:GetAllAgents";
            SqlCommand dbCommand = new SqlCommand("APPGetIDAProperties"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, 
                "Execute APPGetIDAProperties with request: [" + requestXml + "]");

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@xmlTxt"; 
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Value=requestXml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(sqlpXmlText);

            string returnResult = readXMLFromCommand(dbCommand);

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }

        /// <summary>
        /// Get the email policy config plan association to apps
        /// </summary>
        /// <param name="requestXml">Request xml</param>
        /// <returns>formatted xml response</returns>
        internal string GetEmailPolicyAssociation(string requestXml)
        {
            // Same readXMLFromCommand pattern, with the XML passed as @i_xmlString.
            string SubComponent = "csEdiscovery:GetEmailPolicyAssociation";
            SqlCommand dbCommand = new SqlCommand("AppEmailConfigPolicyAssocGetInfo"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, 
                "Execute AppEmailConfigPolicyAssocGetInfo with request: [" + requestXml + "]");

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@i_xmlString";
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Value=requestXml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(sqlpXmlText);

            string returnResult = readXMLFromCommand(dbCommand);

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }

        /// <summary>
        /// Get all subclients for client.
        /// </summary>
        /// <param name="requestXml">request</param>
        /// <param name="userId">locally logged in userid</param>
        /// <param name="localeId">client app locale</param>
        /// <param name="mode">mode</param>
        /// <returns>result xml</returns>
        internal string GetAllSubclientsForClient(string requestXml, int userId, int localeId, int mode)
        {
            // Adds the user, locale and mode as plain integer parameters before the XML input.
            // mode is passed through unchanged to APPGetSubclientProperties.
            string SubComponent = "csEdiscovery:GetAllSubclientsForClient";
            SqlCommand dbCommand = new SqlCommand("APPGetSubclientProperties"); 
            dbCommand.CommandType = CommandType.StoredProcedure;

            _logger.DebugLvl(SubComponent, 10, 
                "Execute APPGetSubclientProperties with request: [" + requestXml + "]," +
                String.Format(" userId: [{0}], localeId: [{1}], mode: [{2}]", userId, localeId, mode));

            dbCommand.Parameters.AddWithValue("@userId", userId);
            dbCommand.Parameters.AddWithValue("@localeId", localeId);
            dbCommand.Parameters.AddWithValue("@mode", mode);
            
            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@xmlInput"; 
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Value=requestXml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(sqlpXmlText);

            // The XML result of the procedure, as returned by readXMLFromCommand, is handed back
            // and logged.
            string returnResult = readXMLFromCommand(dbCommand);

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }

        /// <summary>
        /// Get the client job result directory.
        /// </summary>
        /// <param name="clientId">client id</param>
        /// <param name="excludeFlagMask">mask to filter client</param>
        /// <returns>job result directory</returns>
        internal string GetClientJobResultDir(int clientId, int excludeFlagMask)
        {
            // Only the parameter names are concatenated into the query text. The id and mask
            // values travel as parameters, not as SQL text.
            string ParamClientId = "@i_clientId";
            string ParamExcludeFlagMask = "@i_excludeFlagMask";
            string returnResult = string.Empty;

            // A clientId of zero or less skips the database entirely, logs at level 1 and returns
            // an empty string.
            if (clientId > 0)
            {
                // The filter status & mask = 0 keeps only clients that have none of the mask's
                // bits set. For example, with mask 4, status 5 gives 5 & 4 = 4 and is excluded,
                // while status 3 gives 0 and is kept. NOLOCK reads without shared locks, so
                // uncommitted rows may be seen.
                string databaseQuery = "SELECT jobResultDir" +
                    " FROM APP_Client WITH (NOLOCK) WHERE id = " + ParamClientId +
                    " AND status & " + ParamExcludeFlagMask + " = 0";
                
                _logger.DebugLvl("csEdiscovery:GetClientJobResultDir", 10, string.Format(
                    "Execute this query: [{0}], {1} = {2}, {3} = {4}", databaseQuery, ParamClientId,
                    clientId, ParamExcludeFlagMask, excludeFlagMask));

                SqlCommand dbCommand = new SqlCommand(databaseQuery);
                dbCommand.CommandType = CommandType.Text;
                dbCommand.Parameters.AddWithValue(ParamClientId, clientId);
                dbCommand.Parameters.AddWithValue(ParamExcludeFlagMask, excludeFlagMask);
                // A null scalar, meaning no matching row, becomes an empty string.
                returnResult =  (string)(executeScalar(dbCommand)??string.Empty);
            }
            else
            {
                _logger.DebugLvl("csEdiscovery:GetClientJobResultDir", 1, string.Format(
                    "Invalid clientId Id [{0}]", clientId));
            }
            return returnResult;
        }

        /// <summary>
        /// Get running job summary.
        /// </summary>
        internal string GetRunningJobSummary(int userId, string requestXml)
        {
            // Sends the user id and request XML to JMGetRunningJobSummaryWrapper and returns the
            // text of its @o_text output.
            string SubComponent = "csEdiscovery:GetRunningJobSummary";
            SqlCommand dbCommand = new SqlCommand("JMGetRunningJobSummaryWrapper"); 
            dbCommand.CommandType = CommandType.StoredProcedure; 

            _logger.DebugLvl(SubComponent, 10, 
                string.Format("Execute JMGetRunningJobSummaryWrapper"
                +" with request: [{0}], userId: [{1}]", requestXml, userId));

            dbCommand.Parameters.AddWithValue("@i_userId", userId);

            SqlParameter sqlpXmlText = new SqlParameter();
            sqlpXmlText.ParameterName = "@i_xml"; 
            sqlpXmlText.SqlDbType = System.Data.SqlDbType.Xml;
            sqlpXmlText.Value=requestXml;
            sqlpXmlText.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(sqlpXmlText);

            SqlParameter sqlpXmlOutputText = new SqlParameter();
            sqlpXmlOutputText.ParameterName = "@o_text";
            // The output is typed as NVarChar rather than Xml, so the summary comes back as plain
            // text.
            sqlpXmlOutputText.SqlDbType = SqlDbType.NVarChar;
            sqlpXmlOutputText.Value = string.Empty;
            // Size -1 makes the output nvarchar(max), so a long summary is not cut to a fixed
            // length.
            sqlpXmlOutputText.Size = -1;
            sqlpXmlOutputText.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(sqlpXmlOutputText);

            csBase.doSelectCommand(dbCommand);

            // A NULL output becomes an empty string.
            string returnResult = sqlpXmlOutputText.Value != System.DBNull.Value
                ? sqlpXmlOutputText.Value.ToString() : string.Empty;

            _logger.DebugLvl(SubComponent, 5, "Response: [" + returnResult + "]");
            return returnResult;
        }

        /// <summary>
        /// Get the tasklist for the archive policies
        /// </summary>
        /// <param name="userId">locally logged in user</param>
        /// <param name="localeId">client app locale</param>
        /// <param name="taskListReq">the request object</param>
        /// <returns>string xml containing the task attributes</returns>
        internal string GetTaskList(int userId, int localeId, TMMsgMsg.GetTaskListReq taskListReq) 
        {
            // Serializes the request object, sends it with the user and locale, and returns the
            // reply written back into the same @xmlText parameter.
            string SubComponent = "csEdiscovery:GetTaskList";

            SqlCommand dbCommand = new SqlCommand("TM_GetTaskList");
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Add(new SqlParameter("@userId", SqlDbType.Int)
            { Value = userId, Direction = ParameterDirection.Input });
            dbCommand.Parameters.Add(new SqlParameter("@localeId_in", SqlDbType.Int)
            { Value = localeId, Direction = ParameterDirection.Input });

            // XMLEncoder.encode turns the request object into the XML text that is both logged and
            // sent.
            string requestXml = XMLEncoder.encode(taskListReq);
            _logger.DebugLvl(SubComponent, 10, "Request to get task: [" + requestXml + "]");

            // InputOutput: after execution, input.Value holds the procedure's reply in place of
            // the encoded request.
            var input = new SqlParameter("@xmlText", SqlDbType.Xml) { Value = requestXml, 
                Direction = ParameterDirection.InputOutput };
            dbCommand.Parameters.Add(input);

            dbCommand.Parameters.AddWithValue("toOutput", 1);

            csBase.doSelectCommand(dbCommand);
            // A NULL reply becomes an empty string.
            if (input.Value == System.DBNull.Value)
            {
                return String.Empty;
            }

            return input.Value.ToString();
        }

        /// <summary>
        /// Method to  get job Id or dm2statstv2 key for datasource.
        /// </summary>
        /// <param name="datasourceId">datasource id</param>
        /// <returns>Job Id or dm2statstv2 key</returns>
        internal int GetRunningJobIdForDatasource(int datasourceId)
        {
            // The datasource id is compared with the LibraryID column through this parameter name.
            string ParamClientId = "@i_datasourceId";
            int returnResult = 0;

            // A datasourceId of zero or less skips the query, logs at level 1 and returns 0.
            if (datasourceId > 0)
            {
                // Builds "SELECT TOP 1 jobId FROM JMAdminJobInfoTable WITH(NOLOCK) WHERE opType IN
                // (113, 112, 130, 143, 53, 124) AND LibraryID = @i_datasourceId" from the enum
                // names. The operation type codes are literal integers in the SQL text.
                string databaseQuery = "SELECT  TOP 1 " + csEdiscovery
                                .JMTableAndColumns.jobId.ToString() + " FROM " + csEdiscovery
                                .JMTableAndColumns.JMAdminJobInfoTable
                                .ToString() + " WITH(NOLOCK) " +
                            String.Format("WHERE {0} IN ({1}, {2}, {3}, {4}, {5}, {6})",
                    csEdiscovery.JMTableAndColumns.opType.ToString(),
                    113, 112, 130, 143, 53, 124) +
                    "   AND " + csEdiscovery.JMTableAndColumns.LibraryID
                                .ToString() + " = " + ParamClientId;

                _logger.DebugLvl("csEdiscovery:GetRunningJobIdForDatasource", 10, string.Format(
                    "Execute this query: [{0}], {1} = {2}", databaseQuery, ParamClientId,
                    datasourceId));

                SqlCommand dbCommand = new SqlCommand(databaseQuery);
                dbCommand.CommandType = CommandType.Text; 
                dbCommand.Parameters.AddWithValue(ParamClientId, datasourceId);
                // A null scalar, meaning no matching job, becomes 0. Any other result is cast
                // straight to int.
                returnResult =  (int)(executeScalar(dbCommand)??0);
            }
            else
            {
                _logger.DebugLvl("csEdiscovery:GetRunningJobIdForDatasource", 1, string.Format(
                    "Invalid datasource Id [{0}]", datasourceId));
            }
            return returnResult;
        }

        /// <summary>
        /// Method to  get latest job Id or dm2statstv2 key for datasource.
        /// </summary>
        /// <param name="datasourceId">datasource id</param>
        /// <returns>Job Id or dm2statstv2 key</returns>
        internal int GetLatestJobIdForDatasource(int datasourceId)
        {
            string ParamClientId = "@i_datasourceId";
            int returnResult = 0;

            if (datasourceId > 0)
            {
                // Selects job ids with the same operation types from both the info table and the
                // stats table, merges them with UNION (which removes duplicates), sorts them
                // descending and takes the first. For example, info {40} and stats {35, 40} merge
                // to {35, 40}, and the result is 40.
                string databaseQuery = "SELECT TOP 1 " + csEdiscovery
                            .JMTableAndColumns.jobId.ToString() + " FROM (" +
                            " SELECT " + csEdiscovery.JMTableAndColumns.jobId.ToString() +
                            "   FROM " + csEdiscovery.JMTableAndColumns.JMAdminJobInfoTable
                                .ToString() + " WITH(NOLOCK) " +
                            String.Format("  WHERE {0} IN ({1}, {2}, {3}, {4}, {5}, {6}) ",
                            csEdiscovery.JMTableAndColumns.opType.ToString(),
                    113, 112, 130, 143, 53, 124) +
                    "      AND " + csEdiscovery.JMTableAndColumns.LibraryID.ToString() +
                    " = " + ParamClientId +
                    "  UNION " +
                    "  SELECT " + csEdiscovery.JMTableAndColumns.jobId.ToString() +
                    "  FROM " + csEdiscovery.JMTableAndColumns.JMAdminJobStatsTable
                                .ToString() + " WITH(NOLOCK) " +
                            String.Format("  WHERE {0} IN ({1}, {2}, {3}, {4}, {5}, {6}) ",
                            csEdiscovery.JMTableAndColumns.opType.ToString(),
                    113, 112, 130, 143, 53, 124) +
                    "      AND " + csEdiscovery.JMTableAndColumns.LibraryID.ToString() +
                    " = " + ParamClientId +
                    ") AS TEMP" +
                    " ORDER BY " + csEdiscovery.JMTableAndColumns.jobId.ToString() + " DESC";

                _logger.DebugLvl("csEdiscovery:GetRunningJobIdForDatasource", 10, string.Format(
                    "Execute this query: [{0}], {1} = {2}", databaseQuery, ParamClientId,
                    datasourceId));

                SqlCommand dbCommand = new SqlCommand(databaseQuery);
                dbCommand.CommandType = CommandType.Text; 
                dbCommand.Parameters.AddWithValue(ParamClientId, datasourceId);
                // With no row in either table, the null scalar becomes 0.
                returnResult =  (int)(executeScalar(dbCommand)??0);
            }
            else
            {
                _logger.DebugLvl("csEdiscovery:GetRunningJobIdForDatasource", 1, string.Format(
                    "Invalid datasource Id [{0}]", datasourceId));
            }
            return returnResult;
        }

        /// <summary>
        /// Save manage comm cell request 
        /// </summary>
        internal string SaveRequestManagerTask(string request)
        {
            // Sends the request XML as an input parameter and returns the scalar result as a
            // string.
            SqlCommand dbCommand = new SqlCommand("wr_ManageCommCellProfileOps"); 
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure; 
            string returnResult = string.Empty;
            
            // Only a fixed message is logged. The request XML itself is not traced here.
            _logger.DebugLvl("csEdiscovery:SaveRequestManagerTask", 10, "Execute SaveRequestManagerTask");

            SqlParameter inputRequest = new SqlParameter();
            inputRequest.ParameterName = "@request";  inputRequest.Value = request;
            inputRequest.SqlDbType = System.Data.SqlDbType.Xml;
            inputRequest.Direction = System.Data.ParameterDirection.Input;
            dbCommand.Parameters.Add(inputRequest);

            // A null scalar becomes an empty string. The second argument is passed through to the
            // csBase overload of executeScalar.
            returnResult = (string)(executeScalar(dbCommand, false) ?? string.Empty);
            return returnResult;
        }

        /// <summary>
        /// Always returns a response object. On an empty result or an exception, every field stays
        /// 0, because the fields are assigned after the try block from locals that start at zero.
        /// </summary>
        internal DM2ContentIndexingMsg.GenericActivateSummary getFSOSummary(int userId) 
        {                      
            string SubComponent = "csEdiscovery:getFSOSummary";
            int totalCount = 0;
            long totalDocs = 0, totalSizeOfFiles = 0;
            long lastSyncTime = 0;
            DM2ContentIndexingMsg.GenericActivateSummary response = new DM2ContentIndexingMsg.GenericActivateSummary();  
            try
            {
                SqlCommand dbCommand = new SqlCommand("SEAGetEDiscoveryFSOSummary"); 
                dbCommand.CommandType = CommandType.StoredProcedure;

                dbCommand.Parameters.AddWithValue("@i_userId", userId);
            
                _logger.DebugLvl("csEdiscovery:SEAGetEDiscoveryFSOSummary", 10, "Execute SEAGetEDiscoveryFSOSummary"); 
                DataTable ds = csBase.doSelectCommand(dbCommand);
                // Only the first row is read. Any further rows are ignored.
                if (ds != null && ds.Rows.Count > 0)
                {
                    var dRow = ds.Rows[0];
                    // Each value is read as nullable and GetValueOrDefault turns a NULL column
                    // into 0. A missing column throws, and the catch below logs it, leaving the
                    // remaining fields at 0.
                    totalCount = dRow.Field<int?>(ESEdiscoverySummary.TotalFSOClients.ToString()).GetValueOrDefault();
                    totalDocs = dRow.Field<long?>(ESEdiscoverySummary.TotalFSODocs.ToString()).GetValueOrDefault();
                    totalSizeOfFiles = dRow.Field<long?>(ESEdiscoverySummary.TotalFSOFileSize.ToString()).GetValueOrDefault();
                    lastSyncTime = dRow.Field<long?>(ESEdiscoverySummary.LastSyncTime.ToString()).GetValueOrDefault();
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(SubComponent, 2, "No response returned");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller cannot tell a failure from a
                // genuinely empty summary.
                LogUtil.getLogger().logException(SubComponent, ex);
            }

            LogUtil.getLogger().DebugLvl(
                    SubComponent, 2,
                    "Response values., Total FSO Clients [{0}], Toatla FSO documents [{1}], Total FSO File size [{2}], LastSyncTime [{3}]",
                    totalCount, totalDocs, totalSizeOfFiles, lastSyncTime);

            // Assigned outside the try, so values read before any failure are still returned.
            response.totalCount = totalCount;
            response.totalDocs = totalDocs;
            response.totalSizeOfFiles = totalSizeOfFiles;
            response.lastSyncTime = lastSyncTime;

            return response;                        
        }

        /// <summary>
        /// Same single-row mapping as getFSOSummary, but driven by request XML. Here
        /// FSSizeAnalyzedGDPR fills totalSizeOfFiles and TotalEntitiesCount fills
        /// totalEntitiesCount.
        /// </summary>
        internal DM2ContentIndexingMsg.GenericActivateSummary getGDPRSummary(string req)
        {
            string SubComponent = "csEdiscovery:getGDPRSummary";
            int totalCount = 0;
            long totalDocs = 0, totalSizeOfFiles = 0, totalEntitiesCount = 0;
            long lastSyncTime = 0;

            DM2ContentIndexingMsg.GenericActivateSummary response = new DM2ContentIndexingMsg.GenericActivateSummary();
            try
            {
                SqlCommand dbCommand = new SqlCommand("SEAGetEDiscoveryGDPRSummary");
                dbCommand.CommandType = CommandType.StoredProcedure;
                
                SqlParameter sqlpXmlReq = new SqlParameter("@i_inputXML", SqlDbType.Xml)
                { Value = req, Direction = ParameterDirection.Input };
                dbCommand.Parameters.Add(sqlpXmlReq);

                _logger.DebugLvl("csEdiscovery:SEAGetEDiscoveryGDPRSummary", 10, "Execute SEAGetEDiscoveryGDPRSummary");
                DataTable ds = csBase.doSelectCommand(dbCommand);
                // Only the first row counts, and a NULL in any column maps to 0.
                if (ds != null && ds.Rows.Count > 0)
                {
                    var dRow = ds.Rows[0];
                    totalCount = dRow.Field<int?>(ESEdiscoverySummary.TotalGDPRProjects.ToString()).GetValueOrDefault();
                    totalDocs = dRow.Field<long?>(ESEdiscoverySummary.TotalGDPRDocs.ToString()).GetValueOrDefault();
                    totalEntitiesCount = dRow.Field<long?>(ESEdiscoverySummary.TotalEntitiesCount.ToString()).GetValueOrDefault();
                    totalSizeOfFiles = dRow.Field<long?>(ESEdiscoverySummary.FSSizeAnalyzedGDPR.ToString()).GetValueOrDefault();
                    lastSyncTime = dRow.Field<long?>(ESEdiscoverySummary.LastSyncTime.ToString()).GetValueOrDefault();
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(SubComponent, 2, "No response returned");
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(SubComponent, ex);
            }

            LogUtil.getLogger().DebugLvl(
                    SubComponent, 2,
                    "Response values., Total Projects [{0}], Toatla documents analysed [{1}], Total sensitive documents [{2}], Total size of docuemnts [{3}], LastSyncTime [{4}]",
                    totalCount, totalDocs, totalSizeOfFiles, lastSyncTime);

            // Filled after the try, so a failure or empty result returns zeros.
            response.totalCount = totalCount;
            response.totalDocs = totalDocs;
            response.totalEntitiesCount = totalEntitiesCount;
            response.totalSizeOfFiles = totalSizeOfFiles;
            response.lastSyncTime = lastSyncTime;
            return response;
        }

        /// <summary>
        /// The three inputs go to SEGetIndexServerNodeStats as a name-to-value Hashtable. There is
        /// no try block, so exceptions reach the caller.
        /// </summary>
        internal DM2ContentIndexingMsg.IndexServerNodeDiskResp GetIndexServerNodeStats(int userid,
            bool fetchStatsByRole, int indexServerClientId)
        {
            Hashtable hsh = new Hashtable();
            hsh.Add("@i_UserId", userid);
            hsh.Add("@i_GetUsageByRole", dbBase.FormatBooleanForSQL(fetchStatsByRole));
            hsh.Add("@i_IndexServerClientId", indexServerClientId);
            // The as cast yields null when executeXMLOnSP returns anything other than an
            // IndexServerNodeDiskResp.
            return csBase.executeXMLOnSP("SEGetIndexServerNodeStats",hsh) as DM2ContentIndexingMsg.IndexServerNodeDiskResp;
        }


        /// <summary>
        /// Returns null both when no datasource rows come back and when an exception occurs before
        /// the list is created, so callers must check for null.
        /// </summary>
        internal List<DM2ContentIndexingMsg.SEDataSource> GetArchAssociatedDatasources(int userId)
        {
            string SubComponent = "csEdiscovery::GetArchAssociatedDatasources";
            List<DM2ContentIndexingMsg.SEDataSource> returnResult = null;
            try
            {
                SqlCommand dbCommand = new SqlCommand("SEGetArchivingDatasources");
                dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                _logger.DebugLvl(SubComponent, 10, String.Format(
                    "Execute SEGetArchivingDatasources with user id: [{0}]", userId));

                dbCommand.Parameters.AddWithValue("@userId", userId);

                DataTable dataSourceTable = doSelectCommand(dbCommand);

                // The null-conditional chain makes a null table compare as false and fall into the
                // no-data branch.
                if (dataSourceTable?.Rows?.Count > 0)
                {
                    // The list exists from here on. An exception while mapping a later row leaves
                    // the rows mapped so far in the returned list.
                    returnResult = new List<DM2ContentIndexingMsg.SEDataSource>();
                    _logger.DebugLvl(SubComponent, 5, String.Format(
                        "Found [{0}] datasources which have associated archiving subclients for this userId [{1}]",
                        dataSourceTable.Rows.Count, userId));							

                    foreach (DataRow row in dataSourceTable.Rows)
                    {
                        // Column names come from the ESEGetDataSourcesAsTable enum. Field<int>
                        // throws on a NULL id, and the catch below logs it.
                        returnResult.Add(new DM2ContentIndexingMsg.SEDataSource
                        {
                            datasourceId = row.Field<int>(
                                DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.DataSourceId.ToString()),
                            datasourceName = row.Field<string>(
                                DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.DataSourceName.ToString()),
                            displayName = row.Field<string>(
                                DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.DisplayName.ToString())
                        });
                    }								
                }
                else
                {
                    _logger.DebugLvl(SubComponent, 1, String.Format(
                        "No datasources which have associated archiving subclients found for this userId [{0}]",
                        userId));
                }
            }
            catch (Exception ex)
            {
                _logger.logException(SubComponent, ex);
            }
            return returnResult;
        }

        /// <summary>
        /// Never returns null. The result holds either the subclient list, a single error 1002 when
        /// no rows come back, or a single error 1005 carrying the exception message.
        /// </summary>
        internal AppMsg.GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int userId, int datasourceId)
        {
            string SubComponent = "csEdiscovery::GetArchivingSubclientsInfo";
            AppMsg.GetSubClientPropertiesResponse returnResult = null;
            try
            {
                SqlCommand dbCommand = new SqlCommand("SEGetArchivingSubclientsInfo");
                dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                _logger.DebugLvl(SubComponent, 10, String.Format(
                    "Execute SEGetArchivingSubclientsInfo with user id: [{0}], datasourceId: [{1}]",
                    userId, datasourceId));

                dbCommand.Parameters.AddWithValue("@userId", userId);
                dbCommand.Parameters.AddWithValue("@datasourceId", datasourceId);

                DataTable subclientTable = doSelectCommand(dbCommand);

                if (subclientTable?.Rows?.Count > 0)
                {
                    returnResult = new AppMsg.GetSubClientPropertiesResponse()
                    {
                        subClientProperties = new List<AppMsg.SubClientInfo>()
                    };
                    
                    _logger.DebugLvl(SubComponent, 5, String.Format(
                        "Found [{0}] subclients which associate with this datasource [{1}] for this user [{2}]",
                        subclientTable.Rows.Count, datasourceId, userId));							

                    foreach (DataRow row in subclientTable.Rows)
                    {
                        // This value is read only for the log message. The entity below reads the
                        // column again.
                        int subclientId = row.Field<int>("subclientId");
                        string rulesInfo = row.Field<string>("rulesInfo");
                        // Starts as an empty SubClientInfo, so with no rules XML the disk cleanup
                        // rules and content copied below come out null.
                        AppMsg.SubClientInfo currentRule = new AppMsg.SubClientInfo();
                        if (!string.IsNullOrEmpty(rulesInfo))
                        {
                            _logger.DebugLvl(
                                SubComponent, 10, "Archiving rules: [" + rulesInfo + "]");                            
                            // XMLHelper.ReadXml fills currentRule from the rules XML stored on the
                            // row.
                            XMLHelper.ReadXml(rulesInfo, currentRule);
                        }
                        else
                        {
                            _logger.DebugLvl(SubComponent, 2, String.Format(
                                "Archiving rules is empty for this subclient [{0}]", subclientId));
                        }

                        // Each row produces a new SubClientInfo holding only the entity columns,
                        // the disk cleanup rules and the content. Other parts of the parsed rules
                        // are not copied.
                        returnResult.subClientProperties.Add(new AppMsg.SubClientInfo()
                        {
                            subClientEntity = new CvEntitiesMsg.SubClientEntity()
                            {
                                subclientId = row.Field<int>("subclientId"),
                                subclientName = row.Field<string>("subclientName"),
                                backupsetId = row.Field<int>("backupSetId"),
                                instanceId = row.Field<int>("instanceId"),
                                clientId = row.Field<int>("clientId"),
                                applicationId = row.Field<int>("applicationId")
                            },
                            fsSubClientProp = new AppMsg.FSSubclientProp()
                            {
                                diskCleanupRules = currentRule?.fsSubClientProp?.diskCleanupRules
                            },
                            content = currentRule?.content
                        });
                    }								
                }
                else
                {
                    _logger.DebugLvl(SubComponent, 1, String.Format(
                        "No subclients which associate with this datasource [{0}] found for this userId [{1}]",
                        datasourceId, userId));
                    // An empty result is reported as an error response rather than an empty list.
                    returnResult = new AppMsg.GetSubClientPropertiesResponse()
                    {
                        errors = new List<AppMsg.GenericEntityResponse>()
                        {
                            new AppMsg.GenericEntityResponse()
                            {
                                errorCode = 1002,
                                errorString = "There are no archiving subclients found"
                            }
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.logException(SubComponent, ex);
                // An exception replaces the whole result, including any subclients already added,
                // with a single error entry.
                returnResult = new AppMsg.GetSubClientPropertiesResponse()
                {
                    errors = new List<AppMsg.GenericEntityResponse>()
                    {
                        new AppMsg.GenericEntityResponse()
                        {
                            errorCode = 1005,
                            errorString = ex.Message
                        }
                    }
                };
            }
            return returnResult;
        }

        /// <summary>
        /// Always returns a response. Its proxyRole stays at its default when no row comes back,
        /// and on an exception it carries error 1005 with the message.
        /// </summary>
        internal DM2ContentIndexingMsg.ProxyRoleResp getProxyRole(int clientId,string filerName,bool isPseudoClient)
        {
            string SubComponent = "csEdiscovery:getProxyRole";
            DM2ContentIndexingMsg.ProxyRoleResp response = new DM2ContentIndexingMsg.ProxyRoleResp();
            try
            {
                SqlCommand dbCommand = new SqlCommand("APPGetProxyRoleForClient"); 
                dbCommand.CommandType = CommandType.StoredProcedure;

                dbCommand.Parameters.AddWithValue("@clientId", clientId);
                dbCommand.Parameters.AddWithValue("@filerName", filerName);
                // The flag is sent as the text "True" or "False" produced by bool.ToString(), not
                // as 1 or 0.
                dbCommand.Parameters.AddWithValue("@isPseudoClient", isPseudoClient.ToString());

                _logger.DebugLvl("csEdiscovery:getProxyRole", 10, "Execute GetProxyRole"); 

                DataTable ds = csBase.doSelectCommand(dbCommand);

                if (ds != null && ds.Rows.Count > 0)
                {
                    // Only the first row's ProxyRole column is used.
                    var proxyRole = ds.Rows[0].Field<string>("ProxyRole");
                    // The column is compared with the enum names as exact, case-sensitive strings.
                    // Any other value, including NULL, maps to None.
                    if (proxyRole == (DM2ContentIndexingMsg.ProxyRole.Responsible).ToString()) 
                        response.proxyRole = DM2ContentIndexingMsg.ProxyRole.Responsible;
                    else if (proxyRole == (DM2ContentIndexingMsg.ProxyRole.Helper).ToString())
                        response.proxyRole = DM2ContentIndexingMsg.ProxyRole.Helper;
                    else 
                        response.proxyRole = DM2ContentIndexingMsg.ProxyRole.None;
                }         
            }
            catch (Exception ex)
            {
                // The exception text goes into errLogMessage and the error code is fixed at 1005.
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                error.errorCode = 1005;
                error.errLogMessage = ex.Message;             
                response.error = error;
                LogUtil.getLogger().logException(SubComponent, ex);
            }
            return response;
        }

        
        /// <summary>
        /// Returns null when nothing matches or an exception occurs, otherwise one entry per
        /// matching subclient row.
        /// </summary>
        internal List<DM2ContentIndexingMsg.ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, 
            int clientId, string sourceSubClId)
        {
            string SubComponent = "csEdiscovery:getArchiveSubClients";
            List<DM2ContentIndexingMsg.ArchivingSubclientInfo> response = null;
            // The query keeps subclients where subclientStatus & 4 <> 4, so any subclient with
            // that bit set is left out.
            int excludeFlagMask = 4;
            try
            {
                // The appended clause refers to the alias sp from the base query and must come
                // after it. It also needs the @sourceSubClId parameter, which is added only
                // together with the clause.
                string additionalCondition = @" and exists (select b.componentNameId from APP_SubClientProp B WITH (NOLOCK) where B.attrName = 'live crawl subclientid' and B.attrVal = @sourceSubClId and b.componentNameId=sp.componentNameId)";
                string SQLGetAdHocAppChildComponents = @"Select sp.componentNameID, a.subclientName, sp.attrVal from app_subclientprop sp WITH (NOLOCK) inner join app_application a WITH (NOLOCK) on sp.componentNameID = a.id and a.clientId = @i_clientID and a.backupSet = @i_backupSetId and a.subclientStatus & @i_excludeFlagMask <> @i_excludeFlagMask and sp.attrName = 'adHoc Archive Rules' and sp.modified = 0";
                SqlCommand dbCommand = new SqlCommand();
                dbCommand.CommandType = CommandType.Text;
                dbCommand.Parameters.AddWithValue("@i_clientID", clientId);
                dbCommand.Parameters.AddWithValue("@i_backupSetId", backupSetId);
                dbCommand.Parameters.AddWithValue("@i_excludeFlagMask", excludeFlagMask);

                // With a null or empty source subclient id, the EXISTS filter is omitted and every
                // matching subclient with ad hoc rules is returned.
                if (!String.IsNullOrEmpty(sourceSubClId))
                {
                    SQLGetAdHocAppChildComponents += additionalCondition;
                    dbCommand.Parameters.AddWithValue("@sourceSubClId", sourceSubClId);
                }
                // CommandText is set only after the optional clause has been appended, so the
                // final SQL includes it.
                dbCommand.CommandText = SQLGetAdHocAppChildComponents;

                _logger.DebugLvl(SubComponent, 10, string.Format("Execute  query: [{0}], clientId = {1}, backupSetId ={2}, sourceSubClId ={3}",
                dbCommand.CommandText, clientId, backupSetId, sourceSubClId));
                                
                DataTable ds = csBase.doSelectCommand(dbCommand);
                if (ds != null && ds.Rows.Count > 0)
                {
                    response = new List<DM2ContentIndexingMsg.ArchivingSubclientInfo>();
                    foreach(DataRow row in ds.Rows)
                    {
                        DM2ContentIndexingMsg.ArchivingSubclientInfo resp = new DM2ContentIndexingMsg.ArchivingSubclientInfo();
                        CvEntitiesMsg.SubClientEntity subclient = new CvEntitiesMsg.SubClientEntity();
                        // A NULL id becomes 0, and NULL name or rules text become empty strings.
                        subclient.subclientId = row.Field<int?>("componentNameID").GetValueOrDefault();
                        subclient.subclientName = row.Field<string>("subclientName") ?? string.Empty;
                        resp.subClientEntity = subclient;
                        resp.adHocRuleProp = row.Field<string>("attrVal") ?? string.Empty;                       
                        response.Add(resp);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(SubComponent, ex);
            }
            return response;
        }

        /// <summary>
        /// Looks up a client id by host name among clients whose status has none of the mask's bits
        /// set. Returns 0 when none match or on an exception.
        /// </summary>
        public int getClientIdFromHostName(string hostName, int excludeFlagMask)
        {
            string SubComponent = "csEdiscovery:getClientIdFromHostName";
            int response = 0;
            string SQLGetClientId = @"Select a.id from app_client a WITH (NOLOCK) where a.net_hostname = @i_hostName AND status & @i_excludeFlagMask = 0";

            _logger.DebugLvl(SubComponent, 10, string.Format("Execute  query: [{0}], hostName = {1}, excludeFlagMask = {2}", 
                SQLGetClientId, hostName, excludeFlagMask));
            try
            {
                SqlCommand dbCommand = new SqlCommand(SQLGetClientId);
                dbCommand.CommandType = CommandType.Text;
                dbCommand.Parameters.AddWithValue("@i_hostName", hostName);
                dbCommand.Parameters.AddWithValue("@i_excludeFlagMask", excludeFlagMask);
                DataTable ds = csBase.doSelectCommand(dbCommand);
                if(ds != null && ds.Rows.Count > 0)
                {                    
                    // Every row overwrites the result, so with several matches the id from the
                    // last row returned wins.
                    foreach (var row in ds.Rows)
                    {
                        response = ((DataRow)row).Field<int?>("id").GetValueOrDefault();
                    }
                 }
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException(SubComponent, ex);
            }
            return response;
        }

        /// <summary>
        /// There is no try block here, so database or mapping exceptions reach the caller. An empty
        /// list, never null, means no instances were found.
        /// </summary>
        internal List<int> GetCloudStorageInstance(int clientId, int instanceType)
        {
            string SubComponent = "csEdiscovery::GetCloudStorageInstance";
            List<int> returnResult = new List<int>();
           
                SqlCommand dbCommand = new SqlCommand("SEAGetCloudStorageInstanceId");
                dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                _logger.DebugLvl(SubComponent, 10, String.Format(
                    "Execute SEAGetCloudStorageInstanceId with clientId: [{0}], instanceType: [{1}]",
                    clientId, instanceType));

                dbCommand.Parameters.AddWithValue("@i_ClientId", clientId);
                dbCommand.Parameters.AddWithValue("@i_InstanceType", instanceType);

                DataTable instanceTable = doSelectCommand(dbCommand);

                if (instanceTable?.Rows?.Count > 0)
                {
                    foreach (DataRow row in instanceTable.Rows)
                    {
                        // Field<int> throws on a NULL id, which propagates because nothing here
                        // catches it.
                        returnResult.Add(row.Field<int>("id"));
                    }

                }
            return returnResult;
        }

        /// <summary>
        /// Always returns an object. With no match its fields stay unset, and with several rows the
        /// last one overwrites the earlier ones. Unlike getArchiveSubClients, there is no client,
        /// backup set or status filter.
        /// </summary>
        internal DM2ContentIndexingMsg.ArchivingSubclientInfo getArchiveRule(int subClientId)
        {
            string SubComponent = "csEdiscovery:getArchiveRule";            
            DM2ContentIndexingMsg.ArchivingSubclientInfo response = new DM2ContentIndexingMsg.ArchivingSubclientInfo();
            string SQLGetAdHocAppChildComponents = @"Select sp.componentNameID, a.subclientName, sp.attrVal from app_subclientprop sp WITH (NOLOCK) inner join app_application a WITH (NOLOCK) on sp.componentNameID = a.id and sp.attrName = 'adHoc Archive Rules' and sp.modified = 0  and sp.componentNameID = @i_subClientId";
            try
            {
                SqlCommand dbCommand = new SqlCommand(SQLGetAdHocAppChildComponents);
                dbCommand.CommandType = CommandType.Text;
                dbCommand.Parameters.AddWithValue("@i_subClientId", subClientId);
                DataTable ds = csBase.doSelectCommand(dbCommand);
                if (ds != null && ds.Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Rows)
                    {
                        CvEntitiesMsg.SubClientEntity subclient = new CvEntitiesMsg.SubClientEntity();
                        subclient.subclientId = row.Field<int?>("componentNameID").GetValueOrDefault();
                        subclient.subclientName = row.Field<string>("subclientName") ?? string.Empty;
                        response.subClientEntity = subclient;
                        // NULL rules text becomes an empty string.
                        response.adHocRuleProp = row.Field<string>("attrVal") ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(SubComponent, ex);
            }
            return response;
        }

        /// <summary>
        /// The procedure receives only the subclient id and crawl type. The result is 0 when no row
        /// comes back or on an exception.
        /// </summary>
        public int getMailBoxCount(int datasourceId, int subclientId, int crawlType)
        {
            string SubComponent = "csEdiscovery::getMailBoxCount";
            int returnResult = 0;
            try
            {
                SqlCommand dbCommand = new SqlCommand("EdiscoveryGetMailBoxCount");
                dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
                _logger.DebugLvl(SubComponent, 10, String.Format(
                    "Execute SEAGetMailBoxCountForDatasource for datasource : [{0}] with subclientId : [{1}]",
                   datasourceId,subclientId));

                dbCommand.Parameters.AddWithValue("@subclientId", subclientId);
                dbCommand.Parameters.AddWithValue("@crawlType", crawlType);

                DataTable mailBoxCount = doSelectCommand(dbCommand);

                if (mailBoxCount?.Rows?.Count > 0)
                {                   
                    foreach (DataRow tRow in mailBoxCount.Rows)
                    {
                        // Each row overwrites the result, so the last row's mailBoxCount is
                        // returned.
                        returnResult = tRow.Field<int>("mailBoxCount");

                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(SubComponent, ex);
            }

            return returnResult;

        }

        /// <summary>
        /// Returns -1 when the procedure yields no scalar or the call throws. Otherwise the scalar
        /// is cast to int.
        /// </summary>
        internal int getDSTypeFromPlanID(int planID)
        {
            string SubComponent = "csEdiscovery: getDSTypeFromPlanID";
            int returnRes = -1;
            try
            {
                SqlCommand dbCommand = new SqlCommand("GetTargetAppForDCPlan"); 
                dbCommand.CommandType = CommandType.StoredProcedure;

                _logger.DebugLvl("csEdiscovery:getDSTypeFromPlanID", 10, "Execute GetTargetAppForDCPlan" + 
                    String.Format(" with plan id: [{0}]", planID)); 

                dbCommand.Parameters.AddWithValue("@i_PlanId", planID);

                // A null scalar maps to -1, so -1 cannot be told apart from a failure.
                returnRes = (int)(executeScalar(dbCommand) ?? -1);
            } 
            catch (Exception ex) 
            {
                _logger.logException(SubComponent, ex);
            }

            return returnRes;
        }


        /// <summary>
        /// Returns the backupSetId from the last row returned by AppGetBakupSetWithNoJobs, or 0
        /// when there are no rows or an exception occurs.
        /// </summary>
        public int getBakupSetIdWithNoJobs(int datasourceId)
        {
            string SubComponent = "csEdiscovery:getBakupSetIdWithNoJobs";
            int backupSetId = 0;
            string name = null;
            try
            {
                SqlCommand dbCommand = new SqlCommand("AppGetBakupSetWithNoJobs"); 
                dbCommand.CommandType = CommandType.StoredProcedure;

                _logger.DebugLvl(SubComponent, 10, 
                    String.Format("Execute GetBakupSetWithNoJobs with datasource id: [{0}]", datasourceId)); 

                dbCommand.Parameters.AddWithValue("@i_dataSourceId", datasourceId);

                DataTable ds = csBase.doSelectCommand(dbCommand);

                if (ds?.Rows?.Count > 0)
                {

                    // Each row overwrites both values, so the last row wins. The name is used only
                    // in the log line below.
                    foreach (DataRow tRow in ds.Rows)
                    {
                        backupSetId = tRow.Field<int>("backupSetId");
                        name = tRow.Field<string>("name");
                    }
                }

                _logger.DebugLvl(SubComponent, 10, String.Format("GetBakupSetIdWithNoJobs with datasource id: [{0}] returned backupSetId as [{1}] and backupSetName as [{2}]", datasourceId, backupSetId, name));
            }
            catch (Exception ex)
            {
                _logger.logException(SubComponent, ex);
            }

            return backupSetId;
        }

        #endregion
    }
}

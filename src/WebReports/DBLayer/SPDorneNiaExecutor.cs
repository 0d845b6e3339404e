/*
 * Runs single queries and stored-procedure calls against the dornenia database for the web reports
 * layer. Each call goes through the csBase helpers: doSelectCommand when rows are read, and
 * doCommand for the updates, inserts, deletes and the permission check. Most readers build a
 * parameterized SqlCommand, take the first column of the first row, and on an empty result or a
 * caught exception log it and fall back to a default such as 0, -1, an empty string or false;
 * RptGetVirtualClientIdOfCluster instead rethrows. ReportSearchDataSourceInfo,
 * GetAnalyticWebServerURL and GetCloudId first read the GXGlobalParam value
 * AdvanceReportSearchClient and stop or skip steps when it is below 1, while
 * GetReportAnalyticClient just returns it. The CVReportSearch methods insert, update, list and
 * delete the rows that ReportSearchDataSourceInfo serializes into a CVReportSearchMsgList. The
 * class declares no fields, and every method builds its own command.
 */
using System;
using System.Data;
using System.Text;

using DM2WebLib;
using DM2WebLib.Utils;

using DM2WebDB.DorneNia;

using XmlManagedMsg;

using System.Data.SqlClient;
using System.Collections.Generic;

using CvEntitiesMsg;
using CVGuiMsg;
using WebReportMsg;
namespace DM2WebDB.WebReports.DBLayer
{
    /// <summary>
    /// sp executer will execute the dm2 and other function
    /// that donot have any relation ivolving the Web Reporting database
    /// </summary>
    internal sealed class SPDorneNiaExecutor : DM2WebDB.DorneNia.csBase
    {
        /// <summary>
        /// The constructor does nothing; an instance is needed only for the instance methods, while
        /// ExecuteStoredProcedure is static and needs none.
        /// </summary>
        internal SPDorneNiaExecutor()
        {
        }

        /// <summary>
        /// executes stored procedure agains the "dornenia" database
        /// </summary>
        /// <param name="spName">SP Name</param>
        /// <param name="args">Params to the stored procedure. Appended in the order in which they exist.</param>
        /// <returns></returns>
        internal static DataTable ExecuteStoredProcedure(string spName, params object[] args)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            // The call is sent as CommandType.Text rather than StoredProcedure, so the exec
            // statement built below is the whole command text and the values reach the procedure
            // by position, not by the procedure's own parameter names.
            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.Text;

            // Worked example: ExecuteStoredProcedure("spA", 5, "x") yields the text "exec spA @p0,
            // @p1" with @p0 bound to 5 and @p1 to "x"; with no args the text is just "exec spA "
            // and no parameters are added. spName goes into the text exactly as given.
            StringBuilder sb = new StringBuilder(1024);
            sb.AppendFormat("exec {0} ", spName);
            // isSecond puts the comma separator before every parameter name except the first.
            bool isSecond = false;
            int paramIndex = 0;
            foreach (object o in args)
            {
                if (isSecond == true)
                    sb.Append(", ");

                // Names @p0, @p1 and so on follow the position in args, so the caller's argument
                // order must match the procedure's parameter order.
                string paramName = "@p" + paramIndex;
                paramIndex++;
                sb.Append(paramName);

                // GetType().Name of a System.String is "String", which the case-insensitive
                // compare matches; such values are added through ToString(), everything else as
                // the object itself, and AddWithValue infers the SQL type from the runtime type. A
                // null element in args makes o.GetType() throw, and because this loop runs before
                // the try block that exception reaches the caller instead of being logged.
                if (string.Compare(o.GetType().Name, "string", true) == 0)
                    command.Parameters.AddWithValue(paramName, o.ToString());
                else
                    command.Parameters.AddWithValue(paramName, o);

                isSecond = true;
            }



            DataTable dbResult = null;
            string dbCommand = sb.ToString();
            command.CommandText = dbCommand;
            try
            {
                logger.DebugLvl("DBLayer::SPDorneNiaExecutor::ExecuteStoredProcedure", 2, "Executing stored procedure against dornenia database : [{0}]", dbCommand);
                // doSelectCommand is called here from a static method, so it is a static member of
                // csBase; the instance methods below use the same helper.
                dbResult = doSelectCommand(command);
            }
            catch (Exception ex)
            {
                // A failure is logged at level 1 with the procedure name, the exception source and
                // message, and then the full statement. The method returns null rather than
                // rethrowing, so callers must check for null before reading the table.
                logger.DebugLvl("DBLayer::SPDorneNiaExecutor::ExecuteStoredProcedure", 1, "Error executing stored procedure [{0}] against dornenia database : [{1}].[{2}]", 
                    spName, ex.Source, ex.Message);
                logger.DebugLvl("DBLayer::SPDorneNiaExecutor::ExecuteStoredProcedure", 1, "Failed statement : [{0}]", dbCommand);

                dbResult = null;
            }

            return dbResult;

        }

        internal string RptGetCommCellGroupsXML(string groupName, int groupType = 1)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "RptGetCommCellGroupsXML";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_GroupName", groupName);
                command.Parameters.AddWithValue("@i_outputType", 0);
                command.Parameters.AddWithValue("@i_groupType", groupType);

                dt = doSelectCommand(command);
                // Only row 0, column 0 is used; extra rows and columns are ignored.
                // Convert.ToString maps a DBNull cell to an empty string, the same value returned
                // when no row comes back.
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetCommCellGroupsXML", ex);
            }

            return result;
        }

        internal string RptGetCommCellUserSecurity(int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            CloudMetricsUserReq cmreq = new CloudMetricsUserReq();
            cmreq.user = new UserEntity();
            cmreq.user.userId = userId;
            // Encoding runs before the try block, so an exception from XMLEncoder.encode reaches
            // the caller instead of being logged.
            string request = XMLEncoder.encode(cmreq);

            string cmd = "wr_getCommcellForUser";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@request", request);
                
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetCommCellUserSecurity", ex);
            }

            return result;
        }

        /// <summary>
        /// Looks up the UMGroups id for an exact group name. It returns 0 when no group matches,
        /// when the id cell is DBNull (Convert.ToInt32 throws InvalidCastException, which is caught
        /// and logged) or on any other caught error, so callers get the same 0 for all of these.
        /// </summary>
        internal int RptGetUserGroupId(string userGroupName)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int result = (int)0;
            DataTable dt = new DataTable();

            try
            {
                // NOLOCK reads without taking shared locks, so a change not yet committed by
                // another session can be seen.
                SqlCommand command = new SqlCommand("SELECT id FROM UMGroups WITH (NOLOCK) WHERE name = @userGroupName");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@userGroupName", userGroupName);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetUserGroupId", ex);
            }

            return result;
        }

        /// <summary>
        /// Reads docCustPath and name from ProfileCustomerInfo for the client group; docCustPath is
        /// returned and name is written to customerName. customerName is assigned only when a row
        /// is found, so on no match or a caught error the caller's value stays as it was and the
        /// return is an empty string.
        /// </summary>
        internal string RptGetCGProfilefolderGUID(int clientGroupId, ref string customerName)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string result = "";
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("select docCustPath,name from ProfileCustomerInfo WITH (NOLOCK) WHERE ccGroupId = @clientGroupId");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@clientGroupId", clientGroupId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                    customerName = Convert.ToString(dt.Rows[0][1]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetCGProfilefolderGUID", ex);
            }

            return result;
        }

        /// <summary>
        /// ORs 0x40000 into the group's flag column and leaves every other bit as it was, so
        /// repeating the call changes nothing further; an id with no row updates nothing. The bool
        /// comes straight from doCommand, and there is no local try/catch.
        /// </summary>
        internal bool SetCommCellClientGroupFlag(int clientGroupId)
        {
            SqlCommand cmd = new SqlCommand("UPDATE APP_ClientGroup SET flag = flag|0x40000 WHERE id = @cgid");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@cgid", clientGroupId);

            return doCommand(cmd);
        }

        /// <summary>
        /// Same pattern as RptGetUserGroupId but against APP_ClientGroup: an exact name match, the
        /// first id returned, and 0 on no match or a caught error.
        /// </summary>
        internal int RptGetClientGroupId(string clientGroupName)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int result = (int)0;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT id FROM APP_ClientGroup WITH (NOLOCK) WHERE name = @clientGroupName");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@clientGroupName", clientGroupName);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetClientGroupId", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the UMRoles id as uint; a negative stored id would make Convert.ToUInt32 throw
        /// OverflowException, which the catch turns into a logged error and a return of 0.
        /// </summary>
        internal uint RptGetRoleId(string roleName)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            uint result = (uint)0;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT id FROM UMRoles WITH(NOLOCK) WHERE name = @roleName");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@roleName", roleName);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToUInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetRoleId", ex);
            }

            return result;
        }

        internal int IsMetricsReportingServer(int clientId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "wr_IsMetricsReportingServer";
            int result = 0;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_clientName", "");
                command.Parameters.AddWithValue("@i_clientId", clientId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::IsMetricsReportingServer", ex);
            }

            return result;
        }


        /// <summary>
        /// returns the UMUserprop entry, whether Company Subgrouping workflow is enabled or not
        /// </summary>
        internal int getUserToExecuteCompanySubGroupingWorkflow()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int result = 0;
            DataTable dt = new DataTable();

            try
            {
                // Takes componentNameId from the first UMUsersProp row with that attribute name
                // and modified = 0; TOP 1 has no ORDER BY, so the query does not fix which row is
                // used when several match, and 0 comes back when none do.
                dt = doSelectCommand(new SqlCommand(@"select TOP 1 componentNameId from UMUsersProp where attrName = 'Company Subgrouping Workflow Permission' AND modified = 0")
                                    { CommandType = CommandType.Text });
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::getUserToExecuteCompanySubGroupingWorkflow", ex);
            }

            return result;
        }


        /// <summary>
        /// returns the GXGlobalParam value
        /// </summary>
        internal string RptGetGxGlobalParamValue(string name)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                // Only rows with modified = 0 are read; the value comes back as text, and
                // string.Empty when the name is absent.
                SqlCommand command = new SqlCommand("select value from GXGlobalParam WITH (NOLOCK) WHERE modified = 0 AND name = @name");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@name", name);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetGxGlobalParamValue", ex);
            }

            return result;
        }

        /// <summary>
        /// Calls wr_logicalDelProfileInfo with the user and client group ids and returns the first
        /// cell of the result as an int; 0 is returned both when no row comes back and when an
        /// exception is caught.
        /// </summary>
        internal int DeleteProfileGroup(int userId, int clientGroupId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "wr_logicalDelProfileInfo";
            int result = 0;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_UserId", userId);
                command.Parameters.AddWithValue("@i_ccGroupId", clientGroupId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::DeleteProfileGroup", ex);
            }
            return result;
        }

       
        /// <summary>
        /// Calls wr_GetCustomerUserOrGroupInfo for requested data
        /// </summary>
        internal string GetCustomerUserOrGroupInfo(string Req)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "wr_GetCustomerUserOrGroupInfo";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                // Req is passed through unchanged as @request, and the first cell of the reply is
                // returned as a string, or string.Empty on no row or a caught error.
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@request", Req);
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetCustomerUserOrGroupInfo", ex);
            }
            return result;
        }

		/// <summary>Calls sec_checkPermissionOnEntity to validate given permission Id and Entity is set on object for logged in user
        /// </summary>
        internal int CheckEntityPermission(int userId, int entitytype, int entityId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            int result = 0;
            try
            {
                // The permission list is fixed, so only entitytype and entityId vary between
                // calls; the entity goes through the procedure's first entity slot, @entityType1
                // and @entityId1.
                SqlCommand command = new SqlCommand { CommandType = CommandType.StoredProcedure, CommandText = "sec_checkPermissionOnEntity" };
                command.Parameters.AddWithValue("@userId", userId);
                command.Parameters.AddWithValue("@permissionIdList", 132); // PERMISSION_FILE_REPORT_READ_DATA 132 
                command.Parameters.AddWithValue("@entityType1", entitytype);
                command.Parameters.AddWithValue("@entityId1", entityId);

                // @isAllowed is an output parameter: its Value is filled only after doCommand has
                // run, which is why it is read afterwards. The bool that doCommand returns is
                // ignored.
                SqlParameter pisAllowed = new SqlParameter("@isAllowed", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(pisAllowed);

                doCommand(command);

                // A SQL NULL comes back as DBNull.Value, which passes this null check but fails
                // Convert.ToInt32; the InvalidCastException is caught and 0 is returned, the same
                // as when the call itself throws.
                if (pisAllowed.Value != null)
                {
                    result = Convert.ToInt32(pisAllowed.Value);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::CheckEntityPermission", ex);
            }
            return result;
        }

        /// <summary>
        /// Passes the user GUID and the request text to wr_GetReportUserSecurityAssocicationRequest
        /// and returns the first cell as a string, or string.Empty when there is no row or an error
        /// is caught.
        /// </summary>
        internal string GetReportUserSecurityAssocicationRequest(string userGUID, string Req)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "wr_GetReportUserSecurityAssocicationRequest";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_userGUID", userGUID);
                command.Parameters.AddWithValue("@request", Req);
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetReportUserSecurityAssocicationRequest", ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the XML list of report search data sources. If AdvanceReportSearchClient is below
        /// 1 (absent, zero or negative), it returns an empty string without reading cvreportsearch.
        /// Otherwise it reads the cvreportsearch rows, turns each into a CVReportSearchMsg and
        /// encodes the list with XMLEncoder.
        /// </summary>
        internal string ReportSearchDataSourceInfo(bool bneedFailureaswell = false)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string result = "";
            DataTable dt1 = new DataTable();
            try
            {

                dt1 = doSelectCommand(new SqlCommand("select value from GXGlobalParam where name = 'AdvanceReportSearchClient' and modified = 0")
                {
                    CommandType = CommandType.Text
                });
                int nClient = 0;
                if ((dt1 != null) && (dt1.Rows != null) && (dt1.Rows.Count > 0))
                {
                    // A stored value that is not an integer makes Convert.ToInt32 throw, and the
                    // catch then leaves the result as the empty string.
                    nClient = Convert.ToInt32(dt1.Rows[0][0]);
                }
                if (nClient < 1)
                {
                    logger.DebugLvl("SPDorneNiaExecutor::ReportSearchDataSourceInfo", 5, "AdvanceReportSearchClient is not specified !");
                    return result;
                }
                logger.DebugLvl("SPDorneNiaExecutor::ReportSearchDataSourceInfo", 2, "AdvanceReportSearchClient is specified !");

                CVReportSearchMsgList reportList = null;

                string cmd = "SELECT SlrDataSourceName, SlrFederationID, SlrDataSourceID, SlrMetaData, Type,ReportID FROM cvreportsearch WITH (NOLOCK)";
                // By default only status = 0 rows are listed; with bneedFailureaswell true the
                // WHERE clause is left off and rows of every status are included.
                if (bneedFailureaswell == false)
                    cmd += " WHERE status = 0 ";
                dt1 = doSelectCommand(new SqlCommand(cmd) { CommandType = CommandType.Text });
                // reportList is encoded even when no row is found; dataSourceList is then never
                // assigned, and the encoded list is returned instead of string.Empty.
                reportList = new CVReportSearchMsgList();
                if ((dt1 != null) && (dt1.Rows != null) && (dt1.Rows.Count > 0))
                {
                    reportList.dataSourceList = new List<CVReportSearchMsg>();
                    foreach (DataRow row in dt1.Rows)
                    {
                        CVReportSearchMsg report = new CVReportSearchMsg();

                        string MetadataString = row["SlrMetaData"].ToString();
                        CVReportSearchMetadata m_metadata = new CVReportSearchMetadata();
                        // XMLHelper.ReadXml fills m_metadata from the row's SlrMetaData text, and
                        // six of its members are then copied into a new CVReportSearchMetadata on
                        // the message.
                        XMLHelper.ReadXml(MetadataString ,m_metadata);
                        if (m_metadata != null)
                        {
                            report.metaData = new CVReportSearchMetadata();
                            report.metaData.reportName = m_metadata.reportName;
                            report.metaData.tableName = m_metadata.tableName;
                            report.metaData.handlerName = m_metadata.handlerName;
                            report.metaData.description = m_metadata.description;
                            report.metaData.hyperLink = m_metadata.hyperLink;
                            report.metaData.columnList = m_metadata.columnList;

                        }
                        // Convert.ToInt32 throws on a DBNull in ReportID, SlrFederationID,
                        // SlrDataSourceID or Type. One such row ends the loop, and because result
                        // is set only after the loop, the whole method returns an empty string.
                        report.reportId = Convert.ToInt32(row["ReportID"]);
                        report.federationId = Convert.ToInt32(row["SlrFederationID"]);
                        report.datasourceId = Convert.ToInt32(row["SlrDataSourceID"]);
                        report.dataSourceName = Convert.ToString(row["SlrDataSourceName"]);
                        // Type is cast straight to CVReportSearchMsgType, so an integer with no
                        // matching enum member still passes through as that number.
                        report.type = (CVReportSearchMsgType)Convert.ToInt32(row["Type"]);
                        reportList.dataSourceList.Add(report);
                    }
                }
                result = XMLEncoder.encode(reportList);

            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::ReportSearchDataSourceInfo", ex);
            }

            return result;
        }


        /// <summary>
        /// Returns the APP_Client name for an id, or an empty string when the id is not found or an
        /// error is caught.
        /// </summary>
        internal string RptGetClientName(int clientId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string result = "";
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT name FROM APP_Client WITH (NOLOCK) WHERE id = @clientId");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@clientId", clientId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetClientName", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the APP_ClientGroup name for an id, or an empty string when the id is not found
        /// or an error is caught.
        /// </summary>
        internal string RptGetClientGroupName(int clientGroupId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string result = "";
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT name FROM APP_ClientGroup WITH (NOLOCK) WHERE id = @clientGroupId");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@clientGroupId", clientGroupId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetClientGroupName", ex);
            }

            return result;
        }

        /// <summary>
        /// Calls AppSCGRefresh for the smart client group on behalf of userId and returns the first
        /// cell as an int, or 0 on no row or a caught error.
        /// </summary>
        internal int RefreshSmartClientGroup(int userId, int groupId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "AppSCGRefresh";
            int result = 0;
            DataTable DT = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_uid", userId);
                command.Parameters.AddWithValue("@i_scgId", groupId);
                DT = doSelectCommand(command);
                if ((DT != null) && (DT.Rows != null) && (DT.Rows.Count > 0))
                {
                    result = Convert.ToInt32(DT.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RefreshSmartClientGroup", ex);
            }
            return result;
        }

        internal string SoftwareStoreAutoUpdateReq(string Req)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "SoftwareStoreAutoUpdateHandler";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@request", Req);
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::SoftwareStoreAutoUpdateReq", ex);
            }
            return result;
        }

        /// <summary>
        /// Same request-in, first-cell-out pattern as SoftwareStoreAutoUpdateReq, but against the
        /// SoftwareStoreItem procedure.
        /// </summary>
        internal string SoftwareStoreItemReq(string Req)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "SoftwareStoreItem";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@request", Req);
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::SoftwareStoreItemReq", ex);
            }
            return result;
        }

        /// <summary>
        /// Sets SlrFederationID on the CVReportSearch rows of one Type. When ReportList is
        /// non-empty, only the report ids it lists are changed; an empty ReportList updates every
        /// row of that Type.
        /// </summary>
        internal bool UpdateFederationIDs(int federationId, int ntype, string ReportList)
        {
            List<int> reportIds = new List<int>();
            string sql = "UPDATE CVReportSearch SET ";
            sql += "SlrFederationID = @SlrFederationID ";
            sql += "WHERE Type =@Type";
            // ReportList.Length is read outside any try block, so a null ReportList throws to the
            // caller.
            if (ReportList.Length > 0)
            {
                List<string> reportIdParams = new List<string>();
                // Worked example: "3, 7,,9" splits with RemoveEmptyEntries into "3", " 7" and "9".
                // After Trim each one parses, which gives parameters @ReportID0, @ReportID1 and
                // @ReportID2 and the clause "and ReportID in( @ReportID0, @ReportID1, @ReportID2
                // )".
                foreach (string item in ReportList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int reportId;
                    // A single entry that is not an int, such as "7a", makes the method return
                    // false before any command is built, so nothing is updated.
                    if (!int.TryParse(item.Trim(), out reportId))
                        return false;
                    // The name uses reportIds.Count before the Add, so the names run 0, 1, 2 in
                    // step with the list index that the loop below binds them by.
                    reportIdParams.Add("@ReportID" + reportIds.Count);
                    reportIds.Add(reportId);
                }
                sql += " and ReportID in( " + string.Join(", ", reportIdParams);
                sql += " )";
            }
            SqlCommand cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.Text;

            cmd.Parameters.AddWithValue("@SlrFederationID", federationId);
            cmd.Parameters.AddWithValue("@Type", ntype);
            // Each placeholder gets its id here by the same index, so the naming above and this
            // loop must stay in step.
            for (int i = 0; i < reportIds.Count; i++)
                cmd.Parameters.AddWithValue("@ReportID" + i, reportIds[i]);

            return doCommand(cmd);
        }


        /// <summary>
        /// Updates one CVReportSearch row, matched on both ReportID and SlrDataSourceName, setting
        /// federation id, metadata, flags, status and ModifiedTime. SlrDataSourceID is overwritten
        /// only when datasourceId is positive; otherwise the stored value is kept.
        /// </summary>
        internal bool UpdateCVReportSearch(int reportId, string dataSourceName, int datasourceId,
            int federationId, int ntype, string handlerName, string metaData, int Flags, int status)
        {

            string sql = "UPDATE CVReportSearch SET ";
            // This condition and the one guarding the parameter below must match; a placeholder
            // left in the text without its parameter would make the statement fail.
            if (datasourceId > 0)
                sql += "SlrDataSourceID = @SlrDataSourceID, ";
            sql += "SlrFederationID = @SlrFederationID, ";
            sql += "SlrMetaData = @SlrMetaData, ";
            sql += "ModifiedTime = @ModifiedTime, ";
            sql += "Flags = @Flags,  ";
            sql += "status = @Status ";
            sql += "WHERE ReportID =@ReportID ";
            sql += "AND SlrDataSourceName = @SlrDataSourceName";

            SqlCommand cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.Text;

            if (datasourceId > 0)
                cmd.Parameters.AddWithValue("@SlrDataSourceID", datasourceId);
            cmd.Parameters.AddWithValue("@SlrFederationID", federationId);
            cmd.Parameters.AddWithValue("@SlrDataSourceName", dataSourceName);
            cmd.Parameters.AddWithValue("@SlrMetaData", metaData);
            // ModifiedTime comes from the application's UTC clock, not from the database server's
            // clock.
            cmd.Parameters.AddWithValue("@ModifiedTime", DateTime.UtcNow);
            cmd.Parameters.AddWithValue("@ReportID", reportId);
            cmd.Parameters.AddWithValue("@Flags", Flags);
            cmd.Parameters.AddWithValue("@Status", status);


            return doCommand(cmd);
        }


        /// <summary>
        /// Inserts a new CVReportSearch row with CreatedTime set to the current UTC time and
        /// ModifiedTime left NULL; UpdateCVReportSearch is what later sets ModifiedTime.
        /// </summary>
        internal bool AddCVReportSearchRow(int reportId, string dataSourceName, int datasourceId,
    int federationId, int ntype, string metaData, int Flags, int status)
        {

            string sql = string.Empty;

            sql = "INSERT INTO CVReportSearch(ReportID,SlrDataSourceName,SlrFederationID, SlrDataSourceID,SlrMetaData,Flags,Type,Status,CreatedTime,ModifiedTime) " +
               " values(@ReportID,@SlrDataSourceName,@SlrFederationID, @SlrDataSourceID,@SlrMetaData,@Flags,@Type,@Status,@CreatedTime,@ModifiedTime)";


            SqlCommand cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.Text;

            cmd.Parameters.AddWithValue("@ReportID", reportId);
            cmd.Parameters.AddWithValue("@SlrDataSourceName", dataSourceName);
            cmd.Parameters.AddWithValue("@SlrFederationID", federationId);
            cmd.Parameters.AddWithValue("@SlrDataSourceID", datasourceId);
            cmd.Parameters.AddWithValue("@SlrMetaData", metaData);
            cmd.Parameters.AddWithValue("@Type", ntype);
            cmd.Parameters.AddWithValue("@Flags", Flags);
            cmd.Parameters.AddWithValue("@Status", status);
            cmd.Parameters.AddWithValue("@CreatedTime", DateTime.UtcNow);
            // DBNull.Value is what sends SQL NULL; binding a C# null instead leaves the parameter
            // without a value, and the insert fails.
            cmd.Parameters.AddWithValue("@ModifiedTime",DBNull.Value);

            return doCommand(cmd);
        }


        /// <summary>
        /// Overwrites SlrFederationID, SlrDataSourceID and SlrMetaData on every CVReportSearch row
        /// with the given Type; unlike UpdateFederationIDs there is no report filter.
        /// </summary>
        internal bool UpdateFederationInfo(int datasourceId, int federationId, int ntype, string metaData)
        {

            string sql = "UPDATE CVReportSearch SET ";
            sql += "SlrFederationID = @SlrFederationID, ";
            sql += "SlrDataSourceID = @SlrDataSourceID, ";
            sql += "SlrMetaData = @SlrMetaData ";
            sql += "WHERE Type =@Type";
            
            SqlCommand cmd = new SqlCommand(sql);
            cmd.CommandType = CommandType.Text;

            cmd.Parameters.AddWithValue("@SlrFederationID", federationId);
            cmd.Parameters.AddWithValue("@SlrDataSourceID", datasourceId);
            cmd.Parameters.AddWithValue("@SlrMetaData", metaData);
            cmd.Parameters.AddWithValue("@Type", ntype);

            return doCommand(cmd);
        }

        /// <summary>
        /// Finds a WebURL client property. It first asks simGetAssociatedWebConsoles for an
        /// installed web console tied to webserverClient, then reads that console's WebURL from
        /// APP_ClientProp, and the value is written to weburl.
        /// </summary>
        internal bool GetWebURL(ref string weburl, int webserverClient)
        {

            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
           

            string cmd = "simGetAssociatedWebConsoles";

            int webconsoleClientId = 0;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_WebServerId", webserverClient);
                command.Parameters.AddWithValue("@i_bInstalled", 1);
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    webconsoleClientId = Convert.ToInt32(dt.Rows[0][0]);
                }
                // Below 1 means the procedure returned no row or a non-positive id; the lookup
                // below then drops the componentNameId filter and takes the first WebURL property
                // found for any client.
                if (webconsoleClientId < 1)
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetBaseURL", 5, "webconsoleClientId is not specified !");
                }
                else
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetBaseURL", 2, "webconsoleClientId is specified! [{0}]", webconsoleClientId);
                }

                string sql = "select attrval from APP_ClientProp (NOLOCK) WHERE attrName = 'WebURL' AND modified =0 ";
                // The filter text and its parameter are added under the same condition, so they
                // cannot get out of step.
                if (webconsoleClientId > 0)
                {
                    sql += " AND componentNameId = @webconsoleClientId";
                }
                SqlCommand cmd1 = new SqlCommand(sql);
                cmd1.CommandType = CommandType.Text;
                
                if (webconsoleClientId > 0)
                {
                   cmd1.Parameters.AddWithValue("@webconsoleClientId", webconsoleClientId);
                }
                DataTable dt1 = doSelectCommand(cmd1);

                if ((dt1 != null) && (dt1.Rows != null) && (dt1.Rows.Count > 0))
                {
                    weburl = Convert.ToString(dt1.Rows[0][0]);
                }
                if (weburl != null)
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetBaseURL", 5, "weburl [{0}] found!", weburl);
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetBaseURL", ex);
            }
            return bRet;

        }


       

        /// <summary>
        /// Returns AdvanceReportSearchClient as an int, or -1 when it is absent or cannot be read
        /// or converted. A stored 0 or negative value is returned as is, so callers apply their own
        /// below-1 test.
        /// </summary>
        internal int GetReportAnalyticClient()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int nClient = -1;
            try
            {
                SqlCommand command = new SqlCommand(@"select value from GXGlobalParam (NOLOCK) where name = 'AdvanceReportSearchClient'  and modified = 0");
                command.CommandType = CommandType.Text;
                DataTable dt = new DataTable();


               
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    nClient = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetReportAnalyticClient", ex);
            }
            return nClient;
        }

        /// <summary>
        /// Resolves the address of the search web service on the web server tied to
        /// AdvanceReportSearchClient and writes it to AnalyticWebServerURL; it returns true only
        /// when that address was built.
        /// </summary>
        internal bool GetAnalyticWebServerURL(ref string AnalyticWebServerURL)
        {
            bool brtn = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int nAnalyticsClient = -1;
            try
            {
                // The parameter read has its own try block. If it fails, nAnalyticsClient stays
                // -1, and the second block skips the client lookup and logs that no web server was
                // found.
                SqlCommand command = new SqlCommand(@"select value from GXGlobalParam (NOLOCK) where name = 'AdvanceReportSearchClient'  and modified = 0");
                command.CommandType = CommandType.Text;
                DataTable dt = new DataTable();
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    nAnalyticsClient = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetAnalyticWebServerURL", ex);
            }

            // These package ids are matched against simInstalledPackages.simPackageID in both
            // queries below.
            int nwebserverPackageID = 252;
            int nmetricPackageID = 727;

            try
            {
                int nclientId1 = 0;
                int nclientId2 = 0;
                int webServerClientId = 0;

                if (nAnalyticsClient > 0)
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetAnalyticWebServerURL", 2, "AnalyticclientId is specified !{0}", nAnalyticsClient);

                    // One row comes back with three scalar subqueries, each wrapped in ISNULL so
                    // that a missing match yields 0. They are: the analytic client itself if it
                    // has the web server package, the highest client id with the metric package,
                    // and the highest client id with the web server package.
                    SqlCommand cmd = new SqlCommand("SELECT ISNULL((SELECT clientid FROM simInstalledPackages (NOLOCK) AS SIM WHERE simPackageID"
                        + " = @simwebserverPackageID AND ClientId =@AnalyticclientId),0) AS AnalyticWebServerClientId, "
                        + "ISNULL((SELECT TOP (1) clientid FROM simInstalledPackages (NOLOCK) AS SIM WHERE simPackageID = @simMetricPackageID ORDER "
                        + "BY "
                        + "ClientId DESC),0)AS MetricWebServerClientId, "
                        + "ISNULL((SELECT TOP (1) clientid FROM simInstalledPackages (NOLOCK) AS SIM WHERE simPackageID = @simwebserverPackageID ORDER "
                        + "BY "
                        + "ClientId DESC),0) AS WebServerClientId ");
                    cmd.Parameters.AddWithValue("@AnalyticclientId", nAnalyticsClient);
                    cmd.Parameters.AddWithValue("@simwebserverPackageID", nwebserverPackageID);
                    cmd.Parameters.AddWithValue("@simMetricPackageID", nmetricPackageID);
                    cmd.CommandType = CommandType.Text;
                    DataTable dt1 = new DataTable();
                    dt1 = doSelectCommand(cmd);
                    if ((dt1 != null) && (dt1.Rows != null) && (dt1.Rows.Count > 0))
                    {
                        nclientId1 = Convert.ToInt32(dt1.Rows[0][0]);
                        nclientId2 = Convert.ToInt32(dt1.Rows[0][1]);
                        webServerClientId = Convert.ToInt32(dt1.Rows[0][2]);
                    }
                    // The analytic client wins if it has the web server package, then the top
                    // metric-package client, then the top web-server-package client from the third
                    // column. Example: columns 0, 15, 9 give 15; columns 4, 15, 9 give 4; columns
                    // 0, 0, 9 give 9.
                    if (nclientId1 > 0)
                    {
                        webServerClientId = nclientId1;
                    }
                    else if (nclientId2 > 0)
                    {
                        webServerClientId = nclientId2;
                    }
                }
                else
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetAnalyticWebServerURL", 5, "AdvanceReportSearchClient is not specified !");
                }
                if (webServerClientId > 0)
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetAnalyticWebServerURL", 2, "WebServerClientId is  !{0}", webServerClientId);

                    // MAX(CASE ...) pivots the client's APP_ClientProp rows into one row per
                    // client, with the IIS and Apache port attributes as columns, and ISNULL turns
                    // a missing one into 0. The join on simInstalledPackages keeps the client only
                    // if it has the web server package, so a client picked through the metric
                    // package without it yields no row and brtn stays false.
                    SqlCommand cmd = new SqlCommand("SELECT componentNameId, "
                                                  + "ISNULL(MAX(CASE WHEN attrName='DM2WebService Web Site Port' THEN attrVal END),0) AS IISPort, "
                                                  + "ISNULL(MAX(CASE WHEN attrName='DM2WebService Apache Port' THEN attrVal END),0 ) AS ApachePort, "
                                                  + "name, net_hostname "
                                                  + "FROM APP_ClientProp AS appClientProp (NOLOCK) "
                                                  + "JOIN APP_Client (NOLOCK) AS appClient "
                                                  + "ON appClient.id = appClientProp.componentNameId "
                                                  + "JOIN simInstalledPackages (NOLOCK) AS SIM "
                                                  + "ON appClient.id = SIM.ClientId "
                                                  + "AND SIM.simPackageID = @simPackageID "
                                                  + "WHERE appClientProp.componentNameId =@AnalyticclientId "
                                                  + "GROUP BY componentNameId, name, net_hostname ");
                    cmd.Parameters.AddWithValue("@AnalyticclientId", webServerClientId);
                    cmd.Parameters.AddWithValue("@simPackageID", nwebserverPackageID);
                    cmd.CommandType = CommandType.Text;
                    DataTable dt1 = new DataTable();
                    dt1 = doSelectCommand(cmd);
                    int HtmlPort = 0;
                    string HtmlHost = string.Empty;
                    if ((dt1 != null) && (dt1.Rows != null) && (dt1.Rows.Count > 0))
                    {
                        Convert.ToInt32(dt1.Rows[0][0]);
                        // Only column 1, the IIS port, and column 4, net_hostname, go into the
                        // address. A port value that is not an integer throws here, and the catch
                        // leaves the return false.
                        HtmlPort = Convert.ToInt32(dt1.Rows[0][1]);
                        Convert.ToInt32(dt1.Rows[0][2]);
                        Convert.ToString(dt1.Rows[0][3]);
                        HtmlHost = Convert.ToString(dt1.Rows[0][4]);
                        brtn = true;
                    }


                    if (brtn == true)
                    {
                        AnalyticWebServerURL = string.Format("http://{0}:{1}/SearchSvc/CVWebService.svc", HtmlHost, HtmlPort);
                        logger.DebugLvl("SPDorneNiaExecutor::GetAnalyticWebServerURL", 5, "AnalyticWebServerURL [{0}]", AnalyticWebServerURL);
                    }
                }
                else
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetAnalyticWebServerURL", 5, "no webserver found!");
                }


            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetAnalyticWebServerURL", ex);
            }

            return brtn;
        }

        /// <summary>
        /// Reads the ExcludeReportInfo global parameter, modified = 0 only, into ExcludedReportInfo
        /// and returns true once a row exists; with no row the reference is left unchanged and the
        /// return is false.
        /// </summary>
        internal bool GetExcludedReportInfo(ref string ExcludedReportInfo)
        {
            bool brtn = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();

            try
            {
                dt = doSelectCommand(new SqlCommand("select value from GXGlobalParam where name = 'ExcludeReportInfo' and modified = 0")
                {
                    CommandType = CommandType.Text
                });

                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    ExcludedReportInfo = Convert.ToString(dt.Rows[0][0]);
                    // Convert.ToString turns a DBNull cell into an empty string, not null, so this
                    // check passes for every found row and an empty value also returns true.
                    if (ExcludedReportInfo != null)
                    {
                        logger.DebugLvl("SPDorneNiaExecutor::GetExcludedReportInfo", 5, "ExcludedReportInfo [{0}] found!", ExcludedReportInfo);
                        brtn = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetExcludedReportInfo", ex);
            }

            return brtn;
        }


        /// <summary>
        /// Looks up SEDataSource by exact name among rows with Attribute = 0 and writes
        /// DataSourceId and CoreId to the references; when no row matches, both are left unchanged
        /// and false is returned.
        /// </summary>
        internal bool GetDataSourceId(string datasourcename, ref int datasourceId, ref int coreId)
        {

            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT DataSourceId,CoreId " +
                    " FROM SEDataSource WITH (NOLOCK) WHERE DataSourceName = @datasourcename AND Attribute =0");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@datasourcename", datasourcename);
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    datasourceId = Convert.ToInt32(dt.Rows[0][0]);
                    coreId = Convert.ToInt32(dt.Rows[0][1]);
                    bRet = true;

                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetDataSourceId", ex);
            }

            return bRet;
        }

        /// <summary>
        /// Appends a (ReportID, SlrDataSourceID) pair to ReportDSList for each CVReportSearch row
        /// with the given Type and Status, without clearing the list first. It returns true only
        /// when at least one row was found.
        /// </summary>
        internal bool GetReportsWithStatus(int type, int status,
            ref List<KeyValuePair<int, int>> ReportDSList)
        {

            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT ReportID,SlrDataSourceID " +
                    " from CVReportSearch  WITH (NOLOCK) WHERE Type = @Type AND Status = @Status  ");

                command.Parameters.AddWithValue("@Type", type);
                command.Parameters.AddWithValue("@Status", status);
                command.CommandType = CommandType.Text;
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    int nreportId = 0;
                    int ndatasourceId = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        nreportId = Convert.ToInt32(row["ReportID"]);
                        ndatasourceId = Convert.ToInt32(row["SlrDataSourceID"]);
                        // ReportDSList must already exist; a null list throws on Add, which the
                        // catch logs and turns into false. A conversion error partway leaves the
                        // pairs added so far in the list while returning false.
                        ReportDSList.Add(new KeyValuePair<int, int>(nreportId, ndatasourceId));

                    }
                    bRet = true;
                }

            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetReportsWithStatus", ex);
            }

            return bRet;
        }

        /// <summary>
        /// Sets Status on the CVReportSearch rows of one Type; a positive nreportId narrows this to
        /// that report, while 0 or below changes every row of the Type.
        /// </summary>
        internal bool UpdateReportsWithStatus(int nreportId, int type, int status
          )
        {

            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            try
            {
                string sql = "UPDATE CVReportSearch SET ";
                sql += "Status = @Status ";
                sql += "WHERE Type =@Type ";
                if (nreportId > 0)
                    sql += " and ReportID  =@ReportID  ";

                SqlCommand cmd = new SqlCommand(sql);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@Type", type);
                cmd.Parameters.AddWithValue("@Status", status);
                if (nreportId > 0)
                    cmd.Parameters.AddWithValue("@ReportID", nreportId);


                // doCommand's result is returned directly; bRet is used only when an exception
                // lands in the catch, and the result is then false.
                return doCommand(cmd);

            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetReportsWithStatus", ex);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Deletes CVReportSearch rows matching both Status and Type. As in
        /// UpdateReportsWithStatus, a positive ReportId narrows this to one report, and 0 or below
        /// removes every row with that Type and Status.
        /// </summary>
        internal bool DeleteReportWithStatus(int ReportId, int type, int status)
        {

            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            try
            {
                string sql = "DELETE FROM CVReportSearch WHERE ";
                sql += "Status = @Status ";
                sql += "AND  Type =@Type ";
                if (ReportId > 0)
                    sql += " AND ReportID  =@ReportID  ";

                SqlCommand cmd = new SqlCommand(sql);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.AddWithValue("@Type", type);
                cmd.Parameters.AddWithValue("@Status", status);
                if (ReportId > 0)
                    cmd.Parameters.AddWithValue("@ReportID", ReportId);


                return doCommand(cmd);

            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::DeleteReportWithStatus", ex);
                bRet = false;
            }

            return bRet;
        }
        /// <summary>
        /// Copies SlrFederationID, SlrDataSourceID, SlrDataSourceName and SlrMetaData from a
        /// CVReportSearch row of the given Type into the four references and returns true when such
        /// a row exists. TOP 1 has no ORDER BY, so the query does not fix which row is used when
        /// several share the Type.
        /// </summary>
        internal bool GetFederationDetail(int type,
            ref int FederationId, ref int DatasourceID,
            ref string DataSourceName, ref string SearchMetadata)
        {
            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand("SELECT TOP 1 SlrFederationID,SlrDataSourceID,SlrDataSourceName,SlrMetaData" +
                 " from CVReportSearch  WITH (NOLOCK) WHERE Type = @Type");

                command.Parameters.AddWithValue("@Type", type);
                command.CommandType = CommandType.Text;
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    FederationId = Convert.ToInt32(dt.Rows[0][0]);
                    DatasourceID = Convert.ToInt32(dt.Rows[0][1]);
                    DataSourceName = Convert.ToString(dt.Rows[0][2]);
                    SearchMetadata = Convert.ToString(dt.Rows[0][3]);
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetFederationDetail", ex);
            }

            return bRet;

        }



        /// <summary>
        /// Returns true when the first clientid found with the package in nmetricPackageID is above
        /// 0. With nClientId 0 any client counts; otherwise only the given client does.
        /// </summary>
        internal bool isMetricInstalled( int nClientId = 0)
        {
            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            int nmetricPackageID = 727;
            int metricWebServerClientId = 0;

            try
            {
                SqlCommand cmd = null;
                // 0 is the default and means any client; any other value adds the clientId filter
                // and its parameter together.
                if (nClientId == 0)
                {
                    cmd = new SqlCommand("(SELECT TOP (1) clientid FROM simInstalledPackages (NOLOCK) AS SIM WHERE simPackageID"
                    + " = @simMetricPackageID)");
                }
                else
                {
                    cmd = new SqlCommand("(SELECT TOP (1) clientid FROM simInstalledPackages (NOLOCK) AS SIM WHERE simPackageID"
                        + " = @simMetricPackageID AND clientId = @nClientId)");
                    cmd.Parameters.AddWithValue("@nClientId", nClientId);
                }
                cmd.Parameters.AddWithValue("@simMetricPackageID", nmetricPackageID);
                cmd.CommandType = CommandType.Text;

                dt = doSelectCommand(cmd);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    metricWebServerClientId = Convert.ToInt32(dt.Rows[0][0]);
                }
                if (metricWebServerClientId > 0)
                {
                    bRet = true;
                }

            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetFederationDetail", ex);
            }

            return bRet;

        }
        /// <summary>Returns clintId of the vm if physicalNodeclientId is a node of a cluster.
        /// If the node is not in a cluster, returns 0
        /// </summary>
        internal int RptGetVirtualClientIdOfCluster(int physicalNodeclientId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int result = 0;
            DataTable dt = new DataTable();

            try
            {
                // Maps a physical node to its virtual client through APP_VMToPMMap, using the
                // first VMClientId found; 0 is returned when the node has no mapping.
                SqlCommand command = new SqlCommand("SELECT VMClientId FROM APP_VMToPMMap WITH(NOLOCK) WHERE PMClientId = @clientId");
                command.CommandType = CommandType.Text;
                command.Parameters.AddWithValue("@clientId", physicalNodeclientId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToInt32(dt.Rows[0][0]);
                    logger.DebugLvl("SPDorneNiaExecutor::RptGetVirtualClientIdOfCluster", 2, "Found virtual client id [{0}] for the cluster webserver client id [{1}]"
                        , result, physicalNodeclientId);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::RptGetVirtualClientIdOfCluster", ex);
                // Unlike the other lookups here, the exception is rethrown after logging, so
                // callers must catch it, and an error is never reported as 0.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Picks the enabled UMUsers row whose FLAGS has every bit of 67 set (67 is 64 + 2 + 1, so
        /// all three bits must be present), preferring the latest credSetTime. Its login and
        /// userGUID are written to the references; when no row qualifies, false is returned and
        /// they are left unchanged.
        /// </summary>
        internal bool GetAdminCredentials(ref string userName, ref string userGUID)
        {
            bool bRet = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            DataTable dt = new DataTable();

            try
            {
                dt = doSelectCommand(new SqlCommand(@"SELECT TOP 1 login, userGUID from UMUsers WHERE (FLAGS & 67) = 67 AND enabled = 1 ORDER BY credSetTime DESC")
                {
                    CommandType = CommandType.Text
                });
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    userName = Convert.ToString(dt.Rows[0][0]);
                    userGUID = Convert.ToString(dt.Rows[0][1]);
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetAdminCredentials", ex);
            }

            return bRet;
        }

        /// <summary>
        /// Returns the CloudId of the search core on the AdvanceReportSearchClient client that has
        /// role CLOUD_ROLE_FILE_ANALYTICS in DM2CloudCoreRole. It returns -1 when the parameter is
        /// below 1, when nothing matches or when an error is caught.
        /// </summary>
        internal int GetCloudId()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int nCloudId = -1;
            DataTable dt = new DataTable();

            try
            {
                DataTable dt1 = new DataTable();

                // The LIKE pattern has no % or _ wildcards, so it matches the same names as the =
                // used by the other readers of this parameter.
                dt1 = doSelectCommand(new SqlCommand("select value from GXGlobalParam where name like 'AdvanceReportSearchClient' and modified = 0")
                {
                    CommandType = CommandType.Text
                });
                int nClient = 0;
                if ((dt1 != null) && (dt1.Rows != null) && (dt1.Rows.Count > 0))
                {
                    nClient = Convert.ToInt32(dt1.Rows[0][0]);
                }
                if (nClient < 1)
                {
                    logger.DebugLvl("SPDorneNiaExecutor::GetCloudId", 5, "AdvanceReportSearchClient is not specified !");
                    return nCloudId;
                }
                logger.DebugLvl("SPDorneNiaExecutor::GetCloudId", 2, "AdvanceReportSearchClient is specified !");


                int CLOUD_ROLE_FILE_ANALYTICS = 2;


                SqlCommand command = new SqlCommand("SELECT CloudId from DM2SearchServerCoreInfo (NOLOCK) WHERE clientId = @ulClientId AND CoreId"
                    + " IN (SELECT CoreId FROM DM2CloudCoreRole WITH (NOLOCK) WHERE roleId = @CLOUD_ROLE_FILE_ANALYTICS) ");
                command.Parameters.AddWithValue("@ulClientId", nClient);
                command.Parameters.AddWithValue("@CLOUD_ROLE_FILE_ANALYTICS", CLOUD_ROLE_FILE_ANALYTICS);
                command.CommandType = CommandType.Text;
                // Only the first CloudId returned is used when several qualifying cores exist on
                // that client.
                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    nCloudId = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetCloudId", ex);
            }
            return nCloudId;
        }

        /// <summary>
        /// Passes the request XML, user id and locale id to RptGetTiles and returns the first cell
        /// of its result as a string, or string.Empty when there is no row or an error is caught.
        /// </summary>
        internal string GetTilesInfoFromDorneNiaer(string req, int userId, int localeId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cmd = "RptGetTiles";
            string result = string.Empty;
            DataTable dt = new DataTable();

            try
            {
                SqlCommand command = new SqlCommand(cmd);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_RequestXML", req);
                command.Parameters.AddWithValue("@i_UserId", userId);
                command.Parameters.AddWithValue("@i_LocaleId", localeId);

                dt = doSelectCommand(command);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    result = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                logger.logException("SPDorneNiaExecutor::GetTilesInfoFromDorneNiaer", ex);
            }

            return result;
        }

    }
}

/*
 * Data-access helpers for delegates, entity tokens, search and analytics servers, client groups,
 * global parameters, indexing configuration and data source routes. Each method builds a
 * SqlCommand for a stored procedure or a parameterized text query and hands it to a method
 * inherited from csBase, such as doSelectCommand, doCommand, readXMLFromCommand or executeXMLOnSP,
 * which runs it. Some methods first resolve the procedure name through GetSPToExecute and return
 * their default result when that call fails. Many methods catch exceptions, log them and return
 * null, an empty table, zero or an empty string, while others let errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    internal sealed class csDelegate : csBase
    {
        #region constructors
        internal csDelegate() { ; }
        /// <summary>
        /// Copies every key that v.dmKeys() returns into this object through the indexer, so the
        /// new object carries the same key/value pairs as v.
        /// </summary>
        internal csDelegate(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }
        #endregion

        /// <summary>
        /// Returns the delegate list for one user as a table, or null when the guid is null or
        /// empty, when the procedure name can't be resolved, or when the query throws.
        /// </summary>
        public DataTable GetDelegateInfo(string userGUID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = null;

            logger.DebugLvl("csDelegate::GetDelegateInfo", 5, "Received params: userGUID[{0}] ",userGUID);

            if(string.IsNullOrEmpty(userGUID))
            {
                return dt;
            }
            string sSPName = "";
            // GetSPToExecute writes the resolved procedure name into sSPName, and that name
            // becomes the command text; on false nothing is queried and null is returned.
            if (!GetSPToExecute("DM2GetDelegateList", "99999999999999999999", ref sSPName))
            {
                return dt;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(sSPName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userGUID",userGUID);
                // A failure here is only logged at level 1 without the exception, and dt stays
                // null for the caller.
                dt = doSelectCommand(cmd);
            }
            catch
            {
                logger.DebugLvl("csDelegate::GetDelegateInfo", 1, "Failed to get Delegate Info, userGuid[{0}]",userGUID);
            }
            return dt;
        }
    }

    internal sealed class csEntityToken : csBase
    {
        internal csEntityToken() { }
        /// <summary>
        /// The return type is Object, but the value is either the string in the first column of the
        /// first row or null when the procedure name can't be resolved, no rows come back, or the
        /// read throws.
        /// </summary>
        internal Object getEntityTokens()
        {
            String entityTokenInfo = null;
            string sSPName = "";
            if(!GetSPToExecute("AppCIEntityTokenList", "99999999999999999999", ref sSPName))
            {
                return entityTokenInfo;
            }
            try
            {
                SqlCommand getEntityListCmd = new SqlCommand(sSPName);
                getEntityListCmd.CommandType = CommandType.StoredProcedure;
                // Both arguments are fixed, so every call asks the procedure for the same list.
                getEntityListCmd.Parameters.AddWithValue("@localeId",1);
                getEntityListCmd.Parameters.AddWithValue("@options",0);
                DataTable dTable =  doSelectCommand(getEntityListCmd);
                if(dTable != null && dTable.Rows != null && dTable.Rows.Count > 0)
                {
                    // The cast throws if the cell holds DBNull; the catch below logs it and the
                    // method returns null.
                    entityTokenInfo = (String)dTable.Rows[0][0];
                }
            }
            catch(Exception e)
            {
                EvDebugHelper.getLogger().DebugLvl("csEntityToken::getEntityTokens", 1, "Failed to get Entity list");
                EvDebugHelper.getLogger().logException("csEntityToken::getEntityTokens", e);
            }
            return entityTokenInfo;
        }

        /// <summary>
        /// Passes the caller's XML straight to the GetEntityExtractorInfo procedure and fills a
        /// fresh EntityDetailsResp from the XML in the first cell of the result. The response
        /// object is never null; when there are no rows or the call throws, it comes back unfilled.
        /// </summary>
        internal DM2ContentIndexingMsg.EntityDetailsResp GetEntityExtractorInfo(string strEntityDetails)
        {
            DM2ContentIndexingMsg.EntityDetailsResp entityDetailsResp =  new DM2ContentIndexingMsg.EntityDetailsResp();
            try
            {
                SqlCommand cmd = new SqlCommand("GetEntityExtractorInfo");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_xmlStr", strEntityDetails);
                DataTable dTable = doSelectCommand(cmd);
                if (dTable != null && dTable.Rows != null && dTable.Rows.Count > 0)
                {
                    string xmlStr = (string)dTable.Rows[0][0];
                    if(xmlStr != null)
                    {
                        // Logged at level 10 because the full response XML can be large.
                        EvDebugHelper.getLogger().DebugLvl("csEntityToken::GetEntityExtractorInfo", 10, " Response [" + xmlStr + "]");
                        // XMLHelper.ReadXml populates entityDetailsResp in place rather than
                        // returning a new object.
                        XMLHelper.ReadXml(xmlStr, entityDetailsResp);

                    }

                }
            }
            catch (Exception e)
            {
                EvDebugHelper.getLogger().DebugLvl("csEntityToken::GetEntityExtractorInfo", 1, "Failed to execute GetEntityExtractorInfo");
                EvDebugHelper.getLogger().logException("csEntityToken::GetEntityExtractorInfo", e);
            }
            return entityDetailsResp;
        }

    }
    internal sealed class csFastServer : csBase
    {
        #region enums
        /// <summary>
        /// Its name, via ToString, is used as a column name in the row filter of GetFastServers.
        /// </summary>
        enum Columns_GetFastServers
        {
            serverName
        }

        enum Columns_GetShareNamePair
        {
            dirName,
            shareName
        }

        #endregion

        #region constructors

        internal csFastServer() { ; }
        internal csFastServer(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        #endregion
        /// <summary>
        /// Returns the search server list from one of two procedures: the UI variant when
        /// returnValueForUI is true, otherwise the fast server list. dt starts as an empty table,
        /// so an unresolved procedure name yields an empty table rather than null.
        /// </summary>
        internal DataTable GetFastServers(bool returnAll, bool returnExchangeIndexServers = true, bool returnValueForUI = false, string userGuid = "")
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();

            DataTable dt2 = new DataTable();
            string sUserName = "", sPassword = "", sSPName = string.Empty;

            if (returnValueForUI)
            {
                sSPName = "AppGetSearchServerList";
            }
            else
            {
                sSPName = "AppGetFastServerList";
            }

            // The resolved procedure name is written into sUserName, which is then used as the
            // command text below.
            if (!GetSPToExecute(sSPName, "99999999999999999999", ref sUserName))
            {
                return dt;
            }

            try
            {
                SqlCommand cmd = new SqlCommand(sUserName);
                cmd.CommandType = CommandType.StoredProcedure;

                ExchangeServerDisplayMode serverDisplayMode = dmSetting.GetExchangeServerDisplayMode();

                // The exchange-index filter is sent only when the caller asks for exchange index
                // servers and the display mode setting has the OnlyJournalIndex flag; otherwise
                // the procedure uses its own default.
                if (returnExchangeIndexServers && serverDisplayMode.HasFlag(ExchangeServerDisplayMode.OnlyJournalIndex))
                {
                    cmd.Parameters.AddWithValue("@i_exchangeIndex", 1);//This enable displaying only index type. use ExchangeIndex = 1, ExchangeJournalIndex = 3 to get all indexes
                }


                if (returnValueForUI)
                {
                    // The user guid is added only for the UI procedure and only when non-empty, so
                    // the non-UI procedure never receives it.
                    if (!string.IsNullOrEmpty(userGuid))
                    {
                        //In UI we need to get all cloud engines from the ApplicationCloudSearchSrvAssoc(xfer)
                        cmd.Parameters.AddWithValue("@i_userGUID", userGuid);
                    }
                }
                dt = doSelectCommand(cmd);

                // When returnAll is false, rows missing a server name or an engine name are
                // dropped before the table is returned.
                if (!returnAll)
                {
                    //Check for any error from the dm sp and remove those entries. we don't want to flood the client with
                    // bad datasource id
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        // DataColumn expression syntax: ISNULL turns a null cell into '' and LEN
                        // of '' is 0, so a row with serverName null or "" (or engineName null or
                        // "") matches. The two column names come from different enums, this
                        // class's and dmFastServer's.
                        string query = string.Format(" LEN(ISNULL({0},'')) = 0 OR LEN(ISNULL({1},'')) = 0 ", Columns_GetFastServers.serverName.ToString(), dmFastServer.Columns_GetFastServers.engineName.ToString());

                        // Select returns a separate array of matches, which lets the loop below
                        // remove rows without modifying the collection it is iterating.
                        DataRow[] result = dt.Select(query);

                        foreach (DataRow row in result)
                        {
                            dt.Rows.Remove(row);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogCommandError(sPassword, e, logger,"csFastServer::GetFastServers");
            }
            return dt;
        }

        /// <summary>
        /// Reads the first row of DCGetSearchServer into a CIServer, replacing each DBNull column
        /// with "" or 0. The result is null when the row has no URL or a zero client id, or when an
        /// exception is caught.
        /// </summary>
        internal DM2ContentIndexingMsg.CIServer getDownloadCenterCloud()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DM2ContentIndexingMsg.CIServer ciserver = null;
            try
            {
                SqlCommand cmd = new SqlCommand("DCGetSearchServer")
                {
                    CommandType = CommandType.StoredProcedure
                };

                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    ciserver = new DM2ContentIndexingMsg.CIServer();
                    ciserver.cIServerURL = row[dmFastServer.Columns_GetFastServers.serverName.ToString()] != DBNull.Value ? row[dmFastServer.Columns_GetFastServers.serverName.ToString()].ToString() : string.Empty;
                    ciserver.clientId = row[dmFastServer.Columns_GetFastServers.clientId.ToString()] != DBNull.Value ? (int)row[dmFastServer.Columns_GetFastServers.clientId.ToString()] : 0;
                    ciserver.clientName = row[dmFastServer.Columns_GetFastServers.clientName.ToString()] != DBNull.Value ? row[dmFastServer.Columns_GetFastServers.clientName.ToString()].ToString() : string.Empty;
                    ciserver.cloudID = row[dmFastServer.Columns_GetFastServers.cloudId.ToString()] != DBNull.Value ? (int)row[dmFastServer.Columns_GetFastServers.cloudId.ToString()] : 0;
                    // baseport is parsed from its string form, so a non-numeric value throws and
                    // lands in the catch, making the result null.
                    ciserver.basePort = row[dmFastServer.Columns_GetFastServers.baseport.ToString()] != DBNull.Value ? int.Parse(row[dmFastServer.Columns_GetFastServers.baseport.ToString()].ToString()) : 0;
                    ciserver.hostName = row[dmFastServer.Columns_GetFastServers.hostName.ToString()] != DBNull.Value ? row[dmFastServer.Columns_GetFastServers.hostName.ToString()].ToString() : string.Empty;
                    ciserver.version = row[dmFastServer.Columns_GetFastServers.version.ToString()] != DBNull.Value ? row[dmFastServer.Columns_GetFastServers.version.ToString()].ToString() : string.Empty;
                    ciserver.context = row[dmFastServer.Columns_GetFastServers.context.ToString()] != DBNull.Value ? row[dmFastServer.Columns_GetFastServers.context.ToString()].ToString() : string.Empty;
                }
                // A server without a URL or client id is treated as unusable, so it is logged and
                // discarded instead of being returned half-filled.
                if (string.IsNullOrEmpty(ciserver.cIServerURL) || ciserver.clientId == 0)
                {
                    logger.DebugLvl("csFastServer::getDownloadCenterCloud", 1, "Got invalid Download Center cloud info from database. CIServerURL:[{0}], clientId:[{1}], port:[{2}]", ciserver.cIServerURL, ciserver.clientId, ciserver.basePort);
                    ciserver = null;
                }
            }
            catch (Exception e)
            {
                logger.logException("csFastServer::getDownloadCenterCloud", e);
            }
            return ciserver;
        }

        /// <summary>
        /// Builds the role lookup call and returns the XML text that readXMLFromCommand produces.
        /// Nothing here catches exceptions, so database errors reach the caller.
        /// </summary>
        internal string getEngineInfoByRole(int subClientId, string roleName, string useCorePrefix = "", int cloudId = 0, DM2ContentIndexingMsg.CIServers ciServers = null, int? includeSearchEngine = null)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            SqlCommand cmd = null;

            logger.DebugLvl("csFastServer::getEngineInfoByRole", 2, "Executing CS db call to fetch server list for subclientid: {0}, role: {1}, useCorePrefix: {2}", subClientId, roleName, useCorePrefix);

            cmd = new SqlCommand("AppGetAnalyticsServerByRole");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_SubClientId", subClientId);
            cmd.Parameters.AddWithValue("@i_RoleName", roleName);
            cmd.Parameters.AddWithValue("@i_CorePrefix", useCorePrefix);
            cmd.Parameters.AddWithValue("@i_CloudId", cloudId);
            // The search engine flag is sent only when the caller supplies it; a null leaves the
            // procedure's own default in place.
            if(includeSearchEngine != null)
            {
                cmd.Parameters.AddWithValue("@i_includeSearchEngine", includeSearchEngine);
            }
            if (ciServers != null)
            {
                // The CIServers object is sent as encoded XML, and only when one is given.
                cmd.Parameters.AddWithValue("@i_ciServerXML", XMLHelper.encode(ciServers));
            }
            return readXMLFromCommand(cmd);
        }

        /// <summary>
        /// Calls the procedure with an input/output XML parameter seeded with an empty CIServers
        /// document and returns what that parameter holds after the call, as a string, or null if
        /// its value is null. The result set from doSelectCommand is ignored.
        /// </summary>
        internal string AppGetExchangeVirtualClouds(int cloudId)
        {
            LogUtil.getLogger().DebugLvl("AppGetExchangeVirtualCloud", 2, string.Format("Executing CS db call to get exchange virtual cloud [{0}] to search engine assoc ", cloudId));

            SqlCommand cmd = new SqlCommand("AppGetExchVirtualClouds");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_includeSearchEngine", 1);

            DM2ContentIndexingMsg.CIServers ciServers = new DM2ContentIndexingMsg.CIServers();

            SqlParameter op = new SqlParameter();
            op.SqlDbType = SqlDbType.Xml;
            op.Direction = ParameterDirection.InputOutput;
            op.ParameterName = "@i_ciServerXML";
            op.Value = XmlManagedMsg.XMLEncoder.encode(ciServers);

            cmd.Parameters.Add(op);
            doSelectCommand(cmd);
            return op?.Value?.ToString();
        }



        /// <summary>
        /// Returns the cloud id from the first row, or 0 when no rows come back or the cloudId
        /// column is DBNull. Errors are not caught.
        /// </summary>
        internal int getCloudId(int subClientId, int backupsetId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int cloudId = 0;
            logger.DebugLvl("csFastServer::getCloudId", 2, string.Format("Executing CS db call to fetch clouldid for subclientid: {0} and backupsetId: {1}", subClientId, backupsetId));

            SqlCommand cmd = new SqlCommand("AppGetCloudId");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_subclientId", subClientId);
            cmd.Parameters.AddWithValue("@i_backupSetId", backupsetId);

            DataTable dt =  doSelectCommand(cmd);
            // A null table or a table with zero rows both take the else branch and are logged at
            // level 1.
            if(dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if(row["cloudId"] != DBNull.Value)
                {
                    cloudId = Convert.ToInt32(row["cloudId"]);
                    logger.DebugLvl("csFastServer::getCloudId", 4, string.Format("Got clouldid: {0} for subclientid: {1} and backupsetid: {2}", cloudId, subClientId, backupsetId));
                }
            }
            else
            {
                logger.DebugLvl("csFastServer::getCloudId", 1, string.Format("Unable to get clouldid for subclientid: {0} and backupsetid {1} as stored procedure did not return any data.", subClientId, backupsetId));

            }
            return cloudId;
        }

        internal DataTable GetPreferredClientsForCloudId(int cloudId, string type, DM2WebLib.DM2PreferredClientSortClause sortClause)
        {
            SqlCommand cmd = new SqlCommand("DM2GetPreferredClientIdForCloudId");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_Type",type);
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            // The sort clause is sent as its integer enum value, so the procedure must interpret
            // the same numbering.
            cmd.Parameters.AddWithValue("@i_orderByClause", (int)sortClause);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Sends the client ids as a table-valued parameter of type dbo.Identifiers. When the
        /// converted table is null or has no rows, no query runs and null is returned; exceptions
        /// are logged and also give null.
        /// </summary>
        internal DataTable GetFLAServers(List<int> clientIdList)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = null;
            try
            {
                DataTable dtblIds = convertListToDataTable(clientIdList);
                if (dtblIds != null && dtblIds.Rows.Count > 0)
                {
                    SqlCommand cmd = new SqlCommand("AppGetFLAServerList");
                    cmd.CommandType = CommandType.StoredProcedure;
                    var uddtParam = cmd.Parameters.AddWithValue("@i_clientIdTbl", dtblIds);
                    // Structured plus TypeName is what makes ADO.NET pass the DataTable as a
                    // user-defined table type; without them AddWithValue could not map a
                    // DataTable.
                    uddtParam.SqlDbType = SqlDbType.Structured;
                    uddtParam.TypeName = "dbo.Identifiers";
                    dt = doSelectCommand(cmd);
                }
            }
            catch (Exception e)
            {
                logger.logException("csFastServer::GetFLAServers", e);
            }
            return dt;
        }

        /// <summary>
        /// Returns null for a null or empty id list or on an exception; otherwise the table from
        /// the procedure.
        /// </summary>
        internal DataTable GetMathAnalyticsServer(List<int> idList, DM2ContentIndexingMsg.SearchReqType reqType)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (idList != null && idList.Count > 0)
            {
                try
                {
                    // The ids go to the procedure as one comma-separated string, e.g. [3, 7]
                    // becomes "3,7".
                    string idListStr = string.Join(",", idList.ToArray());
                    logger.DebugLvl("csFastServer::GetMathAnalyticsServer", 5, " ListIDs : [{0}]", idListStr);

                    SqlCommand cmd = new SqlCommand("AppGetROCServerList");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@i_id", idListStr);
                    cmd.Parameters.AddWithValue("@i_searchReqType", (int)reqType);
                    return doSelectCommand(cmd);
                }
                catch (Exception e)
                {
                    logger.logException("csFastServer::GetMathAnalyticsServer", e);
                }
            }
            return null;
        }
        /// <summary>
        /// Runs only for a positive simPackageId; otherwise, or on an exception, it returns null.
        /// </summary>
        internal DataTable GetAnalyticsEngineOfSimPackageType(int simPackageId, string roleType = null, ApiMsg.ContentIndexing_Target_App appType = ApiMsg.ContentIndexing_Target_App.None)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = null;
            string simPackage = string.Empty;

            try
            {
                if (simPackageId > 0)
                {
                    // For Fabric or File apps a fixed list of ids replaces simPackageId, which
                    // then only has to be positive. For any other app type the list is just the
                    // given id, e.g. 42 becomes "42".
                    if (appType == ApiMsg.ContentIndexing_Target_App.Fabric || appType == ApiMsg.ContentIndexing_Target_App.File)
                        simPackage = string.Join(",", new int[] { 252, 1174, 263, 1156 });


                    else
                        simPackage = string.Join(",", new int[] { simPackageId });

                    logger.DebugLvl("csFastServer::GetAnalyticsEngineOfSimPackageType", 5, " simPackageIds : [{0}]", simPackage);

                    SqlCommand cmd = new SqlCommand("DM2GetAnalyticsEngineOfSimPackageType");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@i_simPackageIds", simPackage);
                    // A null role type is sent as an empty string rather than a database null.
                    cmd.Parameters.AddWithValue("@i_roleType", roleType ?? String.Empty);
                    dt = doSelectCommand(cmd);
                }
            }
            catch (Exception e)
            {
                logger.logException("csFastServer::GetAnalyticsEngineOfSimPackageType", e);
            }
            return dt;
        }

        /// <summary>
        /// Same pattern as GetMathAnalyticsServer: the cloud ids are joined with commas, e.g. [1,
        /// 2] becomes "1,2", and a null or empty list or an exception gives null.
        /// </summary>
        internal DataTable GetEntityExtractionServers(List<int> ciCloudIDList)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (ciCloudIDList != null && ciCloudIDList.Count > 0)
            {
                try
                {
                    string strCI_CloudIDs = string.Join(",", ciCloudIDList.ToArray());
                    logger.DebugLvl("csFastServer::GetEntityExtractionServers", 5, " CI cloudIDs: [{0}]", strCI_CloudIDs);

                    SqlCommand cmd = new SqlCommand("AppGetEntityServerList");
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@i_cloudIdList", strCI_CloudIDs);
                    return doSelectCommand(cmd);
                }
                catch (Exception e)
                {
                    logger.logException("csFastServer::GetEntityExtractionServers", e);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the share name pairs for a client and app type; on an exception the empty table
        /// created here is returned instead of null.
        /// </summary>
        internal DataTable GetShareNamePair(int clientId, int appTypeId)
        {
            LogUtil.getLogger().DebugLvl("csFastServer::GetShareNamePair", 5, "Received input param: clientId [{0}], appTypeId[{1}]", clientId, appTypeId);
            DataTable dt = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand("AppGetShareNamePairInfo");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_ClientId", clientId);
                cmd.Parameters.AddWithValue("@i_AppTypeId", appTypeId);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("csFastServer::GetShareNamePair", e);
            }
            return dt;
        }

        /// <summary>
        /// Returns cloudId and flags for clouds whose flags equal exactly 2 or 4, so a cloud whose
        /// flags combine other bits is not matched. NOLOCK reads without shared locks and can see
        /// uncommitted rows. An exception leaves the empty table.
        /// </summary>
        internal DataTable GetExchangeIndexServerClouds()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand("select cloudId, flags from DM2Cloud(NOLOCK) where flags in (@journalIndex, @mailboxIndex) ");
                cmd.Parameters.AddWithValue("@journalIndex", 2);
                cmd.Parameters.AddWithValue("@mailboxIndex", 4);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("csFastServer::IsExchangeIndexServer", e);
            }
            return dt;
        }

        /// <summary>
        /// Argument names map to values in the Hashtable, and executeXMLOnSP runs the procedure
        /// with them and supplies the result object.
        /// </summary>
        internal object GetSharepointInfo(int ClientId)
        {
            Hashtable arguments = new Hashtable();
            arguments.Add("@i_clientId", ClientId);
            return executeXMLOnSP("DM2GetSharePointClientProp", arguments);
        }

        /// <summary>
        /// Returns every review set engine the procedure lists, or null if the call throws.
        /// </summary>
        internal DataTable getAllReviewSetServers()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            try
            {
                SqlCommand cmd = new SqlCommand("DM2GetReviewSetEngine");
                cmd.CommandType = CommandType.StoredProcedure;
                return doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logger.logException("csFastServer::getAllReviewSetServers", e);
            }
            return null;

        }

        /// <summary>
        /// Returns the engines of the given type visible to userId, or null if the call throws.
        /// </summary>
        internal DataTable GetAnalyticsEngineByType(string type, int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            try
            {
                SqlCommand cmd = new SqlCommand("DM2GetAllAnalyticsEngine");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_Type", type);
                cmd.Parameters.AddWithValue("@i_userId", userId);
                return doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logger.logException("csFastServer::getAllAnalyticsEngines", e);
            }
            return null;
        }

        /// <summary>
        /// Calls the scalar SQL function through a SELECT. The result is "" when no row comes back
        /// or the call throws; Convert.ToString also turns a DBNull result into "".
        /// </summary>
        internal string GetDefaultAnalyticsIndexPath(int clientID, string suffixPath)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string defaultAnIndexPath = "";

            try
            {
                SqlCommand cmd = new SqlCommand("SELECT dbo.GetDefaultAnalyticsIndexPath(@i_clientID, @i_suffixPath)")
                {   
                    CommandType = CommandType.Text
                };
                cmd.Parameters.AddWithValue("@i_clientID", clientID);
                cmd.Parameters.AddWithValue("@i_suffixPath", suffixPath);

                DataTable table = doSelectCommand(cmd);
                // The null-conditional chain makes a null table or null Rows compare as false
                // instead of throwing.
                if(table?.Rows?.Count > 0)
                {
                    defaultAnIndexPath = Convert.ToString(table.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                logger.logException("csFastServer::GetDefaultAnalyticsIndexPath", e);
            }
            return defaultAnIndexPath;
        }
    }

    internal sealed class csFla : csBase
    {
        /// <summary>
        /// Returns the distinct client ids of the named group. The match ignores case because both
        /// the input and CG.name are lowercased; DISTINCT keeps a client listed once even if it is
        /// associated more than once. A null name throws before any query runs.
        /// </summary>
        public System.Data.DataTable GetClientsByClientGroup(string clientGroupName)
        {
            SqlCommand cmd;
            string strQuery = "select distinct CGA.clientId from APP_ClientGroupAssoc CGA inner join app_clientgroup CG on CGA.clientGroupId = CG.id where lower(CG.name)=@clientGroupName";
            cmd = new SqlCommand(strQuery);

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@clientGroupName", clientGroupName.ToLower().ToString());
            return doSelectCommand(cmd);
        }
    }

    internal class csGlobalParam : csBase
    {
        #region unique to globalparam

        /// <summary>
        /// The member names double as result column names when reading a parameter row.
        /// </summary>
        public enum Columns_GetGlobalParam
        {
            value,
            name
        }

        #endregion

        #region constructors

        internal csGlobalParam() { ; }
        internal csGlobalParam(dbBase v)
        {
            foreach (string key in v.dmKeys()) { this[key] = v[key]; }
        }

        #endregion

        /// <summary>
        /// Fetches several global parameters in one call from a comma-separated list of names. No
        /// exception handling.
        /// </summary>
        internal DataTable GetGlobalParams(string commaSeparatedNames)
        {
            SqlCommand cmd = new SqlCommand("AppGetGlobalParams");
            cmd.CommandType = CommandType.StoredProcedure;

            SqlParameter param = new SqlParameter("@i_paramNames", SqlDbType.VarChar);
            // Size -1 makes the parameter varchar(max), so a long name list is not cut to a
            // default length.
            param.Size = -1;
            param.Value = commaSeparatedNames;

            cmd.Parameters.Add(param);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns the raw value object of one global parameter, or null when the name is null or
        /// empty, the procedure name can't be resolved, no row comes back, the value is DBNull, or
        /// the call throws. Callers must convert the object themselves.
        /// </summary>
        internal object GetGlobalParam(string paramName)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            object paramvalue = null;
            if (string.IsNullOrEmpty(paramName))
            {
                return paramvalue;
            }
            DataTable dt = new DataTable();

            string sSPName = "";
            if (!GetSPToExecute("AppGetGlobalParam", "99999999999999999999", ref sSPName))
            {
                return paramvalue;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(sSPName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_paramName", paramName);
                dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    if (dt.Rows[0][Columns_GetGlobalParam.value.ToString()] != DBNull.Value)
                        paramvalue = dt.Rows[0][Columns_GetGlobalParam.value.ToString()];
                }
            }
            catch (Exception e)
            {
                logger.logException("csGlobalParam::GetGlobalParam", e);
            }
            // Logged in every case that reaches here, including failures, with "NULL VALUE"
            // standing in for a missing result.
            logger.DebugLvl("csGlobalParam::GetGlobalParam", 5, "Got paramName [{0}] paramValue [{1}]", paramName, paramvalue != null ? paramvalue.ToString() : "NULL VALUE");
            return paramvalue;
        }

        /// <summary>
        /// Upserts one global parameter with a single MERGE and returns what doCommand returns, or
        /// false for bad input or an exception. A whitespace-only name or a null value is rejected;
        /// an empty string value is accepted.
        /// </summary>
        internal bool UpdateGlobalParam(string paramName,string value, bool updateModifiedTime = true)
        {
            string FuncName = "csGlobalParam::UpdateGlobalParam";
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(paramName) || value == null)
                {
                    LogUtil.getLogger().Error(FuncName, "Invalid paramname and value supplied");
                    return result;
                }
                else
                {
                    System.Text.StringBuilder query = new System.Text.StringBuilder();
                    query.Append(" MERGE GXGlobalParam AS TARGET ");
                    // The two parameters become a one-row SOURCE, so each call matches or inserts
                    // exactly that one name.
                    query.Append(" USING (SELECT @paramName,@paramValue) AS SOURCE(paramName,paramValue) ");
                    query.Append(" ON ( TARGET.name = SOURCE.paramName) ");
                    query.Append(" WHEN MATCHED THEN " + "\tUPDATE SET value = paramValue");
                    // When updateModifiedTime is false an existing row keeps its old modified time
                    // and only its value changes.
                    if (updateModifiedTime)
                        query.Append(", modified = dbo.GetUnixTime(GETDATE()) ");
                    query.Append(" WHEN NOT MATCHED THEN  ");
                    query.Append(" \tINSERT (name, created, modified, value)  ");
                    // A new row gets created set to the current Unix time and modified set to 0,
                    // whatever updateModifiedTime says.
                    query.Append(" \tVALUES(paramName, dbo.GetUnixTime(GETDATE()), 0, paramValue); ");
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = query.ToString();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@paramName", paramName);
                    cmd.Parameters.AddWithValue("@paramValue", value);
                    result = doCommand(cmd);
                    LogUtil.getLogger().DebugLvl(FuncName, 1, "Modified on param name [{0}] and value [{1}] returned {2}", paramName, value, result);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(FuncName, e);
            }
            return result;
        }
    }

    internal class csIndexing : csBase
    {
        /// <summary>
        /// Stores the schema XML through the procedure using an Xml-typed parameter, and returns
        /// the result of doCommand. No exception handling.
        /// </summary>
        internal bool UpdateSolrConfigInfo(string schemaInfoXml)
        {
            SqlCommand cmd = new SqlCommand("DCUpdateSolrConfInfo");
            cmd.CommandType = CommandType.StoredProcedure;

            var schemainfoparam = cmd.Parameters.Add("@i_xml", SqlDbType.Xml);
            schemainfoparam.Value = schemaInfoXml;
            return doCommand(cmd);
        }

        /// <summary>
        /// Returns the non-empty entity names for one data source and entity type. A null table
        /// gives null, while a table with no rows gives an empty list, so callers must handle both.
        /// </summary>
        internal List<string> GetEntityName(int datasourceId, int entityType)
        {
            List<string> entityNameList = null;
            SqlCommand cmd = new SqlCommand("SELECT EntityName FROM DCSolrConfigInfo WITH (NOLOCK) WHERE DataSourceId = @i_datasourceId AND EntityType = @i_entityType");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            cmd.Parameters.AddWithValue("@i_entityType", entityType);

            DataTable dataTable = doSelectCommand(cmd);
            if(dataTable != null && dataTable.Rows != null)
            {
                // Field<string> maps DBNull to null, and the Where then drops nulls and empty
                // names.
                entityNameList = dataTable.AsEnumerable()
                                .Select(i => i.Field<string>("EntityName"))
                                .Where(i => !String.IsNullOrEmpty(i))
                                .ToList();
            }
            return entityNameList;
        }

        internal DataTable GetEntityHashInfos(int datasourceId, int entityType)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            string query = "SELECT EntityType, EntityName, HashInfo, Status FROM DCSolrConfigInfo WITH (NOLOCK) WHERE DataSourceId = @i_datasourceId ";
            if(entityType > 0)
            {
                query = string.Format("{0} AND EntityType = @i_entityType", query);
                cmd.Parameters.AddWithValue("@i_entityType", entityType);
            }
            // The text is set only after the optional clause is appended, so the command carries
            // the final query.
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            return doSelectCommand(cmd);
        }
    }

    internal class csDataSourceRoutesHandler: csBase
    {
        /// <summary>
        /// Encodes the whole request to XML and passes it as the procedure's single argument; the
        /// returned table comes straight from doSelectCommand. No exception handling.
        /// </summary>
        public DataTable GetRoutes(DM2ContentIndexingMsg.SEGetDataSourceRoutesReq req)
        {
            SqlCommand cmd = new SqlCommand("SEGetDataSourceRoutes");
            cmd.CommandType = CommandType.StoredProcedure;


            string ReqXml = XmlManagedMsg.XMLEncoder.encode(req);

            cmd.Parameters.AddWithValue("@i_xml",ReqXml);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Creates routes the same way as GetRoutes, one XML argument built from the request, and
        /// returns whatever table the procedure produces.
        /// </summary>
        public DataTable CreateRoutes(DM2ContentIndexingMsg.SEDataSourceRoutesFDS req)
        {
            SqlCommand cmd = new SqlCommand("SECreateDataSourceRoutes");
            cmd.CommandType = CommandType.StoredProcedure;


            string ReqXml = XmlManagedMsg.XMLEncoder.encode(req);

            cmd.Parameters.AddWithValue("@i_xml", ReqXml);

            return doSelectCommand(cmd);
        }

    }
}

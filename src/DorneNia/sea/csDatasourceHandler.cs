/*
 * Reads and writes search data-source records in SQL Server: connection properties, data sources,
 * schedules, types, entities, handlers and eDiscovery and job lookups. Each method builds its own
 * SqlCommand, either a stored procedure or parameterized text, runs it through the csBase helpers
 * doSelectCommand, readXMLFromCommand, executeScalar or doCommand, and turns the result into an
 * id, a DataTable, a string or an XML-decoded response object. Write methods share one pattern:
 * the procedure returns one row holding an id, an error code and a message, read by column names
 * taken from the private enums at the end; no row gives code 1002 and a caught exception gives
 * 1005. GetCloudId and GetCoreId are built on GetDataSourcesAsTbl, and GetDataSourceName and
 * GetDataSourceOwnerId are built on GetDSInfo. The class declares no fields, so calls share no
 * state and may run in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using XmlManagedMsg;
using DM2ContentIndexingMsg;
using System.Xml;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using CvEntitiesMsg;
using System.Data.Common;

namespace DM2WebDB.DorneNia.sea
{
    /// <summary>
    /// Every query goes through the command helpers inherited from csBase; the three inventory
    /// reader methods instead call dbBase.doSelectCommandReader with a connection string supplied
    /// by the caller.
    /// </summary>
    internal class csDatasourceHandler : csBase
    {
        /// <summary>
        /// Creates or updates a connection property through SEManageConnectionProperty and returns
        /// the o_connectionId from the first result row. The result is 0 when there is no row or an
        /// exception is caught. errorCode and errorMessage are always overwritten, either from the
        /// row or with 1002 or 1005, so their incoming values never survive.
        /// </summary>
        public int UpdateConnectionProperties(SEConnectionProperty connectionProperty, int userId, ref int errorCode, ref string errorMessage)
        {
            string strMethodName = "csDatasourceHandler:UpdateConnectionProperties";
            int propertyId = 0;
            try
            {
                // All nine fields of connectionProperty are passed as they are, password included;
                // whether connectionId selects an update or an insert is decided inside the
                // procedure.
                SqlCommand oCmd = new SqlCommand("SEManageConnectionProperty") { CommandType = System.Data.CommandType.StoredProcedure };
                oCmd.Parameters.AddWithValue("@i_connectionName", connectionProperty.connectionName);
                oCmd.Parameters.AddWithValue("@i_userId", userId);
                oCmd.Parameters.AddWithValue("@i_connectionId", connectionProperty.connectionId);
                oCmd.Parameters.AddWithValue("@i_machineName", connectionProperty.machineName);
                oCmd.Parameters.AddWithValue("@i_userName", connectionProperty.username);
                oCmd.Parameters.AddWithValue("@i_password", connectionProperty.password);
                oCmd.Parameters.AddWithValue("@i_domain", connectionProperty.domain);
                oCmd.Parameters.AddWithValue("@i_port", connectionProperty.port);
                oCmd.Parameters.AddWithValue("@i_url", connectionProperty.url);
                oCmd.Parameters.AddWithValue("@i_attribute", connectionProperty.attribute);

                DataTable oResp = doSelectCommand(oCmd);
                // A null table and a table with zero rows are handled alike: both set 1002 with
                // "No response returned".
                if ((oResp != null) && (oResp.Rows.Count > 0))
                {
                    DataRow dr = oResp.Rows[0];
                    // Column names come from ESEManageConnectionProperty.ToString(), so each enum
                    // member must match a result column exactly; a NULL id or code is read as 0
                    // through GetValueOrDefault.
                    propertyId = dr.Field<int?>(ESEManageConnectionProperty.o_connectionId.ToString()).GetValueOrDefault();
                    errorCode = dr.Field<int?>(ESEManageConnectionProperty.o_errorCode.ToString()).GetValueOrDefault();
                    errorMessage = dr.Field<string>(ESEManageConnectionProperty.o_errorMsg.ToString());
                }
                else
                {
                    errorCode = 1002;
                    errorMessage = "No response returned";
                }
            }
            catch (Exception ex) 
            {
                // Any exception thrown while building or running the command lands here;
                // propertyId stays 0 and the exception text becomes the error message.
                LogUtil.getLogger().logException(strMethodName, ex);
                errorCode = 1005;
                errorMessage = ex.Message;
            }

            // This debug line sits after the try/catch, so it logs the outcome of success, the
            // empty result and the exception alike.
            LogUtil.getLogger().DebugLvl(strMethodName, 2, "Response values., propertyId [{0}], errorCode [{1}], errorMessage [{2}]", propertyId, errorCode, errorMessage);
            return propertyId;
        }

        /// <summary>
        /// Returns connection properties owned by userId, narrowed to one ConnPropId when
        /// connectionPropId is positive; with 0 or less, every row the user owns comes back. The
        /// Password column is part of the result.
        /// </summary>
        public DataTable GetConnectionProperties(int userId, int connectionPropId)
        {
            SqlCommand cmd = new SqlCommand();
            string sqlCmd = "SELECT S.ConnPropId, S.ConnName, S.MachineName, S.UserName, S.Password, S.Domain, " +
                            "S.Port, S.URL, S.OwnerUserID, S.CreateTime, S.attribute, S.ModifiedTime " +
                            "FROM SEConnectionProperty AS S WITH (NOLOCK) WHERE S.OwnerUserID = @i_userId";
            // The extra condition and its parameter are added together, so the SQL never names
            // @i_connectionId unless that parameter exists. For example, (5, 12) queries
            // OwnerUserID 5 AND ConnPropId 12, while (5, 0) queries only OwnerUserID 5.
            if (connectionPropId > 0)
            {
                sqlCmd += " AND S.ConnPropId = @i_connectionId";
                cmd.Parameters.AddWithValue("@i_connectionId", connectionPropId);
            }
            cmd.CommandText = sqlCmd;
            cmd.CommandType = System.Data.CommandType.Text;
            // The parameter collection is independent of CommandText, so adding @i_userId after
            // the text is set has the same effect as adding it first.
            cmd.Parameters.AddWithValue("@i_userId", userId);

            DataTable dtRes = doSelectCommand(cmd);
            return dtRes;
        }

        /// <summary>
        /// Serializes the whole SEDataSource to XML with XMLEncoder and sends it, together with the
        /// type name, to SECreateDataSource. It returns o_dataSourceId, or 0 on an empty result or
        /// an exception, and reports through errorCode and errorMessage the same way
        /// UpdateConnectionProperties does.
        /// </summary>
        public int UpdateDataSource(SEDataSource ds, int userId, int coreId, ref int errorCode, ref string errorMessage)
        {
            string strMethodName = "csDatasourceHandler:UpdateDataSource";
            int dataSourceId = 0;
            try
            {
                // Encoding happens inside the try, so a serialization failure is reported as 1005
                // and not thrown to the caller.
                string xmlText = XMLEncoder.encode(ds);
                SqlCommand oCmd = new SqlCommand("SECreateDataSource") { CommandType = System.Data.CommandType.StoredProcedure };
                oCmd.Parameters.AddWithValue("@i_coreId", coreId);
                oCmd.Parameters.AddWithValue("@i_userId", userId);
                // The type is sent as the enum member name from ToString(), not as its numeric
                // value.
                oCmd.Parameters.AddWithValue("@i_typeName", ds.datasourceType.ToString());
                oCmd.Parameters.AddWithValue("@i_xmlText", xmlText);

                DataTable oResp = doSelectCommand(oCmd);
                if ((oResp != null) && (oResp.Rows.Count > 0))
                {
                    DataRow dr = oResp.Rows[0];
                    dataSourceId = dr.Field<int?>(ESECreateDataSource.o_dataSourceId.ToString()).GetValueOrDefault();
                    errorCode = dr.Field<int?>(ESECreateDataSource.o_errorCode.ToString()).GetValueOrDefault();
                    errorMessage = dr.Field<string>(ESECreateDataSource.o_errorMsg.ToString());
                }
                else
                {
                    errorCode = 1002;
                    errorMessage = "No response returned";
                }
            }
            catch (Exception ex) 
            {
                LogUtil.getLogger().logException(strMethodName, ex);
                errorCode = 1005;
                errorMessage = ex.Message;
            }
            LogUtil.getLogger().DebugLvl(strMethodName, 2, "Response values., DatasourceId [{0}], errorCode [{1}], errorMessage [{2}]", dataSourceId, errorCode, errorMessage);
            return dataSourceId;
        }

        /// <summary>
        /// Calls SEGetDataSources in its XML form and decodes the result into a GetCollectionsResp.
        /// When the procedure returns no XML, the caller gets a new, empty response object rather
        /// than null.
        /// </summary>
        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, string type,
                                                 int summary, int cloudId, int permissionType,
                                                 bool retrieveOnlyIfHandlerExists, bool ignoreFedSearch,
                                                 bool ignoreMarkedForDelete, string dsList = null)
        {
            GetCollectionsResp getCollectionResp = new GetCollectionsResp();
            SqlCommand cmd = new SqlCommand("SEGetDataSources");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            cmd.Parameters.AddWithValue("@i_coreId", coreId);
            cmd.Parameters.AddWithValue("@i_type", type);
            // Any positive summary value becomes 1 for @i_ignoreInfo, and zero or a negative value
            // becomes 0; the booleans below are mapped to 1/0 in the same way.
            cmd.Parameters.AddWithValue("@i_ignoreInfo", (summary > 0 ? 1 : 0));
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_permission", permissionType);
            cmd.Parameters.AddWithValue("@i_OnlyIfHandlers", (retrieveOnlyIfHandlerExists ? 1 : 0));
            cmd.Parameters.AddWithValue("@i_IgnoreFedSearch", (ignoreFedSearch ? 1 : 0));
            // A null dsList is sent as an empty string, so @i_datasourceIds always carries a
            // value.
            cmd.Parameters.AddWithValue("@i_datasourceIds", (dsList == null ? string.Empty : dsList));
            cmd.Parameters.AddWithValue("@i_ignoreMarkedForDelete", (ignoreMarkedForDelete ? 1 : 0));

            string xmlData = readXMLFromCommand(cmd);
            if (!string.IsNullOrEmpty(xmlData))
            {
                // The decoded object is cast with as, so if ReadXml returns an object of another
                // type the method returns null instead of throwing.
                getCollectionResp = XMLDecoder.ReadXml(xmlData, getCollectionResp) as GetCollectionsResp;
            }

            return getCollectionResp;
        }

        public DataTable GetDataSourcesAsTbl(int userId, int datasourceId, int coreId, int type,
                                             int cloudId, int permissionType, bool retrieveOnlyIfHandlerExists, bool ignoreMarkedForDelete)
        {
            SqlCommand cmd = new SqlCommand("SEGetDataSources") { CommandType = System.Data.CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_coreId", coreId);
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            // The numeric type is turned into its SEDSType name only when positive. For example,
            // type 0 sends an empty string, so no type filter is implied, while a positive value
            // sends the matching enum name. A value with no matching member would be sent as its
            // digits by ToString().
            cmd.Parameters.AddWithValue("@i_type", ((type > 0) ? ((SEDSType)type).ToString() : string.Empty));
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_flatTable", 1);
            cmd.Parameters.AddWithValue("@i_permission", permissionType);
            cmd.Parameters.AddWithValue("@i_OnlyIfHandlers", (retrieveOnlyIfHandlerExists ? 1 : 0));
            cmd.Parameters.AddWithValue("@i_ignoreMarkedForDelete", (ignoreMarkedForDelete ? 1 : 0));
            
            return doSelectCommand(cmd);
        }
        
        /// <summary>
        /// Returns the rows of SEGetDataSourceInfo for one data source as the given user sees it,
        /// without interpreting them.
        /// </summary>
        public DataTable GetDataSourceInfo(int datasourceId, int userId)
        {
            SqlCommand cmd = new SqlCommand("SEGetDataSourceInfo") { CommandType = System.Data.CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns a pair of (CloudID, ClientId) for a data source, taken from the first flat
        /// SEGetDataSources row. Both items are 0 when datasourceId is 0 or less, when no row
        /// matches, or when a column is NULL.
        /// </summary>
        internal Tuple<int, int> GetCloudId(int datasourceId, int coreId, int userId, bool ignoreMarkedForDelete)
        {
            int cloudId = 0;
            int umId = 0;
            if (datasourceId > 0)
            {
                // Only the data source id, core id and the delete flag narrow the lookup; type,
                // cloud id and permission are passed as 0 and retrieveOnlyIfHandlerExists as
                // false.
                DataTable dataSources = GetDataSourcesAsTbl(userId, datasourceId, coreId, 0, 0, 0, false, ignoreMarkedForDelete);
                if ((dataSources != null) && (dataSources.Rows.Count > 0))
                {
                    cloudId = dataSources.Rows[0].Field<int?>(DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.CloudID.ToString()).GetValueOrDefault();
                    umId = dataSources.Rows[0].Field<int?>(DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.ClientId.ToString()).GetValueOrDefault();
                }
            }
            
            return Tuple.Create(cloudId, umId);
        }
        
        /// <summary>
        /// Looks up the CoreId of a data source, returning 0 for an id of 0 or less, for no match
        /// or for a NULL column. The core filter is passed as 0 and ignoreMarkedForDelete as true.
        /// </summary>
        internal int GetCoreId(int datasourceId, int userId)
        {
            int coreId = 0;
            if (datasourceId <= 0)
            {
                return coreId;
            }

            DataTable dtDataSources = GetDataSourcesAsTbl(userId, datasourceId, 0, 0, 0, 0, false, true /* ignoreMarkedForDelete */);
            if ((dtDataSources != null) && (dtDataSources.Rows.Count > 0))
            {
                coreId = dtDataSources.Rows[0].Field<int?>(DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.CoreId.ToString()).GetValueOrDefault();
            }

            return coreId;
        }
        
        /// <summary>
        /// Returns the name held by GetDSInfo. This is null when the id is 0 or less or no row
        /// exists, because the property is then never assigned, and an empty string when the row
        /// exists with a NULL name.
        /// </summary>
        internal string GetDataSourceName(int datasourceId)
        {
            DBDataSourceInfo dsInfo = GetDSInfo(datasourceId);

            return dsInfo.DataSourceName;
        }
        
        /// <summary>
        /// Returns the owner id held by GetDSInfo, which is 0 when the id is 0 or less, when no row
        /// exists, or when the column is NULL.
        /// </summary>
        internal int GetDataSourceOwnerId(int datasourceId)
        {
            DBDataSourceInfo dsInfo = GetDSInfo(datasourceId);

            return dsInfo.OwnerUserId;
        }
        
        /// <summary>
        /// Always returns a new DBDataSourceInfo whose DataSourceId is the input. The name and
        /// owner are filled only when the id is positive and the SEDataSource row is found, so
        /// callers can't tell a missing row from an id of 0 by the id alone.
        /// </summary>
        internal DBDataSourceInfo GetDSInfo(int datasourceId)
        {
            DBDataSourceInfo dSource = new DBDataSourceInfo();
            dSource.DataSourceId = datasourceId;
            if (datasourceId > 0)
            {
                SqlCommand cmd = new SqlCommand("SELECT DataSourceName,OwnerUserID FROM SEDataSource WITH (NOLOCK) WHERE DataSourceId = @i_datasourceId") { CommandType = System.Data.CommandType.Text };
                cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            
                DataTable dataTable = doSelectCommand(cmd);

                if ((dataTable != null) && (dataTable.Rows.Count > 0))
                {
                    DataRow dataRow = dataTable.Rows[0];
                    // A NULL DataSourceName is stored as an empty string, which separates a found
                    // row from a missing one, where the name stays null.
                    dSource.DataSourceName = dataRow.Field<String>(DM2WebDB.sea.dbDatasourceHandler.ESEDataSource.DataSourceName.ToString()) ?? string.Empty;
                    dSource.OwnerUserId = dataRow.Field<int?>(DM2WebDB.sea.dbDatasourceHandler.ESEDataSource.OwnerUserID.ToString()).GetValueOrDefault();
                }
            }
            return dSource;
        }

        /// <summary>
        /// Sets the Attribute of a data source and records who changed it and when; the result of
        /// doCommand is returned as it is.
        /// </summary>
        internal bool UpdateDSStatus(int dsId, int attribute, int userId, string infoMsg)
        {
            // An attribute of 0 clears InformationMsg; any other value appends the message after a
            // ' -- ' separator. For example, an existing "A" with attribute 2 and message "disk
            // full" becomes "A -- disk_x0020_full". ModifiedTime is taken from the server clock in
            // UTC.
            SqlCommand updateCmd = new SqlCommand("UPDATE SEDataSource SET Attribute = ( @i_attribute )," +
                                                  "ModifiedBy = @i_userId, ModifiedTime = GETUTCDATE(), " +
                                                  "InformationMsg = CASE WHEN @i_attribute = 0 THEN '' ELSE ISNULL(InformationMsg,'') + ' -- ' + @i_failureMsg END " +
                                                  "WHERE DataSourceId =  @i_dsId") { CommandType = System.Data.CommandType.Text };
            // XmlConvert.EncodeName rewrites characters that are not valid in an XML name as
            // _xHHHH_ escapes, which is why a space is stored as _x0020_.
            updateCmd.Parameters.AddWithValue("@i_failureMsg", XmlConvert.EncodeName(infoMsg));
            updateCmd.Parameters.AddWithValue("@i_dsId", dsId);
            updateCmd.Parameters.AddWithValue("@i_attribute", attribute);
            updateCmd.Parameters.AddWithValue("@i_userId", userId);

            return doCommand(updateCmd);
        }

        /// <summary>
        /// Writes the schedule of a data source through SEUpdateDataSourceSchedule and returns
        /// ScheduleId, or 0 on an empty result or an exception. hour, minute, day and repeatUnits
        /// are passed through unchecked, so any range rules belong to the procedure.
        /// </summary>
        public int UpdateSchedule(int datasourceId, int repeatUnits, bool isactive, int hour, int minute, int day, ref int errorCode, ref string errorMessage)
        {
            string strMethodName = "csDatasourceHandler:UpdateSchedule";
            int scheduleId = 0;
            try
            {
                SqlCommand oCmd = new SqlCommand("SEUpdateDataSourceSchedule") { CommandType = System.Data.CommandType.StoredProcedure };
                oCmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
                oCmd.Parameters.AddWithValue("@i_repeatUnits", repeatUnits);
                oCmd.Parameters.AddWithValue("@i_status", (isactive ? 1 : 0));
                oCmd.Parameters.AddWithValue("@i_hour", hour);
                oCmd.Parameters.AddWithValue("@i_minute", minute);
                oCmd.Parameters.AddWithValue("@i_day", day);
                DataTable oResp = doSelectCommand(oCmd);
                if ((oResp != null) && (oResp.Rows.Count > 0))
                {
                    DataRow dr = oResp.Rows[0];
                    // Unlike the other write methods, this one names its result columns with
                    // string literals; they must match the procedure's column names exactly.
                    scheduleId = dr.Field<int?>("ScheduleId").GetValueOrDefault();
                    errorCode = dr.Field<int?>("ErrorCode").GetValueOrDefault();
                    errorMessage = dr.Field<string>("ErrorMsg");
                }
                else
                {
                    errorCode = 1002;
                    errorMessage = "No response returned";
                }
            }
            
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(strMethodName, ex);
                errorCode = 1005;
                errorMessage = ex.Message;
            }

            LogUtil.getLogger().DebugLvl(strMethodName, 2, "Response values., ScheduleId [{0}], errorCode [{1}], errorMessage [{2}]", scheduleId, errorCode, errorMessage);
            return scheduleId;
        }

        /// <summary>
        /// Deletes a data source through SEDeleteDatasource and reports the outcome only through
        /// errorCode and errorMessage: the return value is true on every path that doesn't throw.
        /// Nothing here catches exceptions, so database failures reach the caller.
        /// </summary>
        internal bool DeleteDataSource(int userId, int datasourceId, int coreId, bool forceDelete, int cloudId, ref int errorCode, ref string errorMessage)
        {
            SqlCommand cmd = new SqlCommand("SEDeleteDatasource") { CommandType = System.Data.CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            cmd.Parameters.AddWithValue("@i_coreId", coreId);
            // forceDelete is sent as 1 or 0.
            cmd.Parameters.AddWithValue("@i_forceDelete", forceDelete ? 1 : 0);
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            
            DataTable dtRes = doSelectCommand(cmd);
            if ((dtRes != null) && (dtRes.Rows.Count > 0))
            {
                DataRow dr = dtRes.Rows[0];
                errorCode = dr.Field<int?>("errorCode").GetValueOrDefault();
                errorMessage = dr.Field<string>("errorMsg");
            }
            else
            {
                errorCode = 1002;
                errorMessage = "No response returned";
            }

            return true;
        }

        /// <summary>
        /// Lists data source types, each with its parent's TypeName. The LEFT JOIN keeps types that
        /// have no parent, and ISNULL turns their ParentTypeName into an empty string. Types with
        /// the Attribute bit of value 4 set, or with Status equal to 1, are left out.
        /// </summary>
        internal DataTable GetDataSourceTypes()
        {
            string sql = "SELECT DT.TypeId, DT.TypeGuid, DT.TypeName, DT.Status, DT.Attribute, DT.ParentTypeGuid, ISNULL(LDT.TypeName,'') as ParentTypeName " +
                         "FROM SEDataSourceType as DT " +
                         "LEFT JOIN SEDataSourceType LDT ON DT.ParentTypeGuid = LDT.TypeGuid " +
                         "WHERE DT.Attribute & 4 <> 4 " +
                         "and DT.status <> 1";
            SqlCommand cmd = new SqlCommand(sql) { CommandType = System.Data.CommandType.Text };
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns the property names and attributes that apply to a type name. These are the
        /// properties mapped to the type itself or to its parent type, plus every property whose
        /// DSTypeAttribute is -1. Properties with the Attribute bit of value 4 set are excluded in
        /// both cases.
        /// </summary>
        internal DataTable GetDataSourceTypePropertyNames(string typeName)
        {
            // The CTE joins a type to map rows keyed by either its own TypeGuid or its
            // ParentTypeGuid, so inherited properties come back too. An unknown type name leaves
            // the CTE empty, and only the DSTypeAttribute -1 properties are returned.
            string sql = 
";WITH CTE AS" +
"( SELECT MAP.PropertyGuid " +
"from SEDataSourceType AS T " +
"INNER JOIN SEDataSourceTypePropertyMap AS MAP " +
"\tON (T.ParentTypeGuid = MAP.TypeGuid OR T.TypeGuid = MAP.TypeGuid) " +
"AND T.TypeName = @i_typeName" +
") " +
"SELECT P.PropertyName,P.Attribute FROM SEProperty AS P WITH (NOLOCK) WHERE P.Attribute & 4 != 4 AND " +
"( P.PropertyGuid IN (SELECT cte.PropertyGuid FROM CTE) OR P.DSTypeAttribute = -1 )";

            SqlCommand cmd = new SqlCommand(sql) { CommandType = System.Data.CommandType.Text };
            cmd.Parameters.AddWithValue("@i_typeName", typeName);
            
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns the numeric DataSourceType of a data source, or -1 when the id is 0 or less,
        /// when the query yields null, or when an exception is caught and logged.
        /// </summary>
        internal int GetDataSourceType(int datasourceId)
        {
            int dataSourceType = -1;
            string strMethodName = "csDatasourceHandler::GetDataSourceType";
            try
            {
                if (datasourceId > 0)
                {
                    string strParam = "@i_datasourceId";
                    // string.Format only puts the parameter name into the SQL text; the id itself
                    // travels as a typed Int parameter.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT DataSourceType FROM SEDataSource WITH (NOLOCK) WHERE DataSourceId = {0}", strParam));
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.Add(strParam, System.Data.SqlDbType.Int);
                    cmd.Parameters[strParam].Value = datasourceId;
                    var res = executeScalar(cmd);
                    if (res != null)
                    {
                        // If the column is NULL the scalar is DBNull, and Convert.ToInt32 throws
                        // InvalidCastException for it; the catch below then leaves the result at
                        // -1.
                        dataSourceType = Convert.ToInt32(res);                        
                    }
                }                
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException(strMethodName, ex);
            }
            return dataSourceType;
        }

        /// <summary>
        /// Returns at most one row, holding the appID and appSecret of the CC_OAuthApplication row
        /// for the provider that was created last; the result is empty when the provider has none.
        /// </summary>
        public DataTable GetApplicationDetails(int providerId)
        {
            SqlCommand cmd = new SqlCommand("select TOP 1 appID, appSecret from CC_OAuthApplication where umDSproviderId =@i_providerId order by created desc ") { CommandType = CommandType.Text };
            cmd.Parameters.AddWithValue("@i_providerId", providerId);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Runs GetEntitiesForEE and decodes its XML into a new EntityDetailsResp, which is
        /// returned empty when no XML comes back.
        /// </summary>
        public EntityDetailsResp GetEntity(int userId, int entityId, bool getDisabled, int eeEntityType = 0)
        {
            SqlCommand oCmd = new SqlCommand("GetEntitiesForEE");
            EntityDetailsResp result = new EntityDetailsResp();

            oCmd.CommandType = System.Data.CommandType.StoredProcedure;
            // With entityId at 0 or less, @i_entityId is not sent at all, so the procedure uses
            // its own default for that parameter.
            if (entityId > 0)
            {
                oCmd.Parameters.AddWithValue("@i_entityId", entityId);
            }
            oCmd.Parameters.AddWithValue("@i_userId", userId);
            oCmd.Parameters.AddWithValue("@i_getDisabled", getDisabled);
            oCmd.Parameters.AddWithValue("@i_eeEntityType", eeEntityType);
            string xmlData = readXMLFromCommand(oCmd);
            if (!string.IsNullOrEmpty(xmlData))
            {
                // ReadXml is given result to fill, and result is returned whatever ReadXml itself
                // returns.
                XMLDecoder.ReadXml(xmlData, result);
            }
            return result;
        }

        /// <summary>
        /// Sends an entity as XML to UpdateEntitiesForEE and returns the o_entityId from the first
        /// result row, or 0. On a caught exception only o_errorCode is set to 1005, so o_errorMsg
        /// keeps the value the caller passed in.
        /// </summary>
        public int UpdateEntityById(int userId, int entityId, EntityDetails entityDetails, int operationType, ref int o_errorCode, ref string o_errorMsg)
        {
            string strMethodName = "csDatasourceHandlder:UpdateEntityById";
            int dataSourceId = 0;

            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateEntitiesForEE");
                oCmd.CommandType = System.Data.CommandType.StoredProcedure;
                string xmlText = string.Empty;
                
                // For Pattern and Dictionary if contains dynamic regex then these entities should be global(not to be operated with sub entity type-Pattern_Element / Dictionary_Element).
                // If parent entity id = 0 or regex contains dynamic regex then subentity type should be global type.
                if (operationType == (int)EEEntityOperationType.CREATE && entityDetails.entityType != EEEntityType.VALIDATOR)
                {
                    // For a CREATE of any entity that is not a VALIDATOR, the type is replaced on
                    // the caller's own EntityDetails object, so the caller sees the changed type
                    // and parent id afterwards.
                    entityDetails.entityType = EEEntityType.GLOBAL;
                    if (!string.IsNullOrWhiteSpace(entityDetails.regularExpression))
                    {
                        // Example: a create with regex "\d{3}", parentEntityIdFieldSpecified true
                        // and parentEntityId 7 stays GLOBAL with parent 7; the same regex with
                        // parentEntityId 0 becomes FILE_GLOBAL with parent 0. A blank regex always
                        // leaves GLOBAL.
                        if(entityDetails.regularExpression.Contains("entity_regex") || !entityDetails.parentEntityIdFieldSpecified || entityDetails.parentEntityId == 0)
                        {
                            entityDetails.entityType = EEEntityType.FILE_GLOBAL;
                            entityDetails.parentEntityId = 0;
                        }
                    }                    
                }
                xmlText = XMLEncoder.encode(entityDetails);

                oCmd.Parameters.AddWithValue("@i_userId", userId);
                oCmd.Parameters.AddWithValue("@i_operationType", operationType);
                // A blank XML result leaves @i_entityXML unsent instead of sending an empty
                // string.
                if (!string.IsNullOrWhiteSpace(xmlText))
                {
                    oCmd.Parameters.AddWithValue("@i_entityXML", xmlText);
                }
                
                DataTable oResp = doSelectCommand(oCmd);
                if ((oResp != null) && (oResp.Rows.Count > 0))
                {
                    DataRow dr = oResp.Rows[0];
                    dataSourceId = dr.Field<int?>(ESECreateEntity.o_entityId.ToString()).GetValueOrDefault();
                    o_errorCode = dr.Field<int?>(ESECreateEntity.o_errorCode.ToString()).GetValueOrDefault();
                    o_errorMsg = dr.Field<string>(ESECreateEntity.o_errorMsg.ToString());
                }
                else
                {
                    o_errorCode = 1002;
                    o_errorMsg = "No response returned";
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(strMethodName, ex);
                o_errorCode = 1005;
            }
            LogUtil.getLogger().DebugLvl(strMethodName, 2, "Response values. DatasourceId [{0}], errorCode [{1}], errorMessage [{2}]", dataSourceId, o_errorCode, o_errorMsg);
            return dataSourceId;
        }

        /// <summary>
        /// Runs GetEntitiesBySensitivity without parameters and decodes its XML into a new
        /// EntitiesBySensitivity, which is returned empty when no XML comes back.
        /// </summary>
        public EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            SqlCommand oCmd = new SqlCommand("GetEntitiesBySensitivity");
            EntitiesBySensitivity result = new EntitiesBySensitivity();

            oCmd.CommandType = System.Data.CommandType.StoredProcedure;
            string xmlData = readXMLFromCommand(oCmd);
            if (!string.IsNullOrEmpty(xmlData))
            {
                XMLDecoder.ReadXml(xmlData, result);
            }

            return result;
        }

        /// <summary>
        /// Looks up handlers, optionally for one data source and one handler name, through
        /// SEGetHandlerByName and decodes them into a SESearchViewGenericResp.
        /// </summary>
        public SESearchViewGenericResp GetHandlerByHandlerName(int userId, int dsId, string handlerName)
        {
            SqlCommand oCmd = new SqlCommand("SEGetHandlerByName");
            SESearchViewGenericResp searchViewGenericResp = new SESearchViewGenericResp();
            // The list and Error are created up front, so a caller gets non-null members even when
            // the procedure returns no XML.
            searchViewGenericResp.searchViewList = new List<SESearchView>();
            searchViewGenericResp.error = new Error();

            oCmd.CommandType = System.Data.CommandType.StoredProcedure;
            oCmd.Parameters.AddWithValue("@i_userId", userId);
            // Each filter parameter is sent only when it has a value: dsId when positive and
            // handlerName when not blank.
            if (dsId > 0)
            {
                oCmd.Parameters.AddWithValue("@i_dsId", dsId);
            }
            if (!string.IsNullOrWhiteSpace(handlerName))
            {
                oCmd.Parameters.AddWithValue("@i_handlerName", handlerName);
            }
            string xmlData = readXMLFromCommand(oCmd);
            if (!string.IsNullOrEmpty(xmlData))
            {
                XMLDecoder.ReadXml(xmlData, searchViewGenericResp);
            }

            return searchViewGenericResp;
        }

        /// <summary>
        /// Collects the ReferenceId of every SESearchView row whose ViewInfo text equals the report
        /// id and whose Status is 3. It returns an empty list, never null, when nothing matches.
        /// </summary>
        public List<int> GetReportHandlers(int reportId)
        {
            // ViewInfo is compared as text, so the integer is converted to NVARCHAR(10) on the
            // server. Report id 42 therefore matches ViewInfo '42' but not ' 42' or '042'.
            SqlCommand cmd = new SqlCommand("SELECT ReferenceId FROM SESearchView WITH(NOLOCK) WHERE ViewInfo = CONVERT(NVARCHAR(10),@i_reportId) AND Status=3") { CommandType = System.Data.CommandType.Text };
            cmd.Parameters.AddWithValue("@i_reportId", reportId);
            List<int> resp = new List<int>();
            var oResp = doSelectCommand(cmd);
            if ((oResp != null) && (oResp.Rows.Count > 0))
            {
                foreach (DataRow dr in oResp.Rows)
                {
                    // A NULL ReferenceId is added as 0 and not skipped, so the list has exactly
                    // one entry for each matching row.
                    resp.Add(dr.Field<int?>("ReferenceId").GetValueOrDefault());
                }
            }
            return resp;
        }

        /// <summary>
        /// Finds the data source for a cloud, core name and type through
        /// SEGetDatasourceIdByCoreName. It returns 0 when cloudId is 0 or less, coreName is null,
        /// or there is no row.
        /// </summary>
        internal int GetDataSourceId(int cloudId, string coreName, int dsType)
        {
            int dataSourceId = 0;
            if ((cloudId > 0) && (coreName != null))
            {
                SqlCommand oCmd = new SqlCommand("SEGetDatasourceIdByCoreName") { CommandType = System.Data.CommandType.StoredProcedure };
                oCmd.Parameters.AddWithValue("@i_cloudId", cloudId);
                oCmd.Parameters.AddWithValue("@i_coreName", coreName);
                oCmd.Parameters.AddWithValue("@i_datasourceType", dsType);
                DataTable oDt = doSelectCommand(oCmd);
                if ((oDt != null) && (oDt.Rows.Count > 0))
                {
                    if (oDt.Rows.Count > 1)
                    {
                        // More than one matching row is treated as an error: CustomException 11209
                        // is thrown, and this method doesn't catch it, instead of picking one of
                        // the rows.
                        throw new CustomException(11209, string.Format("Multiple datasource retrieved for input cloudid {0}, corename {1} and type {2}", cloudId, coreName, dsType));
                    }

                    dataSourceId = oDt.Rows[0].Field<int?>(DM2WebDB.sea.dbDatasourceHandler.ESEGetDataSourcesAsTable.DataSourceId.ToString()).GetValueOrDefault();
                }
            }
            
            return dataSourceId;
        }

        /// <summary>
        /// Sends the data source XML to SEUpdateDSProperties and returns the error code itself: 0
        /// when the procedure reports success, 1002 for an empty result, 1005 for a caught
        /// exception. The message goes back through errorMessage.
        /// </summary>
        internal int UpdateDSExternalProperty(SEDataSource ds, int userId, ref string errorMessage)
        {
            string strMethodName = "csDatasourceHandler:UpdateDSExternalProperty";
            int errCode = 0;
            try
            {
                string xmlText = XMLEncoder.encode(ds);
                SqlCommand oCmd = new SqlCommand("SEUpdateDSProperties") { CommandType = System.Data.CommandType.StoredProcedure };
                oCmd.Parameters.AddWithValue("@i_userId", userId);
                oCmd.Parameters.AddWithValue("@i_xmlText", xmlText);

                DataTable oResp = doSelectCommand(oCmd);
                if ((oResp != null) && (oResp.Rows.Count > 0))
                {
                    DataRow dr = oResp.Rows[0];
                    // The result columns are read with the ESECreateDataSource names, so this
                    // procedure's o_errorCode and o_errorMsg columns must be named the same way.
                    errCode = dr.Field<int?>(ESECreateDataSource.o_errorCode.ToString()).GetValueOrDefault();
                    errorMessage = dr.Field<string>(ESECreateDataSource.o_errorMsg.ToString());
                }
                else
                {
                    errCode = 1002;
                    errorMessage = "No response returned";
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(strMethodName, ex);
                errCode = 1005;
                errorMessage = ex.Message;
            }
            // The debug level depends on the outcome: level 1 when errCode is positive and level 5
            // otherwise.
            LogUtil.getLogger().DebugLvl(strMethodName, (errCode > 0 ? 1 : 5), "Response values errorCode [{0}], errorMessage [{1}] ", errCode, errorMessage);
            return errCode;
        }

        /// <summary>
        /// Each of the four filters is sent only when it has a value: a positive single id, a
        /// non-empty id list, a non-null single name and a non-empty name list. How the filters
        /// combine, or what happens when none is given, is up to SEGetDataSourceProperties.
        /// </summary>
        internal DataTable GetDataSourceProperties(int datasourceId, List<int> datasourceIds, string propertyName, List<string> propertyNames)
        {
            // GET Datasource Properties
            SqlCommand cmd = new SqlCommand("SEGetDataSourceProperties");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            if (datasourceId > 0)
            {
                cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            }
            if ((datasourceIds != null) && (datasourceIds.Count > 0))
            {
                // Lists are sent as comma-joined text, so ids [3, 7] become "3,7"; names
                // containing a comma would be split differently on the server.
                cmd.Parameters.AddWithValue("@i_datasourceIds", string.Join(",", datasourceIds.ToArray()));
            }
            if (propertyName != null)
            {
                cmd.Parameters.AddWithValue("@i_property", propertyName);
            }
            if ((propertyNames != null) && (propertyNames.Count > 0))
            {
                cmd.Parameters.AddWithValue("@i_properties", string.Join(",", propertyNames.ToArray()));
            }

            return doSelectCommand(cmd);
        }
        
        /// <summary>
        /// Lists every data source along with its type name, cloud, core name and its 'appname' and
        /// 'statusinfo' property values, ordered by CloudID.
        /// </summary>
        internal DataTable GetStatusInfoDataSources()
        {
            // The two property ids fall back to 0 when the property name is missing. Because both
            // property joins are LEFT JOINs, data sources without those values still appear, with
            // NULL AppName or StatusInfo. Types with the Status bit of value 2 set and data
            // sources with the Attribute bit of value 4 set are left out.
            string sql = "DECLARE @t_statusPropId INT = ISNULL((SELECT TOP 1 PropertyId FROM SEProperty WHERE PropertyName = 'statusinfo'), 0);" +
                         "DECLARE @t_appNamePropId INT = ISNULL((SELECT TOP 1 PropertyId FROM SEProperty WHERE PropertyName = 'appname'), 0);" +
                         "SELECT DS.DataSourceId, DS.DataSourceName, DST.TypeName as DataSourceType, CI.CloudID, CI.ActualCoreName, DSP2.PropertyValue AS AppName, DSP.PropertyValue AS StatusInfo " +
                         "FROM SEDataSourceType AS DST WITH(NOLOCK) " +
                         "INNER JOIN SEDataSource as DS WITH(NOLOCK) " +
                         "ON DST.TypeId = DS.DataSourceType " +
                         "AND DST.Status & 2 != 2 " +
                         "INNER JOIN SECollectionInfo as CI WITH(NOLOCK) " +
                         "ON DS.CoreId = CI.CoreId " +
                         "AND DS.Attribute & 4 != 4 " + 
                         "LEFT JOIN SEDataSourceProperty AS DSP WITH(NOLOCK) " +
                         "ON DSP.DataSourceId = DS.DataSourceId " +
                         "AND DSP.PropertyId = @t_statusPropId " +
                         "LEFT JOIN SEDataSourceProperty AS DSP2 " +
                         "ON DSP2.DataSourceId = DS.DataSourceId " +
                         "AND DSP2.PropertyId = @t_appNamePropId  " +
                         "ORDER BY CI.CloudID";
            SqlCommand cmd = new SqlCommand(sql) { CommandType = System.Data.CommandType.Text };
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Runs SEAGetStatusInfoUserDatasources for one user and returns its table, or null after
        /// logging when an exception is caught.
        /// </summary>
        internal DataTable GetStatusInfoForUserDataSources(int userId)
        {
            string strMethodName = "csDatasourceHandler: GetStatusInfoForUserDataSources";
            DataTable dtRes = null; 
            EvDebugDM2Wrapper dbgLogger = LogUtil.getLogger();
            try
            {
                SqlCommand cmd = new SqlCommand("SEAGetStatusInfoUserDatasources");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", userId);
                // A userId of 0 is the only case that sets @i_Syncall to 1; every other id sends
                // 0.
                if (userId == 0)
                    cmd.Parameters.AddWithValue("@i_Syncall", 1);
                else
                    cmd.Parameters.AddWithValue("@i_Syncall", 0);
                return doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                dbgLogger.logException(strMethodName, e);
            }

            return dtRes;
        }

        /// <summary>
        /// Runs JMGetAnalyticsJobInfo. category and limit are always sent, while the data source
        /// list and the job id are sent only when they hold a value.
        /// </summary>
        internal DataTable GetDataSourceOnlineCrawlJobInfo(List<int> datasourceIds, int jobId, int limit, int category)
        {
            SqlCommand cmd = new SqlCommand("JMGetAnalyticsJobInfo");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            // The null-conditional comparison is false for a null list as well as an empty one, so
            // neither sends @i_datasourceIds.
            if (datasourceIds?.Count > 0)
            {
                cmd.Parameters.AddWithValue("@i_datasourceIds", string.Join(",", datasourceIds));
            }
            if (jobId > 0)
            {
                cmd.Parameters.AddWithValue("@i_jobId", jobId);
            }
            cmd.Parameters.AddWithValue("@i_jobListCategory", category);
            cmd.Parameters.AddWithValue("@i_rowsCount", limit);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns the jobId of every JMMisc row that links a job to this data source under the
        /// collection-data-source item type, newest first. The result is null when an exception is
        /// caught and logged.
        /// </summary>
        internal DataTable GetCIJobListForDatasource(int datasourceId)
        {
            DataTable dtRes = null; //set null
            string strMethodName = "csDatasourceHandler:GetCIJobListForDatasource";
            EvDebugDM2Wrapper dbgLogger = LogUtil.getLogger();
            string itemType = "@i_itemType";
            string dataSource = "@i_Datasource";
            try
            {
                // The column name comes from EJMMisc.jobId.ToString(), while itemType and intData
                // travel as parameters, so only the enum name is part of the SQL text.
                SqlCommand cmd = new SqlCommand("SELECT " + (EJMMisc.jobId.ToString()) + " FROM JMMisc WITH(NOLOCK) WHERE itemType = " + itemType + " AND intData = " + dataSource + " ORDER BY jobId DESC")
                { CommandType = System.Data.CommandType.Text };
                cmd.Parameters.AddWithValue(itemType, (int)sea.EJMMiscItemType._JMMT_COLLECTIONID_DATASOURCE);
                cmd.Parameters.AddWithValue(dataSource, datasourceId);
                return doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                dbgLogger.logException(strMethodName, e);
            }
            return dtRes;
        }

        /// <summary>
        /// Runs SEGetEdiscoveryDatasources and returns its table. The procedure's error code and
        /// message come back through the out parameters, which start as 0 and an empty string.
        /// </summary>
        internal DataTable GetEdiscoveryDatasources(int userId, string projectIdsList, out int errorCode, out string errorMsg)
        {
            errorMsg = string.Empty;
            errorCode = 0;
            SqlCommand cmd = new SqlCommand("SEGetEdiscoveryDatasources") { CommandType = System.Data.CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_UserId", userId);
            cmd.Parameters.AddWithValue("@i_ProjectIdsList", projectIdsList);
            cmd.Parameters.AddWithValue("@i_CallFromAnotherSp", 0);
            LogUtil.getLogger().DebugLvl("csDatasourceHandler:GetEdiscoveryDatasources", 10, string.Format(@"Execute [{0}] with: userId: [{1}], projectList: [{2}], callfromAnotherSP: 0", "SEGetEdiscoveryDatasources", userId, projectIdsList));
            // @o_ErrorCode is declared BigInt but read with Convert.ToInt32, so a value outside
            // the int range throws OverflowException, and a DBNull value throws
            // InvalidCastException.
            SqlParameter param1 = new SqlParameter("@o_ErrorCode", SqlDbType.BigInt);
            param1.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param1);

            // This output parameter is given a size of 128, as in GetReportSearchEntities.
            SqlParameter param2 = new SqlParameter("@o_ErrorMsg", string.Empty);
            param2.Direction = ParameterDirection.Output;
            param2.Size = 128;
            cmd.Parameters.Add(param2);

            var dt = doSelectCommand(cmd);
            // The output parameters are read only after doSelectCommand has returned, which is
            // where their values become available.
            errorMsg = Convert.ToString(param2.Value);
            errorCode = Convert.ToInt32(param1.Value);

            return dt;
        }

        /// <summary>
        /// Returns the distinct appID values among the given subclient ids that have a
        /// JMAdminJobStatsTable row with one of the given opType values. It returns null, without
        /// querying, when either list is null or empty.
        /// </summary>
        internal DataTable CheckCIedSubclients(List<int> subclientId, List<int> jobTypes)
        {
            EvDebugDM2Wrapper dbgLogger = LogUtil.getLogger();
            DataTable dtRes = null;

            if ((subclientId?.Count > 0) && (jobTypes?.Count > 0))
            {
                // The lists are integers, so the joined text holds only digits and commas. For
                // example, [12, 40] and [4, 5] give "appID IN (12,40) AND opType IN (4,5)".
                string subclients = string.Join(",", subclientId);
                string jobTypesToString = string.Join(",", jobTypes);
                string query = "SELECT DISTINCT " + EJMAdminJobStatsTable.appID.ToString()
                    + " FROM JMAdminJobStatsTable WITH (NOLOCK) WHERE "
                    + EJMAdminJobStatsTable.appID.ToString() + " IN (" + subclients + ") "
                    + "AND " + EJMAdminJobStatsTable.opType.ToString() + " IN (" + jobTypesToString + ")";
                dbgLogger.DebugLvl("csDatasourceHandler:CheckCIedSubclients", 10, "Query [" + query + "]");
                dtRes = doSelectCommand(new SqlCommand(query) { CommandType = System.Data.CommandType.Text });
            }
            else
            {
                // The message logs the subclient count, empty when the list is null, and for job
                // types only a true/false saying whether any were given.
                dbgLogger.DebugLvl("csDatasourceHandler:CheckCIedSubclients", 2, string.Format(@"Invalid subclient list [{0}]", subclientId?.Count) + string.Format(" or job types list: [{0}]", (jobTypes?.Count > 0)));
            }


            return dtRes;
        }

        /// <summary>
        /// The member names are used as JMAdminJobStatsTable column names through ToString(), so
        /// renaming a member changes the SQL produced.
        /// </summary>
        internal enum EJMAdminJobStatsTable
        {
            appID,
            opType,
            jobId,
        }

        /// <summary>
        /// Returns every jobId recorded for one subclient (appID) in JMAdminJobStatsTable, newest
        /// first. It returns null, and logs at level 1, when subclientId is 0 or less.
        /// </summary>
        internal DataTable GetJobIdFromAdminJobStats(int subclientId)
        {
            EvDebugDM2Wrapper dbgLogger = LogUtil.getLogger();
            DataTable dtRes = null;
            string subclientIdParam = "@i_SubclientId";
            if (subclientId > 0)
            {
                string query = "SELECT " + EJMAdminJobStatsTable.jobId.ToString() + " FROM JMAdminJobStatsTable WITH (NOLOCK) WHERE "
                    + EJMAdminJobStatsTable.appID.ToString() + " = " + subclientIdParam + " ORDER BY " + EJMAdminJobStatsTable.jobId.ToString() + " DESC ";
                SqlCommand cmd = new SqlCommand(query)
                { CommandType = System.Data.CommandType.Text };
                cmd.Parameters.AddWithValue(subclientIdParam, subclientId);
                dbgLogger.DebugLvl("csDatasourceHandler:GetJobIdFromAdminJobStats", 10, string.Format(@"Query: [{0}], {1}: [{2}]", query, subclientIdParam, subclientId));
                dtRes = doSelectCommand(cmd);
            }
            else
            {
                dbgLogger.DebugLvl("csDatasourceHandler:GetJobIdFromAdminJobStats", 1, string.Format(@"Invalid subclient Id [{0}]", subclientId));
            }

            return dtRes;
        }

        /// <summary>
        /// Runs the named stored procedure, with any given parameters, against the caller's
        /// connection string and returns a CvSqlDataReader for reading the result row by row.
        /// </summary>
        internal CvSqlDataReader GeteDiscoveryClientsForInventory(string dbConnectionString, string commandName, Dictionary<string, object> commandParams = null)
        {
            EvDebugDM2Wrapper evLog = LogUtil.getLogger();
            evLog.DebugLvl("csDatasourceHandler:GeteDiscoveryClientsForInventory", 10, "Execute [" + commandName + "]");

            return dbBase.doSelectCommandReader(
                BuildSqlCommandForSP(commandName, commandParams),
                "csDatasourceHandler:GeteDiscoveryClientsForInventory",
                dbConnectionString,
                false
            );
        }

        /// <summary>
        /// new SqlCommand without a CommandType defaults to Text, so commandName here is run as a
        /// SQL statement, not as a procedure name, and it takes no parameters.
        /// </summary>
        internal CvSqlDataReader BuildSqlDataReaderForQuery(string dbConnectionString, string commandName)
        {
            EvDebugDM2Wrapper evLog = LogUtil.getLogger();
            evLog.DebugLvl("csDatasourceHandler:BuildSqlDataReaderForQuery", 10, "Execute [" + commandName + "]");

            return dbBase.doSelectCommandReader(
                new SqlCommand(commandName),
                "csDatasourceHandler:BuildSqlDataReaderForQuery",
                dbConnectionString,
                false
            );
        }

        /// <summary>
        /// Works the same way as GeteDiscoveryClientsForInventory: it builds a procedure call from
        /// commandName and commandParams and returns a reader over the caller's connection string.
        /// </summary>
        internal CvSqlDataReader GeteDiscoveryUsersForInventory(string dbConnectionString, string commandName, Dictionary<string, object> commandParams = null)
        {
            EvDebugDM2Wrapper evLog = LogUtil.getLogger();
            evLog.DebugLvl("csDatasourceHandler:GeteDiscoveryUsersForInventory", 10, "Execute [" + commandName + "]");

            return dbBase.doSelectCommandReader(
                BuildSqlCommandForSP(commandName, commandParams),
                "csDatasourceHandler:GeteDiscoveryUsersForInventory",
                dbConnectionString,
                false
            );
        }

        /// <summary>
        /// Builds a stored-procedure command with one parameter for each dictionary entry. Keys are
        /// used as parameter names as they stand, so they need the leading @. A null dictionary
        /// gives a command with no parameters.
        /// </summary>
        internal SqlCommand BuildSqlCommandForSP(string commandName, Dictionary<string, object> commandParams)
        {
            var sqlCommand = new SqlCommand(commandName);
            sqlCommand.CommandType = CommandType.StoredProcedure;
            if (commandParams != null)
            {
                foreach (var param in commandParams)
                {
                    sqlCommand.Parameters.AddWithValue(param.Key, param.Value);
                }
            }
            return sqlCommand;

        }

        internal DataTable GetEdiscoveryDatasourcesFromProjects(int userId, string projectIds, out int errorCode, out string errorMsg)
        {
            errorMsg = string.Empty;
            errorCode = 0;
            SqlCommand cmd = new SqlCommand("SEAGetEDiscoveryProjectsDataSource") { CommandType = System.Data.CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_ProjectIdsList", projectIds);
            LogUtil.getLogger().DebugLvl("csDatasourceHandler:GetEdiscoveryDatasourcesFromProjects", 10, string.Format(@"Execute [{0}] with: userId: [{1}], projectList: [{2}]", "SEAGetEDiscoveryProjectsDataSource", userId, projectIds));
            SqlParameter param1 = new SqlParameter("@o_ErrorCode", SqlDbType.BigInt);
            param1.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param1);

            SqlParameter param2 = new SqlParameter("@o_ErrorMsg", string.Empty);
            param2.Direction = ParameterDirection.Output;
            param2.Size = 128;
            cmd.Parameters.Add(param2);

            var dt = doSelectCommand(cmd);
            errorMsg = Convert.ToString(param2.Value);
            errorCode = Convert.ToInt32(param1.Value);

            return dt;
        }

        /// <summary>
        /// Calls the scalar function GetMultinodeFederatedDataSourceId through a SELECT and returns
        /// its value, or 0 when no row comes back. errorCode and errorMsg are changed only when an
        /// exception is caught, and are then set to 1005 and the exception text.
        /// </summary>
        internal int GetMultinodeFederatedDataSourceId(int cloudId, CloudSourceType sourceType, CloudSubSourceType subSourceType, ref int errorCode, ref string errorMsg)
        {
            int datasourceId = 0;

            try
            {
                SqlCommand cmd = new SqlCommand("SELECT dbo.GetMultinodeFederatedDataSourceId(@cloudId, @sourceType, @subSourceType, @datasourceId)");
                cmd.Parameters.AddWithValue("@cloudId", cloudId);
                // Both enum arguments are sent as their member names, and the fourth argument is
                // sent as SQL NULL through DBNull.Value.
                cmd.Parameters.AddWithValue("@sourceType", sourceType.ToString());
                cmd.Parameters.AddWithValue("@subSourceType", subSourceType.ToString());
                cmd.Parameters.AddWithValue("@datasourceId", DBNull.Value);
                cmd.CommandType = System.Data.CommandType.Text;

                DataTable dtRes = doSelectCommand(cmd);
                if (dtRes?.Rows?.Count > 0)
                {
                    //FunctionRetVal table will have one column with FunctionRetVal as column name.
                    datasourceId = Convert.ToInt32(dtRes.Rows[0][0]); //Fetching datasourceId from return value
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csDatasourceHandler:GetMultinodeFederatedDataSourceId", ex);
                errorCode = 1005;
                errorMsg = ex.Message;
            }

            return datasourceId;
        }

        /// <summary>
        /// Runs SEGetReportSearchInfo and returns its table. The error code and message are read
        /// from output parameters after the call and overwrite the ref arguments on every
        /// successful run.
        /// </summary>
        public DataTable GetReportSearchEntities(int userId, List<int> permissionIdList, EntityType entityType, string reportType, string entityId, int nodeClientId, ref int errorCode, ref string errorMsg)
        {
            // string.Join throws ArgumentNullException for a null permissionIdList; an empty list
            // sends an empty string.
            string permissionIds = string.Join(",", permissionIdList);
            SqlCommand cmd = new SqlCommand()
            { CommandText = "SEGetReportSearchInfo", CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_permissionIds", permissionIds);
            cmd.Parameters.AddWithValue("@i_entityType", (int)entityType);
            cmd.Parameters.AddWithValue("@i_reportType", reportType);
            cmd.Parameters.AddWithValue("@i_entityId", entityId);
            cmd.Parameters.AddWithValue("@i_nodeClientId", nodeClientId);
            SqlParameter param1 = new SqlParameter("@o_ErrorCode", SqlDbType.BigInt);
            param1.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param1);

            SqlParameter param2 = new SqlParameter("@o_ErrorMsg", string.Empty);
            param2.Direction = ParameterDirection.Output;
            param2.Size = 128;
            cmd.Parameters.Add(param2);

            var dt = doSelectCommand(cmd);
            errorMsg = Convert.ToString(param2.Value);
            errorCode = Convert.ToInt32(param1.Value);

            return dt;
        }
        /// <summary>
        /// Finds the APP_Client name that has a 'Datasource Id' property equal to the given id and
        /// returns the first one, or null when there is none. errorCode is set to 1005 only when an
        /// exception is caught.
        /// </summary>
        internal string getEdiscoveryProjNameFromDatasource(int datasourceId, ref int errorCode)
        {
            string projectName = null;
            try
            {
                // attrVal is compared with an integer parameter, so SQL Server converts the two to
                // a common type before the comparison.
                SqlCommand cmd = new SqlCommand("SELECT a.name from APP_Client a, APP_ClientProp b where a.id = b.componentNameId and b.attrName = 'Datasource Id' and b.attrVal = @i_datasourceId");
                cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
                cmd.CommandType = CommandType.Text;

                DataTable dtRes = doSelectCommand(cmd);
                if (dtRes?.Rows?.Count > 0)
                {
                    // When several clients carry the same id, only the first row returned is used,
                    // and no ORDER BY fixes which one that is.
                    projectName = dtRes.Rows[0][0].ToString();//Fetching project name from return value
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csDatasourceHandler:getEdiscoveryProjNameFromDatasource", ex);
                errorCode = 1005;
            }
            return projectName;
        }
        /// <summary>
        /// Sends requestXml to the executeSP procedure under the GetAuditCoreUrlReq message id and
        /// returns the XML reply as a string.
        /// </summary>
        internal string GetAuditCoreUrl(int userId, string requestXml)
        {
            string strMethodName = "csEdiscovery:GetAuditCoreUrl";
            SqlCommand cmd = new SqlCommand("executeSP");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            LogUtil.getLogger().DebugLvl(strMethodName, 10, string.Format(@"Execute executeSP with request: [{0}], userId: [{1}]", requestXml, userId));
            cmd.Parameters.AddWithValue("@messageId", (int)XmlMessageID.GetAuditCoreUrlReq);

            // The request goes in as a typed Xml parameter, so the server parses it as XML before
            // the procedure runs.
            SqlParameter param2 = new SqlParameter();
            param2.ParameterName = "@i_xml";
            param2.SqlDbType = SqlDbType.Xml;
            param2.Value = requestXml;
            param2.Direction = ParameterDirection.Input;

            cmd.Parameters.Add(param2);
            var resp = readXMLFromCommand(cmd);

            // The full reply is logged at level 5 and the request at level 10, both under the
            // csEdiscovery method name.
            LogUtil.getLogger().DebugLvl(strMethodName, 5, "Response: [" + resp + "]");
            return resp;
        }

        /// <summary>
        /// Holds the result of GetDSInfo: the id that was asked for, the name (null when no row was
        /// read) and the owner id (0 when no row was read).
        /// </summary>
        public class DBDataSourceInfo
        {
            public int DataSourceId { get; set; }

            public string DataSourceName { get; set; }

            public int OwnerUserId { get; set; }
        }

        /// <summary>
        /// The member names are read as result column names of SECreateDataSource, and also of
        /// SEUpdateDSProperties, through ToString().
        /// </summary>
        private enum ESECreateDataSource
        {
            o_dataSourceId,
            o_errorCode,
            o_errorMsg,
        }

        /// <summary>
        /// The member names are read as UpdateEntitiesForEE result column names in
        /// UpdateEntityById.
        /// </summary>
        private enum ESECreateEntity
        {
            o_entityId,
            o_errorCode,
            o_errorMsg,
        }

        /// <summary>
        /// The member names are read as SEManageConnectionProperty result column names in
        /// UpdateConnectionProperties.
        /// </summary>
        private enum ESEManageConnectionProperty
        {
            o_connectionId,
            o_errorCode,
            o_errorMsg,
        }
    }
}

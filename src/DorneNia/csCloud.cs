using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// This class is created for performing cloud related db operations at CS level.
    /// </summary>
    internal class csCloud : csBase
    {
        #region Cloud operation
        /// <summary>
        /// Method to perform cloud operation in specified DR.
        /// </summary>
        /// <param name="userId">specifies the user id.</param>
        /// <param name="cloudInfo">specifies the cloud info.</param>
        /// <returns>Returns true if cloud oepration is at least queued.</returns>
        internal DataTable PerformCloudOperation(int userId, AppMsg.CloudInfo cloudInfo)
        {
            SqlCommand cmd = new SqlCommand("AppAnalyticsCloudOperation");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);

            cmd.Parameters.AddWithValue("@i_inputXml", XmlManagedMsg.XMLEncoder.encode(cloudInfo));
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Method to perform node operation in specified cloud.
        /// </summary>
        /// <param name="userId">specifies the user id.</param>
        /// <param name="nodeInfo">specifies the node info.</param>
        /// <returns>Returns true if node oepration is at least queued.</returns>
        internal DataTable PerformNodeOperation(int userId, AppMsg.NodeOperation nodeInfo)
        {
            SqlCommand cmd = new SqlCommand("AppAnalyticsNodeOperation");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);

            cmd.Parameters.AddWithValue("@i_inputXml", XmlManagedMsg.XMLEncoder.encode(nodeInfo));
            return doSelectCommand(cmd); 
        }

        /// <summary>
        /// Method to update role info in specified cloud.
        /// </summary>
        /// <param name="userId">specifies the user id.</param>
        /// <param name="roleInfo">specifies the role operation info.</param>
        /// <returns>Returns cloud command object.</returns>
        internal DataTable UpdateRoleOperation(int userId, AppMsg.RoleOperation roleInfo)
        {
            SqlCommand cmd = new SqlCommand("AppAnalyticsRoleOperation");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);

            cmd.Parameters.AddWithValue("@i_inputXml", XmlManagedMsg.XMLEncoder.encode(roleInfo));
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Update cloud status and keep track of it in DM2Cloud table.
        /// </summary>
        /// <param name="cloudId">specifies cloud id.</param>
        /// <param name="status">specifies the current cloud status.</param>
        /// <returns>Returns true if operation is performed successfully.</returns>
        internal bool UpdateCloudStatus(int cloudId, AppMsg.OperationStatus status)
        {
            SqlCommand cmd = new SqlCommand("UPDATE DM2Cloud SET status = @i_status, modifiedTime = dbo.GetUnixTime(GETUTCDATE()) WHERE CloudId = @i_cloudId");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_status", (int)status);

            return doCommand(cmd);
        }

        /// <summary>
        /// Get pool cloud id and pseudo client id for given client
        /// </summary>
        /// <param name="clientId">Number specifying client Id</param>
        /// <returns>Returns pool cloud id</returns>
        internal DataTable GetPoolCloudIdByClientId(int clientId)
        {
            // TOP 1 with no ORDER BY returns an arbitrary pool cloud when the client has several,
            // and no row at all when it has none.
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 cloudId" +
                                            " FROM DM2SearchServerCoreInfo (NOLOCK)" +
                                            " WHERE clientId = @i_clientId AND cloudType = @i_cloudType");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_clientId", clientId);
            cmd.Parameters.AddWithValue("@i_cloudType", (int)AppMsg.CloudServerType.INDEX_SERVER_POOL);

            return (doSelectCommand(cmd));
        }

        /// <summary>
        /// Get pseudo client id by cloudId
        /// </summary>
        /// <param name="cloudId">cloud id</param>
        /// <returns>Returns pseudo client id</returns>
        internal DataTable GetPoolPseudoClientIdByCloudId(int cloudId)
        {
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 pseudoClientId FROM DM2Cloud (NOLOCK) WHERE cloudId = @i_cloudId");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);

            return (doSelectCommand(cmd));
        }

        /// <summary>
        /// Update cloud client status and keep track of it in DM2SearchServerCoreInfo table.
        /// </summary>
        /// <param name="cloudId">specifies cloud id.</param>
        /// <param name="clientId">specifies client id.</param>
        /// <param name="status">specifies the current client status.</param>
        /// <returns>Returns true if operation is performed successfully.</returns>
        internal bool UpdateCloudNodeStatus(int cloudId, int clientId, AppMsg.OperationStatus status)
        {
            SqlCommand cmd = new SqlCommand("UPDATE DM2SearchServerCoreInfo SET status = @i_status, modifiedTime = dbo.GetUnixTime(GETUTCDATE()) WHERE CloudId = @i_cloudId AND ClientId = @i_clientId");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_clientId", clientId);
            cmd.Parameters.AddWithValue("@i_status", (int)status);

            return doCommand(cmd);
        }

        /// <summary>
        /// Update cloud role status and keep track of it in DM2CloudCoreRole table.
        /// </summary>
        /// <param name="cloudId">specifies cloud id.</param>
        /// <param name="roleId">specifies role id.</param>
        /// <param name="status">specifies the current role status.</param>
        /// <returns>Returns true if operation is performed successfully.</returns>
        internal bool UpdateRoleStatus(int cloudId, int roleId, AppMsg.OperationStatus status)
        {
            SqlCommand cmd = new SqlCommand("UPDATE DM2CloudCoreRole SET status = @i_status, modifiedTime = dbo.GetUnixTime(GETUTCDATE()) WHERE CloudId = @i_cloudId AND roleid = @i_roleId");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_roleId", roleId);
            cmd.Parameters.AddWithValue("@i_status", (int)status);

            return doCommand(cmd);
        }

        /// <summary>
        /// Validates the clients for use in an IndexServer client.
        /// </summary>
        /// <param name="userId">specifies the userId.</param>
        /// <param name="nodeOperation">specifies the node operation with all required info.</param>
        /// <param name="isCreateMode">specifies if this is CreateCloud mode (i.e. Co-located deployment).</param>
        /// <param name="createModeIndexServerPoolCloudId">specifies the IndexServer pool Cloud ID created.</param>
        /// <param name="serverType">The cloud server type</param>
        /// <returns>Returns a GenericResp for any dependency failure.</returns>
        internal AppMsg.GenericResp ValidateIndexServerNode(int userId, AppMsg.NodeOperation nodeOperation, AppMsg.CloudServerType serverType,
                                                        bool isCreateMode, int createModeIndexServerPoolCloudId)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();

            SqlCommand cmd = new SqlCommand("AppValidateIndexServerNode");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userID", userId);
            cmd.Parameters.AddWithValue("@i_inputXml", XmlManagedMsg.XMLEncoder.encode(nodeOperation));
            cmd.Parameters.AddWithValue("@i_cloudType", (int)serverType);

            SqlParameter ErrorCodeParam = new SqlParameter("@o_errorCode", SqlDbType.Int);
            ErrorCodeParam.Value = 0;
            ErrorCodeParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(ErrorCodeParam);

            SqlParameter ErrorMsgParam = new SqlParameter("@o_errorStr", SqlDbType.VarChar, 512);
            ErrorMsgParam.Value = string.Empty;
            ErrorMsgParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(ErrorMsgParam);
            cmd.Parameters.AddWithValue("@i_createMode", isCreateMode ? 1 : 0);
            // The pool cloud id is sent only in create mode; otherwise the procedure always
            // receives 0, whatever the caller passed.
            cmd.Parameters.AddWithValue("@i_createModeIndexServerPoolCloudId", isCreateMode ? createModeIndexServerPoolCloudId : 0);

            //execute command
            if (doCommand(cmd))
            {
                int dbErrorCode = 0;
                string dbErrorMsg = null;

                //Read the Error Code value if available
                if (null != ErrorCodeParam && ErrorCodeParam.Value != System.DBNull.Value)
                {
                    // If the output value is not a number, TryParse sets dbErrorCode to 0, which
                    // reads as success.
                    int.TryParse(ErrorCodeParam.Value.ToString(), out dbErrorCode);
                }

                //Read the Error Message value if available
                if (null != ErrorMsgParam && ErrorMsgParam.Value != System.DBNull.Value)
                {
                    dbErrorMsg = ErrorMsgParam.Value.ToString();
                }
                resp.errorCode = dbErrorCode;
                resp.errorMessage = dbErrorMsg;
            }
            else
            {
                // Any failure of the command itself is reported as 1013 with a fixed message, so
                // callers cannot tell it from a stored procedure that returned 1013.
                resp.errorCode = 1013; //dberror;
                resp.errorMessage = "Failed to perform node validate operation";
            }
            // Only positive codes are logged; zero means the node passed validation, and a
            // negative code would be returned without a log line.
            if (resp.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl("csCloud::ValidateIndexServerNode", 1,
                    string.Format("Validate operation failed with {0}:{1}", resp.errorCode, resp.errorMessage));
            }
            return resp;
        }

        /// <summary>
        /// Validates the IndexServer cloud based on given configuration.
        /// </summary>
        /// <param name="userId">specifies the userId.</param>
        /// <param name="cloudInfo">specifies the cloud info object.</param>
        /// <param name="serverType">The cloud server type</param>
        /// <returns>Returns a GenericResp for any DB failure.</returns>
        internal AppMsg.GenericResp ValidateIndexServer(int userId, AppMsg.CloudInfo cloudInfo, AppMsg.CloudServerType serverType)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();

            SqlCommand cmd = new SqlCommand("AppValidateIndexServer");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userID", userId);
            cmd.Parameters.AddWithValue("@i_inputXml", XmlManagedMsg.XMLEncoder.encode(cloudInfo));
            cmd.Parameters.AddWithValue("@i_cloudType", (int)serverType);

            SqlParameter PseudoClientIdParam = new SqlParameter("@o_pseudoClientId", SqlDbType.Int);
            PseudoClientIdParam.Value = 0;
            PseudoClientIdParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(PseudoClientIdParam);

            SqlParameter ErrorCodeParam = new SqlParameter("@o_errorCode", SqlDbType.Int);
            ErrorCodeParam.Value = 0;
            ErrorCodeParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(ErrorCodeParam);

            SqlParameter ErrorMsgParam = new SqlParameter("@o_errorStr", SqlDbType.VarChar, 512);
            ErrorMsgParam.Value = string.Empty;
            ErrorMsgParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(ErrorMsgParam);

            // Create-mode validation is chosen from the operation type in the payload, so only
            // CLOUD_CREATE sets the flag to 1.
            cmd.Parameters.AddWithValue("@i_validateCreateMode", cloudInfo.opType == CommonMsg.OperationType.CLOUD_CREATE ? 1 : 0);
            cmd.Parameters.AddWithValue("@i_localeId", 0);
            //execute command
            if (doCommand(cmd))
            {
                int dbErrorCode = 0;
                string dbErrorMsg = null;

                //Read the Error Code value if available
                if (null != ErrorCodeParam && ErrorCodeParam.Value != System.DBNull.Value)
                {
                    // If the output value is not a number, TryParse sets dbErrorCode to 0, which
                    // reads as success.
                    int.TryParse(ErrorCodeParam.Value.ToString(), out dbErrorCode);
                }

                //Read the Error Message value if available
                if (null != ErrorMsgParam && ErrorMsgParam.Value != System.DBNull.Value)
                {
                    dbErrorMsg = ErrorMsgParam.Value.ToString();
                }
                resp.errorCode = dbErrorCode;
                resp.errorMessage = dbErrorMsg;
            }
            else
            {
                // Any failure of the command itself is reported as 1013 with a fixed message.
                resp.errorCode = 1013; //dberror;
                resp.errorMessage = "Failed to perform cloud validate operation";
            }
            // Only positive codes are logged; zero means the cloud passed validation.
            if (resp.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl("csCloud::ValidateIndexServer", 1,
                    string.Format("Validate operation failed with {0}:{1}", resp.errorCode, resp.errorMessage));
            }
            return resp;
        }

        /// <summary>
        /// Validates the Roles for use in an IndexServer client.
        /// </summary>
        /// <param name="userId">specifies the userId.</param>
        /// <param name="roleOperation">specifies the role operation with all required info.</param>
        /// <param name="isCreateMode">specifies if this is CreateCloud mode (i.e. Co-located deployment).</param>
        /// <returns>Returns a GenericResp for any dependency failure.</returns>
        internal AppMsg.GenericResp ValidateIndexServerRole(int userId, AppMsg.RoleOperation roleOperation,
                                                        bool isCreateMode)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();

            SqlCommand cmd = new SqlCommand("AppValidateIndexServerRole");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userID", userId);
            cmd.Parameters.AddWithValue("@i_inputXml", XmlManagedMsg.XMLEncoder.encode(roleOperation));

            SqlParameter ErrorCodeParam = new SqlParameter("@o_errorCode", SqlDbType.Int);
            ErrorCodeParam.Value = 0;
            ErrorCodeParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(ErrorCodeParam);

            SqlParameter ErrorMsgParam = new SqlParameter("@o_errorStr", SqlDbType.VarChar, 512);
            ErrorMsgParam.Value = string.Empty;
            ErrorMsgParam.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(ErrorMsgParam);
            cmd.Parameters.AddWithValue("@i_createMode", isCreateMode ? 1 : 0);

            //execute command
            if (doCommand(cmd))
            {
                int dbErrorCode = 0;
                string dbErrorMsg = null;

                //Read the Error Code value if available
                if (null != ErrorCodeParam && ErrorCodeParam.Value != System.DBNull.Value)
                {
                    // If the output value is not a number, TryParse sets dbErrorCode to 0, which
                    // reads as success.
                    int.TryParse(ErrorCodeParam.Value.ToString(), out dbErrorCode);
                }

                //Read the Error Message value if available
                if (null != ErrorMsgParam && ErrorMsgParam.Value != System.DBNull.Value)
                {
                    dbErrorMsg = ErrorMsgParam.Value.ToString();
                }
                resp.errorCode = dbErrorCode;
                resp.errorMessage = dbErrorMsg;
            }
            else
            {
                // Any failure of the command itself is reported as 1013 with a fixed message.
                resp.errorCode = 1013; //dberror;
                resp.errorMessage = "Failed to perform role validate operation";
            }
            // Only positive codes are logged; zero means the role passed validation.
            if (resp.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl("csCloud::ValidateIndexServerRole", 1,
                    string.Format("Validate operation failed with {0}:{1}", resp.errorCode, resp.errorMessage));
            }
            return resp;
        }

        /// <summary>
        /// Gets solr cloud info from DM2Cloud table.
        /// </summary>
        /// <param name="cloudId">indicates the cloudId of the solr cloud.</param>
        /// <returns>Returns cloud info from DM2Cloud table.</returns>
        internal DataTable GetSolrCloudInfo(int cloudId)
        {
            SqlCommand cmd = new SqlCommand("SELECT cloudId , name ,displayName, cloudType, pseudoClientId, status " +
                " FROM DM2Cloud WITH (NOLOCK) WHERE cloudId = @i_cloudId AND attribute & 4 != 4");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Gets IndexServer Pool Cloud Id corresponding to the zookeeper
        /// </summary>
        /// <param name="zkCloudId">indicates the cloudId of the zookeeper cloud.</param>
        /// <returns>Returns cloudId from DM2Cloud table.</returns>
        internal DataTable GetSolrCloudPoolIdByZk(int zkCloudId)
        {
            SqlCommand cmd = new SqlCommand("SELECT cloudId FROM DM2Cloud WITH (NOLOCK) where CloudType = @i_cloudType AND zookeeperCloudId = @i_zkCloudId");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_zkCloudId", zkCloudId);
            cmd.Parameters.AddWithValue("@i_cloudType", (int)AppMsg.CloudServerType.INDEX_SERVER_POOL);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Gets solr cloud client info.
        /// </summary>
        /// <param name="cloudId">indicates the cloudId.</param>
        /// <param name="fetchConfigured">specifies if only configured client to be queried.</param>
        /// <returns>Returns cloud client info object of the cloud status.</returns>
        internal DataTable GetSolrCloudNodeClientInfos(int cloudId, bool fetchConfigured)
        {
            SqlCommand cmd = new SqlCommand("AppAnalyticsGetNodeInfos");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_fetchOnlyConfigured", fetchConfigured ? 1 : 0);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Get Solr Cloud Role Info
        /// </summary>
        /// <param name="cloudId">specifies the cloud id.</param>
        /// <returns>Returns cloud role info object of the cloud status.</returns>
        internal DataTable GetSolrCloudRoleInfos(int cloudId)
        {
            // Only roles with status 1 and without attribute bit 4 are returned.
            SqlCommand cmd = new SqlCommand("SELECT roleId FROM DM2CloudCoreRole WITH (NOLOCK) WHERE attribute & 4 != 4 AND cloudId = @i_cloudId AND status = 1");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Gets solr cloud zookeeper status from DB.
        /// </summary>
        /// <param name="cloudId">specifies the solr cloud id.</param>
        internal int GetSolrCloudZookeeperClientId(int cloudId)
        {
            int zookeeperClientId = 0;

            SqlCommand cmd = new SqlCommand("SELECT zookeeperCloudId FROM DM2Cloud WITH (NOLOCK) WHERE cloudId = @i_cloudId");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);

            DataTable dt = doSelectCommand(cmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Field<int> throws if zookeeperCloudId is NULL; when there are no rows the result
                // stays 0. The value is a cloud id, even though the variable is named as a client
                // id.
                zookeeperClientId = dt.Rows[0].Field<int>(0);
            }

            return zookeeperClientId;
        }

        /// <summary>
        /// Function gets all ZK servers
        /// </summary>
        /// <returns>Returns data row collection of zookeeper client ids </returns>
        internal DataTable GetAllZKServers()
        {
            SqlCommand cmd = new SqlCommand("SELECT pseudoClientId as ZKCloudClientId" +
                                            " FROM DM2Cloud WITH (NOLOCK)" +
                                            " WHERE CloudType = @i_cloudType");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudType", (int)AppMsg.CloudServerType.ZOO_KEEPER);

            return (doSelectCommand(cmd));
        }

        /// <summary>
        /// Gets status of ZK cloud status from DB. It also provides zkPseudoClientId
        /// and zkcloud id
        /// </summary>
        /// <param name="clientId">specifies the Index server Client id.</param>
        internal void GetZKCloudStatus(int clientId, ref int zkPseudoClientId, ref int zkCloudId, ref AppMsg.OperationStatus zkCloudStatus)
        {
            zkPseudoClientId = 0;
            zkCloudId = 0;
            zkCloudStatus = AppMsg.OperationStatus.NONE;

            // TOP 1 has no ORDER BY, so if the client belongs to more than one ZooKeeper cloud,
            // which one is returned is not fixed.
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 C.pseudoClientId as ZKCloudClientId," +
                                            " C.status as Status, C.cloudId as CloudId" +
                                            " FROM DM2Cloud C WITH (NOLOCK)" +
                                            " JOIN DM2SearchServerCoreInfo S (NOLOCK) ON S.cloudId = C.cloudId" +
                                            " WHERE C.CloudType = @i_cloudType AND S.clientId = @i_clientId");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudType", (int)AppMsg.CloudServerType.ZOO_KEEPER);
            cmd.Parameters.AddWithValue("@i_clientId", clientId);

            DataTable dt = doSelectCommand(cmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The columns are read by position: 0 is the pseudo client id, 1 the status and 2
                // the cloud id, matching the SELECT order.
                zkPseudoClientId = dt.Rows[0].Field<int>(0);
                zkCloudStatus = (AppMsg.OperationStatus)dt.Rows[0].Field<int>(1);
                zkCloudId = dt.Rows[0].Field<int>(2);
            }
        }

        /// <summary>
        /// Method to get zookeeper list from CS DB.
        /// </summary>
        /// <param name="userId">specifies the user Id.</param>
        /// <param name="ZKCloudClientId">specifies the Zookeeper client id.</param>
        /// <returns>Returns solr cloud info object.</returns>
        internal DataTable GetZookeeperServersInfo(int userId, int ZKCloudClientId)
        {

            SqlCommand cmd = new SqlCommand("AppGetZookeeperDetails");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_zkCloudClientId", ZKCloudClientId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Method to get cloud properties.
        /// </summary>
        /// <param name="cloudId">specifies the solr cloud id.</param>
        /// <param name="propertyName">specifies the the name of the property to be queried.</param>
        /// <returns>Returns Solr cloud info object.</returns>
        internal DataTable GetCloudProps(int cloudId, string propertyName)
        {
            SqlCommand cmd = new SqlCommand("APPGetDM2CloudMetaProp");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            // If the property name is null or empty, the parameter is left out, and the procedure
            // decides from its own default.
            if (!string.IsNullOrEmpty(propertyName))
            {
                cmd.Parameters.AddWithValue("@i_propertyName", propertyName);
            }

            return doSelectCommand(cmd);
        }
   
        /// <summary>
        /// Method to check user has permission to perform cloud/collection level operation on given cloud
        /// </summary>
        /// <param name="userId">Id of user</param>
        /// <param name="cloudId">Id of cloud</param>
        /// <param name="indexServerClientId">Id of index server client</param>
        /// <param name="opType">specifies forQuery or forManage</param>
        /// <returns>return data row collection indicating user has permission or not.</returns>
        internal DataTable CheckUserPermissionOnCloud(int userId, int cloudId, int indexServerClientId, CommonMsg.OperationType opType = CommonMsg.OperationType.NONE)
        {
            SqlCommand cmd = new SqlCommand("AppAnalyticsPermissionCheck");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userID", userId);
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_indexServerClientId", indexServerClientId);
            cmd.Parameters.AddWithValue("@i_opType", (int)opType);

            return doSelectCommand(cmd);
        }
        
        /// <summary>
        /// Method to get all the cloud ids for given index pool cloud.
        /// </summary>
        /// <param name="cloudId">Id of cloud</param>
        /// <returns>return data row collection indicating info.</returns>
        internal DataTable GetSolrCloudIdsForCloudPool(int cloudId)
        {
            SqlCommand cmd = new SqlCommand("SELECT DISTINCT cloudId FROM DM2Cloud D WITH (NOLOCK) WHERE D.indexServerPoolClientId in ( SELECT pseudoClientId FROM DM2Cloud AS DC WHERE DC.cloudId = @i_cloudId)");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            return doSelectCommand(cmd);
        }
        #endregion
        #region Analytics Engine
        /// <summary>
        /// Fetch collection info based on filters given.
        /// </summary>
        /// <param name="cloudId">specifies the cloud id for which collection is configured.</param>
        /// <param name="sourceType">specifies the source type of the datasource. This must be provided is subSourceType is also provided.</param>
        /// <param name="subSourceType">specifies the sub source type (i.e. fsdfile, fsdb).</param>
        /// <param name="datasourceId">specifies the datasourceId.</param>
        /// <param name="propertyName1">specifies the property name to be used to check for filtering 1.</param>
        /// <param name="propertyValue1">specifies the property value for the filter 1.</param>
        /// <param name="propertyName2">specifies the property name to be used to check for filtering 2.</param>
        /// <param name="propertyValue2">specifies the propert value for the filter 2.</param>
        /// <param name="flattenCvNode">specifies true if CV node properties to be flattened.</param>
        /// <param name="fetchOnlyMultinodeFederatedDs">specifies true if SQLServer/Oracle single source datasources are not required.</param>
        /// <returns>Returns the collection (overview, facet, core prop) info for given collection</returns>
        internal DataTable GetCollectionInfoByProperties(int cloudId, string sourceType, string subSourceType, int datasourceId,
                                                    string propertyName1 = null, string propertyValue1 = null, string propertyName2 = null, string propertyValue2 = null,
                                                    int flattenCvNode = 0, int fetchOnlyMultinodeFederatedDs = 0)
        {
            LogUtil.getLogger().DebugLvl("GetCollectionInfoByProperties", 2,
                                        string.Format("Executing CS db call to get cloud collection info for cloud: [{0}], sourceType: [{1}], ", cloudId, sourceType) +
                                        string.Format("subSourceType: [{0}], datasourceId: [{1}]", subSourceType, datasourceId));

            SqlCommand cmd = new SqlCommand("AppGetCloudCollectionInfo");
            cmd.CommandType = CommandType.StoredProcedure;

            // Each filter is added only when set (id > 0 or non-blank text), so an unset filter
            // falls to the procedure's default instead of being sent as 0 or an empty string.
            if (cloudId > 0)
            {
                cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            }

            if (!string.IsNullOrWhiteSpace(sourceType))
            {
                cmd.Parameters.AddWithValue("@i_sourceType", sourceType);
            }
            if (!string.IsNullOrWhiteSpace(subSourceType))
            {
                cmd.Parameters.AddWithValue("@i_subSourceType", subSourceType);
            }
            if (datasourceId > 0)
            {
                cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            }

            // A property filter is sent only when both its name and its value are non-blank; a
            // name on its own is dropped.
            if (!string.IsNullOrWhiteSpace(propertyName1) && !string.IsNullOrWhiteSpace(propertyValue1))
            {
                cmd.Parameters.AddWithValue("@i_propertyName1", propertyName1);
                cmd.Parameters.AddWithValue("@i_propertyValue1", propertyValue1);
            }
            if (!string.IsNullOrWhiteSpace(propertyName2) && !string.IsNullOrWhiteSpace(propertyValue2))
            {
                cmd.Parameters.AddWithValue("@i_propertyName2", propertyName2);
                cmd.Parameters.AddWithValue("@i_propertyValue2", propertyValue2);
            }
            if (flattenCvNode > 0)
            {
                cmd.Parameters.AddWithValue("@i_flattenCvNode", flattenCvNode);
            }
            if (fetchOnlyMultinodeFederatedDs > 0)
            {
                cmd.Parameters.AddWithValue("@i_fetchMultiNodeFederatedDsOnly", fetchOnlyMultinodeFederatedDs);
            }
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Fetch collection info based on filters given.
        /// </summary>
        /// <param name="cloudId">specifies the cloud id for which collection is configured.</param>
        /// <param name="sourceType">specifies the source type of the datasource. This must be provided is subSourceType is also provided.</param>
        /// <param name="subSourceType">specifies the sub source type (i.e. fsdfile, fsdb).</param>
        /// <param name="datasourceId">specifies the datasourceId.</param>
        /// <param name="propertyName1">specifies the property name to be used to check for filtering 1.</param>
        /// <param name="propertyValue1">specifies the property value for the filter 1.</param>
        /// <param name="propertyName2">specifies the property name to be used to check for filtering 2.</param>
        /// <param name="propertyValue2">specifies the propert value for the filter 2.</param>
        /// <param name="dataSourceIds">specifies the list of datasourceId.</param>
        /// <returns>Returns the collection (overview, facet, core prop) info for given collection.</returns>
        internal DataTable GetCollectionInfoEx(int cloudId, string sourceType, string subSourceType, int datasourceId,
                                                    string propertyName1 = null, string propertyValue1 = null, string propertyName2 = null, string propertyValue2 = null,List<int> dataSourceIds=null)
        {
            LogUtil.getLogger().DebugLvl("GetCollectionInfoEx", 2,
                                        string.Format("Executing CS db call to get cloud collection info for cloud: [{0}], sourceType: [{1}], ", cloudId, sourceType) +
                                        string.Format("subSourceType: [{0}], datasourceId: [{1}], datasourceIds[{2}]", subSourceType, datasourceId, StringUtil.JoinValues(",",dataSourceIds)));

            SqlCommand cmd = new SqlCommand("AppGetCloudCollectionInfoEx");
            cmd.CommandType = CommandType.StoredProcedure;

            if (cloudId > 0)
            {
                cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            }

            if (!string.IsNullOrWhiteSpace(sourceType))
            {
                cmd.Parameters.AddWithValue("@i_sourceType", sourceType);
            }
            if (!string.IsNullOrWhiteSpace(subSourceType))
            {
                cmd.Parameters.AddWithValue("@i_subSourceType", subSourceType);
            }
            if (datasourceId > 0)
            {
                cmd.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            }
            // The id list is sent only when it is non-null and has at least one entry.
            if (dataSourceIds?.Count>0)
            {
                cmd.Parameters.Add(GetIdListParameter("@i_datasourceIds", dataSourceIds));
            }

            if (!string.IsNullOrWhiteSpace(propertyName1) && !string.IsNullOrWhiteSpace(propertyValue1))
            {
                cmd.Parameters.AddWithValue("@i_propertyName1", propertyName1);
                cmd.Parameters.AddWithValue("@i_propertyValue1", propertyValue1);
            }
            if (!string.IsNullOrWhiteSpace(propertyName2) && !string.IsNullOrWhiteSpace(propertyValue2))
            {
                cmd.Parameters.AddWithValue("@i_propertyName2", propertyName2);
                cmd.Parameters.AddWithValue("@i_propertyValue2", propertyValue2);
            }
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Fetch flat analytics engine nodeInfos.
        /// </summary>
        /// <param name="status">specifies the status for which flat nodeInfos to be fetched.</param>
        /// <returns>Returns the flat nodeInfos.</returns>
        internal DataTable GetAnalyticsEngineFlatNodeInfos(int status)
        {
            SqlCommand cmd = new SqlCommand("AppAnalyticsGetFlatNodeInfos");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_status", status);
            return doSelectCommand(cmd);
        }
        #endregion

        #region Search Engine

        /// <summary>
        /// Fetch the subclient level datasource configured for auto index
        /// </summary>
        /// <returns>object of type DataSourceDetailsInfoList</returns>
        internal DM2ContentIndexingMsg.DataSourceDetailsInfoList GetDataSourceDetailsBySubclientId()
        {
            SqlCommand cmd = new SqlCommand("AppGetDataSourceInfoBySubclient");
            cmd.CommandType = CommandType.StoredProcedure;
            var dataTable = doSelectCommand(cmd);
            DM2ContentIndexingMsg.DataSourceDetailsInfoList dataSourceDetailsInfoList = new DM2ContentIndexingMsg.DataSourceDetailsInfoList();
            dataSourceDetailsInfoList.listofDataSourceDetailsInfo = new List<DM2ContentIndexingMsg.DataSourceDetailsInfo>();
            // doSelectCommand's result is not null-checked here, so a null table throws when its
            // rows are read.
            foreach (DataRow row in dataTable.Rows)
            {
                var dataSourceDetailsInfo = new DM2ContentIndexingMsg.DataSourceDetailsInfo()
                {
                    AppId = row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.AppId.ToString()) ?? 0,
                    dataSourceId = row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.DataSourceId.ToString()) ?? 0,
                    cloudID = row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.CloudId.ToString()) ?? 0,
                    engineID = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.EngineName.ToString()),
                    clientId = row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.ClientId.ToString()) ?? 0,
                    clientName = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.ClientName.ToString()),
                    hostName = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.HostName.ToString()),
                    basePort = row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.BasePort.ToString()) ?? 0,
                    cIServerURL = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.Url.ToString()),
                    IsCloud = (row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.BasePort.ToString()) ?? 0) != 0 ? true : false,
                    MinDocSize = row.Field<long?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.MinDocSize.ToString()) ?? 0,
                    MaxDocSize = row.Field<long?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.MaxDocSize.ToString()) ?? 0,
                    PushOnlyMetadata = (row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.pushOnlyMetadata.ToString()) ?? 0) != 0 ? true : false,
                    IncludeFilters = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.IncludeFilters.ToString()),
                    ExcludeFilters = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.ExcludeFilters.ToString()),
                    serverType = (AppMsg.CloudServerType)(row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.ServerType.ToString()) ?? 0),
                    CaConfig = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.CaConfig.ToString()),
                    LiteralProperties = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.LiteralProperties.ToString()),
                    indexServerClientId = row.Field<int?>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.IndexServerClientId.ToString()) ?? 0,
                    internalCloudName = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.InternalCloudName.ToString()),
                    DCPlanId = row.Field<int>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.DCPlanId.ToString()),
                    datasourceName = row.Field<string>(dmCloud.EAppGetDataSourceInfoBySubclientInfos.datasourceName.ToString()),
                    type = DM2ContentIndexingMsg.SearchProvider.AUTO_INDEX
                };
                dataSourceDetailsInfoList.listofDataSourceDetailsInfo.Add(dataSourceDetailsInfo);
            }

            return dataSourceDetailsInfoList;
        }

        internal DataTable getDcPlanIdFromDCPolicy(string DCpolicyID)
        {
            // Only unmodified rows (modified = 0) are current plan properties; each matching plan
            // id is returned as its own row.
            SqlCommand cmd = new SqlCommand("select componentNameId from App_PlanProp where  attrName=@attrName AND attrVal=@attrVal and modified=0");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@attrName", "Data classification policy");
            cmd.Parameters.AddWithValue("@attrVal", DCpolicyID);
            return doSelectCommand(cmd);

        }

        internal DataTable GetDataDataClassificationPlanDetails(int planId, int subclientId)
        {
            SqlCommand cmd = new SqlCommand("AppGetDataDataClassificationPlanDetails");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_planId", planId);
            cmd.Parameters.AddWithValue("@i_subclientId", subclientId);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Fetch configuration policy details as per input XML.
        /// </summary>
        /// <param name="input">specifies the configuration policy request</param>
        /// <returns>Returns configuration policy details</returns>
        internal DataTable GetConfigurationPolicyDetails(IdaMsg.GetConfigurationPolicyReq input) 
        {
            SqlCommand cmd = new SqlCommand("AppConfigurationPolicyGet");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_xmlString", XmlManagedMsg.XMLEncoder.encode(input));

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Get Role Master Info
        /// </summary>
        /// <returns>Returns role master info object.</returns>
        internal DataTable GetRoleMasterInfo(bool ignoreSystemRoles)
        {
            StringBuilder query = new StringBuilder("SELECT roleType 'RoleId', roleTypeName 'RoleName', roleTypeVersion 'RoleVersion', flags 'IsVisible', roleServerType 'ServerType' from DM2CloudRoleMaster WITH (NOLOCK)");
            if (ignoreSystemRoles)
            {
                // Rows with roleServerType 0 or lower are excluded when system roles are to be
                // ignored.
                query.Append(" WHERE roleServerType >0");
            }
            SqlCommand cmd = new SqlCommand(query.ToString());
            cmd.CommandType = CommandType.Text;
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Get parent Cloud Flattened Name
        /// </summary>
        /// <param name="cloudId">Id of cloud</param>
        /// <param name="pseudoClientId">Id of pseudo client</param>
        /// <returns>Returns Parent Cloud Flattened Name</returns>
        internal string getCloudServerClientName(int cloudId, int pseudoClientId)
        {
            string cloudName = string.Empty;

            string cmdString = string.Empty;

            // When neither id is positive, no query runs and an empty string is returned. cloudId
            // takes precedence when both are set.
            if (cloudId > 0 || pseudoClientId > 0)
            {
                if (cloudId > 0)
                {
                    cmdString = "SELECT C.name FROM App_client C WITH (NOLOCK) JOIN DM2Cloud D WITH (NOLOCK) ON C.id = D.pseudoClientId WHERE D.CloudId = @i_cloudId";
                }
                else
                {
                    cmdString = "SELECT name FROM App_client WITH (NOLOCK) WHERE id = @i_pseudoClientId";
                }

                SqlCommand cmd = new SqlCommand(cmdString);
                cmd.CommandType = CommandType.Text;
                if (cloudId > 0)
                {
                    cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
                }
                else
                {
                    cmd.Parameters.AddWithValue("@i_pseudoClientId", pseudoClientId);
                }

                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Field<string> returns null for a NULL name, so the result can be null even
                    // though the default is empty.
                    cloudName = dt.Rows[0].Field<string>(0);
                }
            }

            return cloudName;
        }
        
        /// <summary>
        /// Get all possible cloud clients for given server Type
        /// </summary>
        /// <param name="userId">id of user</param>
        /// <param name="serverType">detail of server type to be fetched</param>
        /// <param name="includeConfigured">flag used to determine if configured node is required</param>
        /// <returns>Returns GetClientPropertiesResponse object containing configured mapping info of clients</returns>
        internal AppMsg.GetClientPropertiesResponse GetCloudClients(int userId, AppMsg.CloudServerType serverType, bool includeConfigured)
        {
            AppMsg.GetClientPropertiesResponse cloudClientResponse = new AppMsg.GetClientPropertiesResponse();
           
            LogUtil.getLogger().DebugLvl("GetCloudClients", 3, "Received params: userId {0}, serverType {1}, includeConfigured {2} ", userId, (int)serverType, includeConfigured);
                      
            //call underlying stored proc and fetch result back
            var functionName = "DM2GetClientsByServerType";
            try
            {
                SqlCommand cmd = new SqlCommand(functionName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", userId);
                cmd.Parameters.AddWithValue("@i_serverType", (int)serverType);
                cmd.Parameters.AddWithValue("@i_includeConfigured", (includeConfigured ? 1 : 0));
                                
                // An empty or null XML result leaves the default response in place; exceptions are
                // logged and that same default is returned.
                var responseStr = readXMLFromCommand(cmd);
                //if obtained successfully, deserialize it and return to UI Handler to create Web Response Object
                if (!string.IsNullOrEmpty(responseStr))
                {
                    // The as-cast yields null if the decoder returns another type, so callers can
                    // receive null here.
                    cloudClientResponse = XmlManagedMsg.XMLDecoder.ReadXml(responseStr, cloudClientResponse) as AppMsg.GetClientPropertiesResponse;
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("GetCloudClients", 3, "Failed to get clients with serverType [{0}] for userId : [{1}]", (int)serverType, userId);
                LogUtil.getLogger().DebugLvl("GetCloudClients", 1, "Exception: {0}", e.ToString());
            }
            
            //Return node access client details
            return (cloudClientResponse);
        }

        internal AppMsg.GenericEntityResp GetSEAccessNodes(int userId, int indexServerClientId, string dsType, int dsCrawlType)
        {
            AppMsg.GenericEntityResp response = new AppMsg.GenericEntityResp();

            LogUtil.getLogger().DebugLvl("GetSEAccessNodes", 3, "Received params: userId {0}, indexServerClientId {1}, and datasourceType {2} ", userId, indexServerClientId, dsType);

            //call underlying stored proc and fetch result back
            var functionName = "SEGetDataAccessNodes";
            try
            {
                SqlCommand cmd = new SqlCommand(functionName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", userId);
                cmd.Parameters.AddWithValue("@i_indexServerClientId", indexServerClientId);
                cmd.Parameters.AddWithValue("@i_datasourceType", dsType);
                cmd.Parameters.AddWithValue("@i_datasourceCrawlType", dsCrawlType);

                // An empty result keeps the default response, and failures are logged and
                // swallowed.
                var responseStr = readXMLFromCommand(cmd);
                //if obtained successfully, deserialize it and return to UI Handler to create Web Response Object
                if (!string.IsNullOrEmpty(responseStr))
                {
                    // The as-cast yields null if the decoder returns another type.
                    response = XmlManagedMsg.XMLDecoder.ReadXml(responseStr, response) as AppMsg.GenericEntityResp;
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("GetSEAccessNodes", 3, "Failed to get access node clients for indexServerClientId [{0}], userId : [{1}]", indexServerClientId, userId);
                LogUtil.getLogger().DebugLvl("GetSEAccessNodes", 1, "Exception: {0}", e.ToString());
            }

            //Return node access client details
            return (response);
        }

        /// <summary>
        /// Gets all instance id's created under given Index server client
        /// </summary>
        /// <param name="indexServerClientId">specifies index server client id</param>
        /// <returns>Returns instance ids from DB.</returns>
        internal DataTable GetAllIndexServerInstances(int indexServerClientId)
        {
            // The attribute value is cast to INT in SQL, so a non-numeric value makes the whole
            // query fail.
            SqlCommand cmd = new SqlCommand("SELECT DISTINCT " +
                                                "CAST (IP.attrVal AS INT) " +
                                            "FROM APP_InstanceProp IP (NOLOCK) " +
                                            "JOIN APP_Application S (NOLOCK) ON S.instance = IP.componentnameId " +
                                            "WHERE S.clientId = @i_indexServerClientId " +
                                                "AND IP.attrName = 'Distributed Cluster Type' " +
                                                "AND IP.modified = 0");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_indexServerClientId", indexServerClientId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Retreive the root collections present in the search system based on the search type
        /// </summary>
        /// <param name="searchCollectionReq">Search by cloud id or level</param>
        /// <param name="allowedSubclients">Ids of the subclients allowed for the search</param>
        /// <param name="errorCode">out param to get the sql server error code</param>
        /// <param name="errorMessage">out param to get the sql server error message</param>
        internal DataTable GetCloudCollectionsForSearch(DM2ContentIndexingMsg.GetCloudCollectionsForSearch searchCollectionReq, List<int> allowedSubclients,
            ref int errorCode, ref string errorMessage)
        {
            SqlCommand cmd = new SqlCommand("APPGetCloudCollectionsForSearch");
            SqlParameter outputError = null;
            SqlParameter outputErrorMessage = null;

            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@inXml", XmlManagedMsg.XMLEncoder.encode(searchCollectionReq));
            // The id list is always sent, even when it is empty.
            cmd.Parameters.Add(GetIdListParameter("@allowedSubclients", allowedSubclients));

            outputError = new SqlParameter()
            {
                ParameterName = "@o_errorCode",
                Direction = ParameterDirection.Output,
                SqlDbType = SqlDbType.Int,
                Value = 0
            };

            cmd.Parameters.Add(outputError);

            outputErrorMessage = new SqlParameter()
            {
                ParameterName = "@o_errorMessage",
                SqlDbType = SqlDbType.NVarChar,
                Direction = ParameterDirection.Output,
                Value = string.Empty,
                Size = 1024
            };

            cmd.Parameters.Add(outputErrorMessage);

            DataTable returnData;
            returnData = doSelectCommand(cmd);

            // The output parameters are read only after the select has run, because output values
            // are filled in once the command completes; when they are DBNull, the caller's ref
            // values stay as they were.
            if (null != outputError && outputError.Value != System.DBNull.Value)
            {
                // If the output value is not a number, TryParse sets errorCode to 0 and overwrites
                // the caller's value.
                int.TryParse(outputError.Value.ToString(), out errorCode);
            }
            if (null != outputErrorMessage && outputErrorMessage.Value != System.DBNull.Value)
            {
                errorMessage = outputErrorMessage.Value.ToString();
            }
            return returnData;
        }
      
        #endregion

        /// <summary>
        /// Get the Cloud Id from the cloud name
        /// </summary>
        /// <param name="cloudName">Provide the Cloud Name for which you want the Cloud Id</param>
        /// <returns>Returns the Cloud Id</returns>
        internal int GetCloudIdFromCloudName(string cloudName)
        {
            int cloudId = 0;
            // If several clouds share the name, the first returned row wins; when nothing matches,
            // the result is 0.
            SqlCommand cmd = new SqlCommand(@"SELECT CloudId FROM DM2Cloud DC (NOLOCK) JOIN APP_Client C (NOLOCK) ON DC.pseudoClientId =C.id WHERE C.Name = @i_cloudName");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_cloudName", cloudName);
            DataTable dt = doSelectCommand(cmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                cloudId = dt.Rows[0].Field<int>(0);
            }
            return cloudId;
        }

        /// <summary>
        /// Method to update search server client node stats
        /// </summary>
        /// <param name="statInfo">search server nor stat info</param>
        /// <returns>return data row collection indicating info.</returns>
        internal DataTable UpdateSearchServerDataStats(DM2ContentIndexingMsg.SearchServerNodeShardProp statInfo)
        {
            SqlCommand cmd = new SqlCommand("SESaveSearchServerDataStats");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@i_InputXml", XmlManagedMsg.XMLEncoder.encode(statInfo));
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Method to save the IndexServer Shards stats in DB.
        /// </summary>
        /// <param name="shardsInfo">IndexServer Shard stats</param>
        /// <returns>return data row collection indicating info.</returns>
        internal DataTable SaveIndexServerStats(DM2ContentIndexingMsg.IndexServerNodeShards shardsInfo)
        {
            SqlCommand cmd = new SqlCommand("SESaveIndexNodeStatInfo");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@i_InputXml", XmlManagedMsg.XMLEncoder.encode(shardsInfo));
            return doSelectCommand(cmd);
        }        
        
        /// <summary>
        /// Gets ZK node ports used in HAC deployments
        /// </summary>
        internal AppMsg.CloudInfo GetHACPorts(int clientId)
        {
            AppMsg.CloudInfo cloudInfo = new AppMsg.CloudInfo();

            try
            {
                var cmd = new SqlCommand("AppGetInstalledZookeeperClients");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                DataTable dtCloudInfo = doSelectCommand(cmd);

                if (dtCloudInfo != null && dtCloudInfo.Rows != null)
                {
                    if (dtCloudInfo.Rows.Count == 1)
                    {
                        // The row must be exactly one; zero or several rows leave the empty
                        // CloudInfo in place, and the first column is read as an XML document that
                        // is decoded into it.
                        string retXml = Convert.ToString(dtCloudInfo.Rows[0][0]);

                        // A decode or other failure is caught below and logged, and the caller
                        // then gets the empty CloudInfo created above rather than an exception.
                        cloudInfo = XmlManagedMsg.XMLDecoder.ReadXml(retXml, cloudInfo) as AppMsg.CloudInfo;
                        LogUtil.getLogger().DebugLvl("csCloud::GetHACPorts", 5, "response Xml [{0}]", retXml);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csCloud::GetHACPorts", ex);
            }
            return cloudInfo;
        }

        /// <summary>
        /// Method to delete IndexServer Shards stats in DB that are older than a specified threshold.
        /// </summary>
        /// <param name="webserverClientId">Analytics engine client Id</param>
        /// <param name="pruneThresholdDays">Days after which the data will be deleted</param>
        /// <returns>return data row collection indicating info.</returns>
        internal DataTable PruneIndexServerStats(int webserverClientId, int pruneThresholdDays)
        {
            SqlCommand cmd = new SqlCommand("PruneIndexServerStats");
            cmd.CommandType = CommandType.StoredProcedure;
            // Non-positive arguments are left out, so the procedure applies its own defaults for
            // the threshold and the client.
            if (pruneThresholdDays > 0)
            {
                cmd.Parameters.AddWithValue("@i_pruneThresholdDays", pruneThresholdDays);
            }
            if (webserverClientId > 0)
            {
                cmd.Parameters.AddWithValue("@i_webserverClientId", webserverClientId);
            }
            return doSelectCommand(cmd);
        }
        
        /// <summary>
        /// Gets StoragePolicyId for given plan Id
        /// </summary>
        /// <param name="planId">Plan Id</param>
        /// <returns>Returns storage policy id from the table</returns>
        internal int GetStoragePolicyIdFromPlan(int planId)
        {
            int storagePolicyId = 0;

            // The CAST to INT fails the query if the attribute value is not numeric; when there is
            // no row, the result is 0.
            SqlCommand cmd = new SqlCommand("SELECT CAST(attrVal AS INT) FROM APP_PlanProp (NOLOCK) " +
                                                 "WHERE componentNameid = @i_planId AND attrName ='Storage policy' AND modified=0");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@i_planId", planId);

            DataTable dt = doSelectCommand(cmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first row is used if the plan has several storage policy entries.
                storagePolicyId = dt.Rows[0].Field<int>(0);
            }
            return storagePolicyId;
        }
    }
}

/*
 * Wraps the csCloud data layer for index-server clouds, their nodes, roles, ZooKeeper servers,
 * collections, statistics and data-classification plans, turning the DataTables it returns into
 * typed results. Single-result methods read only the first row, and every column looked up by name
 * uses an enum member's ToString(), so each enum's member names must match the result set's column
 * names. The operation and status methods catch exceptions, log them and report failure through an
 * error code or a false or zero result, while the list readers and pass-through calls let
 * exceptions reach the caller. PerformCloudOperation chains into GetSolrCloudInfo to fill fields
 * that the operation's own result lacks. Collection lists and plan details are kept in CacheImpl
 * under keys built from the inputs, and empty or missing results are cached as well.
 */
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebDB.DorneNia;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using IdxMg = DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    ///Class which encapsulate Common Services Search API's
    public class dmCloud
    {
        /// <summary>
        /// Result of a cloud operation or lookup: identity, type, status and pseudo client, plus
        /// ErrorCode and ErrorStr. The methods that fill it return an instance on failure as well
        /// instead of throwing, so callers must check ErrorCode.
        /// </summary>
        public class InternalCloudInfoResp
        {
            public int CloudId { get; set; }
            public string CloudName { get; set; }
            public string CloudDisplayName { get; set; }
            /// <summary>
            /// Left at the enum's default when the stored cloud type is not a defined
            /// CloudServerType, as GetSolrCloudInfo checks before assigning.
            /// </summary>
            public CloudServerType serverType { get; set; }
            public OperationStatus status { get; set; }
            /// <summary>
            /// Filled by GetSolrCloudInfo; PerformCloudOperation copies it from there after a
            /// successful operation.
            /// </summary>
            public int PseudoClientId { get; set; }

            // Error Info
            public int ErrorCode { get; set; }
            public string ErrorStr { get; set; }
        }

        /// <summary>
        /// One ZooKeeper server row from GetZookeeperServersInfo; every numeric field is 0 when its
        /// column is null, while the host name may be null.
        /// </summary>
        public class InternalZKInfoResp
        {
            public int ZKNodeClientId { get; set; }
            public string ZKNodeServerHostName { get; set; }
            public int ZKNodeListenerPort { get; set; }
            public int ZKNodeDataPort { get; set; }
            public int ZKNodeElectionPort { get; set; }
            public int ZKNodeServerId { get; set; }
            public int ZKNodeStatus { get; set; }
        }

        /// <summary>
        /// A cloud node with its status; Status is 0 cast to OperationStatus when the column is
        /// null.
        /// </summary>
        public class InternalNodeInfoResp
        {
            public int ClientId { get; set; }
            public OperationStatus Status { get; set; }
        }

        /// <summary>
        /// One collection row as mapped by GetCollectionInfoByProperties.
        /// </summary>
        public class InternalCloudCollectionInfo
        {
            public int DataSourceId { get; set; }
            public int CloudId { get; set; }
            public string CollectionName { get; set; }
            public string SourceType { get; set; }
            public string SubsourceType { get; set; }

            /// <summary>
            /// Taken from the IdxServerClientId column, not from a column named ClientId.
            /// </summary>
            public int ClientId { get; set; }
        }

        /// <summary>
        /// Member names are the column names of the operation results: o_errorCode.ToString()
        /// yields "o_errorCode", which is then looked up in the row. Renaming a member breaks the
        /// lookup, while the numeric values play no part in it.
        /// </summary>
        public enum ESECloudOperationInfo
        {
            o_cloudId = 0,
            o_cloudName,
            o_cloudDisplayName,
            o_errorCode,
            o_errorStr
        }

        /// <summary>
        /// Column names for cloud rows, read by name in GetSolrCloudInfo,
        /// GetSolrCloudIdsForCloudPool and the collection-name readers. Only the names matter
        /// there, so the order can change but the spelling cannot.
        /// </summary>
        public enum EDM2Cloud
        {
            cloudId = 0,
            commCellId,
            name,
            description,
            flags,
            createTime,
            cloudType,
            zookeeperCloudId,
            cloudProps,
            displayName,
            attribute,
            modifiedTime,
            status,
            pseudoClientId,
            /// <summary>
            /// Used as the column name of the collection lists in GetCloudCollectionsByProperty and
            /// GetCloudCollectionsByType.
            /// </summary>
            collectionName
        }

        /// <summary>
        /// Column names for cloud role rows; GetSolrCloudRoleInfos reads roleId by name.
        /// </summary>
        public enum EDM2CloudCoreRole
        {
            cloudId = 0,
            roleId,
            createTime,
            roleProps,
            attribute,
            modifiedTime,
            status
        }

        /// <summary>
        /// Column names for ZooKeeper server rows, mapped field by field in
        /// GetZookeeperServersInfo.
        /// </summary>
        public enum EZKServerInfo
        {
            clientId = 0,
            zkHostName,
            zkListenerPort,
            zkDataPort,
            zkElectionPort,
            zkServerId,
            zkNodeStatus
        }

        /// <summary>
        /// Column names for node rows; ClientId must be non-null in the data because it is read as
        /// a plain int.
        /// </summary>
        public enum ENodeServerInfo
        {
            ClientId = 0,
            Status
        }

        /// <summary>
        /// Explicit values pin each member's ordinal, so reordering the members would not renumber
        /// them.
        /// </summary>
        public enum EDM2SearchServerCoreInfo
        {
            CoreId = 0,
            CoreName = 1,
            CommCellId = 2,
            CloudId = 3,
            ClientId = 4,
            CreateTime = 5,
            SoftState = 6,
            Enabled = 7,
            Attributes = 8,
            ServiceLink = 9,
            CoreRoles = 10,
            CollectionSize = 11,
            FreeSpace = 12,
            OccupiedSpace = 13,
            Description = 14,
            skippedItems = 15,
            failedItems = 16,
            numFiles = 17,
            numEmails = 18,
            status = 19,
            CloudType = 20,
            Portno = 21,
            NodeProps = 22,
            modifiedTime = 23
        }

        /// <summary>
        /// Column names for role master rows; GetRoleMasterInfo maps RoleId, RoleName, RoleVersion
        /// and ServerType and does not read IsVisible.
        /// </summary>
        public enum EGetRoleMasterInfo
        {
            RoleId = 0,
            RoleName,
            RoleVersion,
            IsVisible,
            ServerType
        }

        // Analytics node info
        public enum EAnalyticsGetFlatNodeInfos
        {
            /// <summary>
            /// Column names for GetAnalyticsEngineFlatNodeInfos. The lookup uses each member name
            /// verbatim, so NodeManagledName must match its column exactly as written.
            /// </summary>
            CloudId = 0,
            CloudName,
            CloudServerType,
            IndexServerClientId,
            InternalCloudName,
            BaseUrl,
            NodeClientId,
            NodeClientName,
            NodeHostName,
            NodeBasePort,
            IndexServerPoolClientId,
            /// <summary>
            /// Holds a comma-separated list of role ids, which is split into integers when read.
            /// </summary>
            RolesInfo,
            NodeStatus,
            CloudStatus,
            NodeManagledName
        }

        public enum EAppConfigurationPolicyGet
        {
            Column1 = 0
        }

        /// <summary>
        /// Column names shared by GetCollectionInfoByProperties and GetCloudCollectionInfoEx. The
        /// first also reads IdxServerClientId; the second reads multiNodeDataSourceId and
        /// schemaVersion.
        /// </summary>
        public enum EAppGetCloudCollectionInfo
        {
            DataSourceId = 0,
            CloudId,
            CollectionName,
            SourceType,
            SubsourceType,
            IdxServerClientId,
            multiNodeDataSourceId,
            schemaVersion
        }

        /// <summary>
        /// Of these columns, GetDataDataClassificationPlanDetails reads only DcPolicyId and
        /// EnableExactSearch.
        /// </summary>
        public enum EAppGetDataDataClassificationPlanDetails
        {
            PlanId = 0,
            Type,
            SubType,
            Pclass,
            Description,
            DcPolicyId,
            AnalyticsEngineClientId,
            AnalyticsEngineClientName,
            ContentAnalyzerCloudId,
            ContentAnalyzerCloudName,
            EnableExactSearch
        }

        public enum EAppGetDataSourceInfoBySubclientInfos
        {
            AppId = 0,
            DataSourceId,
            CloudId,
            EngineName,
            ClientId,
            ClientName,
            HostName,
            BasePort,
            Url,
            IsCloud,
            MinDocSize,
            MaxDocSize,
            pushOnlyMetadata,
            IncludeFilters,
            ExcludeFilters,
            CaConfig,
            LiteralProperties,
            ServerType,
            IndexServerClientId,
            InternalCloudName,
            DCPlanId,
            datasourceName
        }

        ///
        ///Checks user has Agent Management permission on Cloud
        ///<param name="userId">user id to perform the check</param>
        ///<param name="cloudId">cloud id on which the check is to be performed</param>
        ///<param name="indexServerClientId">may be provided and may be used only in failure scenarios. </param>
        //<param name="opType">Operation Type to validate. Used only for InstallPackageOrUpdate which maps to two roles PackageDeployment and AgentManagement</param>
        ///<returns></returns>
        ///Tuple with the integer component representing Error Code, string representing error string.
        public Tuple<int, string> CheckUserPermissionOnCloud(int userId, int cloudId,int indexServerClientId, CommonMsg.OperationType opType = CommonMsg.OperationType.O_CREATED)
        {
            string funcName = "dmCloud:CheckUserPermissionOnCloud";

            // Every path below assigns this before the Item1 check at the end, including the
            // catch.
            Tuple<int,string> validateCloudUserResponse = null;
            try
            {
                // The user and client names are resolved first, inside the try, only to build the
                // denial text. If either lookup throws, the catch turns that into a permission
                // failure as well.
                string userName = dmSecurity.getUserName(dmSecurity.getUserGuidFromUserId(userId));
                string clientName = getCloudServerClientName(cloudId, indexServerClientId);

                string permissionFailedMessage = string.Format("User [{0}] does not have Agent Management permission on client [{1}]", userName, clientName);
                // The install-package-or-update operation needs both roles, so its denial text
                // names both.
                if (opType == CommonMsg.OperationType.O_INSTALLEDPACKAGEORUPDATE)
                {
                    permissionFailedMessage = string.Format("User [{0}] does not have Agent Management and Install Package/Update permission on client [{1}]", userName, clientName);
                }

                // The index server client id is forwarded only when no cloud id is given. For
                // example, cloudId 5 with indexServerClientId 12 passes 0, while cloudId 0 with 12
                // passes 12.
                DataTable responseTable = new csCloud().CheckUserPermissionOnCloud(userId, cloudId, cloudId > 0 ? 0 : indexServerClientId, opType);
                // No result row means no grant, so the request is reported as a permission failure
                // rather than as success.
                if (responseTable == null || responseTable.Rows == null || responseTable.Rows.Count == 0)
                {
                    validateCloudUserResponse = Tuple.Create((int)ESearchErrCode.SERR_NODE_SERVICE_USER_PERMISSION_FAILED, string.Format("{0} as no Response returned", permissionFailedMessage));
                }
                else
                {
                    DataRow responseRow = responseTable.Rows[0];
                    // A null error code also counts as a denial here, unlike
                    // PerformCloudOperation, where a null code means SUCCESS.
                    int _errorCode = responseRow.Field<int?>(ESECloudOperationInfo.o_errorCode.ToString()) ?? (int)ESearchErrCode.SERR_NODE_SERVICE_USER_PERMISSION_FAILED;
                    string _errorMessage = responseRow.GetValueDef<string>(ESECloudOperationInfo.o_errorStr.ToString(), string.Empty);

                    // A denial returned by the database gets the user and client message built
                    // above in place of the returned text; any other code keeps the returned
                    // string.
                    if (_errorCode == (int)ESearchErrCode.SERR_NODE_SERVICE_USER_PERMISSION_FAILED)
                    {
                        _errorMessage = permissionFailedMessage;
                    }
                    validateCloudUserResponse = Tuple.Create(_errorCode, _errorMessage);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(funcName, e);
                // Exceptions map to the same denial code, so callers see one code for both cases
                // and only the message, which carries e.Message, tells them apart.
                validateCloudUserResponse = Tuple.Create((int)ESearchErrCode.SERR_NODE_SERVICE_USER_PERMISSION_FAILED, string.Format("Internal exception while checking user permission on cloud {0} and user {1} with Msg {2}", cloudId, userId, e.Message));
            }
            // Any positive code is logged; the tuple is returned unchanged either way.
            if (validateCloudUserResponse.Item1 > 0)
            {
                LogUtil.getLogger().Error(funcName, "Error occurred while checking permission for user {0}, cloudId {1} with info code {2}, msg [{3}]", userId, cloudId, validateCloudUserResponse.Item1, validateCloudUserResponse.Item2);
            }
            return validateCloudUserResponse;
        }

        public InternalCloudInfoResp PerformCloudOperation(int userId, CloudInfo cloudInfo)
        {
            string funcName = "dmCloud:PerformCloudOperation";

            // Created up front so that every path, the catch included, returns an object whose
            // ErrorCode tells the outcome.
            InternalCloudInfoResp dbResponse = new InternalCloudInfoResp();
            try
            {
                // Only the first row of the operation result is read.
                DataTable responseTable = new csCloud().PerformCloudOperation(userId, cloudInfo);
                if (responseTable != null && responseTable.Rows.Count > 0)
                {
                    DataRow responseRow = responseTable.Rows[0];
                    dbResponse.CloudId = responseRow.Field<int?>(ESECloudOperationInfo.o_cloudId.ToString()) ?? 0;
                    dbResponse.CloudName = responseRow.GetValueDef<string>(ESECloudOperationInfo.o_cloudName.ToString(), string.Empty);
                    dbResponse.CloudDisplayName = responseRow.GetValueDef<string>(ESECloudOperationInfo.o_cloudDisplayName.ToString(), string.Empty);
                    // The following info is taken from the request info. The SP does not return it.
                    dbResponse.serverType = cloudInfo.type;

                    // A null error code is read as SUCCESS.
                    dbResponse.ErrorCode = responseRow.Field<int?>(ESECloudOperationInfo.o_errorCode.ToString()) ?? (int)ESearchErrCode.SUCCESS;
                    dbResponse.ErrorStr = responseRow.GetValueDef<string>(ESECloudOperationInfo.o_errorStr.ToString(), string.Empty);

                    // The follow-up lookup runs only after SUCCESS with a positive cloud id and a
                    // non-blank name. It supplies the stored server type, pseudo client id and
                    // status, overwriting the type copied from the request. Only those three
                    // fields are taken; the lookup's error fields are not merged.
                    if (dbResponse.ErrorCode == (int)ESearchErrCode.SUCCESS && dbResponse.CloudId > 0 && !string.IsNullOrWhiteSpace(dbResponse.CloudName))
                    {
                        InternalCloudInfoResp solrCloudInfo = GetSolrCloudInfo(dbResponse.CloudId);
                        dbResponse.serverType = solrCloudInfo.serverType;
                        dbResponse.PseudoClientId = solrCloudInfo.PseudoClientId;
                        dbResponse.status = solrCloudInfo.status;
                    }
                    // Logs the processed response as JSON and the request XML-encoded on every
                    // row-returning path, including a returned error code.
                    LogUtil.getLogger().Error(funcName, "Processed response :[{0}] for request [{1}] and userid {2}", JsonHelper.SerializeJson(dbResponse), XMLHelper.encode(cloudInfo), userId);

                }
                else
                {
                    // An empty result counts as failure with the general internal error code.
                    dbResponse.ErrorCode = (int)ESearchErrCode.SERR_INTERNAL_GENERAL_ERROR;
                    dbResponse.ErrorStr = "Database Cloud operation returned no rows. Considering failure";
                    LogUtil.getLogger().Error(funcName, dbResponse.ErrorStr);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(funcName, e);
                dbResponse.ErrorCode = (int)ESearchErrCode.SERR_INTERNAL_GENERAL_ERROR;
                dbResponse.ErrorStr = string.Format("Internal exception while performing operation. Msg {0}", e.Message);
            }
            return dbResponse;
        }

        public GenericResp UpdateNodeOperation(int userId, NodeOperation nodeInfo)
        {
            string funcName = "dmCloud::UpdateNodeOperation";

            GenericResp response = new GenericResp();

            try
            {
                // Same shape as PerformCloudOperation without a follow-up lookup: only the first
                // row is read, and a null code means SUCCESS.
                DataTable spResponse = new csCloud().PerformNodeOperation(userId, nodeInfo);
                if (spResponse != null && spResponse.Rows.Count > 0)
                {
                    DataRow responseRow = spResponse.Rows[0];
                    response.errorCode = responseRow.Field<int?>(ESECloudOperationInfo.o_errorCode.ToString()) ?? (int)ESearchErrCode.SUCCESS;
                    response.errorMessage = responseRow.GetValueDef<string>(ESECloudOperationInfo.o_errorStr.ToString(), string.Empty);
                    LogUtil.getLogger().Error(funcName, "Processed response :[{0}] for request [{1}] and userid {2}", XMLHelper.encode(response), XMLHelper.encode(nodeInfo), userId);
                }
                else
                {
                    // No rows and exceptions both yield SERR_NODE_SERVICE_OP_FAILED.
                    response.errorCode = (int)ESearchErrCode.SERR_NODE_SERVICE_OP_FAILED;
                    response.errorMessage = "Database node operation returned no rows. Considering failure";
                    LogUtil.getLogger().Error(funcName, response.errorMessage);
                }
            }
            catch (Exception exc)
            {
                response.errorCode = (int)ESearchErrCode.SERR_NODE_SERVICE_OP_FAILED;
                response.errorMessage = "Exception while performing database operation. Message " + exc.Message;
                LogUtil.getLogger().logException(funcName, exc);
            }
            return response;
        }

        public GenericResp UpdateRoleOperation(int userId, RoleOperation roleInfo)
        {
            string funcName = "dmCloud::UpdateRoleOperation";

            GenericResp response = new GenericResp();

            try
            {
                // Mirrors UpdateNodeOperation but reports failures as SERR_ROLE_SERVICE_OP_FAILED.
                DataTable spResponse = new csCloud().UpdateRoleOperation(userId, roleInfo);
                if (spResponse != null && spResponse.Rows.Count > 0)
                {
                    DataRow responseRow = spResponse.Rows[0];
                    response.errorCode = responseRow.Field<int?>(ESECloudOperationInfo.o_errorCode.ToString()) ?? (int)ESearchErrCode.SUCCESS;
                    response.errorMessage = responseRow.GetValueDef<string>(ESECloudOperationInfo.o_errorStr.ToString(), string.Empty);
                    LogUtil.getLogger().Error(funcName, "Processed response :[{0}] for request [{1}] and userid {2}", XMLHelper.encode(response), XMLHelper.encode(roleInfo), userId);
                }
                else
                {
                    response.errorCode = (int)ESearchErrCode.SERR_ROLE_SERVICE_OP_FAILED;
                    response.errorMessage = "Database node operation returned no rows. Considering failure";
                    LogUtil.getLogger().Error(funcName, response.errorMessage);
                }
            }
            catch (Exception exc)
            {
                response.errorCode = (int)ESearchErrCode.SERR_ROLE_SERVICE_OP_FAILED;
                response.errorMessage = "Exception while performing database operation. Message " + exc.Message;
                LogUtil.getLogger().logException(funcName, exc);
            }
            return response;
        }

        public bool UpdateCloudStatus(int cloudId, OperationStatus status)
        {
            string funcName = "dmCloud::UpdateCloudStatus";

            // The result stays false unless the call returns true; an exception is logged and also
            // yields false.
            bool responss = false;
            try
            {
                responss = new csCloud().UpdateCloudStatus(cloudId, status);
                // The format indices are out of order: {2} is the result and {1} the cloud id.
                LogUtil.getLogger().Error(funcName, "Update status {0} - [{2}] for cloudid [{1}]", status.ToString(), cloudId, responss.ToString());
            }
            catch (Exception exc)
            {
                LogUtil.getLogger().logException(funcName, exc);
            }
            return responss;
        }

        public int GetPoolCloudIdByClientId(int clientId)
        {
            string funcName = "dmCloud::GetPoolCloudIdByClientId";

            // 0 doubles as "not found": it is returned for no rows, a null cell or an exception.
            int solrPoolId = 0;
            try
            {
                DataTable dtSolrPoolId = new csCloud().GetPoolCloudIdByClientId(clientId);
                if (dtSolrPoolId != null && dtSolrPoolId.Rows.Count > 0)
                {
                    // Reads the first column of the first row by position, not by name.
                    solrPoolId = dtSolrPoolId.Rows[0].Field<int?>(0) ?? 0;
                }
            }
            catch (Exception exc)
            {
                LogUtil.getLogger().logException(funcName, exc);
            }
            return solrPoolId;
        }

        public int GetPoolPseudoClientIdByCloudId(int cloudId)
        {
            string funcName = "dmCloud::GetPoolPseudoClientIdByCloudId";

            // Same fallback as GetPoolCloudIdByClientId: 0 on no row, a null cell or an exception.
            int solrPoolId = 0;
            try
            {
                DataTable dtSolrPoolId = new csCloud().GetPoolPseudoClientIdByCloudId(cloudId);
                if (dtSolrPoolId != null && dtSolrPoolId.Rows.Count > 0)
                {
                    solrPoolId = dtSolrPoolId.Rows[0].Field<int?>(0) ?? 0;
                }
            }
            catch (Exception exc)
            {
                LogUtil.getLogger().logException(funcName, exc);
            }
            return solrPoolId;
        }

        public bool UpdateCloudNodeStatus(int cloudId, int clientId, OperationStatus status)
        {
            string funcName = "dmCloud::UpdateCloudNodeStatus";

            // False on a false result from the call or on any exception.
            bool responss = false;
            try
            {
                responss = new csCloud().UpdateCloudNodeStatus(cloudId, clientId, status);
                // {3} is the result, {1} the cloud id and {2} the node client id.
                LogUtil.getLogger().Error(funcName, "Update status {0} - [{3}] for cloudid [{1}] with node [{2}]", status.ToString(), cloudId, clientId, responss.ToString());
            }
            catch (Exception exc)
            {
                LogUtil.getLogger().logException(funcName, exc);
            }
            return responss;
        }

        public bool UpdateRoleStatus(int cloudId, int roleId, OperationStatus status)
        {
            string funcName = "dmCloud::UpdateRoleStatus";

            bool responss = false;
            try
            {
                responss = new csCloud().UpdateRoleStatus(cloudId, roleId, status);
                // {3} is the result, {1} the cloud id and {2} the role id.
                LogUtil.getLogger().Error(funcName, "Update status {0} - {3} for cloudid [{1}] with role [{2}]", status.ToString(),
                    cloudId, roleId, responss.ToString());
            }
            catch (Exception exc)
            {
                LogUtil.getLogger().logException("dmCloud:UpdateRoleStatus", exc);
            }
            return responss;
        }

        ///
        ///Validates index server request for correctness
        ///<param name="userId">user id to perform the check</param>
        ///<param name="cloudInfo">Structure containing the index server properties</param>
        ///<param name="serverType">The type of server - Solr or Zookeeper</param>
        ///<returns></returns>
        ///GenericResp with the integer component representing Error Code, string representing error string.
        public GenericResp ValidateIndexServer(int userId, CloudInfo cloudInfo, CloudServerType serverType)
        {
            // Passes straight through with no try/catch, so exceptions from csCloud reach the
            // caller.
            return new csCloud().ValidateIndexServer(userId, cloudInfo, serverType);
        }

        ///
        ///Validates index server node request for correctness
        ///<param name="userId">user id to perform the check</param>
        ///<param name="nodeOperation">Structure containing the index server node properties</param>
        ///<param name="serverType">The type of server - Solr</param>
        ///<returns></returns>
        ///GenericResp with the integer component representing Error Code, string representing error string.
        public GenericResp ValidateIndexServerNode(int userId, NodeOperation nodeOperation, CloudServerType serverType, bool isCreateMode, int i_createModeIndexServerPoolCloudId)
        {
            // Pass-through; isCreateMode and the pool cloud id go to csCloud unchanged, and
            // exceptions are not caught.
            return new csCloud().ValidateIndexServerNode(userId, nodeOperation, serverType, isCreateMode, i_createModeIndexServerPoolCloudId);
        }

        ///
        ///Validates index server node request for correctness
        ///<param name="userId">user id to perform the check</param>
        ///<param name="roleOperation">Structure containing the index server roles</param>
        ///<returns></returns>
        ///GenericResp with the integer component representing Error Code, string representing error string.
        public GenericResp ValidateIndexServerRole(int userId, RoleOperation roleOperation, bool isCreateMode)
        {
            // Pass-through without exception handling.
            return new csCloud().ValidateIndexServerRole(userId, roleOperation, isCreateMode);
        }

        public string GetDataDirectory(int cloudId)
        {
            // Null, not an empty string, when the cloud has no data-directory property.
            string dataDir = null;
            // The property name is the enum member's text; only the first matching entry's value
            // is used.
            List<NameValueMap> allCloudProps = GetCloudProps(cloudId, cloudProperties.CloudProps_DataDir.ToString());
            if (allCloudProps != null && allCloudProps.Any())
            {
                dataDir = allCloudProps[0].value;
            }
            return dataDir;
        }

        public string GetIndexServerLanguageProp(int cloudId)
        {
            // Null when the property is absent; like GetDataDirectory, only the first entry is
            // used.
            string language = null;
            List<NameValueMap> allCloudProps = GetCloudProps(cloudId, cloudProperties.CloudProps_IndexServerLanguageProperties.ToString());
            if (allCloudProps != null && allCloudProps.Any())
            {
                language = allCloudProps[0].value;
            }
            return language;
        }

        public List<NameValueMap> GetCloudProps(int cloudId, string propertyName = null)
        {
            // Starts as an empty list, so callers get an empty list, never null, when nothing
            // matches.
            List<NameValueMap> cloudProps = new List<NameValueMap>();

            // A null propertyName is forwarded as is. There is no try/catch, so an exception here
            // reaches the caller.
            DataTable cloudPropInfo = new csCloud().GetCloudProps(cloudId, propertyName);
            if (cloudPropInfo != null && cloudPropInfo.Rows.Count > 0)
            {
                // Each row maps its "name" and "value" columns by name; either may be null.
                cloudProps = ((from row in cloudPropInfo.Rows.Cast<DataRow>()
                               select new NameValueMap
                               {
                                   name = row.Field<string>("name"),
                                   value = row.Field<string>("value")
                               })
                              .ToList());
            }

            return cloudProps;
        }

        public InternalCloudInfoResp GetSolrCloudInfo(int cloudId)
        {
            string funcName = "dmCloud:GetSolrCloudInfo";

            // On a miss or an exception the type, ids and status stay at their defaults, and only
            // ErrorCode and ErrorStr are set.
            InternalCloudInfoResp response = new InternalCloudInfoResp();
            try
            {
                DataTable responseTable = new csCloud().GetSolrCloudInfo(cloudId);
                if (responseTable != null && responseTable.Rows.Count > 0)
                {
                    DataRow responseRow = responseTable.Rows[0];
                    response.CloudId = responseRow.Field<int?>(EDM2Cloud.cloudId.ToString()) ?? 0;
                    response.CloudName = responseRow.GetValueDef<string>(EDM2Cloud.name.ToString(), string.Empty);
                    response.CloudDisplayName = responseRow.GetValueDef<string>(EDM2Cloud.displayName.ToString(), string.Empty);

                    // A null type reads as 0. The value is applied only if it is a defined
                    // CloudServerType; a number outside the enum leaves serverType at its default.
                    int _cloudType = responseRow.Field<int?>(EDM2Cloud.cloudType.ToString()) ?? 0;
                    if (Enum.IsDefined(typeof(CloudServerType), _cloudType))
                    {
                        response.serverType = (CloudServerType)_cloudType;
                    }
                    response.PseudoClientId = responseRow.Field<int?>(EDM2Cloud.pseudoClientId.ToString()) ?? 0;

                    // Status is cast without a range check; a null column becomes 0.
                    response.status = (OperationStatus)(responseRow.Field<int?>(EDM2Cloud.status.ToString()) ?? 0);

                    LogUtil.getLogger().DebugLvl(funcName, 2, "Processed response :[{0}] for input cloud id {1}", JsonHelper.SerializeJson(response), cloudId);
                }
                else
                {
                    // A missing cloud and an exception both use SERR_DATASOURCE_OP_NO_RESULT; only
                    // ErrorStr distinguishes them.
                    response.ErrorCode = (int)ESearchErrCode.SERR_DATASOURCE_OP_NO_RESULT;
                    response.ErrorStr = "Cloud information doesnt exists for input id " + cloudId.ToString();
                    LogUtil.getLogger().Error(funcName, response.ErrorStr);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(funcName, e);
                response.ErrorCode = (int)ESearchErrCode.SERR_DATASOURCE_OP_NO_RESULT;
                response.ErrorStr = string.Format("Internal exception while performing operation. Msg {0}", e.Message);
            }
            return response;
        }


        public List<int> GetSolrCloudPoolIdByZk(int zkCloudId)
        {
            // Null, not an empty list, when nothing matches.
            List<int> cloudPoolPseudoIds = null;

            DataTable responseTable = new csCloud().GetSolrCloudPoolIdByZk(zkCloudId);
            if (responseTable?.Rows?.Count > 0)
            {
                // Reads the first column of every row by position as a non-null int.
                cloudPoolPseudoIds = (from row in responseTable.AsEnumerable()
                                      select row.Field<int>(0)).ToList();

            }
            return cloudPoolPseudoIds;
        }

        public List<int> GetSolrCloudNodeClientInfos(int cloudId)
        {
            // Defaults to including configured nodes.
            return GetSolrCloudNodeClientInfos(cloudId, fetchConfigured: true);
        }

        public List<int> GetSolrCloudNodeClientInfos(int cloudId, bool fetchConfigured)
        {
            // Null when the cloud has no nodes, unlike GetSolrCloudNodeClientInfoWithStatus, which
            // returns an empty list.
            List<int> clientIds = null;

            List<InternalNodeInfoResp> nodeInfoResp = GetSolrCloudNodeClientInfoWithStatus(cloudId, fetchConfigured);
            if (nodeInfoResp != null && nodeInfoResp.Count > 0)
            {
                // Drops the status and keeps each node's client id in row order.
                clientIds = (from i in nodeInfoResp
                             select i.ClientId).ToList();
            }
            return clientIds;
        }

        public List<InternalNodeInfoResp> GetSolrCloudNodeClientInfoWithStatus(int cloudId, bool fetchConfigured)
        {
            // Stays an empty list when no rows come back.
            List<InternalNodeInfoResp> nodeInfoResponse = new List<InternalNodeInfoResp>();

            DataTable responseTable = new csCloud().GetSolrCloudNodeClientInfos(cloudId, fetchConfigured);
            if (responseTable != null && responseTable.Rows.Count > 0)
            {
                nodeInfoResponse = (from i in responseTable.AsEnumerable()
                                    select new InternalNodeInfoResp()
                                    {
                                        // ClientId is read as a plain int and must be non-null; a
                                        // null Status becomes 0.
                                        ClientId = i.Field<int>(ENodeServerInfo.ClientId.ToString()),
                                        Status = (OperationStatus)(i.Field<int?>(ENodeServerInfo.Status.ToString()) ?? 0)
                                    }).ToList();

            }
            return nodeInfoResponse;
        }

        public List<int> GetSolrCloudRoleInfos(int cloudId)
        {
            // Null when the cloud has no roles.
            List<int> roleIds = null;

            DataTable responseTable = new csCloud().GetSolrCloudRoleInfos(cloudId);
            if (responseTable != null && responseTable.Rows.Count > 0)
            {
                // Role ids come from the roleId column and must be non-null.
                roleIds = (from i in responseTable.AsEnumerable()
                           select i.Field<int>(EDM2CloudCoreRole.roleId.ToString())).ToList();
            }
            return roleIds;
        }

        public DataTable GetAllZKServers()
        {
            // Returns the raw table without mapping it.
            return new csCloud().GetAllZKServers();
        }

        public void GetZKCloudStatus(int clientId, ref int zkPseudoClientId, ref int zkCloudId, ref OperationStatus zkCloudStatus)
        {
            // Results come back only through the three ref arguments.
            new csCloud().GetZKCloudStatus(clientId, ref zkPseudoClientId, ref zkCloudId, ref zkCloudStatus);
        }

        public List<InternalZKInfoResp> GetZookeeperServersInfo(int userId, int zkCloudClientId, int cloudId)
        {
            // Stays null when no servers are found.
            List<InternalZKInfoResp> zkInfos = null;

            // One csCloud instance serves both the client id lookup and the server query.
            csCloud oCsCloud = new csCloud();

            //Gets the ZK serverClientId from the cloudId
            if (zkCloudClientId <= 0 && cloudId > 0)
            {
                // Resolves the ZooKeeper client id from the cloud only when no positive client id
                // is given. For example, (0, cloudId 9) looks it up, (14, 9) uses 14, and (0, 0)
                // queries with 0.
                zkCloudClientId = oCsCloud.GetSolrCloudZookeeperClientId(cloudId);
            }

            DataTable responseTable = oCsCloud.GetZookeeperServersInfo(userId, zkCloudClientId);
            if (responseTable != null && responseTable.Rows.Count > 0)
            {
                // Each nullable int column falls back to 0; the host name may stay null.
                zkInfos = (from i in responseTable.AsEnumerable()
                           select new InternalZKInfoResp()
                           {
                               ZKNodeClientId = i.Field<int?>(EZKServerInfo.clientId.ToString()) ?? 0,
                               ZKNodeListenerPort = i.Field<int?>(EZKServerInfo.zkListenerPort.ToString()) ?? 0,
                               ZKNodeServerHostName = i.Field<string>(EZKServerInfo.zkHostName.ToString()),
                               ZKNodeDataPort = i.Field<int?>(EZKServerInfo.zkDataPort.ToString()) ?? 0,
                               ZKNodeElectionPort = i.Field<int?>(EZKServerInfo.zkElectionPort.ToString()) ?? 0,
                               ZKNodeServerId = i.Field<int?>(EZKServerInfo.zkServerId.ToString()) ?? 0,
                               ZKNodeStatus = i.Field<int?>(EZKServerInfo.zkNodeStatus.ToString()) ?? 0
                           }).ToList();
            }
            return zkInfos;
        }

        public List<int> GetSolrCloudIdsForCloudPool(int cloudId)
        {
            // Null when the pool has no clouds; each id is read from the cloudId column as a
            // non-null int.
            List<int> cloudIds = null;

            DataTable responseTable = new csCloud().GetSolrCloudIdsForCloudPool(cloudId);
            if (responseTable != null && responseTable.Rows.Count > 0)
            {
                cloudIds = (from i in responseTable.AsEnumerable()
                            select i.Field<int>(EDM2Cloud.cloudId.ToString())).ToList();
            }
            return cloudIds;
        }

        public static string getCloudServerClientName(int cloudId, int indexServerClientId)
        {
            // Static; CheckUserPermissionOnCloud calls it to name the client in its denial text.
            return new csCloud().getCloudServerClientName(cloudId, indexServerClientId);
        }

        public int getDcPlanIdFromDCPolicy(string DCpolicyID)
        {
            int plan = 0;

            // One cache key per policy id; for example, "42" gives "GET_DC_PLAN_42".
            string key = string.Format("GET_DC_PLAN_{0}", DCpolicyID);
            object resp = CacheImpl.Get(key, CacheImpl.CacheEntity.CS_DATA_CLASSIFICATION_PLAN);
            // On a miss the value is queried and then cached even when it is 0, so a policy with
            // no plan is not queried again while the entry lives.
            if (resp == null)
            {
                DataTable planInfo = new csCloud().getDcPlanIdFromDCPolicy(DCpolicyID);

                if (planInfo != null && planInfo.Rows.Count > 0)
                {
                    // First column of the first row, which must be non-null.
                    plan = planInfo.Rows[0].Field<int>(0);
                }
                CacheImpl.Add(key, plan, CacheImpl.CacheEntity.CS_DATA_CLASSIFICATION_PLAN);
            }
            else
            {
                // The cached object is unboxed as int, so this key must only ever hold an int.
                plan = (int)resp;
            }

            return plan;
        }

        public int GetExactSearchFlagFromDCPlanId(int dcPlanId, int subclientId)
        {
            // Item2 of the cached plan details; -1 means the plan lookup did not return exactly
            // one row.
            return GetDataDataClassificationPlanDetails(dcPlanId, subclientId).Item2;
        }

        public int GetDataDataClassificationPlanEntityExtractionPolicy(int dcPlanId)
        {
            // Passes subclient 0, so this call shares a cache entry with any other lookup for the
            // same plan and subclient 0.
            return GetDataDataClassificationPlanDetails(dcPlanId, 0).Item1;
        }

        public Tuple<int,int> GetDataDataClassificationPlanDetails(int planId, int subclientId)
        {
            int dcPlanPolicyId = 0;
            int enableexactSearch = 0;

            // One key per plan and subclient pair; for example, plan 7 and subclient 0 give
            // "GET_PLAN_BASED_EE_INFO_7_0".
            string key = string.Format("GET_PLAN_BASED_EE_INFO_{0}_{1}", planId, subclientId);
            object resp = CacheImpl.Get(key, CacheImpl.CacheEntity.CS_DATA_CLASSIFICATION_PLAN);
            // A cached value of any other type fails the as-cast and is treated as a miss, then
            // overwritten.
            Tuple<int, int> dataDCpolicyAndEsearchEnabled = resp as Tuple<int, int>;
            if (resp == null || dataDCpolicyAndEsearchEnabled == null)
            {
                DataTable planDetails = new csCloud().GetDataDataClassificationPlanDetails(planId, subclientId);

                if (planDetails != null)
                {
                    // Exactly one row is required; zero rows or several rows give (-1, -1), the
                    // same as a null table.
                    if (planDetails.Rows?.Count == 1)
                    {
                        DataRow dr = planDetails.Rows[0];
                        // Null columns read as 0, so 0 means a single row with the value unset,
                        // while -1 means there was no single row.
                        dcPlanPolicyId = dr.Field<int?>(EAppGetDataDataClassificationPlanDetails.DcPolicyId.ToString()) ?? 0;
                        enableexactSearch = dr.Field<int?>(EAppGetDataDataClassificationPlanDetails.EnableExactSearch.ToString()) ?? 0;
                    }
                    else
                    {
                        dcPlanPolicyId = -1;
                        enableexactSearch = -1;
                    }
                }
                else
                {
                    dcPlanPolicyId = -1;
                    enableexactSearch = -1;
                }
                dataDCpolicyAndEsearchEnabled = new Tuple<int, int>(dcPlanPolicyId, enableexactSearch);
                // Sentinel results are cached too, so a missing plan is not queried again while
                // the entry lives.
                CacheImpl.Add(key, dataDCpolicyAndEsearchEnabled, CacheImpl.CacheEntity.CS_DATA_CLASSIFICATION_PLAN);
            }
            else
            {
                dcPlanPolicyId = dataDCpolicyAndEsearchEnabled.Item1;
                enableexactSearch = dataDCpolicyAndEsearchEnabled.Item2;
            }
            // Returns the tuple itself, whether freshly built or taken from the cache.
            return dataDCpolicyAndEsearchEnabled;
        }

        public DataSourceDetailsInfoList GetDataSourceDetailsBySubclientId()
        {
            // Pass-through with no parameters and no exception handling.
            return new csCloud().GetDataSourceDetailsBySubclientId();
        }
        
        public AnalyticsNodesInfo GetAnalyticsEngineFlatNodeInfos(int status)
        {
            // The status filter is passed to csCloud as is, and there is no try/catch.
            DataTable responseTable = new csCloud().GetAnalyticsEngineFlatNodeInfos(status);
            // Null when no rows come back, not an empty container.
            AnalyticsNodesInfo nodesInfo = null;

            if (responseTable != null && responseTable.Rows?.Count > 0)
            {
                nodesInfo = new AnalyticsNodesInfo { nodesInfo = new List<AnalyticsNodeInfo>() };
                // Builds one AnalyticsNodeInfo per row; nothing groups nodes by cloud, so a cloud
                // with several nodes appears once per node.
                for (int i = 0; i < responseTable.Rows.Count; i++)
                {
                    DataRow dataRow = responseTable.Rows[i];
                    // Every nullable int column reads 0 when null; the server type and both status
                    // columns are cast to their enums without a range check.
                    AnalyticsNodeInfo nodeInfo = new AnalyticsNodeInfo
                    {
                        cloudID = dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.CloudId.ToString()) ?? 0,
                        engineName = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.CloudName.ToString()),
                        serverType = (CloudServerType)(dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.CloudServerType.ToString()) ?? 0),
                        indexServerClientId = dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.IndexServerClientId.ToString()) ?? 0,
                        internalCloudName = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.InternalCloudName.ToString()),
                        cIServerURL = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.BaseUrl.ToString()),
                        clientId = dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.NodeClientId.ToString()) ?? 0,
                        clientName = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.NodeClientName.ToString()),
                        clientMangledName = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.NodeManagledName.ToString()),
                        hostName = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.NodeHostName.ToString()),
                        basePort = dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.NodeBasePort.ToString()) ?? 0,
                        indexSrvPoolClientId = dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.IndexServerPoolClientId.ToString()) ?? 0,
                        cloudStatus =(OperationStatus) (dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.CloudStatus.ToString()) ?? 0),
                        nodeStatus= (OperationStatus)(dataRow.Field<int?>(EAnalyticsGetFlatNodeInfos.NodeStatus.ToString()) ?? 0)
                    };
                    string rolesInfo = dataRow.Field<string>(EAnalyticsGetFlatNodeInfos.RolesInfo.ToString());
                    // Defaults to an empty list, so rolesInfo is never null.
                    nodeInfo.rolesInfo = new List<int>();
                    if (string.IsNullOrWhiteSpace(rolesInfo) == false)
                    {
                        // Splits on commas and drops empty pieces, so "3,,5" becomes [3, 5]. Each
                        // piece goes through Convert.ToInt32, and a non-numeric piece throws out
                        // of this method.
                        nodeInfo.rolesInfo = rolesInfo.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(item => Convert.ToInt32(item)).ToList();
                    }
                    
                    nodesInfo.nodesInfo.Add(nodeInfo);
                }
            }
            return nodesInfo;
        }

        public List<InternalCloudCollectionInfo> GetCollectionInfoByProperties(int cloudId, string sourceType = null, string subSourceType = null, int datasourceId = 0, string propertyName1 = null, string propertyValue1 = null, string propertyName2 = null, string propertyValue2 = null, int flattenCvNode = 0, int fetchOnlyMultinodeFederatedDs = 0)
        {
            // Null when nothing matches.
            List<InternalCloudCollectionInfo> cloudCollectionList = null;

            // Every filter is forwarded unchanged, including the null and 0 defaults.
            DataTable responseTable = new csCloud().GetCollectionInfoByProperties(cloudId, sourceType, subSourceType, datasourceId, propertyName1, propertyValue1, propertyName2, propertyValue2, flattenCvNode, fetchOnlyMultinodeFederatedDs);
            if (responseTable != null && responseTable.Rows.Count > 0)
            {
                cloudCollectionList = (from i in responseTable.AsEnumerable()
                                       select new InternalCloudCollectionInfo()
                                       {
                                           // Nullable int columns fall back to 0; string columns
                                           // may be null.
                                           DataSourceId = i.Field<int?>(EAppGetCloudCollectionInfo.DataSourceId.ToString()) ?? 0,
                                           CloudId = i.Field<int?>(EAppGetCloudCollectionInfo.CloudId.ToString()) ?? 0,
                                           CollectionName = i.Field<string>(EAppGetCloudCollectionInfo.CollectionName.ToString()),
                                           SourceType = i.Field<string>(EAppGetCloudCollectionInfo.SourceType.ToString()),
                                           SubsourceType = i.Field<string>(EAppGetCloudCollectionInfo.SubsourceType.ToString()),
                                           ClientId = i.Field<int?>(EAppGetCloudCollectionInfo.IdxServerClientId.ToString()) ?? 0
                                       }).ToList();
            }

            return cloudCollectionList;
        }

        public static CloudServerType GetCloudServerType(int cloudId)
        {
            // An instance is needed because this method is static and GetSolrCloudInfo is an
            // instance method.
            dmCloud solrCloudMgr = new dmCloud();
            InternalCloudInfoResp cloudInfo = solrCloudMgr.GetSolrCloudInfo(cloudId);
            // serverType is read without checking ErrorCode, so an unknown cloud yields the enum's
            // default value.
            return cloudInfo.serverType;
        }

        private void CacheCloudCollections(string key, List<string> collections)
        {
            // Expiry comes from a registry setting and is 3600 seconds when the setting is unset.
            long expiryTimeInSec = dmConf.GetWebSearchServerRegistrySettingAsNumber("CloudCollectionResetInSec", 3600);
            // Only a non-null empty list takes the shorter expiry, 300 seconds by default; for
            // null, collections?.Count is null, which does not equal 0.
            if (collections?.Count == 0)
            {
                expiryTimeInSec = dmConf.GetWebSearchServerRegistrySettingAsNumber("EmptyCloudCollectionResetInSec", 300);
                LogUtil.getLogger().DebugLvl("CacheCloudCollections", 2, string.Format("Collection information cannot be found in CS DB. Caching empty value with expiration {0} in {1}",expiryTimeInSec, key));
            }
            // The long expiry is narrowed to int for the cache call.
            CacheImpl.AddWithExpiry(key, collections, CacheImpl.CacheEntity.COLLECTIONS, (int)expiryTimeInSec);
        }

        public List<string> GetCloudCollectionsByProperty(int cloudId, string sourceType, string subSourceType, string propertyName, string propertyValue)
        {
            List<string> collections = new List<string>();
            // Every input is part of the key; for example, cloud 4, "Client Based DataSource",
            // "CIFS_FS_AGGR" and property P=V give "CLOUD_4_TypeClient Based
            // DataSource_SubTypeCIFS_FS_AGGR_PROPERTY_P_V_COLLECTION".
            string keyName = string.Format("CLOUD_{0}_Type{1}_SubType{2}_PROPERTY_{3}_{4}_COLLECTION", cloudId, sourceType, subSourceType, propertyName, propertyValue);
            object resp = CacheImpl.Get(keyName, CacheImpl.CacheEntity.COLLECTIONS);
            // The as-cast inside the condition both tests the cached object and assigns it to
            // collections; a miss or a value of another type falls through to the query.
            if (resp == null || (collections = resp as List<string>) == null)
            {
                // Passes datasourceId 0 and uses only one property pair.
                DataTable clientCollections = new csCloud().GetCollectionInfoByProperties(cloudId, sourceType, subSourceType, 0, propertyName, propertyValue);
                if (clientCollections != null && clientCollections.Rows.Count > 0)
                {
                    // Takes the collectionName column of every row and keeps duplicates.
                    collections = (from row in clientCollections.AsEnumerable()
                                   select row.Field<string>(EDM2Cloud.collectionName.ToString())).ToList();
                }
                // The result is cached even when empty, then with the shorter expiry, so empty
                // lookups do not hit csCloud on every call.
                CacheCloudCollections(keyName, collections);
            }
            return collections;
        }

        ///
        ///Gets the list of collections given a cloudId, SourceType like Client Based DataSource and Subsource Type like CIFS_FS_AGGR
        ///<param name="cloudId">CloudId </param>
        ///<param name="sourceType">sourceType like Client Based DataSource </param>
        ///<param name="subSourceType">like CIFS_FS_AGGR</param>
        ///<returns>The list of collections</returns>
        public List<string> GetCloudCollectionsByType(int cloudId, string sourceType, string subSourceType = null)
        {
            List<string> collections = new List<string>();
            // For example, cloud 4, "Client Based DataSource" and a null subSourceType give
            // "CLOUD_4_ROLE_Client Based DataSource__COLLECTION", because null formats as empty
            // text. This key format differs from GetCloudCollectionsByProperty's, so the two never
            // share entries.
            string keyName = string.Format("CLOUD_{0}_ROLE_{1}_{2}_COLLECTION", cloudId, sourceType, subSourceType);
            object resp = CacheImpl.Get(keyName, CacheImpl.CacheEntity.COLLECTIONS);
            if (resp == null || (collections = resp as List<string>) == null)
            {
                // Same query as GetCloudCollectionsByProperty, but filtered only by type with no
                // property pair.
                DataTable clientCollections = new csCloud().GetCollectionInfoByProperties(cloudId, sourceType, subSourceType, 0);
                if (clientCollections != null && clientCollections.Rows.Count > 0)
                {
                    collections = (from row in clientCollections.AsEnumerable()
                                   select row.Field<string>(EDM2Cloud.collectionName.ToString())).ToList();
                }
                CacheCloudCollections(keyName, collections);
            }
            return collections;
        }


        public List<DataSourceCollectionInfo> GetCloudCollectionInfoEx(int cloudId = 0, string sourceType = null, string subSourceType = null, int datasourceId = 0, string propertyName1 = null, string propertyValue1 = null, string propertyName2 = null, string propertyValue2 = null, List<int> dataSourceIds = null)
        {
            // No try/catch: exceptions from the query and from the parsing below reach the caller.
            DataTable collectionInfo = new csCloud().GetCollectionInfoEx(cloudId, sourceType, subSourceType, datasourceId, propertyName1, propertyValue1, propertyName2, propertyValue2, dataSourceIds);
            // Null when no rows come back.
            List<DataSourceCollectionInfo> collectionInfoResp = null;

            if (collectionInfo != null && collectionInfo.Rows?.Count > 0)
            {
                collectionInfoResp = new List<DataSourceCollectionInfo>();
                for (int i = 0; i < collectionInfo.Rows.Count; i++)
                {
                    DataSourceCollectionInfo rowInfo = new DataSourceCollectionInfo();
                    // DataSourceId and CloudId are read as plain ints, so a null in either throws.
                    rowInfo.DataSourceId = collectionInfo.Rows[i].Field<int>(EAppGetCloudCollectionInfo.DataSourceId.ToString());
                    rowInfo.CloudId = collectionInfo.Rows[i].Field<int>(EAppGetCloudCollectionInfo.CloudId.ToString());
                    rowInfo.CollectionName = collectionInfo.Rows[i].Field<string>(EAppGetCloudCollectionInfo.CollectionName.ToString());
                    // The source and subsource strings must exactly match a CloudSourceType or
                    // CloudSubSourceType member name, because Enum.Parse is case-sensitive here;
                    // otherwise the whole call throws.
                    rowInfo.SourceType = (CloudSourceType)Enum.Parse(typeof(CloudSourceType), collectionInfo.Rows[i].Field<string>(EAppGetCloudCollectionInfo.SourceType.ToString()));
                    rowInfo.SubSourceType = (CloudSubSourceType)Enum.Parse(typeof(CloudSubSourceType), collectionInfo.Rows[i].Field<string>(EAppGetCloudCollectionInfo.SubsourceType.ToString()));
                    // These two columns fall back to 0 when null.
                    rowInfo.MultiNodeDataSourceId = collectionInfo.Rows[i].Field<int?>(EAppGetCloudCollectionInfo.multiNodeDataSourceId.ToString()) ?? 0;
                    rowInfo.SchemaVersion= collectionInfo.Rows[i].Field<int?>(EAppGetCloudCollectionInfo.schemaVersion.ToString()) ?? 0;
                    
                    collectionInfoResp.Add(rowInfo);
                }
            }

            return collectionInfoResp;
        }

        ///
        ///Gets the list of Cloud Client Managed names along with DataSource Id's given a cloudId and DataSourceId's
        ///<param name="userId">userId / If non zero the request is accepted after scoping the data using user's security privileges.</param>>
        ///<param name="serverType">Cloud Type - Solr or NRP</param>
        ///<param name="includeConfigured">True/False If true returns configured/Staged node information otherwise just staged node information. </param>
        ///<returns>List of Client's on which the permission check is made. </returns>
        public GetClientPropertiesResponse GetCloudClients(int userId, CloudServerType serverType, bool includeConfigured)
        {
            return new csCloud().GetCloudClients(userId, serverType, includeConfigured);
        }

        public GenericEntityResp GetSEAccessNodes(int userId, int indexServerClientId, string dsType, int dsCrawlType)
        {
            return new csCloud().GetSEAccessNodes(userId, indexServerClientId, dsType, dsCrawlType);
        }

        public AnalyticsRolesInfo GetRoleMasterInfo(bool ignoreSystemRoles = false)
        {
            // ignoreSystemRoles is forwarded unchanged, and there is no try/catch.
            DataTable responseTable = new csCloud().GetRoleMasterInfo(ignoreSystemRoles);
            AnalyticsRolesInfo response = null;
            // Null when no roles come back.
            if (responseTable?.Rows?.Count > 0)
            {
                response = new AnalyticsRolesInfo { rolesInfo = new List<AnalyticsRoleInfo>() };
                foreach (DataRow dataRow in responseTable.Rows)
                {
                    // RoleId and ServerType are read as non-null ints; IsVisible is not mapped.
                    response.rolesInfo.Add(new AnalyticsRoleInfo
                    {
                        roleId = dataRow.Field<int>(EGetRoleMasterInfo.RoleId.ToString()),
                        roleName = dataRow.Field<string>(EGetRoleMasterInfo.RoleName.ToString()),
                        roleVersion = dataRow.Field<string>(EGetRoleMasterInfo.RoleVersion.ToString()),
                        roleServerTypes = dataRow.Field<int>(EGetRoleMasterInfo.ServerType.ToString())
                    });
                }
            }
            return response;
        }

        public CloudInfo GetHACPorts(int clientId)
        {
            return new csCloud().GetHACPorts(clientId);
        }

        public DataTable GetAllIndexServerInstances(int indexServerClientId)
        {
            return new csCloud().GetAllIndexServerInstances(indexServerClientId);
        }


        public int GetStoragePolicyIdFromPlan(int planId)
        {
            return new csCloud().GetStoragePolicyIdFromPlan(planId);
        }

        ///Checks the 'getCloudUserCollectionsPath' Call from UI for correctness and gets the collections list
        ///<param name="searchCollectionRequest">Request structure coming from the UI</param>
        ///<param name="allowedSubclients">List of subclients accessible by the user. This function will only return collections associated with this list of subclients</param>
        ///<returns>List of collections from the Solr Core Properties database</returns>
        public DataTable GetCloudCollectionsForSearch(GetCloudCollectionsForSearch searchCollectionReq, List<int> allowedSubclients, ref int errorCode, ref string errorMessage)
        {
            // errorCode and errorMessage are passed by reference, so csCloud can set both
            // alongside the returned table.
            return new csCloud().GetCloudCollectionsForSearch(searchCollectionReq, allowedSubclients,ref errorCode, ref errorMessage);
        }

        public int GetCloudIdFromCloudName(string cloudName)
        {
            return new csCloud().GetCloudIdFromCloudName(cloudName);
        }

        public Error UpdateSearchServerDataStats(SearchServerNodeShardProp statInfo)
        {
            // A default Error is returned when no rows come back.
            Error response = new Error();
            try
            {
                DataTable updateResp = new csCloud().UpdateSearchServerDataStats(statInfo);
                if (updateResp?.Rows?.Count > 0)
                {
                    // The first cell of the first row is passed as XML to XMLDecoder.ReadXml
                    // together with response.
                    XmlManagedMsg.XMLDecoder.ReadXml(updateResp.Rows[0].Field<string>(0), response);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("dmCloud:UpdateSearchServerDataStats", e);
                // Any exception, including one raised while decoding, maps to code 1003 with a
                // fixed log message.
                response.errorCode = 1003;
                response.errLogMessage = "Error updating search server stats info to the db";
            }
            return response;
        }

        public Error SaveIndexServerStats(IdxMg.IndexServerNodeShards shardsInfo)
        {
            Error response = new Error();
            try
            {
                // Same decode-and-fallback shape as UpdateSearchServerDataStats, applied to a
                // whole set of node shards.
                DataTable updateResp = new csCloud().SaveIndexServerStats(shardsInfo);
                if (updateResp?.Rows?.Count > 0)
                {
                    XmlManagedMsg.XMLDecoder.ReadXml(updateResp.Rows[0].Field<string>(0), response);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("dmCloud:SaveIndexServerStats", e);
                response.errorCode = 1003;
                response.errLogMessage = "Error updating search server stats info to the db";
            }
            return response;
        }

        public int PruneIndexServerStats(int webserverClientId = 0, int pruneThresholdDays = 0)
        {
            // 0 covers no rows, an exception and an actual zero count alike.
            int pruneCount = 0;
            try
            {
                // The 0 defaults are forwarded unchanged; the count is read from the first cell as
                // a non-null int.
                DataTable updateResp = new csCloud().PruneIndexServerStats(webserverClientId, pruneThresholdDays);
                if (updateResp?.Rows?.Count > 0)
                {
                    pruneCount = updateResp.Rows[0].Field<int>(0);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("dmCloud:PruneIndexServerStats", e);
            }
            return pruneCount;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DM2WebLib;
using DM2WebLib.Utils;

using System.Data.SqlClient;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// L2 layer class which provides container based backend calls.
    /// 
    /// Database structure information
    /// 
    /// DM2Container		
    ///		containerid		[int]		 Unique identifier for container having valid container guid.
    ///		containerGuid	[nvarchar]	 Unique identifier for container created on client.
    ///		containerName	[nvarchar]	 Name of container
    ///		containerType	[int]		 Type of container
    ///		userId			[int]		 Local Id of the user who created the container.
    ///		attribute		[int]		 Attributes associated to container
    ///		comment			[nvarchar]	 comments associated to container
    ///		origCommCellId	[int]		 This will be used for ARM based containers.
    ///		
    /// DM2ContainerOps
    ///		containerOpId	[int]		 Unique operation Id for operation created for the container
    ///		containerId		[int]		 Unique identifier for container having valid container Guid
    ///		userId			[int]		 Local Id of user who has requested createor delete operation for the container
    ///		operation		[int]		 containeraction type (create or delete)
    ///		createTime		[datetime]	 TimeStamp when the operation was created
    ///		state			[int]		 Current state of the operation
    ///		
    ///	DM2ServiceContainerMap
    ///		containerId		[int]		 Unique Identifier for container having valid container Guid
    ///		serviceType		[int]		 Type of service (aka corresponding client) which supports current container type
    /// </summary>
    internal sealed class csContainer: csBase
    {
        internal csContainer() : base()
        {
        }

        /// <summary>
        /// Gets Conatiner lists for a given user or group, based on the albel type passed. 
        /// If nothing passed, all accessibleconatiners for the user or group are queried.
        /// </summary>
        /// <param name="containerReq"> Request object for containers</param>
        internal object GetContainerList(object containerReq)
        {
            // Passes the caller's request object straight to the DM2GetContainerList procedure
            // through executeXMLOnSP and returns its result unchanged, so any filtering by label
            // type is done by the procedure.
            return this.executeXMLOnSP(containerReq, "DM2GetContainerList");
        }

        /// <summary>
        /// Adds a migrated container to our database if it does not already exist.
        /// </summary>
        /// <param name="containerGuid">Container identifier</param>
        /// <param name="containerName">Name of container</param>
        /// <param name="userId">Owner of the container</param>
        /// <param name="attribute">Subtype of the container</param>
        /// <param name="containerType">Entity type of container</param>
        /// <param name="comment">Any comment associated with container</param>
        /// <returns>Container Id</returns>
        internal int addMigratedContainer(string containerGuid, string containerName, int userId, int attribute,
            int containerType, string comment, int cloudid = 0)
        {

            // The whole insert is one batch, so the existence checks and the insert go to the
            // server together. Nothing is inserted when the GUID is already present, so calling
            // this twice with the same GUID leaves a single row.
            SqlCommand oLocalSqlCommander1 =  new SqlCommand(@"IF NOT EXISTS (SELECT TOP 1 ContainerId FROM DM2Container WHERE containerGUID = @containerGuid) 
                                            BEGIN
                                            IF NOT EXISTS (SELECT TOP 1 ContainerId FROM DM2Container WHERE containerName = @containerName AND containerType = 9501 AND userId = @userId)
                                            BEGIN
                                            INSERT INTO DM2Container(containerGuid, containerName, containerType, userId, attribute, comment, origCommCellId, cloudid, CreateTime) 
                                            VALUES (@containerGuid, @containerName, @containerType, @userId, (@attribute), @comment, 0, @cloudid, GetUTCDate())
                                            END
                                            ELSE
                                            BEGIN
                                            DECLARE @cnt INTEGER
                                            SELECT @cnt = COUNT(*) FROM DM2Container WHERE containerName = @containerName AND containerType = 9501 AND userId = @userId
                                            SET @cnt = @cnt + 1
                                            WHILE EXISTS (SELECT TOP 1 ContainerId FROM DM2Container WHERE containerName = (@containerName + '_' + CAST(@cnt AS VARCHAR(5))) AND containerType = 9501 AND userId = @userId) SET @cnt = @cnt + 1
                                            INSERT INTO DM2Container(containerGuid, containerName, containerType, userId, attribute, comment, origCommCellId, cloudid, CreateTime) 
                                            VALUES (@containerGuid, (@containerName + '_' + CAST(@cnt AS VARCHAR(5))), @containerType, @userId, (@attribute), @comment, 0, @cloudid, GetUTCDate())
                                            END
                                            END");
                                oLocalSqlCommander1.CommandType = CommandType.Text;
                                oLocalSqlCommander1.Parameters.AddWithValue("@containerGuid", containerGuid);
                                oLocalSqlCommander1.Parameters.AddWithValue("@containerName", containerName);
                                oLocalSqlCommander1.Parameters.AddWithValue("@userId", userId);
                                oLocalSqlCommander1.Parameters.AddWithValue("@attribute", attribute);
                                oLocalSqlCommander1.Parameters.AddWithValue("@containerType", containerType);
                                oLocalSqlCommander1.Parameters.AddWithValue("@comment", comment);
                                oLocalSqlCommander1.Parameters.AddWithValue("@cloudid", cloudid);
                                // The batch returns no rows, and the result of doSelectCommand is
                                // not read. The id is fetched by GUID afterwards, so it is found
                                // whether this call inserted the row or the row was already there.
                                doSelectCommand(oLocalSqlCommander1);

            // got container info
            // select contianerid
            int containerId = 0;
            // Returns 0 when no row has this GUID, for example when the insert above did not run
            // or failed.
            SqlCommand cmd = new SqlCommand("SELECT TOP 1 ContainerId FROM DM2Container WITH (NOLOCK) WHERE containerGUID = @containerGUID");
            cmd.Parameters.AddWithValue("@containerGUID", containerGuid);
            DataTable containerData = doSelectCommand(cmd);
            if (containerData != null && containerData.Rows.Count > 0 && containerData.Rows[0][0] != DBNull.Value)
            {
                containerId = Convert.ToInt32(containerData.Rows[0][0]);
            }

            return containerId;
        }

        /// <summary>
        /// Returns the container GUID for a container ID.
        /// </summary>
        /// <param name="containerId">Container ID</param>
        /// <returns>GUID for the container</returns>
        internal string getContainerGuid(int containerId)
        {
            // Stays empty when no row matches or the stored GUID is NULL.
            string containerGuid = string.Empty;
            using (SqlCommand cmd = new SqlCommand("SELECT containerGuid FROM DM2Container WITH(NOLOCK) WHERE containerId = @containerId"))
            {
                cmd.Parameters.AddWithValue("@containerId", containerId);

                DataTable containerData = doSelectCommand(cmd);
                if (containerData != null && containerData.Rows.Count > 0 && containerData.Rows[0][0] != DBNull.Value)
                {
                    containerGuid = Convert.ToString(containerData.Rows[0][0]);
                }
            }

            return containerGuid;
        }

        // This method is used on the Webclient Side as well as inside DM2 Service, to get containers GUID based on the container name and type.

        internal string getContainerGuid(string containerName, int containerType, string userGuid = "")
        {
            string containerGuid = string.Empty;
            SqlCommand cmd = new SqlCommand("DM2GetContainerInfo");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_containerName", containerName);
            cmd.Parameters.AddWithValue("@i_containerType", containerType);
            cmd.Parameters.AddWithValue("@i_userGUID", userGuid);

            DataTable containerData = doSelectCommand(cmd);
            // Relies on the procedure's column order: the GUID must stay at index 2 of its result
            // set.
            if (containerData != null && containerData.Rows.Count > 0 && containerData.Rows[0][2] != DBNull.Value)
            {
                containerGuid = Convert.ToString(containerData.Rows[0][2]);
            }

            return containerGuid;
        }

        /// <summary>
        /// CHeck if a container exists against a user Guid
        /// </summary>
        /// <param name="containerName">Name of container</param>
        /// <param name="containerType">Type of container</param>
        /// <param name="userId">Local id of the user</param>
        /// <param name="containerID">Id of the container found</param>
        /// <param name="containerGUID">Guid of the container found</param>
        /// <param name="userGuid">Guid of the user, used when userId is not supplied</param>
        internal bool isContainerExists(string containerName, int containerType, int userId, out int containerID, out string containerGUID, string userGuid= "")
        {
            containerGUID = string.Empty;
            containerID = 0;
            // userGuid is resolved only when no userId is given, and only an enabled user matches.
            // When both are supplied, userId wins and userGuid is ignored.
            if (!string.IsNullOrWhiteSpace(userGuid) && userId == 0)
            {
                SqlCommand userGuidCmd = new SqlCommand()
                {
                    CommandText = "SELECT id FROM UMUsers WITH(NOLOCK) WHERE enabled=1 and userGuid=@userGuid"
                };
                userGuidCmd.Parameters.AddWithValue("@userGuid", userGuid);
                DataTable userGuidTable = doSelectCommand(userGuidCmd);
                if (userGuidTable != null && userGuidTable.Rows.Count > 0 && userGuidTable.Rows[0]["id"] != DBNull.Value)
                {
                    userId = Convert.ToInt32(userGuidTable.Rows[0]["id"]);
                }
            }
            if (userId != 0)
            {
                // The cache entry is keyed by user plus the pair of name and type, for example
                // "UserId7" with "Container_My ReviewSet_9501".
                string cacheKey = string.Format("UserId{0}", userId);
                string cacheKeyEntityName = string.Format("Container_{0}_{1}", containerName, containerType);
                object cachedContainerInfo = DM2Cache.CacheImpl.Get(cacheKey, cacheKeyEntityName);
                if (cachedContainerInfo != null)
                {
                    // The cached value must be a Tuple<int, string> of id and GUID, which is what
                    // the store below writes. Any other type under this key makes the cast throw.
                    Tuple<int, string> info = (Tuple<int, string>)cachedContainerInfo;
                    containerID = info.Item1;
                    containerGUID = info.Item2;
                    return (containerID > 0);
                }
                SqlCommand cmd = new SqlCommand()
                {
                    CommandText = "SELECT containerId, containerGuid FROM dbo.IsContainerExists(@userId, @containerType, @containerName)"
                };
                cmd.Parameters.AddWithValue("@userId", userId);
                cmd.Parameters.AddWithValue("@containerType", containerType);
                cmd.Parameters.AddWithValue("@containerName", containerName);
                DataTable containerData = doSelectCommand(cmd);
                if (containerData != null && containerData.Rows.Count > 0 && containerData.Rows[0]["containerId"] != DBNull.Value)
                {
                    containerID = Convert.ToInt32(containerData.Rows[0]["containerId"]);
                    containerGUID = Convert.ToString(containerData.Rows[0]["containerGuid"]);
                    var containerDetails = Tuple.Create(containerID, containerGUID);
                    DM2Cache.CacheImpl.AddToCustomEntity(cacheKey, containerDetails, cacheKeyEntityName);
                }
            }
            else {
                // Also reached when userGuid matches no enabled user. The out values stay 0 and
                // empty, and the method returns false.
                LogUtil.getLogger().DebugLvl("csContainer::isContainerExists()", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, "At-least either userguid or userId is not supplied.");
            }
            return (containerID > 0);

        }
        /// <summary>
        /// The set types are joined into a comma-separated IN list, for example [1, 2] becomes
        /// "1,2". An empty list produces "IN ()", which SQL Server rejects.
        /// </summary>
        internal DataTable GetUserSetInfo(List<int> setTypes)
        {
            string list = "";
            string[] setTypesArray = new string[setTypes.Count];
            for (int i = 0; i < setTypes.Count; i++)
            {
                int setType = setTypes[i];
                setTypesArray[i] = setType.ToString();
            }
            list = string.Join(",", setTypesArray);
            // Returns each container GUID, its type and the owner's user GUID. Containers whose
            // userId has no row in UMUsers are dropped by the inner join.
            return doSafeSelect($@"SELECT ContainerGuid, ContainerType, U.UserGuid FROM DM2Container C JOIN UMUsers U ON C.userId = U.id
                WHERE ContainerType in ({list})");
        }
        /// <summary>
        /// Gets cloud info from db for a given container Id
        /// </summary>
        /// <param name="containerId"> container id</param>
        internal DataTable GetCloudInfo(int containerId)
        {
            // Uses the same DM2GetContainerInfo procedure as the GUID lookup, but keyed only by
            // @i_containerId. The raw table is returned to the caller, which then reads the cloud
            // columns.
            SqlCommand cmd = new SqlCommand("DM2GetContainerInfo");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_containerId", containerId);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns number of entity that exist for given entity type
        /// </summary>
        /// <param name="entityType">Type of entity as defined in DM2Share/DM2ContentIndexingMsg.h</param>
        /// <param name="userGuid">user guid for which entity is created</param>
        /// <returns>Returns count of entity</returns>
        internal int GetContainerCount(int entityType, string userGuid)
        {
            // Returns 0 when the procedure returns no rows, returns NULL, or throws. A caller
            // cannot tell these cases apart from a real count of zero.
            int containerCount = 0;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            logger.DebugLvl("csContainer::GetContainerCount", (int)EvDebugDM2Wrapper.EvInfo.INFO_5_LOG_LOT,
                    "Received params: entityType[{1}], userGuid[{0}]", entityType, userGuid);

            // spToExecute is never set in this method, so the error log below always records an
            // empty command text.
            string spToExecute = string.Empty;
            try
            {
                                SqlCommand cmd = new SqlCommand("sec_getUserCreatedEntitiesCount");
                                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_entityType", entityType);
                cmd.Parameters.AddWithValue("@i_userGUID", userGuid);
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (dt.Rows[0][0] != DBNull.Value)
                    {
                        containerCount = Convert.ToInt32(dt.Rows[0][0]);
                    }
                }
                else
                {
                    logger.DebugLvl("csContainer::GetContainerCount", (int)EvDebugDM2Wrapper.EvInfo.INFO_4_INTERNAL,
                        "No rows obtained from sec_getUserCreatedEntitiesCount stored procedure.");
                }
            }
            catch (Exception e)
            {
                LogCommandError(spToExecute, e, logger, "csContainer::GetContainerCount");
            }
            return containerCount;
        }

        /// <summary>
        /// Performs the create operation. to add a new page or a new worksheet to the existing container
        /// </summary>
        /// <param name="containerCreateReq"> Request object for container create</param>
        /// <returns> Returns the response from the db call</returns>
        internal object CreateContainers(object containerCreateReq)
        {
            return this.executeXMLOnSP(containerCreateReq, "DM2PerformContainerOperation");
        }

        /// <summary>
        /// Performs the delete operation. To delete a page or a new worksheet for the existing container.
        /// </summary>
        /// <param name="containerDeleteReq"> Request object for container delete</param>
        /// <returns> Returns the response from the db call</returns>
        internal object DeleteContainers(object containerDeleteReq)
        {
            return this.executeXMLOnSP(containerDeleteReq, "DM2PerformContainerDelete");
        }


        /// <summary>
        /// CHeck if given user has access to a Container 
        /// </summary>
        /// <param name="userGuid">userGuid</param>
        /// <param name="containerId">ContainerId</param>
        /// <param name="entityType">Container Type</param>
        /// <param name="accessType">Container access</param>
        /// <returns>returns if Exist or not</returns>
        internal bool CheckContainerAcces(string userGuid, int containerId, int entityType, dmContainer.Container_Access accessType)
        {
            // Each access kind maps to its own security procedure and output parameter name, and
            // the pair must match. Any other value, such as one added to the enum later, is logged
            // and denied.
            string sp_procName = null;
            string procParamName = null;

            if (dmContainer.Container_Access.EDIT == accessType)
            {
                sp_procName = "sec_canEditDM2EntityType";
                procParamName = "@o_canEditEntityType";
            }
            else if (dmContainer.Container_Access.DELETE == accessType)
            {
                sp_procName = "sec_canDeleteDM2EntityType";
                procParamName = "@o_canDeleteEntityType";
            }
            else if (dmContainer.Container_Access.EXECUTE == accessType)
            {
                sp_procName = "sec_canExecuteDM2EntityType";
                procParamName = "@o_canExecuteEntityType";
            }
            else if (dmContainer.Container_Access.MANAGE == accessType)
            {
                sp_procName = "sec_canManageDM2EntityType";
                procParamName = "@o_canManageEntityType";
            }
            else if (dmContainer.Container_Access.RESTORE == accessType)
            {
                sp_procName = "sec_canRestoreDM2EntityType";
                procParamName = "@o_canRestoreEntityType";
            }
            else if (dmContainer.Container_Access.VIEW == accessType)
            {
                sp_procName = "sec_canViewDM2EntityType";
                procParamName = "@o_canViewEntityType";
            }
            else
            {
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("csContainer:CheckContainerAccess", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, "Container access is empty");
                return false;
            }

            return ExecuteContainerAccess(userGuid, containerId, entityType, sp_procName, procParamName);

        }

        /// <summary>
        /// ExecuteContainerAccess
        /// </summary>
        /// <param name="userGuid">user guid</param>
        /// <param name="containerId">container id</param>
        /// <param name="entityType">container type</param>
        /// <param name="sp_procName">Method name</param>
        /// <param name="procParamName">Method param name</param>
       
        private bool ExecuteContainerAccess(string userGuid, int containerId, int entityType, string sp_procName, string procParamName)
        {
            
            EvDebugHelper.getLogger().DebugLvl("csContainer::findContainerOperation", (int)EvDebugDM2Wrapper.EvInfo.INFO_5_LOG_LOT,
                "Received parameters userguid = {0}, containerid = {1},  entityType = {2}, storeprocName = {3}, sp_procName = {4} ",
                userGuid,
                containerId,
                entityType,
                sp_procName,
                procParamName);
        
            // Denies access by default. An empty userGuid, a procedure that is missing for the
            // current revision, or an exception all return false.
            int hasAccess = 0;
            if (!string.IsNullOrEmpty(userGuid))
            {
                // Get the SP to execute 
                int currentCommCellId = 0;
                string spToExecute = "";
                // The procedure name is resolved against the database revision, so the name chosen
                // above may be swapped for a revision-specific variant.
                if (GetSPToExecute(sp_procName, getRevision(), ref spToExecute) == false)
                {
                    //Could not find corresponding sp to execute for current Revision.
                    return false;
                }
                try
                {
                    SqlCommand cmd = new SqlCommand(spToExecute);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The commcell id and the user id are always sent as 0, so the user is
                    // identified only by @i_userGuid.
                    cmd.Parameters.AddWithValue("@i_commcellId", currentCommCellId);
                    cmd.Parameters.AddWithValue("@i_userId", 0);
                    cmd.Parameters.AddWithValue("@i_entityType", entityType);
                    cmd.Parameters.AddWithValue("@i_entityId", containerId);
                    cmd.Parameters.AddWithValue("@i_userGuid", userGuid);
                    SqlParameter prm = new SqlParameter(procParamName, SqlDbType.Int);
                    prm.Value = 0;
                    // Declared InputOutput and seeded with 0, so a procedure that never sets it
                    // leaves the result at "no access". Only a value of exactly 1 counts as
                    // granted.
                    prm.Direction = ParameterDirection.InputOutput;
                    cmd.Parameters.Add(prm);
                    doCommand(cmd);
                    // A NULL output makes int.Parse throw. That lands in the catch below and the
                    // result is a denial.
                    hasAccess = int.Parse(prm.Value.ToString());
                }
                catch (Exception e)
                {
                    EvDebugHelper.getLogger().DebugLvl("csContainer::findContainerOperation", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR,
                        "Error executing : [{0}]", spToExecute);
                    EvDebugHelper.getLogger().logException("csContainer::findContainerOperation", e);
                }

            }
            return (hasAccess == 1);
           
        }





        /// <summary>
        /// Checks what capability a user has on containers
        /// </summary>
        /// <param name="userGUID">user guid to check capability</param>
        /// <returns>returns 0 if user has no capabilioty, else returns the capability</returns>
        internal long GetContainerCapability(string userGUID)
        {
            long containerCapability = 0;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            logger.DebugLvl("csContainer::GetContainerCapability", (int)EvDebugDM2Wrapper.EvInfo.INFO_5_LOG_LOT,
                    "Received params: userGUID [{0}]", userGUID);

            // Returns 0 for an empty GUID without querying. The first column of the first row is
            // read as a 64-bit value, which allows capability values wider than an int.
            if (string.IsNullOrEmpty(userGUID))
            {
                return 0;
            }

            DataTable dt = new DataTable();
            // spToExecute stays empty here, so a logged error carries no command text.
            string spToExecute = string.Empty;
            try
            {
                SqlCommand cmd = new SqlCommand("GetUserCapabilities");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userGuid", userGUID);
                dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    containerCapability = Convert.ToInt64(dt.Rows[0][0]);
                }
                logger.DebugLvl("csContainer::GetContainerCapability", (int)EvDebugDM2Wrapper.EvInfo.INFO_5_LOG_LOT,
                        "Returned value :[{0}] for userGUID : [{1}].", containerCapability, userGUID);
            }
            catch (Exception e)
            {
                LogCommandError(spToExecute, e, logger, "csContainer::GetContainerCapability");
            }
            return containerCapability;
        }

        /// <summary>
        /// Method to get user and groups list on Container Entities. Specific function for APIs from Yosemite and above.
        /// </summary>
        /// <param name="req">Request message object</param>
        /// <returns>Seralized message object</returns>
        internal object getSharedUserAndGroupsOnEntity(object req)
        {
            // These sharing calls hand the request to executeXMLOnSP with a fixed procedure name.
            // Permission and filtering rules live in each procedure.
            return this.executeXMLOnSP(req, "sec_getDM2UserAndGroupListSharingCap");
        }

        /// <summary>
        /// Method to set user and groups list on Container Entities. Specific function for APIs from Yosemite and above.
        /// </summary>
        /// <param name="req">Request message object</param>
        /// <returns>Seralized message object</returns>
        internal object setSharedUserAndGroupsOnEntity(object req)
        {
            return this.executeXMLOnSP(req, "sec_updateDM2CapabilitesAndAssociations");
        }

        /// <summary>
        /// Method to get user and groups list on Container Entities. Provides only group's for Compliance User and user with "Administer Set" capability on the set.
        /// </summary>
        /// <param name="req">Request message object</param>
        /// <returns>Seralized message object</returns>
        internal object getUserAndUserGroupsForSharingForCompUser(object req)
        {
            return this.executeXMLOnSP(req, "sec_getComplianceUsersAndGroupsList");
        }


        /// <summary>
        /// Method to get user and groups list on Container Entities. Provides only group's for End user who can administor the set..
        /// </summary>
        /// <param name="req">Request message object</param>
        /// <returns>Seralized message object</returns>
        internal object getUserAndUserGroupsForSharingForEndUser(object req)
        {
            return this.executeXMLOnSP(req, "sec_getEndUsersAndGroupsList");
        }

        /// <summary>
        /// Returns name of container with given guid.
        /// </summary>
        /// <param name="containerGuid">Guid of container</param>
        /// <returns>Name of container</returns>
        internal string GetContainerName(string containerGuid)
        {
                       string containerName = string.Empty;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            logger.DebugLvl("csContainer::GetContainerName", (int)EvDebugDM2Wrapper.EvInfo.INFO_5_LOG_LOT,
                    "Received params: containerGuid [{0}]", containerGuid);

            // An empty GUID returns an empty name without querying. This is the same result as
            // "not found" and as a failed query.
            if (string.IsNullOrEmpty(containerGuid))
            {
                return string.Empty;
            }

            DataTable dt = new DataTable();
            string spToExecute = string.Empty;
            try
            {
                string sql = @"SELECT containerName FROM DM2Container where containerGuid = @containerGuid";
                // spToExecute is filled before the command runs, so the error log below records
                // the SQL text.
                spToExecute = sql;
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@containerGuid", containerGuid);

                dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    containerName = dt.Rows[0][0].ToString();
                }

                logger.DebugLvl("csContainer::GetContainerName", (int)EvDebugDM2Wrapper.EvInfo.INFO_4_INTERNAL,
                        "Returned value :[{0}] for ContainerGuid : [{1}].", containerName, containerGuid);
            }
            catch (Exception e)
            {
                LogCommandError(spToExecute, e, logger, "csContainer::GetContainerName");
            }
            return containerName;
        }
        /// <summary>
        /// Returns list of container guid that exist for given entity type
        /// </summary>
        /// <param name="containerType">Type of default set</param>
        /// <returns>Returns guids of the default sets</returns>
        internal List<string> GetAllDefaultSets(DM2ContentIndexingMsg.DM2EntityType containerType)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            List<string> lstContainerGuid = new List<string>();
            try
            {
                
                string containerName = null;
                // Only review, query and export types have default sets. The default name is fixed
                // per type, and any other type returns an empty list.
                if (containerType == DM2ContentIndexingMsg.DM2EntityType.DM2_REVIEW_CONTAINER)
                {
                    containerName = "My ReviewSet";
                }
                else if (containerType == DM2ContentIndexingMsg.DM2EntityType.DM2_QUERY_CONTAINER)
                {
                    containerName = "My QuerySet";
                }
                else if (containerType == DM2ContentIndexingMsg.DM2EntityType.DM2_EXPORT_CONTAINER)
                {
                    containerName = "My ExportSet";
                }
                else
                {
                    logger.DebugLvl("csContainer::GetAllDefaultSets", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR," Not a valid contaienrType [{0}]", containerType.ToString());
                    return lstContainerGuid;
                }

                //Define the SQL Query
                string sql = @"select distinct containerGuid " +
                    "from DM2Container \tWITH (NOLOCK) " +
                      "WHERE ContainerName = @containerName and containerType = @containerType and LEN(ISNULL(containerGuid,'')) > 0";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@containerName", containerName);
                cmd.Parameters.AddWithValue("@containerType", (int)containerType);
                dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        lstContainerGuid.Add(dr[0].ToString());
                    }
                }
                logger.DebugLvl("csContainer::GetAllDefaultSets", (int)EvDebugDM2Wrapper.EvInfo.INFO_2_CALL,
           " Total rows returned [{0}] for containerType [{1}]", lstContainerGuid.Count, containerType.ToString());
            }
            catch (Exception e)
            {
                logger.logException("csContainer::GetAllDefaultSets", e);
            }
            return lstContainerGuid;
        }
        internal List<string> GetAllContainerGuid(DM2ContentIndexingMsg.DM2EntityType containerType)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            List<string> lstContainerGuid = new List<string>();
            try
            {
                string sql = string.Empty;

                // The column names come from enum names and the type from an integer cast, so only
                // those values are formatted into the SQL. For example type 5 with these columns
                // gives "WHERE containerType = 5".
                sql = string.Format(@"SELECT distinct {1} FROM DM2Container	WITH (NOLOCK)
	                        WHERE {2} = {0} AND LEN(ISNULL({1},'')) > 0 ", 
                        (int)containerType, 
                        DM2ContentIndexingMsg.Container.Columns.containerGuid.ToString(), 
                        DM2ContentIndexingMsg.Container.Columns.containerType.ToString());
                dt = doSafeSelect(sql);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        lstContainerGuid.Add(dr[0].ToString());
                    }
                }
                // Logs under the GetAllDefaultSets tag even though this method is
                // GetAllContainerGuid.
                logger.DebugLvl("csContainer::GetAllDefaultSets", (int)EvDebugDM2Wrapper.EvInfo.INFO_2_CALL, " Total rows returned [{0}] for containerType [{1}]", lstContainerGuid.Count, containerType.ToString());
            }
            catch (Exception e)
            {
                logger.logException("csContainer::GetAllDefaultSets", e);
            }
            return lstContainerGuid;
        }
        /// <summary>
        /// Returns container id information for given list of containerguids.
        /// </summary>
        /// <param name="containerGuids">List of container guid whose container ids are required</param>
        /// <returns>ContainerId</returns>
        internal Dictionary<int, string> GetContainerIds(List<string> containerGuids)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            Dictionary<int, string> dictContainerIds = new Dictionary<int, string>();
            try
            {
                //Define the SQL Query
                string sql = @"SELECT containerId, containerGuid FROM DM2Container WITH (NOLOCK) WHERE containerGuid IN ({0})";

                SqlCommand cmd = new SqlCommand();
                List<string> guidParams = new List<string>();
                for (int i = 0; i < containerGuids.Count; i++)
                {
                    string paramName = "@guid" + i;
                    guidParams.Add(paramName);
                    cmd.Parameters.AddWithValue(paramName, (object)containerGuids[i] ?? DBNull.Value);
                }
                // An empty list becomes "IN (NULL)", which returns no rows instead of failing on
                // "IN ()".
                cmd.CommandText = string.Format(sql, guidParams.Count > 0 ? string.Join(",", guidParams) : "NULL");
                dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // The dictionary is keyed by id, so a repeated id keeps only its first
                        // row.
                        int containerId = (int)dr[0];
                        string containerGuid = dr[1].ToString();
                        if(!dictContainerIds.ContainsKey(containerId))
                        {
                            dictContainerIds.Add(containerId, containerGuid);
                        }
                    }
                }
                logger.DebugLvl("csContainer::GetContainerIds", (int)EvDebugDM2Wrapper.EvInfo.INFO_2_CALL,
           " Total containerIds returned [{0}] for [{1}] container-guids", dictContainerIds.Count, containerGuids.ToString());
            }
            catch (Exception e)
            {
                logger.logException("csContainer::GetContainerIds", e);
            }
            return dictContainerIds;
        }

        /// <summary>
        /// given container guid, returns the containerId
        /// </summary>
        /// <param name="containerGuid">container guid</param>
        /// <returns>the local containerId</returns>
        internal int GetContainerId(string containerGuid)
        {
            string sqlCmd = @"SELECT containerId FROM DM2Container WITH (NOLOCK) WHERE containerGuid = @containerGuid";

            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            int containerId = 0;

            try
            {
                SqlCommand cmd = new SqlCommand(sqlCmd);
                cmd.Parameters.AddWithValue("@containerGuid", containerGuid);
                // executeScalar returns null when no row matches, so 0 means "not found". A DBNull
                // result would make the cast throw, and that is caught below, which also yields 0.
                object scalar = executeScalar(cmd);
                if (scalar != null)
                {
                    containerId = (int)scalar;
                    logger.DebugLvl("csContainer::GetContainerId", (int)EvDebugDM2Wrapper.EvInfo.INFO_4_INTERNAL, 
                        "Found review set id = {0} for GUID = [{1}]", containerId, containerGuid);
                }
                else
                {
                    logger.DebugLvl("csContainer::GetContainerId", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, 
                        "Review set with GUID = [{0}] not found in DorneNia DB.", containerGuid);
                }
            }
            catch (Exception e)
            {
                logger.logException("csContainer::GetContainerId", e);
                logger.Error("csContainer::GetContainerId", "Failed to get containerid for input Guid: [{0}]",
                    containerGuid);
            }
            return containerId;

        }

        /// <summary>
        /// Returns all container with given containerType from database
        /// </summary>
        /// <param name="containerType">Type of container</param>
        internal List<DM2ContentIndexingMsg.Container> GetContainers(DM2ContentIndexingMsg.DM2EntityType containerType)
        {
            string query = @"select containerId, containerGuid, containerName, containerType, userId, cloudId from DM2Container where containerType = @containerType order by containerId";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@containerType", (int)containerType);
            DataTable dt = doSelectCommand(cmd);            
            // A null return means the query failed. An empty list means the query ran and found no
            // containers.
            List<DM2ContentIndexingMsg.Container> containers = null;
            if (dt == null)
            {
                LogUtil.getLogger().DebugLvl("csContainer::GetContainers", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, "Error retrieving containers from database.");
                return containers;
            }
            containers = new List<DM2ContentIndexingMsg.Container>();
            foreach (DataRow dr in dt.Rows)
            {
                containers.Add(new DM2ContentIndexingMsg.Container()
                {
                    containerId = (int)dr["containerId"],
                    containerGuid = dr["containerGuid"].ToString(),
                    containerName = (string)dr["containerName"],
                    containerType = (DM2ContentIndexingMsg.DM2EntityType)dr["containerType"],
                    cloudId = (int)dr["cloudId"]
                });
            }
            return containers;
        }

        /// <summary>
        /// Returns specific container with given userGUID and containerType from db
        /// </summary>
        /// <param name="containerType">Types of container</param>
        /// <param name="userGUID">Guid of the owning user</param>
        internal List<DM2ContentIndexingMsg.Container> GetContainers(DM2ContentIndexingMsg.DM2EntityType[] containerType, string userGUID)
        {

            // The types are inlined as integers and the user GUID is bound as a parameter. An
            // empty array becomes "IN (NULL)" and returns no rows. The user subquery must return
            // at most one id, or SQL Server raises an error.
            string query = @"select containerId, containerGuid, containerName, containerType, userId, cloudId from DM2Container where containerType IN ({0}) AND userId = (select id from UMUsers where userGuid = @userGuid) order by containerId";
            SqlCommand cmd = new SqlCommand();
            string typeList = string.Join<int>(",", containerType.Select(x => (int)x));
            cmd.CommandText = string.Format(query, string.IsNullOrEmpty(typeList) ? "NULL" : typeList);
            cmd.Parameters.AddWithValue("@userGuid", userGUID);
            DataTable dt = doSelectCommand(cmd);
            List<DM2ContentIndexingMsg.Container> containers = null;
            if (dt == null)
            {
                LogUtil.getLogger().DebugLvl("csContainer::GetContainers", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, "Error retrieving containers from database.");
                return containers;
            }
            containers = new List<DM2ContentIndexingMsg.Container>();
            foreach (DataRow dr in dt.Rows)
            {
                containers.Add(new DM2ContentIndexingMsg.Container()
                {
                    containerId = (int)dr["containerId"],
                    containerGuid = dr["containerGuid"].ToString(),
                    containerName = (string)dr["containerName"],
                    containerType = (DM2ContentIndexingMsg.DM2EntityType)dr["containerType"],
                    cloudId = (int)dr["cloudId"]
                });
            }
            return containers;
        }

        internal string getDeDupliateFieldsForSet(int containerId)
        {
            SqlCommand cmd = new SqlCommand(
                @"SELECT TOP 1 PropertyValue FROM DCEntityProperty TP WITH(NOLOCK) 
WHERE TP.PropertyName = 'DeDuplicateFields' AND TP.EntityId = @containerId AND TP.EntityType = @EntityType");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@containerId", containerId);
            cmd.Parameters.AddWithValue("@EntityType", (int)DM2ContentIndexingMsg.DM2EntityType.DM2_REVIEW_CONTAINER);
            // Always looks under the review-container entity type. Returns null when there is no
            // property row or when the value is not a string.
            return executeScalar(cmd) as string;
        }
        /// <summary>
        /// Get Container with given container Guid from db
        /// </summary>
        /// <param name="containerGuid">guid of container</param>
        /// <returns>Container if found else null</returns>
        internal DM2ContentIndexingMsg.Container GetContainer(string containerGuid)
        {
            string query = @"select containerId, containerGuid, containerName, containerType, attribute, cloudId from DM2Container with (nolock) where containerGuid = @containerGuid";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@containerGuid", containerGuid);
            DataTable dt = doSelectCommand(cmd);
            if (dt == null)
            {
                LogUtil.getLogger().DebugLvl("csContainer::GetContainer", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, "Error retrieving container from database.");
                return null;
            }
            // Returns null both on a query failure and on a missing row. Only the log line tells
            // them apart.
            if (dt.Rows.Count == 0)
            {
                LogUtil.getLogger().DebugLvl("csContainer::GetContainer", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR, "Did not find container with guid [{0}]", containerGuid);
                return null;
            }
            DataRow dr = dt.Rows[0];
            return new DM2ContentIndexingMsg.Container()
            {
                containerId = (int)dr["containerId"],
                containerGuid = dr["containerGuid"].ToString(),
                containerName = (string)dr["containerName"],
                containerType = (DM2ContentIndexingMsg.DM2EntityType)dr["containerType"],
                attribute = (int)dr["attribute"],
                cloudId = (int)dr["cloudId"]
            };
        }

        /// <summary>
        /// Get Container with given container id or container guid from db
        /// </summary>
        /// <param name="containerId">container id of container</param>
        /// <param name="containerGuid">Guid id of container</param>
        /// <returns>Container if found else null</returns>
        internal DM2ContentIndexingMsg.Container GetContainer(int containerId, string containerGuid)
        {
            DM2ContentIndexingMsg.Container container = null;

            // A positive id takes priority and the GUID is ignored. An id of 0 or less filters by
            // GUID. The column name comes from the two literals here, and the value is always
            // bound to @filtervalue.
            string filtercolumn = (containerId > 0) ? "containerId" : "containerGuid";
            SqlCommand cmd = new SqlCommand();
            string filter = "@filtervalue";
            cmd.CommandText = string.Format(@"select containerId, containerGuid, containerName, containerType, attribute, cloudId from DM2Container with (nolock) where {0} = {1}", filtercolumn, filter);
            if (containerId > 0)
            {
                cmd.Parameters.AddWithValue(filter, containerId);
            }
            else
            {
                cmd.Parameters.AddWithValue(filter, containerGuid);
            }

            DataTable dt = doSelectCommand(cmd);
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                LogUtil.getLogger().DebugLvl("csContainer::GetContainer", (int)EvDebugDM2Wrapper.EvInfo.INFO_1_ERROR,
                    "Did not find container with id [{0}], containerGuid [{1}]", containerId, containerGuid);
            }
            else
            {
                DataRow dr = dt.Rows[0];
                container = PopulateContainer("csContainer::GetContainer", dr);
            }

            return container;
        }



        /// <summary>
        /// Populate the container object
        /// </summary>
        /// <param name="function">Name of the calling function, used for logging</param>
        /// <param name="r">Row holding the container data</param>
        private static DM2ContentIndexingMsg.Container PopulateContainer(string function, DataRow r)
        {
            // The hard casts need attribute and cloudId to be non-NULL, or PopulateContainer
            // throws on the cast.
            DM2ContentIndexingMsg.Container cx = new DM2ContentIndexingMsg.Container()
            {
                containerId = (int)r["containerId"],
                containerGuid = r["containerGuid"].ToString(),
                containerName = (string)r["containerName"],
                containerType = (DM2ContentIndexingMsg.DM2EntityType)r["containerType"],
                attribute = (int)r["attribute"],
                cloudId = (int)r["cloudId"]
            };
            LogUtil.getLogger().DebugLvl(function, (int)EvDebugDM2Wrapper.EvInfo.INFO_10_LOW_LOT,
                    "Successfully retrieved container containerGuid [{0}]", cx.containerGuid);
            return cx;
        }

        /// <summary>
        /// Get Container for a given tagId
        /// </summary>
        /// <param name="tagId">id of the tag</param>
        /// <returns>Container if found else null</returns>
        internal DM2ContentIndexingMsg.Container GetTagSet(int tagId)
        {
            DM2ContentIndexingMsg.Container container = null;

            SqlCommand cmd = new SqlCommand();

            // The old-style comma join matches the tag to its set by GUID. Only the first matching
            // row is used.
            cmd.CommandText = @"select A.containerId, A.containerGuid, A.containerName, A.containerType, A.attribute, A.cloudId from DM2Container A WITH (NOLOCK), DM2DocTags B WITH (NOLOCK) " +
                "WHERE a.containerGuid = b.containerGuid and b.id = @id";
            cmd.Parameters.AddWithValue("@id", tagId);

            DataTable dt = doSelectCommand(cmd);
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                container = PopulateContainer("csContainer::GetTagSet", dr);
            }
            return container;
        }

        /// <summary>
        /// Sets the attributes field for a container. Used by migration.
        /// </summary>
        /// <param name="containerId">ID of container to update.</param>
        /// <param name="attributeValue">New value of attribute field.</param>
        internal void SetAttribute(int containerId, int attributeValue)
        {
            // This method opens its own connection instead of the shared helpers, and errors are
            // logged, not rethrown. A missing containerId updates nothing and no error is
            // reported.
            using (SqlConnection conn = new SqlConnection(dmConf.GetDorneNiaDBConnectionString()))
            {
                try
                {
                    string query = "update DM2Container set attribute = @attr where containerId = @id";
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SqlCommand command = new SqlCommand(query, conn);
                    command.Parameters.AddWithValue("@attr", attributeValue);
                    command.Parameters.AddWithValue("@id", containerId);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException("csContainer::SetAttribute", ex);
                }
            }
        }

        /// <summary>
        /// Sets the cloud ID for a container. Used by migration.
        /// </summary>
        /// <param name="containerId">ID of container to update.</param>
        /// <param name="cloudId">Cloud ID to set.</param>
        /// <returns>cloudId - actual cloudid may be different from cloudid passed in</returns>
        internal int SetCloudId(int containerId, int cloudId)
        {
            // Passing a null GUID sends an empty string, so the procedure has to locate the
            // container by id.
            return SetCloudId(containerId, cloudId, null);
        }

        /// <summary>
        /// Sets the cloud ID for a container
        /// </summary>
        /// <param name="containerId">ID of container to update</param>
        /// <param name="cloudId">Cloud ID to set</param>
        /// <param name="containerGuid">Guid of container to update</param>
        /// <returns>Returns back CloudId</returns>
        internal int SetCloudId(int containerId, int cloudId, string containerGuid)
        {
            SqlCommand cmd = new SqlCommand("DM2SetCloudIdForReviewSet");
            cmd.CommandType = CommandType.StoredProcedure;
            // The cloud id goes in as the proposed value and comes back as the value actually
            // stored. When the command fails or returns NULL, the caller's input is returned.
            SqlParameter cloudIdOutParam = cmd.Parameters.AddWithValue("@o_cloudId", cloudId);
            cloudIdOutParam.Direction = ParameterDirection.InputOutput;
            cmd.Parameters.AddWithValue("@i_containerGuid", containerGuid ?? string.Empty);
            cmd.Parameters.AddWithValue("@i_containerId", containerId);
            if (doCommand(cmd))
            {
                if (cloudIdOutParam.Value != DBNull.Value)
                {
                    cloudId = Convert.ToInt32(cloudIdOutParam.Value);
                }
            }
            return cloudId;
        }

        /// <summary>
        /// Creates a list of containers. Used by unit tests.
        /// </summary>
        /// <param name="containers">List of containers.</param>
        internal void CreateTestContainers(List<DM2ContentIndexingMsg.Container> containers)
        {
            if (containers == null)
            {
                return;
            }
            if (containers.Count == 0)
            {
                return;
            }
            foreach (DM2ContentIndexingMsg.Container c in containers)
            {
                // Every test container is created with user id 1 and follows the GUID and name
                // rules of addMigratedContainer, so existing GUIDs are skipped.
                addMigratedContainer(c.containerGuid, c.containerName, 1, c.attribute, (int)c.containerType, c.comment, c.cloudId);
            }
        }
    }
}

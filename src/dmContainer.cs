/*
 * Gives the web layer one entry point for review, query and export set containers: their lookups,
 * create and delete requests, sharing and access checks, cloud ids, and the migration of review
 * sets and their items. Most methods build a new csContainer for each call and return its result.
 * Migration bookkeeping, moved-to-CS flags and container attributes go through sqlContainer, and
 * item rows go through dmResultSet. Container GUIDs, tag sets and whole containers are cached in
 * CacheImpl under string keys built from the id or GUID. A migration run calls
 * IntializeContainersForMigration, then GetContainersToMigrate, then TryPickForMigration for each
 * container, then the progress, state and completion updates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using DM2WebLib;
using DM2WebLib.Utils;
using XmlManagedMsg;

using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB.dmInterface;
using DM2WebDB.SQL2005;
using DM2WebDB.DorneNia;
using DM2ContentIndexingDataContract;
using DM2WebLib.DM2Cache;

namespace DM2WebDB
{
    /// <summary>
    /// Field values live in the dbBase string indexer, keyed by the names of the Columns enum
    /// members.
    /// </summary>
    public class dmContainer:dbBase,IdmContainer
    {
        /// <summary>
        /// Each member's name, through ToString, is the key used in the indexer and the DataTable
        /// column name read in GetCloudInfo and SelectContainersToMoveToCS, so renaming a member
        /// changes the key that is looked up.
        /// </summary>
        public enum Columns
        {
            ContainerID = 0,        //GUID as string
            ContainerName = 1,
            UserGUID = 2,           //string
            CreateTime = 3,         //DateTime
            Attribute = 4,          //int
            Comment = 5,            //string
            OrigContainerID = 6,    // GUID as string,
			containerGuid=7,
			containerType=8,
            cloudId=9
        }
        /// <summary>
        /// The member name "UserName" is the column read for the owner name in
        /// SelectContainersToMoveToCS.
        /// </summary>
        public enum Columns_User
        {
            UserName=0
        }
        public enum Columns_Statistics
        {
            ContainerID=0,          //GUID as string
            AppType=1,              //string
            TotalCount=2,           //long
            TotalSizeKB=3,          //long
            DiskSpaceUsedKB=4       //long
        }
        /// <summary>
        /// Passed as is to csContainer.CheckContainerAcces by checkContainerAcces to state which
        /// right is asked for.
        /// </summary>
        public enum Container_Access
        {
            VIEW = 0,
            EDIT = 1,
            DELETE = 2,
            EXECUTE = 3,
            MANAGE = 4,
            RESTORE=5,
            NONE = 6
        }

        /// <summary>
        /// Each new instance starts with a fresh GUID string as ContainerID and the local time as
        /// CreateTime. Comment and OrigContainerID are set to null.
        /// </summary>
        public dmContainer() : base()
        {
            this[Columns.ContainerID.ToString()] = System.Guid.NewGuid().ToString();
            this[Columns.CreateTime.ToString()] = System.DateTime.Now;
            this[Columns.Comment.ToString()] = null;
            this[Columns.OrigContainerID.ToString()] = null;
        }

        /// <summary>
        /// The default constructor runs first, so any column that is null in v keeps its default.
        /// For example, a v with no ContainerID gives the copy a new GUID instead of null. Only
        /// keys named in Columns are copied.
        /// </summary>
        public dmContainer(dbBase v):this()
        {
            string[] keys = Enum.GetNames(typeof(Columns));
            foreach (string s in keys)
            {
                if(v[s] != null)
                {
                    this[s] = v[s];
                }
            }
        }
		
        /// <summary>
        /// Delegates to csContainer and returns its count unchanged.
        /// </summary>
        public int GetContainerCount(int entityType, string userGuid)
        {
            csContainer container = new csContainer();
            return container.GetContainerCount(entityType, userGuid);
        }
        /// <summary>
        /// The arguments are passed to csContainer in a different order from this signature: the
        /// type, cast to int, comes before the comment, and a literal 0 is appended. createMySet
        /// treats a negative return as failure.
        /// </summary>
        public int addMigratedContainer(string containerGuid, string containerName, int userId, int attribute, string comment, DM2ContentIndexingMsg.DM2EntityType containerType)
        {
            //call communication service as we have removed direct call to db from Core web frontend
            csContainer container = new csContainer();
            return container.addMigratedContainer(containerGuid, containerName, userId, attribute, (int)containerType,comment, 0);
        }
        /// <summary>
        /// Each user returned by the session for this object gets a review set, a query set and an
        /// export (download) set. Every set is created only if one with the same name and type does
        /// not already exist. A failed set makes the result Failed but does not stop the loop. Any
        /// exception stops the work and makes the result Exception.
        /// </summary>
        public ProcessExitCode createMySets()
        {
            ProcessExitCode retCode = ProcessExitCode.Success;

            try
            {
                dmUserSession userSession = new dmUserSession(this);

                EvDebugDM2Wrapper logger = LogUtil.getLogger();

                List<string> listUsers = userSession.GetUsers();

                int userIdVal = 0;

                object userIdObj=null;

                dmSecurity dbSecurity = new dmSecurity();

                DataTable dtUserId = dbSecurity.GetUserIdForUsers(listUsers,null);

                //If there are no users retrieved, just return.

                if (dtUserId == null || dtUserId.Rows.Count == 0)
                {
                    // Returning here skips the completion debug message written at the end of the
                    // method.
                    return ProcessExitCode.Success;
                }

                // The Id column is read as an object and parsed as text, so DBNull, null or
                // non-numeric values parse to 0.
                foreach (DataRow userIdrow in dtUserId.Rows)
                {
                    userIdObj = userIdrow["Id"];
          
                    string useridStr = userIdObj != null ? userIdObj.ToString() : "";
                    userIdVal = 0;

                    Int32.TryParse(useridStr, out userIdVal);

                    // Ids of 0 or below are skipped without marking the run as failed.
                    if (userIdVal > 0)
                    {
                        // createMySet returns the existing container id when a set of this name
                        // and type is already there, so a rerun does not duplicate sets. Only a
                        // negative id counts as a failure.
                        if (createMySet("My ReviewSet", "Default Review Set (System Created)", DM2ContentIndexingMsg.DM2EntityType.ReviewSet, userIdVal) < 0)
                        {
                            retCode = ProcessExitCode.Failed;
                            logger.DebugLvl("dmContainer:createMySets()", 1, "Unable to create My ReviewSet container for userId: [{0}]", userIdVal);
                        }

                        if (createMySet("My QuerySet", "Default Query Set (System Created)", DM2ContentIndexingMsg.DM2EntityType.QuerySet, userIdVal) < 0)
                        {
                            retCode = ProcessExitCode.Failed;
                            logger.DebugLvl("dmContainer:createMySets()", 1, "Unable to create My QuerySet container for userId: [{0}]", userIdVal);
                        }

                        if (createMySet("My ExportSet", "Default Export Set (System Created)", DM2ContentIndexingMsg.DM2EntityType.DownloadSet, userIdVal) < 0)
                        {
                            retCode = ProcessExitCode.Failed;
                            logger.DebugLvl("dmContainer:createMySets()", 1, "Unable to create My ExportSet container for userId: [{0}]", userIdVal);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Sets already made for earlier users stay in place, and later users are not
                // processed.
                retCode = ProcessExitCode.Exception;
                LogUtil.getLogger().logException("dmContainer:createMySets()", ex);
            }
            LogUtil.getLogger().DebugLvl("dmContainer:createMySets()", 2, "Completed procedure for creating default Review Set, Query Set and Download Set for existing Web UI users in the system.");
            return retCode;
        }

        //List of set types e.g. ReviewSet, QuerySet, DownloadSet
        public DataTable GetUserSetInfo(List<int> setTypes)
        {
            csContainer container = new csContainer();

            return container.GetUserSetInfo(setTypes);
        }

        /// <summary>
        /// Only the first row of the returned table is read. The result is null when the table is
        /// null, has no rows or has no columns.
        /// </summary>
        public DM2ContentIndexingMsg.Container GetCloudInfo(int containerId)
        {
            csContainer container = new csContainer();
            DataTable containerIdCSDetails = container.GetCloudInfo(containerId);
            DM2ContentIndexingMsg.Container containerCloudDetail = null;

            if (containerIdCSDetails != null && containerIdCSDetails.Rows != null && containerIdCSDetails.Rows.Count != 0
                && containerIdCSDetails.Columns != null && containerIdCSDetails.Columns.Count != 0)
            {
                containerCloudDetail = new DM2ContentIndexingMsg.Container();
                containerCloudDetail.containerName = Convert.ToString(containerIdCSDetails.Rows[0][Columns.ContainerName.ToString()]);
                // A direct int cast is used, so the cloudId column must hold a boxed int and not
                // DBNull.
                containerCloudDetail.cloudId = (int)containerIdCSDetails.Rows[0][Columns.cloudId.ToString()];
                containerCloudDetail.containerGuid = Convert.ToString(containerIdCSDetails.Rows[0][Columns.containerGuid.ToString()]);
                containerCloudDetail.ownerInfo = new DM2ContentIndexingDataContract.UserInfo();
                containerCloudDetail.ownerInfo.userGuid = Convert.ToString(containerIdCSDetails.Rows[0][Columns.UserGUID.ToString()]);
            }
            return containerCloudDetail;
        }
        /// <summary>
        /// Links stored queries and downloads to each user's default Query Set and Download Set.
        /// Only those two set types are requested, and each row is sent to the matching update by
        /// its ContainerType.
        /// </summary>
        public ProcessExitCode updateMySetInfo()
        {
            ProcessExitCode retCode = ProcessExitCode.Success;

            try
            {
                List<int> setTypesList = new List<int>();

                setTypesList.Add((int)(DM2ContentIndexingMsg.DM2EntityType.DownloadSet));
                setTypesList.Add((int)(DM2ContentIndexingMsg.DM2EntityType.QuerySet));

                csContainer container = new csContainer();

                DataTable dtGetSets = container.GetUserSetInfo(setTypesList);

                dmDownload downloadDB = new dmDownload();
                dmQuery queryDB = new dmQuery();

                if (dtGetSets != null && dtGetSets.Rows.Count > 0)
                {
                    string containerGuid = string.Empty;
                    string userGUID = string.Empty;
                    int containerType = 0;

                    foreach (DataRow row in dtGetSets.Rows)
                    {
                        containerGuid = row["ContainerGuid"].ToString();
                        userGUID = row["UserGuid"].ToString();

                        containerType = Convert.ToInt32(row["ContainerType"]);

                        // Any other ContainerType value in a row is passed over without action.
                        if (containerType == (int)(DM2ContentIndexingMsg.DM2EntityType.QuerySet))
                            queryDB.UpdateSetForUserQueries(containerGuid, userGUID);
                        else if (containerType == (int)(DM2ContentIndexingMsg.DM2EntityType.DownloadSet))
                            downloadDB.UpdateSetForUserDownloads(containerGuid, userGUID);
                        

                    }
                }
            }
            catch (Exception ex)
            {
                retCode = ProcessExitCode.Exception;
                LogUtil.getLogger().logException("dmContainer.updateMySetInfo", ex);
            }
            LogUtil.getLogger().DebugLvl("dmContainer.updateMySetInfo", 2, "Completed procedure for relating entries of legacy queries and downloads in database to default Query Set and Download Set appropriately.");

            return retCode;
        }

        /// <summary>
        /// The cache key holds the id, for example id 42 gives "CONTAINER_GUID_FOR_ID_42". Only
        /// non-empty GUIDs are cached, so an id with no GUID is looked up again on every call.
        /// </summary>
        public string getContainerGuid(int containerId)
        {
            csContainer csContainer = new csContainer();
            string containerGuid = null;
            string cacheKey = string.Format("CONTAINER_GUID_FOR_ID_{0}", containerId);
            //check the cache first

            containerGuid = (string)CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.FIVE_MINUTES);
            if (string.IsNullOrEmpty(containerGuid))
            {
                containerGuid = csContainer.getContainerGuid(containerId);
                if (!string.IsNullOrEmpty(containerGuid))
                {
                    CacheImpl.Add(cacheKey, containerGuid, CacheImpl.CacheEntity.FIVE_MINUTES);
                }
            }
            return containerGuid;
        }

        /// <summary>
        /// Not cached, unlike the overload that takes an id.
        /// </summary>
        public string getContainerGuid(string containerName, int containerType, string userGuid)
        {
            csContainer csContainer = new csContainer();
            return csContainer.getContainerGuid(containerName, containerType, userGuid);
        }

        /// <summary>
        /// The two out values come straight from csContainer. userGuid defaults to an empty string
        /// when the caller omits it.
        /// </summary>
        public bool isContainerExists(string containerName, int containerType, int userId, out int containerID,out string containerGUID, string userGuid = "")
        {
            csContainer csContainer = new csContainer();

            return csContainer.isContainerExists(containerName, containerType, userId,out containerID,out containerGUID, userGuid);
        }

        /// <summary>
        /// Returns either the id of the existing container that matches name, type and user, or the
        /// id returned by addMigratedContainer with a new GUID and attribute 0.
        /// </summary>
        private int createMySet(string setName, string comment, DM2ContentIndexingMsg.DM2EntityType setType, int userId)
        {
            csContainer container = new csContainer();
            int containerId;
            string containerGuid;
            //search for review with same name and user
            if (!container.isContainerExists(setName, (int)setType, userId, out containerId, out containerGuid))
            {
                //Insert a container (search) with filter for all Data sources
                containerId = new dmContainer().addMigratedContainer(Guid.NewGuid().ToString(), setName, userId,0,comment,setType);
            }
            return containerId;
        }

        /// <summary>
        /// Goes straight to SQL through a sqlContainer built on this object, not through
        /// csContainer.
        /// </summary>
        public bool MarkContainerAsMovedToCS(string containerGuid)
        {
            return new sqlContainer(this).MarkContainerAsMovedToCS(containerGuid);
        }

        /// <summary>
        /// Gest the container name based on the container guid.
        /// </summary>
        /// <param name="containerGuid">container guid of the container</param>
        /// <returns></returns>
        public string GetContainerName(string containerGuid)
        {
            csContainer container = new csContainer();
            return container.GetContainerName(containerGuid);
        }

        /// <summary>
        /// Each row becomes a Container whose type is always ReviewSet. GUID, name and owner GUID
        /// come from the Columns names, and the owner name from the Columns_User name. The list is
        /// empty rather than null when there are no rows.
        /// </summary>
        public List<DM2ContentIndexingMsg.Container> SelectContainersToMoveToCS(bool fetchAll)
        {
            List<DM2ContentIndexingMsg.Container> containersToMoveToCS = new List<DM2ContentIndexingMsg.Container>();
            DataTable dtContainers = new sqlContainer(this).SelectContainersToMoveToCS(fetchAll);

            DM2ContentIndexingMsg.Container container = null;
            if (dtContainers != null && dtContainers.Rows.Count > 0)
            {
                foreach (DataRow row in dtContainers.Rows)
                {
                    container = new DM2ContentIndexingMsg.Container();
                    container.containerGuid = Convert.ToString(row[Columns.ContainerID.ToString()]);
                    container.containerName = Convert.ToString(row[Columns.ContainerName.ToString()]);
                    container.containerType = DM2ContentIndexingMsg.DM2EntityType.ReviewSet; //At present we deal only with review sets. Later will need to change this method for query sets, download sets and tag sets.
                    container.ownerInfo = new DM2ContentIndexingDataContract.UserInfo();
                    container.ownerInfo.userGuid = Convert.ToString(row[Columns.UserGUID.ToString()]);
                    // A DBNull user name becomes an empty string, so later code can read userName
                    // without a DBNull check.
                    container.ownerInfo.userName = row[Columns_User.UserName.ToString()] != System.DBNull.Value ? Convert.ToString(row[Columns_User.UserName.ToString()]) : string.Empty;
                    container.attribute = Convert.ToInt32(row[Columns.Attribute.ToString()]);
					LogUtil.getLogger().DebugLvl("dmContainer.SelectContainersToMoveToCS", 5, "Container [{0}] for user guid [{1}] and user name [{2}] added to list of reviewsets to be processed.", container.containerName, container.ownerInfo.userGuid, string.IsNullOrEmpty(container.ownerInfo.userName) ? string.Empty : container.ownerInfo.userName);
                    containersToMoveToCS.Add(container);
                }
            }
            return containersToMoveToCS;
        }

        public List<string> GetAllDefaultSets(DM2ContentIndexingMsg.DM2EntityType containerType)
        {
            csContainer csContainer = new csContainer();

            return csContainer.GetAllDefaultSets(containerType);
        }

        public List<string> GetAllContainerGuid(DM2ContentIndexingMsg.DM2EntityType containerType)
        {
            csContainer csContainer = new csContainer();

            return csContainer.GetAllContainerGuid(containerType);
        }

        public Dictionary<int, string> GetContainerIds(List<string> containerGuids)
        {

            csContainer csContainer = new csContainer();

            return csContainer.GetContainerIds(containerGuids);
        }

        public int GetContainerId(string containerGuid)
        {
            csContainer csContainer = new csContainer();

            return csContainer.GetContainerId(containerGuid);
        }

        /// <summary>
        /// Reads the attribute through sqlContainer, keyed by container GUID and result set id.
        /// </summary>
        public int GetContainerAttribute(string containerGuid,string resultSetId)
        {
            sqlContainer sqlContainer = new sqlContainer();

            return sqlContainer.GetContainerAttribute(containerGuid, resultSetId);
        }

        public List<DM2ContentIndexingMsg.Container> GetReviewSets()
        {
            csContainer csContainer = new csContainer();
            return csContainer.GetContainers(DM2ContentIndexingMsg.DM2EntityType.ReviewSet);
        }

        public List<DM2ContentIndexingMsg.Container> GetContainers(DM2ContentIndexingMsg.DM2EntityType[] containerTypes,string userGuid)
        {
            return new csContainer().GetContainers(containerTypes,userGuid);
        }

        /// <summary>
        /// Without the flag, items keep their own itemAddedTime, as in a review set migration.
        /// </summary>
        public IList<MigrationItem> GetItemsForContainer(string containerGuid, string lastResultSetId, int pageSize)
        {
           return GetItemsForContainer(containerGuid, lastResultSetId, pageSize, true);
        }

        /// <summary>
        /// Get's list of MigrationItem each containing GResultItem along with resultset id and its primary key
        /// </summary>
        /// <param name="containerGuid">Search or containered for which to fetch items</param>
        /// <param name="lastResultSetId">the last resultset id processed</param>
        /// <param name="pageSize">number of items to fetch</param>
        /// <returns></returns>
        public IList<MigrationItem> GetItemsForContainer(string containerGuid,string lastResultSetId, int pageSize, bool isReviewSetMigration)
        {
            // One page of at most pageSize rows, read after lastResultSetId, so callers page by
            // passing the last ResultSetId they got back.
            DataTable dtItemsForContainer  = new dmResultSet().GetGResultItemsForContainer(containerGuid, lastResultSetId, pageSize);
            List<MigrationItem> itemsColl = new List<MigrationItem>();

            // Tracks the ResultSetIDs already taken on this page; a repeated id is logged and only
            // its first row is kept.
            HashSet<string> resultSetIdHash = new HashSet<string>();

            // Taken once before the loop, so every item on the page gets the same Unix time when
            // it is restamped.
            long migrationStartTime = Utilities.DateTimeToUnixTime(DateTime.Now);

            foreach (DataRow row in dtItemsForContainer.Rows)
            {
                string responseXml = (string)row["ResultSet"];
                string resultSetID = (string)row["ResultSetID"];
                int resultSetInfoID = (int)row["ResultSetInfoID"];
                // Each row's ResultSet column holds XML for a GResultItem, decoded with the data
                // contract assembly that XmlUtil names.
                DM2ContentIndexingDataContract.GResultItem item = (DM2ContentIndexingDataContract.GResultItem)XMLDecoder.ReadXml(responseXml, null, "DM2ContentIndexingDataContract", XmlUtil.GetDataContractAssemblyName());

                if (resultSetIdHash.Contains(resultSetID))
                {
                    LogUtil.getLogger().DebugLvl("dmContainer:GetItemsForContainer", 1, "Duplicate resultSetID [{0}] found for containerGuid [{1}]. Skipped adding to dictionary.", resultSetID,containerGuid);
                    continue;
                }

                // For migrations that are not review set migrations, the stored added time is
                // replaced with the time this page was read.
                if (!isReviewSetMigration)
                    item.itemAddedTime = migrationStartTime;

                resultSetIdHash.Add(resultSetID);
                itemsColl.Add(new MigrationItem()
                                        { ResultSetId = resultSetID,
                                          Item = item, 
                                          ResultSetInfoId = resultSetInfoID});
            }
            return itemsColl;
        }


        /// <summary>
        /// Delete Items matching docIds
        /// </summary>
        /// <param name="docIds"></param>
        public int DeleteContainerItems(IEnumerable<string> docIds,string containerGuid)
        {
            // Returns the count reported by dmResultSet for the docIds removed from the given
            // container.
            return new dmResultSet().DeleteContainerItemsByDocIds(docIds, containerGuid);
        }

        /// <summary>
        /// The id is first turned into a GUID, through the cache, and the migration state is read
        /// by that GUID. No state row means false, and any state other than Completed means true.
        /// </summary>
        public bool isMigrationPending(int containerId)
        {
            string containerGuid = getContainerGuid(containerId);
            sqlContainer container = new sqlContainer();
            string resultStr = container.GetMigratedState(containerGuid);

            if (resultStr != null)
                return !resultStr.ToString().Equals(MigrationState.Completed.ToString());
            return false;
        }

        public string getDeDupliateFieldsForSet(int containerId)
        {
            csContainer container = new csContainer();
            return container.getDeDupliateFieldsForSet(containerId);
        }

        /// <summary>
        /// Passes both id and GUID to csContainer, which decides how they are used.
        /// </summary>
        public DM2ContentIndexingMsg.Container GetContainer(int containerId,string containerGuid)
        {
            csContainer container = new csContainer();
            return container.GetContainer(containerId, containerGuid);
        }

        /// <summary>
        /// Looks in the cache under a key such as "TagSetOfTagId_7" and falls back to csContainer
        /// on a miss. The result is null when neither has a tag set.
        /// </summary>
        public DM2ContentIndexingMsg.Container GetTagSet(int tagId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string cacheKey = string.Format("TagSetOfTagId_{0}", tagId);
            //check the cache first
            DM2ContentIndexingMsg.Container tagSet = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.FIVE_MINUTES) as DM2ContentIndexingMsg.Container;
            // The cache read uses an "as" cast, so any cached value that is not a Container is
            // handled the same as a missing entry.
            if (tagSet == null)
            {
                logger.DebugLvl("dmContainer:GetTagSet", 4, string.Format("Not found tag set for tagid {0} in cache", tagId));
                csContainer container = new csContainer();
                tagSet = container.GetTagSet(tagId);
                if (tagSet == null)
                {
                    logger.DebugLvl("dmContainer:GetTagSet", 4, string.Format("No tag set found for tagid {0} in DB.", tagId));
                    // When the database has no tag set, a plain object is stored under the key
                    // with no expiration.
                    CacheImpl.AddWithNoExpiration(cacheKey, new object());
                }
                else
                {
                    logger.DebugLvl("dmContainer:GetTagSet", 4, string.Format("Retrieved details of tag set [{0}] of tagid {1} from DB.", tagSet.containerName, tagId));
                    // A found tag set is cached with the FIVE_MINUTES entity and an expiry
                    // argument of 600.
                    CacheImpl.AddWithExpiry(cacheKey, tagSet, CacheImpl.CacheEntity.FIVE_MINUTES, 600);
                }
            }
            else
            {
                logger.DebugLvl("dmContainer:GetTagSet", 4, string.Format("Cache has details of tag set [{0}] for requested tagid {1}. Returning..", tagSet.containerName, tagId));
            }

            return tagSet;
        }

        #region Container Management

        /// <summary>
        /// Each method in this region sends the request to csContainer only when it is not null,
        /// and otherwise returns null without a call.
        /// </summary>
        public object GetContainerList(object containerReq)
        {
            object getContaienrsResp = null;
            if (containerReq != null)
            {
                csContainer container = new csContainer();
                getContaienrsResp = container.GetContainerList(containerReq);
            }
            return getContaienrsResp;
        }

        public object CreateContainerReq(object createContainerReq)
        {
            object createContaienrsResp = null;
            if (createContainerReq != null)
            {
                csContainer container = new csContainer();
                createContaienrsResp = container.CreateContainers(createContainerReq);
            }
            return createContaienrsResp;
        }

        public object DeleteContainerReq(object deleteContainerReq)
        {
            object deleteContaienrsResp = null;
            if (deleteContainerReq != null)
            {
                csContainer container = new csContainer();
                deleteContaienrsResp = container.DeleteContainers(deleteContainerReq);
            }
            return deleteContaienrsResp;
        }

        /// <summary>
        /// Gives false without a call when the user GUID is empty or the entity type is 0 or below.
        /// </summary>
        public bool checkContainerAcces(string userGuid, int containerId,int entityType,Container_Access accessType)
        {
            if (!string.IsNullOrEmpty(userGuid)&&entityType>0)
            {
                csContainer container = new csContainer();
                return container.CheckContainerAcces(userGuid, containerId, entityType, accessType);
            }
            return false;
        }

        /// <summary>
        /// An empty GUID gives 0 without a call.
        /// </summary>
        public long GetContainerCapability(string userGUID)
        {
            if (!string.IsNullOrEmpty(userGUID))
            {
                csContainer container = new csContainer();
                return container.GetContainerCapability(userGUID);
            }
            return 0;
        }

        /// <summary>
        /// On a null request a boxed false is returned instead of a response object, so callers
        /// must check the type.
        /// </summary>
        public object getSharedUserAndGroupsOnEntity(object req)
        {
            if (req != null)
            {
                csContainer container = new csContainer();
                return container.getSharedUserAndGroupsOnEntity(req);
            }
            return false;
        }

        /// <summary>
        /// Same shape as the getter: boxed false on a null request.
        /// </summary>
        public object setSharedUserAndGroupsOnEntity(object req)
        {
            if (req != null)
            {
                csContainer container = new csContainer();
                return container.setSharedUserAndGroupsOnEntity(req);
            }
            return false;
        }

        /// <summary>
        /// The site mode chooses the company admin or end user lookup. Any other mode, like a null
        /// request, returns boxed false.
        /// </summary>
        public object getUserAndUserGroupsForSharing(object req, DM2ContentIndexingMsg.SiteMode mode)
        {
            if (req != null)
            {
                csContainer container = new csContainer();
                if (mode == DM2ContentIndexingMsg.SiteMode.COMPANY_ADMIN_MODE)
                    return container.getUserAndUserGroupsForSharingForCompUser(req);
                else if(mode==DM2ContentIndexingMsg.SiteMode.END_USER_MODE)
                    return container.getUserAndUserGroupsForSharingForEndUser(req);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Loads every review set into a two-column table of id and GUID, optionally adds them to
        /// the migration table, then sets up their migration states.
        /// </summary>
        public bool IntializeContainersForMigration(bool populateContainers)
        {
            //Get Reviewsets from core    
            List<DM2ContentIndexingMsg.Container> containers = GetReviewSets();

            //Load reviewsets into data table
            DataTable dt = new DataTable();
            dt.Columns.Add("ContainerId", typeof(int));
            dt.Columns.Add("ContainerGuid", typeof(string));

            foreach (DM2ContentIndexingMsg.Container c in containers)
            {
                DataRow row = dt.NewRow();
                row["ContainerId"] = c.containerId;
                row["ContainerGuid"] = c.containerGuid;
                dt.Rows.Add(row);
            }

            // When populateContainers is false, the insert is skipped and only the state setup
            // runs. A failed insert returns false before the setup runs.
            var sqlContainer = new sqlContainer(this);

            //Put all reviewsets in migration table
            if (populateContainers && !sqlContainer.PopulateMigrationContainers(dt))
                    return false;

            //mark reviewset as InProgress/Completed if there was no migration for a finished stage in earlier migration run(s)
            return sqlContainer.InitializeContainersForMigration(dt); 
        }

        /// <summary>
        /// Turns each migration table row into a MigrationContainer. The read is made through a
        /// sqlContainer built on this object.
        /// </summary>
        public List<MigrationContainer> GetContainersToMigrate()
        {
            var containers = new sqlContainer(this).GetContainersForMigration();

            List<MigrationContainer> migrationContainers = new List<MigrationContainer>();

            foreach(DataRow row in containers.Rows)
            {
                // Null columns get defaults: ContainerId 0, LastResultSetId null, LastUpdated
                // DateTime.MinValue, and State NotStarted, which is also used for values not
                // defined in MigrationState. ProcessId is converted with no DBNull fallback.
                migrationContainers.Add(new MigrationContainer
                {
                    ContainerGuid = Convert.ToString(row["ContainerGuid"]),
                    ContainerId = (row["ContainerId"] != DBNull.Value) ? Convert.ToInt32(row["ContainerId"]) : 0,
                    LastResultSetId = (row["LastResultSetId"] != DBNull.Value) ? Convert.ToString(row["LastResultSetId"]) : null,
                    State = (row["State"] != DBNull.Value && Enum.IsDefined(typeof(MigrationState), row["State"])) ? (MigrationState)row["State"] : MigrationState.NotStarted,
                    ProcessId = Convert.ToInt32(row["ProcessId"]),
                    LastUpdated = (row["LastUpdated"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(row["LastUpdated"])
                }); 
            }
            return migrationContainers;
        }

        /// <summary>
        /// Returns true only when the database reports this process picked the container. Any
        /// exception is caught, handed back in e, and the result is false.
        /// </summary>
        public bool TryPickForMigration(MigrationContainer c, int processId, out Exception e)
        {
            e = null;
            try
            {
                // The picking decision is made in the database through sqlContainer. This method
                // reports its outcome and does not decide it.
                var migrationResult = new sqlContainer().TryPickForMigration(c, processId);
                if (migrationResult == null || migrationResult.Rows.Count == 0)
                {
                    return false;
                }
                
                // state variable must be updated as the caller checks it for stage
                // to pass into TryPickSerializer method.
                c.State = (MigrationState)migrationResult.Rows[0]["State"];

                // Only the first row is read, and its Picked column must hold a bool.
                return (bool)migrationResult.Rows[0]["Picked"];
            }
            catch (Exception exp)
            {
                e = exp;
                return false;
            }
        }

        public bool UpdateMigrationState(int containerId, MigrationState state)
        {
            return new sqlContainer().UpdateMigrationTable(containerId, state);
        }

        /// <summary>
        /// The previous state is passed along with the new one to the same update in sqlContainer.
        /// </summary>
        public bool UpdateMigrationState(int containerId, MigrationState state, MigrationState previousState)
        {
            return new sqlContainer().UpdateMigrationTable(containerId, state, previousState);
        }

        /// <summary>
        /// Records the time taken, the item counts and the last result set id. lastResultSetId is
        /// where the next page of GetItemsForContainer begins.
        /// </summary>
        public bool UpdateMigrationProgress(int containerId, long milliSecondsTaken,  int insertedItemCount, int skippedItemCount, int docIdsGeneratedCount, string lastResultSetId)
        {
            return new sqlContainer().UpdateMigrationTable(containerId, milliSecondsTaken, insertedItemCount, skippedItemCount, docIdsGeneratedCount, lastResultSetId);
        }

        /// <summary>
        /// The container attribute is set through csContainer before the migration table is
        /// updated. The result comes only from the table update, so a SetAttribute outcome does not
        /// affect it.
        /// </summary>
        public bool UpdateMigrationComplete(int containerId, int attributeValue, MigrationState state)
        {
            csContainer container = new csContainer();
            container.SetAttribute(containerId, attributeValue);
            return new sqlContainer().UpdateMigrationTable(containerId, state);
        }

        public int SetCloudId(int containerId, int cloudId)
        {
            csContainer container = new csContainer();
            return container.SetCloudId(containerId, cloudId);
        }
        /// <summary>
        /// Passes 0 as the id, along with the GUID, to the same csContainer method as the id
        /// overload.
        /// </summary>
        public int SetCloudId(string containerGuid, int cloudId)
        {
            csContainer container = new csContainer();
            return container.SetCloudId(0, cloudId, containerGuid);
        }
        public void CreateTestContainers(List<DM2ContentIndexingMsg.Container> containers)
        {
            csContainer container = new csContainer();
            container.CreateTestContainers(containers);
        }
        public DM2ContentIndexingMsg.Container GetContainer(string containerGuid)
        {
            csContainer container = new csContainer();
            return container.GetContainer(containerGuid);
        }

        /// <summary>
        /// An empty GUID gives null without any lookup. On a cache miss the container is read
        /// through GetContainer and then added under the key from GetContainerKey, with no entity
        /// or expiry argument.
        /// </summary>
        public DM2ContentIndexingMsg.Container GetCachedContainer(string containerGuid)
        {
            DM2ContentIndexingMsg.Container container = null;
            if (string.IsNullOrEmpty(containerGuid)) return container;

            string key = GetContainerKey(containerGuid);

            //check cache first
            container = CacheImpl.Get(key) as DM2ContentIndexingMsg.Container;
            if (container == null)
            {
                //cache miss, pull from database and store to cache for subsequent use
                container = GetContainer(containerGuid);
                CacheImpl.Add(key, container);
            }
            return container;
        }
        //Get Reviewsets yet to be migrated
        public bool GetUnMigratedContainerCount(out int count)
        {
            return new sqlContainer().GetUnMigratedContainerCount(out count);
        }

        /// <summary>
        /// For example, GUID "abc" gives the key "containerns_abc".
        /// </summary>
        private string GetContainerKey(string containerGuid)
        {
            return string.Format("containerns_{0}", containerGuid);
        }


        /// <summary>
        /// Asks for every attribute of the review sets that the user owns. The response comes from
        /// the dmRestoreBin instance.
        /// </summary>
        public static DM2ContentIndexingDataContract.GetContainersResp getContainers(string userGuid)
        {
            DM2ContentIndexingDataContract.GetContainersReq req = new DM2ContentIndexingDataContract.GetContainersReq();

            DM2ContentIndexingDataContract.AttributeFlag attributes = new DM2ContentIndexingDataContract.AttributeFlag();
            attributes.all = true;

            req.attribute = attributes;
            req.attribute = attributes;

            DM2ContentIndexingDataContract.DM2GetEntityOptions option = DM2ContentIndexingDataContract.DM2GetEntityOptions.OWNED_CONTAINER;
            req.getContainerOptions = option;

            req.userGuid = userGuid;
            req.entityType = DM2ContentIndexingMsg.DM2EntityType.ReviewSet;

            DM2ContentIndexingDataContract.GetContainersResp containerResp = new DM2ContentIndexingDataContract.GetContainersResp();

            object getContainersResp = dmRestoreBin.instance().GetContainerList(req);

            // A null result or one of another type leaves the empty response made above, so
            // callers get an object and not null.
            if (getContainersResp != null && getContainersResp is DM2ContentIndexingDataContract.GetContainersResp)
            {
                containerResp = (DM2ContentIndexingDataContract.GetContainersResp)getContainersResp;
            }

            return containerResp;

        }

        /// <summary>
        /// Returns the GUIDs of the user's owned review sets in response order, or null when there
        /// are none.
        /// </summary>
        public static string[] getContainerListAsStrings(string userGuid)
        {
            string[] retVal = null;

            DM2ContentIndexingDataContract.GetContainersResp resp =  getContainers(userGuid);

            if (resp.containers != null && resp.containers.Count > 0)
            {
                retVal = new string[resp.containers.Count];

                for (int i=0;i<resp.containers.Count;i++)
                {
                    retVal[i] = resp.containers[i].containerGuid;
                }

                return retVal;
            }
            return null;
        }


    }
}

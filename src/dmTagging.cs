/*
 * Represents one tag row whose values sit in the dbBase indexer, and hands database work to
 * sqlTagging and DorneNia-side calls to csTagging, passing this object to most of them. The add
 * and remove methods write a tag-list XML built by getTagXML through sqlTagging.TagOperations.
 * When asked, they then run SyncItemTagsWithCIServer, which opens a bulk sync keyed by a unique
 * id, submits pending item batches until one comes back empty or the message id drops to zero, and
 * then records a job id. The migration helpers group tagged documents into SaveTagReq objects per
 * container and user, and record migration status through a table that buildMigrateTagItemsTable
 * supplies. Further members validate tag access, wrap SaveTag replies and read Exchange retention
 * tags into NameValueMaps or a shared cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Collections;
using DM2ContentIndexingMsg;
using AppMsg;
using DM2ContentIndexingDataContract;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;
using DM2WebDB.dmInterface;


namespace DM2WebDB
{
    /// <summary>
    /// Data object for a tag row; values live in the dbBase indexer keyed by the column names
    /// below, and SQL or DorneNia work is handed to sqlTagging and csTagging built from this
    /// object.
    /// </summary>
    public class dmTagging : dbBase,IdmTagging
    {
        /// <summary>
        /// The member names, turned to strings, are the dbBase keys and DataRow column names this
        /// class reads. The copy constructor copies only keys named here, so a value stored under
        /// any other key is lost when a dmTagging is copied.
        /// </summary>
        public enum Columns : int
        {
            TagID = 0,
            name = 1,
            description = 2,
            attribute = 3,
            id = 4,
            containerGuid = 5,
            AssignedUserGUID = 6,
            containerid = 7,
            HasAccess = 8,
        }

        public enum Columns_GetItemsToSyncWithCIServer : int
        {
            ErrorCode = 0,
            ResultSetID = 1,
            aFileId = 2,
            aFileOffset = 3,
            CommcellNumber = 4,
            documentID = 5,
            UserID = 6,
            TagID = 7,
            TagOperation = 8,

        }

        public enum Columns_SyncItemTagsWithCIServerBulk : int
        {
            ErrorCode = 0,
            UniqueID = 1
        }
       public enum Columns_UpdateSyncWithCIServerFlag : int
       {
           ErrorCode = 0
       }
        /// <summary>
        /// Every new object gets a fresh Guid TagID, an empty name and description, and attribute
        /// 0. The copy constructor starts from these values and overwrites them.
        /// </summary>
        public dmTagging()
        {
            this[dmTagging.Columns.TagID.ToString()] = Guid.NewGuid();
            this[dmTagging.Columns.name.ToString()] = String.Empty;
            this[dmTagging.Columns.description.ToString()] = String.Empty;
            this[dmTagging.Columns.attribute.ToString()] = 0;
        }

        /// <summary>
        /// Runs the default constructor first and then copies each Columns key whose source value
        /// is not null. A null in the source keeps the default, so a source without TagID ends up
        /// with a newly generated Guid.
        /// </summary>
        public dmTagging(dbBase v)
            : this()
        {
            foreach (string myName in Enum.GetNames(typeof(dmTagging.Columns)))
            {
                if (v[myName] != null)
                {
                    this[myName] = v[myName];
                }
            }
        }

        /// <summary>
        /// Factory that returns the object through the IdmTagging interface. It behaves the same as
        /// getInstance further down.
        /// </summary>
        public static IdmTagging instance()
        {
            return new dmTagging();
        }


        public static IdmTagging instance(dbBase v)
        {
            return new dmTagging(v);
        }

        /// <summary>
        /// Passes this object to csTagging, so the helper can read this row's values as well as the
        /// explicit arguments.
        /// </summary>
        public DataTable getTagInfo(string TagGUID, int attribute, EDMEnabledDisabledTag isEnabled)
        {
            return new csTagging(this).GetTagInfo(TagGUID, attribute, isEnabled);
        }

        public DataTable getTagInfo(string getTagsReqXML)
        {
            return new csTagging(this).GetTagInfo(getTagsReqXML);
        }
        /// <summary>
        /// A null request returns null without creating csTagging. The csTagging here is built
        /// without this object, unlike the overloads above.
        /// </summary>
        public object getTagInfo(object getTagsReq, bool isMsgObject)
        {
            object returnedObject = null;
            if (getTagsReq != null)
            {
                csTagging oCSTagging = new csTagging();
                returnedObject = oCSTagging.GetTagInfo(getTagsReq, isMsgObject);
            }
            return returnedObject;
        }

        public DM2ContentIndexingDataContract.Tag getTagInformation(string tagID)
        {
            csTagging oCSTagging = new csTagging();
            return oCSTagging.getTagInformation(tagID);
        }

        /// <summary>
        /// This is used to bulid data structure to request tag migration after DM2-CS upgrade
        /// </summary>
        /// <param name="tagObject">Tag data contract class object.</param>
        /// <returns>List of save tag requests, one per review set and user.</returns>
        public List<SaveTagReq> BuildSaveTagRequestForMigration(DM2ContentIndexingDataContract.Tag tagObject)
        {
            // Builds one SaveTagReq for each run of consecutive rows that share a container GUID
            // and a user GUID. Each request carries the tag once, plus that run's document ids.
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();
            List<SaveTagReq> tagRequestList = new List<SaveTagReq>();

            llLog.DebugLvl("dmTagging:BuildSaveTagRequestForMigration", 4, "Fetching pending documents details for tag [{0}]", tagObject.name);
            sqlTagging oSQLTagging = new sqlTagging();
            // Grouping depends on the order of the rows returned here. If a container and user
            // pair appears again after another pair, it gets a second, separate request instead of
            // being merged with the first.
            DataTable itemsInfoTable = oSQLTagging.getDocumentsWithTag(tagObject.id);
            if (itemsInfoTable != null && itemsInfoTable.Rows.Count > 0)
            {
                llLog.DebugLvl("dmTagging:BuildSaveTagRequestForMigration", 4, "Got batch of {0} documents with it's details for tag [{1}] to be migrated.", itemsInfoTable.Rows.Count, tagObject.name);

                // These running values carry the previous row's container, user, request and
                // document count across loop passes.
                string docGUID = null;
                string containerGUID = null;
                string userGUID = null;
                string currCntnrGUID = null;
                string currUserGUID = null;
                SaveTagReq currSaveTagReq = null;
                int currDocCounter = 0;

                //Build SaveTagReqList-DataContract from itemsInfoTable for all documents in itemsInfoTable.
                foreach (DataRow row in itemsInfoTable.Rows)
                {
                    docGUID = Convert.ToString(row[dmResultSet.Columns.documentID.ToString()]);
                    containerGUID = Convert.ToString(row[dmContainer.Columns.ContainerID.ToString()]);
                    // Column names come from three different classes: documentID from dmResultSet,
                    // ContainerID from dmContainer and AssignedUserGUID from this class.
                    userGUID = Convert.ToString(row[dmTagging.Columns.AssignedUserGUID.ToString()]);

                    //New SaveTagReq object is needed when there is a change in container-guid or user-guid
                    bool newReqObject = (currCntnrGUID == null || !currCntnrGUID.Equals(containerGUID, StringComparison.OrdinalIgnoreCase)) ||
                                        (currUserGUID != null && !currUserGUID.Equals(userGUID, StringComparison.OrdinalIgnoreCase));
                    // newReqObject is true on the first row (container still null), on a
                    // case-insensitive change of container, or on a change of user. For example,
                    // rows (C1,U1),(C1,U1),(C1,U2),(C2,U2) give three requests holding 2, 1 and 1
                    // documents. The count of the group that just ended is logged before the
                    // current values are overwritten.
                    if (newReqObject && currDocCounter > 0)
                    {
                        llLog.DebugLvl("dmTagging:BuildSaveTagRequestForMigration", 4,
                            "Number of documents with tag [{0}] from review set [{1}] for user [{2}] in current batch = [{3}]",
                            tagObject.name, currCntnrGUID, currUserGUID, currDocCounter);
                    }
                    
                    //Updating latest values after printing the log values.
                    currCntnrGUID = containerGUID;
                    currUserGUID = userGUID;
                    // The current container and user have already been updated above, so the new
                    // request is built from this row's values.
                    if (newReqObject)
                    {
                        // The counter goes back to 0 and is raised to 1 below for the document
                        // that opens this request.
                        currDocCounter = 0;
                        //New object creation is needed for change in container-guid / user-guid: sort of first time processing for each SaveTagReq.
                        currSaveTagReq = new SaveTagReq();
                        currSaveTagReq.userGuid = userGUID;
                        currSaveTagReq.items = new GResultItems();
                        // The opening row's document seeds the item list, and later rows in the
                        // same group append to it in the else branch.
                        currSaveTagReq.items.resultItem = new List<GResultItem>() { new GResultItem() { documentId = docGUID } };
                        currSaveTagReq.tags = new List<DM2ContentIndexingDataContract.Tag>();
                        currSaveTagReq.tags.Add(tagObject); //Tag object should be added only once per each SaveTagReq.

                        dmContainer container = new dmContainer();
                        // Looks up the container by GUID with id 0. A null result or a
                        // non-positive containerId falls back to a Container that carries only the
                        // GUID.
                        currSaveTagReq.container = container.GetContainer(0, containerGUID);
                        if (currSaveTagReq.container == null || currSaveTagReq.container.containerId <= 0)
                        {
                            currSaveTagReq.container = new Container() { containerGuid = containerGUID };
                        }

                        // The request goes into the result list as soon as it is created. Later
                        // documents added through currSaveTagReq therefore show up in that same
                        // list entry.
                        tagRequestList.Add(currSaveTagReq);
                        currDocCounter++;
                    }
                    else
                    {
                        // The row belongs to the open group, so only its document id is appended
                        // to the current request.
                        currSaveTagReq.items.resultItem.Add(new GResultItem() { documentId = docGUID });
                        currDocCounter++;
                    }
                }
            }
            else
            {
                llLog.DebugLvl("dmTagging:BuildSaveTagRequestForMigration", 1, "INFO: No pending documents found for tag [{0}]", tagObject.name);
            }
            // Returns an empty list when the table is null or has no rows.
            return tagRequestList;
        }

        /// <summary>
        /// Shorthand for the two-argument overload with isMsgObject set to false.
        /// </summary>
        public object getTagInfo(object getTagsReqXML)
        {
            return getTagInfo(getTagsReqXML, false);
        }

        /// <summary>
        /// Returns null when the DorneNiaer call throws, returns an empty string, or its reply
        /// cannot be parsed; callers must handle null.
        /// </summary>
        public TagOperationResp SaveTag(TagOperationReq tagOperationRequest)
        {
            string MethodName = "dmTagging:SaveTag";
            string response = String.Empty;
            TagOperationResp SaveTagResponse = null;

            try
            {
                //Serialize tag operation request
                string tagOperationRequestXML = XMLHelper.encode(tagOperationRequest);
                //Send request to DorneNiaer
                csTagging oCSTagging = new csTagging(this);
                // An exception while encoding or sending is logged and leaves response empty. The
                // method then skips parsing and returns null.
                response = oCSTagging.SaveTag(tagOperationRequestXML);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(MethodName, ex);
            }

            if (!String.IsNullOrEmpty(response))
            {
                try
                {
                    //Convert XML response to Tag Operation Response.
                    object SaveTagRespObj = null;
                    // A reply containing "CVGui" is a generic DorneNiaer error reply, not a tag
                    // response, so it is turned into a TagOperationResp with one error entry.
                    if (response.Contains("CVGui"))
                    {
                        SaveTagRespObj = XMLHelper.ReadXml(response, null, "CVGuiDataContract",
                                                            XmlUtil.GetDataContractAssemblyName());
                        // If the parsed object is not a GenericResp, SaveTagResponse stays null
                        // and the method returns null.
                        if (SaveTagRespObj != null && SaveTagRespObj is CVGuiDataContract.GenericResp)
                        {
                            //Get Error Code and String.
                            CVGuiDataContract.GenericResp dorneNiaStdSaveTagResp = (CVGuiDataContract.GenericResp)SaveTagRespObj;
                            // The generic error reply is turned into an Error, which becomes the
                            // only entry of errList in the returned response.
                            Error errResp = ErrorUtil.GetDM2ErrorObject(dorneNiaStdSaveTagResp);
                            SaveTagResponse = new TagOperationResp();
                            SaveTagResponse.errList = new List<Error>();
                            SaveTagResponse.errList.Add(errResp);

                            LogUtil.getLogger().DebugLvl(MethodName, 1, "The Error Message from the CS Stored Proc:[{0}] and Error Code:[{1}]", dorneNiaStdSaveTagResp.errorMessage, dorneNiaStdSaveTagResp.errorCode);
                        }
                    }
                    else
                    {
                        // A reply that parses to a type other than TagOperationResp makes this
                        // cast throw. The exception is caught below, logged, and the method
                        // returns null.
                        SaveTagResponse = (TagOperationResp)XMLHelper.ReadXml(response, null, "DM2ContentIndexingDataContract",
                                                                              XmlUtil.GetDataContractAssemblyName());
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException(MethodName, ex);
                }
            }
            return SaveTagResponse;
        }


        /// <summary>
        /// A null or empty tag list skips the database write, but the CI sync still runs when
        /// syncWithCI is true. Passing false for the all-items flag limits the operation to the
        /// items listed in dataFilePath.
        /// </summary>
        public bool AddTagsOnSelectedItems(string containerID, string userID, string dataFilePath, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync)
        {
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();

            if (tagGUIDList != null && tagGUIDList.Count > 0)
            {
                // A failed database write returns false before any sync is attempted.
                if (!new sqlTagging(this).TagOperations(containerID, userID, false, dataFilePath, EDMTagOperation.ADD, getTagXML(tagGUIDList)))
                {
                    llLog.Error("dmTagging::AddTagsOnSelectedItems", "Failed to Add Tags on selected Items.");
                    return false;
                }
            }
            if (syncWithCI)
            {
                return SyncItemTagsOnSelectedItems(containerID, userID, dataFilePath, forceSync, cloudId);
            }

            return true;
        }
        /// <summary>
        /// Same flow as the selected-items variant, but it passes true for all items, an empty data
        /// file path, and a JobId that reaches SyncItemTagsWithCIServer.
        /// </summary>
        public bool AddTagsOnAllItems(string containerID, string userID, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync, int JobId)
        {
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();

            if (tagGUIDList != null && tagGUIDList.Count > 0)
            {
                if (!new sqlTagging(this).TagOperations(containerID, userID, true, "", EDMTagOperation.ADD, getTagXML(tagGUIDList)))
                {
                    llLog.Error("dmTagging::AddTagsOnAllItems", "Failed to Add Tags on All Items.");
                    return false;
                }
            }
            if (syncWithCI)
            {
                return SyncItemTagsOnAllItems(containerID, userID, forceSync, cloudId, JobId);
            }

            return true;
        }
        /// <summary>
        /// Overload that passes JobId 0, which the sync keeps as the job id unless a cloud job is
        /// submitted.
        /// </summary>
        public bool AddTagsOnAllItems(string containerID, string userID, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync)
        {
            return AddTagsOnAllItems(containerID, userID, tagGUIDList, syncWithCI, cloudId, forceSync,0);
        }
        /// <summary>
        /// Mirrors AddTagsOnSelectedItems with EDMTagOperation.REMOVE. The sync step is identical,
        /// because it sends whatever the database has marked as pending.
        /// </summary>
        public bool RemoveTagsOnSelectedItems(string containerID, string userID, string dataFilePath, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync)
        {
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();
            if (tagGUIDList != null && tagGUIDList.Count > 0)
            {
                if (!new sqlTagging(this).TagOperations(containerID, userID, false, dataFilePath, EDMTagOperation.REMOVE, getTagXML(tagGUIDList)))
                {
                    llLog.Error("dmTagging::RemoveTagsOnSelectedItems", "Failed to Remove Tags on Selected Items.");
                    return false;
                }
            }
            if (syncWithCI)
            {
                return SyncItemTagsOnSelectedItems(containerID, userID, dataFilePath, forceSync, cloudId);
            }

            return true;
        }
        /// <summary>
        /// Mirrors AddTagsOnAllItems with EDMTagOperation.REMOVE, forwarding JobId to the sync.
        /// </summary>
        public bool RemoveTagsOnAllItems(string containerID, string userID, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync, int JobId)
        {
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();
            if (tagGUIDList != null && tagGUIDList.Count > 0)
            {
                if (!new sqlTagging(this).TagOperations(containerID, userID, true, "", EDMTagOperation.REMOVE, getTagXML(tagGUIDList)))
                {
                    llLog.Error("dmTagging::RemoveTagsOnAllItems", "Failed to Remove Tags on All Items.");
                    return false;
                }
            }
            if (syncWithCI)
            {
                return SyncItemTagsOnAllItems(containerID, userID, forceSync, cloudId, JobId);
            }

            return true;
        }
        public bool RemoveTagsOnAllItems(string containerID, string userID, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync)
        {
            return RemoveTagsOnAllItems(containerID, userID, tagGUIDList, syncWithCI, cloudId, forceSync,0);
        }

        /// <summary>
        /// Runs the sync on a copy made through the copy constructor, so only the Columns keys of
        /// this object reach sqlTagging and csTagging.
        /// </summary>
        public bool SyncItemTagsOnSelectedItems(string containerID, string userID, string dataFilePath, bool forceSync, int cloudId)
        {
            return new dmTagging(this).SyncItemTagsWithCIServer(containerID, userID, false, dataFilePath, forceSync, cloudId);
        }
        public bool SyncItemTagsOnAllItems(string containerID, string userID, bool forceSync, int cloudId, int JobId)
        {
            return new dmTagging(this).SyncItemTagsWithCIServer(containerID, userID, true, "", forceSync, cloudId, JobId);
        }
        /// <summary>
        /// Opens a bulk sync, then submits pending item batches. If a message id comes back, it may
        /// submit a compliance job when cloudId is positive, and finally updates the submit and
        /// sync flags under the resulting job id.
        /// </summary>
        internal bool SyncItemTagsWithCIServer(string ContainerId, string UserGUID, Boolean isSelectAll, string dataFilePath, bool forceSync, int cloudId, int a_jobId)
        {
            const string ClsFuncName = "dmTagging:SyncItemTagsWithCIServer";
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();

            string Unique_ID = "";

            sqlTagging oSQLTagging = new sqlTagging(this);
            // The bulk call fills Unique_ID, which is the key for fetching batches and for
            // updating the submit flag later.
            if (!oSQLTagging.SyncItemTagsWithCIServerBulk(ContainerId, UserGUID, isSelectAll, dataFilePath, forceSync, ref Unique_ID))
            {
                llLog.Error(ClsFuncName, "Failed to Sync Item Tags with CI Server.");
                return false;
            }
            int Msg_ID = 0;
            int SearchID = 0;
            bool noPendingItems = false;
            DataTable dtAudit = new DataTable();
            // Each pass clears the table, fetches the next batch for Unique_ID and submits it. The
            // loop ends on an empty batch (noPendingItems) or when a submit leaves Msg_ID at 0.
            do
            {
                // Clear removes the previous batch's rows so each fetch starts from an empty
                // table.
                dtAudit.Clear();
                if (!oSQLTagging.GetItemsToSyncWithCIServer(Unique_ID, ref dtAudit))
                {
                    llLog.Error(ClsFuncName, "Failed to Sync Item Tags with CI Server.");
                    return false;
                }

                //Send this to CI Server
                if (dtAudit.Rows.Count > 0)
                {
                    csTagging oCSTagging = new csTagging(this);
                    if (!oCSTagging.SubmitTaggingJobOptions(ref Msg_ID, dtAudit, ref SearchID, UserGUID, cloudId))
                    {
                        llLog.Error(ClsFuncName, "Failed to Sync Item Tags with CI Server.");
                        return false;
                    }
                }
                else
                {
                    noPendingItems = true;
                    break;
                }
            } while (Msg_ID != 0);

            // Getting here without an empty batch means a submit set Msg_ID to 0. That case is
            // logged with both ids and reported as false.
            if (!noPendingItems)
            {
                llLog.Error(ClsFuncName, "Failed to Sync Item Tags with CI Server. ComplianceID [{0}], SearchId[{1}]", Msg_ID, SearchID);
                return false;
            }

            // Msg_ID can only still be 0 here if the first fetch was already empty, so nothing was
            // submitted. A negative Msg_ID matches neither branch and returns true without
            // updating any flag.
            if (Msg_ID == 0)
            {
                //No changes  on records, Updating Success status in DM2
                llLog.DebugLvl(ClsFuncName, 5, "No pending tags to be Synced with CI Server.");
                return true;
            }
            else if (Msg_ID > 0)
            {
                //In this case Msg_ID Returns Compliance ID
                int iJobId = a_jobId;
                // Only a positive cloudId submits a compliance job, and that job's id replaces
                // a_jobId. Otherwise a_jobId, which is 0 from the shorter overloads, is used when
                // writing the flags.
                if (cloudId > 0)
                {
                    //The Parameters can be Stored and retrieved for Tagging Operation Purpose .
                    string szDescription = "Tagging from Web";

                    ComplianceDirector oComplianceDir = new ComplianceDirector(); //Initialise with Default Values
                    oComplianceDir.description = szDescription;
                    // Msg_ID and cloudId are both positive in this branch, so the uint casts keep
                    // their values.
                    oComplianceDir.complianceId = (uint)Msg_ID;
                    oComplianceDir.userId = UserGUID;
                    oComplianceDir.cloudId = (uint)cloudId;
                    oComplianceDir.compliancePolicyName = String.Empty;

                    ComplianceSelection complianceSelection = new ComplianceSelection();
                    // Only the tag step of the compliance run is selected.
                    complianceSelection.tag = true;
                    oComplianceDir.complianceSteps = complianceSelection;

                    oComplianceDir.searchId = (UInt32)SearchID;

                    ComplianceOptions CompliaceOptions = new ComplianceOptions();
                    CompliaceOptions.searchId = (UInt32)SearchID;
                    oComplianceDir.options = CompliaceOptions;

                    oComplianceDir.startJob = 1;

                    //Submit Job Service API From Commcell Web API
                    ComplianceDirectorResp complDirResp;
                    csSchedule oSchedule = new csSchedule(this);
                    if (!oSchedule.SubmitRestoreToScheduler(null, oComplianceDir, null, null, out complDirResp, TMMsgMsg.TaskOperationType.COMPLIANCE_SEARCH, TMMsgMsg.SubTaskType.RESTORE, "", false, UserGUID, false, 0))
                    {
                        llLog.Error(ClsFuncName, "Failed to Sync Item Tags with CI Server.");
                        return false;
                    }

                    // complDirResp is read only after the submit has reported success.
                    iJobId = (int)complDirResp.jobId;
                }
                //Update Submit to Sync flag in DM2
                if (!oSQLTagging.UpdateSubmitToSyncFlag(Unique_ID, iJobId))
                {
                    llLog.Error(ClsFuncName, "Failed to update Submit to Sync Flag in DM2.");
                    return false;
                }

                if (!oSQLTagging.UpdateSyncWithCIServerFlag(iJobId))
                {
                    llLog.Error(ClsFuncName, "Failed to update Synced Flag in DM2.");
                    return false;
                }
            }
            return true;
        }

        internal bool SyncItemTagsWithCIServer(string ContainerId, string UserGUID, bool isSelectAll, string dataFilePath, bool forceSync, int cloudId) {
            return SyncItemTagsWithCIServer(ContainerId, UserGUID, isSelectAll, dataFilePath, forceSync, cloudId, 0);
        }
        /// <summary>
        /// Builds a TagList element with one TagInfo per non-empty entry, escaping each value
        /// through Utilities.FormatXMLString. For example, ["a", ""] gives
        /// &lt;TagList&gt;&lt;TagInfo TagGUID="a" /&gt;&lt;/TagList&gt;, and a null list gives an
        /// empty &lt;TagList&gt;&lt;/TagList&gt;.
        /// </summary>
        internal string getTagXML(ArrayList tagGUIDList)
        {
            string tagXML = "<TagList>";
            if (tagGUIDList != null)
            {
                for (int i = 0; i < tagGUIDList.Count; i++)
                {
                    if (!String.IsNullOrEmpty(tagGUIDList[i].ToString()))
                    {
                        tagXML += "<TagInfo TagGUID=\"" + Utilities.FormatXMLString(tagGUIDList[i].ToString()) + "\" />";
                    }
                }
            }
            tagXML += "</TagList>";

            return tagXML;
        }

        public enum IsTaggingLicenseValid_Columns : int
        {
            retVal = 0
        }

        /// <summary>
        /// The license check goes through a csTagging built from this object.
        /// </summary>
        public bool IsTaggingLicenseValid()
        {
            csTagging oCSTagging = new csTagging(this);
            return oCSTagging.IsTaggingLicenseValid();
        }

        /// <summary>
        /// ModifyTag, getBlacklistedTagIDList and IsTagsCacheValid each pass straight to a
        /// csTagging built without this object.
        /// </summary>
        public object ModifyTag(object tagOperation)
        {
            csTagging oCSTagging = new csTagging();
            return oCSTagging.ModifyTag(tagOperation);
        }

        public List<string> getBlacklistedTagIDList()
        {
            csTagging oCSTagging = new csTagging();
            return oCSTagging.GetBlacklistedTagList();
        }

        public bool IsTagsCacheValid(ref int tagCount)
        {
            csTagging oCSTagging = new csTagging();
            return oCSTagging.IsTagsCacheValid(ref tagCount);
        }

        //Tagging Migration Help Functions<start>

        /// <summary>
        /// This is to be used only after verifying deployment of the upgrade-server's tagging performance patch.
        /// This function is to fetch all the tagIDs that needs to be migrated.
        /// </summary>
        /// <returns>List of tagIDs to be migrated</returns>
        public List<string> getMigrationPendingTags()
        {
            return new sqlTagging().getMigrationPendingTags();
        }

        /// <summary>
        /// Column names of the table returned by getAllExchangeRetentionTagsDetails.
        /// populateAllExchangeRetentionTagsDetails reads TagID, TagName and TagValue from it.
        /// </summary>
        public enum dmTagColumns : int
        {
            TagID,
            TagName,
            TagDesc,
            TagValue,
        }

        /// <summary>
        /// Invokes DB routine to update migration-status, submitToSync, syncStatus - values for the given input DataTable (itemsInfo).
        /// [tblDocuments.tableID, tblContainer.commcellNumber, tblContainer.ContainerID, tblResultSetItems.documentID, tblUsers.userId, tblTagging.TagID, tblTagging.TagOperation]       
        /// </summary>
        /// <param name="tagID">tagID for which items to be updated with status.</param>
        /// <param name="tagItemInfo">Should contain all the documents that's tagged with the given input tagID</param>
        /// <returns>Success or Failure</returns>
        public bool UpdateMigratedTagItemsStatus(string tagID, DataTable tagItemInfo)
        {
            // Returns false without any database call when the table is null or empty, or when
            // tagID is empty. Otherwise it returns the helper's result.
            const string ClsFuncName = "dmTagging:UpdateMigratedTagItemsStatus";
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();

            bool bOperationStatus = false;

            if (tagItemInfo == null || tagItemInfo.Rows.Count == 0)
            {
                llLog.Error(ClsFuncName, "Call to database skipped as no items supplied in the input.");
                return bOperationStatus;
            }

            if (String.IsNullOrEmpty(tagID))
            {
                llLog.Error(ClsFuncName, "TagID input missing");
                return bOperationStatus;
            }

            // The false flag selects the update mode of the helper that buildMigrateTagItemsTable
            // calls in table-building mode.
            return new sqlTagging().TagMigrationStatusHelper(tagID, ref tagItemInfo, false);
        }

        /// <summary>
        /// Returns a temporary table as datatable (empty) to be used in call UpdateMigratedTagItemsStatus(...).
        /// </summary>
        /// <returns>Empty table - DataTable</returns>
        public DataTable buildMigrateTagItemsTable()
        {
            // Calls the same helper with no tag and the build flag set, so that it fills tagItems
            // by reference. On failure it logs and returns tagItems as the helper left it, which
            // stays null if the helper never assigned it.
            DataTable tagItems = null;
            if (!new sqlTagging().TagMigrationStatusHelper(null, ref tagItems, true))
            {
                LogUtil.getLogger().Error("dmTagging:buildMigrateTagItemsTable", "Unable to create the temporary table to populate tags and documents info.");
            }
            return tagItems;
        }
        
        //Tagging Migration Help Functions<end>

        /// <summary>
        /// Validates the input tags and returns the ones the user has access to.
        /// </summary>
        public List<DM2ContentIndexingDataContract.Tag> validateTagInformation(int userId, string tagIdCommaSepList, string tagGuidCommaSepList, out bool accessDenied, out bool valid) 
        {
            // valid starts true and is ANDed with each row's check, so one bad row makes it false.
            // accessDenied becomes true as soon as one valid tag lacks access.
            const string methodName = "dmTagging:validateTagInformation";
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();
            valid = true;
            accessDenied = false;

            DataTable matchingTagsInfoTable = new csTagging().validateTagInformation( userId, tagIdCommaSepList, tagGuidCommaSepList);
            List<DM2ContentIndexingDataContract.Tag> accessibleTags = new List<DM2ContentIndexingDataContract.Tag>();
            // A null table makes the ?. comparison false, so both a null and an empty table take
            // the else branch and set valid to false.
            if (matchingTagsInfoTable?.Rows.Count > 0)
            {
                foreach (DataRow row in matchingTagsInfoTable.Rows)
                {
                    DM2ContentIndexingDataContract.Tag tag = new DM2ContentIndexingDataContract.Tag()
                    {
                        tagId = row[dmTagging.Columns.TagID.ToString()] != DBNull.Value ? Convert.ToInt32(row[dmTagging.Columns.TagID.ToString()]) : 00,
                        id = row[dmTagging.Columns.id.ToString()] != DBNull.Value ? Convert.ToString(row[dmTagging.Columns.id.ToString()]) : string.Empty,
                    };
                    // A row counts only with a non-empty GUID and a positive numeric id. For
                    // example, tagId 5 with an empty id logs "Input Tag # 5 does not exist", while
                    // a row missing both logs nothing.
                    bool isValid = !string.IsNullOrEmpty(tag.id) && tag.tagId > 0;
                    valid = valid & isValid;
                    if (!isValid)
                    {
                        if (tag.tagId > 0)
                        {
                            llLog.Error(methodName, $"Input Tag # {tag.tagId} does not exist in this comm-cell");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(tag.id))
                            {
                                llLog.Error(methodName, "Input Tag GUID " + tag.id + " does not exist in this comm-cell");
                            }
                        }
                    }
                    else 
                    {
                        // Access is granted only when HasAccess reads exactly "1". A DBNull or any
                        // other value falls through to set accessDenied and log the denial.
                        if (row[dmTagging.Columns.HasAccess.ToString()] != DBNull.Value) {
                            string hasAccesInString = Convert.ToString(row[dmTagging.Columns.HasAccess.ToString()]);
                            if (hasAccesInString == "1")
                            {
                                accessibleTags.Add(tag);
                                // continue skips the denial lines, so only valid, accessible tags
                                // reach the returned list.
                                continue;
                            }
                        }
                        accessDenied = true;
                        llLog.Error(methodName, $"Input Tag # {tag.tagId} id:[{tag.id}] not allowed");
                    }
                } 
            }
            else 
            {
                valid = false;
            }     
            return accessibleTags;
        }

        /// <summary>
        /// Returns a fresh default object through the interface, the same as instance().
        /// </summary>
        public static IdmTagging getInstance()
        {   
            return new dmTagging();
        }

        public AppMsg.NameValueMaps getExchangeRetentionTagsInfo(string containerID)
        {
            NameValueMaps getExchangeRetentionTagsRespInfo = new NameValueMaps();
            getExchangeRetentionTagsRespInfo.nameValues = new List<NameValueMap>();
            // A null table leaves the list empty, so callers always get a NameValueMaps with a
            // non-null nameValues.
            DataTable dt = new csTagging().getExchangeRetentionTagsInfo(containerID);
            // Names are upper-cased so lookups by tag id don't depend on case.
            if (dt != null)
            foreach (DataRow drow in dt.Rows)
            {
                NameValueMap nameValueMap = new NameValueMap();
                nameValueMap.name = drow["TagID"].ToString().ToUpper();
                nameValueMap.value = drow["TagValue"].ToString();
                getExchangeRetentionTagsRespInfo.nameValues.Add(nameValueMap);
            }
            return getExchangeRetentionTagsRespInfo;
        }

        public void populateAllExchangeRetentionTagsDetails()
        {
            Dictionary<string, RetentionTagInfo> dictPrimaryRetentionTagIdToTagDetails = new Dictionary<string, RetentionTagInfo>(StringComparer.OrdinalIgnoreCase);
            object objectValue = DM2WebLib.DM2Cache.CacheImpl.Get("ExchangeRetentionTagDetails", DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DORNENIA_ENTITY);
            // When the cache already holds a dictionary, the assignment inside the condition picks
            // it up and nothing is fetched. Otherwise the details are read from CSDB.
            if (objectValue == null || (dictPrimaryRetentionTagIdToTagDetails = objectValue as Dictionary<string, RetentionTagInfo>) == null)
            {
                LogUtil.getLogger().DebugLvl("dmTagging:populateAllExchangeRetentionTagsDetails", 2, "Fetching exchange retention tag details from CSDB");
                DataTable retetionTagDetahils = new csTagging().getAllExchangeRetentionTagsDetails();
                if (retetionTagDetahils != null && retetionTagDetahils.Rows?.Count > 0)
                {
                    foreach (DataRow row in retetionTagDetahils.Rows)
                    {
                        string tagId = row.Field<string>(dmTagging.dmTagColumns.TagID.ToString());
                        // A null TagValue becomes 0 and is stored as "0". Rows with the same TagID
                        // in any letter case overwrite each other, because the dictionary ignores
                        // case.
                        dictPrimaryRetentionTagIdToTagDetails[tagId] = new RetentionTagInfo() { tagId = tagId, tagName = row.Field<string>(dmTagging.dmTagColumns.TagName.ToString()), tagValue = Convert.ToString(row.Field<int?>(dmTagging.dmTagColumns.TagValue.ToString()).GetValueOrDefault()) };
                    }
                    // The setting is in minutes and defaults to 60, so the default expiry is 60 *
                    // 60 = 3600 seconds.
                    long expiryTimeInSeconds = dmConf.GetWebSearchServerRegistrySettingAsNumber("ExchangeRetentionTagExpiryInMins", 60L) * 60;
                    // The cache is written only when rows were found. An empty result leaves it
                    // unset, so the next call queries CSDB again.
                    DM2WebLib.DM2Cache.CacheImpl.AddWithExpiry("ExchangeRetentionTagDetails", dictPrimaryRetentionTagIdToTagDetails, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DORNENIA_ENTITY, (int)expiryTimeInSeconds); 
                }
            }
        }
    }
}

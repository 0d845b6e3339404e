/*
 * Holds one case's values under the names of the SaveCaseColumns members, using the indexer
 * inherited from dmBase, and passes them or plain arguments to DorneNia.csCaseManager to save,
 * list, check, delete and look up cases. Most methods create a new csCaseManager for each call and
 * reshape its DataTable or object result into message types such as CaseOperation, ClientEntity or
 * CIServer lists. Save hands over this instance together with the SaveCaseColumns type, so the
 * values written by the parameterized constructor are what it sends. The case list path decodes
 * each case's full information from XML and attaches hold status and basic info to it. The
 * security path turns per-entity bit masks into add and delete association lists, and every
 * association in them refers to one static permission list filled in the static constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using CvEntitiesMsg;
using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB
{
    /// <summary>
    /// Values are stored and read by string key through the base indexer, and every key used in
    /// this class comes from a SaveCaseColumns member name.
    /// </summary>
    public class dmCaseManager : dmBase
    {
        /// <summary>
        /// Filled once by the static constructor and reused for every association built in
        /// determineSecurityForCaseClient. The add and delete associations therefore point at the
        /// same list instance, so changing it for one association changes it for all of them.
        /// </summary>
        private static List<PermissionEntity> AllCaseManagerPermissions;

        /// <summary>
        /// Enum containing all valid Galaxy entity columns returned by database.
        /// </summary>
        public enum GalaxyEntityColumns
        {
            /// <summary>
            /// Numbering starts at 0 and each following member is one higher, so MailBoxId is 6 and
            /// InstanceId is 9.
            /// </summary>
            ClientId = 0,
            ClientName,
            BackupSetId,
            BackupSetName,
            SubClientId,
            SubClientName,
            MailBoxId,
            MailBoxName,
            AppTypeId,
            InstanceId,
        }

        /// <summary>
        /// Result of isCaseExists. When the case name and the client name are both in use,
        /// CaseAndClientExist takes priority over the two single flags.
        /// </summary>
        public enum CaseExistStatus
        {
            NotExist,
            CaseExist,
            ClientExist,
            CaseAndClientExist
        }

        public enum SaveCaseColumns
        {
            /// <summary>
            /// Each member's ToString text is the indexer key for one value, and Save passes this
            /// type along with the instance. Renaming a member changes the key it is stored under,
            /// and that key is what Save sends under the type.
            /// </summary>
            CaseName = 0,
            CaseNotes,
            CaseNumber,
            RefCopyClientId,
            ArchGroupId,
            Status,
            Flags,
            ExtraProps,
            SavedBy,
            CaseId,
            RetentionTime,
            EMailId,
            IsAdded,
            IsRemoved
        }

        /// <summary>
        /// There are eight permission ids. Enum.GetValues lists them in ascending numeric order, so
        /// the static list starts with AgentManagement (2), then AgentScheduling (3), and ends with
        /// View (31).
        /// </summary>
        private enum CaseManagerPermissions
        {
            AgentScheduling = 3,
            AgentManagement = 2,
            DataProtection = 12,
            Browse = 13,
            InplaceRecover = 20,
            OutOfPlaceRecover = 22,
            ComplianceSearch = 25,
            View = 31
        }

        #region Public Properties
        /// <summary>
        /// gets the caseId of the entity
        /// </summary>
        public int caseId
        {
            // Reads back the stored CaseId entry. A null value converts to 0, and a value that
            // cannot be converted, such as DBNull or a non-numeric string, throws.
            get { return Convert.ToInt32(this[SaveCaseColumns.CaseId.ToString()]); }
        }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the dmCaseManager from basic case information
        /// </summary>
        public dmCaseManager(BasicCaseInfo basicCaseInformation, string caseXml, int savedBy)
        {
            // Without a reference copy client the id is 0, and that also decides the status
            // rewrite below.
            int refCopyClientId = basicCaseInformation.refCopyClient != null
                ? basicCaseInformation.refCopyClient.clientId
                : 0;
            // Only an Invalid status is replaced. With a reference copy client id such as 5 it
            // becomes Connected, and with 0 it stays Invalid. The change is made on the caller's
            // BasicCaseInfo object itself.
            if (basicCaseInformation.status == CaseStatus.Invalid)
            {
                basicCaseInformation.status = refCopyClientId > 0 ? CaseStatus.Connected : CaseStatus.Invalid;
            }
            this[SaveCaseColumns.CaseName.ToString()] = basicCaseInformation.caseName;
            this[SaveCaseColumns.CaseNotes.ToString()] = basicCaseInformation.caseNotes;
            this[SaveCaseColumns.CaseNumber.ToString()] = basicCaseInformation.caseNumber;
            this[SaveCaseColumns.RefCopyClientId.ToString()] = refCopyClientId;
            // Without a storage policy, ArchGroupId is stored as 0.
            this[SaveCaseColumns.ArchGroupId.ToString()] = basicCaseInformation.storagePolicy != null ? basicCaseInformation.storagePolicy.storagePolicyId : 0;
            this[SaveCaseColumns.Status.ToString()] = basicCaseInformation.status;
            // Flags always start at 0 from this constructor, whatever the input holds.
            this[SaveCaseColumns.Flags.ToString()] = 0;
            // The caller's case XML is kept as-is under ExtraProps.
            this[SaveCaseColumns.ExtraProps.ToString()] = caseXml;
            this[SaveCaseColumns.SavedBy.ToString()] = savedBy;
            // Taken from the input. After a successful Save it is replaced by the id that
            // csCaseManager reports.
            this[SaveCaseColumns.CaseId.ToString()] = basicCaseInformation.caseId;
            // A retainUtil of 0 stores DBNull, so no retention time is sent. Any other value is
            // read as Unix seconds; for example 86400 becomes one day after the Unix epoch.
            if (basicCaseInformation.retainUtil == 0)
            {
                this[SaveCaseColumns.RetentionTime.ToString()] = DBNull.Value;
            }
            else
            {
                this[SaveCaseColumns.RetentionTime.ToString()] =
                    Utilities.getDateTimeFromUnixSeconds(basicCaseInformation.retainUtil);
            }
        }

        /// <summary>
        /// Initializes a new instance of the dmCaseManager
        /// </summary>
        public dmCaseManager()
        {
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        ///     Save  
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="dbCaseErr"></param>
        /// <returns></returns>
        public DataTable Save(DbConnection conn, ref Error dbCaseErr)
        {
            // csCaseManager is built from this object and the SaveCaseColumns type, and its own
            // indexer is read after the save to get the resulting case id.
            var csInstance = new DorneNia.csCaseManager(this, typeof(SaveCaseColumns));
            var returnData = csInstance.Save(conn, ref dbCaseErr);
            // The id is copied back only when the error code is 0. Otherwise the stored id stays
            // unchanged and the failure is reported through dbCaseErr.
            if (dbCaseErr.errorCode == 0)
            {
                this[SaveCaseColumns.CaseId.ToString()] = csInstance[SaveCaseColumns.CaseId.ToString()];
                int cid;
                // The copied id must parse as an int. A null or non-numeric value turns a
                // successful save into error code 1002, but the returned table is still handed
                // back.
                bool valueSet = int.TryParse(Convert.ToString(this[SaveCaseColumns.CaseId.ToString()]), out cid);
                if (!valueSet)
                {
                    // error getting caseid, failing this call. 
                    dbCaseErr.errorCode = 1002;
                }
            }
            return returnData;
        }

        /// <summary>
        /// Gets information about case list with given userid.
        /// If respective case not exist, return null.
        /// </summary>
        /// <param name="userId">User id of user making the request</param>
        /// <param name="caseId">Case id of the case to be fetched</param>
        /// <param name="isAllCaseReqForUser">If specific case or all case information needed</param>
        /// <param name="listOfADGroups">A string containing comma separated AD groups</param>
        /// <param name="pageConfig">argument PagingConfig. Contains 3 sub-arguments</param>
        /// ?(1)limit: number of results to be returned (default 25)
        /// ?(2)offset: offset to use for getting results(default 0)
        /// ?(3)sortField: DM2ContentIndexingMsg.CaseSortBy to be used for sorting results. Default sorting will be on the basis of CaseName.
        /// <param name="isOperationExport">If case list is asked for export operation.</param>
        /// <param name="caseIdList">List of case ids</param>
        /// <returns></returns>
        public CaseOperation getCaseManagerList(int userId, int caseId, bool isAllCaseReqForUser = false, string listOfADGroups = "", PagingConfig pageConfig = null, bool isOperationExport = false,string caseIdList = "")
        {
            // Fetches cases from csCaseManager, expands each entry from XML when a positive case
            // id or an export was requested, and then decides whether the result counts as valid.
            // When a positive case id gives nothing usable, error 11037 is added to the returned
            // object.
            EvDebugDM2Wrapper wrapper = LogUtil.getLogger();
            // Starting with an empty errors list lets the later branches add to it. A non-null
            // result from csCaseManager replaces this object completely.
            var dbRetData = new CaseOperation()
            {
                errors = new List<Error>(),
            };
            object retValue = null;
            // Becomes true when at least one case XML decodes, or when an all-cases request with
            // no positive case id gets a non-null list. It chooses between success logging and the
            // failure branch.
            var validInfo = false; // if case list received from database.

            try
            {
                // With no paging input, sorting is ascending and the other paging fields keep
                // their defaults.
                if (pageConfig == null)
                    pageConfig = new PagingConfig
                    {
                        // default value of sort direction is ascending.
                        sortDirection = SortDir.ascending
                    };
                wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 4, "Processing request for case #[{0}] and user#[{1}]",
                    caseId, userId);
                var csInstance = new DorneNia.csCaseManager();
                // True for a positive case id or for an export. Only then are entries expanded
                // from XML; a plain listing with caseId 0 returns the entries exactly as
                // csCaseManager built them.
                var isAllCase = caseId > 0 || isOperationExport;
                retValue = csInstance.getCaseManagerList(userId, caseId, listOfADGroups,
                    pageConfig.sortField, pageConfig.sortDirection.ToString(), pageConfig.offset, pageConfig.limit, isAllCase,caseIdList);
                // A null result keeps the empty CaseOperation created above.
                if (retValue != null)
                    dbRetData = (CaseOperation)retValue;
                if (isAllCase)
                {
                    if (dbRetData != null && dbRetData.caseList != null && dbRetData.caseList.Count > 0)
                    {
                        CaseInfo caseInformation = null, finalCaseInfo = null;
                        // Each decoded entry replaces the one at index i, so the list keeps its
                        // order and count. Entries whose XML is blank or decodes to null stay as
                        // csCaseManager returned them.
                        for (int i = 0; i < dbRetData.caseList.Count; i++)
                        {
                            caseInformation = dbRetData.caseList[i];
                            finalCaseInfo = new CaseInfo();
                            if (caseInformation.basicCaseInfo != null)
                            {
                                var currCase = caseInformation.basicCaseInfo;
                                // The full case information arrives as XML text in auditComment
                                // rather than in separate fields.
                                var caseListStr = caseInformation.auditComment;
                                // Hold status is fetched for every entry that has basic info,
                                // before the XML check, so it is requested even for entries that
                                // are skipped afterwards.
                                var holdInfo = csInstance.getCaseHoldStatusDetails(currCase.caseId);
                                if (string.IsNullOrWhiteSpace(caseListStr))
                                {
                                    wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1,
                                        "Got null string from db layer for case #[{0}]",
                                        currCase.caseId);
                                }
                                else
                                {
                                    // The decoder fills a new CaseInfo. The database entry's
                                    // basicCaseInfo and the fetched hold details then overwrite
                                    // whatever the XML held for those two fields.
                                    finalCaseInfo =
                                        (CaseInfo)XmlManagedMsg.XMLDecoder.ReadXml(caseListStr, finalCaseInfo);
                                    if (finalCaseInfo != null)
                                    {
                                        finalCaseInfo.holdStatusDetails = holdInfo != null ? holdInfo.holdStatusDetails : null;
                                        finalCaseInfo.basicCaseInfo = currCase;
                                        dbRetData.caseList[i] = finalCaseInfo;
                                        validInfo = true;
                                    }
                                    else
                                    {
                                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1,
                                            "Got null object from XML layer for case #[{0}]",
                                            caseId);
                                    }
                                }
                            }
                            else
                            {
                                wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1,
                                    "Basic case information not available for case#[{0}]",
                                    caseId);
                            }
                        }
                    }
                    else
                    {
                        // no error returned from db.
                        // if case id is valid for given user, then no need to log as error.
                        // it's possible that specific case doesn't exist for user due to user policy.
                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1,
                            "Got null or empty case list from db. Inputs are case #[{0}] and user #[{1}]. There might be a permission issue or no such case exist for specified user.",
                            caseId, userId);
                    }
                }
                // For a case id of 0 or less, an all-cases request counts as valid with any
                // non-null list, even an empty one. Without that flag, the input is only logged as
                // invalid and validInfo keeps whatever the expansion step set.
                if (caseId <= 0)
                {
                    if (isAllCaseReqForUser)
                    {
                        validInfo = (dbRetData != null && dbRetData.caseList != null);
                    }
                    else
                    {
                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1, "Invalid Input. Given case#[{0}]",
                            caseId);
                    }
                }
                if (validInfo)
                {
                    if (isAllCaseReqForUser)
                    {
                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 3,
                            "Building case list succeeded for user#[{0}]. Case count #[{1}]", userId,
                            dbRetData.caseList.Count);
                    }
                    else
                    {
                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 3,
                            "Building full case information succeeded for case#[{0}]", caseId);
                    }
                }
                else
                {
                    // Makes sure errors can be added even when csCaseManager returned a
                    // CaseOperation that has no errors list.
                    if (dbRetData == null)
                        dbRetData = new CaseOperation();
                    if (dbRetData.errors == null)
                        dbRetData.errors = new List<Error>();
                    // Only a positive case id adds error 11037. An empty result for all cases is
                    // logged but returns no error entry.
                    if (caseId > 0)
                    {
                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1,
                            "Case #[{0}] requested either not exists or it is not allowed for specified user #[{1}]",
                            caseId, userId);
                        var caseError = new Error
                        {
                            errorCode = 11037,
                            errLogMessage = "User is not allowed to view or operate on requested case."
                        };
                        dbRetData.errors.Add(caseError);
                    }
                    else
                    {
                        wrapper.DebugLvl("dmCaseManager::getCaseManagerList", 1,
                            "No records exist for case manager with userid: [{0}]", userId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into an entry in the returned errors list instead of
                // being thrown to the caller.
                dbRetData.errors.Add(handleException("dmCaseManager::getCaseManagerList", ex));
            }
            return dbRetData;
        }

        /// <summary>
        /// Runs once before the type is first used. Each boxed enum value is unboxed as int and
        /// then cast to uint to form the permission id.
        /// </summary>
        static dmCaseManager()
        {
            AllCaseManagerPermissions = new List<PermissionEntity>();
            foreach (var value in Enum.GetValues(typeof(CaseManagerPermissions)))
            {
                AllCaseManagerPermissions.Add(new PermissionEntity
                {
                    permissionId = (uint)(int) value
                });
            }
        }

        /// <summary>
        /// Works out who gains and who loses access when a case's client sharing changes.
        /// csCaseManager compares the case with the encoded new CaseInfo and returns one row per
        /// user or group with an operation mask. Each row's entity goes into the single add
        /// association, the single delete association, or both, and each association carries the
        /// full static permission list. An output list is set to null when no row asked for that
        /// operation, so callers must check both lists. exCaseName is filled by csCaseManager.
        /// </summary>
        public void determineSecurityForCaseClient(
            int caseid,
            CaseInfo newCaseInfo, 
            out string exCaseName, 
            out  SecurityAssociationForEntityList deleteSecAssociations, 
            out SecurityAssociationForEntityList addSecAssociations)
        {
            var shareToUser = false;
            var shareFromUser = false;
            exCaseName = string.Empty;
            // The new case information is sent to csCaseManager as XML.
            var xml = XMLHelper.encode(newCaseInfo);
            deleteSecAssociations = new SecurityAssociationForEntityList
            {
                associationsOperationType = ListOperationType.del,
                associations = new List<SecurityAssociationForEntity>()
            };

            addSecAssociations = new SecurityAssociationForEntityList
            {
                associationsOperationType = ListOperationType.insert,
                associations = new List<SecurityAssociationForEntity>()
            };
                // Exactly one association is placed in each list, and the rows below add their
                // entities to it.
                var addAssociation = new SecurityAssociationForEntity
                {
                    userOrGroup = new List<GenericEntity>(),
                    properties = new SecurityAssociationProperties
                    {
                        permissions = AllCaseManagerPermissions
                    }
                };
                addSecAssociations.associations.Add(addAssociation);

                var deleteAssociation = new SecurityAssociationForEntity
                {
                    userOrGroup = new List<GenericEntity>(),
                    properties = new SecurityAssociationProperties
                    {
                        permissions = AllCaseManagerPermissions
                    }
                };
                deleteSecAssociations.associations.Add(deleteAssociation);

            // Besides returning the rows, the call sets exCaseName through its out parameter.
            var dbRetData = new DorneNia.csCaseManager().determineCaseClientSharing(caseid, xml, out exCaseName);
            int entityType;
            string name= String.Empty;
            string guid = String.Empty;
            int entityId=0;
            int ownerType;
            shareToUser = false;
            shareFromUser = false;
            if (dbRetData != null && dbRetData.Rows.Count > 0)
            {
                foreach (DataRow dbRow in dbRetData.Rows)
                {
                    // EntityType and ownersOperationTypes are read as non-nullable ints, so a
                    // DBNull in either column throws.
                    entityType = dbRow.Field<int>("EntityType");
                    name = dbRow.Field<string>("Name") ?? String.Empty;
                    // A null Id becomes 0 and a null Name becomes empty, while Guid may stay null.
                    entityId = dbRow.Field<int?>("Id") ?? 0;
                    guid = dbRow.Field<string>("Guid");
                    ownerType = dbRow.Field<int>("ownersOperationTypes");
                    // Bit 0 of the mask adds sharing and bit 1 removes it. For example, 3 puts the
                    // entity in both lists, 2 puts it only in the delete list, 1 only in the add
                    // list, and 0 in neither.
                    var accessMask = new BitArray(new[] {ownerType});

                    var targetEntity = new GenericEntity
                    {
                        _type_ = (EntityType)entityType
                    };
                    // Only User, UserGroup and ExternalUserGroup get names and ids. An entity of
                    // any other type is still added by its mask bits, with only its type set.
                    switch (targetEntity._type_)
                    {
                        case EntityType.User:
                            targetEntity.userName = name;
                            targetEntity.userId = entityId;
                            // Only users carry a GUID from the row.
                            targetEntity.userGUID = guid;
                            break;
                        case EntityType.UserGroup:
                            targetEntity.userGroupName = name;
                            targetEntity.userGroupId = entityId;
                            break;
                        case EntityType.ExternalUserGroup:
                            targetEntity.externalGroupName = name;
                            targetEntity.groupId = entityId;
                            break;

                    }
                    if (accessMask.Get(0))
                    {
                        addAssociation.userOrGroup.Add(targetEntity);
                        shareToUser = true;
                    }
                    if (accessMask.Get(1))
                    {
                        deleteAssociation.userOrGroup.Add(targetEntity);
                        shareFromUser = true;
                    }
                }
            }
            // A list with no entities is returned as null rather than as an empty association.
            if (!shareFromUser)
            {
                deleteSecAssociations = null;
            }
            if (!shareToUser)
            {
                addSecAssociations = null;
            }
        }

        public CaseInfo getCaseUserClients(CaseInfo inputObject)
        {
            // Passes straight through to csCaseManager.
            return new DorneNia.csCaseManager().getCaseUserClients(inputObject);
        }

        /// <summary>
        /// SqlException instances are not logged here, but every other exception is. Building the
        /// error is wrapped in try, so if building fails the method returns null instead of
        /// throwing a new exception.
        /// </summary>
        private Error handleException(string function, Exception exception)
        {
            Error err = null;
            if (!(exception is System.Data.SqlClient.SqlException))
            {
                LogUtil.getLogger().logException(function, exception);
            }
            try
            {
                err = ErrorUtil.buildSimpleUnknownError(exception);
            }
            catch (Exception)
            {
            }
            return err;
        }

        /// <summary>
        /// Check if case name is already used for submit job view point.
        /// </summary>
        /// <param name="name">Case name to check</param>
        /// <param name="caseManagerId">Site id</param>
        /// <param name="exceptCaseId">Except itself</param>
        /// <param name="exceptRefCopyClientId">Except itself</param>
        public CaseExistStatus isCaseExists(string name, int caseManagerId,  int exceptCaseId=0, int exceptRefCopyClientId = 0)
        {
            const string funcName = "dmCaseManager::isCaseExists";

            bool isClientExists = false;
            bool caseExists = false;

            CaseExistStatus retValue = CaseExistStatus.NotExist;

            // One csCaseManager call checks both names: the case result is returned and the client
            // result comes through the out parameter. Precedence is both flags, then client alone,
            // then case alone, and otherwise NotExist.
            caseExists = new DorneNia.csCaseManager().isCaseExists(name, out isClientExists, caseManagerId, exceptCaseId, exceptRefCopyClientId);
            if (caseExists && isClientExists)
                retValue = CaseExistStatus.CaseAndClientExist;
            else if (isClientExists) 
                retValue= CaseExistStatus.ClientExist;
            else if (caseExists)
                retValue = CaseExistStatus.CaseExist;

            // A name in use is logged at level 1 and an unused one at level 2. The argument
            // supplies the spaces, giving "is used" or "is not used".
            LogUtil.getLogger().DebugLvl(funcName, (caseExists)? 1 : 2,  "Case name is{0}used",
                (caseExists  ? " " : " not "));

            LogUtil.getLogger().DebugLvl(funcName, (isClientExists) ? 1 : 2, "Client name is{0}used",
                (isClientExists ? " " : " not "));
            return retValue;
        }

        /// <summary>
        /// delete a case
        /// </summary>
        /// <param name="caseId">input CaseIdList</param>
        /// <returns>true or false</returns>
        public bool deleteCase(int caseId)
        {
            // Returns csCaseManager's result unchanged.
            return new DorneNia.csCaseManager().deleteCase(caseId);
        }


        /// <summary>
        /// Gets case name from case id
        /// </summary>
        /// <param name="caseId">Case id</param>
        /// <returns>Case Name/ null if such case does not exist</returns>
        public string getCaseName(int caseId)
        {
            string caseName = string.Empty;
            var csInstance = new DorneNia.csCaseManager();
            // When the lookup returns null or no rows, null is returned rather than the empty
            // string assigned first. Otherwise the first row's CaseName value is returned.
            var retVal = csInstance.getCaseName(caseId);
            caseName = null;
            if (retVal != null && retVal.Rows.Count > 0)
            {
                caseName = retVal.Rows[0].Field<string>("CaseName");
            }
            return caseName;
        }

        public ClientEntity getRefCopyClientForCase(int caseManagerId, string caseName)
        {
            ClientEntity retValue = null;
            var csInstance = new DorneNia.csCaseManager();
            // Only the first row is read, from the id and name columns. A null or empty result
            // gives a null client.
            var retVal = csInstance.getRefCopyClientForCase( caseManagerId, caseName);

            if (retVal != null && retVal.Rows.Count > 0)
            {
                retValue = new ClientEntity();
                retValue.clientId = Convert.ToInt32(retVal.Rows[0]["id"]);
                retValue.clientName = Convert.ToString(retVal.Rows[0]["name"]);
            }
            return retValue;
        }

        /// <summary>
        /// gets the creator of the case with the given caseId
        /// </summary>
        /// <param name="caseId">caseId of the case whose creator userId needs to be fetched</param>
        /// <returns></returns>
        public int getCaseCreator(int caseId)
        {
            // Returns the creator's user id exactly as csCaseManager reports it.
            return new DorneNia.csCaseManager().getCaseCreator(caseId);
        }


        public int getScheduleTaskId(int clientId)
        {
            // Passes the client id straight through to csCaseManager.
            return new DorneNia.csCaseManager().getScheduleTaskId(clientId);
        }

        public DM2ContentIndexingMsg.CVGalaxySecurityGroup evaluateCaseGalaxySecurity(DM2ContentIndexingMsg.CvAdvancedSearchGroup advanceSearchFilters, string appTypeData)
        {
            // Returns csCaseManager's evaluation of the search filters unchanged.
            return new DorneNia.csCaseManager().evaluateCaseGalaxySecurity(advanceSearchFilters, appTypeData);
        }

        #endregion Public Methods

        public enum CaseJobSubmitDetailColumns
        {
            /// <summary>
            /// Numbered from 0 in declaration order, so caseName is 7.
            /// </summary>
            _type_=0,
            appName,
            applicationId,
            clientName,
            clientId,
            backupSetId,
            jobId,
            caseName
        }

        /// <summary>
        /// Gets the details of the Case to which is the specified client tagged to and submits the Job. 
        /// </summary>
        /// <param name="caseId"> Id of Case </param>
        /// <param name="commaSepAppTypes"> A string containing AppTypes for which the Job needs to be Submitted.</param>
        /// <param name="journalInstanceId"> returns the Journal InstanceId if present</param>
        public System.Data.DataTable getCaseDetailsToSubmitJob(int caseId, string commaSepAppTypes, out int journalInstanceId)
        {
            journalInstanceId = 0;
            DorneNia.csCaseManager obj = new DorneNia.csCaseManager();
            // Both the returned table and the journal instance id come straight from
            // csCaseManager.
            return obj.getCaseDetailsToSubmitJob(caseId, commaSepAppTypes, out journalInstanceId);
        }

        /// <summary>
        /// Gets the CI engine Information from CommCell for the given case
        /// </summary>
        /// <param name="caseId">Case ID</param>
        /// <returns>CI Server List</returns>
        public List<CIServer> getCIEngineForCaseSearch(int caseId)
        {
            // Returns null when there are no rows, when the cloudId column is absent, or when its
            // value is DBNull. Otherwise the list holds one CIServer, built from the first row
            // with only cloudID set.
            List<CIServer> ciServers = null;
            var csInstance = new DorneNia.csCaseManager();
            var retVal = csInstance.getCIEngineForCaseSearch(caseId);
            if (retVal != null && retVal.Rows.Count > 0)
            {
                var row = retVal.Rows[0];
                if (retVal.Columns.Contains("cloudId") && row["cloudId"] != System.DBNull.Value)
                {
                    ciServers = new CIServer[]{
                        new CIServer()
                        {
                            cloudID = Convert.ToInt32(row["cloudId"])
                        }
                    }.ToList();
                }
            }
            return ciServers;
        }

        /// <summary>
        /// Gets if the case has active jobs
        /// </summary>
        /// <param name="caseId">case id</param>
        /// <returns>true if the case has active jobs</returns>
        public bool doesCaseHaveActiveJobs(int caseId)
        {
            // Any count above zero means active jobs. Zero or a negative count returns false.
            var jobCount = new DorneNia.csCaseManager().getCaseJobCount(caseId);
            return jobCount > 0;
        }

        /// <summary>
        /// Get Case job details
        /// </summary>
        public CaseJobResponse getCaseJobDetails(int refCopyClientId, PagingConfig paging)
        {
            // The paging fields are passed as separate arguments, with the sort direction sent as
            // its enum name text.
            return new DorneNia.csCaseManager().getCaseJobDetails(refCopyClientId, paging.offset, paging.limit, paging.sortField, paging.sortDirection.ToString());
        }

        /// <summary>
        /// Get Case Names to which a review set is Tagged
        /// </summary>
        public string getCaseNamesForReviewSet(string containerGuid)
        {
            const string funcName = "dmCaseManager::getCaseNamesForReviewSet";
            string retStr = string.Empty;
            EvDebugDM2Wrapper wrapper = LogUtil.getLogger();
            var csInstance = new DorneNia.csCaseManager();
            // Looks up every case the review set with this container GUID is tagged to.
            var dt = csInstance.getCaseListForReviewSet(containerGuid);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The CaseName values of all rows are joined by ToCommaSepValue. With no rows the
                // result stays empty, and the empty-result branch below logs that no cases were
                // found.
                retStr = dt.Select().ToCommaSepValue(row => Convert.ToString(row[SaveCaseColumns.CaseName.ToString()]));
            }
            if (!string.IsNullOrWhiteSpace(retStr))
            {
                wrapper.DebugLvl(funcName, 4, "Found case names:[{0}] for review set:[{1}]", retStr, containerGuid);
            }
            else
            {
                wrapper.DebugLvl(funcName, 4, "No cases found for specified review set:[{0}]", containerGuid);
            }
            return retStr;
        }
    }
}

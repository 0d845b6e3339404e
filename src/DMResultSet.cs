/*
 * A result-set item record stored by column name through the dbBase indexer, with most operations
 * forwarded to sqlResultSet. Instance methods either pass this record to the new sqlResultSet or
 * create a fresh one with no record. The nested GetItems class carries the paging, filter and tag
 * settings for a grouped query. It turns them into XML through GetXMLString, and parses grouping
 * XML into GroupItem lists whenever its o_groupingXml or o_localGroupingXml property is assigned.
 * SetTagIdConditionClause builds the tag SQL fragments that GetItems serializes, and
 * MapRestoreStatusFromJMStatus converts job states into ERestoreStatus values.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
    /// <summary>
    /// Each column value is read and written through the string indexer inherited from dbBase,
    /// using the Columns member names as keys.
    /// </summary>
    public class dmResultSet:dbBase
    {
        /// <summary>
        /// Each member's ToString() is the exact key used with the indexer, and the copy
        /// constructor walks every name in this enum, so renaming a member changes which key is
        /// read or copied.
        /// </summary>
        public enum Columns
        {
            ResultSetID,
            CommCellNumber,
            aFileID,
            aFileOffset,
            aFileLength,
            AppType,
            FileSizeKB,
            ModifiedTime,
            JobId,
            ResultSet,
            OriginalFullPath,
            DestinationPath,
            CreateTime,
            RestoreUserGUID,
            RestoreJobID,
            RestoreStatus,
            RestoreTime,
            Attribute,
            UserComments,
            ItemAttribute,
            TagGUIDList,
            FileName,
            documentID,
            ClientID,
            OwnerField,
            FromField,		
            FolderPath,
            ItemAdded,
            IndexGUID,
            ID,
            ContainerItemID,
            Title,
            IsStub,
            AppId,
            EmailFrom,
            EmailTo,
            EmailCc,
            EmailBcc
        }
        /// <summary>
        /// Each value is a distinct power of two, so several flags can be combined with | and
        /// tested individually with &amp;.
        /// </summary>
        public enum ResultSetFilterFlags
        {
            FilterHasComment = 1,
            FilterHasNoComment = 2,
            FilterCommentContains = 4,
            FilterContentType = 8,
            FilterAttachmentOrFileType =16,
            FilterModifiedAgeOlderThan=32,
            FilterModofoedAgeNewerThan =64,
            FilterRSItemsNewerThan=128,
            FilterRSItemsShowHideLHItems = 256,
            FilterRSItemsShowHideTags = 512
        }
        /// <summary>
        /// SetTagIdConditionClause compares TagID against FilterCondition.columnName ignoring case,
        /// so a condition named "tagid" is also treated as a tag filter.
        /// </summary>
        public enum GroupAndFilterColumns
        {
            RestoreStatus,
            TagID,
            OwnerField,
            FolderPath		
        }

        /// <summary>
        /// Holds the request settings for a grouped result-set query and receives its outputs,
        /// which are the members prefixed o_ and resultItemsTable; GetResultSetWithGrouping passes
        /// the whole object on.
        /// </summary>
        public class GetItems
        {
            public enum GetItemContext
            {
                ReviewSet,
                LegalHold
            }

            private string p_backupStatus; 
            public string containerId;
            public bool ignoreResultItems;
            public bool ignoreGrouping;
            public string whereCondition;
            /// <summary>
            /// The getter normalizes the stored value before returning it and writes the result
            /// back into the field. In LegalHold context, only ALL and FAILED are kept, and null,
            /// empty or any other string becomes SUCCESS. For example, a value of "" under
            /// LegalHold is read back as SUCCESS. In any other context the value is always read
            /// back as empty.
            /// </summary>
            public string backupStatus
            {
                get
                {
                    if (context == GetItemContext.LegalHold)
                    {
                        if (string.IsNullOrEmpty(p_backupStatus)
                            || (!p_backupStatus.Equals(dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.ALL.ToString())
                                && !p_backupStatus.Equals(dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.FAILED.ToString())))
                        {
                            // meed failure or ALL status
                            p_backupStatus = dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.SUCCESS.ToString();
                        }
                    }
                    else
                    {
                        // Outside LegalHold, whatever the setter stored is discarded on the next
                        // read, including the read made by GetXMLString.
                        p_backupStatus = string.Empty;
                    }

                    return p_backupStatus;
                }
                set
                {
                    p_backupStatus = value;
                }
            }

            public bool forRestore;
            public string allUserTagIdList;
            public string tagsWhereClause;
            public string tagsWhereClauseForGrouping;

            /// <summary>
            /// The member names are the XML attribute names that GetGroupingList reads from each
            /// Items element: value for the group value and countVal for its count.
            /// </summary>
            public enum GroupingTableColumn
            {
                value,
                countVal
            }
            #region GroupFilter
            /// <summary>
            /// Paging and ordering settings for the grouping part of the query. GetXMLString writes
            /// them as the Grouping child element, with the booleans written as 1 or 0.
            /// </summary>
            public class Grouping 
            {
                public string groupByClause;
                public string orderByClause;
                public int pageSize;
                public int startIndex;
                public bool fetchEmails = true;
                public bool fetchFiles = true;
                public Grouping()
                {
                    orderByClause = groupByClause = string.Empty;
                    pageSize = startIndex =0;
                    fetchEmails = fetchEmails = true;
                }
            }
            public Grouping groupFilter;
            #endregion
            #region ResultItems
            /// <summary>
            /// Paging and ordering settings for the result-item list, written by GetXMLString as
            /// the ResultItems child element.
            /// </summary>
            public class ResultItems 
            {
                public string orderByClause ;
                public int pageSize ;
                public int startIndex ;
                public bool fetchEmails ;
                public bool fetchFiles ;

                public ResultItems()
                {
                    // This is raw ORDER BY text, copied unchanged into the orderByClause XML
                    // attribute, so by default the newest modified items come first.
                    orderByClause =  "modifiedTime desc";
                    pageSize = startIndex = 0;
                    fetchEmails = fetchFiles = true;
                }
            }
            public ResultItems resultItems;
            #endregion
            #region Output
            private string p_localGroupingXml;
            private string p_groupingXml;
            private List<GroupItem> p_localGroupingList;
            private List<GroupItem> p_groupingList;
            public long o_resultItemsCount;
            public long o_groupingCount;
            public GetItemContext context;
            /// <summary>
            /// Setting this property stores the raw XML and, when it is non-empty, rebuilds
            /// o_localGroupingList from it. A null or empty value leaves the previously parsed list
            /// as it was.
            /// </summary>
            public string o_localGroupingXml
            {
                get
                {
                    return p_localGroupingXml;
                }

                set
                {
                    p_localGroupingXml = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        o_localGroupingList = GetGroupingList(value);

                    }
                }
            }
            /// <summary>
            /// Works the same way as o_localGroupingXml, but fills o_groupingList.
            /// </summary>
            public string o_groupingXml
            {
                get
                {
                    return p_groupingXml;
                }
                
                set
                {
                    p_groupingXml = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        o_groupingList = GetGroupingList(value);

                    }
                }
            }
            /// <summary>
            /// The getter never returns null: if the list was never set or was set to null, a new
            /// empty list is created and kept.
            /// </summary>
            public List<GroupItem> o_groupingList
            {
                get
                {
                    if (p_groupingList == null)
                    {
                        p_groupingList = new List<GroupItem>();
                    }
                    return p_groupingList;
                }
                set
                {
                    p_groupingList = value;
                }
            }
            /// <summary>
            /// Same lazy creation as o_groupingList, so callers can enumerate the list without a
            /// null check.
            /// </summary>
            public List<GroupItem> o_localGroupingList
            {
                get
                {
                    if (p_localGroupingList == null)
                    {
                        p_localGroupingList = new List<GroupItem>();
                    }
                    return p_localGroupingList;
                }
                set
                {
                    p_localGroupingList = value;
                }
            }
            public DataTable resultItemsTable;
            #endregion
            /// <summary>
            /// Starts in ReviewSet context with both result parts enabled and zero counts.
            /// forRestore keeps its default of false. allUserTagIdList and the two tag clauses stay
            /// null, and GetXMLString writes null values as empty attributes.
            /// </summary>
            public GetItems()
            {
                context = GetItemContext.ReviewSet;
                containerId = string.Empty;
                ignoreResultItems = false;
                ignoreGrouping = false;
                whereCondition = string.Empty;
                backupStatus = string.Empty;
                groupFilter = new Grouping();
                resultItems = new ResultItems();
                o_resultItemsCount = 0;
                o_groupingCount = 0;
                resultItemsTable = new DataTable();
            }
            /// <summary>
            /// Expects a root element named GetItems_Grouping whose Items children carry value and
            /// countVal attributes. For example, &lt;Items value="Finance" countVal="12"/&gt;
            /// becomes GroupItem{columnValue="Finance", count=12}. An Items element with a missing
            /// or empty value attribute is dropped, and a missing or non-numeric countVal becomes
            /// 0. Any parse error is logged and an empty list is returned.
            /// </summary>
            private List<GroupItem> GetGroupingList(string responseXml)
            {
                EvDebugDM2Wrapper log = LogUtil.getLogger();
                List<GroupItem> result = new List<GroupItem>(); 
                try
                {
                    if (!string.IsNullOrEmpty(responseXml))
                    {
                        // Element returns null when the document root has a different name, so XML
                        // with another root also yields an empty list rather than an error.
                        XElement root = XDocument.Parse(responseXml).Element("GetItems_Grouping");
                        if (root != null)
                        {
                            var groupItems = root.Elements("Items")
                                                 .Select(e => new {e = e, objCnt = e.Attribute(GroupingTableColumn.countVal.ToString()) != null
                                                                        ? e.Attribute(GroupingTableColumn.countVal.ToString()).Value
                                                                        : "0"})
                                                 .Select(a => new {a = a, objVal = a.e.Attribute(GroupingTableColumn.value.ToString()) != null
                                                                        ? a.e.Attribute(GroupingTableColumn.value.ToString()).Value
                                                                        : string.Empty})
                                                 .Where(a => !string.IsNullOrEmpty(a.objVal))
                                                .Select(a => new GroupItem
                                                {
                                                    count = TryParse(a.a.objCnt),
                                                    columnValue = a.objVal
                                                });
                            // The query is lazy: Count() runs it once and ToList runs it again,
                            // and the list is kept only when at least one item has a value.
                            if (groupItems != null && groupItems.Count() > 0)
                            {
                                result = groupItems.ToList();
                            }
                        }
                    }
                    
                }
                catch (Exception e)
                {
                    log.logException("dmResultSet::GetGroupingList", e);
                }
                return result;
            }
            /// <summary>
            /// Returns 0 for null, empty, non-numeric or out-of-range text, so a bad count never
            /// aborts the grouping parse.
            /// </summary>
            private long TryParse(string val)
            {                
                long result = 0;
                if (!long.TryParse(val, out result))
                    return 0;
                return result;
            }
            /// <summary>
            /// Builds one GetItems element, with the request settings as attributes and the
            /// Grouping and ResultItems children. Booleans are written as 1 or 0 and null strings
            /// as empty attributes. On any exception the error is logged and an empty string is
            /// returned instead of XML.
            /// </summary>
            public string GetXMLString()
            {
                string className = "GetItems:GetXMLString";
                try
                {
                    XElement groupingFilter = new XElement("Grouping",
                                                          new XAttribute("groupByClause", groupFilter.groupByClause ?? string.Empty),
                                                          new XAttribute("orderByClause", groupFilter.orderByClause ?? string.Empty),
                                                          new XAttribute("pageSize", groupFilter.pageSize),
                                                          new XAttribute("startIndex", groupFilter.startIndex),
                                                          new XAttribute("fetchEmails", groupFilter.fetchEmails ? 1 : 0),
                                                          new XAttribute("fetchFiles", groupFilter.fetchFiles ? 1 : 0)
                                                          );
                    XElement resultitemsFilter = new XElement("ResultItems",
                                                          new XAttribute("orderByClause", resultItems.orderByClause ?? string.Empty),
                                                        new XAttribute("pageSize", resultItems.pageSize),
                                                        new XAttribute("startIndex", resultItems.startIndex),
                                                        new XAttribute("fetchEmails", resultItems.fetchEmails ? 1 : 0),
                                                        new XAttribute("fetchFiles", resultItems.fetchFiles ? 1 : 0)
                                                          );
                    return new XElement("GetItems",
                        new XAttribute("containerId", containerId ?? string.Empty),
                        new XAttribute("ignoreResultItems", ignoreResultItems ? 1 : 0),
                        new XAttribute("ignoreGrouping", ignoreGrouping ? 1 : 0),
                        new XAttribute("whereCondition", whereCondition ?? string.Empty),
                        new XAttribute("backupStatus", backupStatus ?? string.Empty),
                        new XAttribute("forRestore", forRestore ? 1 : 0),
                        new XAttribute("allUserTagIdList", allUserTagIdList ?? string.Empty),
                        new XAttribute("tagIdWhereClause", tagsWhereClause ?? string.Empty),
                        new XAttribute("tagIdWhereClauseForGrouping", tagsWhereClauseForGrouping ?? string.Empty),
                        groupingFilter,
                        resultitemsFilter
                    ).ToString();
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().logException(className, e);
                    return string.Empty;
                }

            }
        }
        /// <summary>
        /// A new record gets a freshly generated ResultSetID. CreateTime and RestoreTime are both
        /// set to the current local time (DateTime.Now), not UTC.
        /// </summary>
        public dmResultSet()
        {
            this[Columns.ResultSetID.ToString()] = Guid.NewGuid();
            this[Columns.CreateTime.ToString()] = DateTime.Now;
            this[Columns.RestoreTime.ToString()] = DateTime.Now;
        }
        /// <summary>
        /// Copies only the keys named in Columns, and only those whose value in v is non-null. Any
        /// other key held by v is not carried over.
        /// </summary>
        internal dmResultSet(dbBase v)
        {
            foreach (string s in Enum.GetNames(typeof(Columns)))
            {
                if (v[s] != null)
                {
                    this[s] = v[s];
                }
            }
        }

        /// <summary>
        /// Page-based variant: the sqlResultSet is built over this record, so the record's column
        /// values go along with the paging and fetch flags.
        /// </summary>
        internal DataTable GetResultSet(string containerID, int startPageNumber, int itemsOnPage, int numPages, 
											string orderByClause, bool fetchEmailsFlag, bool fetchFilesFlag)
        {
            return new sqlResultSet(this).GetResultSet(containerID, startPageNumber, itemsOnPage, numPages, 
															orderByClause, fetchEmailsFlag, fetchFilesFlag);
        }

        //	For Grouping/Common UI
        internal DataTable GetResultSet(string containerID, int offset, int limit, 
                                            string orderByClause, bool fetchEmailsFlag, bool fetchFilesFlag)
        {
            // Offset and limit variant of GetResultSet, with the same forwarding over this record.
            return new sqlResultSet(this).GetResultSet(containerID, offset, limit,
                                                            orderByClause, fetchEmailsFlag, fetchFilesFlag);
        }

        /// <summary>
        /// The GetItems object is passed by reference, so the callee can read its request fields
        /// and write its o_ members and resultItemsTable.
        /// </summary>
        public bool GetResultSetWithGrouping(GetItems getItemsObj)
        {
            return new sqlResultSet(this).GetResultSetWithGrouping(getItemsObj);
        }

        internal DataTable Select(string resultSetItemList)
        {
            return new sqlResultSet(this).Select(resultSetItemList);
        }

        internal DataTable SelectNonRestoredItemsByContainerId(string containerId)
        {
            // Forwards with isCmpliancePolicy set to false.
            return SelectNonRestoredItemsByContainerId(containerId, false);

        }

        internal DataTable SelectNonRestoredItemsByContainerId(string containerId, bool isCmpliancePolicy)
        {
            return new sqlResultSet(this).SelectNonRestoredItemsByContainerId(containerId, isCmpliancePolicy);
        }

        internal DataTable SelectNonRestoredItemsByResultSetItemsList(string resultSetItemList, string containerID)
        {
            return new sqlResultSet(this).SelectNonRestoredItemsByResultSetItemsList(resultSetItemList, containerID);
        }

        /// <summary>
        /// isItemIDList defaults to false and is forwarded unchanged, along with the item list and
        /// container.
        /// </summary>
        internal bool deleteResultSetItemsBulk(string resultSetItemList, string containerID, bool isItemIDList = false)
        {
            return new sqlResultSet(this).deleteResultSetBulk(resultSetItemList, containerID, isItemIDList);
        }

        internal int GetResultSetCount(string containerID, ERestoreStatus restoreStatus)
        {
            return new sqlResultSet(this).GetResultSetCount(containerID, restoreStatus);
        }

        /// <summary>
        /// The looked-up ID comes back through the ref parameter, and the return value is the
        /// callee's result.
        /// </summary>
        public bool GetResultSetIDForJob(int restoreJobId, ref string resultSetId)
        {
            return new sqlResultSet(this).GetResultSetIDForJob(restoreJobId, ref resultSetId);
        }

        internal int GetResultSetCount(string containerID, bool fetchEmailsFlag, bool fetchFilesFlag)
        {
            return new sqlResultSet(this).GetResultSetCount(containerID, fetchEmailsFlag, fetchFilesFlag);
        }


        internal bool UpdateRestoreStatus(int restoreJobID, ERestoreStatus oldRestoreStatus, ERestoreStatus newRestoreStatus)
        {
            return new sqlResultSet(this).UpdateRestoreStatus(restoreJobID, oldRestoreStatus, newRestoreStatus);
        }

        internal bool UpdateRestoreStatus(string resultSetId, ERestoreStatus newRestoreStatus, long resultID = 0)
        {
            return new sqlResultSet(this).UpdateRestoreStatus(resultSetId, newRestoreStatus, resultID);
        }

        internal bool UpdateRestoreJobID(string userGUID, string containerName, int commCellNumber,
                                            long aFileID, long aFileOffset, int restoreJobID)
        {
            return new sqlResultSet(this).UpdateRestoreJobID(userGUID, containerName, commCellNumber,
                                                                aFileID, aFileOffset, restoreJobID);

        }

        public static GResultItems GetResultItemDetail(GetResultItemsMetaDataReq request, bool updateLatestRestoreIndex)
        {
            // Calling the static function because no need to access member variables.
            return sqlResultSet.GetResultItemDetail(request, updateLatestRestoreIndex);
        }

        public static GetFilterContainerItemResp GetFilteredResultItemDetail(GetFilteredResultItemsMetaDataReq request)
        {
            // Calling the static function because no need to access member variables.
            return sqlResultSet.GetFilteredResultItemDetail(request);
        }

        public static bool GetDestinationPath(string resultSetId, ref string destPath, string documentID = "")
        {
            long resultID = 0;
            // The resultID filled by the callee goes into a local and is discarded; use the other
            // overload to receive it.
            return new sqlResultSet().GetDestinationPath(resultSetId, ref destPath, ref resultID, documentID);
        }

        public static bool GetDestinationPath(string resultSetId, ref string destPath, ref long resultID, string documentID = "")
        {
            return new sqlResultSet().GetDestinationPath(resultSetId, ref destPath, ref resultID, documentID);
        }

        public static bool GetStatusAndDestinationPath(string resultSetId, ref string destPath, ref int status, string documentID = "")
        {
            return new sqlResultSet().GetStatusAndDestinationPath(resultSetId, ref destPath, ref status, documentID);
        }

        public static bool GetInfoFromDMResultSet(string commcellId, string aFileId, string aFileOffset,
                                                  string containerId, Dictionary<string, string> values, string turboGuid)
        {
            return new sqlResultSet().GetInfoFromDMResultSet(commcellId, aFileId, aFileOffset, containerId, values,
                                                             turboGuid);
        }

        public static string InsertRetrieveRequestInfo(GResultItem item, int attribute, string containerGUID,
                                                       string restoreUserGuid, string restoreTime)
        {
            return
                new sqlResultSet().InsertRetrieveRequestInfo(item, attribute, containerGUID, restoreUserGuid,
                                                             restoreTime);
        }

        public static string InsertRetrieveRequestInfo(GResultItem item, int attribute, string containerGUID,
                                                       string restoreUserGuid)
        {
            // Same as the overload above, with string.Empty passed as the restoreTime.
            return
                new sqlResultSet().InsertRetrieveRequestInfo(item, attribute, containerGUID, restoreUserGuid,
                                                             string.Empty);
        }

        /// <summary>
        /// From here on, the instance methods create sqlResultSet with no argument, so this
        /// record's column values are not handed to the callee.
        /// </summary>
        public DataTable getResultSetInfo(string resultSetIdList)
        {
            return new sqlResultSet().getResultSetInfo(resultSetIdList);
        }

        public bool UpdateERMStatusBulk(string dataFilePath)
        {
            return new sqlResultSet().UpdateERMStatusBulk(dataFilePath);
        }

        public DataTable getResultItemNotInReviewSet(string iXml, string reviewSetList)
        {
            return new sqlResultSet().getResultItemNotInReviewSet(iXml, reviewSetList);
        }

        public DataTable getResultSetInfoForContainerId(string containerId, long stIndex, long endIndex)
        {
            return new sqlResultSet().getResultSetInfoForContainerId(containerId, stIndex, endIndex);
        }

        public long getResultSetCountInfoForContainerId(string containerId)
        {
            return new sqlResultSet().getResultSetCountInfoForContainerId(containerId);
        }

        /// <summary>
        /// Static method that calls sqlResultSet statically, so no sqlResultSet instance is
        /// created.
        /// </summary>
        public static DataTable GetFilePaths(long stOffset, long endOffset)
        {
            return sqlResultSet.GetFilePaths(stOffset, endOffset);
        }

        public static long GetFilePathsCount()
        {
            return sqlResultSet.GetFilePathsCount();
        }

        public bool ResetRestoreJobIDAndRestoreStatus(int restoreJobId)
        {
            return new sqlResultSet().ResetRestoreJobIDAndRestoreStatus(restoreJobId);
        }

        public DataTable GetPruneFileList(string filePathList)
        {
            return new sqlResultSet().GetPruneFileList(filePathList);
        }

        public DataTable GetPruneForRecallFramework(int nHrs)
        {
            return new sqlResultSet().GetPruneForRecallFramework(nHrs);
        }

        public bool PruneReviewSets(string containerguidList)
        {
            return new sqlResultSet().PruneReviewSets(containerguidList);
        }

        public bool PruneItemsSyncWithIndex()
        {
            return new sqlResultSet().PruneItemsSyncWithIndex();
        }

        public static bool SyncTurboResults(DataTable tblItems)
        {
            return new sqlResultSet().SyncTurboResults(tblItems);
        }

        public bool PruneOrphanReviewSetsAndResultItems(string containerGuidList, ref string outputMessage)
        {
            return new sqlResultSet().PruneOrphanReviewSetsAndResultItems(containerGuidList, ref outputMessage);
        }

        public DataTable GetGResultItemsForContainer(string containerGuid, string lastResultSetId, int pageSize)
        {
            return new sqlResultSet().GetGResultItemsForContainer(containerGuid, lastResultSetId, pageSize);
        }

        public DataTable GetContainerGuids()
        {
            // A fixed query that returns each distinct ContainerID present in DMContainerItem
            // once.
            string qry = "select distinct ContainerID from DMContainerItem";
            return new sqlResultSet().SelectFromQuery(qry);
        }
        public int DeleteContainerItemsByDocIds(IEnumerable<string> docIds, string containerGuid)
        {
            return new sqlResultSet().DeleteItemsByDocId(docIds, containerGuid);
        }
        public bool DeleteResultInfoItems(IEnumerable<int> resultSetInfoIds)
        {
            return new sqlResultSet().DeleteContainerResultInfo(resultSetInfoIds);
        }
        /// <summary>
        /// Scans filter.whereClauses for TagID conditions that have at least one value and merges
        /// all their tag ids into one list, so several TagID conditions act together. The merged
        /// ids become a SQL fragment in tagsWhereClause, which restricts DMResultSet rows to items
        /// in getItemObj.containerId that carry one of those tags. It also sets
        /// tagsWhereClauseForGrouping for the grouping query. Set containerId before calling,
        /// because it is embedded into the SQL text.
        /// </summary>
        public static void SetTagIdConditionClause(AdvancedFilter filter, dmResultSet.GetItems getItemObj)
        {
            string className = "dmResultSet.CreateTagIdConditionClause";

            string localWhereClause = string.Empty;
            string outerWhereClause = string.Empty;
            try
            {
                List<string> tags = null;
                List<FilterCondition> whereClauses = filter.whereClauses;
                FilterCondition whereClause = new FilterCondition();
                whereClause.values = new List<string>();

                LogUtil.getLogger().DebugLvl(className, 3, "Processing tag id where clauses in request");

                if (whereClauses != null)
                {
                    foreach (FilterCondition cond in whereClauses)
                    {
                        // Only conditions with at least one value are used; any other column name
                        // is ignored here.
                        if (string.Equals(cond.columnName, dmResultSet.GroupAndFilterColumns.TagID.ToString(), StringComparison.InvariantCultureIgnoreCase) && cond.values.Count > 0)
                        {
                            if (cond.ignorePrecise)
                            {
                                LogUtil.getLogger().DebugLvl(className, 4, "Found tag id where clause in request with like pattern: [{0}]", cond.values[0]);
                                // For a pattern condition, only the first value is used, and it is
                                // passed to TagNameUtil.findTags to resolve matching tag ids.
                                tags = TagNameUtil.findTags(cond.values[0]);

                                // This is an exclusion clause. That is the tag id can't be NOT the tag ids. We should include atleast 1 tag id
                                if (tags != null && tags.Count > 0)
                                {
                                    whereClause.values.AddRange(tags);
                                }else
                                {
                                    // A freshly generated GUID is practically certain to match no
                                    // tag, so a pattern that finds nothing still produces a tag
                                    // filter instead of silently removing it.
                                    whereClause.values.Add(Guid.NewGuid().ToString());
                                }
                                

                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl(className, 4, "Found tag id where clause with exact match request for values: [{0}]", string.Join(",",cond.values));
                                // For an exact condition, every value is taken as a tag id, with
                                // no lookup.
                                whereClause.values.AddRange(cond.values);

                            }

                        }

                    }
                }
                // When no TagID condition was found, neither clause is built. tagsWhereClause ends
                // up empty, while tagsWhereClauseForGrouping keeps whatever value it already had.
                if (whereClause.values.Count > 0)
                {

                    // Duplicate ids are removed before joining with ';', and single quotes are
                    // doubled for SQL string literals. For example, values ["a","b","a"] become
                    // "a;b", and a value o'k becomes o''k.
                    string tagsInClause = string.Join(";", whereClause.values.Distinct()).Replace("'", "''");

                    // Matches items whose state row belongs to this container and has bit value 4
                    // of Attribute clear. Their assignment is joined to DMContainerItemTags and
                    // then to the table that dbo.splitStringToTable returns for the ';'-joined
                    // list. The containerId gets the same quote doubling as the tag list.
                    localWhereClause = string.Format(" DMResultSet.ResultSetID IN ( SELECT DISTINCT ResultSetId FROM DMContainerItemStates S WITH(NOLOCK) JOIN DMContainerItemTags CT WITH(NOLOCK) ON S.AssignId = CT.AssignID AND S.Attribute & 4 = 0 AND S.ContainerID = '{0}' JOIN dbo.splitStringToTable('{1}') TL ON CT.TagID = TL.ID ) "
                    ,(getItemObj.containerId ?? string.Empty).Replace("'", "''"), tagsInClause);

                    // The inner queries (grouping & wider queries) get the additional filter condition used to group tags applied to the items first and then get items based on tags
                    getItemObj.tagsWhereClauseForGrouping = string.Format(" DMContainerItemTags.TagID IN (SELECT TL.ID FROM dbo.splitStringToTable('{0}') TL) ", tagsInClause);
                }

                if (!string.IsNullOrEmpty(localWhereClause))
                {
                    //closed the brackets as there can be more tags added with "OR" operator e.g. "TagID = 'guid 1' OR " 
                    outerWhereClause = string.Format(" ( {0} ) ", localWhereClause);
                }

            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl(className, 1, "Unexpected error processing filter conditions and check if filter by tags is required: [{0}]", e.Message);

            }
            // Assigned outside the try block, so tagsWhereClause is always overwritten: it is
            // empty when there is no tag filter or when an exception occurred before the outer
            // clause was built.
            getItemObj.tagsWhereClause = outerWhereClause;

        }



        public static bool BulkUpdateRestoreJobID(string userGUID,
                                            int restoreJobID, CVGuiMsg.InsertPowerRstSearchPathReq prsItem)
        {
            return new sqlResultSet().BulkUpdateRestoreJobID(userGUID, restoreJobID, prsItem);
        }

        /// <summary>
        /// Static overload that takes a list of IDs; the instance Select above takes a single list
        /// string and passes this record.
        /// </summary>
        public static DataTable Select(List<string> resultSetIDs)
        {
            return new sqlResultSet().Select(resultSetIDs);
        }

        public DataTable GetBulkResultSetTable()
        {
            return new sqlResultSet().GetBulkResultSetTable();
        }

        public bool InitPruningProcess(ref string outputMessage)
        {
            return new sqlResultSet().InitPruningProcess(ref outputMessage);
        }

        public bool PopulateAndUpdateFiletoPrune(ref int errorcode, ref string outputMessage)
        {
            return new sqlResultSet().PopulateAndUpdateFiletoPrune(ref errorcode, ref outputMessage);
        }

        public bool AddCacheFileBulk(string inputFiles, ref int errorcode, ref string outputMessage)
        {
            return new sqlResultSet().AddCacheFileBulk(inputFiles, ref errorcode, ref outputMessage);
        }

        public DataTable GetCacheFileListToPrune(int batchcount, ref int totalCount, ref string outputMessage)
        {
            return new sqlResultSet().GetCacheFileListToPrune(batchcount, ref totalCount, ref outputMessage);
        }

        public bool DeletePruneTables()
        {
            return new sqlResultSet().DeletePruneTables();
        }

        /// <summary>
        /// Defaults to resultSetId 0 and a count of 10000 when the caller gives neither.
        /// </summary>
        public DataTable GetEdgeDownloadCacheItemsNotYetBackedUp(int resultSetId = 0, int totalCount = 10000)
        {
            return new sqlResultSet().GetEdgeDownloadCacheItemsNotYetBackedUp(resultSetId, totalCount);
        }

        public bool UpdateDocumentId(string resultSetId, string docId)
        {
            return new sqlResultSet().UpdateDocumentId(resultSetId, docId);
        }

        public DataTable GetDownloadedResultItems(string downloadId)
        {
            return new sqlResultSet().GetDownloadedResultItems(downloadId);
        }

        public bool UpdateDBEmailRestoreToXml(List<DMResultSet> updateItems, string downloadId)
        {
            return new sqlResultSet().UpdateDBEmailRestoreToXml(updateItems, downloadId);
        }


        /// <summary>
        /// Active or in-progress job states, including DownloadSucceeded, map to
        /// Submitted_for_viewing. Completed and CompletedwithErrors both map to Restore_completed.
        /// Suspended, Failed and Killed map to the restore statuses of the same name. For example,
        /// EJobStatus.CompletedwithErrors yields Restore_completed.
        /// </summary>
        public ERestoreStatus MapRestoreStatusFromJMStatus(EJobStatus status)
        {
            ERestoreStatus retStatus = ERestoreStatus.ANY;

            switch (status)
            {
                case EJobStatus.Waiting:
                case EJobStatus.Running:
                case EJobStatus.Pending:
                case EJobStatus.PelveVelIntervention:
                case EJobStatus.JobManagerRestoreInitiated:
                case EJobStatus.DownloadSucceeded:
                    retStatus = ERestoreStatus.Submitted_for_viewing;
                    break;
                case EJobStatus.Completed:
                case EJobStatus.CompletedwithErrors:
                    retStatus = ERestoreStatus.Restore_completed;
                    break;
                case EJobStatus.Suspended:
                    retStatus = ERestoreStatus.Suspended;
                    break;
                case EJobStatus.Failed:
                    retStatus = ERestoreStatus.Failed;
                    break;
                case EJobStatus.Killed:
                    retStatus = ERestoreStatus.Killed;
                    break;
                // These statuses, and any status not listed here, leave retStatus at ANY (-1),
                // which callers receive as "no matching restore status".
                case EJobStatus.Queued:
                case EJobStatus.NA:
                case EJobStatus.Skipped:
                case EJobStatus.Failedtoscheduleocal:
                case EJobStatus.Schedulingocal:
                case EJobStatus.OcalscheduleError:
                case EJobStatus.Networkerror:
                case EJobStatus.All:
                default:
                    break;
            }
            return retStatus;
        }

        /// <summary>
        /// Returns null instead of an empty list when the job id is not positive, when there are no
        /// rows, or on any error. A job id of 0 or less throws inside the try block, so it is
        /// logged and returns null rather than reaching the caller.
        /// </summary>
        public List<DMResultSet> GetResultSetInfoFromJobId(int restoreJobId)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            List<DMResultSet> result = null;
            try
            {
                if (restoreJobId <= 0)
                {
                    throw new Exception(string.Format("Invalid restore job Id: [{0}]", restoreJobId));
                }
                log.DebugLvl("sqlResultSet::GetResultSetIDForJob", 10, string.Format("Restore job Id: {0}", restoreJobId));

                DataTable resultTable = new sqlResultSet().GetResultSetInfoFromJobId(restoreJobId);
                var rows = resultTable == null ? null : resultTable.AsEnumerable();
                // Only ResultSetID, IndexGUID and ID are filled. Field<int> throws on a database
                // null ID, and that exception is caught below, so the method returns null.
                result = rows != null && rows.Count() > 0
                    ? rows.Select(row => new DMResultSet
                    {
                        ResultSetID = row.Field<string>(Columns.ResultSetID.ToString()),
                        IndexGUID = row.Field<string>(Columns.IndexGUID.ToString()),
                        ID = row.Field<int>(Columns.ID.ToString())
                    }).ToList()
                    : null;
            }
            catch (Exception e)
            {
                log.logException("sqlResultSet::GetResultSetIDForJob", e);
            }
            return result;
        }


        /// <summary>
        /// ANY (-1) is the value MapRestoreStatusFromJMStatus returns when a job state has no
        /// restore equivalent; the other members carry the fixed integers shown.
        /// </summary>
        public enum ERestoreStatus
        {
            ANY = (int)-1,
            Not_submitted = 0,
            Submitted_for_viewing = 1,
            Ready_to_be_viewed = 2,
            Submitted_for_Restore = 3,
            Restore_completed = 4,
            Failed = 5,
            Suspended = 6,
            Killed = 7,
            Ready_to_submit = 8
        }

        /// <summary>
        /// Member names match column identifiers; ContainerID is the same column name that
        /// GetContainerGuids selects from DMContainerItem.
        /// </summary>
        public enum DMContainerItem
        {
            ContainerID,
            QueryID,
            ResultSetID,
            CreateTime,
            Attribute,
            UserGUID
        }

        public enum UpdateJobStatusSPColumn
        {
            i_RestoreJobID,
            i_OldRestoreStatus,
            i_RestoreStatus,
            i_IsJM,
            i_ResultSetID
        }

        /// <summary>
        /// A table-qualified column name, ready to be placed directly into SQL filter text.
        /// </summary>
        public static class RSFilterColumns
        {
            public const string RSCreateTime = "DMContainerItem.CreateTime";
        }

        /// <summary>
        /// A lightweight item used by GetResultSetInfoFromJobId and UpdateDBEmailRestoreToXml.
        /// GetResultSetInfoFromJobId leaves RestoreStatus and DestinationPath at their defaults.
        /// </summary>
        public class DMResultSet
        {
            public string ResultSetID;
            public int RestoreStatus;
            public string DestinationPath;
            public string IndexGUID;
            public int ID;
        }

        public enum ResultSetBulkStatusColumns
        {
            serialNumber,
            ResultSetId,
            CommCellNumber,
            aFileId,
            aFileOffSet,
            restoreStatus,
            ContainerList,
            TagGUIDList
        }

        public enum ERMStatus
        {
            ERM_Success = 8,
            ERM_Failed = 9
        }

        public enum MetaDataColumns
        {
            Comment
        }
    }
}

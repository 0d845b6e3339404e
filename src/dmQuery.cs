/*
 * Manages saved and session search queries. Most methods build a sqlQuery or csQuery around the
 * current record and delegate to it, while the constructors stamp a new record with a fresh id and
 * timestamps. migrateQueries has its own logic: it pages through legacy queries, converts each
 * stored SearchRequest XML to the new format with SearchRequestConverter and writes the result
 * back, recording a failure reason for any query it cannot convert.
 */
#region Using Directives
using System;

using System.Data.Common;
using System.Data;

using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB.dmInterface;
using DM2WebLib.Utils;
using DM2WebLib;
using DM2WebLib.Enums;
using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;

#endregion Using Directives

namespace DM2WebDB
{
    public class dmQuery : dbBase,IdmQuery
    {
        public enum Columns // Order of the columns is important & Should be maintained as per Entity DB table QUERY.
        {
            QueryID = 0,
            UserGUID,
            SessionID,
            QueryName,
            SearchTerms,
            Query,
            CreateTime,
            Attribute,
            Comments,
            CommentsTime,
            QuerySummary,
            DorneNiaContainerGuid,
            TotalHits,
            IsLegacyQuery,
            CustomOperation
        };

        public enum PagingColumns
        {
            Offset=0,
            Limit,
            OrderByClause,
            Count
        };

        /// <summary>
        /// Values are distinct powers of two, so each attribute occupies its own bit and several
        /// can be combined.
        /// </summary>
        public enum DMQueryAttributes
        {
            None = 0,
            UserSaved = 1,
            MarkDeleted = 2,
            QueryTemplate = 4,
        };


        #region Constructors

        /// <summary>
        /// A new query gets a random GUID as QueryID and the current local time, formatted
        /// yyyy-MM-dd HH:mm:ss, as both CreateTime and CommentsTime; QuerySummary starts as an
        /// empty string rather than unset.
        /// </summary>
        public dmQuery():base()
        {
            this[Columns.QueryID.ToString()] = Guid.NewGuid().ToString();
            this[Columns.CreateTime.ToString()] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this[Columns.CommentsTime.ToString()] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this[Columns.QuerySummary.ToString()] = "";
        }
        /// <summary>
        /// this() runs first, so keys copied from v overwrite the generated id and timestamps,
        /// while any default that v lacks keeps its generated value.
        /// </summary>
        public dmQuery(dbBase v):this()
        {
            foreach (string key in v.dmKeys())
            {
                this[key]=v[key];
            }
        }
        #endregion Constructors

        public static IdmQuery instance()
        {
            return new dmQuery();
        }

        public static IdmQuery instance(dbBase v)
        {
            return new dmQuery(v);
        }

        public int getUserQueryCount(string userGUID)
        {
            return new sqlQuery(this).getCount(userGUID, 1);
        }

        /// <summary>
        /// True when any row exists for that user and name under the None attribute; the session
        /// id, query id and set id arguments are passed empty.
        /// </summary>
        public bool IsQuerySaved(string userGUID, string queryName)
        {
            DataTable queryTable = new sqlQuery(this).Select(userGUID, string.Empty, string.Empty, queryName, dmQuery.DMQueryAttributes.None, string.Empty);
            return (queryTable != null && queryTable.Rows != null && queryTable.Rows.Count > 0);
        }
        
        public DataTable Select(string userGUID, dmQuery.DMQueryAttributes attr,string dorneNiaContainerGuid)
        {
            return new sqlQuery(this).Select(userGUID, attr, dorneNiaContainerGuid);
        }
        public DataTable Select(string userGUID, dmQuery.DMQueryAttributes attr, string dorneNiaContainerGuid, int offset, int limit, bool? legacyQueryStatus, ref int totalCount, string customOperation)
        {
            return new sqlQuery(this).Select(userGUID, attr, dorneNiaContainerGuid, offset, limit, legacyQueryStatus, ref totalCount, customOperation);
        }

        public DataTable Select(string userGUID, string sessionID, string queryID,dmQuery.DMQueryAttributes attr)
        {
            return new sqlQuery(this).Select(userGUID, sessionID, queryID, string.Empty, attr, string.Empty);
        }

        public DataTable Select(string userGUID, string queryName, dmQuery.DMQueryAttributes attr,string querySetID)
        {
            return new sqlQuery(this).Select(userGUID, string.Empty, string.Empty, queryName, attr, querySetID);
        }

        /// <summary>
        /// Passes true for setOrClear, the flag that UpdateAttribute lets the caller choose.
        /// </summary>
        public bool Update(string queryID, string newQueryName, string comments, string QuerySummary,dmQuery.DMQueryAttributes attr)
        {
            return new sqlQuery(this).Update(queryID, newQueryName, comments, QuerySummary, attr, true);
        }
        /// <summary>
        /// Null name, comments and summary are passed, so only the attribute change is requested.
        /// </summary>
        public bool UpdateAttribute(string queryID, dmQuery.DMQueryAttributes attr, bool setOrClear)
        {
            return new sqlQuery(this).Update(queryID, null, null, null, attr, setOrClear);
        }
        
        public bool Insert(DbConnection conn)
        {
            sqlQuery sqlQueryObj = new sqlQuery(this);
            
            return sqlQueryObj.Insert(conn);
        }
        public bool Delete(DbConnection conn)
        {
            sqlQuery sqlQueryObj = new sqlQuery(this);

            return sqlQueryObj.Delete(conn);
        }

        public bool AuditSearchQuery(string userGUID, string searchQuery)
        {
            return new csQuery(this).AuditSearchQuery(userGUID, searchQuery);
        }

        public bool UpdateQueryHits(string queryId, long hits)
        {
            return new sqlQuery(this).UpdateHits(queryId, hits);
        }

        public bool UpdateSetForUserQueries(string querySetID, string userGuid)
        {
            return new sqlQuery(this).UpdateSetForUserQueries(querySetID, userGuid);
        }

        public bool UpdateQuery(string queryId, string queryXml, string legacyQuery, string failureReason)
        {
            return new sqlQuery(this).UpdateQuery(queryId, queryXml, legacyQuery, failureReason);
        }

        public bool UpdateSearchQuery(string userGuid, string sessionID, string searchTerms, string queryXml, string queryId)
        {
            return new sqlQuery(this).UpdateSearchQuery(userGuid, sessionID, searchTerms, queryXml, queryId);
        }

        /// <summary>
        /// Same lookup as the overload below, with no datasource, plan or crawl filters and with
        /// default sorting; the two total counts are discarded.
        /// </summary>
        public DataTable EDiscoveryGetNodes(int clientId, int clientGroup, int userId, int offset = 0, int limit = 0, string clientNameFilter="", int clientGroupFilter=0)
        {
            int t1, t2;
            return new csQuery(this).EDiscoveryGetNodes(clientId, clientGroup, userId, out t1, out t2, offset, limit, clientNameFilter, clientGroupFilter, "", "", "", "", 0, 0);
        }

        public DataTable EDiscoveryGetNodes(int clientId, int clientGroup, int userId, out int totalClientCount, out int totalDsCount, int offset = 0, int limit = 0, string clientNameFilter = "", int clientGroupFilter = 0, string datasourceType = "", string dsDisplayNameFilter = "",
                                            string planNameFilter = "", string crawlType = "", int sortBy = 0, int sortDir = 0)
        {
            return new csQuery(this).EDiscoveryGetNodes(clientId, clientGroup, userId, out totalClientCount, out totalDsCount, offset, limit, clientNameFilter, clientGroupFilter, datasourceType, dsDisplayNameFilter, planNameFilter, crawlType, sortBy, sortDir);
        }
        /// <summary>
        /// Returns FAILURE if any query failed to convert or update, and SUCCESS otherwise; a
        /// failure does not stop the remaining queries from being processed.
        /// </summary>
        public ProcessExitCode migrateQueries()
        {
            //Migrate Query and update dmquoted query
            dmQuery dmQueryObj = new dmQuery();
            DataTable dmQueryTable = null;

            // A migrated query no longer shows up in the legacy-only select (legacyQueryStatus
            // true); offset steps past each query that failed and so still shows up.
            int offset = 0,limit=10;
            ProcessExitCode processCode = ProcessExitCode.SUCCESS;
            do{
                int totalCount = 0;
                // Each pass asks for up to 10 legacy queries starting at offset. For example, if 2
                // of the first 10 fail, offset is 2 on the next pass, so those two are skipped.
                // The loop ends when a pass returns no rows.
                dmQueryTable = dmQueryObj.Select(string.Empty, DMQueryAttributes.None,string.Empty, offset, limit, true,ref totalCount,null);

                int queryTableRows = dmQueryTable != null ? dmQueryTable.Rows.Count : 0;
                if (queryTableRows > 0)
                    LogUtil.getLogger().DebugLvl("dmQuery.migrateQueries", 2, "Retreived #{0} legacy queries from DMQuery.", queryTableRows);
                else
                    LogUtil.getLogger().DebugLvl("dmQuery.migrateQueries", 2, "No legacy queries found from DMQuery.", queryTableRows);

                if (dmQueryTable != null && dmQueryTable.Rows.Count > 0)
                {
                    for (int queryCount = 0; queryCount < dmQueryTable.Rows.Count; queryCount++)
                    {
                        string legacyQueryXml = string.Empty, queryId = string.Empty, encodedQuery = string.Empty;

                        try
                        {
                            legacyQueryXml = dmQueryTable.Rows[queryCount][Columns.Query.ToString()].ToString();
                            queryId = dmQueryTable.Rows[queryCount][Columns.QueryID.ToString()].ToString();
                            // Keeps the original legacy XML, which is stored alongside the
                            // converted query on success and written back as the query on failure.
                            encodedQuery = legacyQueryXml;

                            SearchRequest searchRequestForLegacyQuery = new SearchRequest();
                            // Any exception from parsing or converting the stored XML lands in the
                            // catch below, which marks this query as failed.
                            searchRequestForLegacyQuery = (SearchRequest)XmlManagedMsg.XMLDecoder.ReadXml(legacyQueryXml, searchRequestForLegacyQuery);

                            LogUtil.getLogger().DebugLvl("dmQuery.migrateQueries", 4, "Attempting Migrating Query for QueryId = [{0}].", queryId);

                            //Convert to new format and update query
                            legacyQueryXml = XMLHelper.encode(new SearchRequestConverter(searchRequestForLegacyQuery).getNewRequest());

                            // The converted XML is passed as queryXml, the original as
                            // legacyQuery, and an empty failure reason.
                            if (dmQueryObj.UpdateQuery(queryId, legacyQueryXml, encodedQuery, string.Empty))
                            {
                                LogUtil.getLogger().DebugLvl("dmQuery.migrateQueries", 4, "Migrating Query for QueryId = [{0}] is successful.", queryId);
                            }
                            else
                            {
                                processCode = ProcessExitCode.FAILURE;
                                offset++;
                                LogUtil.getLogger().DebugLvl("dmQuery.migrateQueries", 4, "Updating Migrated Query for QueryId = [{0}] has failed", queryId);
                            }
                        }
                        catch (Exception e)
                        {
                            processCode = ProcessExitCode.FAILURE;
                            offset++;
                            LogUtil.getLogger().DebugLvl("dmQuery.migrateQueries", 4, "Migrating Query for QueryId = [{0}] has failed", queryId);
                            LogUtil.getLogger().logException("dmQuery.migrateQueries", e);

                            // Writes the original XML back with an empty legacy field and the
                            // exception message as the failure reason. This update is wrapped on
                            // its own, so a second failure is only logged and the loop moves on to
                            // the next row.
                            try
                            {
                                dmQueryObj.UpdateQuery(queryId, encodedQuery, string.Empty, e.Message);
                            }
                            catch (Exception updateException)
                            {
                                LogUtil.getLogger().logException("dmQuery.migrateQueries.catch", updateException);
                            }
                        }
                    }
                }
            } while (dmQueryTable != null && dmQueryTable.Rows != null && dmQueryTable.Rows.Count > 0);
            return processCode;
        }
    }
}

/*
 * Wraps SQL Server stored procedures and parameterized text commands for three kinds of records:
 * panel column configuration, saved queries and restore jobs. Each class derives from sqlBase and
 * can be built from a dbBase instance, copying column values into its own indexer; Insert and
 * Delete later read those values back to fill command parameters. Every method builds a SqlCommand
 * and hands it to sqlBase's doSelectCommand, which returns a DataTable, or to doCommand, which
 * runs a non-query. Update, UpdateHits, Insert, Delete, the paged Select and UpdateJobStatus catch
 * exceptions, log them and return false or null; the other methods let exceptions from the helpers
 * pass to the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Data.SqlClient;
using System.Xml.Linq;
using DM2WebLib;
using DM2WebLib.Utils;
namespace DM2WebDB
{
	namespace SQL2005
	{
		/// <summary>
		/// Reads which columns a panel shows, per site mode, through two stored procedures; it
		/// holds no state beyond what the dbBase constructor copies in.
		/// </summary>
		internal sealed class sqlPanelColumnConfig : sqlBase
		{
			/// <summary>
			/// Default Constructor
			/// </summary>
			internal sqlPanelColumnConfig()
			{
			}
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="v">Instance of dbBase</param>
			internal sqlPanelColumnConfig(dbBase v)
			{
				// Only names in dmPanelColumnConfig.Columns are copied, and only when the source
				// value is non-null, so other keys on v are ignored and null columns stay unset
				// here.
				foreach (string col in Enum.GetNames(typeof(dmPanelColumnConfig.Columns)))
				{
					if (v[col] != null)
					{
						this[col] = v[col];
					}
				}
			}
			
			/// <summary>
			/// Select ByName and returns the Panel Column Config if any
			/// </summary>
			/// <param name="siteMode">Site Mode</param>
			/// <param name="panelType">Selected Panel Type</param>
			/// <returns> DataTable Object</returns>
			internal DataTable Select(string siteMode, string panelType)
			{
				LogUtil.getLogger().DebugLvl("sqlPanelColumnConfig::Select", 5,"Received Parameters: SiteMode[{0}], PanelType[{1}]", siteMode, panelType);
				SqlCommand cmd = new SqlCommand("sp_dm2_GetPaneltoColumnConfig") {CommandType = CommandType.StoredProcedure};
				cmd.Parameters.AddWithValue("@i_SiteMode ", siteMode);
				cmd.Parameters.AddWithValue("@i_Name", panelType);
				// No connection is passed, so the select runs however sqlBase.doSelectCommand
				// obtains one.
				return sqlBase.doSelectCommand(cmd);
			}
			/// <summary>
			/// Get Custom Columns based on Site Mode
			/// </summary>
			/// <param name="siteModeValue">>Site Mode</param>
			/// <returns> DataTable Object</returns>
			internal DataTable SelectCustomColumns(int siteModeValue)
			{
				var logger = LogUtil.getLogger();
				SqlCommand cmd = new SqlCommand("sp_dm2_GetDynamicDisplayColumns") {CommandType = CommandType.StoredProcedure};
				// Unlike Select, the site mode is sent here as an integer value rather than a
				// string.
				cmd.Parameters.AddWithValue("@i_SiteMode ", siteModeValue);
				return sqlBase.doSelectCommand(cmd);
			}
		}
		/// <summary>
		/// Saved-query access: per-query updates and inserts, deletes, counts, and lookups by user,
		/// session, container or page.
		/// </summary>
		internal sealed class sqlQuery: sqlBase
		{
			/// <summary>
			/// Default Constructor
			/// </summary>
			internal sqlQuery() { }
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="v">Instance of dbBase</param>
			internal sqlQuery(dbBase v)
			{
				// Same filtering as the panel config constructor: only dmQuery.Columns names with
				// non-null values are taken from v.
				foreach (string col in Enum.GetNames(typeof(dmQuery.Columns)))
				{
					if (v[col] != null)
					{
						this[col] = v[col];
					}
				}
			}
			/// <summary>
			/// Update rename/clear query attribute for a query input
			/// </summary>
			/// <param name="queryId">Query GUID</param>
			/// <param name="newQueryName">Rename name or clear name based on attributes</param>
			/// <param name="attr">Attribute value</param>
			/// <param name="setOrClear">set or clear</param>
			/// <param name="comments">Query Coment</param>
			/// <param name="QuerySummary">Summary of Query Objects</param>
			/// <returns>True on success else false</returns>
			internal bool Update(string queryId, string newQueryName, string comments,string QuerySummary, dmQuery.DMQueryAttributes attr, bool setOrClear)
			{
				var logger = LogUtil.getLogger();
				// A null or empty id returns false before any logging or database work.
				if (queryId == null || queryId.Length <= 0) { return false; }
				// Null text inputs become empty strings, so the procedure receives an empty value
				// rather than a missing parameter.
				if (newQueryName == null) { newQueryName = ""; }
				if (comments == null) { comments = ""; }
				if (QuerySummary == null) { QuerySummary = ""; }
				logger.DebugLvl("sqlQuery::Update", 5, "Received Parameters: queryId[{0}], newQueryName[{1}], comments[{2}], attr[{3}], setOrClear[{4}]", queryId, newQueryName, comments, (int)attr, setOrClear);
				try
				{
					SqlCommand cmd = new SqlCommand("sp_dm2_UpdateQuery") {CommandType = CommandType.StoredProcedure};
					// Parameter names come from enum member names with an "@i_" prefix, e.g.
					// Columns.QueryID gives "@i_QueryID"; renaming an enum member changes the name
					// the procedure must accept.
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.QueryID.ToString(), queryId);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.QueryName.ToString(), newQueryName);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.Comments.ToString(), comments);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.QuerySummary.ToString(), QuerySummary);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.Attribute.ToString(), (int)attr);
					// The flag is sent as 1 for set and 0 for clear, together with the attribute
					// bits as an int.
					cmd.Parameters.AddWithValue("@i_SetOrClear", setOrClear ? 1 : 0);
					// A null connection is passed, so this call does not join any connection the
					// caller holds.
					doCommand(cmd, (DbConnection)null);
				}
				catch (Exception ex)
				{
					logger.Error("sqlQuery::Update", "Failed to execute the command [sp_dm2_UpdateQuery].");
					logger.Error("sqlQuery::Update", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
					logger.DebugLvl("sqlQuery::Update", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
					if (ex.InnerException != null)
					{
						logger.Error("sqlQuery::Update", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
						logger.DebugLvl("sqlQuery::Update", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
					}
					// Any failure is logged with its inner exception and reported only as false.
					return false;
				}
				return true;
			}
			/// <summary>
			/// Update total hits for a query input
			/// </summary>
			/// <param name="queryId">Query GUID</param>
			/// <param name="hits">Hit count</param>
			/// <returns>True on success else false</returns>
			internal bool UpdateHits(string queryId, long hits)
			{
				var logger = LogUtil.getLogger();
				if (queryId == null || queryId.Length <= 0) { return false; }
				logger.DebugLvl("sqlQuery::Update", 5, "Received Parameters: queryId[{0}], hits[{1}]", queryId, hits);
				// Declared outside the try so the catch block can log the SQL text that failed.
				string sql = string.Empty;
				try
				{
					// The placeholders must match the names built below from the enum,
					// "@i_TotalHits" and "@i_QueryID", or the command would fail for an unbound
					// parameter.
					sql = "UPDATE DMQuery SET TotalHits = @i_TotalHits WHERE QueryId = @i_QueryID";
					SqlCommand cmd = new SqlCommand(sql) {CommandType = CommandType.Text};
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.QueryID.ToString(), queryId);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.TotalHits.ToString(), hits);
					doCommand(cmd, (DbConnection)null);
				}
				catch (Exception ex)
				{
					logger.Error("sqlQuery::Update", "Failed to execute the SQL: [{0}].", sql);
					logger.Error("sqlQuery::Update", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
					logger.DebugLvl("sqlQuery::Update", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
					if (ex.InnerException != null)
					{
						logger.Error("sqlQuery::Update", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
						logger.DebugLvl("sqlQuery::Update", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
					}
					return false;
				}
				return true;
			}
			/// <summary>
			/// Insert a dmQuery object into the database
			/// </summary>
			/// <param name="conn">Connection</param>
			/// <returns>True on success else false</returns>
			internal bool Insert(DbConnection conn)
			{
				var logger = LogUtil.getLogger();
				try
				{
					// Sends one "@i_"+column parameter for each dmQuery.Columns name that has a
					// non-null value on this instance; unset columns are not sent at all.
					SqlCommand cmd = new SqlCommand("sp_dm2_AddQuery");
					cmd.CommandType = CommandType.StoredProcedure;
					foreach (string col in Enum.GetNames(typeof(dmQuery.Columns)))
					{
						if (this[col] != null)
						{
							cmd.Parameters.AddWithValue("@i_" + col, this[col]);
						}
					}
					// Uses the caller's connection, so the insert runs on whatever connection the
					// caller supplies, unlike Update.
					doCommand(cmd, conn);
				}
				catch (Exception ex)
				{
					logger.Error("sqlQuery::Insert", "Failed to execute the command [sp_dm2_AddQuery].");
					logger.Error("sqlQuery::Insert", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
					logger.DebugLvl("sqlQuery::Insert", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
					if (ex.InnerException != null)
					{
						logger.Error("sqlQuery::Insert", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
						logger.DebugLvl("sqlQuery::Insert", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
					}
					return false;
				}
				return true;
			}
			/// <summary>
			/// Delete a dmQuery object from the database
			/// </summary>
			/// <param name="conn">Connection</param>
			/// <returns>True on success else false</returns>
			internal bool Delete(DbConnection conn)
			{
				var logger = LogUtil.getLogger();
				// The id to delete is read from this instance's QueryID column, typically filled
				// by the dbBase constructor.
				logger.DebugLvl("sqlQuery::Delete", 5, "Received Parameters: QueryId[{0}]", this[dmQuery.Columns.QueryID.ToString()]);
				try
				{
					SqlCommand cmd = new SqlCommand("sp_dm2_PruneQuery") {CommandType = CommandType.StoredProcedure};
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.QueryID.ToString(), this[dmQuery.Columns.QueryID.ToString()]);
					doCommand(cmd, conn);
				}
				catch (Exception ex)
				{
					logger.Error("sqlQuery::Delete", "Failed to execute the command [sp_dm2_PruneQuery].");
					logger.Error("sqlQuery::Delete", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
					logger.DebugLvl("sqlQuery::Delete", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
					if (ex.InnerException != null)
					{
						logger.Error("sqlQuery::Delete", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
						logger.DebugLvl("sqlQuery::Delete", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
					}
					return false;
				}
				return true;
			}

			/// <summary>
			/// Counts saved queries for one user with exactly the given attribute value; returns 0
			/// when the select yields no rows.
			/// </summary>
			internal int getCount(string userGUID, int attribute)
			{
				var logger = LogUtil.getLogger();
				int count = 0;
				// A null user becomes an empty string, which only matches rows whose UserGUID is
				// empty.
				if (userGUID == null) { userGUID = ""; }
				logger.DebugLvl("sqlQuery::getCount", 5, "Received Parameters: userGUID[{0}]", userGUID);
				SqlCommand cmd = new SqlCommand("SELECT Count(*) FROM DMQUERY WHERE UserGUID = @UserGUID AND Attribute = @attribute") {CommandType = CommandType.Text};
				cmd.Parameters.AddWithValue("@UserGUID", userGUID);
				cmd.Parameters.AddWithValue("@attribute", attribute);
				DataTable dataTable = doSelectCommand(cmd);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					// The scalar is turned into text and parsed; a DBNull gives an empty string,
					// parsing fails and count stays 0.
					int.TryParse(Convert.ToString(dataTable.Rows[0][0]), out count);
				}
				return count;
			}
			
			/// <summary>
			/// Select dmQuery objects in database for the specified GUID and Search Object
			/// </summary>
			/// <param name="userGUID">User GUID</param>
			/// <param name="sessionID">Session ID</param>
			/// <param name="queryID">Query GUID</param>
			/// <param name="queryName">>Query Name</param>
			/// <param name="attr">Attribute</param>
			/// <param name="querySetID">QuerySet ID</param>
			/// <returns>DataTable</returns>
			internal DataTable Select(string userGUID, string sessionID, string queryID, string queryName, dmQuery.DMQueryAttributes attr, string querySetID)
			{
				// Every text filter defaults to an empty string when null, so the procedure always
				// receives all six parameters.
				var logger = LogUtil.getLogger();
				if (userGUID == null) { userGUID = ""; }
				if (sessionID == null) { sessionID = ""; }
				if (queryID == null) { queryID = ""; }
				if (queryName == null) { queryName = ""; }
				if (querySetID == null) { querySetID = ""; }
				logger.DebugLvl("sqlQuery::Select", 5, "Received Parameters: userGUID[{0}], sessionID[{1}], queryID[{2}], queryName[{3}], attr[{4}], querySetID[{5}]", userGUID, sessionID, queryID, queryName, (int)attr, querySetID);
				SqlCommand cmd = new SqlCommand("sp_dm2_GetQuery") {CommandType = CommandType.StoredProcedure};
				cmd.Parameters.AddWithValue("@i_UserGUID", userGUID);
				cmd.Parameters.AddWithValue("@i_SessionID", sessionID);
				cmd.Parameters.AddWithValue("@i_QueryID", queryID);
				cmd.Parameters.AddWithValue("@i_QueryName", queryName);
				cmd.Parameters.AddWithValue("@i_Attribute", (int)attr);
				// The query set id is sent under the container GUID parameter name.
				cmd.Parameters.AddWithValue("@i_DorneNiaContainerGuid", querySetID);
				return doSelectCommand(cmd);
			}

			/// <summary>
			/// Select dmQuery objects in database for a specified GUID without pagination
			/// </summary>
			/// <param name="userGUID">User GUID</param>
			/// <param name="attr">DMQueryAttributes</param>
			/// <param name="dorneNiaContainerGuid">Container GUID</param>
			/// <returns>DataTable</returns>
			internal DataTable Select(string userGUID, dmQuery.DMQueryAttributes attr, string dorneNiaContainerGuid)
			{
				// Unpaged form: -1 for page index and size, null legacy filter and no custom
				// operation; the total count written to i is discarded.
				int i = 0;
				return Select(userGUID, attr, dorneNiaContainerGuid, -1, -1, null, ref i, null);
			}
			
			/// <summary>
			/// Select dmQuery object in database for a specified GUID
			/// </summary>
			/// <param name="userGUID">User GUID</param>
			/// <param name="attr">DMQueryAttributes</param>
			/// <param name="dorneNiaContainerGuid">Container GUID</param>
			/// <param name="pageIndex">Page index if using pagination</param>
			/// <param name="legacyQueryStatus">Select legacy queries only if set to true</param>
			/// <param name="pageSize">Page size if using pagination</param>
			/// <param name="totalCount">Receives the total count of matching queries</param>
			/// <param name="customOperation">Custom operation passed to the procedure</param>
			/// <returns>DataTable object</returns>
			internal DataTable Select(string userGUID, dmQuery.DMQueryAttributes attr, string dorneNiaContainerGuid, int pageIndex, int pageSize, bool? legacyQueryStatus, ref int totalCount, string customOperation)
			{
				// Returns null on failure; totalCount is left as passed in if the exception
				// happens before the output value is read.
				var logger = LogUtil.getLogger();
				if (userGUID == null) { userGUID = ""; }
				if (dorneNiaContainerGuid == null) { dorneNiaContainerGuid = ""; }
				logger.DebugLvl("sqlQuery::Select", 5, "Received Parameters: userGUID[{0}], attribute [{1}]dorneNiaContainerGuid[{2}]", userGUID, (int)attr, dorneNiaContainerGuid);
				try
				{
					SqlCommand cmd = new SqlCommand("sp_dm2_GetQueries");
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.UserGUID.ToString(), userGUID);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.Attribute.ToString(), (int)attr);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.DorneNiaContainerGuid.ToString(), dorneNiaContainerGuid);
					// Page index and size go into the Offset and Limit parameters unchanged; the
					// unpaged overload sends -1 for both.
					cmd.Parameters.AddWithValue("@i_" + dmQuery.PagingColumns.Offset.ToString(), pageIndex);
					cmd.Parameters.AddWithValue("@i_" + dmQuery.PagingColumns.Limit.ToString(), pageSize);
					// Three-state filter: null sends -1, true sends 1, false sends 0.
					cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.IsLegacyQuery.ToString(),
						legacyQueryStatus.HasValue ? (legacyQueryStatus == true ? 1 : 0) : -1);
					// The order-by parameter is always sent empty.
					cmd.Parameters.AddWithValue("@i_" + dmQuery.PagingColumns.OrderByClause.ToString(), "");
					// A null or empty custom operation is sent as an empty string, so the
					// parameter is always present.
					if (!string.IsNullOrEmpty(customOperation))
					{
						cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.CustomOperation.ToString(), customOperation);
					}
					else
					{
						cmd.Parameters.AddWithValue("@i_" + dmQuery.Columns.CustomOperation.ToString(), "");
					}
                    // Output parameter through which the procedure returns the total number of
                    // matching queries, independent of the page size.
                    SqlParameter output = new SqlParameter("@o_" + dmQuery.PagingColumns.Count.ToString(), SqlDbType.Int);
					output.Value = 0;
					output.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(output);
					DataTable dt = sqlBase.doSelectCommand(cmd);
					// Read only after the select has run, because the procedure sets it during
					// execution; a DBNull value would make Convert.ToInt32 throw, and the catch
					// then returns null.
					totalCount = Convert.ToInt32(output.Value);
					logger.DebugLvl("sqlQuery::Select", 5, "Total count:" + totalCount);
					return dt;
				}
				catch (Exception e)
				{
					// Logging goes through sqlBase's LogCommandError helper rather than the inline
					// logging used in Update and Insert.
					LogCommandError("sp_dm2_GetQueries", e, logger, "sqlQuery::Select");
				}
				return null;
			}

			/// <summary>
			/// Overwrites a query's XML, legacy text and upgrade failure reason in one text
			/// statement; inputs are not null-checked, and the result is whatever doCommand
			/// returns.
			/// </summary>
			internal bool UpdateQuery(string queryId, string queryXml,string legacyQuery, string failureReason)
			{
				LogUtil.getLogger().DebugLvl("sqlQuery::UpdateQuery", 5, "Received Parameters: queryId[{0}], queryXml [{1}], legacyQuery[{2}], failureReason [{3}]",queryId, queryXml,legacyQuery,failureReason);
				SqlCommand cmd = new SqlCommand("UPDATE DMQuery SET Query = @queryXml, LegacyQuery = @legacyQuery , UpgradeFailReason = @failureReason  WHERE QueryID = @queryId ") { CommandType = CommandType.Text };
				cmd.Parameters.AddWithValue("@queryXml", queryXml);
				cmd.Parameters.AddWithValue("@legacyQuery", legacyQuery);
				cmd.Parameters.AddWithValue("@failureReason", failureReason);
				cmd.Parameters.AddWithValue("@queryId", queryId);
				return doCommand(cmd);
			}

			/// <summary>
			/// Reassigns a query to another user and session and replaces its search terms and XML;
			/// the query id selects the single row to change.
			/// </summary>
			internal bool UpdateSearchQuery(string userGuid, string sessionID, string searchTerms, string queryXml, string queryId)
			{
				LogUtil.getLogger().DebugLvl("sqlQuery::UpdateSearchQuery", 4, "Received Parameters: userGuid[{0}], sessionID [{1}], searchTerms[{2}], queryXml [{3}], queryId [{4}]", userGuid, sessionID, searchTerms, queryXml, queryId);
				SqlCommand cmd = new SqlCommand("UPDATE DMQuery SET UserGUID = @userGuid, SessionID = @sessionID , SearchTerms = @searchTerms, Query = @queryXml WHERE QueryID = @queryId ") { CommandType = CommandType.Text };
				cmd.Parameters.AddWithValue("@userGuid", userGuid);
				cmd.Parameters.AddWithValue("@sessionID", sessionID);
				cmd.Parameters.AddWithValue("@searchTerms", searchTerms);
				cmd.Parameters.AddWithValue("@queryXml", queryXml);
				cmd.Parameters.AddWithValue("@queryId", queryId);
				return doCommand(cmd);
			}

			/// <summary>
			/// Moves a user's queries into a set.
			/// </summary>
			internal bool UpdateSetForUserQueries(string querySetID, string userGuid)
			{
				LogUtil.getLogger().DebugLvl("sqlQuery::UpdateSetForUserQueries", 5, "Received Parameters: querySetID[{0}], userGuid [{1}]", querySetID, userGuid);
				// Only rows whose container is null or empty are changed, so queries already in a
				// set keep it; the command type stays at SqlCommand's default, Text.
				SqlCommand cmd = new SqlCommand("UPDATE DMQuery SET DorneNiaContainerGuid = @querySetID WHERE UserGUID = @userGuid AND ISNULL(DorneNiaContainerGuid, '') = ''");
							   cmd.Parameters.AddWithValue("@querySetID", querySetID);
			    cmd.Parameters.AddWithValue("@userGuid", userGuid);
				return doCommand(cmd);				
			}
		}
		/// <summary>
		/// Reads restore jobs and pushes job status changes to the result-set layer.
		/// </summary>
		internal sealed class sqlRestoreJob : sqlBase
		{
			/// <summary>
			/// The member names match the parameter names Select sends, without the "@" sign.
			/// </summary>
			enum columns
			{
				i_RestoreJobID,
				i_UserGUID,
				i_RestoreStatus,
				i_withInHours,
				i_containerIdList,
				i_resultSetIDs
			}
			internal sqlRestoreJob() { }
			internal sqlRestoreJob(dbBase v)
			{
				// Copies every key v reports, null values included, unlike the filtered copies in
				// the other two classes.
				foreach (string col in v.dmKeys())
				{
					this[col] = v[col];
				}
			}

			internal DataTable Select(string userGUID, string containerIdList, int jobID, dmResultSet.ERestoreStatus status, int withInHours,string resultSetIds)
			{
				var logger = LogUtil.getLogger();
				// Zero or negative ids are sent as 0, e.g. -5 becomes 0.
				if (jobID <= 0) { jobID = 0; }
				// A null user becomes an empty string; containerIdList and resultSetIds are not
				// defaulted but dropped below.
				if (userGUID == null) {userGUID = "";}
				logger.DebugLvl("sqlRestoreJob::Select", 5, "Received Parameters: userGUID[{0}], jobID[{1}], status[{2}],resultSetIds:[{4}],containerIdList:[{3}]",
					userGUID, jobID, (int) status, containerIdList,resultSetIds);
				SqlCommand cmd = new SqlCommand("sp_dm2_GetRestoreJob");
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@i_RestoreJobID", jobID);
				cmd.Parameters.AddWithValue("@i_UserGUID", userGUID);
				cmd.Parameters.AddWithValue("@i_RestoreStatus", (int)status);
				cmd.Parameters.AddWithValue("@i_withInHours", withInHours);
				// Each optional list is sent only when non-empty; otherwise the parameter is left
				// out of the call.
				if(!string.IsNullOrEmpty(containerIdList))
				{
					cmd.Parameters.AddWithValue("@i_containerIdList", containerIdList);
				}
				if (!string.IsNullOrEmpty(resultSetIds))
				{
					cmd.Parameters.AddWithValue("@i_resultSetIDs", resultSetIds);
				}
				return doSelectCommand(cmd);
			}
			/// <summary>
			/// Sends the status of every row in one bulk call, encoded as XML; a null or empty
			/// table skips the call and still returns true.
			/// </summary>
			internal bool UpdateJobStatus(DataTable dt)
			{
				var logger = LogUtil.getLogger();
				try
				{
					if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
					{
						// Every job element gets the same old status of -1 and job-manager flag of
						// 1.
						int oldStatus = -1;
						int isJM = 1;
						// Each row becomes one element, e.g. id 7 with status 3 gives JobStatus
						// with i_RestoreJobID="7", i_OldRestoreStatus="-1", i_RestoreStatus="3"
						// and i_IsJM="1"; null fields read as 0 and rows whose id is 0 or less are
						// dropped, so an all-dropped table still sends an empty JobStatusList.
						string xml =
						new XElement("JobStatusList",
						(
							from row in dt.Rows.Cast<DataRow>()
							let jobId = row.Field<Nullable<int>>(dmRestoreJob.Columns.RestoreJobId.ToString()).GetValueOrDefault()
							let status = row.Field<Nullable<int>>(dmRestoreJob.Columns.Status.ToString()).GetValueOrDefault()
							where jobId > 0
							select new XElement("JobStatus"
								, new XAttribute(dmResultSet.UpdateJobStatusSPColumn.i_RestoreJobID.ToString(), jobId)
								, new XAttribute(dmResultSet.UpdateJobStatusSPColumn.i_OldRestoreStatus.ToString(), oldStatus)
								, new XAttribute(dmResultSet.UpdateJobStatusSPColumn.i_RestoreStatus.ToString(), status)
								, new XAttribute(dmResultSet.UpdateJobStatusSPColumn.i_IsJM.ToString(), isJM)
							)
						)
						).ToString();
						logger.DebugLvl("sqlRestoreJob::UpdateJobStatus", 5, "XML: [{0}]", xml);
						// The update is done by a sqlResultSet built from this instance, and its
						// boolean result is returned as is.
						sqlResultSet rs = new sqlResultSet(this);
						return rs.UpdateJMRestoreStatusBulk(xml);
					}
				}
				catch (Exception ex)
				{
					logger.Error("sqlRestoreJob::UpdateJobStatus", "Failed to execute the command [UpdateJMRestoreStatus].");
					logger.Error("sqlRestoreJob::UpdateJobStatus", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
					logger.DebugLvl("sqlRestoreJob::UpdateJobStatus", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
					if (ex.InnerException != null)
					{
						logger.Error("sqlRestoreJob::UpdateJobStatus", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
						logger.DebugLvl("sqlRestoreJob::UpdateJobStatus", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
					}
					// Only exceptions are turned into false here; a false from
					// UpdateJMRestoreStatusBulk is passed through unlogged.
					return false;
				}
				return true;
			}
		}
	}
}

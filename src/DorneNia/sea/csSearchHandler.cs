using System;
using System.Data.SqlClient;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Data;
using static DM2WebDB.sea.dbSearchHandler;
using System.Collections.Generic;

namespace DM2WebDB.DorneNia.sea
{
    internal class csSearchHandler : csBase
    {
        /// <summary>
        /// Creates/Updates the Search View record in the database
        /// 
        /// This method has two usages:
        ///     1: Upsert of search view with new property values.
        ///     2: Upsert to update one property and fetch the other property values.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="searchView">The incoming search view object</param>
        internal DataTable UpdateSearchView(int userId, SESearchView searchView, SESearchViewStatusTypes statusType, ref int errorCode, ref string errorMessage)
        {
            string apiName = "csSearchViewHandler:UpdateSearchView";

            // data table
            DataTable dataTable = null;

            // building the sql command
            SqlCommand cmd = new SqlCommand("SEACreateSearchView");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_datasourceId", searchView.dataSourceId);
            cmd.Parameters.AddWithValue("@i_searchViewName", searchView.searchViewName);
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_viewInfo", searchView.viewInfo);
            cmd.Parameters.AddWithValue("@i_searchViewId", searchView.searchViewId);
            cmd.Parameters.AddWithValue("@i_status", (int)statusType);
            cmd.Parameters.AddWithValue("@i_attribute", searchView.attribute);

            // optional parameter
            if (searchView.referenceId > 0)
                cmd.Parameters.AddWithValue("@i_referenceId", searchView.referenceId);

            // output parameters
            SqlParameter outErrorMsg = new SqlParameter { ParameterName = "@o_errorMsg", SqlDbType = SqlDbType.NVarChar, Size = -1, Value = string.Empty, Direction = ParameterDirection.Output };
            cmd.Parameters.Add(outErrorMsg);

            // The Int output is seeded with an empty string only as a placeholder; the value is
            // read back after the call and DBNull leaves errorCode untouched.
            SqlParameter outErrorCode = new SqlParameter { ParameterName = "@o_errorCode", SqlDbType = SqlDbType.Int, Value = string.Empty, Direction = ParameterDirection.Output };
            cmd.Parameters.Add(outErrorCode);

            // fire the command
            dataTable = doSelectCommand(cmd);

            // process the output parameters
            if (outErrorMsg != null)
                errorMessage = (outErrorMsg.Value != null ? outErrorMsg.Value.ToString() : string.Empty);

            // errorCode is changed only when the procedure sets a value, so the caller's incoming
            // value survives a null result.
            if (outErrorCode != null && outErrorCode.Value != DBNull.Value)
                errorCode = Convert.ToInt32(outErrorCode.Value);

            LogUtil.getLogger().DebugLvl(apiName, 3, "Response error code [{0}], message [{1}]", errorCode, errorMessage);
            return dataTable;
        }

        /// <summary>
        /// Retrieves the search view details based on search view Ids.
        /// If no search view Ids are provided, then all the search views a user has access to, will be fetched.
        /// NOTE: This only provides the search view details. Does not provided datasources.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="searchViewIds"></param>
        /// <param name="fetchCoreInfo"></param>
        /// <returns></returns>
        internal DataTable GetSearchViewDetails(int userId, List<int> searchViewIds, bool fetchCoreInfo = false, int permissionId = 0)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            SqlCommand cmd = new SqlCommand("SEAGetSearchViewDetails") { CommandType = CommandType.StoredProcedure };
            // An empty list gives an empty string, which the procedure treats as all views the
            // user may access.
            string searchViewIdList = string.Join(",", searchViewIds);
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_searchViewIdList", searchViewIdList);
            cmd.Parameters.AddWithValue("@i_includeCoreInfo", FormatBooleanForSQL(fetchCoreInfo));
            cmd.Parameters.AddWithValue("@i_PermissionId", permissionId);
            
            var result = doSelectCommand(cmd);

            int count = result != null && result.Rows != null ? result.Rows.Count : 0;

            // Fewer rows than requested IDs is logged at level 1 so missing or inaccessible views
            // stand out; otherwise it is level 4. For 3 IDs and 2 rows, level 1 is used.
            logger.DebugLvl("csSearchHandler:GetSearchViewDetails", (count < searchViewIds.Count) ? 1 : 4,
                "Number of input search view IDs: [{0}]. Number of rows found: [{1}]. Input userid: [{2}]. Search View IDs: [{3}]",
                searchViewIds.Count, count, userId, searchViewIdList);

            return result;
        }

        /// <summary>
        /// Fetch the search view based on given search view Id
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="searchViewId"></param>
        /// <param name="statusType"></param>
        /// <param name="start"></param>
        /// <param name="batchCnt">Use -1 for all batches</param>
        /// <returns></returns>
        internal DataTable GetSearchView(int userId, int dataSourceId, int searchViewId, SESearchViewStatusTypes statusType, int start, int batchCnt, bool fetchCoreInfo, string searchViewIds, int permissionId)
        {
            // build up the sql command
            SqlCommand cmd = new SqlCommand("SEAGetSearchView");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_datasourceId", dataSourceId);
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_searchViewId", searchViewId);
            cmd.Parameters.AddWithValue("@i_status", (int)statusType);
            cmd.Parameters.AddWithValue("@i_start", start);

            // NOTE: Any value below 0 includes all batches
            if (batchCnt > 0)
                cmd.Parameters.AddWithValue("@i_batchCnt", batchCnt);

            cmd.Parameters.AddWithValue("@i_includeCoreInfo", fetchCoreInfo ? 1 : 0);
            // Null or whitespace becomes an empty string, so the parameter is always sent with a
            // non-null value.
            cmd.Parameters.AddWithValue("@i_searchViewIds", string.IsNullOrWhiteSpace(searchViewIds) ? string.Empty : searchViewIds);
            
            // Permission filtering is applied only for a positive ID; otherwise the parameter is
            // omitted.
            if (permissionId > 0)
            {
                cmd.Parameters.AddWithValue("@i_permissionId", permissionId);
            }

            // fire the command
            DataTable dataTable = doSelectCommand(cmd);
            return dataTable;
        }

        public DataTable GetHandlerByHandlerName(int userId, int dsId, string handlerName)
        {

            // build up the sql command
            SqlCommand cmd = new SqlCommand("SEGetHandlerByName");

            //cmd to use sp
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userId);

            // The data source and name filters are sent only when given, so each may be left out
            // independently.
            if (dsId > 0)
                cmd.Parameters.AddWithValue("@i_dsId", dsId);
            if (!string.IsNullOrWhiteSpace(handlerName))
                cmd.Parameters.AddWithValue("@i_handlerName", handlerName);

            return doSelectCommand(cmd);
        }

        internal DataTable DeleteSearchView(int userId, int searchViewId, SESearchViewStatusTypes statusType)
        {
            // build up the sql command
            SqlCommand cmd = new SqlCommand("SEADeleteSearchView") { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_userId", userId);
            cmd.Parameters.AddWithValue("@i_searchViewId", searchViewId);
            cmd.Parameters.AddWithValue("@i_statusType", (int)statusType);

            // fire the command
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Checks if no default handler exists for input datasource Id.
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns>True if default handler exists. Else false</returns>
        internal bool IsDefaultHandlerExists(int datasourceId, ref int searchViewId)
        {
            // Despite its name, true here means an active default handler exists and searchViewId
            // holds its ID.
            bool createSearchView = false;
            // searchViewId is reset first so a caller never sees a stale ID when nothing is found.
            searchViewId = 0;

            string apiName = "isDefaultHandlerExists";

            // The flag test requires the DEFAULT bit to be set in Attribute, and only handler
            // rows count; the enum values are inlined as constants while the data source ID stays
            // a parameter.
            SqlCommand cmdSearchViewIdCheck = new SqlCommand(
                $"SELECT TOP 1 (SearchViewId) FROM SESearchView WITH (NOLOCK) WHERE DataSourceId = @i_datasourceId AND (Attribute & {(int)SESearchViewAttribute.DEFAULT} ) = {(int)SESearchViewAttribute.DEFAULT} AND Status = {(int)SESearchViewStatusTypes.Handler}");
            cmdSearchViewIdCheck.CommandType = CommandType.Text;
            cmdSearchViewIdCheck.Parameters.AddWithValue("@i_datasourceId", datasourceId);

            object scalarResult = executeScalar(cmdSearchViewIdCheck);

            // TryParse writes 0 into searchViewId on failure, and a non-positive ID is also
            // treated as not found.
            if (scalarResult != null && scalarResult != DBNull.Value && int.TryParse(scalarResult.ToString(), out searchViewId) && searchViewId > 0)
            {
                LogUtil.getLogger().DebugLvl(apiName, 2, " Returned searchviewid for input datasourceid [{0}] is [{1}]", datasourceId, searchViewId);
                createSearchView = true;
            }
            else
            {
                LogUtil.getLogger().DebugLvl(apiName, 2, " No default searchview exists for input datasourceid [{0}]", datasourceId);
            }
            return createSearchView;
        }

        /// <summary>
        /// Checks if no handler with given name and datasource exists
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns>True if handler with given name exists. Else false</returns>
        internal bool IsHandlerExists(int datasourceId, string handlerName, ref int searchViewId)
        {
            // True means a handler with this exact name exists for the data source.
            bool createSearchView = false;
            searchViewId = 0;
            string apiName = "IsHandlerExists";
            // The name is passed as a parameter, never spliced into the text; only enum constants
            // are inlined.
            SqlCommand cmdSearchViewIdCheck = new SqlCommand($"SELECT TOP 1 (SearchViewId) FROM SESearchView WITH (NOLOCK) WHERE DataSourceId = @i_datasourceId AND SearchViewName = @i_handlerName AND (Attribute & {(int)SESearchViewAttribute.NONE} ) = {(int)SESearchViewAttribute.NONE} AND Status = {(int)SESearchViewStatusTypes.Handler}");
            cmdSearchViewIdCheck.CommandType = CommandType.Text;
            cmdSearchViewIdCheck.Parameters.AddWithValue("@i_datasourceId", datasourceId);
            cmdSearchViewIdCheck.Parameters.AddWithValue("@i_handlerName", handlerName);

            object scalarResult = executeScalar(cmdSearchViewIdCheck);

            if (scalarResult != null && scalarResult != DBNull.Value && int.TryParse(scalarResult.ToString(), out searchViewId) && searchViewId > 0)
            {
                LogUtil.getLogger().DebugLvl(apiName, 2, " Returned searchviewid for input datasourceid [{0}] is [{1}]", datasourceId, searchViewId);
                createSearchView = true;
            }
            else
            {
                LogUtil.getLogger().DebugLvl(apiName, 2, " No [{0}] searchview exists for input datasourceid [{1}]", handlerName, datasourceId);
            }
            return createSearchView;
        }
        /// <summary>
        /// calling database to get dynamic federated datasource id
        /// </summary>
        /// <param name="userid">userid of executing</param> 
        /// <param name="entityTypeId">EntityTypeId</param>
        /// <param name="entityIds">EntityIds</param>
        /// <param name="handlerName">Handler name</param>
        /// <returns>datasource id</returns>
        internal DataTable GetDynamicFederatedDataSourceInfo(int userid, int entityTypeId, string entityIds, string handlerName, bool applyExtendedFileSecurityFilter, string datasourceTypeName, bool reportsSearch, out string errorMessage)
        {
            errorMessage = null;
            // set up the sql command
            SqlCommand cmd = new SqlCommand("SEGetDynamicDataSourceInfo") { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@userId", userid);
            cmd.Parameters.AddWithValue("@EntityType", entityTypeId);
            cmd.Parameters.AddWithValue("@EntityIdList", entityIds);
            cmd.Parameters.AddWithValue("@handlerName", handlerName);
            cmd.Parameters.AddWithValue("@ExtendedSearch", applyExtendedFileSecurityFilter? 1: 0);
            cmd.Parameters.AddWithValue("@dsTypeName", datasourceTypeName);
            cmd.Parameters.AddWithValue("@reportsSearch", reportsSearch ? 1 : 0);
            // The message parameter is InputOutput seeded with an empty string, so a procedure
            // that never sets it yields an empty message.
            SqlParameter outErrorMsg = new SqlParameter(
                "@ErrorMsg", string.Empty);
            outErrorMsg.Direction = ParameterDirection.InputOutput;
            cmd.Parameters.Add(outErrorMsg);

            // fire the command
            DataTable dataTable = doSelectCommand(cmd);
            // Convert.ToString turns a DBNull into an empty string.
            errorMessage = Convert.ToString(outErrorMsg.Value);
            return dataTable;

        }

        /// <summary>
        /// Gets all QSDK collections.
        /// </summary>
        /// <returns></returns>
        internal DataTable GetAllCollections(string sourceType)
        {
            // DISTINCT with ISNULL collapses all rows lacking a core name into a single empty
            // string entry.
            StringBuilder strBuilder = new StringBuilder(@"SELECT DISTINCT ISNULL(ActualCoreName, '') as ActualCoreName FROM SEDataSource ds WITH (NOLOCK) JOIN SECollectionInfo sc WITH (NOLOCK) ON ds.CoreId = sc.CoreId ");
            strBuilder.AppendLine(@"JOIN SEDataSourceProperty sp WITH(NOLOCK) ON ds.DataSourceId = sp.DataSourceId ");
            // The property is found by a fixed GUID, and the source type is compared through a
            // parameter.
            strBuilder.AppendLine("WHERE PropertyId = (SELECT PropertyId FROM SEProperty WITH(NOLOCK) WHERE PropertyGuid = '617BB3EF-65A9-49C1-BC60-8F3820149236') AND PropertyValue = @SourceType");

            SqlCommand cmd = new SqlCommand(strBuilder.ToString());
            cmd.Parameters.AddWithValue("@SourceType", sourceType);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns the search view type for the input search view Id
        /// </summary>
        /// <param name="searchviewId">searchViewId</param>
        /// <returns>Returns the search view type of the input Id , else -1 if no record is found</returns>
        internal int GetSearchViewStatusType(int searchviewId)
        {
            string apiName = "csSearchHandler::GetSearchViewType";

            string searchViewIdParam = "@i_searchViewId";
            // -1 is returned when no row exists, the status is null or not an integer, or it is
            // negative.
            int searchviewType = -1;

            SqlCommand cmdSearchViewInfo = new SqlCommand("SELECT Status FROM SESearchView WITH (NOLOCK) WHERE SearchViewId = " + searchViewIdParam);
            cmdSearchViewInfo.CommandType = CommandType.Text;
            cmdSearchViewInfo.Parameters.AddWithValue(searchViewIdParam, searchviewId);

            object scalarResult = executeScalar(cmdSearchViewInfo);

            // TryParse sets searchviewType to 0 on failure, so the later check depends on the
            // whole condition, not the initial -1.
            if (scalarResult != null && scalarResult != DBNull.Value && int.TryParse(scalarResult.ToString(), out searchviewType) && searchviewType >= 0)
            {
                LogUtil.getLogger().DebugLvl(apiName, 10, $"Search view type: {searchviewType}");
            }
            else
            {
                LogUtil.getLogger().DebugLvl(apiName, 2, $" Found no record for this search view Id: [{searchviewId}]");
            }
            return searchviewType;
        }
    }
}

/*
 * Stores and reads search collection (core) records. It creates and lists collections, records
 * failures, sets actual core names, deletes records and saves scaling job results. It also looks
 * up commcells, the GUI audit policy and data source ids. Larger operations go to stored
 * procedures, while single-table updates and checks run as inline parameterized SQL; all of them
 * use doSelectCommand or doCommand from csBase. CreateCollection and UpdateIndexScalingResults
 * catch exceptions and turn them into error codes, while the other methods add no handling of
 * their own. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using ApiMsg;

using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia.sea
{
    class csCollectionHandler : csBase
    {
        /// <summary>
        /// The member names are read with ToString and used as column names of the procedure's
        /// result row, so renaming a member breaks the lookup; the numeric values are not used.
        /// </summary>
        private enum ESECreateCollectionInfo
        {
            o_coreId = 0,
            o_errorCode = 1,
            o_errorMsg = 2,
        }

        /// <summary>
        /// create collection information
        /// </summary>
        /// <param name="coreName"></param>
        /// <param name="clientId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int CreateCollection(string coreName, int clientId, int cloudId, int userId, string description, string schemaType,
            int attribute, DM2ContentIndexingMsg.SEDSType dsType, ref int errorCode, ref string errorMessage)
        {
            string func = "csCollectionHandler:createCollection";
            int collectionId = 0;
            try
            {
                SqlCommand dbCmd = new SqlCommand("SECreateCollectionInfo");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@i_coreName", coreName);
                dbCmd.Parameters.AddWithValue("@i_clientId", clientId);
                dbCmd.Parameters.AddWithValue("@i_userId", userId);
                dbCmd.Parameters.AddWithValue("@i_cloudId", cloudId);
                dbCmd.Parameters.AddWithValue("@i_attribute", attribute);
                // The data source type is sent as its enum member name, not its number.
                dbCmd.Parameters.AddWithValue("@i_dsType", dsType.ToString());
                // Blank optional values are left out entirely, so the procedure's own defaults
                // apply.
                if (!String.IsNullOrWhiteSpace(description))
                    dbCmd.Parameters.AddWithValue("@i_description", description);
                if (!String.IsNullOrWhiteSpace(schemaType))
                    dbCmd.Parameters.AddWithValue("@i_schemaType", schemaType);

                DataTable dataTable = doSelectCommand(dbCmd);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    DataRow drOutput = dataTable.Rows[0];
                    // NULL columns become 0 through GetValueOrDefault. If no row comes back,
                    // errorCode and errorMessage keep whatever the caller passed in, and the
                    // returned id stays 0.
                    collectionId = drOutput.Field<int?>(ESECreateCollectionInfo.o_coreId.ToString()).GetValueOrDefault();
                    errorCode = drOutput.Field<int?>(ESECreateCollectionInfo.o_errorCode.ToString()).GetValueOrDefault();
                    errorMessage = drOutput.Field<string>(ESECreateCollectionInfo.o_errorMsg.ToString());
                }
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException(func, ex);
                // On an exception the ref outputs report DB_QUERY_FAILED and the exception
                // message, and the returned collectionId stays at whatever it held, normally 0.
                errorCode = ((int)dmError.ErrorCodes.DB_QUERY_FAILED);
                errorMessage = ex.Message;
            }
            return collectionId;
        }


        /// <summary>
        /// Retrieve collection data
        /// </summary>
        /// <param name="coreId"></param>
        /// <param name="userId"></param>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public DataTable GetCollections(int coreId, string coreName, List<String> actualCoreNames, int userId, int clientId, int cloudId)
        {
            SqlCommand dbCmd = new SqlCommand("SEGetCollectionInfo");
            dbCmd.CommandType = CommandType.StoredProcedure;
            dbCmd.Parameters.AddWithValue("@i_coreId", coreId);
            if (!String.IsNullOrWhiteSpace(coreName))
            {
                dbCmd.Parameters.AddWithValue("@i_coreName", coreName);
            }
            // A null or empty list skips the parameter. Otherwise the names are joined with commas
            // into one string, so ["a","b"] is sent as "a,b".
            if (actualCoreNames?.Count > 0)
            {
                dbCmd.Parameters.AddWithValue("@i_actualCoreNames", String.Join(",",actualCoreNames));
            }
            dbCmd.Parameters.AddWithValue("@i_clientId", clientId);
            dbCmd.Parameters.AddWithValue("@i_userId", userId);
            dbCmd.Parameters.AddWithValue("@i_CloudId", cloudId);
            return doSelectCommand(dbCmd);
        }

        /// <summary>
        /// Save the index job results (resharding status)
        /// </summary>
        /// <param name="scaleJobResultXml"></param>
        /// <returns></returns>
        public DM2ContentIndexingMsg.Error UpdateIndexScalingResults(String scaleJobResultXml)
        {
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();

            try
            {
                SqlCommand dbCmd = new SqlCommand("SESaveIndexScaleJobInfo");
                dbCmd.CommandType = CommandType.StoredProcedure;
                dbCmd.Parameters.AddWithValue("@i_InputXml", scaleJobResultXml);

                DataTable dataTable = doSelectCommand(dbCmd);
                if (dataTable?.Rows?.Count > 0)
                {
                    // The first cell of the result is an XML document decoded into error. An empty
                    // result leaves error as a freshly constructed default.
                    XmlManagedMsg.XMLDecoder.ReadXml(dataTable.Rows[0][0].ToString(), error);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csCollectionHandler::UpdateIndexScalingResults", ex);
                // Any failure replaces the decoded result with a new error carrying
                // DB_UPDATE_FAILED.
                error = new DM2ContentIndexingMsg.Error { errorCode = ((int)dmError.ErrorCodes.DB_UPDATE_FAILED), errLogMessage = "Failure occured when trying to update index scaling job results" };
            }
            return error;
        }

        /// <summary>
        /// UPDATE SECollectionInfo failure status
        /// </summary>
        /// <param name="coreId"></param>
        /// <param name="failureMsg"></param>
        /// <returns></returns>
        internal bool UpdateFailureStatus(int coreId, String failureMsg)
        {
            // OR-ing with 4 sets that bit and keeps the others, so Attribute 1 becomes 5. The
            // message is appended after " -- ", and ISNULL makes a NULL description count as
            // empty: "Core A" with the message "timeout" becomes "Core A -- timeout", and NULL
            // becomes " -- timeout".
            SqlCommand sqlCmd = new SqlCommand("UPDATE SECollectionInfo SET Attribute = (Attribute | 4), Description = ISNULL(Description,'') + ' -- ' + @i_failureMsg WHERE CoreId = @i_coreId");
            sqlCmd.CommandType = CommandType.Text;
            sqlCmd.Parameters.AddWithValue("@i_failureMsg", failureMsg);
            sqlCmd.Parameters.AddWithValue("@i_coreId", coreId);
            return doCommand(sqlCmd);
        }
        /// <summary>
        /// Sets the stored actual core name for one core id and returns whether doCommand reports
        /// success.
        /// </summary>
        internal bool UpdateActualCoreName(int coreId, String actualCoreName)
        {
            SqlCommand sqlCmd = new SqlCommand("UPDATE SECollectionInfo SET ActualCoreName = @i_actualCoreName WHERE CoreId = @i_coreId");
            sqlCmd.CommandType = CommandType.Text;
            sqlCmd.Parameters.AddWithValue("@i_actualCoreName", actualCoreName);
            sqlCmd.Parameters.AddWithValue("@i_coreId", coreId);
            return doCommand(sqlCmd);
        }


        /// <summary>
        /// Retrieve commcell for SE operatios
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="commcellId"></param>
        /// <param name="isFlaReq"></param>
        /// <returns></returns>
        public DataTable GetSECommcell(int userId, int commcellId, bool isFlaReq = false)
        {
            SqlCommand dbCmd = new SqlCommand("SEGetCommcell");
            dbCmd.CommandType = CommandType.StoredProcedure;
            dbCmd.Parameters.AddWithValue("@i_userId", userId);
            // An id of zero or less omits the parameter, leaving the procedure to choose without a
            // commcell filter.
            if (commcellId > 0)
            {
                dbCmd.Parameters.AddWithValue("@i_commcellId", commcellId);
            }
            // The flag is sent as 1 or 0.
            dbCmd.Parameters.AddWithValue("@i_flaReq", isFlaReq ? 1 : 0);
            return doSelectCommand(dbCmd);
        }

        /// <summary>
        /// Get Gui Audit Policy InfornmationId
        /// </summary>
        /// <returns></returns>
        internal DataTable GetGuiAuditPolicyInfo()
        {
            // Returns one row per policy named 'Gui Audit Trail Policy'. CloudId and OwnerUserId
            // come from property rows matched by attribute name; a missing property gives NULL,
            // and more than one matching property row makes SQL Server raise an error.
            return doSelectCommand(new SqlCommand("SELECT " +
            "CloudId = (select attrVal from APP_MonitoringPolicyProp AMPP WITH (NOLOCK) WHERE AMPP.attrName = 'Cloud Id' AND AMPP.monitorPolicyId = AMP.monitorPolicyId), " +
            "OwnerUserId = (select attrVal from APP_MonitoringPolicyProp AMPP WITH (NOLOCK) WHERE AMPP.attrName = 'Creater User Id' AND AMPP.monitorPolicyId = AMP.monitorPolicyId)," +
            "PolicyStatus =	AMP.status " +
            "FROM APP_MonitoringPolicy as AMP WHERE AMP.MonitorPolicyName = 'Gui Audit Trail Policy' ")
            { CommandType = CommandType.Text });
        }

        internal bool DeleteCollectionInfo(int coreId)
        {
            // Deletes the record for one core id and returns the doCommand result.
            SqlCommand dbCmd = new SqlCommand("DELETE SECollectionInfo WHERE CoreId = @i_coreId");
            dbCmd.CommandType = CommandType.Text;
            dbCmd.Parameters.AddWithValue("@i_coreId", coreId);
            return doCommand(dbCmd);
        }

        /// <summary>
        /// The match is on ActualCoreName, not CoreName. Any row at all makes this return true.
        /// </summary>
        internal bool IsCollectionExists(string collectionName)
        {
            String sql = "SELECT S.CoreName FROM SECollectionInfo AS S WITH (NOLOCK) WHERE S.ActualCoreName = @i_coreName";
            SqlCommand dbCmd = new SqlCommand();
            dbCmd.CommandText = sql;
            dbCmd.CommandType = CommandType.Text;
            dbCmd.Parameters.AddWithValue("@i_coreName", collectionName);
            var dataTable = doSelectCommand(dbCmd);
            if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        internal int GetDataSourceId(int coreId)
        {
            int id = 0;
            SqlCommand dbCmd = new SqlCommand();
            string sql = "SELECT DataSourceId FROM SEDataSource WITH(NOLOCK) WHERE CoreId = @i_coreId";
            dbCmd.CommandText = sql;
            dbCmd.CommandType = CommandType.Text;
            dbCmd.Parameters.AddWithValue("@i_coreId", coreId);
            var dataTable = doSelectCommand(dbCmd);
            {
                if (dataTable != null && dataTable.Rows?.Count > 0)
                {
                    // The column name comes from a dbDatasourceHandler enum member name. Only the
                    // first row is read, and a NULL value, like no row at all, gives 0.
                    id = dataTable.Rows[0].Field<int?>(dbDatasourceHandler.ESEGetDataSourcesAsTable.DataSourceId.ToString()).GetValueOrDefault();
                }
            }
            return id;
        }
    }
}

/*
 * Writes and reads audit records through stored procedures in the DM2 database. Both insert entry
 * points route into a single Insert that sends the text as an Xml parameter and adds entity type
 * and id only when both are positive. GetAudit reads records back for one entity with the other
 * filters fixed, and skipAuditLoginAndLogout asks the database whether a user's login and logout
 * auditing is skipped. Database failures are logged and turned into default results (empty string,
 * null or false) instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Class which holds stored procedures related to audit in DM2 database
    /// </summary>
    internal sealed class csAudit : csBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        internal csAudit()
        {
        }

        #endregion
        #region internal methods

        /// <summary>
        /// Perform actual stored procedure execution with provided parameterd
        /// </summary>
        /// <param name="iXml">Input XML containg Audit information</param>
        /// <param name="SPNameToExecute">stored procedure to execute</param>
        /// <param name="entityType">entity type (for ediscovery audit specific scenarios)</param>
        /// <param name="entityId">entity id (for ediscovery audit specific scenarios)</param>
        /// <returns>string containing stored procedure output</returns>
        internal string Insert(string iXml, string SPNameToExecute, int entityType = 0, int entityId = 0)
        {
            var logH = LogUtil.getLogger();
            String sOut = string.Empty;

            // The procedure runs only when GetSPToExecute returns true, and that call may replace
            // SPNameToExecute through the ref argument, so the name executed can differ from the
            // one passed in; on false the method returns the empty string without touching the
            // database.
            if (GetSPToExecute(SPNameToExecute, "99999999999999999999", ref SPNameToExecute))
            {
                var output = new DataTable();
                try
                {
                    var cmd = new SqlCommand(SPNameToExecute);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The audit text is sent as SqlDbType.Xml, so the server receives it as XML
                    // rather than plain character data.
                    var p1 = new SqlParameter("@i_xmlText", SqlDbType.Xml);
                    p1.Value = iXml;
                    cmd.Parameters.Add(p1);

                    // Both values must be positive for the entity parameters to be sent; with
                    // entityType 5 and entityId 0 the call goes out with only the XML parameter.
                    if (entityType > 0 && entityId > 0)
                    {
                        var entityTypeParam = new SqlParameter("@i_entityType", SqlDbType.Int);
                        entityTypeParam.Value = entityType;
                        cmd.Parameters.Add(entityTypeParam);

                        var entityIdParam = new SqlParameter("@i_entityId", SqlDbType.Int);
                        entityIdParam.Value = entityId;
                        cmd.Parameters.Add(entityIdParam);
                    }
                    output = doSelectCommand(cmd);
                    if (output != null && output.Rows != null && output.Rows.Count > 0)
                    {
                        //Converting it to sting at first because the object resolves to "Int32" so directly converting it to long fails
                        sOut = Convert.ToString(output.Rows[0][0]);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged, not rethrown, so callers see the empty string both
                    // for a failure and for an empty result.
                    logH.logException("csAudit::Insert", e);
                }
            }
            return sOut;
        }

        /// <summary>
        /// Standard audit insert through DM2AuditOperation with no entity parameters.
        /// </summary>
        internal string Insert(String iXml)
        {
            return Insert(iXml, "DM2AuditOperation");
        }
        
        internal string InsertEDiscovery(String iXml, int entityType, int entityId)
        {
            // Entity values reach the procedure only if both are positive, per the check in
            // Insert.
            return Insert(iXml, "EDiscoveryAuditOperation", entityType, entityId);
        }
        
        internal System.Data.DataTable GetAudit(int playbackLevel, int entityType, int entityId)
        {
            String className = "csAudit:GetAudit";
            System.Data.DataTable Rtable = null;
            EvDebugDM2Wrapper logH = LogUtil.getLogger();

            String SPName = "EvGuiAuditGetMsg";
            try
            {
                logH.DebugLvl(className, 10, "Received request to get audit records for entityType: [{0}], entityId: [{1}], playbackLevel: [{2}]", new object[] { entityType, entityId, playbackLevel });
                
                var cmd = new SqlCommand(SPName);
                cmd.CommandType = CommandType.StoredProcedure;

                // Job id 0, an empty search string, an empty "<ROOT/>" user list and operation id
                // 0 are fixed, so only the level, entity type and entity id vary between calls.
                var jobIdParam = new SqlParameter("@i_jobId", SqlDbType.Int);
                jobIdParam.Value = 0;
                cmd.Parameters.Add(jobIdParam);

                var auditLevelParam = new SqlParameter("@i_auditLevel", SqlDbType.Int);
                auditLevelParam.Value = playbackLevel;
                cmd.Parameters.Add(auditLevelParam);

                var auditSearchStringParam = new SqlParameter("@s_searchString", SqlDbType.NChar);
                auditSearchStringParam.Value = string.Empty;
                cmd.Parameters.Add(auditSearchStringParam);

                var auditUserIdListParam = new SqlParameter("@i_userIdList", SqlDbType.NText);
                auditUserIdListParam.Value = "<ROOT/>";
                cmd.Parameters.Add(auditUserIdListParam);

                var guiAuditOperationIdParam = new SqlParameter("@i_guiAuditOperationId", SqlDbType.Int);
                guiAuditOperationIdParam.Value = 0; // all audits, instead of finding a specific audit request
                cmd.Parameters.Add(guiAuditOperationIdParam);

                var entityTypeParam = new SqlParameter("@i_entityType", SqlDbType.Int);
                entityTypeParam.Value = entityType;
                cmd.Parameters.Add(entityTypeParam);

                var entityIdParam = new SqlParameter("@i_entityId", SqlDbType.Int);
                entityIdParam.Value = entityId;
                cmd.Parameters.Add(entityIdParam);
                
                Rtable = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logH.logException(className, e);
            }
            // Returns null when the call throws, so callers must check for null before reading
            // rows.
            return Rtable;
        }
        
        internal bool skipAuditLoginAndLogout(int userId)
        {
            EvDebugDM2Wrapper logH = LogUtil.getLogger();

            var result = false;
            // Users with an id of zero or below get false at once and no database call is made.
            if (userId > 0)
            {
                var output = new DataTable();
                try
                {
                    var cmd = new SqlCommand("sec_skipAuditLoginAndLogout");
                    cmd.CommandType = CommandType.StoredProcedure;

                    var userIdParam = new SqlParameter("@userId", SqlDbType.Int);
                    userIdParam.Value = userId;
                    cmd.Parameters.Add(userIdParam);

                    var shouldSelectOutputParam = new SqlParameter("@shouldSelectOutput", SqlDbType.Int);
                    shouldSelectOutputParam.Value = 1;
                    cmd.Parameters.Add(shouldSelectOutputParam);

                    output = doSelectCommand(cmd);
                    if (output != null && output.Rows != null && output.Rows.Count > 0)
                    {
                        // Convert.ToBoolean turns any nonzero numeric cell into true and 0 into
                        // false; with no rows the result stays false.
                        result = Convert.ToBoolean(output.Rows[0][0]);
                    }
                }
                catch (Exception e)
                {
                    logH.logException("csAudit::skipAuditLoginAndLogout", e);
                }

                // The debug line records the final decision as "true" or "false" after both
                // success and a logged exception.
                logH.DebugLvl("csAudit::skipAuditLoginAndLogout", 10, "Skipping login and logout audit for user: [{0}]", new object[] { result ? "true" : "false" });
            }
            return result;
        }

        #endregion
    }
}

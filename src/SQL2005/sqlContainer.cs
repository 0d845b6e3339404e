using System;
using System.Data;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// DM2 web database side of moving review sets to the CommServe database.
    ///
    /// DMContainer          legacy review sets: ContainerID (GUID as string), ContainerName,
    ///                      UserGUID, Attribute (EDMContainerAttribute bits), ...
    /// DMContainerItem      items of a container: ContainerID, ResultSetID, Attribute
    /// Migrations_Jobctrl   one row per review set being migrated: ContainerId, ContainerGuid,
    ///                      State (smallint, MigrationState), ProcessId, LastResultSetId,
    ///                      LastUpdated and the progress counters MilliSecondsTaken,
    ///                      InsertedItemCount, SkippedItemCount, DocIdsGeneratedCount.
    /// Failures are logged and turned into false, -1, null or an empty table, except in
    /// TryPickForMigration, whose caller takes the exception itself.
    /// </summary>
    internal sealed class sqlContainer : sqlBase
    {
        internal sqlContainer()
        {
        }

        /// <summary>
        /// Copies only the dmContainer.Columns values that are non-null on the source.
        /// </summary>
        internal sqlContainer(dbBase v)
        {
            foreach (string col in Enum.GetNames(typeof(dmContainer.Columns)))
            {
                if (v[col] != null) this[col] = v[col];
            }
        }

        /// <summary>
        /// Sets the Migrated_to_CS bit on the container; other attribute bits are kept. Returns
        /// false when the update fails.
        /// </summary>
        internal bool MarkContainerAsMovedToCS(string containerGuid)
        {
            const string funcName = "sqlContainer::MarkContainerAsMovedToCS";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl(funcName, 5, "Received Parameters: containerGuid[{0}]", containerGuid);
            string sql = "UPDATE DMContainer SET Attribute = ISNULL(Attribute, 0) | @movedFlag WHERE ContainerID = @containerID";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@movedFlag", (int)EDMContainerAttribute.Migrated_to_CS);
                cmd.Parameters.AddWithValue("@containerID", containerGuid ?? string.Empty);
                return doCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Containers not marked deleted, with the owner's user name from the latest session row
        /// (DBNull when the owner has none). Unless fetchAll is set, containers already marked
        /// Migrated_to_CS are left out. Returns an empty table on failure.
        /// </summary>
        internal DataTable SelectContainersToMoveToCS(bool fetchAll)
        {
            const string funcName = "sqlContainer::SelectContainersToMoveToCS";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl(funcName, 5, "Received Parameters: fetchAll[{0}]", fetchAll);
            DataTable dt = new DataTable();
            string sql = @"SELECT C.ContainerID, C.ContainerName, C.UserGUID, U.UserName, ISNULL(C.Attribute, 0) AS Attribute
                FROM DMContainer C WITH (NOLOCK)
                OUTER APPLY (SELECT TOP 1 S.UserName FROM DMUserSession S WITH (NOLOCK) WHERE S.UserGUID = C.UserGUID ORDER BY S.CreateTime DESC) U
                WHERE (ISNULL(C.Attribute, 0) & @deletedFlag) = 0
                AND (@fetchAll = 1 OR (ISNULL(C.Attribute, 0) & @movedFlag) = 0)";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@deletedFlag", (int)EDMContainerAttribute.Mark_deleted);
                cmd.Parameters.AddWithValue("@movedFlag", (int)EDMContainerAttribute.Migrated_to_CS);
                cmd.Parameters.AddWithValue("@fetchAll", fetchAll ? 1 : 0);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return dt ?? new DataTable();
        }

        /// <summary>
        /// Attribute of the item with the given result set id in the container, or -1 when the
        /// item is not there or the lookup fails.
        /// </summary>
        internal int GetContainerAttribute(string containerGuid, string resultSetId)
        {
            const string funcName = "sqlContainer::GetContainerAttribute";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl(funcName, 5, "Received Parameters: containerGuid[{0}], resultSetId[{1}]", containerGuid, resultSetId);
            string sql = "SELECT TOP 1 Attribute FROM DMContainerItem WITH (NOLOCK) WHERE ContainerID = @containerID AND ResultSetID = @resultSetID";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@containerID", containerGuid ?? string.Empty);
                cmd.Parameters.AddWithValue("@resultSetID", resultSetId ?? string.Empty);
                object attribute = SelectScalar(cmd);
                if (attribute != null && attribute != DBNull.Value)
                {
                    return Convert.ToInt32(attribute);
                }
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return -1;
        }

        /// <summary>
        /// Migration state name (a MigrationState member, e.g. "Completed") of the container, or
        /// null when it has no migration row or the lookup fails.
        /// </summary>
        internal string GetMigratedState(string containerGuid)
        {
            const string funcName = "sqlContainer::GetMigratedState";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string sql = "SELECT TOP 1 State FROM Migrations_Jobctrl WITH (NOLOCK) WHERE ContainerGuid = @containerGuid";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@containerGuid", containerGuid ?? string.Empty);
                object state = SelectScalar(cmd);
                if (state != null && state != DBNull.Value)
                {
                    return ((MigrationState)Convert.ToInt16(state)).ToString();
                }
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return null;
        }

        /// <summary>
        /// Marks the given review sets (rows of ContainerId, ContainerGuid) InProgress or Completed
        /// where an earlier run finished a stage without recording it
        /// (sp_dm2_InitializeContainersForMigration). An empty table has nothing to do and gives
        /// true.
        /// </summary>
        internal bool InitializeContainersForMigration(DataTable containers)
        {
            return ExecuteWithContainerList("sqlContainer::InitializeContainersForMigration", "sp_dm2_InitializeContainersForMigration", containers);
        }

        /// <summary>
        /// Adds the review sets (rows of ContainerId, ContainerGuid) that are not yet in the
        /// migration table as NotStarted (sp_dm2_PopulateMigrationContainers). An empty table has
        /// nothing to do and gives true.
        /// </summary>
        internal bool PopulateMigrationContainers(DataTable containers)
        {
            return ExecuteWithContainerList("sqlContainer::PopulateMigrationContainers", "sp_dm2_PopulateMigrationContainers", containers);
        }

        /// <summary>
        /// Migration rows not yet Completed, ordered by container id. State comes back as
        /// smallint and a null State or ProcessId as 0. Returns an empty table on failure.
        /// </summary>
        internal DataTable GetContainersForMigration()
        {
            const string funcName = "sqlContainer::GetContainersForMigration";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            string sql = @"SELECT ContainerId, ContainerGuid, LastResultSetId, CAST(ISNULL(State, 0) AS SMALLINT) AS State, ISNULL(ProcessId, 0) AS ProcessId, LastUpdated
                FROM Migrations_Jobctrl WITH (NOLOCK) WHERE ISNULL(State, 0) <> @completed ORDER BY ContainerId";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@completed", (short)MigrationState.Completed);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return dt ?? new DataTable();
        }

        /// <summary>
        /// Tries to claim the container for this process through sp_dm2_TryPickContainerForMigration,
        /// which only succeeds while the row still has the state and last update time the caller
        /// read. The result row holds Picked (bit) and the current State (smallint). Exceptions are
        /// left to the caller.
        /// </summary>
        internal DataTable TryPickForMigration(MigrationContainer c, int processId)
        {
            SqlCommand cmd = new SqlCommand("sp_dm2_TryPickContainerForMigration");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_ContainerId", c.ContainerId);
            cmd.Parameters.AddWithValue("@i_ProcessId", processId);
            cmd.Parameters.AddWithValue("@i_State", (short)c.State);
            cmd.Parameters.AddWithValue("@i_LastUpdated", (c.LastUpdated == DateTime.MinValue) ? (object)DBNull.Value : c.LastUpdated);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Sets the container's migration state and touches LastUpdated. Returns false when the
        /// update fails.
        /// </summary>
        internal bool UpdateMigrationTable(int containerId, MigrationState state)
        {
            const string funcName = "sqlContainer::UpdateMigrationTable";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string sql = "UPDATE Migrations_Jobctrl SET State = @state, LastUpdated = GETUTCDATE() WHERE ContainerId = @containerId";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@state", (short)state);
                cmd.Parameters.AddWithValue("@containerId", containerId);
                return doCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Moves the container to state only while it is still in previousState; true only when a
        /// row changed.
        /// </summary>
        internal bool UpdateMigrationTable(int containerId, MigrationState state, MigrationState previousState)
        {
            const string funcName = "sqlContainer::UpdateMigrationTable(2)";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string sql = @"UPDATE Migrations_Jobctrl SET State = @state, LastUpdated = GETUTCDATE() WHERE ContainerId = @containerId AND State = @previousState;
                SELECT @@ROWCOUNT";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@state", (short)state);
                cmd.Parameters.AddWithValue("@containerId", containerId);
                cmd.Parameters.AddWithValue("@previousState", (short)previousState);
                object rows = SelectScalar(cmd);
                return rows != null && rows != DBNull.Value && Convert.ToInt32(rows) > 0;
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Adds one batch's time and counts to the container's totals and records the last result
        /// set id processed, so a later run resumes after it. Returns false when the update fails.
        /// </summary>
        internal bool UpdateMigrationTable(int containerId, long milliSecondsTaken, int insertedItemCount, int skippedItemCount, int docIdsGeneratedCount, string lastResultSetId)
        {
            const string funcName = "sqlContainer::UpdateMigrationTable(3)";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string sql = @"UPDATE Migrations_Jobctrl SET
                MilliSecondsTaken = ISNULL(MilliSecondsTaken, 0) + @milliSecondsTaken,
                InsertedItemCount = ISNULL(InsertedItemCount, 0) + @insertedItemCount,
                SkippedItemCount = ISNULL(SkippedItemCount, 0) + @skippedItemCount,
                DocIdsGeneratedCount = ISNULL(DocIdsGeneratedCount, 0) + @docIdsGeneratedCount,
                LastResultSetId = @lastResultSetId,
                LastUpdated = GETUTCDATE()
                WHERE ContainerId = @containerId";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@milliSecondsTaken", milliSecondsTaken);
                cmd.Parameters.AddWithValue("@insertedItemCount", insertedItemCount);
                cmd.Parameters.AddWithValue("@skippedItemCount", skippedItemCount);
                cmd.Parameters.AddWithValue("@docIdsGeneratedCount", docIdsGeneratedCount);
                cmd.Parameters.AddWithValue("@lastResultSetId", (object)lastResultSetId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@containerId", containerId);
                return doCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Number of review sets in the migration table that are not Completed. On failure count
        /// is 0 and the result false.
        /// </summary>
        internal bool GetUnMigratedContainerCount(out int count)
        {
            const string funcName = "sqlContainer::GetUnMigratedContainerCount";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            count = 0;
            string sql = "SELECT COUNT(*) FROM Migrations_Jobctrl WITH (NOLOCK) WHERE ISNULL(State, 0) <> @completed";
            try
            {
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@completed", (short)MigrationState.Completed);
                object result = SelectScalar(cmd);
                if (result != null && result != DBNull.Value)
                {
                    count = Convert.ToInt32(result);
                }
                return true;
            }
            catch (Exception e)
            {
                LogCommandError(sql, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// First cell of the first row of the command's result, or null when there is none.
        /// doSelectCommand is used rather than executeScalar so the command is logged before the
        /// connection is opened.
        /// </summary>
        private static object SelectScalar(SqlCommand cmd)
        {
            DataTable dt = doSelectCommand(cmd);
            return (dt != null && dt.Rows.Count > 0 && dt.Columns.Count > 0) ? dt.Rows[0][0] : null;
        }

        /// <summary>
        /// Runs a migration procedure with the containers as a dbo.IdValueList table parameter
        /// @i_Containers (ContainerId as id, ContainerGuid as value).
        /// </summary>
        private bool ExecuteWithContainerList(string funcName, string spName, DataTable containers)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (containers == null || containers.Rows.Count == 0)
            {
                logger.DebugLvl(funcName, 3, "No containers received; nothing to do.");
                return true;
            }
            logger.DebugLvl(funcName, 5, "Received [{0}] containers.", containers.Rows.Count);
            try
            {
                SqlCommand cmd = GetSPCommandForTableType(containers, spName, "dbo.IdValueList", "@i_Containers");
                return cmd != null && doCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return false;
        }
    }
}

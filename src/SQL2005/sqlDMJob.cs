/*
 * Stores and reads job records through stored procedures. An instance holds column values by name,
 * copied from another record by the dbBase constructor, and Insert turns those values into
 * procedure parameters on a connection the caller supplies. Update changes one job's state,
 * progress and results, and sets or clears a pending reason and an attribute. The three Select
 * methods all call the same read procedure with different parameters. Insert and Update log
 * failures and return false, while the Select methods let exceptions reach the caller.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib;
    using DM2WebLib.Utils;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    internal sealed class sqlDMJob : sqlBase
    {
        internal sqlDMJob()
        {
        }

        /// <summary>
        /// Copies only columns whose source value is not null, so a null in the source leaves this
        /// instance's value for that column as it was.
        /// </summary>
        internal sqlDMJob(dbBase v)
        {
            foreach (string str in Enum.GetNames(typeof(dmJob.Columns)))
            {
                if (v[str] != null)
                {
                    this[str] = v[str];
                }
            }
        }

        /// <summary>
        /// Returns true when the procedure ran without throwing; the helper's own return value is
        /// not checked.
        /// </summary>
        internal bool Insert(DbConnection conn)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                using (SqlCommand command = new SqlCommand("sp_dm2_AddDMJob"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Parameter names come from the enum member names, for example member JobID
                    // becomes "@i_JobID", so a new enum member adds a parameter the procedure must
                    // accept.
                    foreach (string str in Enum.GetNames(typeof(dmJob.Columns)))
                    {
                        // StartTime and EndTime are the only columns left out of the insert.
                        if ((str != dmJob.Columns.StartTime.ToString()) && (str != dmJob.Columns.EndTime.ToString()))
                        {
                            command.Parameters.AddWithValue("@i_" + str, this[str]);
                        }
                    }
                    // Runs on the caller's connection, so it can share that connection with the
                    // caller's other work.
                    sqlBase.doCommand(command, conn);
                }
            }
            catch (Exception exception)
            {
                logger.Error("sqlDMJob::Insert", "Failed to execute the command [sp_dm2_AddDMJob].", new object[0]);
                logger.Error("sqlDMJob::Insert", "Exception [{0}]. Error message ...\n\t{1}", new object[] { exception.GetType(), exception.Message });
                logger.DebugLvl("sqlDMJob::Insert", 3, "Exception [{0}] stack trace \n{1}", new object[] { exception.GetType(), exception.StackTrace });
                // The inner exception is logged as well, since its message is often the more
                // specific one.
                if (exception.InnerException != null)
                {
                    logger.Error("sqlDMJob::Insert", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { exception.InnerException.GetType(), exception.InnerException.Message });
                    logger.DebugLvl("sqlDMJob::Insert", 3, "InnerException [{0}] stack trace \n{1}", new object[] { exception.InnerException.GetType(), exception.InnerException.StackTrace });
                }
                return false;
            }
            return true;
        }

        internal bool Update(string jobID, EDMJobState state, string results, int progress, string setPendingReason, string clearPendingReason, EDMAttribute setAttr, EDMAttribute clearAttr)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            // Null strings become empty strings so every parameter carries a value.
            jobID = jobID ?? "";
            results = results ?? "";
            setPendingReason = setPendingReason ?? "";
            clearPendingReason = clearPendingReason ?? "";
            logger.DebugLvl("sqlDMJob::Update", 5, "Received Parameters: jobID[{0}], state[{1}], results[{2}], progress[{3}], setPendingReason[{4}], clearPendingReason[{5}], setAttr[{6}], clearAttr[{7}]", new object[] { jobID, state, results, progress, setPendingReason, clearPendingReason, setAttr, clearAttr });
            try
            {
                using (SqlCommand command = new SqlCommand("sp_dm2_UpdateDMJob"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Concatenating an enum member uses its name, so this parameter is "@i_JobID".
                    command.Parameters.AddWithValue("@i_" + dmJob.Columns.JobID, jobID);
                    command.Parameters.AddWithValue("@i_" + dmJob.Columns.JobState, state);
                    command.Parameters.AddWithValue("@i_" + dmJob.Columns.Progress, progress);
                    command.Parameters.AddWithValue("@i_" + dmJob.Columns.Results, results);
                    // Set and clear values are separate parameters, for example
                    // "@i_setPendingReason" and "@i_clearPendingReason".
                    command.Parameters.AddWithValue("@i_set" + dmJob.Columns.PendingReason, setPendingReason);
                    command.Parameters.AddWithValue("@i_clear" + dmJob.Columns.PendingReason, clearPendingReason);
                    // The attribute enums are passed directly as parameter values.
                    command.Parameters.AddWithValue("@i_set" + dmJob.Columns.Attribute, setAttr);
                    command.Parameters.AddWithValue("@i_clear" + dmJob.Columns.Attribute, clearAttr);
                    // Unlike Insert, no connection is passed here.
                    sqlBase.doCommand(command, null);
                }
            }
            catch (Exception exception)
            {
                logger.Error("sqlDMJob::Update", "Failed to execute the command [sp_dm2_UpdateDMJob].", new object[0]);
                logger.Error("sqlDMJob::Update", "Exception [{0}]. Error message ...\n\t{1}", new object[] { exception.GetType(), exception.Message });
                logger.DebugLvl("sqlDMJob::Update", 3, "Exception [{0}] stack trace \n{1}", new object[] { exception.GetType(), exception.StackTrace });
                if (exception.InnerException != null)
                {
                    logger.Error("sqlDMJob::Update", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { exception.InnerException.GetType(), exception.InnerException.Message });
                    logger.DebugLvl("sqlDMJob::Update", 3, "InnerException [{0}] stack trace \n{1}", new object[] { exception.InnerException.GetType(), exception.InnerException.StackTrace });
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Paging values go to the procedure as given; no default is applied for a zero page size
        /// here.
        /// </summary>
        internal DataTable Select(string userGUID, string sessionID, int startPageNumber, int itemsOnPage, int numPages)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            userGUID = userGUID ?? "";
            sessionID = sessionID ?? "";
            logger.DebugLvl("sqlDMJob::Select", 5, "Received Parameters: userGUID[{0}], sessionID[{1}], startPageNumber[{2}], itemsOnPage[{3}], numPages[{4}]", new object[] { userGUID, sessionID, startPageNumber, itemsOnPage, numPages });
            using (SqlCommand command = new SqlCommand("sp_dm2_GetDMJob"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_UserGUID", userGUID);
                command.Parameters.AddWithValue("@i_SessionID", sessionID);
                command.Parameters.AddWithValue("@i_StartPageNumber", startPageNumber);
                command.Parameters.AddWithValue("@i_ItemsOnPage", itemsOnPage);
                command.Parameters.AddWithValue("@i_NumPages", numPages);
                return sqlBase.doSelectCommand(command);
            }
        }

        /// <summary>
        /// Reads with only the container id set; the other filters of the read procedure are not
        /// passed.
        /// </summary>
        internal DataTable SelectByContainer(string containerID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            containerID = containerID ?? "";
            logger.DebugLvl("sqlDMJob::SelectByContainer", 5, "Received Parameters: containerID[{0}]", new object[] { containerID });
            using (SqlCommand command = new SqlCommand("sp_dm2_GetDMJob"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_ContainerID", containerID);
                return sqlBase.doSelectCommand(command);
            }
        }

        /// <summary>
        /// Same read procedure as Select, this time keyed by a single job id.
        /// </summary>
        internal DataTable SelectByJob(string jobID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            jobID = jobID ?? "";
            logger.DebugLvl("sqlDMJob::SelectByJob", 5, "Received Parameters: jobID[{0}]", new object[] { jobID });
            using (SqlCommand command = new SqlCommand("sp_dm2_GetDMJob"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@i_JobID", jobID);
                return sqlBase.doSelectCommand(command);
            }
        }
    }
}

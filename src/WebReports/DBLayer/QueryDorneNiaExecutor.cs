/*
 * Runs two parameterised lookups against ProfileTaskInfo through csBase.doSelectCommand. One reads
 * a task's owner id; the other checks whether a task name is already used by a task outside two
 * excluded statuses. Both catch and log their own exceptions, so callers get a value rather than
 * an exception: 0 for an unknown owner, and true when the name check cannot finish.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using DM2WebDB.DorneNia;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.WebReports.DBLayer
{
    internal sealed class QueryDorneNiaExecutor : csBase
    {
        internal QueryDorneNiaExecutor()
        {
        }

        #region Xml GET Related methods

        /// <summary>
        /// Returns the taskOwnerId of the first matching row, or 0 when the table is null, has no
        /// rows, or anything throws. A NULL owner id makes Convert.ToInt32 throw, which is caught
        /// and also yields 0.
        /// </summary>
        internal int GetTaskOwnerId(int taskId)
        {
            int ownerId = 0;

            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            DataTable dtOwnerIdResult = new DataTable();

            try
            {
                String taskIdParameter = "@taskId";
                SqlCommand cmd = new SqlCommand(string.Format("SELECT taskOwnerId " +
                                                             " FROM ProfileTaskInfo WITH (NOLOCK)" +
                                                             " WHERE taskId = " + taskIdParameter))
                                {
                                    CommandType = CommandType.Text
                                };

                cmd.Parameters.AddWithValue(taskIdParameter, taskId);

                dtOwnerIdResult = csBase.doSelectCommand(cmd);

                if (dtOwnerIdResult != null && dtOwnerIdResult.Rows != null)
                {
                    if (dtOwnerIdResult.Rows.Count > 0)
                    {
                        ownerId = Convert.ToInt32(dtOwnerIdResult.Rows[0][0]);
                    }
                }

                logger.DebugLvl("QueryDorneNiaExecutor::GetTaskOwnerId", 10, "task [{0}], task owner id [{1}]", taskId, ownerId);
            }
            catch (Exception ex)
            {
                logger.logException("QueryDorneNiaExecutor::GetTaskOwnerId", ex);
            }

            return ownerId;
        }

        #endregion

        #region SET related methods

        internal bool CheckTaskNameExist(String taskName)
        {
            bool taskExist = true;          //if there is any error occured return true it is meant to be used for validation and hence safe assumption is beter
                                            //here.

            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            DataTable dtTaskNameResult = new DataTable();

            try
            {
                String taskNameParameter = "@taskSummary";
                String closedStatusParameter = "@closed";
                String killedStatusParameter = "@killed";

                // Matches on exactly this summary and ignores tasks whose status is 3 or 4, the
                // values bound to the parameters named closed and killed.
                SqlCommand cmd = new SqlCommand(string.Format("SELECT taskId" +
                                                      " FROM ProfileTaskInfo WITH (NOLOCK)" +
                                                      " WHERE taskSummary = {0} AND status NOT IN ({1},{2}) ", taskNameParameter, closedStatusParameter, killedStatusParameter))
                                {
                                    CommandType = CommandType.Text
                                };

                cmd.Parameters.AddWithValue(taskNameParameter, taskName);
                cmd.Parameters.AddWithValue(closedStatusParameter, 3);
                cmd.Parameters.AddWithValue(killedStatusParameter, 4);

                dtTaskNameResult = csBase.doSelectCommand(cmd);

                // Any matching row means the name is taken. Only the first taskId is logged, since
                // more matches give the same answer.
                if (dtTaskNameResult != null && dtTaskNameResult.Rows != null && dtTaskNameResult.Rows.Count > 0)
                {
                    taskExist = true;
                    logger.DebugLvl("QueryDorneNiaExecutor::CheckTaskNameExist", 10, "task name [{0}] already exists. TaskId [{1}]", taskName, Convert.ToInt32(dtTaskNameResult.Rows[0][0]));
                }
                else
                {
                    taskExist = false;
                    logger.DebugLvl("QueryDorneNiaExecutor::CheckTaskNameExist", 10, "task name [{0}] does not exist", taskName);
                }
            }
            catch (Exception ex)
            {
                logger.logException("QueryDorneNiaExecutor::CheckTaskNameExist", ex);
            }

            return taskExist;
        }

        #endregion
    }
}

/*
 * Wraps the command tables and stored procedures in ADO.NET calls. Insert adds a command from XML
 * and returns the command id, error code and message through ref parameters. The three Select
 * overloads read command lists as an XML string, and they share AddOutputParamsAndExecuteSelect
 * for the total-count and error output parameters. The other methods record runs, update run
 * status and scheduled task ids, delete commands by id and prune commands, all through sqlBase
 * helpers.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DM2WebDB.SQL2005
{
    internal sealed class sqlCommand : sqlBase
    {
        internal sqlCommand()
        {
        }

        /// <summary>
        /// Copies only the fields named in dmCommand.Columns from v, and skips any whose value is
        /// null, so a key in v outside that enum is not carried over.
        /// </summary>
        internal sqlCommand(dbBase v)
        {
            foreach (string s in Enum.GetNames(typeof(dmCommand.Columns)))
            {
                if (v[s] != null)
                    this[s] = v[s];
            }
        }

        /// <summary>
        /// Runs sp_dm2_AddCommand with the XML and user. It returns the procedure's result table
        /// and fills commandId, errorCode and errorMsg from its output parameters. If anything
        /// throws, the method returns null, sets errorCode to 1005 and puts the exception message
        /// in errorMsg.
        /// </summary>
        internal DataTable Insert(string xml, string userGUID, ref int errorCode,
            ref string errorMsg,ref int commandId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = null;
            try
            {
                var cmd = new SqlCommand("sp_dm2_AddCommand")
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue(
                    "@i_xml",
                    xml);

                cmd.Parameters.AddWithValue(
                   "@i_user",
                   userGUID);

                // Seeded with 0 and marked Output, so the procedure writes the new command id
                // here.
                SqlParameter param1 = new SqlParameter("@o_commandId", SqlDbType.Int);
                param1.Value = 0;
                param1.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(param1);

                //Create and set output parameter
                SqlParameter param2 = new SqlParameter("@o_errCode", SqlDbType.Int);
                param2.Value = 0;
                param2.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(param2);

                //Create and set output parameter
                SqlParameter param3 = new SqlParameter("@o_errMsg", SqlDbType.NVarChar, -1);
                param3.Value = string.Empty;
                param3.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(param3);

                // The output parameters are read only after this call, because SQL Server fills
                // them as part of executing the procedure.
                dt = doSelectCommand(cmd);

                if (param3 != null)
                    errorMsg = (param3.Value ?? string.Empty).ToString();

                // A DBNull check is needed because Convert.ToInt32 throws on DBNull. When the
                // value is DBNull, the caller's errorCode is left unchanged.
                if (param2 != null && param2.Value != System.DBNull.Value)
                    errorCode = Convert.ToInt32(param2.Value);

                if (param1 != null && param1.Value != System.DBNull.Value)
                    commandId = Convert.ToInt32(param1.Value);

                LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(Insert), 2, "Response CmdId [{0}, error code [{1}], message [{2}]", commandId, errorCode, errorMsg);
            }
            catch (Exception ex)
            {
                // If the failure comes from doSelectCommand, the output parameters are never read,
                // so commandId keeps the caller's value.
                logger.logException(nameof(sqlCommand) + "::" + nameof(Insert), ex);
                errorMsg = ex.Message;
                errorCode = 1005;
                return null;
            }

            return dt;
        }

        // Common code to AddOutputParameters and execute select command
        private string AddOutputParamsAndExecuteSelect(SqlCommand cmd, ref int total, ref int errorCode,
            ref string errorMessage)
        {
            SqlParameter param1 = new SqlParameter("@o_TotalCount", SqlDbType.Int);
            param1.Value = 0;
            param1.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param1);

            //Create and set output parameter
            SqlParameter param2 = new SqlParameter("@o_errorCode", SqlDbType.Int);
            param2.Value = 0;
            param2.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param2);

            //Create and set output parameter
            SqlParameter param3 = new SqlParameter("@o_errorMessage", SqlDbType.NVarChar, -1);
            param3.Value = string.Empty;
            param3.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param3);

            string dtXMLString = readXMLFromCommand(cmd);

            if (param3 != null)
                errorMessage = (param3.Value ?? string.Empty).ToString();

            if (param2 != null && param2.Value != System.DBNull.Value)
                errorCode = Convert.ToInt32(param2.Value);

            if (param1 != null && param1.Value != DBNull.Value)
                total = Convert.ToInt32(param1.Value);

            return dtXMLString;
        }


        internal string Select(int start, int count, string orderBy,
            ref int total, ref int errorCode, ref string errorMessage)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(Select), 5, "Received Parameters: start[{0}], count[{1}], orderBy[{2}]  ", start, count, orderBy);
            var cmd = new SqlCommand("sp_dm2_ViewCommands");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue(
              "@i_StartIndex",
              start);

            cmd.Parameters.AddWithValue(
              "@i_ItemsOnPage",
              count);

            cmd.Parameters.AddWithValue(
              "@i_OrderByClause",
              orderBy);

            cmd.Parameters.AddWithValue(
               "@i_flatTable", 0);

            var dtXMLString = AddOutputParamsAndExecuteSelect(cmd, ref total, ref errorCode, ref errorMessage);
            
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(Select), 2, "Response TotalCount [{0}, error code [{1}], message [{2}]", total, errorCode, errorMessage);

            return dtXMLString;
        }

        internal string Select(string ownerId, int clientType, long modifiedTime,
            ref int total, ref int errorCode, ref string errorMessage)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(Select), 5, "Received Parameters: ownerId[{0}], clientType[{1}], ModifiedTime[{2}] ", ownerId, clientType, modifiedTime);
            var cmd = new SqlCommand("sp_dm2_GetCommands");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue(
                 "@i_commandId",
                 0);

            cmd.Parameters.AddWithValue(
                "@i_ownerId",
                 ownerId);

            cmd.Parameters.AddWithValue(
              "@i_clientType",
              clientType);

            cmd.Parameters.AddWithValue(
               "@i_modifiedTime",
               modifiedTime);

            cmd.Parameters.AddWithValue(
               "@i_flatTable", 0);

            var dtXMLString = AddOutputParamsAndExecuteSelect(cmd, ref total, ref errorCode, ref errorMessage);
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(Select), 2, "Response TotalCount [{0}, error code [{1}], message [{2}]", total, errorCode, errorMessage);
            return dtXMLString;
        }

        /// <summary>
        /// Unlike the other two overloads, it returns the XML without logging the response values.
        /// </summary>
        internal string Select(int commandId, ref int total, ref int errorCode, ref string errorMessage)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(Select), 5, "Received Parameters: commandId[{0}] ", commandId);
            var cmd = new SqlCommand("sp_dm2_GetCommands");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue(
                 "@i_commandId",
                 commandId);
            cmd.Parameters.AddWithValue(
              "@i_flatTable", 0);

            return AddOutputParamsAndExecuteSelect(cmd, ref total, ref errorCode, ref errorMessage);
        }

        /// <summary>
        /// Returns the table produced by sp_dm2_CommandRun for this command and job. Only commandId
        /// is written to the debug log.
        /// </summary>
        internal DataTable InsertNewRun(int commandId, int jobId)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(InsertNewRun), 5, "Received Parameters: commandId :{0}  ", commandId);
            var cmd = new SqlCommand("sp_dm2_CommandRun")
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue(
              "@i_commandId",
              commandId);

            cmd.Parameters.AddWithValue(
              "@i_jobId",
              jobId);

            return (doSelectCommand(cmd));
        }

        /// <summary>
        /// The result is whatever doCommand reports for the UPDATE on DMCmdRun. The SQL text does
        /// not test whether a row matched runid.
        /// </summary>
        internal bool UpdateRunStatus(int runid, int status)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(UpdateRunStatus), 5, "Received Parameters: RunId :{0}  Status: {1}  ", runid, status);
            SqlCommand cmd = new SqlCommand("UPDATE DMCmdRun SET Status = @status WHERE RunId = @runid");
            cmd.Parameters.AddWithValue("@runid", runid);
            cmd.Parameters.AddWithValue("@status", status);
            return (doCommand(cmd));
        }

        /// <summary>
        /// Stores taskId on the DMCmd row for commandId. The values go in as parameters, not as
        /// text in the SQL.
        /// </summary>
        internal bool UpdateScheduledTaskId(int commandId, int taskId)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(UpdateScheduledTaskId), 5, "Received Parameters: commandId :{0}  TaskId : {1}  ", commandId, taskId);
            SqlCommand cmd = new SqlCommand("UPDATE DMCmd SET TaskId = @taskId WHERE CommandId = @commandId");
            cmd.Parameters.AddWithValue("@commandId", commandId);
            cmd.Parameters.AddWithValue("@taskId", taskId);
            return (doCommand(cmd));
        }

        internal void DeleteCommands(List<int> commandIds)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(DeleteCommands), 5, "Received Parameters: commandIds[{0}] ", commandIds);
            SqlCommand selectCmd = new SqlCommand();
            // AddArrayParameters adds one parameter per id to selectCmd and returns the
            // placeholder list placed inside IN (...). The ids therefore stay parameters and are
            // not spliced into the SQL text.
            string commandIdsIn = AddArrayParameters<int>(selectCmd, commandIds.ToArray(), nameof(dmCommand.Columns.CommandId));
            string strCommand = string.Format("DELETE  FROM DMCmd WHERE CommandId in ({0}) ", commandIdsIn);
            selectCmd.CommandText = strCommand;
            // The boolean from doCommand is discarded, so the caller receives no success signal
            // from this method.
            doCommand(selectCmd);
        }

        /// <summary>
        /// Runs sp_dm2_PruneCommand and returns doCommand's result.
        /// </summary>
        internal bool PruneCommands(out int commandsPruned)
        {
            LogUtil.getLogger().DebugLvl(nameof(sqlCommand) + "::" + nameof(PruneCommands), 5, "Pruing expired commands from DMCommand....");
            SqlCommand command = new SqlCommand("sp_dm2_PruneCommand");
            command.CommandType = CommandType.StoredProcedure;
            // Assigned before the call so the out parameter is set on every path, as C# requires.
            commandsPruned = 0;

            return (doCommand(command));
        }
    }
}

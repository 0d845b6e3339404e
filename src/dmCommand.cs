/*
 * Forwards command, run and scheduling operations to a new sqlCommand object on every call and
 * returns its result, passing ref and out arguments straight through so whatever the SQL layer
 * writes reaches the caller. The class keeps no state of its own beyond the dbBase fields. The
 * Columns enum names the fields that the copy constructor lifts from another dbBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
    public class dmCommand : dbBase
    {
        public dmCommand() : base()
        {

        }
        /// <summary>
        /// Copies only fields whose key matches a Columns name and whose value is non-null. For
        /// example, a source holding CommandId and an unrelated key gives a copy with just
        /// CommandId, and a CommandId of null is skipped rather than copied.
        /// </summary>
        public dmCommand(dbBase v) : this()
        {
             foreach (string n in Enum.GetNames(typeof(Columns)))
             {
                 if (v[n] != null)
                 {
                     this[n] = v[n];
                 }
             }
        }
        public DataTable AddCommand(string xml, string userGUID, ref int errorCode, ref string errorMsg, ref int commandId)
        {
            return new sqlCommand().Insert(xml, userGUID, ref errorCode, ref errorMsg, ref commandId);
        }
        public String ViewCommands(int start, int count, string orderBy, ref Int32 total, ref int errorCode, ref string errorMessage)
        {
            return new sqlCommand().Select(start, count, orderBy, ref total, ref errorCode, ref errorMessage);
        }
        public String GetCommand(int commandId, ref Int32 total, ref int errorCode, ref string errorMessage)
        {
            return new sqlCommand().Select(commandId, ref total, ref errorCode, ref errorMessage);
        }
        public String GetUserCommands(string ownerId, int clientType, long modifiedTime, ref Int32 total, ref int errorCode, ref string errorMessage)
        {
            return new sqlCommand().Select(ownerId, clientType, modifiedTime, ref total, ref errorCode, ref errorMessage);
        }
        public DataTable InsertNewRun(int commandId, int jobId)
        {
            return new sqlCommand().InsertNewRun(commandId, jobId);
        }
        public void UpdateRunStatus(int runid, int status)
        {
            new sqlCommand().UpdateRunStatus(runid, status);
        }
        public bool UpdateScheduledTaskId(int commandId, int taskId)
        {
            return new sqlCommand().UpdateScheduledTaskId(commandId, taskId);
        }

        public void DeleteCommands(List<int> commandIds)
        {
            new sqlCommand().DeleteCommands(commandIds);
        }

        /// <summary>
        /// The pruned count comes back from the SQL layer untouched; this wrapper adds no handling
        /// of its own.
        /// </summary>
        public bool PruneCommands(out int commandsPruned)
        {
            return new sqlCommand().PruneCommands(out commandsPruned);
        }

        /// <summary>
        /// Each name doubles as a dbBase field key. Adding a member here makes the copy constructor
        /// carry that field across, and removing one stops it.
        /// </summary>
        public enum Columns
        {
            CommandId,
            OwnerId,
            ActionId,
            CreateTime,
            ModifiedTime,
            Attribute,
            OwnerIdType,
            RetentionPeriod,
            ClientType,
            ModifiedBy,
            ModifiedByName,
            ActionName,
            ParamGuid,
            ParamName,
            ParamValue,
            ScheduleType,
            ScheduleEnabled,
            ScheduleOptions,
            LastScheduledTime,
            ScheduledTaskId,
            RunId,
            RunTime
        }

        
    }
}

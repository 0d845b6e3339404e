/*
 * Wraps the search-parameter stored procedures for SQL Server. The copy constructor takes the
 * preference columns from another dbBase record. Insert sends each column set on this object as an
 * "@i_"-prefixed stored-procedure parameter. The select and save methods build their commands from
 * explicit arguments instead of the object's columns. Every call goes through the sqlBase helpers
 * doCommand, doSelectCommand and doSafeSelect, and only Insert catches exceptions, logging them
 * and returning false.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    sealed class sqlSearchParameter : sqlBase
    {
        internal sqlSearchParameter()
            : base()
        {
        }

        /// <summary>
        /// Copies only the columns named in dmSearchParamPreference.Columns, and only those whose
        /// value in v is non-null. Anything else v holds is dropped, and columns that are null in v
        /// stay unset here.
        /// </summary>
        internal sqlSearchParameter(dbBase v)
            : base()
        {
            foreach (string ss in Enum.GetNames(typeof(dmSearchParamPreference.Columns)))
            {
                if (v[ss] != null)
                    this[ss] = v[ss];
            }
        }

        internal bool Insert(DbConnection conn)
        {
            var logger = LogUtil.getLogger();
            try
            {
                // prepare commands
                SqlCommand cmd = new SqlCommand("sp_dm2_AddSearchParamPreference");
                cmd.CommandType = CommandType.StoredProcedure;

                // Each enum name is both the column key and the parameter suffix, so a column
                // named X is sent as @i_X. Columns still null are left out of the call entirely,
                // so the procedure receives only the values that were set.
                foreach (string dbColumn in Enum.GetNames(typeof(dmSearchParamPreference.Columns)))
                {
                    if (this[dbColumn] != null)
                        cmd.Parameters.AddWithValue("@i_" + dbColumn, this[dbColumn]);
                }

                // The caller's connection is passed through to doCommand, and true is returned
                // whenever it completes without throwing.
                doCommand(cmd, conn);
            }
            catch (Exception e)
            {
                logger.Error("sqlSearchParameter::Insert", "Failed to execute the command [sp_dm2_AddSearchParamPreference].");
                logger.Error(
                    "sqlSearchParameter::Insert",
                    "Exception [{0}]. Error message ...\n\t{1}",
                    e.GetType(),
                    e.Message
                );
                logger.DebugLvl(
                    "sqlSearchParameter::Insert",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlSearchParameter::Insert",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlSearchParameter::Insert",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }

                // Any exception, including one raised while the command is being built, is logged
                // and reported only as false. The message goes at error level, the stack trace at
                // debug level 3, and one level of inner exception is logged the same way.
                return false;
            }

            return true;
        }

        internal DataTable SelectSearchParameter()
        {
            LogUtil.getLogger().DebugLvl("sqlSearchParameter::SelectSearchParameter", 5, "No Parameters Received.");
            return doSafeSelect("exec sp_dm2_GetSearchParameter ");
        }

        internal DataTable SelectSearchParamPreference(int paramId, string userGuid)
        {
            LogUtil.getLogger().DebugLvl("sqlSearchParameter::SelectSearchParamPreference", 5, "Received Parameters: UserGuid[{0}]", userGuid);

            // prepare commands
            SqlCommand cmd = new SqlCommand("sp_dm2_GetSearchParamPreference");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_ParamID", paramId);            
            cmd.Parameters.AddWithValue("@i_UserGuid", userGuid);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Calls the same procedure as Insert, but its parameters come from the three arguments
        /// rather than from this object's columns. It returns whatever rows the procedure selects,
        /// and exceptions are not caught here.
        /// </summary>
        internal DataTable SaveSearchParamPreference(string paramName, string userGuid, string preferredValue)
        {
            LogUtil.getLogger().DebugLvl("sqlSearchParameter::SelectSearchParamPreference", 5, 
                "Received Parameters: ParamName[{0}], UserGuid[{1}], PreferredValue[{2}]", paramName, userGuid, preferredValue);
            
            // prepare commands
            SqlCommand cmd = new SqlCommand("sp_dm2_AddSearchParamPreference");
            cmd.CommandType = CommandType.StoredProcedure;            
            cmd.Parameters.AddWithValue("@i_UserGuid", userGuid);
            cmd.Parameters.AddWithValue("@i_PreferredValue", preferredValue);
            cmd.Parameters.AddWithValue("@i_Name", paramName);

            return doSelectCommand(cmd);
        }

    }
}

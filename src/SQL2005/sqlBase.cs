/*
 * Shared data-access base for the SQL Server classes. Its static helpers create a connection from
 * dmConf.GetDBConnectionString for each call, run a query or procedure, and return a DataTable,
 * DataSet, scalar or success flag. Most DataTable helpers funnel into doSelectCommand and doSelect
 * overloads inherited from dbBase, which keeps connection handling and logging in one place.
 * doSelectCommandSet logs and returns null on failure, doSelect(SqlCommand) retries through
 * handleException and then rethrows, and ExecuteScalar rethrows. Instance helpers build parameter
 * lists and table-valued parameters for derived classes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;



namespace DM2WebDB.SQL2005
{
    internal abstract class sqlBase : dbBase
    {
        internal static DataTable doSelect(string sql)
        {
            return doSelect(sql, "sqlBase::doSelect", dmConf.GetDBConnectionString());
        }

        internal static DataTable doSelectCommand(SqlCommand cmd)
        {
            // Logging of the SQL text is on by default.
            return doSelectCommand(cmd, true);
        }

        internal static DataTable execStoredProcWithNoArgs(string spName)
        {
            // Wraps a procedure name in a stored-procedure command with no parameters and returns
            // the DataTable from doSelectCommand.
            var safeCmd = new SqlCommand(spName)
            {
                CommandType = CommandType.StoredProcedure
            };
            return doSelectCommand(safeCmd);
        }

        // Use this instead of doSelect(string) in new code
        internal static DataTable doSafeSelect(string sel)
        {
            // Forwards unchanged to doSelect(string), so it behaves exactly like that method.
            return doSelect(sel);
        }
        // Use this instead of doSelectCommand(SqlCommand) in new code
        internal static DataTable doSelectCommand(SqlCommand cmd, bool performLogging)
        {
            return doSelectCommand(cmd, "sqlBase::doSelectCommand", dmConf.GetDBConnectionString(), performLogging);
        }

        internal static DataSet doSelectCommandSet(SqlCommand cmd)
        {
            return doSelectCommandSet(cmd, true);
        }


        /// <summary>
        /// Runs the command on a new connection and fills every result set it returns into one
        /// DataSet.
        /// </summary>
        internal static DataSet doSelectCommandSet(SqlCommand cmd, bool performLogging)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataSet ds = new DataSet();

            try
            {
                using (SqlConnection con = new SqlConnection(dmConf.GetDBConnectionString()))
                {
                    cmd.Connection = con;
                    SqlDataAdapter SqlDa = new SqlDataAdapter(cmd);
                    // Sets a 120-second timeout on the caller's own command, because the adapter's
                    // SelectCommand is that same object.
                    SqlDa.SelectCommand.CommandTimeout = 120;
                    if (performLogging)
                    {
                        GetSQLString(cmd, "sqlBase::doSelectCommandSet", logger, false);    // sql should be logged at level 3 if at all
                    }
                    // Fill opens the closed connection itself and closes it again afterwards; the
                    // using block disposes it in either case.
                    SqlDa.Fill(ds);
                }
            }

            catch (Exception ex)
            {
                // The SQL is logged again with the error flag unless performLogging was set and
                // the log level is 5 or higher.
                if (!(performLogging && logger.GetLogLevel() >= 5))
                {
                    GetSQLString(cmd, "sqlBase::doSelectCommandSet", logger, true);    // sql should be logged at level 3 if at all, or 1 on error
                }
                logger.Error("sqlBase::doSelectCommandSet", "Failed to get data.");
                logger.Error("sqlBase::doSelectCommandSet", "SQL Command Text: [{0}]", (cmd != null) ? cmd.CommandText : string.Empty);
                logger.Error("sqlBase::doSelectCommandSet", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
                logger.DebugLvl("sqlBase::doSelectCommandSet", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                if (ex.InnerException != null)
                {
                    logger.Error("sqlBase::doSelectCommandSet", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
                    logger.DebugLvl("sqlBase::doSelectCommandSet", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
                }
                // Null tells callers the fill failed. A successful query with no rows still
                // returns a non-null DataSet.
                ds = null;
            }

            return ds;
        }

        /// <summary>
        /// Retrying variant that allows at most six fill attempts: nMaxRetries is checked before it
        /// is incremented, so checks with 0 through 5 pass and the seventh check, with 6, breaks.
        /// After each exception, handleException decides whether to stop and may change
        /// commandTignout and bCloseConnection through its ref arguments.
        /// </summary>
        internal static DataSet doSelect(SqlCommand cmd)
        {

            #region init...

            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Exception exSqlCaught = null;
            int nRetry = 0;
            int commandTignout = 120;
            int nMaxRetries = 0;
            bool bCloseConnection = false;
            bool bExceptionGenerated = true;
            bool bSuccess = false;
            DataSet dsResult = new DataSet();
            #endregion

            using (SqlConnection con = new SqlConnection(dmConf.GetDBConnectionString()))
            {

                cmd.Connection = con;
                GetSQLString(cmd, "sqlBase::doSelect", logger, false);    // sql should be logged only at level 3 if at all

                while (!bSuccess)
                {
                    try
                    {
                        if (nMaxRetries++ > 5)
                        {
                            break;
                        }
                        // Clearing first drops rows left by a partial fill from an earlier
                        // attempt, so a retry does not append to them.
                        dsResult.Clear();
                        SqlDataAdapter SqlDa = new SqlDataAdapter(cmd);
                        SqlDa.SelectCommand.CommandTimeout = commandTignout;
                        SqlDa.Fill(dsResult);
                        bExceptionGenerated = false;
                        bSuccess = true;
                    }

                    catch (Exception ex)
                    {
                        // Here bSuccess means handleException has decided the loop should end, not
                        // that a fill worked. bExceptionGenerated stays true in that case, so the
                        // exception is rethrown below.
                        bSuccess = handleException(ref nRetry, ex,ref commandTignout,  con, ref bCloseConnection, logger, "sqlBase::doSelect", cmd, true);
                        exSqlCaught = ex;
                    }

                    finally
                    {
                        if (bSuccess && con != null)
                        {
                            if (con.State != System.Data.ConnectionState.Closed)
                            {
                                con.Close();
                            }
                        }
                    }
                }
            }

            // Throws only when no attempt succeeded; a fill that worked after earlier failures
            // returns its data. When the retry limit is reached, the last caught exception is
            // thrown.
            if (bExceptionGenerated && exSqlCaught != null)
            {
                throw exSqlCaught;
            }

            return dsResult;
        }
        

        internal static bool doCommand(SqlCommand cmd)
        {
            return doCommand(cmd, "sqlBase::doCommand", dmConf.GetDBConnectionString());
        }

        internal static bool doCommand(SqlCommand cmd, DbConnection conn)
        {
            // conn must be a SqlConnection, or the cast throws InvalidCastException. It is
            // attached to cmd before the same three-argument doCommand overload runs, this time
            // with its own log tag.
            cmd.Connection = (SqlConnection)conn;
            return doCommand(cmd, "sqlBase::doCommand(2)", dmConf.GetDBConnectionString());
        }
        
        /// <summary>
        /// Returns an already opened connection that the caller must close or dispose. Returns null
        /// if creating or opening it fails; such errors are logged, not thrown.
        /// </summary>
        internal static SqlConnection GetDBConnection()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            SqlConnection con = null;

            try
            {
                con = new SqlConnection(dmConf.GetDBConnectionString());
                    con.Open();
            }
            catch (Exception ex)
            {
                logger.Error("sqlBase::GetDBConnection", "Failed to get DB Connection.");
                logger.Error("sqlBase::GetDBConnection", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
                logger.DebugLvl("sqlBase::GetDBConnection", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                if (ex.InnerException != null)
                {
                    logger.Error("sqlBase::GetDBConnection", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
                    logger.DebugLvl("sqlBase::GetDBConnection", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
                }
                con = null; // if an existing connection is broken, we should not be using that anyway
            }

            return con;
        }

        protected override string getConnectionString()
        {
            // Supplies the same configured connection string that the static helpers use.
            return dmConf.GetDBConnectionString();
        }

        /// <summary>
        /// Opens its own connection, runs the SQL text and casts the first column of the first row
        /// to T. Any exception, including a failed cast, disposes whatever was created and logs the
        /// SQL when the log level is below 5. It is then rethrown by a bare throw, so its stack
        /// trace is kept.
        /// </summary>
        internal static T ExecuteScalar<T>(string sql)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            SqlConnection conn = null;
            SqlCommand cmd = null;

            try
            {
                conn = new SqlConnection(dmConf.GetDBConnectionString());
                conn.Open();
                cmd = new SqlCommand(sql, conn);
                object res = cmd.ExecuteScalar();
                // On success, the command and the connection are disposed before the cast.
                cmd.Dispose();
                conn.Dispose();
                return (T)res;
            }
            catch (Exception)
            {
                cmd?.Dispose();
                conn?.Dispose();
                if (logger.GetLogLevel() < 5)
                {
                    GetSQLString(cmd, "sqlBase::ExecuteScala", logger, true);
                }
                throw;
            }
        }

        //Adds an array of parameters to a SQL command
        internal string AddArrayParameters<T>(SqlCommand sqlCommand, T[] array, string paramName)
        {
            // Example: paramName "id" with array {5, 7} adds @id0=5 and @id1=7 and returns "@id0,
            // @id1" for splicing into the SQL text. An empty array adds nothing and returns an
            // empty string.
            string[] paramNames = new string[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                paramNames[i] = string.Format("@{0}{1}", paramName, i);
                sqlCommand.Parameters.AddWithValue(paramNames[i], array[i]);
            }
            return string.Join(", ", paramNames);
        }

        internal SqlParameter BuildIdValueListParameter(string name, Dictionary<int, string> values)
        {
            // Builds a structured parameter of type dbo.IdValueList with one row per dictionary
            // entry, the key in id and the value in value. Both columns are added without a type,
            // so the DataTable stores them as strings, keys included.
            DataTable table = new DataTable();
            table.Columns.Add("id");
            table.Columns.Add("value");
            foreach (var entry in values)
            {
                table.Rows.Add(entry.Key, entry.Value);
            }
            return new SqlParameter()
            {
                TypeName = "dbo.IdValueList",
                Value = table,
                ParameterName = name,
                SqlDbType = SqlDbType.Structured
            };
        }
    }
}

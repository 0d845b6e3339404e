namespace DM2WebDB
{
	using System;
	using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using System.Xml;
    using System.Diagnostics;
 
    /// <summary>
    /// Class which have functions which are used by all types of DB classes
    /// </summary>
    public abstract class dbBase
    {
        /// <summary>
        /// Terminator used between statements in logged SQL
        /// </summary>
        private const string sqlStmtTerminator = ";";

        /// <summary>
        /// Column values of the current object
        /// </summary>
        private Hashtable row;

        /// <summary>
        /// By default UseProcessName is FALSE
        /// </summary>
        private static bool useProcessName = false;

        /// <summary>
        /// Call this constructor only from a child class,
        /// base class is not intended for creating objects.
        /// </summary>
        internal dbBase()
        {
            row = new Hashtable();
        }

        /// <summary>
        /// Returns the assembly where the XML messages are located
        /// </summary>
        /// <returns></returns>
        public static string GetXmlAssembly()
        {
            return "CVXmlManagedMsgStandard";
        }
            
        #region abstracts

        /// <summary>
        /// method to return connection string
        /// </summary>
        /// <returns></returns>
        protected  virtual string getConnectionString()
        {
            throw new NotImplementedException();
        }

        /// <summary>
		/// reads an XmlReader and returns XML as string
		/// </summary>
		/// <param name="command">SQL command to execute native query on connected db</param>
		/// <returns>XMl as string</returns>
        internal string readXMLFromCommand(SqlCommand command)
        {
            return readXMLFromCommand(command, false);
        }

        /// <summary>
        /// Sets ARITHABORT ON on the open connection for commands that need it
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="existingConn"></param>
        private void runSetOptionCommandIfNeeded(string cmdText, SqlConnection existingConn)
        {
            // Failures here are logged and swallowed, so a failed SET never stops the main command
            // from running.
            try
            {
                // this SQL option needs to be set if we are using a persistent connection and using computed indexes, native text and n-dimensional functions.
                if (cmdText != null && cmdText.Equals("DM2GetContainerList", StringComparison.OrdinalIgnoreCase)
                    && existingConn != null && existingConn.State == ConnectionState.Open)
                {
                    using (SqlCommand cmd = new SqlCommand("SET ARITHABORT ON", existingConn))
                    {
                        cmd.ExecuteNonQuery();
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("dbBase::runSetOptionCommandIfNeeded",3, "ARITHABORT set to ON for command text [{0}]", cmdText);
                    }
                }
            }
            catch (Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("dbBase::runSetOptionCommandIfNeeded", e);
            }
        }
		/// <summary>
		/// reads an XmlReader and returns XML as string
		/// </summary>
		/// <param name="command">SQL command to execute native query on connected db</param>
		/// <returns>XMl as string</returns>
        internal string readXMLFromCommand(SqlCommand command, bool ignoreResponseLogging)
        {
            // Runs the command as an XML reader on a fresh connection and returns the concatenated
            // XML fragments, retrying through handleException. A failure that is not retried, or
            // retries that run out, rethrows the last exception.
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
            Exception lastException = null;
			int retryCount = 0;
            int commandTimeout = 120;
			int i = 0;
			bool exceptionPrinted = false;
			bool isSuccess = false;
			bool returnValue = false;
            StringBuilder responseXml = new StringBuilder();
			XmlReader readr = null;
            string result = string.Empty;
            string outputString = string.Empty;
			using (SqlConnection localConn = new SqlConnection(getConnectionString()))
            {
                // The caller's command is rebound to this method's connection. Any connection it
                // carried before is replaced. The command is logged before the connection opens.
                command.Connection = localConn;
                GetSQLString(command, "dbBase::readXMLFromCommand", debug);
				localConn.Open();

				while (!returnValue) 
				{
					try 
					{
						// The buffer is cleared per attempt so a partial read from a failed
						// attempt is never mixed into the result.
						responseXml.Clear();
						if (i++ > 5)
                        {
							// max loop tried, break from here
							break;
                        }

                        // SQL Vul 15731374991 Mitigation Starts
                        runSetOptionCommandIfNeeded(command.CommandText, localConn);
                        // SQL Vul 15731374991 Mitigation ends

                        command.CommandTimeout = commandTimeout;
						readr = command.ExecuteXmlReader();
						if (null != readr)
                        {
							readr.Read();
                        }

                        // Every top-level fragment is read until end of file. ReadOuterXml
                        // advances the reader, so this loop consumes the whole result.
                        while (readr.ReadState != ReadState.EndOfFile)
                        {
                            responseXml.Append(readr.ReadOuterXml());
                        }
                        result = outputString = responseXml.ToString();

                        if (!ignoreResponseLogging)
                        {
                            int sizeToPrintInVerboseInt =
                            DM2WebLib.dmConf.getMaxStringSizetoPrintInVerbose();
                            if (sizeToPrintInVerboseInt <= 0)
                            {
                                sizeToPrintInVerboseInt = 5000; // Log upto 5000 chars by default
							}

                            // The log copy keeps the head and tail and cuts the middle unless log
                            // level 10 is on. With the limit 5000 and 12000 characters, it keeps
                            // chars 0..2499 and 9500..11999. The returned result is never trimmed.
                            if (!debug.IsLOG_10 && (outputString.Length > sizeToPrintInVerboseInt))
                            {
                                int from = outputString.Length - sizeToPrintInVerboseInt / 2;
                                outputString = string.Format("{0} -********-Object Size is huge, content trimmed-********- {1}"
                                    , outputString.Substring(0, sizeToPrintInVerboseInt / 2), outputString.Substring(from, sizeToPrintInVerboseInt / 2));
                            }

                            debug.DebugLvl("dbBase::readXMLFromCommand", 5, "Return XML: [{0}] ", outputString);
                        }

                        returnValue = isSuccess = true;
					}
                    catch (Exception ex)
                    {
                        returnValue = handleException(ref retryCount, ex, ref commandTimeout, localConn, ref exceptionPrinted, debug, "dbBase::readXMLFromCommand", command);
                        lastException = ex;
                    }
                    finally
                    {
						// The connection is closed only once the loop is ending; during retries it
						// stays open for the next attempt.
						if (returnValue) 
						{
							if (localConn != null)
							{
								if (localConn.State != ConnectionState.Closed)
								{
									localConn.Close();
								}
							}
						}
					
					}    // finally
				} // looping while
				if (!isSuccess && lastException != null)
				{
					throw lastException;
				} // only exception
			} // using local sqlConn
			return result;
		} // readXMLFromCommand

        /// <summary>
        /// Function which performs the execute scalar.
        /// </summary>
        /// <param name="cmd">The command object</param>
        /// <returns>The scalar value returned by the command</returns>
        internal object executeScalar(SqlCommand cmd, string function, bool performLogging)
        {
            // Same retry pattern as readXMLFromCommand, but it returns the first column of the
            // first row. A null result means there were no rows or the value was null, as
            // ExecuteScalar defines.
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
            Exception lastException = null;
            int retryCount = 0;
            int commandTimeout = 120;
            int i = 0;
            bool exceptionPrinted = false;
            bool isSuccess = false;
            bool returnValue = false;
            object retValue = null;
            using (SqlConnection localConn = new SqlConnection(getConnectionString()))
            {
                cmd.Connection = localConn;
                
                if(performLogging)
                {
                    GetSQLString(cmd, function, debug);
                }
                localConn.Open();
                while (!returnValue)
                {
                    try
                    {
                        if (i++ > 5)
                        {
                            // max loop tried, break from here
                            break;
                        }

                        // Reset so that a value from an earlier failed attempt can never be
                        // returned.
                        retValue = null;
                        cmd.CommandTimeout = commandTimeout;
                        retValue = cmd.ExecuteScalar();               

                        returnValue = isSuccess = true;

                    }
                    catch (Exception ex)
                    {
                        returnValue = handleException(ref retryCount, ex, ref commandTimeout, localConn, ref exceptionPrinted, debug, function, cmd, performLogging);
                        lastException = ex;

                    }
                    finally
                    {
                        if (returnValue)
                        {
                            if (localConn != null)
                            {
                                if (localConn.State != ConnectionState.Closed)
                                {
                                    localConn.Close();
                                }
                            }
                        }

                    }    // finally


                } // looping while

                if (!isSuccess && lastException != null)
                {
                    throw lastException;
                } // only exception
            } // using local sqlConn
            return retValue;
        } // executeScalar
        /// <summary>
        /// Performs the select operation, which returns datSet, on the given connecttion
        /// </summary>
        /// <param name="command">The command which is executed</param>
        /// <returns>DataSet after executing</returns>
        internal DataSet doSelectSet(SqlCommand command)
        {
            // Unlike the other select helpers, this one has no retry loop: one failure is logged
            // and rethrown.
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
            if (debug.GetLogLevel() >= 5)
            {
                GetSQLString(command, "dbBase::doSelectSet", debug); // echo the SQL for debug purposes only.
            }

            DataSet ds = new DataSet();
            using (SqlConnection localConn = new SqlConnection(getConnectionString()))
            {
                // The adapter opens and closes the connection itself during Fill, so it is never
                // opened explicitly here.
                SqlDataAdapter adapter = new SqlDataAdapter();
                adapter.SelectCommand = command;
                adapter.SelectCommand.Connection = localConn; // Assign the local connection
                adapter.SelectCommand.CommandTimeout = 120;
                try
                {
                    adapter.Fill(ds);
                }
                catch (Exception e) 
                {
                    try 
                    {
                        debug.Error("dbBase::doSelectSet", "Failed to get data.");

                        // Below level 5 the SQL was not logged up front, so it is logged here once
                        // a failure makes it useful.
                        if (debug.GetLogLevel() < 5)
                        {
                            GetSQLString(command, "dbBase::doSelectSet", debug); // echo the SQL for debug purposes only.
                        }

                        debug.Error("dbBase::doSelectSet", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                        debug.DebugLvl("dbBase::doSelectSet", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                        if (e.InnerException != null)
                        {
                            debug.Error("dbBase::doSelectSet", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                            debug.DebugLvl("dbBase::doSelectSet", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                        }
                        ds = null;
                    } // try
                    catch {} // ignore
                    throw e;
                } // catch
            } // using connection 
            return ds;
        } // doSelectSet

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="key">Colum name in DB</param>
		/// <returns>Result based on the column, if exists else NULL</returns>
		public object this[string key]
		{
			// Returns null for a missing column instead of throwing, so null means either absent
			// or stored as null.
			get
			{
				if (row.ContainsKey(key)) 
				{
					return row[key];
				}
				return null;
			}
			set 
			{
                // Assigning after a remove gives the same end state as a plain assignment: the key
                // maps to the new value.
                if (row.ContainsKey(key))
                {
                    row.Remove(key);
                }
				row[key] = value;
			}
		}

        /// <summary>
		/// To get the column names
		/// </summary>
		/// <returns>Column names</returns>
		public List<string> dmKeys()
		{
			return new List<string>(System.Linq.Enumerable.Cast<string>(row.Keys));
		}
	
		/// <summary>
		/// To access the value of the particuar column
		/// </summary>
		/// <param name="key">Key to be passed</param>
		/// <returns>Value of the key value passed</returns>
		public object dmKeyValue(string key)
		{
			// A missing key yields null, because that is how Hashtable's indexer behaves.
			return row[key];
		}

        /// <summary>
        /// Gets the module name based on seelected option to coject
        /// </summary>
        public static string MODULENAME
        {
            get
            {
                // When useProcessName is set, the module name follows the hosting process, so
                // several assemblies loaded into one process can report different names.
                if ((useProcessName) && (Process.GetCurrentProcess() != null))
                {
                    return Process.GetCurrentProcess().ProcessName;
                }
                else
                {
                    return "DM2WebDB";
                }
            }
        }
        /// <summary>
        /// To have both standard dll and new dlls in same process so that there is no conflict in conf lib
        /// </summary>
        public static bool USE_PROCESS_NAME
        {
            get
            {
                return useProcessName;
            }
            set
            {
                useProcessName = value;
            }
        }
       
        #endregion
        #region Input Escape and formating functions

        /// <summary>
        /// Performs any needed escape sequences for SQL server.
        /// </summary>
        /// <param name="sql">the input string that needs to be escaped for SQL</param>
        /// <returns>the escaped database string</returns>
        protected static string FormatSQLStringForLogging(string sql)
        {
            // This only doubles single quotes for display in logged SQL. The result is not wrapped
            // in quotes.
            if (sql != null) // escape the single quote for SQL
            {
                sql = sql.Replace("'", "''");
            }
            return (sql);
        }

        /// <summary>
        /// Performs any needed escape sequences for SQL server 
        /// and wraps the string in 'N' -- for multi byte (unicode) safety.
        /// </summary>
        /// <param name="sql">the input string that needs to be escaped for SQL</param>
        /// <returns>the escaped database string</returns>
        protected static string FormatSQLStringForRaw(string sql)
        {
            // Doubles the quotes and wraps the value as an N'...' literal, so O'Brien becomes
            // N'O''Brien'.
            if (sql != null) // escape the single quote for SQL
            {
                sql = "N'" + sql.Replace("'", "''") + "'";
            }

            // Only null reaches this branch, giving ''. An empty input has already become N'' and
            // is kept.
            if (null == sql || 0 == sql.Length)
            {
                sql = "''";
            }

            return (sql);
        }

        protected static string FormatBooleanForSQL(bool input)
        {
            if (!input)
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }
        // this method is used to replace accidentally introduced CRLF for some reports to happen
        public static String FormatStringForLogging(string strRespXML)
        {
            // Tabs, line feeds and carriage returns are removed, not replaced with spaces, so
            // words separated only by a newline join together.
            string strRegexCRLF = "\\t|\\n|\\r"; //Regex to find CRLF

            string strReplaceWithCRLF = ""; // Replace with empty charecters

            // Initialize Regex and find the CRLF text to be replaced and replace them
            System.Text.RegularExpressions.Regex oRegex = new System.Text.RegularExpressions.Regex(strRegexCRLF);
            return oRegex.Replace(strRespXML, strReplaceWithCRLF);
        }
		
        protected static string FormatSortDirForSQL(string input)
        {
            // ASCENDING and DESCENDING map to ASC and DESC in any letter case. Null becomes empty,
            // and any other text passes through unchanged.
            string retVal = input;
            if (null == retVal)
            {
                retVal = String.Empty;
            }
            else if (retVal.Equals("ASCENDING", StringComparison.OrdinalIgnoreCase))
            {
                retVal = "ASC";
            }
            else if (retVal.Equals("DESCENDING", StringComparison.OrdinalIgnoreCase))
            {
                retVal = "DESC";
            }
            return retVal;
        }

        protected static int FormatBooleanForSQLAsBit(bool input)
        {
            if (!input)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        protected static string EscapeInvalidXMLChar(string input)
        {
            string outputString = string.Empty;
            if (!string.IsNullOrEmpty(input))
            {
               // Escapes the five XML special characters. Null and empty input both return an
               // empty string.
               return System.Security.SecurityElement.Escape(input);            
            }
            return outputString;
        }

        protected void LogCommandError(string commandText, Exception e, DM2WebLib.EvDebugDM2Wrapper debug, string function)
        {
            debug.Error(function, string.Format("Failed to execute the command [{0}].", commandText));
            debug.Error(function, "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
            debug.DebugLvl(function, 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
            if (e.InnerException != null)
            {
                debug.Error(function, "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                debug.DebugLvl(function, 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
            }
        }

        /// <summary>
        /// Writes the command with its parameter values to the log at level 5 and above, or always
        /// when "always" is set. Formatted mode produces runnable T-SQL; otherwise it writes a
        /// compact name:[value] list. Exceptions are logged and swallowed, so logging never breaks
        /// the command.
        /// </summary>
        protected static void GetSQLString(SqlCommand cmd, string function, DM2WebLib.EvDebugDM2Wrapper debug, bool always = false)
        {
            string me = "dbBase.GetSQLString";
            int sizeToPrintInVerboseInt =
            DM2WebLib.dmConf.getMaxStringSizetoPrintInVerbose();

            try
            {
                if (debug.GetLogLevel() >= 5 || always)
                {
                    if (cmd != null && cmd.Parameters.Count > 0)
                    {
                        if (!DM2WebLib.dmConf.enableFormatDBLogging())
                        {
                            StringBuilder paramBuilder = new StringBuilder();
                            
                            paramBuilder.AppendFormat("[{0}] with ", cmd.CommandText);
                            bool isFirstParam = true;
                            foreach (SqlParameter commandParameter in cmd.Parameters)
                            {
                                if (!isFirstParam)
                                {
                                    paramBuilder.Append(" , ");
                                }

                                StringBuilder param = new StringBuilder();
                                // The raw Value is appended first. For a DataTable parameter, the
                                // type's ToString is written before the row text or the
                                // placeholder.
                                param.Append(commandParameter.Value);

                                if (commandParameter.SqlDbType.Equals(SqlDbType.Structured)
                                    && commandParameter.Value is DataTable)
                                {
                                    param.AppendFormat("{0}", debug.GetLogLevel() >= 10 ?
                                        GetTableInputAsString((DataTable)commandParameter.Value, commandParameter)
                                    : "Table type logging is bulky and enabled only above log level 5");

                                }

                                paramBuilder.AppendFormat("{0}:[{1}]", commandParameter.ParameterName, param.ToString());

                                isFirstParam = false;
                            }

                            // Newlines become spaces and tabs are dropped so each command logs on
                            // a single line.
                            debug.DebugLvl(function, 1, "Executing {0}", getStringToPrint(paramBuilder.ToString(), debug.IsLOG_10).Replace("\t", "").Replace("\n", " ").Replace("\r", " "));
                        }
                        else
                        {
                            bool isStoredProc = cmd.CommandType.Equals(CommandType.StoredProcedure);
                            StringBuilder paramBuilder = new StringBuilder();
                            StringBuilder spTableSqlbuilder = new StringBuilder();
                            for (int i = 0; i < cmd.Parameters.Count; i++)
                            {
                                SqlParameter commandParameter = cmd.Parameters[i];

                                BuildParamString(paramBuilder, spTableSqlbuilder, commandParameter, isStoredProc, i == cmd.Parameters.Count - 1, debug);
                            }

                            // Lines longer than the verbose size limit are routed to the separate
                            // BulkDB logger, and a one-line note about this goes to the main log
                            // first.
                            if (paramBuilder.Length + spTableSqlbuilder.Length > sizeToPrintInVerboseInt
                                || cmd.CommandText.Length + paramBuilder.Length > sizeToPrintInVerboseInt)
                            {
                                debug.Error(function, "Log line redirected to {0}.log", "BulkDB");
                                debug = DM2WebLib.Utils.LogUtil.getLogger("BulkDB");
                            }

                            // A stored procedure is logged as "exec name @p = v,...", with any
                            // table variable declarations placed ahead of it. Text commands are
                            // logged as DECLARE/SET lines followed by the command text.
                            if (cmd.CommandType == CommandType.StoredProcedure)
                            {
                                debug.DebugLvl(function, 1, "{0} exec {1} {2}", spTableSqlbuilder.ToString(), cmd.CommandText, paramBuilder.ToString());
                            }
                            else 
                            {
                                debug.DebugLvl(function, 1, "{0} {1} {2}", paramBuilder.ToString(), Environment.NewLine, cmd.CommandText);
                            }
                        }
                    }
                    else if (cmd != null)
                    {
                        // A command without parameters logs just its text, prefixed with exec even
                        // for text commands.
                        debug.DebugLvl(function, 1, "exec " + cmd.CommandText +" ");
                    }
                }
            }
            catch (Exception e)
            {
                debug.DebugLvl(me, 1, "Calling function is {0}", function);
                debug.logException(function, e);
            }
        }

        /// <summary>
        /// Appends one parameter to the log. A table-valued parameter in a stored procedure call
        /// goes into a separate declaration buffer, and only its name goes into the argument list,
        /// so the declaration can be printed before the exec.
        /// </summary>
        protected static void BuildParamString(StringBuilder paramBuilder, StringBuilder spTableSqlbuilder, SqlParameter commandParameter, bool isStoredProc, bool isLastParam, DM2WebLib.EvDebugDM2Wrapper debug)
        {
            StringBuilder targetBuilder = paramBuilder;

            // input params is of TVP table type.
            if (commandParameter.SqlDbType.Equals(SqlDbType.Structured) && commandParameter.Value is DataTable)
            {
                targetBuilder = isStoredProc? spTableSqlbuilder : paramBuilder;

                targetBuilder.AppendFormat("{0}", debug.GetLogLevel() >= 10 ?
                                                    GetTableString((DataTable)commandParameter.Value, commandParameter)
                                                : "Table type logging is bulky and enabled only above log level 5");

                if (isStoredProc)
                {
                    // Build param string for SP                    
                    paramBuilder.AppendFormat("{0}{1}", commandParameter.ParameterName, !isLastParam ? "," : string.Empty);
                }
            }   
            else
            {
                // predefined types or default types param handling
                if (isStoredProc)
                {
                    // Build param string for SP
                    targetBuilder.AppendFormat("{0}{1}", getParameterNameValueAssignment(commandParameter, debug, true), !isLastParam ? "," : string.Empty);
                }
                else
                {
                    // Text commands get one statement per parameter, for example "DECLARE @id AS
                    // Int ; SET @id = 5 ;", so the logged script runs as written.
                    targetBuilder.AppendFormat("DECLARE {0} AS {1} {2} SET {3} {2}", 
                            commandParameter.ParameterName, 
                            getParameterTypeString(commandParameter),
                            sqlStmtTerminator,
                            getParameterNameValueAssignment(commandParameter, debug, false));
                }
            }
        }
        protected static string getParameterNameValueAssignment(SqlParameter commandParameter, DM2WebLib.EvDebugDM2Wrapper debug, bool isStoredProc)
        {
            return string.Format("{0} = {1}", commandParameter.ParameterName, getParameterValueString(commandParameter, debug, isStoredProc));
        }

        protected static string getParameterTypeString(SqlParameter commandParameter)
        {
            return string.Format("{0}{1}", commandParameter.SqlDbType.ToString(), getParameterSizeString(commandParameter));
        }

        private static string getParameterSizeString(SqlParameter commandParameter) 
        {
            string parameterSizeString = string.Empty;
            if (isStringParameter(commandParameter))
            {
                // In the declared type, Size -1 or anything over 4000 becomes (max). Size 0
                // becomes (10), and any other size is used as given, so NVarChar of size 50 prints
                // as NVarChar(50). Non-string types get no size.
                if (commandParameter.Size == -1 || commandParameter.Size > 4000)
                {
                    parameterSizeString = "max";
                }
                else if (commandParameter.Size == 0) //guard default to an arbitrary value to avoid crash.
                {
                    parameterSizeString = "10";
                }
                else
                {
                    parameterSizeString = commandParameter.Size.ToString();
                }
                parameterSizeString = string.Format("({0})", parameterSizeString);
            }
            return parameterSizeString;
        }

        protected static string getParameterValueString(SqlParameter commandParameter, DM2WebLib.EvDebugDM2Wrapper debug, bool isStoredProc)
        {
            bool isNotNullParameter = (commandParameter.Value != null);
            // A null Value prints as "default" in stored procedure calls. In text commands it
            // prints as the type's default literal instead. Values are converted with the
            // configured log culture, so numbers and dates match that culture.
            string param = isNotNullParameter ? FormatSQLStringForLogging(Convert.ToString(commandParameter.Value, DM2WebLib.dmConf.GetDBLogFormatCulture())) : isStoredProc ? "default" : getParameterDefaultValueString(commandParameter.SqlDbType);
            bool isLog10 = debug.GetLogLevel() >= 10;
            // Long values are trimmed head and tail below log level 10, before the quotes are
            // added.
            param = getStringToPrint(param, isLog10);

            string stringSignForParameter = string.Empty;
            string dateSignForParameter = string.Empty;
            // Quotes are added only to non-null values: string types get N'...', and date types
            // get '...'.
            if (isNotNullParameter)
            {
                if (isStringParameter(commandParameter))
                {
                    stringSignForParameter = "N'";
                }
                else if (isDateParameter(commandParameter))
                {
                    stringSignForParameter = "'";
                }

                if (isStringParameter(commandParameter) || isDateParameter(commandParameter))
                {
                    dateSignForParameter = "'";
                }
            }

            string parameterValueString = string.Format("{0}{1}{2}", stringSignForParameter, param, dateSignForParameter);
            return parameterValueString;
        }


        /// <summary>
        /// Keeps half the limit from the start and half from the end. With the default 5000 and a
        /// 7001-character value, chars 0..2499 and 4501..7000 are kept. A limit of 0 or less falls
        /// back to 5000.
        /// </summary>
        private static string getStringToPrint(string param, bool isLog10)
        {
            int sizeToPrintInVerboseInt =
            DM2WebLib.dmConf.getMaxStringSizetoPrintInVerbose();
            if (sizeToPrintInVerboseInt <= 0)
            {
                sizeToPrintInVerboseInt = 5000; // Log upto 5000 chars by default
            }
            if (!isLog10 && (param.Length > sizeToPrintInVerboseInt))
            {
                int from = param.Length - sizeToPrintInVerboseInt / 2;
                param = string.Format("{0} -********-Object Size is huge, content trimmed-********- {1}"
                    , param.Substring(0, sizeToPrintInVerboseInt / 2), param.Substring(from, sizeToPrintInVerboseInt / 2));
            }

            return param;
        }

        protected static string getParameterDefaultValueString(SqlDbType dbType)
        {
            string output = "";
            switch (dbType)
            {
                case SqlDbType.BigInt:
                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Int:
                case SqlDbType.Money:
                case SqlDbType.Real:
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt:
                    {
                        output = "0";
                        break;
                    }
                case SqlDbType.DateTime:
                    {
                        output = "NULL";
                        break;
                    }
            }
            return output;
        }

        protected static bool isDateParameter(SqlParameter commandParameter)
        {
            return commandParameter.DbType.Equals(DbType.DateTime) ||
                commandParameter.DbType.Equals(DbType.DateTime2) ||
                commandParameter.DbType.Equals(DbType.Date);
        }        

        protected static bool isStringParameter(SqlParameter commandParameter)
        {
            return commandParameter.DbType.Equals(DbType.String) ||
                commandParameter.DbType.Equals(DbType.StringFixedLength) ||
                commandParameter.DbType.Equals(DbType.AnsiString) ||
                commandParameter.DbType.Equals(DbType.AnsiStringFixedLength);
        }

        #region Table type handling
        /// <summary>
        /// Method to Generate table declaration and data insert script so that we can run by our own sql executor 
        /// with defining the table values as equivalent sql query with union clause
        /// </summary>
        /// <param name="dt">Input table</param>
        /// <param name="commandParameter">Input table param for function input parameter representation(Optional)</param>
        /// <returns>T-SQL script with table declaration</returns>
        public static string GetTableString(DataTable dt, SqlParameter commandParameter)
        {
            StringBuilder sb = new StringBuilder();

            string result = string.Empty;

            try
            {
                string tableName = commandParameter.ParameterName;
                if (string.IsNullOrEmpty(tableName))
                {
                    // A parameter with no name falls back to @inputTable, and a missing TypeName
                    // is declared as TABLE.
                    tableName = "@inputTable";
                }

                sb.AppendFormat("declare {0} {1}", tableName, string.IsNullOrEmpty(commandParameter.TypeName) ? "TABLE" : commandParameter.TypeName);
                sb.AppendLine();
                sb.AppendFormat("insert into {0}", tableName);
                sb.AppendLine();
                if ((dt != null && dt.Columns.Count > 0 && dt.Rows.Count > 0))
                {
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        for (int col = 0; col < dt.Columns.Count; col++)
                        {
                            if (col == 0)
                            {
                                sb.Append("SELECT ");
                            }
                            // DBNull prints as NULL; every other value becomes an N'' string
                            // literal whatever its column type.
                            sb.Append((dt.Rows[row][dt.Columns[col]] == DBNull.Value) ? "NULL" : FormatSQLStringForRaw(Convert.ToString(dt.Rows[row][dt.Columns[col]])));
                            sb.AppendFormat(" AS {0}", dt.Columns[col].ColumnName);
                            if (col < dt.Columns.Count - 1)
                            {
                                sb.Append(", ");
                            }
                        }
                        sb.AppendLine();
                        if (row < dt.Rows.Count - 1)
                        {
                            // Because UNION removes duplicates, identical rows appear once when
                            // the logged script is run.
                            sb.Append("UNION");
                            sb.AppendLine();
                        }
                    }                
                }
                result = sb.ToString();
            }
            catch(Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("sqlBase::GetTableString", e);
            }
            return result;
        }

        /// <summary>
        /// Method to Generate table values string as a list of row tuples,
        /// e.g. ((N'value1'), (N'value2'))
        /// </summary>
        /// <param name="dt">Input table to generate inputT</param>
        /// <param name="commandParameter">Input commandParam to get table type info (Optional) </param>
        /// <returns></returns>
        public static string GetTableInputAsString(DataTable dt, SqlParameter commandParameter)
        {
            StringBuilder sb = new StringBuilder();

            string result = string.Empty;

            try
            {
                if ((dt != null && dt.Columns.Count > 0 && dt.Rows.Count > 0))
                {
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        sb.Append("(");
                        for (int col = 0; col < dt.Columns.Count; col++)
                        {
                            sb.Append((dt.Rows[row][dt.Columns[col]] == DBNull.Value) ? "NULL" : FormatSQLStringForRaw(Convert.ToString(dt.Rows[row][dt.Columns[col]])));
                            if (col < dt.Columns.Count - 1)
                            {
                                sb.Append(", ");
                            }
                        }
                        sb.Append(")");
                        if (row < dt.Rows.Count - 1)
                        {
                            sb.Append(", ");
                        }
                    }                   
                }
                result = sb.ToString();
            }
            catch (Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("sqlBase::GetTableInputAsString", e);
            }
            return result;
        }

        /// <summary>
        /// Method to Generate SqlCommand instance with parameterized stored procedure where input is table type .. 
        /// This command can be executed where a table type input is involved.
        /// </summary>
        /// <param name="data">Input data to send as DataTable</param>
        /// <param name="spName">Proc name</param>
        /// <param name="TableTypeName">table type name</param>
        /// <param name="paramName">table parameter</param>
        /// <returns>prebuilt sqlCommand where all the options are set properly</returns>
        internal SqlCommand GetSPCommandForTableType(DataTable data, string spName, string TableTypeName, string paramName)
        {
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                    if (data != null && data.Rows.Count > 0)
                    {
                        SqlCommand cmd = new SqlCommand(spName);
                        SqlParameter parameter = cmd.Parameters.AddWithValue(paramName, data);
                        parameter.SqlDbType = SqlDbType.Structured;
                        parameter.TypeName = TableTypeName;
                        cmd.CommandType = CommandType.StoredProcedure;
                        return cmd;
                    }
            }
            catch (Exception e)
            {
                debug.logException("dbBase::GetSPCommandForTableType()", e);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Decides whether a SQL error is worth retrying, and sleeps 2 seconds before returning
        /// true for the listed error numbers or for messages starting with "Explicit Raise Error".
        /// Exceptions that are not SqlException are never retried.
        /// </summary>
        protected static bool isExceptionNeedRetry(Exception ex)
        {
            SqlException exception = ex as SqlException;

            if (exception != null)
            {
                bool needSleep = true;

                if (exception.Number == 1205 
                    || exception.Number == 1204 // Too many Locks or deadlocks, retry after 2 sec
                    || exception.Number == 57001
                    || exception.Number == -2 // connection timeout
                )
                {
                    // Deadlock detected, retry after 2 sec
                    System.Threading.Thread.Sleep(2000);
                }
                else if (!String.IsNullOrWhiteSpace(exception.Message) && exception.Message.StartsWith("Explicit Raise Error"))
                {
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    needSleep = false;
                }


                // Error number -1 is also retried, but without the 2-second pause, because
                // needSleep is false for it.
                return exception.Number == -1 || needSleep;
            }

            return false;
        }

        /// <summary>
        /// Shared retry policy for the execute loops; returning true ends the loop, false asks the
        /// caller to run the command again. The connection is repaired here first: a broken one is
        /// closed and any non-open one is reopened, so the next attempt runs on an open connection.
        /// </summary>
        protected static bool handleException(ref int retryCount, Exception exception, ref int commandTimeout, SqlConnection _conn, ref bool isExceptionPrinted, DM2WebLib.EvDebugDM2Wrapper debug, string function, SqlCommand cmd, bool performLogging = true)
        {
            bool finalResult = false;

            retryCount = retryCount + 1;

            // If PerformLoggingForceEnabled is ON, then let us make performLogging as TRUE irrespective of what is passed from client code.
            performLogging = (performLogging || DM2WebLib.dmConf.IsPerformLoggingForceEnabled());

            if (_conn.State == ConnectionState.Broken)
            {
                _conn.Close();
            }
            if (_conn.State != ConnectionState.Open)
            {
                _conn.Open();
            }

            debug.Error(function, "Exception [{0}]. Error message ...\n\t{1}", exception.GetType(), exception.Message);

            // The full exception and the SQL with its parameters are logged only on the first
            // failure of a command. Later retries log just the one-line error above.
            if (!isExceptionPrinted)
            {
                debug.logException(function, exception);

                isExceptionPrinted = true;
                // The forced-logging setting can switch this on even when the caller passed false.
                // GetSQLString is then called with always=true, so the SQL is written regardless
                // of the log level.
                if (performLogging)
                {
                    GetSQLString(cmd, function, debug, true);

                }
            } // *** not printing err message every time    


            if (isExceptionNeedRetry(exception))
            {

                // Retryable errors get at most five attempts in total, because the fifth failure
                // makes retryCount 5 and ends the loop. The callers' "i++ > 5" guard only acts as
                // a backstop and is not reached first.
                if (retryCount < 5)
                {
                    // Each retry scales the 120s default by the retry count: 1200 after the
                    // first failure, 2400 after the second, 3600 after the third, 4800 after the
                    // fourth.
                    commandTimeout = 120 * retryCount * 10;
                    debug.DebugLvl(function, 2, "Retrying the sql command for [{0}] time.", retryCount);
                    debug.DebugLvl(function, 1, "CommandTime increased to [{0}]sec.", commandTimeout);
                }
                else
                {
                    debug.DebugLvl(function, 3, "Returning failure after retrying the SQL command for 5 times...");
                    debug.Error(function, "SQL Command Text: [{0}]", cmd != null ? (performLogging ? cmd.CommandText: "Logging Disabled.") : string.Empty);
                    debug.logException(function, exception);
                    // The connection is closed on the final failure so the caller's cleanup finds
                    // it already closed.
                    _conn.Close();
                    finalResult = true; 
                }
                // continue the while loop to reattempt.
            }
            else
            {
                // Any error that isTExceptionNeedRetry rejects ends the loop after one attempt.
                // The caller then rethrows the stored exception.
                finalResult = true;
            }

            return finalResult;
        }

		/// <summary>
		/// dump SQL Server query if LOG_VERBOSE to DM2WEB.LOG 
		/// </summary>
		/// <param name="sel">SQL Server query string</param>
        protected static void logSQL(string sel, string function, DM2WebLib.EvDebugDM2Wrapper debug)
		{
            int sizeToPrintInVerboseInt =
            DM2WebLib.dmConf.getMaxStringSizetoPrintInVerbose();

			if (debug.GetLogLevel() >= 5) 
			{
				string selectString = sel;
                
                if (sizeToPrintInVerboseInt <= 0)
                {

                    sizeToPrintInVerboseInt = 5000; // Log upto 5000 chars by default
                }

                // Unless log10, the length is limited.
                if (debug.GetLogLevel() < 10 && (selectString.Length > sizeToPrintInVerboseInt))
                {
                    int from = selectString.Length - sizeToPrintInVerboseInt / 2;
                    selectString = string.Format("{0} -********-Object Size is huge, content trimmed-********- {1}"
                        , selectString.Substring(0, sizeToPrintInVerboseInt / 2), selectString.Substring(from, sizeToPrintInVerboseInt / 2));
                }

				debug.DebugLvl(function, 5, "Received Parameters: Select String [{0}]", selectString);
            }

        }

        /// <summary>
        /// The open connection is handed to the returned reader wrapper, so the caller owns closing
        /// it. It is closed here only if ExecuteReader throws. There is no retry, and the timeout
        /// is fixed at 600 seconds.
        /// </summary>
        protected static CvSqlDataReader doSelectCommandReader(SqlCommand cmd, string function, string connectionString, bool performLogging)
        {
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
            CvSqlDataReader reader = new CvSqlDataReader();
            SqlConnection localSqlConn;

            localSqlConn = new SqlConnection(connectionString);
            cmd.Connection = localSqlConn;
            // SQL Vul 15731374991 Mitigation Starts
            cmd.CommandTimeout = 600;
            // SQL Vul 15731374991 Mitigation ends
            reader.SqlConnection = localSqlConn;

            if(performLogging) 
            {
                GetSQLString(cmd, function, debug);
            }
            localSqlConn.Open();
            try
            {
                reader.Reader = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                if (localSqlConn != null)
                {
                    localSqlConn.Close();
                }
                throw e;
            }

            return reader;
        }

        /// <summary>
        /// Method to execute command and get the DataTable.
        /// Errors are logged and retried where possible; the last error is rethrown on failure.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected static DataTable doSelectCommand(SqlCommand cmd, string function, string connectionString, bool performLogging)
        {
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
            Exception lastException = null;
            int retryCount = 0;
            int commandTimeout = 120;
            int i = 0;
            bool exceptionPrinted = false;
            bool isSuccess = false;
            bool returnValue = false;
            DataTable returnDataTable = null;
            returnDataTable = new DataTable();

            SqlConnection localConn = null;
            bool isLocalToFunc = false;

            try
            {
                // An already open connection on the command is reused and left open, so the
                // command can run inside the caller's transaction. Otherwise a new connection is
                // created and disposed here.
                if(cmd.Connection != null && cmd.Connection.State == ConnectionState.Open) 
                {
                    localConn = cmd.Connection;
                }
                else 
                {
                    localConn = new SqlConnection(connectionString);
                    cmd.Connection = localConn;
                    isLocalToFunc = true;
                }

                if (performLogging)
                {
                    GetSQLString(cmd, function, debug);
                }

                while (!returnValue)
                {
                    try
                    {
                        if (i++ > 5)
                        {
                            // max loop tried, break from here
                            break;
                        }
                        // Cleared per attempt so rows from a failed partial Fill do not stay in
                        // the result.
                        returnDataTable.Clear();
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.SelectCommand.CommandTimeout = commandTimeout;
                            adapter.Fill(returnDataTable);
                            returnValue = isSuccess = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        returnValue = handleException(ref retryCount, ex, ref commandTimeout, localConn, ref exceptionPrinted, debug, function, cmd, performLogging);
                        lastException = ex;
                    }
                    finally
                    {
                        // Only a connection created here is closed. A borrowed one stays open for
                        // the caller.
                        if (returnValue && isLocalToFunc)
                        {
                            if (localConn != null)
                            {
                                if (localConn.State != ConnectionState.Closed)
                                {
                                    localConn.Close();
                                }
                            }
                        }

                    }    // finally
                } // looping while
            }
            finally 
            {
                if(isLocalToFunc && localConn != null)
                {
                    localConn.Dispose();
                }
            }
            if (!isSuccess && lastException != null)
            {
                throw lastException;
            } // only exception

		    return returnDataTable;
		} // doSelectCommand

		/// <summary>
		/// Runs raw select text with retries on its own connection. The text is logged as given,
		/// without parameters.
		/// </summary>
		protected static DataTable doSelect(string sel, string function, string connectionString)
		{
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
			Exception lastException = null;
			int retryCount = 0;
            int commandTimeout = 120;
			int i = 0;
			bool exceptionPrinted = false;
			bool isSuccess = false;
			bool returnValue = false;
            

			logSQL(sel, function, debug);

			DataTable returnDataTable = new DataTable();

            using (SqlConnection localConn = new SqlConnection(connectionString))
            {
				while (!returnValue) 
				{
					// A new adapter is created on each attempt; the shared table accumulates
					// nothing, because an attempt that throws is followed either by a retry or by
					// the rethrow.
					using (SqlDataAdapter adapter = new SqlDataAdapter(sel, localConn))
					{
						try 
						{
							if (i++ > 5)
                            {
								// max loop tried, break from here
								break;
                            }

                            adapter.SelectCommand.CommandTimeout = commandTimeout;
							adapter.Fill(returnDataTable);
							returnValue = isSuccess = true;
						}
						catch (Exception ex) 
						{
                            returnValue = handleException(ref retryCount, ex, ref commandTimeout, localConn, ref exceptionPrinted 
                            , debug, function, adapter.SelectCommand);
							lastException = ex;
						}
						finally
						{
							if (returnValue) 
							{
								if (localConn != null)
								{
									if (localConn.State != ConnectionState.Closed)
									{
										localConn.Close();
									}
								}
							}
						}    // finally
					} // using SqlDataAdapter 
                } // looping while
            } // using localsql conn

			if (!isSuccess && lastException != null)
			{
				throw lastException;
			} // only exception

			return returnDataTable;
		} // doSelect

		/// <summary>
		/// The generic query execution method.
		/// </summary>
		/// <param name="cmd">The command to execute in SQL Server.</param>
		/// <returns>True if successful, false otherwise.</returns>
		internal static bool doCommand(SqlCommand cmd, string function, string connectionString)
		{
            DM2WebLib.EvDebugDM2Wrapper debug = DM2WebLib.Utils.LogUtil.getLogger();
			Exception lastException = null;
			int retryCount = 0;
            int commandTimeout = 120;
			int i = 0;
			bool exceptionPrinted = false;
			bool isSuccess = false;
			bool returnValue = false;
            SqlConnection localConn = null;
			bool isLocalToFunc = false;

			GetSQLString(cmd, function, debug);

			try
            {
                if(cmd.Connection != null && cmd.Connection.State == ConnectionState.Open) 
                {
                    // reuse an existing connection object if specified by upper caller.
                    // This is performace wise and also easier to perform rollback for nested operations as done
                    // when executing inside a transaction.
                    localConn = cmd.Connection;
                }
                else 
                {
                    // We need to create connection.
                    localConn = new SqlConnection(connectionString);
			        cmd.Connection = localConn;
					// The connection is assigned before opening. handleException reopens this same
					// object on retries.
					localConn.Open();
                    isLocalToFunc = true;
				}

				while (!returnValue) 
				{
					try 
					{

						if (i++ > 5)
                        {
							// max loop tried, break from here
							break;
                        }

                        cmd.CommandTimeout = commandTimeout;
						cmd.ExecuteNonQuery();
						returnValue = isSuccess = true;
					}
					catch (Exception ex) 
					{
                        returnValue = handleException(ref retryCount, ex, ref commandTimeout, localConn, ref exceptionPrinted
                                                    , debug, function, cmd);
                        lastException = ex;
					}

				} // looping while
			}
			finally
			{
                // We need to close connection only if we have created the connection.
                // This case applies when this function re-uses connection object from parent level (explicitly passed in cmd.Connection)
                if (returnValue && isLocalToFunc && localConn != null)
				{
					localConn.Dispose();
				}
			}

			if (!isSuccess && lastException != null)
			{
				throw lastException;
			} // only exception


			return isSuccess;
		}
        #endregion

        #region XML processing
        /// <summary>
        /// execute any stored proc which wraps a XML string as input and 
        /// outputs the returned XML back as the out parameter
        /// </summary>
        /// <param name="namespaceName"></param>
        /// <param name="assembly"></param>
        /// <param name="storedProc"></param>
        /// <param name="req"></param>
        /// <param name="argsToStoreProcedure"></param>
        /// <returns></returns>
        internal object executeXMLOnSP(string namespaceName, string assembly, string storedProc, object req, Hashtable argsToStoreProcedure, bool returnDataTable = false)
        {
            string dbResponse = null;
            string serializedReq = string.Empty;
            int logLevel = DM2WebLib.EvDebugHelper.getLogger().GetLogLevel();
            if (req != null)
            {
                try
                {
                    serializedReq = DM2WebLib.XMLHelper.encode(req);
                }
                catch (Exception e)
                {
                    DM2WebLib.EvDebugHelper.getLogger().DebugLvl("dbBase::executeXMLOnSP(Req)", 1, "Cannot proceed..Error serializing the request : [{0}]", serializedReq);
                    DM2WebLib.EvDebugHelper.getLogger().logException("dbBase::executeXMLOnSP(Req)", e);
                    // When serialization fails, null is returned and the procedure is never
                    // called.
                    return dbResponse;
                }
            }
            if (DM2WebLib.EvDebugHelper.getLogger().GetLogLevel() >= 5)
            {
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("dbBase::executeXMLOnSP(Req)", 5, "The Request : [{0}]", serializedReq);
            }
            try
            {
                string result = string.Empty;
                SqlCommand command = new SqlCommand(storedProc);
                command.CommandType = CommandType.StoredProcedure;
                if (argsToStoreProcedure != null && argsToStoreProcedure.Keys.Count > 0)
                {
                    // Extra arguments are added in the Hashtable's enumeration order, which is
                    // unspecified, so they are matched by name, not position.
                    foreach (string param in argsToStoreProcedure.Keys)
                    {
                        command.Parameters.AddWithValue(param, argsToStoreProcedure[param]);
                    }
                }
                // An empty serialized request adds no XML parameter at all, so the procedure must
                // default it.
                if (!string.IsNullOrEmpty(serializedReq))
                {
                    command.Parameters.AddWithValue("@i_xmlText", serializedReq);
                }
                if (returnDataTable)
                {
                    return doSelectCommand(command, "dbBase::executeXMLOnSP(Req)", getConnectionString(), true);
                }
                else
                {
                    // true suppresses logging the reply inside readXMLFromCommand; it is logged
                    // below only at level 10.
                    dbResponse = readXMLFromCommand(command, true);
                }
            }
            catch (Exception e)
            {
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("dbBase::executeXMLOnSP(Req)", 1, "Error executing : [{0}]", storedProc);
                DM2WebLib.EvDebugHelper.getLogger().logException("dbBase::executeXMLOnSP(Req)", e);
            }

            object resp = null;
            if (DM2WebLib.EvDebugHelper.getLogger().GetLogLevel() >= 10)
            {
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("dbBase::executeXMLOnSP(Req)", 10, "The response returned :[{0}]", dbResponse);
            }
            try
            {
                if(string.IsNullOrEmpty(dbResponse))
                {
                    DM2WebLib.EvDebugHelper.getLogger().DebugLvl("dbBase::executeXMLOnSP(Req)", 1, "Response is null. Could not perform deserialization");
                }
               else if (dbResponse.Contains("CVGui"))
                {
                    resp = processResponse(dbResponse, namespaceName, assembly);
                }
                else
                {
                    resp = XmlManagedMsg.XMLDecoder.ReadXml(dbResponse, null, namespaceName, assembly);
                }
            }
            catch (Exception e)
            {
                DM2WebLib.EvDebugHelper.getLogger().DebugLvl("dbBase::executeXMLOnSP(Req)", 1, "Cannot proceed..Error de-serializing the response from DB : [{0}]", dbResponse);
                DM2WebLib.EvDebugHelper.getLogger().logException("dbBase::executeXMLOnSP(Req)", e);
            }

            return resp;
        }

        /// <summary>
        /// Process the DB response and form object  of CvGuiMsg Or CvGuiDataContract
        /// </summary>
        /// <param name="xml">DB response for Work lists and Distribute schedules</param>
        /// <param name="namespaceName">namespace of the expected response type</param>
        /// <param name="assemblyName">assembly of the expected response type</param>
        /// <returns>CVGuiMsg/CVGuiDataContract</returns>
        protected static object processResponse(string xml, string namespaceName, string assemblyName)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    // A namespace containing DataContract keeps the caller's assembly. Every other
                    // case switches both the namespace and the assembly to the CVGuiMsg defaults.
                    if (namespaceName != null && namespaceName.IndexOf("DataContract") > -1)
                    {
                        namespaceName = "CVGuiDataContract";
                    }
                    else
                    {
                        namespaceName = "CVGuiMsg";
                        assemblyName = GetXmlAssembly();
                    }
                    return XmlManagedMsg.XMLDecoder.ReadXml(xml, null, namespaceName, assemblyName);

                }
                catch (Exception e)
                {
                    DM2WebLib.EvDebugHelper.getLogger().DebugLvl("csBase::processResponse", 1, "Error in de-serializing the response : [{0}]", xml);
                    DM2WebLib.EvDebugHelper.getLogger().logException("csBase::processResponse", e);
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Generates the create table DDL to hold the data items to pass to stored procedures as XML string
        /// </summary>
        /// <param name="resourceUniquePath">Resource uri in the resource pointed to resourceIsInModuleOfType</param>
        /// <param name="resourceIsInModuleOfType">The type that points to the dll that has the resource</param>
        /// <param name="debug">pass the debug wrapper around the log</param>
        /// <param name="function">name of the calling function, for logging only</param>
        /// <param name="tempTableName">the unique and per connection temp table name to be used fo this operation</param>
        /// <returns>the DDL as a string builder</returns>
        protected System.Text.StringBuilder BuildDropAndCreateTempTableSQL(string resourceUniquePath, Type resourceIsInModuleOfType, DM2WebLib.EvDebugDM2Wrapper debug, string function, string tempTableName)
        {
            int createTableIndex = 0;
            string tableDDLTemplate = DM2WebLib.Utils.ReflectionUtil.GetFromResources(resourceUniquePath, resourceIsInModuleOfType); // e.g. dbModule.SQLQueries.createTableDDL_IntType_NVARCHAR.ddl, typeof(DM2WebDB)
            System.Text.StringBuilder creationSqlBuilder = null;

            if (string.IsNullOrEmpty(tableDDLTemplate))
            {
                debug.Error(function, "ERROR: Failed to determine table definition to pass the data to stored procedure sp_dm2_UpdateRestoreJobIDBulk.");
            } 
            else if ((createTableIndex = tableDDLTemplate.IndexOf("create table", System.StringComparison.OrdinalIgnoreCase)) > -1) 
            {
                creationSqlBuilder = new System.Text.StringBuilder();
                // The existence check uses tempdb, so tempTableName is expected to be a # temp
                // table name for this guard to find it.
                creationSqlBuilder.AppendFormat("IF OBJECT_ID('tempdb.dbo.{0}') IS NOT NULL\r\nBEGIN\r\n\tDROP TABLE {0}\r\nEND\r\n", tempTableName);
                creationSqlBuilder.Append(tableDDLTemplate.Substring(createTableIndex));
                creationSqlBuilder.AppendLine();
            } 
            else 
            {
                debug.Error(function, "ERROR: Failed to locate create table statement in specified resource file: {0}", resourceUniquePath);
            }

            return creationSqlBuilder;
        }

        /// <summary>
        /// builds a SqlCommand object with predetermined table name parameter for the specified stored procedure.
        /// The stored procedure execution will be the last statement of the commands.
        /// </summary>
        /// <param name="table">the user input datatable</param>
        /// <param name="storedProcName">the stored procedure to attach the parameter and execution statement</param>
        /// <param name="desiredTableName">the final table name where the user wants us to place the data.</param>
        /// <param name="storedProcParams">any additional params to the stored procedure</param>
        /// <param name="sqlBuilder">a string builder where the command is to be computed and applied.</param>
        /// <returns>A sqlcommand that can executed directly. The sqlBuilder param though can be used for logging purpose by the caller to log the command query that executes.</returns>
        protected SqlCommand BuildInsertSQLCommand(DataTable table, string storedProcName, string desiredTableName, List<string> storedProcParams, StringBuilder sqlBuilder)
        {
            string insertTemplate = "INSERT INTO {0} ({1})";
            StringBuilder columnsBuilderTemplate = new StringBuilder();
            StringBuilder columnsBulderRow = null;
            bool useFirstRowColumnsAsTemplate = true;
            bool oneTimeExtraction = true;
            DataRow dataRow = null;
            SqlCommand cmdToSend = new SqlCommand();
            string paramName;

            // Build the INSERT SQL
            for (int row = 0; row < table.Rows.Count; row++)
            {
                useFirstRowColumnsAsTemplate = true;
                dataRow = table.Rows[row];
                columnsBulderRow = new System.Text.StringBuilder();
                columnsBulderRow.AppendFormat("{0} SELECT ", Environment.NewLine);
                foreach (DataColumn col in table.Columns)
                {
                    // Auto-increment columns are left out of both the column list and the values,
                    // so the database fills them.
                    if (col.AutoIncrement)
                    {
                        continue;
                    }
                    if (useFirstRowColumnsAsTemplate)
                    {
                        useFirstRowColumnsAsTemplate = false;
                    }
                    else
                    {
                        if (oneTimeExtraction)
                        {
                            columnsBuilderTemplate.Append(", ");
                        }
                        columnsBulderRow.Append(", ");
                    }
                    // The column list is taken from the first row only; oneTimeExtraction switches
                    // off after it.
                    if(oneTimeExtraction)
                    {
                        columnsBuilderTemplate.Append(col.ColumnName);
                    }
                    paramName = string.Format("@Row{0}_{1}", row + 1, col.ColumnName);
                    columnsBulderRow.Append(paramName);
                    cmdToSend.Parameters.AddWithValue(paramName, dataRow[col.ColumnName]);
                } // foreach col in cols
                if (oneTimeExtraction)
                {
                    // desiredTableName overrides the DataTable's own name when given.
                    sqlBuilder.AppendFormat(insertTemplate, desiredTableName ?? table.TableName, columnsBuilderTemplate.ToString());
                    oneTimeExtraction = false;
                }
                sqlBuilder.Append(columnsBulderRow);
                if (row != (table.Rows.Count - 1))
                {
                    sqlBuilder.Append(Environment.NewLine.ToString());
                    // UNION ALL keeps duplicate rows, so identical data rows are each inserted.
                    sqlBuilder.Append(" UNION ALL ");
                }
            }
            sqlBuilder.AppendFormat("{0} EXEC {1}", Environment.NewLine, storedProcName);
            bool firstParamDone = true;
            // Additional params storedProcParams
            if (storedProcParams != null && storedProcParams.Count > 0)
            {
                foreach (string additionalProcParam in storedProcParams)
                {
                    if (firstParamDone)
                    {
                        firstParamDone = false;
                    }
                    else 
                    {
                        sqlBuilder.Append(",");
                    }
                    // The extra arguments are inserted verbatim after the procedure name, comma
                    // separated, and are not parameterized or escaped here.
                    sqlBuilder.AppendFormat(" {0}", additionalProcParam);
                }
            }

            cmdToSend.CommandText = sqlBuilder.ToString();
            cmdToSend.CommandType = CommandType.Text;

            return cmdToSend;
        }

    }
}

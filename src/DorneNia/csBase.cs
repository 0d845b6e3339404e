/*
 * Gives derived data access classes shared helpers that run SQL text, SqlCommand objects and
 * stored procedures against the database named by dmConf.GetDorneNiaDBConnectionString. Most of
 * these hand the command and a caller tag for log lines to dbBase. A second group builds job
 * requests. CreateTaskInfo fills a TaskInfo with one subtask and one association, taken from the
 * compliance, power restore or legal hold request that matches the operation type. CreateSchedule
 * makes a one-time Pattern starting now, and CreateTaskRequest stamps the task header onto a
 * TaskInfo. executeXMLOnSP decodes the XML held in a stored procedure's first result cell into
 * message objects, and the remaining helpers turn lists into IN clauses, comma strings or table
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Transactions;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

using DM2WebLib;
using DM2WebLib.Utils;
using TMMsgMsg;
using CvEntitiesMsg;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// DorneNia data access class.
    /// This class acts as the base class for all of the dorneNia data access classes.
    /// It provides helper methods for common operations.
    /// All dorneNia data access methods should be implemented in derived classes.
    /// </summary>
    /// <seealso cref="dmBase" />
    internal abstract class csBase : dmBase
    {
        #region Select Commands
        /// <summary>
        /// Do a select query and returns the result as a DataTable.
        /// </summary>
        /// <param name="sel">The select query to execute.</param>
        /// <returns></returns>
        internal DataTable doSelectCheck(string sel)
        {
            // The logger is fetched once and used for both the verbose trace and the failure path
            // below.
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();

            // The query text is logged here only at verbose level, and the failure path logs it
            // only below verbose level, so it appears in the log at most once per call.
            if (debugLogger.GetLogLevel() >= (int)Enums.EvAMDebugLogLevel.kVerbose)
            {
                debugLogger.DebugLvl($"{nameof(csBase)}::doSelect", (int)Enums.EvAMDebugLogLevel.kVerbose, "Received Parameters: Select String [{0}]", sel);
            }

            // The connection string comes from a connectionMap built over this instance, unlike
            // the static helpers, which read dmConf directly.
            connectionMap conMap = new connectionMap(this);
            // The table is created before the query runs, so the caller always gets a table object
            // even when Fill throws: either empty or holding whatever rows were loaded first.
            DataTable dtToReturn = new DataTable();

            using(SqlConnection conn = new SqlConnection(conMap.GetDBConnectionString()))
            {
                // The connection is handed to the adapter closed; SqlDataAdapter.Fill opens a
                // closed connection itself and closes it again afterwards, so no explicit Open is
                // needed.
                SqlDataAdapter dataAdapter = new SqlDataAdapter(sel, conn);
                // Gives the query 120 seconds instead of SqlCommand's default of 30.
                dataAdapter.SelectCommand.CommandTimeout = 120;

                try
                {
                    dataAdapter.Fill(dtToReturn);
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed here rather than rethrown, so the method
                    // returns normally with the table as Fill left it.
                    debugLogger.Error($"{nameof(csBase)}::doSelect", "Failed to get data.");

                    // At verbose level the query text was already logged on entry, so it is
                    // repeated here only at lower levels, at error level.
                    if (debugLogger.GetLogLevel() < (int)Enums.EvAMDebugLogLevel.kVerbose)
                    {
                        debugLogger.DebugLvl($"{nameof(csBase)}::doSelect", (int)Enums.EvAMDebugLogLevel.kError, "Received Parameters: Select String [{0}]", sel);
                    }

                    debugLogger.Error($"{nameof(csBase)}::doSelect", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                    // The adapter's FillLoadOption and the exception's HelpLink are logged as
                    // extra diagnostics alongside the message.
                    debugLogger.Error($"{nameof(csBase)}::doSelect", "Logging Timeouts....{0}", dataAdapter.FillLoadOption.ToString());
                    debugLogger.Error($"{nameof(csBase)}::doSelect", "Logging Timeouts....{0}", e.HelpLink);
                    debugLogger.DebugLvl($"{nameof(csBase)}::doSelect", (int)Enums.EvAMDebugLogLevel.kError, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);

                    // Only one level of inner exception is logged; deeper nesting is not walked.
                    if (e.InnerException != null)
                    {
                        debugLogger.Error($"{nameof(csBase)}::doSelect", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                        debugLogger.DebugLvl($"{nameof(csBase)}::doSelect", (int)Enums.EvAMDebugLogLevel.kError, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                    }
                }
                finally
                {
                    // Closes the connection if it is still open before the using block disposes
                    // it.
                    if (conn != null && conn.State != ConnectionState.Closed)
                        conn.Close();
                }
            }

            return dtToReturn;
        }

        /// <summary>
        /// Forwards the text unchanged to doSelect, so it behaves exactly like that method,
        /// including the DorneNia connection string.
        /// </summary>
        internal static DataTable doSafeSelect(string sel)
        {
            return doSelect(sel);
        }
        #endregion // Select Commands

        #region Command Execution

        /// <summary>
        /// Do a command.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns></returns>
        internal static bool doCommand(SqlCommand cmd)
        {
            // Delegates to dbBase.doCommand with this class's caller tag and the DorneNia
            // connection string; the returned flag comes from that method.
            return dbBase.doCommand(cmd, $"{nameof(csBase)}::doCommand", dmConf.GetDorneNiaDBConnectionString());
        }

        /// <summary>
        /// Do a command.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <param name="conn">The database connection to use.</param>
        /// <returns></returns>
        internal static bool doCommand(SqlCommand cmd, DbConnection conn)
        {
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();

            // cmd.CommandText is read before conn is checked, so cmd itself must never be null.
            debugLogger.DebugLvl($"{nameof(csBase)}::doCommand", (int)Enums.EvAMDebugLogLevel.kVerbose, "Received Parameters: Command String [{0}]", cmd.CommandText);
            // With no connection supplied, the command runs on a new connection to the DorneNia
            // database.
            if (conn == null)
            {
                return doCommand(cmd);
            }

            try
            {
                // conn must be a SqlConnection, because the as-cast yields null for any other
                // DbConnection and leaves the command with no connection. It must also already be
                // open: this overload neither opens nor closes it, which lets a caller run several
                // commands on one connection it owns.
                cmd.Connection = conn as SqlConnection;
                cmd.CommandTimeout = 120;
                // The affected-row count is discarded; any completed call reports true.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                debugLogger.Error($"{nameof(csBase)}::doCommand", "Failed to get data.");
                // The failing command's SQL is passed to dbBase.GetSQLString together with the
                // logger, and the exception is then rethrown. Unlike doSelectCheck, this overload
                // lets failures reach the caller.
                dbBase.GetSQLString(cmd, $"{nameof(csBase)}::doCommand", debugLogger, true);
                throw ex;
            }

            return true;
        }
        #endregion // Command Execution

        #region DB Helpers

        internal static DataTable doSelectCommandWithXmlTextInput(String spName, String xml, string xmlTextParamName = "@xmlText")
        {
            SqlCommand cmd = new SqlCommand(spName) { CommandType = CommandType.StoredProcedure };
            // AddWithValue infers the parameter type from the string value, so the XML is sent as
            // NVarChar text.
            cmd.Parameters.AddWithValue(xmlTextParamName, xml);
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Do a select command based on a SQLCommand.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns></returns>
        internal static DataTable doSelectCommand(SqlCommand cmd)
        {
            // Logging is on by default for this overload.
            return doSelectCommand(cmd, true);
        }

        /// <summary>
        /// Do a select command based on a SQLCommand.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns></returns>
        internal static DataTable doSelectCommand(SqlCommand cmd, bool performLogging)
        {
            // performLogging is passed unchanged to dbBase.doSelectCommand, which decides what it
            // suppresses.
            return dbBase.doSelectCommand(cmd, $"{nameof(csBase)}::doSelectCommand", dmConf.GetDorneNiaDBConnectionString(), performLogging);
        }

        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns></returns>
        internal object executeScalar(SqlCommand cmd)
        {
            // The short overload turns logging on.
            return executeScalar(cmd, true);
        }

        /// <summary>
        /// Executes the scalar.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns></returns>
        internal object executeScalar(SqlCommand cmd, bool performLogging)
        {
            // Forwards to the three-argument executeScalar, adding this class's caller tag.
            return executeScalar(cmd, $"{nameof(csBase)}::executeScalar", performLogging);
        }

        /// <summary>
        /// Do a select query and returns the result as a DataTable.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        /// <returns></returns>
        internal static DataTable doSelect(string sql)
        {
            // Runs raw SQL text through dbBase.doSelect on the DorneNia connection string, so any
            // values in sql must already be formatted by the caller.
            return dbBase.doSelect(sql, $"{nameof(csBase)}::doSelect", dmConf.GetDorneNiaDBConnectionString());
        }

        /// <summary>
        /// Gets the db connection.
        /// </summary>
        /// <returns></returns>
        internal static SqlConnection GetDBConnection()
        {
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();
            SqlConnection conn = null;
            // Returns an open connection that the caller owns and must dispose; on failure it
            // returns null after logging, so callers must check the result before use.
            try
            {
                conn = new SqlConnection(dmConf.GetDorneNiaDBConnectionString());
                conn.Open();
            }
            catch (Exception e)
            {
                debugLogger.Error($"{nameof(csBase)}::GetDBConnection", "Failed to get DB Connection.");
                debugLogger.Error($"{nameof(csBase)}::GetDBConnection", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                debugLogger.DebugLvl($"{nameof(csBase)}::GetDBConnection", (int)Enums.EvAMDebugLogLevel.kError, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);

                if (e.InnerException != null)
                {
                    debugLogger.Error($"{nameof(csBase)}::GetDBConnection", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    debugLogger.DebugLvl($"{nameof(csBase)}::GetDBConnection", (int)Enums.EvAMDebugLogLevel.kError, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }

                // Clearing the reference makes a failed Open look the same to callers as a failed
                // constructor.
                conn = null;
            }
            return conn;
        }

        #endregion //DB Helpers

        #region  DM2 Specific

        /// <summary>
        /// binaryRevision is not read: the name is copied unchanged into SPNameToExecute and the
        /// result is always true.
        /// </summary>
        internal static bool GetSPToExecute(string SPName, string binaryRevision, ref string SPNameToExecute)
        {
            SPNameToExecute = SPName;
            return true;
        }

        /// <summary>
        /// Creates the task information for power restore
        /// </summary>
        /// <param name="powerRestoreReq">The power restore req.</param>
        /// <returns></returns>
        internal static TaskInfo CreateTaskInfo(DM2ContentIndexingMsg.ComplianceDirector compDirectorReq, StartPowerRstSearchReq powerRestoreReq, DM2ContentIndexingMsg.StartLegalHoldRestoreReq lhRestoreReq, TaskOperationType operationType, SubTaskType subTaskType, string scheduleName, bool isComplianceRestore, bool isFolderRestore, int restoreType)
        {
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();
            // The Task header is left empty here; CreateTaskRequest later sets its user, type,
            // sequence number and description.
            TaskInfo taskInfo = new TaskInfo
            {
                task = new Task()
            };

            // subTask and options are the very objects stored on subTaskInfo, so every assignment
            // through them below ends up in the single subtask added at the end.
            SubTaskInfo subTaskInfo = new SubTaskInfo();
            GenericEntity assocEntity = new GenericEntity();
            SubTask subTask = subTaskInfo.subTask = new SubTask();
            JobOption options = subTaskInfo.options = new JobOption();

            CVTimeZone timeZone = new CVTimeZone();
            // restoreType 11 or 12 sets isVM. That flag appends the search id to the SEARCH
            // destination path, suppresses some extended-option flags, and forces the browse
            // options block further down.
            bool isVM = (restoreType == 11 || restoreType == 12) ? true : false;
            // isDownload is set only in the information management/reference copy branch and the
            // non-compliance SEARCH branch, from a non-empty download link. When it is true, a
            // completion callback is registered at the end.
            bool isDownload = false;
            bool customRestoreLocation = false;
            subTask.operationType = operationType;
            subTask.subTaskName = scheduleName;
            subTask.subTaskType = subTaskType;

            //For future, mulitple cells as input
            assocEntity.commCellId = 2;
            // This default is overwritten from powerRestoreReq in the non-compliance SEARCH and
            // RESTORE branches; other branches keep 0.
            assocEntity.applicationId = 0;

            timeZone.TimeZoneID = 1000;
            timeZone.TimeZoneName = "CommCell Time Zone";

            // restoreType 13, 14 or 15 marks a custom restore location. Of these, only 13 also
            // switches the ACL type to restore all ACLs.
            customRestoreLocation = restoreType == 13 ||
                                    restoreType == 14 ||
                                    restoreType == 15;
            debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Input restoreType value = [{0}]", restoreType);

            // This branch reads compDirectorReq.searchId, complianceId and stagingClientId with no
            // null check, so compDirectorReq must be non-null for these two operation types.
            if (operationType == TaskOperationType.INFORMATION_MANAGEMENT || (int)operationType == (int)TaskOperationType.CVReferenceCopy)
            {
                if (operationType == TaskOperationType.INFORMATION_MANAGEMENT)
                {
                    debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kInformational, "Setting options for info management job");
                }
                else
                {
                    debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kInformational, "Setting options for reference Copy job");
                }

                options.adminOpts = new AdminOption();

                //Set the Compliance options
                options.adminOpts.infoMgmtOption = new InfoMgmtOption();
                options.serverOptions = new ServerOptions();
                // The compliance request's search id becomes the job id on the server options.
                options.serverOptions.jobId = compDirectorReq.searchId;

                //Set required fields on InfoMgmtOptions
                options.adminOpts.infoMgmtOption.complianceId = (int)compDirectorReq.complianceId;

                //Set the run search bit on search OPTIONS to ensure search phase is run when bulk operation is done
                if (compDirectorReq.isBulkJobFromWebUI)
                {
                    options.adminOpts.infoMgmtOption.runSearchPhase = 1;
                    debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kInformational, "Setting the runSearchPhase to 1, for bulk operation job");
                }

                // Global Download Job from Power Search result
                isDownload = (!string.IsNullOrEmpty(compDirectorReq?.options?.downloadOptions?.downloadLink));

                // The new restore options start with no ACL restore and the custom-location flag.
                // convertToPDF is true only for restoreType 17, and EML zipping and folder
                // hierarchy come from the download options, each falling back to false when any
                // link in that chain is null.
                if (options.restoreOptions == null)
                {
                    // Need to init the restore options
                    options.restoreOptions = new RestoreOption {
                        restoreACLsType = RestoreACLsType.RESTORE_ACLS_NONE,
                    commonOptions = new RestoreCommonOptions
                    {
                        powerRestoreCustomLocation = customRestoreLocation,
                        convertToPDF = (restoreType == 17),
                        convertToEml = compDirectorReq?.options?.downloadOptions?.zipEML ?? false,
                         folderHierarchy = compDirectorReq?.options?.downloadOptions?.folderHierarchy ?? false
                    }
                };
                }

                // Only information management jobs turn on skipErrorsAndContinue; reference copy
                // jobs leave that flag as created.
                if ((int)operationType != (int)TaskOperationType.CVReferenceCopy)
                {
                    debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", 2, "Setting the skipError to true for information management job.");
                    options.restoreOptions.commonOptions.skipErrorsAndContinue = true;
                }

                //Set the destination and source info
                options.restoreOptions.destination = new RestoreDestination {
                    destClient = new ClientEntity { clientId = compDirectorReq.stagingClientId },
                    destPath = new List<string> { compDirectorReq.stagingPath },
                };

                // With a custom location, impersonation comes from two admin preferences.
                // Otherwise it comes from the staging client's cache settings, and then only for
                // UNC paths.
                if (customRestoreLocation)
                {
                    if (restoreType == 13)
                    {
                        options.restoreOptions.restoreACLsType = RestoreACLsType.RESTORE_ALL_ACLS;
                    }

                    // Each preference lookup uses its own dmAdminPref instance, keyed by the enum
                    // member's name, and the result is cast to string.
                    dmAdminPref adminPref = new dmAdminPref();
                    EDMUserPreference pref = EDMUserPreference.AlternateWebServerRestoreUserName;

                    string impersonationUserName = (string)adminPref.GetPreference(pref.ToString());

                    adminPref = new dmAdminPref();
                    pref = EDMUserPreference.AlternateWebServerRestorePassword;
                    string impersonationPassword = (string)adminPref.GetPreference(pref.ToString());

                    // Impersonation is enabled whenever a user name is configured. The stored
                    // password is decrypted first, and if the result is null or empty the user
                    // name is still set but no password is.
                    if (string.IsNullOrEmpty(impersonationUserName) == false)
                    {
                        if (impersonationPassword != null)
                        {
                            impersonationPassword = dmConf.GetDecryptedPassword(impersonationPassword);
                        }

                        options.restoreOptions.impersonation = new Impersonate();
                        options.restoreOptions.impersonation.user = new CommonMsg.UserPassword();

                        options.restoreOptions.impersonation.useImpersonation = true;
                        options.restoreOptions.impersonation.user.userName = impersonationUserName;
                        if (string.IsNullOrEmpty(impersonationPassword) == false)
                        {
                            options.restoreOptions.impersonation.user.password = System.Text.Encoding.UTF8.GetBytes(impersonationPassword);
                        }
                        else
                        {
                            debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Skip setting password in impersonation as corresponding preference is not set.");
                        }
                        
                        debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Impersonation credentials set on restore options. User: [{0}]", impersonationUserName);
                    }
                    else
                    {
                        debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Skip setting impersonation as corresponding preference not found.");
                    }

                }
                else
                {
                    // need to deal with access rights issue.
                    string folderStagingLocation = string.Empty;
                    string userName = string.Empty;
                    string password = string.Empty;

                    // Looks up the cache location and credentials for the staging client.
                    // Impersonation is added only when this lookup reports success and returns a
                    // non-empty location.
                    bool isDm2CacheAssociatedtoMA = new dmClient().GetDm2CacheInfo(compDirectorReq.stagingClientId, out folderStagingLocation, out userName, out password);

                    debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Was [{0}] to get Dm2 cache info: location: [{1}], username: [{2}]",
                    isDm2CacheAssociatedtoMA ? "able" : "unable", folderStagingLocation, userName);

                    if (isDm2CacheAssociatedtoMA == true && !string.IsNullOrEmpty(folderStagingLocation))
                    {
                        // Only a location starting with two backslashes (a UNC share) gets
                        // impersonation; a local path gets none.
                        if (folderStagingLocation.StartsWith("\\\\"))
                        {
                            // UNC path on dm2 media agent
                            options.restoreOptions.impersonation = new Impersonate();
                            options.restoreOptions.impersonation.user = new CommonMsg.UserPassword();

                            options.restoreOptions.impersonation.useImpersonation = true;
                            options.restoreOptions.impersonation.user.userName = userName;

                            // DecryptInputString takes the length by reference, and password is
                            // read with no null check, so GetDm2CacheInfo must set it. If
                            // decryption yields nothing, impersonation stays on with the user name
                            // only, and the success message is not logged.
                            var passwordLength = password.Length;
                            string decryptedPassword = dmConf.DecryptInputString(password, ref passwordLength);
                            if (!string.IsNullOrEmpty(decryptedPassword))
                            {
                                options.restoreOptions.impersonation.user.password = System.Text.Encoding.UTF8.GetBytes(decryptedPassword);
                                debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Impersonation credentials set on restore options. Location: [{0}],  User: [{1}]", 
                                folderStagingLocation, userName);
                            }
                        }
                    }
                } // custom = false
            }

            // The legal hold path replaces any restoreOptions outright and reads lhRestoreReq with
            // no null check, so that request is required here. powerRestoreReq is optional and is
            // used only for impersonation.
            if ((int)operationType == (int)TaskOperationType.SEARCH && isComplianceRestore)
            {
                debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kInformational, "Setting options for power restore job for Legal Hold");

                options.restoreOptions = new RestoreOption();
                RestoreOption restoreOpts = options.restoreOptions;
                options.restoreOptions.searchOption = new SearchRstOption();
                options.restoreOptions.commonOptions = new RestoreCommonOptions();

                //set restore destination
                restoreOpts.destination = new RestoreDestination();
                restoreOpts.destination.destClient = new ClientEntity();
                // Both the destination client and the association client come from destClientId,
                // while the path is the restore folder configured in dmConf rather than one from
                // the request.
                restoreOpts.destination.destClient.clientId = (int)lhRestoreReq.destClientId;
                restoreOpts.destination.destPath = new List<String>();
                restoreOpts.destination.destPath.Add(dmConf.getRestoreFolderPath());


                options.adminOpts = new AdminOption();
                options.adminOpts.infoMgmtOption = new InfoMgmtOption();
                InfoMgmtOption infoMgmtOpts = options.adminOpts.infoMgmtOption;

                options.serverOptions = new ServerOptions();
                // Index-free restore is flagged in two places: on the server options and on the
                // common restore options.
                options.serverOptions.lhIndexFreeRestore = true;
                restoreOpts.commonOptions.indexFreeRestore = true;

                //set legal hold options
                infoMgmtOpts.lhOpt = new LegalHoldOption();
                infoMgmtOpts.lhOpt.containerId = lhRestoreReq.containerId;
                infoMgmtOpts.lhOpt.userGuid = lhRestoreReq.userId;

                // The association takes its backupset and client from the legal hold request,
                // overriding the defaults set at the top.
                assocEntity.backupsetId = (int)lhRestoreReq.backupsetId;
                assocEntity.clientId = (int)lhRestoreReq.destClientId;

                restoreOpts.lhRestoreOption = new LHRestoreOption();

                // A download id turns the job into a zip file restore tagged with that id.
                if (!String.IsNullOrEmpty(lhRestoreReq.downloadId))
                {
                    restoreOpts.lhRestoreOption.downLoadGuid = lhRestoreReq.downloadId;
                    restoreOpts.commonOptions.zipFileRestore = true;
                }

                // The null check on powerRestoreReq lets legal hold restores run without a power
                // restore request. The password is sent as UTF-8 bytes only when it is non-empty.
                if (null != powerRestoreReq && null != powerRestoreReq.netUserName && powerRestoreReq.netUserName.Length > 0)
                {
                    //impersonation options
                    options.restoreOptions.impersonation = new Impersonate();
                    options.restoreOptions.impersonation.user = new CommonMsg.UserPassword();

                    options.restoreOptions.impersonation.useImpersonation = true;
                    options.restoreOptions.impersonation.user.userName = powerRestoreReq.netUserName;
                    if (!String.IsNullOrEmpty(powerRestoreReq.netUserPswd))
                    {
                        options.restoreOptions.impersonation.user.password = System.Text.Encoding.UTF8.GetBytes(powerRestoreReq.netUserPswd);
                    }
                }
            }

            // The non-compliance search path dereferences powerRestoreReq with no null check, so
            // it must be supplied for this operation.
            if ((int)operationType == (int)TaskOperationType.SEARCH && !isComplianceRestore)
            {
                debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kInformational, "Setting options for power restore job");
                options.restoreOptions = new RestoreOption();
                RestoreOption restoreOpts = options.restoreOptions;
                options.restoreOptions.searchOption = new SearchRstOption();
                // powerSearchId is set before the destination is built because folder and VM
                // downloads append it to the path.
                options.restoreOptions.searchOption.powerSearchId = (ulong)powerRestoreReq.searchId;
                assocEntity.backupsetId = powerRestoreReq.backupSetId;
                assocEntity.applicationId = powerRestoreReq.appType;
                assocEntity.clientId = (int)powerRestoreReq.destClientId;

                restoreOpts.destination = new RestoreDestination();
                restoreOpts.destination.destClient = new ClientEntity();
                restoreOpts.destination.destClient.clientId = (int)powerRestoreReq.destClientId;
                restoreOpts.destination.destPath = new List<string>();

                // For example, a destPath of C:\out and a search id of 42 on Windows produce the
                // destination C:\out\42; any other request uses destPath as given.
                if (isFolderRestore || isVM)
                {
                    //for folder download and vm download, destPath format is <destPath>/<searchid>
                    string destPath = powerRestoreReq.destPath + System.IO.Path.DirectorySeparatorChar.ToString() + restoreOpts.searchOption.powerSearchId;

                    restoreOpts.destination.destPath.Add(destPath);

                    if (isFolderRestore)
                    {
                        restoreOpts.browseOption = new BrowseOption();
                        // For folder downloads, restoreDeletedFiles becomes noImage on a fresh
                        // browse option, so restoreReq must be non-null in that case.
                        restoreOpts.browseOption.noImage = powerRestoreReq.restoreReq.restoreDeletedFiles;
                    }
                }
                else
                {

                    restoreOpts.destination.destPath.Add(powerRestoreReq.destPath);
                }

                restoreOpts.commonOptions = new RestoreCommonOptions();
                if (powerRestoreReq.extendedOpts != null && powerRestoreReq.extendedOpts.Length > 0)
                {
                    // Server options are created only when extended options are supplied.
                    options.serverOptions = new ServerOptions();
                    ServerOptions serverOpts = options.serverOptions;

                    // The string is read as flags at fixed positions 38, 41, 43, 46, 47, 48 and
                    // 51, so it must be at least 52 characters long. Any character other than '1'
                    // leaves that flag off.
                    string extendedOptions = powerRestoreReq.extendedOpts;
                    // For example, an ordinary request with '1' only at positions 38 and 43 ends
                    // with powerRestore and zipFileRestore true and every other flag in this block
                    // false. Folder and VM downloads never get powerRestore.
                    if (extendedOptions[38] == '1')
                    {
                        //two conditions: not from folder download and not from folder vmDownload
                        if (isFolderRestore == false && isVM == false)
                        {
                            restoreOpts.commonOptions.powerRestore = true;
                        }
                    }

                    // webServerViewRestore, like powerRestore, is withheld from folder and VM
                    // downloads.
                    if (extendedOptions[41] == '1')
                    {
                        if (isFolderRestore == false && isVM == false)
                        {
                            serverOpts.webServerViewRestore = true;
                        }
                    }

                    // Inside this block a folder restore always zips, whatever position 43 holds.
                    // Without extended options, neither zipFileRestore nor zipFolderRestore nor
                    // vmDownload is set at all.
                    if (extendedOptions[43] == '1' || isFolderRestore)
                    {
                        restoreOpts.commonOptions.zipFileRestore = true;
                    }

                    if (extendedOptions[46] == '1')
                    {
                        restoreOpts.commonOptions.complianceUserRestore = true;
                    }

                    if (extendedOptions[47] == '1')
                    {
                        restoreOpts.commonOptions.legalHoldRestore = true;
                    }

                    if (extendedOptions[48] == '1')
                    {
                        restoreOpts.commonOptions.legalHoldSkipRestore = true;
                    }

                    if (extendedOptions[51] == '1')
                    {
                        serverOpts.lhIndexFreeRestore = true;
                    }

                    if (isFolderRestore)
                    {
                        restoreOpts.commonOptions.zipFolderRestore = true;
                    }

                    if (isVM)
                    {
                        restoreOpts.commonOptions.vmDownload = true;
                    }
                }

                // Only restoreType 13 restores all ACLs; every other value, including 14 and 15,
                // restores none.
                if (restoreType == 13)
                {
                    restoreOpts.restoreACLsType = RestoreACLsType.RESTORE_ALL_ACLS;
                }
                else
                {
                    restoreOpts.restoreACLsType = RestoreACLsType.RESTORE_ACLS_NONE;
                }

                // convertToEml and folderHierarchy fall back to false when DownloadOptions is
                // null. ConvertToPDF is read straight from the request here, not derived from
                // restoreType 17 as in the information management branch.
                restoreOpts.commonOptions.convertToEml = (powerRestoreReq?.DownloadOptions?.zipEML ?? false);
                restoreOpts.commonOptions.convertToPDF = powerRestoreReq.ConvertToPDF;
                restoreOpts.commonOptions.folderHierarchy = (powerRestoreReq?.DownloadOptions?.folderHierarchy ?? false);

                // A non-empty download link in the power restore request enables the completion
                // callback registered below.
                isDownload = (!string.IsNullOrEmpty(powerRestoreReq?.DownloadOptions?.downloadLink));

                restoreOpts.commonOptions.skipErrorsAndContinue = true; //every time, skip error...no impact
                debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", 2, "Setting the skipError to true for power restore job.");
                // The custom-location flag is carried into the job here; unlike the information
                // management branch, this path sets no impersonation from admin preferences.
                restoreOpts.commonOptions.powerRestoreCustomLocation = customRestoreLocation;

                // Request-supplied credentials enable impersonation, and the password bytes are
                // added only when the password is non-empty.
                if (null != powerRestoreReq.netUserName && powerRestoreReq.netUserName.Length > 0)
                {
                    //impersonation options
                    restoreOpts.impersonation = new Impersonate();
                    restoreOpts.impersonation.user = new CommonMsg.UserPassword();

                    restoreOpts.impersonation.useImpersonation = true;
                    restoreOpts.impersonation.user.userName = powerRestoreReq.netUserName;
                    if (!String.IsNullOrEmpty(powerRestoreReq.netUserPswd))
                    {
                        restoreOpts.impersonation.user.password = System.Text.Encoding.UTF8.GetBytes(powerRestoreReq.netUserPswd);
                    }

                    debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, "Impersonation credentials set on restore options. User: [{0}]", powerRestoreReq.netUserName);
                }
            }

            // A browse-backup restore reads powerRestoreReq and its restoreReq with no null
            // checks. The association's client is the source client, while the destination client
            // is set separately below.
            if ((int)operationType == (int)TaskOperationType.RESTORE)
            {
                assocEntity.backupsetId = powerRestoreReq.backupSetId;
                assocEntity.applicationId = powerRestoreReq.appType;
                assocEntity.clientId = (int)powerRestoreReq.srcClientId;
                assocEntity.instanceId = powerRestoreReq.restoreReq.instanceId;

                options.restoreOptions = new RestoreOption();
                RestoreOption restoreOpts = options.restoreOptions;

                // Restoring data and ACLs selects RESTORE_ALL_ACLS; otherwise only data is
                // restored.
                restoreOpts.restoreACLsType = (powerRestoreReq.restoreReq.restoreDataAndACL) ? RestoreACLsType.RESTORE_ALL_ACLS : RestoreACLsType.RESTORE_DATA_ONLY;
                debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kInformational, "Restore ACL type [{0}]", restoreOpts.restoreACLsType);

                restoreOpts.commonOptions = new RestoreCommonOptions();
                RestoreCommonOptions commonOpts = restoreOpts.commonOptions;

                commonOpts.isFromBrowseBackup = true;

                // Overwrite defaults to on. For example, with restoreOnlyMissingFile true and
                // unconditionalOverwrite true in the request, both flags end false, because
                // restoring only missing files takes precedence.
                commonOpts.overwriteFiles = true;
                if (powerRestoreReq.restoreReq.restoreOnlyMissingFile == true)
                {
                    commonOpts.overwriteFiles = false;
                    commonOpts.unconditionalOverwrite = false;
                }
                else
                {
                    commonOpts.unconditionalOverwrite = powerRestoreReq.restoreReq.unconditionalOverwrite;
                }

                // Source paths are restored with no leading levels stripped.
                commonOpts.stripLevelType = StripLevelType.STRIP_LVL_DO_NOT_STRIP;

                restoreOpts.destination = new RestoreDestination();
                RestoreDestination destOptions = restoreOpts.destination;
                restoreOpts.destination.destClient = new ClientEntity();
                restoreOpts.destination.destClient.clientId = (int)powerRestoreReq.destClientId;
                destOptions.destPath = powerRestoreReq.restoreReq.destFilePaths;
                // inPlace comes from the request, together with the destination path list taken
                // from destFilePaths.
                destOptions.inPlace = powerRestoreReq.restoreReq.inPlaceRestore;

                restoreOpts.fileOption = new FileRstOption();

                // The source items, filters and version GUIDs are taken from restoreReq as given.
                restoreOpts.fileOption.sourceItem = powerRestoreReq.restoreReq.sourceItems;
                restoreOpts.fileOption.filterItem = powerRestoreReq.restoreReq.filterItems;
                restoreOpts.fileOption.versionGuids = powerRestoreReq.restoreReq.versionGuids;

                // Same impersonation rule as the other branches: the user name must be non-empty,
                // and the password is added only when present.
                if (null != powerRestoreReq.netUserName && powerRestoreReq.netUserName.Length > 0)
                {
                    //impersonation options
                    options.restoreOptions.impersonation = new Impersonate();
                    options.restoreOptions.impersonation.user = new CommonMsg.UserPassword();

                    options.restoreOptions.impersonation.useImpersonation = true;
                    options.restoreOptions.impersonation.user.userName = powerRestoreReq.netUserName;
                    if (!String.IsNullOrEmpty(powerRestoreReq.netUserPswd))
                    {
                        options.restoreOptions.impersonation.user.password = System.Text.Encoding.UTF8.GetBytes(powerRestoreReq.netUserPswd);
                    }
                }
            }

            // This block runs for RESTORE and also for any VM request, so VM searches need
            // powerRestoreReq.restoreReq too. It replaces any browseOption set earlier, including
            // the folder-download one.
            if ((operationType == TaskOperationType.RESTORE) || isVM)
            {
                // restoreOptions is null here only if no earlier branch created it.
                if(options.restoreOptions == null)
                {
                    options.restoreOptions = new RestoreOption();
                }

                // Set browse backup options to get file details
                BrowseOption browseOption = options.restoreOptions.browseOption = new BrowseOption();
                browseOption.backupset = new BackupSetEntity();

                // VMs do not support browse across specified backupsets,
                // thus already set the backupset and client ID in browse options
                browseOption.backupset.backupsetId = powerRestoreReq.backupSetId;
                browseOption.backupset.clientId = (int)powerRestoreReq.srcClientId;

                browseOption.noImage = powerRestoreReq.restoreReq.restoreDeletedFiles;

                // browseViewNameList must be non-null because Count is read; an empty list leaves
                // the browse option's list unset.
                if (powerRestoreReq.restoreReq.browseViewNameList.Count > 0)
                {
                    browseOption.browseViewNameList = powerRestoreReq.restoreReq.browseViewNameList;
                }

                // The browse time window is copied from the request's fromTime and toTime.
                browseOption.timeRange = new CVTimeRange();
                browseOption.timeRange.fromTime = powerRestoreReq.restoreReq.fromTime;
                browseOption.timeRange.toTime = powerRestoreReq.restoreReq.toTime;

                // appType 106 gets file-level browsing, with disk and volume browsing off; the
                // end-user disk-level restore option is added only when the request is not a VM
                // one.
                if (powerRestoreReq.appType == 106)
                {
                    VirtualServerRestoreOption virtualServerRestoreOption = options.restoreOptions.virtualServerRstOption = new VirtualServerRestoreOption();
                    virtualServerRestoreOption.isFileBrowse = true;
                    virtualServerRestoreOption.isDiskBrowse = false;
                    virtualServerRestoreOption.isVolumeBrowse = false;
                    if (!isVM)
                    {
                        virtualServerRestoreOption.diskLevelVMRestoreOption = new DiskLevelVMRestoreOption();
                        virtualServerRestoreOption.diskLevelVMRestoreOption.endUserVMRestore = true;
                    }
                }
            }

            // Copy precedence is applied only when the request carries a value and restore options
            // exist. Missing browse and media objects are created on the way, and an existing copy
            // precedence object is left untouched, so a value set earlier is never overwritten.
            if (powerRestoreReq != null)
            {
                if (powerRestoreReq.CopyPrecedence.HasValue)
                {
                    if (powerRestoreReq.CopyPrecedence.HasValue)
                    {
                        if (options?.restoreOptions != null)
                        {
                            if (options.restoreOptions.browseOption == null)
                                options.restoreOptions.browseOption = new BrowseOption();

                            if (options.restoreOptions.browseOption.mediaOption == null)
                                options.restoreOptions.browseOption.mediaOption = new MediaBrowseOption();

                            if (options.restoreOptions.browseOption.mediaOption.copyPrecedence == null)
                            {
                                options.restoreOptions.browseOption.mediaOption.copyPrecedence = new CopyPrecedence();
                                options.restoreOptions.browseOption.mediaOption.copyPrecedence.copyPrecedence = powerRestoreReq.CopyPrecedence.Value;
                                options.restoreOptions.browseOption.mediaOption.copyPrecedence.copyPrecedenceApplicable = true;
                            }
                        }
                    }
                }
            }

            if (isDownload)
            {
                // commonOpts is kept if already present and created otherwise, so the callback can
                // be attached.
                options.commonOpts = options.commonOpts ?? new CommonOption();

                // Get the web console URL
                string webConsoleUrl = new dmGlobalParam().DefaultWebConsoleURL;

                // Set the job completion callbackURL
                if (!string.IsNullOrEmpty(webConsoleUrl))
                {
                    // For a configured base value B, the callback becomes
                    // B/api/Job/action/oncomplete. With no default web console URL, commonOpts
                    // exists but no callback is set, and the log line shows an empty URL.
                    options.commonOpts.jobCompletionCallbackURL = $"{webConsoleUrl}/api/Job/action/oncomplete";
                }

                debugLogger.DebugLvl($"{nameof(csBase)}::CreateTaskInfo", (int)Enums.EvAMDebugLogLevel.kDebug, string.Format("Registering for job complete callback for taskType [{0}] with callback url [{1}]",
                    operationType, options?.commonOpts?.jobCompletionCallbackURL));
            }


            // Exactly one subtask and one association are attached. The association's ids come
            // from whichever branch ran; otherwise they keep the defaults set at the top.
            taskInfo.subTasks = new List<SubTaskInfo>();
            taskInfo.associations = new List<GenericEntity>();
            taskInfo.subTasks.Add(subTaskInfo);
            taskInfo.associations.Add(assocEntity);

            return taskInfo;
        }

        /// <summary>
        /// Creates the schedule.
        /// </summary>
        /// <param name="freqType">Type of the frequency.</param>
        /// <returns></returns>
        internal static Pattern CreateSchedule(FreqType freqType, CVTimeZone timeZone, int calendarId)
        {
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();
            // The start date is today's local midnight, converted by Utilities.DateTimeToUnixTime,
            // and the start time is seconds since that midnight: at 09:30:00 it is 34200.
            Pattern pattern = new Pattern
            {
                timeZone = timeZone,
                calendarId = (uint)calendarId,

                //Default configs
                freq_subday_interval = 0,
                freq_relative_interval = 0,

                //Start time is set to now. API returns error for scheduling policy to start in the past
                active_start_date = (uint)Utilities.DateTimeToUnixTime(DateTime.Now.Date),
                active_start_time = (int)(DateTime.Now - DateTime.Now.Date).TotalSeconds                
            };

            // Only OneTime sets freq_type and zeroes the recurrence and end fields; any other
            // frequency returns the pattern without assigning them.
            if (freqType == FreqType.OneTime)
            {
                debugLogger.DebugLvl($"{nameof(csBase)}::CreateSchedule", (int)Enums.EvAMDebugLogLevel.kInformational, "Creating one time schedule");

                pattern.freq_type = freqType;
                pattern.freq_recurrence_factor = 0;
                pattern.active_end_occurence = 0;
                pattern.active_end_time = 0;
                pattern.active_end_date = 0;
            }

            return pattern;
        }
        /// <summary>
        /// Creates the task request.
        /// </summary>
        /// <param name="taskInfo">The task information.</param>
        /// <returns></returns>
        internal static CreateTaskReq CreateTaskRequest(TaskInfo taskInfo, String description, int userId, long sequenceNumber)
        {
            // taskInfo.task is changed in place, so it must be non-null (CreateTaskInfo supplies
            // one). The same TaskInfo object is then placed on the request.
            CreateTaskReq taskReq = new CreateTaskReq();
            taskInfo.task.runUserId = (uint)userId;
            taskInfo.task.initiatedFrom = InitFromType.INIT_FROM_CLIENT;
            // Every request built here is an immediate task started from a client, with fresh
            // empty task flags.
            taskInfo.task.taskType = TaskType.IMMEDIATE;
            taskInfo.task.sequenceNumber = sequenceNumber;
            taskInfo.task.description = description;
            taskInfo.task.taskFlags = new TaskFlags();
            taskReq.taskInfo = taskInfo;
            return taskReq;
        }

        internal object executeXMLOnSP(object req, String storedProc)
        {
            // Passes no stored procedure arguments.
            return this.executeXMLOnSP(req, storedProc, null);
        }

        internal object executeXMLOnSP(object req, string storedProc, Hashtable argsToStoreProcedure)
        {
            // The first value is overwritten at once, so CVIMWSDataContractStandard is the
            // contract actually passed, together with DM2ContentIndexingDataContract and false, to
            // the six-argument overload.
            string IMWSDataContract = "IMWSDataContract";
            IMWSDataContract = "CVIMWSDataContractStandard";
            return this.executeXMLOnSP("DM2ContentIndexingDataContract", IMWSDataContract, storedProc, req, argsToStoreProcedure, false);
        }

        /// <summary>
        /// Gets the revision of the server database
        /// </summary>
        /// <returns></returns>
        internal static String getRevision() 
        {
            // A fixed revision string; GetSPToExecute does not read it.
            return "99999999999999999999";
        }
        #endregion

        #region xml on SP

        /// <summary>
        /// Executes the given stored procedure and deserializes its XML result
        /// </summary>
        /// <returns></returns>
        internal static Object executeXMLOnSP(String storedProc, Hashtable argsToStoreProcedure)
        {
            // Depending on the path taken, callers get a decoded object, null, or the raw XML
            // string when decoding throws.
            String resultXml = null;
            DataTable dt = null;
            String PROC = "";
            string dataContract = "DM2ContentIndexingDataContract";
            string IMWSDataContract = "IMWSDataContract";
            IMWSDataContract = "CVIMWSDataContractStandard";

            // GetSPToExecute returns true with the name unchanged, so PROC is storedProc.
            if (!GetSPToExecute(storedProc, getRevision(), ref PROC))
            {
                return resultXml;
            }

            try
            {
                SqlCommand cmd = new SqlCommand(PROC);
                cmd.CommandType = CommandType.StoredProcedure;

                // Each Hashtable key becomes a parameter name with its value; the foreach casts
                // keys to String, so non-string keys throw and land in the catch below.
                if (argsToStoreProcedure != null && argsToStoreProcedure.Count > 0)
                {
                    foreach (String param in argsToStoreProcedure.Keys)
                    {
                        cmd.Parameters.AddWithValue(param, argsToStoreProcedure[param]);
                    }
                }

                // The procedure runs through doSelectCommand on the DorneNia connection with
                // logging on.
                dt = csBase.doSelectCommand(cmd);

                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is read. A DBNull or non-string value
                    // makes the cast throw, which the catch logs, leaving resultXml null.
                    resultXml = (String)dt.Rows[0][0];
                }
            }
            catch (Exception ex)
            {
                // Query failures are logged, not rethrown; execution continues, and the null check
                // below then returns null.
                EvDebugHelper.getLogger().DebugLvl($"{nameof(csBase)}::executeXMLOnSP", (int)Enums.EvAMDebugLogLevel.kError, "Error executing : [{0}]", PROC);
                EvDebugHelper.getLogger().logException($"{nameof(csBase)}::executeXMLOnSP", ex);
            }

            if (EvDebugHelper.getLogger().GetLogLevel() >= (int)Enums.EvAMDebugLogLevel.kVerbose)
            {
                EvDebugHelper.getLogger().DebugLvl($"{nameof(csBase)}::executeXMLOnSP", (int)Enums.EvAMDebugLogLevel.kVerbose, "The response returned :[{0}]", resultXml);
            }

            try
            {
                // A missing or empty response returns null without attempting to decode.
                if (String.IsNullOrEmpty(resultXml))
                {
                    EvDebugHelper.getLogger().DebugLvl($"{nameof(csBase)}::executeXMLOnSP", (int)Enums.EvAMDebugLogLevel.kError, "Response is null. Could not perform deserialization");
                    return null;
                }
                else
                {
                    // Responses containing CVGui go through dbBase.processResponse; all other XML
                    // is decoded directly by XMLDecoder with the same contract names.
                    if (resultXml.Contains("CVGui"))
                    {
                        return dbBase.processResponse(resultXml, dataContract, IMWSDataContract);
                    }
                    else
                    {
                        return XmlManagedMsg.XMLDecoder.ReadXml(resultXml, null, dataContract, IMWSDataContract);
                    }
                    
                }
            }
            catch (Exception e)
            {
                EvDebugHelper.getLogger().DebugLvl($"{nameof(csBase)}::executeXMLOnSP", (int)Enums.EvAMDebugLogLevel.kError, "Cannot proceed..Error de-serializing the response from DB : [{0}]", resultXml);
                EvDebugHelper.getLogger().logException($"{nameof(csBase)}::executeXMLOnSP", e);
            }

            // Reached only when decoding throws, in which case the undecoded XML string is
            // returned instead of an object.
            return resultXml;
        }
        #endregion // xmlOnDorneNia

        #region HelperMethods
        /// <summary>
        /// Transforms a string list to delimited string to be used in sql IN operator
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static string getStringForSQLMultiMatchQuery(List<string> values)
        {
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();

            string concatdValues = String.Empty;
            try
            {

                // Null or empty input skips the loop and yields an empty string.
                String[] strValues = (values != null && values.Count > 0) ? values.ToArray() : null;
                if (strValues != null && strValues.Length != 0)
                {
                    for (int i = 0; i < strValues.Length; i++)
                    {
                        string val = strValues[i];
                        // Null or empty entries are left unformatted and join as empty items. For
                        // example, {"a", "", "b"} gives the formatted a, then an empty slot, then
                        // the formatted b, such as A,,B.
                        if (!string.IsNullOrEmpty(val))
                        {
                            // Entries are replaced inside the array copy made by ToArray, not in
                            // the caller's list.
                            strValues[i] = dbBase.FormatSQLStringForRaw(Convert.ToString(val));
                        }
                    }
                    concatdValues = String.Join(",", strValues);
                }

                return concatdValues;
            }
            catch (Exception ex)
            {
                // Any failure is logged and an empty string is returned, the same result as for
                // empty input.
                debugLogger.logException($"{nameof(csSecurity)}::getStringForSQLMultiMatchQuery", ex);
            }
            return string.Empty;
        }
        #endregion

        #region DataAccess
        /// <summary>
        /// Generic ExecuteScalar mechanism to execute non query. 
        /// </summary>
        /// <typeparam name="T">Type of the input.</typeparam>
        /// <param name="sql">SQL to be executed.</param>
        /// <returns>Value returned from the SQL.</returns>
        internal static T ExecuteScalar<T>(string sql)
        {
            // Each call opens and disposes its own connection and command; exceptions are not
            // caught and reach the caller after cleanup.
            SqlConnection connection = null;
            SqlCommand cmd = null;

            try
            {
                // The full SQL text is logged at verbose level before it runs.
                EvDebugHelper.getLogger().DebugLvl($"{nameof(csBase)}:ExecuteScalar", (int)Enums.EvAMDebugLogLevel.kVerbose, sql);
                connection = new SqlConnection(dmConf.GetDorneNiaDBConnectionString());
                connection.Open();
                cmd = new SqlCommand(sql, connection);
                var result = cmd.ExecuteScalar();
                // No row, or a NULL value, maps to default(T). The cast is unboxing, so T must
                // match the column's CLR type exactly: int for an int column, not long.
                return result == null || result is DBNull ? default(T) : (T)result;
            }
            finally
            {
                cmd?.Dispose();
                connection?.Dispose();
            }
        }

        /// <summary>
        /// Generic ExecuteNonQuery mechanism to execute non query. 
        /// </summary>
        /// <param name="sql">SQL to be executed.</param>
        /// <returns>Value returned from the SQL.</returns>
        internal static int ExecuteNonQuery(string sql)
        {
            // Like ExecuteScalar<T>, it opens a fresh connection per call and lets exceptions
            // propagate after disposing the command and connection.
            SqlConnection connection = null;
            SqlCommand cmd = null;
            int result = 0;
            try
            {
                EvDebugHelper.getLogger().DebugLvl($"{nameof(csBase)}:ExecuteNonQuery", (int)Enums.EvAMDebugLogLevel.kVerbose, sql);
                connection = new SqlConnection(dmConf.GetDorneNiaDBConnectionString());
                connection.Open();
                cmd = new SqlCommand(sql, connection);
                // ExecuteNonQuery returns the affected-row count, or -1 when the statement reports
                // none, for example under SET NOCOUNT ON.
                result = cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd?.Dispose();
                connection?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Makes every subclass report the DorneNia connection string to callers of
        /// getConnectionString.
        /// </summary>
        protected override string getConnectionString()
        {
            return dmConf.GetDorneNiaDBConnectionString();
        }

        /// <summary>
        /// Method to build where clause related to values
        /// </summary>
        /// <typeparam name="T">Type of the values passed.</typeparam>
        /// <param name="values">Values to be passed.</param>
        /// <param name="fieldName">Field name that needs to be added to where clause.</param>
        /// <param name="whereList">List of where clauses to be applied.</param>
        /// <param name="command">SqlCommand object to be used. Parameters are added to this command</param>
        /// <param name="variableName">Optional field for command variable name, in case the field is invalid generates valid variable name. Field name used by default</param>
        protected void buildWhereClauseWithValues<T>(List<T> values, string fieldName, List<string> whereList, SqlCommand command,
            string variableName = null)
        {
            string where = null;
            // Null or empty values add no clause and no parameters, leaving whereList and command
            // unchanged.
            var valueClauses = values != null ? new string[values.Count] : null;

            variableName = string.IsNullOrEmpty(variableName) ? fieldName : variableName;

            if (valueClauses != null && valueClauses.Length > 0)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    // For example, fieldName Status with values {3, 5} adds @Status0=3 and
                    // @Status1=5 and the clause ( Status IN (@Status0,@Status1)). Names are
                    // variableName plus index, so two calls on one command need different variable
                    // names.
                    valueClauses[i] = $"@{variableName}{i}";
                    command.Parameters.AddWithValue(valueClauses[i], values[i]);
                }

                where = string.Join(",", valueClauses);
                // fieldName is placed into the SQL text as given; only the values travel as
                // parameters.
                var clause = $"( {fieldName} IN ({where}))";

                if (!string.IsNullOrEmpty(clause))
                {
                    whereList.Add(clause);
                }
            }
        }

        internal SqlParameter GetIdListParameter(string name, List<int> ids)
        {
            // Builds a structured parameter of server type dbo.IdList with one Id column. ids must
            // be non-null, and an empty list sends an empty table.
            DataTable idTable = new DataTable();
            // The column is added without a type, so DataTable gives it the string type and each
            // int id is stored in that column.
            idTable.Columns.Add("Id");
            ids.ForEach(id => idTable.Rows.Add(id));
            return new SqlParameter
            {
                TypeName = "dbo.IdList",
                Value = idTable,
                ParameterName = name,
                SqlDbType = SqlDbType.Structured
            };
        }
        #endregion

        /// <summary>
        /// This function converts the (List)items into data-table
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static DataTable convertListToDataTable(List<int> values)
        {
            EvDebugDM2Wrapper debugLogger = LogUtil.getLogger();
            // Returns null rather than an empty table for null or empty input; otherwise it
            // returns one int row per value in column nID, keeping duplicates and their order.
            DataTable dtToReturn = null;
            try
            {
                if (debugLogger.GetLogLevel() >= (int)Enums.EvAMDebugLogLevel.kVerbose)
                {
                    // The list is joined for the log only when verbose logging is on, which avoids
                    // building the string otherwise.
                    string arrayToStr = values == null ? "" : String.Join(",", values.ToArray());
                    debugLogger.DebugLvl($"{nameof(csBase)}::convertListToDataTable", (int)Enums.EvAMDebugLogLevel.kVerbose, " listIDs : [{0}]", arrayToStr);
                }
                if (values != null && values.Count > 0)
                {
                    dtToReturn = new DataTable();

                    DataColumn col = new DataColumn("nID", typeof(int)); //name of the column
                    dtToReturn.Columns.Add(col);

                    foreach (int id in values)
                    {
                        DataRow rw = dtToReturn.NewRow();
                        rw["nID"] = id;
                        dtToReturn.Rows.Add(rw);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the caller then gets whatever table was
                // built, or null.
                debugLogger.logException($"{nameof(csBase)}::convertListToDataTable", ex);
            }
            return dtToReturn;
        }
    }
}

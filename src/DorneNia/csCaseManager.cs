/*
 * Runs the database side of case management, issuing stored procedures and inline SQL through
 * helpers inherited from csBase such as doSelectCommand, doSelectSet, doCommand,
 * readXMLFromCommand, executeScalar and executeXMLOnSP. Case column values live in the object's
 * string indexer. The second constructor copies them in from a dbBase, and Save turns them into
 * procedure parameters and writes the returned case id back into the same slot. The other methods
 * are independent lookups keyed by case id, client id, name or container guid. They return
 * DataTables, raw XML, scalars or message objects decoded from XML, and pass extra
 * output-parameter values back through out arguments or response fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using Error = DM2ContentIndexingMsg.Error;

namespace DM2WebDB.DorneNia
{
   /// <summary>
   /// Only the second constructor and Save read or write the indexer values; every other method
   /// takes all its input as arguments and leaves the object's state alone.
   /// </summary>
   internal class csCaseManager : csBase 
   {
    #region constructors

    /// <summary>
    /// Leaves every column unset, so callers must fill the columns Save sends before calling it, or
    /// each unset one counts as a missing value.
    /// </summary>
    internal csCaseManager()
    {

    }

    /// <summary>
    /// Copies only columns whose names appear in the columnsEnumType enum and whose value in v is
    /// non-null. For example, with names CaseId and CaseName and only CaseName set in v, only
    /// CaseName is copied and CaseId stays unset.
    /// </summary>
    internal csCaseManager(dbBase v, Type columnsEnumType)
    {
      foreach (string columnName in Enum.GetNames(columnsEnumType))
      {
        if (v[columnName] != null)
        {
          this[columnName] = v[columnName];
        }
      }
    }


    #endregion

    #region CaseOperation

    /// <summary>
    /// This method is used to get the details of user client per case
    /// 
    /// </summary>
    /// <param name="inputObject"></param>
    /// <returns></returns>
    internal CaseInfo getCaseUserClients(CaseInfo inputObject)
    {
      Hashtable parameters = new Hashtable();
      // The fixed flag of 1 and a case id of 0 travel as extra procedure parameters next to
      // inputObject. The cast uses as, so a response of any other type comes back as null.
      parameters["@GetUserClientRelationPerCase"] = 1;
      parameters["@CaseId"] = 0;
      var responseObject = this.executeXMLOnSP("DM2ContentIndexingMsg", GetXmlAssembly(),
        "DM2GetAllCaseClients", inputObject, parameters) as CaseInfo;
      return responseObject;
    }

		/// <summary>
		/// Server side client names list across user-selected clients on a case
		/// </summary>
		/// <param name="caseId"></param>
    /// <param name="caseXML"></param>
		internal DataTable determineCaseClientSharing(int caseId, string caseXML, out string caseName)
		{
			// Defaults to empty so callers still get a string when the procedure leaves the output
			// parameter NULL.
			caseName = string.Empty;
			var command = new SqlCommand("DM2DetermineCaseClientSharing") { CommandType = CommandType.StoredProcedure };
			command.Parameters.AddWithValue("@i_CaseId", caseId);

      var newParam = new SqlParameter();
      newParam.ParameterName = "@i_CaseXML";
      newParam.Value = caseXML;
      // Sent as the Xml type so the procedure receives caseXML as XML rather than as plain text.
      newParam.SqlDbType = SqlDbType.Xml;
      
      var param_caseName = new SqlParameter();
      param_caseName.ParameterName = "@o_CaseName";
      param_caseName.Value = string.Empty;
      param_caseName.Direction = ParameterDirection.InputOutput;
      // Size -1 means MAX, so the returned case name is not truncated to the length of the empty
      // input value.
      param_caseName.Size = -1;
      command.Parameters.Add(newParam);
      command.Parameters.Add(param_caseName);

      var sharedClients =  doSelectCommand(command);
      // The output value is only readable here, after doSelectCommand has run the procedure; a
      // DBNull keeps the empty default.
      if (param_caseName.Value != DBNull.Value)
			{
				caseName = Convert.ToString(param_caseName.Value);
			}

			return sharedClients;
		}

    public CaseOperation getCaseManagerList(int userId, int caseId, string listOfADGroups = "", 
      string sortColumn = "", string sortDirection = "", int offset=0, int pageSize = 0, bool isOperationExport = false, 
      string caseIdList = "")
    {
      LogUtil.getLogger().DebugLvl("csCaseManager::getCaseManagerList()", 4, 
        "Input Case Id: {0}. User Id: {1}. Going to get case list.", caseId, userId);

      var responseObject = new CaseOperation();
      SqlParameter param_AdGroupList = null;
      SqlParameter param_SortColumn = null;
      SqlParameter param_SortOrder = null;

      // The using block disposes the command once the XML has been read and decoded.
      using (var command = new SqlCommand("DM2GetCaseList"))
      {
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.AddWithValue("@ForUser", userId);
        command.Parameters.AddWithValue("@caseId", caseId);
        param_AdGroupList = new SqlParameter("@ADGroupList", listOfADGroups);
        param_AdGroupList.SqlDbType = SqlDbType.NVarChar;
        param_AdGroupList.Size = -1;   // -1 is used to say MAX during the parameter value definition.
        command.Parameters.Add(param_AdGroupList);

        param_SortColumn = new SqlParameter("@SortColumn", sortColumn);
        param_SortColumn.SqlDbType = SqlDbType.VarChar;
        param_SortColumn.Size = 255;
        command.Parameters.Add(param_SortColumn);

        param_SortOrder = new SqlParameter("@SortOrder", sortDirection);
        param_SortOrder.SqlDbType = SqlDbType.VarChar;
        param_SortOrder.Size = 10;
        command.Parameters.Add(param_SortOrder);

        command.Parameters.AddWithValue("@StartIndex", offset);
        command.Parameters.AddWithValue("@PageSize", pageSize);
        command.Parameters.AddWithValue("@FetchFullInfo", FormatBooleanForSQL(isOperationExport));
        // A null caseIdList is sent as an empty string; the other string arguments are passed
        // exactly as given.
        command.Parameters.AddWithValue("@CaseIdList", caseIdList ?? string.Empty);
        string resultXml = readXMLFromCommand(command);
        if(!string.IsNullOrEmpty(resultXml))
        {
          // ReadXml's result is cast with as, so a mismatched type makes responseObject null,
          // which the log call below tolerates.
          responseObject = XmlManagedMsg.XMLDecoder.ReadXml(resultXml, responseObject) as CaseOperation;
        }
      }

      LogUtil.getLogger().DebugLvl("csCaseManager::getCaseManagerList()", 4, 
        "Total Records # {0}", responseObject != null ? responseObject.totalResults : 0);
      return responseObject;
    }

    internal string getCaseXML(int caseId)
    {
      // Returns whatever readXMLFromCommand produces for the CaseXML column of the matching row.
      var command = new SqlCommand("SELECT CaseXML FROM DM2CaseInfo WHERE CaseId = @caseId");
      command.Parameters.AddWithValue("@caseId", caseId);
      return readXMLFromCommand(command);
    }

    internal int getCaseCreator(int caseId)
    {
      var command = new SqlCommand("SELECT CreatedBy FROM DM2CaseInfo with(nolock) WHERE CaseId = @caseId");
      command.Parameters.AddWithValue("@caseId", caseId);
      var result = doSelectCommand(command);
      // Returns 0 when the query yields no table or no row, so 0 stands for "no creator found".
      return result != null && result.Rows.Count > 0 ? Convert.ToInt32(result.Rows[0][0]) : 0;
    }

    /// <summary>
    /// Returns the raw table, which has zero rows for an unknown case, leaving the caller to read
    /// CaseName from the first row.
    /// </summary>
    internal DataTable getCaseName(int caseId)
    {
      var command = new SqlCommand("SELECT C.CaseName FROM DM2CaseInfo C WHERE CaseId = @caseId");
      command.Parameters.AddWithValue("@caseId", caseId);
      var result = doSelectCommand(command);
      return result;
    }

    internal DataTable getRefCopyClientForCase(int caseManagerId, string caseName)
    {
      LogUtil.getLogger().DebugLvl("csCaseManager::getRefCopyClientForCase", 2,
        "Attempting to find reference copy client for case [{0}] created by manager with ID [{1}]", caseName, caseManagerId);
      // The bitwise test matches a client only when every bit of REFERENCE_COPY_CLIENT_FLAG is set
      // in status. A status that combines that flag with other bits still matches, while one
      // lacking any of its bits does not.
      var command = new SqlCommand("SELECT id, name FROM APP_Client WHERE displayName = @CaseName and status & @RefCopyFlag = @RefCopyFlag")
      { CommandType = CommandType.Text };
      command.Parameters.AddWithValue("@CaseName", caseName);
      command.Parameters.AddWithValue("@RefCopyFlag", Constants.REFERENCE_COPY_CLIENT_FLAG );
      var result = doSelectCommand(command);
      return result;
    }

    internal int getScheduleTaskId(int clientId)
    {
      LogUtil.getLogger().DebugLvl("csCaseManager::getRefCopyClientForCase", 3,
        "Attempting to find schedule policy task Id for reference copy client # [{0}]", clientId);
      var command = new SqlCommand("SELECT taskid FROM TM_Task WITH(NOLOCK) WHERE TASKNAME = @taskName")
      { CommandType = CommandType.Text };
      // The task name is produced by formatting SCHEDULE_NAME_FORMAT with the client id, so the
      // lookup depends on tasks being named by that same format.
      command.Parameters.AddWithValue("@taskName", string.Format(Constants.SCHEDULE_NAME_FORMAT, clientId));
      var result = doSelectCommand(command);
      // Yields 0 when there is no matching task or its taskid is NULL; otherwise it returns the
      // first row's id.
      if (result != null && result.Rows.Count > 0 && result.Rows[0][0] != DBNull.Value)
      {
        return Convert.ToInt32(result.Rows[0][0]);
      }

      return 0;
    }
    /// <summary>
    /// The return value tells whether a case named inputName exists. The clientExists out value
    /// separately tells whether a client carrying the formatted reference copy name exists. A
    /// positive exceptCaseId or exceptRefCopyClientId leaves that record out of its count, so a
    /// record can be checked against all others but itself.
    /// </summary>
    internal bool isCaseExists(string inputName, out bool clientExists, int caseManagerId, 
      int exceptCaseId = 0, int exceptRefCopyClientId = 0)
    {
      // Placeholders {0} and {1} take optional exclusion predicates that end in AND. The query
      // always returns one row holding both counts.
      const string GetCaeKwAndRefCopyCountSQL = @"SELECT ISNULL((SELECT COUNT(CaseId) " +
       @" FROM DM2CaseInfo WITH(NOLOCK) WHERE {0} CaseName = @inputName), 0) AS CaseCount,
                ISNULL((SELECT COUNT(id) ClientCount FROM APP_Client WITH(NOLOCK) WHERE {1} name = @inputClientName), 0) AS ClientCount";
      bool result = false;
      clientExists = false;

      // The client name is derived from both the case name and the manager id, so the same case
      // name under different managers checks different client names.
      var caseFormattedClientName = string.Format(Constants.CASE_REF_COPY_CLIENT_NAME_FORMAT, inputName, caseManagerId);
      const string inputNameParamName = "@inputName";
      const string inputClientNameParamName = "@inputClientName";
      const string exceptCaseIdParamName = "@ExceptCaseId";
      const string exceptRefCopyClientIdParamName = "@ExceptRefCopyClientId";
      SqlParameter refCopyClientParam = null;
      SqlParameter caseParam = null;

      // Example: with exceptCaseId 5 and exceptRefCopyClientId 0, the case count filters on CaseId
      // <> @ExceptCaseId AND CaseName = @inputName, while the client count filters only on name =
      // @inputClientName.
      var command = new SqlCommand(string.Format(GetCaeKwAndRefCopyCountSQL,
        exceptCaseId > 0 ? " CaseId <> @ExceptCaseId AND " : string.Empty, 
        exceptRefCopyClientId > 0 ?  " Id <> @ExceptRefCopyClientId AND " : string.Empty));

      // Each exclusion parameter is added only when its predicate was put into the text, keeping
      // the SQL and its parameters in step.
      if (exceptCaseId > 0)
      {
        caseParam = new SqlParameter(exceptCaseIdParamName, exceptCaseId);
        command.Parameters.Add(caseParam);
      }

      if (exceptRefCopyClientId > 0)
      {
        refCopyClientParam = new SqlParameter(exceptRefCopyClientIdParamName, exceptRefCopyClientId);
        command.Parameters.Add(refCopyClientParam);
      }

      command.Parameters.AddWithValue(inputNameParamName, inputName);
      command.Parameters.AddWithValue(inputClientNameParamName, caseFormattedClientName);

      var caseKeywordData = doSelectCommand(command);

      // If no row comes back, both the return value and clientExists stay false.
      if (caseKeywordData != null && caseKeywordData.Rows.Count > 0)
      {
        result = Convert.ToInt32(caseKeywordData.Rows[0]["CaseCount"]) > 0;
        var clientCount = Convert.ToInt32(caseKeywordData.Rows[0]["ClientCount"]);
        clientExists = clientCount > 0;
      }

      return result;
    }
    
    /// <summary>
    /// Sends the SaveCaseColumns values from the indexer to DM2SaveCaseInfo and returns the last
    /// table of the result set, or an empty table. dbError is always replaced with a new Error; it
    /// ends with code 1001 when a required column is unset, in which case the procedure is skipped,
    /// and 1005 when an exception is caught.
    /// </summary>
    internal DataTable Save(DbConnection conn, ref Error dbError)
    {
      dbError = new Error();
      var logger = LogUtil.getLogger();
      var caseId = 0;
      var dtSaveResult = new DataTable();

      try
      {
        var command = new SqlCommand("DM2SaveCaseInfo");
        command.CommandType = CommandType.StoredProcedure;

        // Take all the properties of this object and add them to the sql command
        var columnNames = Enum.GetNames(typeof(dmCaseManager.SaveCaseColumns));
        string paramName = string.Empty;
        var paramValidationFailed = false;
        SqlParameter param_caseId = null;

        if (conn != null)
        {
          // The cast requires conn to be a SqlConnection; any other DbConnection throws, and the
          // catch below turns that into error 1005.
          command.Connection = (SqlConnection)conn;
        }

        foreach (var columnName in columnNames)
        {
          // EMailId, IsAdded and IsRemoved are skipped before the null check, so leaving them
          // unset never counts as a missing value.
          if (columnName == dmCaseManager.SaveCaseColumns.EMailId.ToString())
          {
            // Ignore this property, we are not sending this to the stored procedure.
            continue;
          }
          else if (columnName == dmCaseManager.SaveCaseColumns.IsAdded.ToString())
          {
            // Ignore
            continue;
          }
          else if (columnName == dmCaseManager.SaveCaseColumns.IsRemoved.ToString())
          {
            // Ignore
            continue;
          }
          else if (this[columnName] != null)
          {
            // CaseId is matched case-insensitively and becomes the InputOutput parameter
            // @o_CaseId. Every other column becomes an input named from the column, e.g. CaseName
            // becomes @i_CaseName.
            if (!string.Equals(columnName, dmCaseManager.SaveCaseColumns.CaseId.ToString(), StringComparison.OrdinalIgnoreCase))
            {
              paramName = string.Format("{0}{1}", "@i_", columnName);
              command.Parameters.AddWithValue(paramName, this[columnName]);
            }
            else
            {
              paramName = string.Format("{0}{1}", "@o_", columnName);
              param_caseId = new SqlParameter(paramName, this[columnName]);
              param_caseId.Direction = ParameterDirection.InputOutput;
              command.Parameters.Add(param_caseId);
            }
          }
          else
          {
            // The loop keeps going after a miss, so every unset column is logged, not just the
            // first one.
            paramValidationFailed = true;
            dbError.errorCode = 1001;
            logger.DebugLvl("csCaseManager::Save", 1, "No value provided for property:[{0}]", columnName);
          }
        }

        logger.DebugLvl("csCaseManager::Save", 4, "Completed building parameters to invoke stored procedure");
        if (!paramValidationFailed)
        {
          var saveResult = doSelectSet(command);
          if ((saveResult != null) && (saveResult.Tables.Count > 0))
          {
            // When the procedure returns several result sets, only the last one reaches the
            // caller.
            dtSaveResult = saveResult.Tables[saveResult.Tables.Count - 1];
          }
          if (param_caseId.Value != null && param_caseId.Value != DBNull.Value)
          {
            // A value that does not parse leaves caseId at 0, and that 0 is still written back
            // into the CaseId slot.
            int.TryParse(Convert.ToString(param_caseId.Value), out caseId);
            this[dmCaseManager.SaveCaseColumns.CaseId.ToString()] = caseId;
            logger.DebugLvl("csCaseManager::Save", 2,
              "Completed saving data for caseId:{0}", caseId);
          }
        }
      }
      catch (Exception ex)
      {
        logger.logException("csCaseManager::Save", ex);
        // Any exception overrides the code set so far, and the message and stack trace are kept
        // for logging by the caller.
        dbError.errorCode = 1005; // default value
        dbError.errLogMessage = string.Format("Database error: [{0}]. Stack trace: [{1}]", ex.Message, ex.StackTrace);
      }

      return dtSaveResult;
    }

    /// <summary>
    /// Deletes the specified case entry from the DM2CaseInfo table.
    /// </summary>
    /// <param name="caseId">The identifier of the case to be deleted.</param>
    internal bool deleteCase(int caseId)
    {
      // Runs two deletes in order: first the archContentIndexingApp rows tied to the case's
      // archive group and reference copy client, then the case row itself. The first delete finds
      // its rows through the case row, so reversing the order would leave those rows behind. Only
      // the second delete's result is returned.
      LogUtil.getLogger().DebugLvl("csCaseManager::deleteCase", 2,
         "Attempting hard deletion of case # [{0}]", caseId);
      var deleteArchivedCaseRefCopySQL = "DELETE APP FROM archContentIndexingApp APP WHERE EXISTS " +
        "(SELECT * FROM DM2CaseInfo WHERE CaseId = @caseId AND ArchGroupId = APP.archGroupId" +
        " AND  RefCopyClientId =APP.clientId)";
      var command = new SqlCommand(deleteArchivedCaseRefCopySQL);
      command.Parameters.AddWithValue("@caseId", caseId);
      doCommand(command);

      command = new SqlCommand("DELETE FROM DM2CaseInfo WHERE CaseId = @caseId");
      command.Parameters.AddWithValue("@caseId", caseId);
      return doCommand(command);
    }

    /// <summary>
    /// Evaluation of the filters information to check the galaxy association of the Case
    /// </summary>
    /// <param name="advanceSearchFilters"></param>
    /// <param name="appTypeData"></param>
    /// <returns></returns>
    internal CVGalaxySecurityGroup evaluateCaseGalaxySecurity(CvAdvancedSearchGroup advanceSearchFilters, string appTypeData)
    {
      var parameters = new Hashtable();
      // The app type data goes in as a named parameter with debug off, while the filter group is
      // passed to executeXMLOnSP as the request object.
      parameters["@i_AppTypeXML"] = appTypeData;
      parameters["@debug"] = 0;
      var responseObject = this.executeXMLOnSP("DM2ContentIndexingMsg", GetXmlAssembly(),
        "DM2EvaluateCaseGalaxyCriteria", advanceSearchFilters, parameters) as CVGalaxySecurityGroup;
      return responseObject;
    }

    internal DataTable getCaseDetailsToSubmitJob(int caseId, string commaSepAppTypes, out int journalInstanceId)
    {
      journalInstanceId = 0;
      // journalInstanceId starts at 0 and is sent as an InputOutput parameter; the procedure's
      // value replaces it unless that value is DBNull.
      var sqlCommand = new SqlCommand("DM2GetCaseDetailsToSubmitJob") { CommandType = CommandType.StoredProcedure };
      sqlCommand.Parameters.AddWithValue("@caseId", caseId);
      sqlCommand.Parameters.AddWithValue("@appTypes", commaSepAppTypes);
      var param_journalInstanceId = new SqlParameter("@JournalInstanceId", journalInstanceId);
      param_journalInstanceId.Direction = ParameterDirection.InputOutput;
      sqlCommand.Parameters.Add(param_journalInstanceId);

      var caseDetails = doSelectCommand(sqlCommand);
      if (param_journalInstanceId.Value != DBNull.Value)
      {
        journalInstanceId = Convert.ToInt32(param_journalInstanceId.Value);
      }

      return caseDetails;
    }

    internal DataTable getCIEngineForCaseSearch(int caseId)
    {
      var command = new SqlCommand("DM2GetCIEngineForCase") { CommandType = CommandType.StoredProcedure };
      command.Parameters.AddWithValue("@CaseId", caseId);
      return doSelectCommand(command);
    }

    internal int getCaseJobCount(int caseId)
    {
      // Counts backup jobs whose application belongs to the case's reference copy client. For an
      // unknown case the subquery yields NULL, the equality matches nothing, and the count is 0.
      const string confirmRefCopyClient =
        "SELECT COUNT(*) FROM JMBkpJobInfo J WITH(NOLOCK) " +
        "JOIN APP_Application A WITH(NOLOCK) ON A.ID = J.applicationId " +
        "WHERE A.clientId = (SELECT RefCopyClientID " +
        "FROM DM2CaseInfo WITH(NOLOCK) WHERE CaseId = @i_CaseId)";

      var command = new SqlCommand(confirmRefCopyClient);
      command.Parameters.AddWithValue("@i_CaseId", caseId);
      return Convert.ToInt32(executeScalar(command));
    }

    internal CaseInfo getCaseHoldStatusDetails(int caseId)
    {
      var parameters = new Hashtable();
      parameters["@i_CaseId"] = caseId;
      var responseObject = this.executeXMLOnSP("DM2ContentIndexingMsg", GetXmlAssembly(),
        "DM2GetCaseHoldStatusDetails", null, parameters) as CaseInfo;
      return responseObject;
    }

    /// <summary>
    /// csCaseManager::getCaseJobDetails()
    /// 
    /// Gets the job detail list out of CS
    /// </summary>
    /// <param name="refCopyClientId">Reference Client ID</param>
    /// <param name="start">Start</param>
    /// <param name="pageSize">Page Size</param>
    /// <param name="sortColumn">Sort Column</param>
    /// <param name="sortDirection">Sort Direction</param>
    /// <returns>Output of SP DM2GetJobListForCaseClient transfer into CaseJobDetails object to return</returns>
    internal CaseJobResponse getCaseJobDetails(int refCopyClientId, int start, int pageSize, string sortColumn, string sortDirection)
    {
      var command = new SqlCommand("DM2GetJobListForCaseClient");
      command.CommandType = CommandType.StoredProcedure;
      command.Parameters.AddWithValue("@i_ClientId", refCopyClientId);
      command.Parameters.AddWithValue("@i_SortColumn", sortColumn);
      // The sort direction goes through FormatSortDirForSQL first, while the sort column is sent
      // exactly as given.
      command.Parameters.AddWithValue("@i_SortOrder", FormatSortDirForSQL(sortDirection));
      command.Parameters.AddWithValue("@i_PageSize", pageSize);
      command.Parameters.AddWithValue("@i_StartIndex", start);
      
      var param_TotalCount = new SqlParameter("@o_TotalCount", SqlDbType.BigInt);
      param_TotalCount.Direction = ParameterDirection.InputOutput;
      command.Parameters.Add(param_TotalCount);

      var resultXml = readXMLFromCommand(command);
      var jobDetails = new CaseJobResponse();
      // resultOffset echoes start even when no XML is returned, and totalResults then keeps its
      // default value.
      jobDetails.resultOffset = start;
      if (!string.IsNullOrEmpty(resultXml))
      {
        // The BigInt total is read only after readXMLFromCommand returns, because ADO.NET fills
        // output parameters once the command's results have been consumed; the value is then
        // narrowed to int.
        jobDetails.totalResults = param_TotalCount.Value != DBNull.Value ? Convert.ToInt32(param_TotalCount.Value) : 0;
        XMLHelper.ReadXml(resultXml, jobDetails);
        return jobDetails;
      }
      return jobDetails;
    }

    #endregion

    #region Review Set container in case

    /// <summary>
    /// Gets case name list for given container guid
    /// </summary>
    /// <param name="containerGuid">container guid</param>
    /// <returns>DataTable of case list</returns>
    internal DataTable getCaseListForReviewSet(string containerGuid)
    {
      // For each case whose status is not 2 or 4, the CTE shreds CaseXML into one row per
      // reviewSetCriteria node under caseCriteria with holdType 7, then keeps rows whose
      // containerGuid matches. A case that lists the same container under several nodes therefore
      // appears more than once.
      var command = new SqlCommand(
      @";WITH CTE as
(
SELECT a.CaseName, B.ref.value('@containerGuid', 'varchar(36)') containerGuid, a.CreatedBy, A.Status
FROM DM2CaseInfo A WITH(NOLOCK)
CROSS APPLY A.CaseXML.nodes('/DM2ContentIndexing_CaseInfo/caseCriteria[@holdType=7]/filters/reviewSetHoldDetail/reviewSetCriteria') B(ref)
WHERE A.Status NOT IN (2, 4)
)
SELECT CaseName FROM CTE R
WHERE R.containerGuid = @containerGuid"
      );

      command.Parameters.AddWithValue("@containerGuid", containerGuid);
      command.CommandType = CommandType.Text;
      return doSelectCommand(command);
    }

    #endregion
   }
}

/*
 * Sends compliance director requests to the database through a stored procedure and then hands
 * them to the scheduler. SubmitComplianceDirector splits the option search paths into batches of
 * up to 100. ToXml serializes each batch and SubmitBatch submits it. Each successful response
 * writes complianceId and searchId back into both the request and the options, so later batches
 * and the final check carry them. For non-reference copies, updateJobId also records the returned
 * job id against the search paths. SubmitBulkJob sends a whole request in one call, and two
 * helpers page through legacy option rows and rewrite their XML.
 */
using System;
using System.Collections.Generic;
using DM2WebLib.Utils;
using DM2WebDB.SQL2005;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using TMMsgMsg;
using XmlManagedMsg;
using DM2ContentIndexingMsg;

namespace DM2WebDB.DorneNia
{
    internal sealed class csCompliancePolicy : csBase
    {
        /// <summary>
        /// Only the final scheduling steps set this value on startJob. Every batch submission sends
        /// 0 instead.
        /// </summary>
        private const int START_JOB = 1; // start migration job
        /// <summary>
        /// Copies each key returned by dmBase.dmKeys() into this object's indexer, so this object
        /// carries the same values as the caller's object, including for csSchedule and
        /// sqlResultSet built from it later.
        /// </summary>
        internal csCompliancePolicy(dbBase dmBase)
        {
            foreach (string s in dmBase.dmKeys())
            {
                this[s] = dmBase[s];
            }
        }

        /// <summary>
        /// Returns false at the first failing step: stored procedure lookup, any batch, or
        /// scheduling. resp holds the last response written by SubmitBatch or the scheduler. When
        /// finalSubmission is false, only the batches are stored and no job is scheduled.
        /// </summary>
        internal bool SubmitComplianceDirector(DM2ContentIndexingMsg.ComplianceDirector compDirectorReq,
            DM2ContentIndexingMsg.ComplianceOptions compOptions, out DM2ContentIndexingMsg.ComplianceDirectorResp resp, string userGuid, bool finalSubmission)
        {
            string methodName = "csCompliancePolicy:SubmitComplianceDirector";
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            resp = null;
            string SPNameToExecute = string.Empty;
            // When no stored procedure name can be resolved, the method stops before any batch is
            // sent and resp stays null.
            if (!csBase.GetSPToExecute("SchedCreateJobForComplinaceDirector", "99999999999999999999", ref SPNameToExecute))
            {
                return false;
            }
            int startPos = 0;
            // compOptions and its searchPaths are read here without a null check, so the caller
            // must supply both. With zero paths, endPos is 0 and the batch loop never runs.
            int endPos = Math.Min(100, compOptions.searchPaths.Count);
            bool isReferenceCopy = false;
            // A null complianceSteps is treated as a normal copy. The reference-copy flag later
            // skips the job id update and selects the reference task type.
            if (compDirectorReq.complianceSteps != null)
            {
                if (compDirectorReq.complianceSteps.referenceCopy)
                {
                    // Reference copy scenario
                    isReferenceCopy = true;
                }
            }

            // Worked example for 250 paths: the batches are 0–100, then 100–200 (100 + min(100,
            // 150)), then 200–250 (200 + min(100, 50)). After that startPos reaches 250 and the
            // loop ends.
            while (startPos < endPos && startPos < compOptions.searchPaths.Count)
            {
                // Reset on every pass so intermediate batches are only recorded, not started. The
                // final block sets START_JOB just before the scheduler call.
                compDirectorReq.startJob = 0;
                // SubmitBatch writes the returned complianceId into compDirectorReq, so every
                // batch after the first is submitted under the same compliance id.
                if (SubmitBatch(compDirectorReq, compOptions, debug, startPos, endPos, isReferenceCopy, SPNameToExecute, out resp))
                {
                    startPos = endPos;
                    endPos = startPos + Math.Min(100, compOptions.searchPaths.Count - startPos);
                }
                else
                {
                    return false;
                }
            }

            if (finalSubmission)
            {
                // Both ids are set together by a successful SubmitBatch. Equal, positive values
                // therefore show that a batch (or the caller) assigned an id before the job is
                // scheduled.
                if (compDirectorReq.complianceId > 0 && compDirectorReq.complianceId == compOptions.complianceId)
                {
                    //Ready to Submit Job to Scheduler
                    compDirectorReq.startJob = START_JOB;

                    TaskOperationType taskManageOpertionType = TaskOperationType.JOB_ADMIN_TASK_WEBSERVER_MOSS_COMPLIANCE_DIRECTOR;
                    // Reference copies use a separate task operation type. Everything else uses
                    // the standard compliance director type.
                    if(isReferenceCopy)
                        taskManageOpertionType = TaskOperationType.REFERENCE_JOB_ADMIN_TASK_WEBSERVER_MOSS_COMPLIANCE_DIRECTOR;

                    csSchedule cssched = new csSchedule(this);

                    // resp is replaced by the scheduler's response. The final argument is 0 here,
                    // whereas SubmitBulkJob passes its restoreType in that position.
                    if (cssched.SubmitRestoreToScheduler(compDirectorReq, compOptions, out resp, taskManageOpertionType, SubTaskType.NORMAL_BACKUP, null, false, userGuid, false, 0))
                    {
                        debug.DebugLvl(methodName, 1, "Job Submitted Successfully to Scheduler for MOSS Compliance director");
                    }
                    else
                    {
                        debug.DebugLvl(methodName, 1, "Failed to submit job to Scheduler for MOSS Compliance director");
                        return false;
                    }
                }
                else
                {
                    debug.DebugLvl(methodName, 1, "Failed to submit any batches to Scheduler for MOSS Compliance director");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A method to post a job to create with ComplianceRequest xml options in the committed packet to create ONE job to manage and run an compliance requests.
        /// </summary>
        /// <param name="compDirectorReq">Holds all basic and detailed information about the ONE compliance operation</param>
        /// <param name="compOptions">Compliance options whose search paths are submitted in this batch</param>
        /// <param name="debug">Debug logging object</param>
        /// <param name="startIndex">Index of the first search path of the batch</param>
        /// <param name="endIndex">Index after the last search path of the batch</param>
        /// <param name="isReferenceCopy">True for a reference copy, in which case the job id is not updated</param>
        /// <param name="SPNameToExecute">Stored procedure to execute</param>
        /// <param name="resp">An output variable providing the response of the submission</param>
        /// <returns>true on success else false</returns>
        private bool SubmitBatch(ComplianceDirector compDirectorReq, ComplianceOptions compOptions, EvDebugDM2Wrapper debug, int startIndex, int endIndex, bool isReferenceCopy, string SPNameToExecute, out DM2ContentIndexingMsg.ComplianceDirectorResp resp)
        {
            // Parses the stored procedure's first-column, first-row XML into resp. It treats a
            // response as accepted only when errorCode is 0 and complianceId is positive.
            string methodName = "csCompliancePolicy:SubmitBatch";
            string responseXml = string.Empty;

            resp = null;
            DataTable dt = new DataTable();

            try
            {
                // ToXml also replaces compDirectorReq.options with the slice being sent.
                string requestXml = ToXml(compDirectorReq, compOptions, startIndex, endIndex);
                debug.DebugLvl(methodName, 5, "Submitting compliance job options to dornenia. [{0}]", requestXml);

                SqlCommand cmd = new SqlCommand(SPNameToExecute);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_sequenceNumber", "");
                cmd.Parameters.AddWithValue("@xmlText", requestXml);
                // The user id and sequence number are fixed at 0 and an empty string. Only the XML
                // carries request data.
                dt = csBase.doSelectCommand(cmd);

                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is read. The row count was already
                    // checked above.
                    responseXml = (dt.Rows.Count > 0) ? dt.Rows[0][0].ToString() : string.Empty;
                    debug.DebugLvl(methodName, 2, "Response XML for SchedCreateJobForComplinaceDirector job. XML :[{0}]", responseXml);

                    if (string.IsNullOrEmpty(responseXml))
                    {
                        debug.DebugLvl(methodName, 1, "Could not submit complianceOptions.Response received: [{0}] ", "");
                        return false;
                    }

                    DM2ContentIndexingMsg.ComplianceDirectorResp cdResp = new DM2ContentIndexingMsg.ComplianceDirectorResp();
                    // resp is set before the error check, so a caller receiving false can still
                    // read errorCode and errorString from it.
                    XMLHelper.ReadXml(responseXml, cdResp);
                    resp = cdResp;

                    if (cdResp.errorCode == 0 && cdResp.complianceId > 0)
                    {
                        // Storing the ids on the options as well as the request keeps them equal,
                        // which the final check in SubmitComplianceDirector depends on.
                        if (compOptions != null)
                        {
                            compOptions.complianceId = cdResp.complianceId;
                            compOptions.searchId = cdResp.searchId;
                        }

                        compDirectorReq.complianceId = cdResp.complianceId;
                        compDirectorReq.searchId = cdResp.searchId;

                        // Job ids are recorded against the search paths only for non-reference
                        // copies.
                        if(!isReferenceCopy)
                        {
                            // The jobId from the response is passed and narrowed to int.
                            updateJobId(compDirectorReq, compOptions, (int)cdResp.jobId, debug);
                        }

                        debug.DebugLvl(methodName, 1, "Submitted successfully, got complianceId [{0}]", cdResp.complianceId);
                        debug.DebugLvl(methodName, 5, "Assigned the complianceId for next batch submission if any batches are available [{0}]", compDirectorReq.complianceId);
                        debug.DebugLvl(methodName, 5, "Job ID: [{0}]", cdResp.jobId);
                        debug.DebugLvl(methodName, 5, "SearchID: [{0}]", cdResp.searchId);
                    }
                    else
                    {
                        debug.DebugLvl(methodName, 1, "Received after batch submission, complianceId [{0}]", cdResp.complianceId);
                        debug.DebugLvl(methodName, 1, "errorCode [{0}]", cdResp.errorCode);
                        debug.DebugLvl(methodName, 1, "errorString [{0}]", cdResp.errorString);

                        debug.DebugLvl(methodName, 5, "The whole response [{0}]", responseXml);
                        return false;
                    }
                }
                else
                {
                    // When the procedure returns no rows, nothing is parsed, resp stays null, and
                    // control falls through to the true return below.
                    debug.DebugLvl(methodName, 1, "Received no response. [{0}]", "");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from serialization or the database call, is logged at
                // level 5 and reported as false.
                debug.DebugLvl(methodName, 5, "Submit failed, error: [{0}], call stack:[{1}]", ex.Message, ex.StackTrace);
                return false;
            }
            return true;

        }

        // should be called after compliancedirector has been submitted successfully
        private void updateJobId(DM2ContentIndexingMsg.ComplianceDirector req, DM2ContentIndexingMsg.ComplianceOptions compOptions, int jobId, EvDebugDM2Wrapper debug)
        {
            string methodName = "csCompliancePolicy:updateJobId";
            if (compOptions != null && compOptions.searchPaths.Count > 0)
            {
                // Set to false when building the list throws. This suppresses the database update.
                bool b = true;
                CVGuiMsg.InsertPowerRstSearchPathReq powerReq = new CVGuiMsg.InsertPowerRstSearchPathReq();
                powerReq.paths = new List<CVGuiMsg.PowerRstSearchItem>();

                try
                {
                    //Prepare the power request structure
                    for (int i = 0; i < compOptions.searchPaths.Count; i++)
                    {
                        powerReq.paths.Add(new CVGuiMsg.PowerRstSearchItem()
                        {
                            turboguid = compOptions.searchPaths[i].turboGuid,
                            archiveFileOffset = compOptions.searchPaths[i].archiveFileOffset,
                            archiveFileId = (int)compOptions.searchPaths[i].archiveFileId,
                            ccNumber = compOptions.searchPaths[i].ccId,
                            fileName = compOptions.searchPaths[i].fileName,
                            appType = (int)compOptions.searchPaths[i].appType
                        });
                    }
                }
                catch (Exception ex)
                {
                    debug.DebugLvl(methodName, 1, "Exception Message: [{0}]", ex.Message);
                    debug.DebugLvl(methodName, 5, "Exception Stack: [{0}]", ex.StackTrace);
                    b = false;
                }

                DM2WebDB.SQL2005.sqlResultSet sqlResult = new DM2WebDB.SQL2005.sqlResultSet(this);

                // Short-circuit evaluation means the bulk update is never called when building the
                // list failed. Both a skipped and a failed update reach the same failure log.
                if (b && sqlResult.BulkUpdateRestoreJobID(req.userId, jobId, powerReq))
                {
                    debug.DebugLvl(methodName, 2, "Successfully updated the ERM INFORMATION MANAGEMENT JOB ID [{0}]", jobId);
                }
                else
                {
                    debug.DebugLvl(methodName, 2, "Failed to update the ERM INFORMATION MANAGEMENT JOB ID [{0}]", jobId);
                }
            }
        }


        /// <summary>
        /// Builds a copy of the options that holds only the paths in [startIndex, endIndex) and
        /// encodes the director with that copy attached. For example, with 250 paths and indices
        /// 200 and 300, endIndex is clamped to 250 and paths 200–249 are sent.
        /// </summary>
        internal string ToXml(DM2ContentIndexingMsg.ComplianceDirector compDirector, DM2ContentIndexingMsg.ComplianceOptions options, int startIndex, int endIndex)
        {
            DM2ContentIndexingMsg.ComplianceOptions bdCompOpt = null;
            if (options != null)
            {
                if (endIndex >= options.searchPaths.Count)
                    endIndex = options.searchPaths.Count;

                if (startIndex >= endIndex)
                {
                    // An empty or inverted range returns an empty string before
                    // compDirector.options is touched.
                    return ""; // Exit if index is wrong
                }

                bdCompOpt = new DM2ContentIndexingMsg.ComplianceOptions();

                // Transfering options properties
                bdCompOpt.moss = options.moss;
                // Only the fields copied here travel with a batch. Any other ComplianceOptions
                // member stays at its default in the serialized copy.
                bdCompOpt.legalHold = options.legalHold;
                bdCompOpt.complianceId = options.complianceId;
                bdCompOpt.restoreToResultSet = options.restoreToResultSet;
                bdCompOpt.saveToFile = options.saveToFile;
                bdCompOpt.searchId = options.searchId;
                bdCompOpt.searchRequest = options.searchRequest;
                bdCompOpt.sendMail = options.sendMail;
                bdCompOpt.tags = options.tags;
                bdCompOpt.webUITags = options.webUITags;

                // Initialization for searchPaths
                bdCompOpt.searchPaths = new List<DM2ContentIndexingMsg.RstSearchItem>();
                for (int i = startIndex; i < endIndex; i++)
                {
                    RstSearchItem rstSearchItem = options.searchPaths[i];
                    // A null or empty exchLinkName is set to an empty string on the list item
                    // before it is added.
                    if (string.IsNullOrEmpty(rstSearchItem.exchLinkName))
                        rstSearchItem.exchLinkName = "";

                    bdCompOpt.searchPaths.Add(rstSearchItem);

                }
            }

            // This overwrites the caller's options reference, so after a call compDirector.options
            // holds the last slice. When options is null, the director is encoded with null
            // options.
            compDirector.options = bdCompOpt;

            return XMLHelper.encode(compDirector);
        }

        /// <summary>
        /// This method updates the compliance policy request option proper
        ///
        /// HACK::  This is patch to work around migration & schema mismatch 
        ///			     between V1 & V2  
        /// 
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="queryXml"></param>
        /// <returns>true on success else false</returns>
        internal bool UpdateCompliancePolicyRequestOption(int recordId, string queryXml)
        {
            // The update is parameterized. A null queryXml is stored as a database NULL through
            // DBNull.Value.
            SqlCommand command = new SqlCommand("UPDATE SchedAdminComplianceOptions SET xmlValue = @xmlValue WHERE id = @id");
            command.Parameters.AddWithValue("@xmlValue", (object)queryXml ?? DBNull.Value);
            command.Parameters.AddWithValue("@id", recordId);
            return doCommand(command);
        }

       

        /// <summary>
        /// Returns one page of option rows with dataType 1 that contain the
        /// DM2ContentIndexing_SearchRequestOption element but no searchReq90 node under
        /// searchRequest. Rows are numbered by id, and the page is rownum in (offset, offset +
        /// pageSize]. For example, offset 50 with pageSize 50 returns rows 51–100.
        /// </summary>
        internal DataTable getLegacyCompliancePolicyRequests(int offset, int pageSize)
        {
            string[] strSql = 
                {
                    "SELECT * FROM ",
                    "( ",
                    "SELECT *, ROW_NUMBER() over (order by id) as rownum " + 
                    " FROM DorneNia..SchedAdminComplianceOptions ",
                    "WHERE dataType = 1 AND xmlValue.exist('DM2ContentIndexing_SearchRequestOption/searchRequest/searchReq90') = 0 ", 
                    "AND xmlValue.exist('DM2ContentIndexing_SearchRequestOption') = 1 ", 
                    ") A WHERE A.rownum > @offset and A.rownum <= (@offset + @pageSize) ",                
                    "order by id "
                };

            // The fragments are joined with newlines into one statement. offset and pageSize are
            // bound as parameters rather than concatenated into the SQL.
            SqlCommand command = new SqlCommand(string.Join(Environment.NewLine.ToString(), strSql));
            command.Parameters.AddWithValue("@offset", offset);
            command.Parameters.AddWithValue("@pageSize", pageSize);
            return doSelectCommand(command);
        }

        #region BULK Compliance Job Submit

        /// <summary>
        /// Submits the whole request in one stored procedure call, with no batching and no job id
        /// update. A successful result is then scheduled under the standard compliance director
        /// task type, with restoreType passed through to the scheduler.
        /// </summary>
        public bool SubmitBulkJob(DM2ContentIndexingMsg.ComplianceDirector compDirectorReq, out DM2ContentIndexingMsg.ComplianceDirectorResp resp, int restoreType)
        {
            string methodName = "csCompliancePolicy:SubmitBulkJob";
            bool reto = true;
            string responseXml = string.Empty;

            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            resp = null;
            try
            {
                // A null request or a blank userId is rejected before any database work. The
                // caller gets a response with errorCode 1001 and a message instead of a null resp.
                if (compDirectorReq == null || string.IsNullOrWhiteSpace(compDirectorReq.userId))
                {
                    resp = new ComplianceDirectorResp();
                    resp.errorCode = 1001;
                    resp.errorString = "Compliance director input is incomplete";
                    debug.DebugLvl(methodName, 1, resp.errorString);
                    return false;
                }

                DataTable dt = new DataTable();
                // The full request is encoded as is, with all its options. The procedure name is
                // fixed here rather than resolved through GetSPToExecute.
                string requestXml = XMLEncoder.encode(compDirectorReq);

                SqlCommand cmd = new SqlCommand("SchedCreateJobForComplinaceDirector");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_sequenceNumber", "");
                cmd.Parameters.AddWithValue("@xmlText", requestXml);
                dt = csBase.doSelectCommand(cmd);

                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is used, the same response format
                    // that SubmitBatch parses.
                    responseXml = (dt.Rows.Count > 0) ? dt.Rows[0][0].ToString() : string.Empty;
                    debug.DebugLvl(methodName, 2, "Response XML for SchedCreateJobForComplinaceDirector job. XML :[{0}]", responseXml);

                    if (string.IsNullOrEmpty(responseXml))
                    {
                        debug.DebugLvl(methodName, 1, "Could not submit complianceOptions.Response received: [{0}] ", "");
                        return false;
                    }

                    DM2ContentIndexingMsg.ComplianceDirectorResp cdResp = new DM2ContentIndexingMsg.ComplianceDirectorResp();
                    XMLHelper.ReadXml(responseXml, cdResp);
                    resp = cdResp;

                    if (cdResp.errorCode == 0 && cdResp.complianceId > 0)
                    {
                        // The returned ids are written into the request before scheduling, so the
                        // scheduler receives the assigned complianceId and searchId.
                        compDirectorReq.complianceId = cdResp.complianceId;
                        compDirectorReq.searchId = cdResp.searchId;

                        debug.DebugLvl(methodName, 1, "Submitted successfully, got complianceId [{0}], SearchId [{1}]", cdResp.complianceId, cdResp.searchId);

                        //Ready to Submit Job to Scheduler
                        compDirectorReq.startJob = START_JOB;
                        csSchedule cssched = new csSchedule(this);

                        // Options are passed as null because they travel inside the encoded
                        // request. userId comes from the request itself, which the validation
                        // above ensures is not blank.
                        if (cssched.SubmitRestoreToScheduler(compDirectorReq, null, out resp, TaskOperationType.JOB_ADMIN_TASK_WEBSERVER_MOSS_COMPLIANCE_DIRECTOR, SubTaskType.NORMAL_BACKUP, null, false, compDirectorReq.userId, false, restoreType))
                        {
                            debug.DebugLvl(methodName, 2, "Job Submitted Successfully to Scheduler for Compliance director");
                        }
                        else
                        {
                            debug.DebugLvl(methodName, 1, "Failed to submit job to Scheduler for MOSS Compliance director");
                            return false;
                        }

                    }
                    else
                    {
                        debug.DebugLvl(methodName, 1, "Received after batch submission, complianceId [{0}]", cdResp.complianceId);
                        debug.DebugLvl(methodName, 1, "errorCode [{0}]", cdResp.errorCode);
                        debug.DebugLvl(methodName, 1, "errorString [{0}]", cdResp.errorString);

                        debug.DebugLvl(methodName, 5, "The whole response [{0}]", responseXml);
                        return false;
                    }
                }
                else
                {
                    // With no rows returned, nothing is scheduled, resp stays null, and reto keeps
                    // its initial true value.
                    debug.DebugLvl(methodName, 1, "Received no response. [{0}]", "");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged through logException and turned into a false result. resp
                // keeps whatever value it had reached.
                debug.logException(methodName, ex);
                reto = false;
            }
            return reto;
        }
        

        #endregion
    }
}

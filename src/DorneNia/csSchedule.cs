/*
 * Submits restore and compliance work to a job scheduler by running stored procedures and, in one
 * path, handing a generated create-task request to the XML request handler. The first
 * SubmitRestoreToScheduler overload sends restore paths in windows of up to 100 items. It keeps
 * the search id returned by the first window so that later windows append to it, and can then send
 * a final message that yields job ids. The single-request overload adds one path request and
 * returns an id as an int. Two public wrappers fill null arguments and forward to the full
 * compliance overload, which builds a task request, runs it, decodes the reply and copies the
 * resulting ids back onto the caller's request objects.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using XmlManagedMsg;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
/// <summary>
/// Looks up stored procedures through csBase.GetSPToExecute and runs them with the doSelectCommand
/// helpers it calls unqualified. Column names in returned rows come from the two private enums at
/// the end of the class.
/// </summary>
internal sealed class csSchedule : csBase
{
    /// <summary>
    /// Creates an instance without copying any values in, unlike the overload below.
    /// </summary>
    internal csSchedule()
    {
    }

    /// <summary>
    /// Copies each key reported by v.dmKeys() into this object through the indexer, so the new
    /// instance starts with the same keys as the source.
    /// </summary>
    internal csSchedule(dbBase v)
    {
        foreach (string key in v.dmKeys())
            this[key] = v[key];
    }

    
    /// <summary>
    ///     This function used in PowerRestore, it submit any unfinished search request to dornenia and start the restore
    /// </summary>
    internal bool SubmitRestoreToScheduler(InsertPowerRstSearchPathReq rstRequest, StartPowerRstSearchReq finalMessage, ref int jobId, ref int lhJobId, bool shouldStartRestore)
    {
        // Returns false if a stored procedure cannot be resolved or any call throws; otherwise
        // true, even when nothing was submitted. jobId is both input and output: when
        // shouldStartRestore is false its incoming value is reused as the search id to append to,
        // and a successful final call replaces it with the job id from the result.
        EvDebugDM2Wrapper logger = LogUtil.getLogger();
        string storedProcedure = "";
        // A failed lookup returns before jobId or lhJobId are changed.
        if (!csBase.GetSPToExecute("SchedInsertPowerRstSearchPath", "99999999999999999999", ref storedProcedure))
            return false;

        int fromIndex = 0;
        // The window is [fromIndex, toIndex), at most 100 wide. With 250 items the loop sends
        // [0,100), then [100,200), then [200,250); after that fromIndex is 250, toIndex stays 250
        // and the loop stops.
        int toIndex = Math.Min(100, rstRequest.RestoreItemCount);

        uint searchId = (uint)(shouldStartRestore?0:jobId); // if <shouldStartRestore> is true, then we should submit a whole new request, so need to set searchId to 0, otherwise we may append files to an existing request.
        jobId = shouldStartRestore?0:jobId; // if <shouldStartRestore> is true, then we should start a whole new request, otherwise we should append anyway
        lhJobId = 0;
        // With zero items toIndex starts at 0, the body never runs, and searchId keeps its
        // starting value.
        while (fromIndex < toIndex && fromIndex<rstRequest.RestoreItemCount)
        {
            DataTable table = new DataTable();
            try
            {
                DateTime timeBeforeCalled = DateTime.Now;
                // Each call passes the current searchId and window bounds to ToXml. The elapsed
                // time around the call is logged at level 3.
                table = doSelectCommandWithXmlTextInput(storedProcedure, rstRequest.ToXml(searchId, fromIndex, toIndex), "@xmlText");
                // Only a call made while searchId is still 0 reads a new id; once set, later
                // windows carry it and so append to the same search. If the procedure returns no
                // rows, searchId stays 0 and the next window is sent as new again.
                if (searchId == 0 && table != null && table.Rows != null && table.Rows.Count > 0) // it means this is a new submit request
                {
                    // The column is found by the enum member's name, so the enum must match the
                    // procedure's result set.
                    searchId = Convert.ToUInt32(table.Rows[0][Columns_SchedInsertPowerRstSearchPath.searchId.ToString()]);
                    logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "Submit successfully, got searchId [{0}]", searchId);
                }
                DateTime timeAfterCalled = DateTime.Now;
                logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 3, "Total time taken by SchedInsertPowerRstSearchPath :[{0}]ms ", timeAfterCalled.Subtract(timeBeforeCalled).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                // A failure in any window returns false at once. Windows already sent are not
                // undone here, and jobId already holds the value set before the loop.
                logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "Submit failed, error: [{0}], call stack:[{1}]", ex.Message, ex.StackTrace);
                return false;
            }

            fromIndex = toIndex;
            // Advances the window. For example, with 250 items after [100,200), toIndex becomes
            // 200 + min(100, 50) = 250.
            toIndex = fromIndex + Math.Min(100, rstRequest.RestoreItemCount - fromIndex);
        }

        // after all the items are submitted, handle restore request.
        if (finalMessage != null)
        {
            storedProcedure = "";
            // The second procedure is resolved only when a final message is given; failing that
            // lookup returns false even though the paths were already inserted.
            if (!csBase.GetSPToExecute("SchedPowerRstSearch", "99999999999999999999", ref storedProcedure))
                return false;

            // if shouldStartRestore is false we should should not initiate restore, and we will submit an empty request. If an item or more is submitted previously, still we are appending. 
            // We are able to know how many items are already in PowerRestoreSearch table with searchId returned, so we know how many of them we should restore.
            // If it's an empty submit without specifying any file paths, then we need to submit a StartPwrRestore request
            if (searchId>0 || (searchId==0 && finalMessage.extendedOpts=="0000000000000000000000000000000000000010010000101000"))
            {
                DataTable restoreTable = new DataTable();
                // searchId is written into the message before encoding, so the final call refers
                // to the search built by the windows, or 0 in the empty case.
                finalMessage.searchId = searchId;
                try
                {
                    restoreTable = doSelectCommandWithXmlTextInput(storedProcedure, finalMessage.ToXml(), "@xmlPowerRestore");
                    // If no rows come back, jobId keeps its earlier value and lhJobId stays 0.
                    if (restoreTable != null && restoreTable.Rows != null && restoreTable.Rows.Count > 0)  // it means this is a new submit request
                    {
                        jobId = Convert.ToInt32(restoreTable.Rows[0][Columns_SchedPowerRstSearch.jobId.ToString()]);
                        lhJobId = Convert.ToInt32(restoreTable.Rows[0][Columns_SchedPowerRstSearch.lhJobId.ToString()]);
                        logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "Submit restore final message successfully, got jobID[{0}]", jobId);
                    }
                }
                catch (Exception ex1)
                {
                    // The logged jobId is the value held before this call, not one returned by it.
                    logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "Exception received [{1}], got jobID[{0}]", jobId, ex1.StackTrace);
                    return false;
                }
            }
        }
        else
            logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "No StartPwrRestore request specified, so will not initiated restore, searchId [{0}].", searchId);

        return true;
    }

    /// <summary>
    /// Adds one path request, encoded whole with no windowing, and returns an int. It returns -1
    /// when the lookup fails, the call throws, or no rows come back while the request's searchId is
    /// not positive. With no rows and a request searchId of 7, it returns 7.
    /// </summary>
    internal int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq rstRequest)
    {
        EvDebugDM2Wrapper logger = LogUtil.getLogger();
        int searchId = -1;
        string storedProcedure = "";
        if (!csBase.GetSPToExecute("SchedInsertPowerRstSearchPath", "99999999999999999999", ref storedProcedure))
            return -1;
        DataTable table = new DataTable();
        try
        {
            DateTime timeBeforeCalled = DateTime.Now;
            table = doSelectCommandWithXmlTextInput(storedProcedure, XMLEncoder.encode(rstRequest), "@xmlText");
            // For a new request (searchId 0) the returned column holds the new search id.
            if (rstRequest.searchId == 0 && table != null && table.Rows != null && table.Rows.Count > 0) // it means this is a new submit request
            {
                searchId = Convert.ToInt32(table.Rows[0][Columns_SchedInsertPowerRstSearchPath.searchId.ToString()]);
                logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "Added successfully, got searchId [{0}]", searchId);
            }
            else if (table != null && table.Rows != null && table.Rows.Count > 0)
            {   // returned value is the path id (current procedure returns path id if searchId is > 0)
                // Any returned row is read from the same column whether the request was new or
                // appending.
                searchId = Convert.ToInt32(table.Rows[0][Columns_SchedInsertPowerRstSearchPath.searchId.ToString()]);
                logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 5, "Added successfully, got searchId [{0}]", searchId);
            }
            else if(rstRequest.searchId>0) // For some reason sp may return nothing
            {
                searchId = rstRequest.searchId;
            }
            DateTime timeAfterCalled = DateTime.Now;
            logger.DebugLvl("csSchedule::SubmitRestoreToScheduler", 3, "Total time taken by SchedInsertPowerRstSearchPath :[{0}]ms ", timeAfterCalled.Subtract(timeBeforeCalled).TotalMilliseconds);
        }
        catch (Exception ex)
        {
            // Unlike the batched overload, which logs only message and stack, this path logs the
            // exception through logException before returning -1.
            logger.logException("csSchedule::SubmitRestoreToScheduler", ex);
            return -1;
        }
        return searchId;
    }
    
    /// <summary>
    /// Compliance-director entry. Passes null for the power-restore and legal-hold requests, so
    /// only compDirectorReq and compOptions can receive the returned ids.
    /// </summary>
    public bool SubmitRestoreToScheduler (
        DM2ContentIndexingMsg.ComplianceDirector compDirectorReq, 
        DM2ContentIndexingMsg.ComplianceOptions compOptions, 
        out DM2ContentIndexingMsg.ComplianceDirectorResp resp, 
        TMMsgMsg.TaskOperationType taskOpType, 
        TMMsgMsg.SubTaskType subTaskType, 
        string scheduleName, 
        bool isComplianceRestore,
        string userGuid,
        bool isFolderRestore,
        int restoreType)
    {
        return SubmitRestoreToScheduler(null, compDirectorReq, compOptions, null, out resp, taskOpType, subTaskType, scheduleName, isComplianceRestore, userGuid, isFolderRestore, restoreType);
    }

    /// <summary>
    /// Power-restore and legal-hold entry. compDirectorReq and compOptions are passed as null, so
    /// no ids are written back to request objects.
    /// </summary>
    public bool SubmitRestoreToScheduler(
        StartPowerRstSearchReq startPowerRestoreSearchReq,
        DM2ContentIndexingMsg.StartLegalHoldRestoreReq lhRestoreReq,
        out DM2ContentIndexingMsg.ComplianceDirectorResp resp,
        TMMsgMsg.TaskOperationType taskOpType,
        TMMsgMsg.SubTaskType subTaskType,
        string scheduleName,
        bool isComplianceRestore,
        string userGuid,
        bool isFolderRestore,
        int restoreType)
    {
        return SubmitRestoreToScheduler(startPowerRestoreSearchReq, null, null, lhRestoreReq, out resp, taskOpType, subTaskType, scheduleName, isComplianceRestore, userGuid, isFolderRestore, restoreType);
    }

    /// <summary>
    /// Returns false when the lookup fails, the first cell is empty, the decoded response has a
    /// nonzero error code or no positive id, or anything throws. When the procedure returns no rows
    /// it logs that and returns true with resp still null.
    /// </summary>
    public bool SubmitRestoreToScheduler (
        StartPowerRstSearchReq startPowerRestoreSearchReq,
        DM2ContentIndexingMsg.ComplianceDirector compDirectorReq, 
        DM2ContentIndexingMsg.ComplianceOptions compOptions, 
        DM2ContentIndexingMsg.StartLegalHoldRestoreReq lhRestoreReq,
        out DM2ContentIndexingMsg.ComplianceDirectorResp resp, 
        TMMsgMsg.TaskOperationType taskOpType,
        TMMsgMsg.SubTaskType subTaskType,
        string scheduleName,
        bool isComplianceRestore,
        string userGuid,
        bool isFolderRestore,
        int restoreType)
    {
        string funcName = "csSchedule:SubmitRestoreToScheduler";
        EvDebugDM2Wrapper logger = LogUtil.getLogger();
        string responsexml = String.Empty;
        // resp stays null until a response is decoded, so callers must not assume it is set on a
        // true result.
        resp = null;
        DataTable table1 = new DataTable();
        try
        {
            logger.DebugLvl(funcName, 5, "Submitting compliance job to dornenia.");
            string storedProcedure = "";
            if (!GetSPToExecute("SchedCreateJobForComplinaceDirector", "99999999999999999999", ref storedProcedure))
                return false;
            try
            {
                // The request objects are passed on as given; those left null by the wrappers
                // reach CreateTaskInfo as null.
                TMMsgMsg.TaskInfo taskInfo = CreateTaskInfo(compDirectorReq, startPowerRestoreSearchReq ,lhRestoreReq, taskOpType, subTaskType, scheduleName, isComplianceRestore, isFolderRestore, restoreType);

                // Create task req
                string taskName = string.Empty;
                // Any operation type other than the three listed gets the generic task name.
                if (taskOpType == TMMsgMsg.TaskOperationType.kSubmitOOBRestore)
                    taskName = "Restore Operation";
                else if (taskOpType == TMMsgMsg.TaskOperationType.kPowerRestoreTask)
                    taskName = "Power Restore ";
                else if (taskOpType == TMMsgMsg.TaskOperationType.kINodeReferenceCopy)
                    taskName = "Reference Copy";
                else
                    taskName = "Info Management Restore";

                TMMsgMsg.CreateTaskReq cTaskReq = CreateTaskRequest(taskInfo, taskName, 0, 123);

                SqlCommand command1 = new SqlCommand(storedProcedure)
                {
                    CommandType = CommandType.StoredProcedure
                };
                command1.Parameters.AddWithValue("@i_userId", 0);
                command1.Parameters.AddWithValue("@i_sequenceNumber", "123");
                // The whole create-task request goes to the procedure as XML text; userGuid is
                // passed through unchanged.
                command1.Parameters.AddWithValue("@xmlText", XMLEncoder.encode(cTaskReq));
                command1.Parameters.AddWithValue("@i_localId", 0);
                command1.Parameters.AddWithValue("@i_usrGuid", userGuid);
                table1 = doSelectCommand(command1);
                if (table1 != null && table1.Rows != null && table1.Rows.Count > 0)
                {
                    // Only the first column of the first row is read, as the response XML.
                    responsexml = table1.Rows.Count > 0 ? table1.Rows[0][0].ToString() : String.Empty;
                    if (string.IsNullOrEmpty(responsexml))
                    {
                        logger.DebugLvl(funcName, 1, "Could not submit complianceOptions.Response received: [{0}] ", new object[] { String.Empty });
                        return false;
                    }
                    // The tag decides the path. A create-task request returned by the procedure is
                    // processed here; any other tag, or none, is decoded directly as a
                    // ComplianceDirectorResp.
                    Enum xmlTagType = XMLDecoder.getTagType(responsexml);
                    string printXmlLog = responsexml;
                    if (xmlTagType != null)
                    {
                        string xmlReq = responsexml;
                        if (xmlTagType.GetHashCode() == (int)TMMsgMsg.TagType.POST_CREATE_TASK_REQ)
                        {
                            string outMsg = "";
                            uint runUserId = 1;
                            uint identityRole = 0;
                            TMMsgMsg.CreateTaskReq xmlReqStruct = new TMMsgMsg.CreateTaskReq();
                            xmlReqStruct = (TMMsgMsg.CreateTaskReq)XMLDecoder.ReadXml(xmlReq, xmlReqStruct);
                            // Mask Password from logging
                            if (xmlReqStruct.taskInfo.subTasks != null && xmlReqStruct.taskInfo.subTasks.Count > 0)
                            {
                                // Selects subtasks whose impersonation user is present. Their
                                // password bytes are decoded as UTF-8 and each non-empty one is
                                // removed from printXmlLog, which is used only for logging; xmlReq
                                // is re-encoded from the struct instead.
                                List<TMMsgMsg.SubTaskInfo> pwhRestoreSubTasks = xmlReqStruct.taskInfo.subTasks.FindAll(m => m.options != null && m.options.restoreOptions != null && m.options.restoreOptions.impersonation != null && m.options.restoreOptions.impersonation.user != null);
                                pwhRestoreSubTasks.Select(m => (m?.options?.restoreOptions?.impersonation?.user)?.password).ToList().Select(m => m != null ? Encoding.UTF8.GetString(m) : String.Empty).ToList().ForEach(x =>
                                {
                                    if (!string.IsNullOrEmpty(x))
                                        printXmlLog = printXmlLog.Replace(x, String.Empty);
                                });
                                pwhRestoreSubTasks.ForEach(a =>
                                {
                                    // Each selected user gets passwordEncryptionType 5 before
                                    // re-encoding, so the forwarded request carries that value.
                                    a.options.restoreOptions.impersonation.user.passwordEncryptionType = 5;
                                });
                            }
                            xmlReq = XMLEncoder.encode(xmlReqStruct);
                            // runUserId replaces its initial 1 with the task's run user;
                            // identityRole stays 0.
                            runUserId = xmlReqStruct.taskInfo.task.runUserId;
                            resp = new DM2ContentIndexingMsg.ComplianceDirectorResp();
                            logger.DebugLvl(funcName, 2, "Sending request to create task");
                            // HandleXMLReq returns a code and rewrites xmlReq with its reply
                            // through the ref parameter. A nonzero code puts outMsg into
                            // errorString, and the reply tag is not examined.
                            resp.errorCode = (uint)XMLHandler.HandleXMLReq(runUserId, identityRole, (uint)TMMsgMsg.TagType.POST_CREATE_TASK_REQ, ref xmlReq, ref outMsg);
                            if (resp.errorCode > 0)
                            {
                                resp.errorString = outMsg;
                            }
                            else
                            {
                                // Under a zero code the reply's tag picks how resp is filled. An
                                // unknown tag leaves errorCode 0 and every id 0, so the check
                                // after decoding fails and false is returned.
                                xmlTagType = XMLDecoder.getTagType(xmlReq);
                                if(xmlTagType != null)
                                { 
                                    if (xmlTagType.GetHashCode() == (int)TMMsgMsg.TagType.CREATE_TASK_RESP)
                                    {
                                        TMMsgMsg.CreateTaskResp taskResp = new TMMsgMsg.CreateTaskResp();
                                        logger.DebugLvl(funcName, 2, "Restore job scheduled successfully. Response XML for CreateTaskReq. XML :[{0}]", xmlReq);
                                        taskResp = (TMMsgMsg.CreateTaskResp)XMLDecoder.ReadXml(xmlReq, taskResp);
                                        // The first job id is used for jobId, complianceId and
                                        // searchId, so all three end up equal.
                                        resp.jobId = Convert.ToUInt32(taskResp.jobIds[0]);
                                        resp.complianceId = resp.jobId;
                                        resp.searchId = resp.jobId;
                                    }
                                    else if (xmlTagType.GetHashCode() == (int)TMMsgMsg.TagType.COM_GENERIC_RESP)
                                    {             
                                        AppMsg.GenericResp genericResp = new AppMsg.GenericResp();
                                        logger.DebugLvl(funcName, 1, "Restore returned with error. Response XML for CreateTaskReq. XML :[{0}]", xmlReq);
                                        genericResp = (AppMsg.GenericResp)XMLDecoder.ReadXml(xmlReq, genericResp);
                                        // The error replies copy their code and message into resp,
                                        // which makes the later check fail.
                                        resp.errorCode = (uint)genericResp.errorCode;
                                        resp.errorString = genericResp.errorMessage;
                                    }
                                    else if (xmlTagType.GetHashCode() == (int)AppMsg.TagType.MA_GENERIC_RESP)
                                    {
                                        AppMsg.GenericResp genericRsp = new AppMsg.GenericResp();
                                        logger.DebugLvl(funcName, 1, "Restore returned with error. Response XML for CreateTaskReq. XML :[{0}]", xmlReq);
                                        genericRsp = (AppMsg.GenericResp)XMLDecoder.ReadXml(xmlReq, genericRsp);
                                        resp.errorCode = (uint)genericRsp.errorCode;
                                        resp.errorString = genericRsp.errorMessage;
                                    }
                                    else if (xmlTagType.GetHashCode() == (int)AppMsg.TagType.CV_GEN_GENERIC_RESPONSE)
                                    {
                                        AppMsg.GenericResponse genericResponse = new AppMsg.GenericResponse();
                                        logger.DebugLvl(funcName, 1, "Restore returned with error. Response XML for CreateTaskReq. XML :[{0}]", xmlReq);
                                        genericResponse = (AppMsg.GenericResponse)XMLDecoder.ReadXml(xmlReq, genericResponse);
                                        // Only the first entry of the response list is used. An
                                        // empty list leaves errorCode 0 with no ids, which still
                                        // ends in false.
                                        if (genericResponse.response != null && genericResponse.response.Count > 0)
                                        {
                                            resp.errorCode = (uint)genericResponse.response[0].errorCode;
                                            resp.errorString = genericResponse.response[0].errorString;
                                        }
                                        else
                                        {
                                            logger.DebugLvl(funcName, 1, "Error response was not populated");
                                        }
                                    }
                               }
                            }
                        }
                        else // for calling sp with dornenia response
                        {
                            // The procedure's reply is already a compliance response and is
                            // decoded as is.
                            resp = (DM2ContentIndexingMsg.ComplianceDirectorResp)XMLDecoder.ReadXml(responsexml, null, "DM2ContentIndexingMsg", "XmlManagedMsg");
                        }
                    }
                    else // for calling sp with dornenia response
                    {
                        resp = (DM2ContentIndexingMsg.ComplianceDirectorResp)XMLDecoder.ReadXml(responsexml, null, "DM2ContentIndexingMsg", "XmlManagedMsg");
                    }
                    logger.DebugLvl(funcName, 2, "Response XML for SchedCreateJobForComplinaceDirector. XML :[{0}]", printXmlLog);
                    // Success needs a zero error code and a positive complianceId or jobId.
                    // errorCode 0 with jobId 42 succeeds; errorCode 0 with both ids 0 returns
                    // false.
                    if (resp.errorCode == 0 && (resp.complianceId > 0 || resp.jobId > 0))
                    {
                        if (compOptions != null)
                        {
                            // Writing the ids back lets a later batch sent with the same objects
                            // reuse this compliance id.
                            compOptions.complianceId = resp.complianceId;
                            compOptions.searchId = resp.searchId;
                        }
                        if(compDirectorReq != null)
                        {
                            compDirectorReq.complianceId = resp.complianceId;
                            compDirectorReq.searchId = resp.searchId;
                        }
                        logger.DebugLvl(funcName, 1, "Submitted successfully, got complianceId [{0}]", resp.complianceId);
                        if (compDirectorReq != null)
                        {
                            logger.DebugLvl(funcName, 5, "Assigned the complianceId for next batch submission if any batches are available [{0}]", compDirectorReq.complianceId);
                        }
                        logger.DebugLvl(funcName, 5, "Job ID: [{0}]", resp.jobId);
                        logger.DebugLvl(funcName, 5, "SearchID: [{0}]", resp.searchId);
                    }
                    else
                    {
                        logger.DebugLvl(funcName, 1, "Received after batch submission, complianceId [{0}]", resp.complianceId);
                        logger.DebugLvl(funcName, 1, "errorCode [{0}]", resp.errorCode);
                        logger.DebugLvl(funcName, 1, "errorString [{0}]", resp.errorString);
                        logger.DebugLvl(funcName, 5, "The whole response [{0}]", printXmlLog);
                        return false;
                    }
                }
                else
                {
                    // This path does not return, so control reaches the final return true with
                    // resp still null.
                    logger.DebugLvl(funcName, 1, "Received no response. [{0}]", String.Empty);
                }
            }
            catch(Exception innerEx)
            {
                // Errors in building, running or decoding are logged and turned into false rather
                // than rethrown.
                logger.logException(funcName, innerEx);
                return false;
            }
        }
        catch (Exception ex)
        {
            logger.logException(funcName, ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Member names are used through ToString as column names in the final power-restore result, so
    /// renaming one breaks the row lookup.
    /// </summary>
    private enum Columns_SchedPowerRstSearch
    {
        jobId,
        lhJobId
    }

    /// <summary>
    /// Only searchId is read here, again by name, from SchedInsertPowerRstSearchPath results.
    /// </summary>
    private enum Columns_SchedInsertPowerRstSearchPath
    {
        searchId,
        errorCode,
        errorString
    }
}
}

/*
 * Reads and writes document tags and submits compliance tagging jobs, resolving each stored
 * procedure name through GetSPToExecute and running it with doSelectCommand or executeXMLOnSP from
 * csBase. Tag lookups send a DM2ContentIndexing_GetTagsReq XML string to DM2GetTagList and return
 * a DataTable. Tagging jobs go through SchedCreateJobForComplinaceDirector in two calls:
 * SubmitTaggingJobOptions sends per-document tag operations built by getTagOptionsXML with
 * startJob 0 and gets back a complianceId and searchId through ref parameters.
 * SubmitTaggingJobToScheduler takes those two values as its inputs and sends them with startJob 1.
 * Many methods catch and log exceptions, so callers see a failure as an empty table, an empty
 * string, false or null rather than an exception.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    sealed class csTagging : csBase
    {
        /// <summary>
        /// Result columns by position: each member after the first takes the next integer, so jobId
        /// is 0, taskId 1, errorCode 2 and errorString 3.
        /// </summary>
        private enum Columns_SchedCreateJobForComplinaceDirector
        {
            jobId = 0,
            taskId,
            errorCode,
            errorString
        };
        /// <summary>
        /// Result columns by position in the same way: complianceId 0, errorCode 1, errorString 2,
        /// searchId 3.
        /// </summary>
        private enum Columns_SchedInsertComplianceJobOptions
        {
            complianceId = 0,
            errorCode,
            errorString,
            searchId
        };

        internal csTagging() { }

        /// <summary>
        /// Copies from v only the columns named in dmTagging.Columns, and only those whose value in
        /// v is not null, so other entries on this object keep whatever they held.
        /// </summary>
        internal csTagging(dbBase v)
        {
            foreach (string i in System.Enum.GetNames(typeof(dmTagging.Columns)))
            {
                if (v[i] != null) this[i] = v[i];
            }
        }

        internal object GetTagInfo(object getTagsReq, bool isMsgObject)
        {
            Hashtable htArgs;
            htArgs = new Hashtable();
            htArgs.Add("@i_userId", 0);
            if (isMsgObject == true)
            {
                return executeXMLOnSP("DM2ContentIndexingMsg", GetXmlAssembly(), "DM2GetTagList", getTagsReq, htArgs, false);
            }
            else
            {
                return executeXMLOnSP(getTagsReq, "DM2GetTagList", htArgs);
            }
        }

        /// <summary>
        /// Runs DM2GetTagList with a ready-made request XML string, which the two overloads below
        /// build. It returns an empty DataTable with no columns when the procedure name can't be
        /// resolved or the command throws, so an empty table can mean either no tags or a failure.
        /// </summary>
        internal DataTable GetTagInfo(string getTagsReq)
        {
            string funcName = "csTagging:GetTagInfo";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable returnTable = new DataTable();
            string spName = "";
            if (!GetSPToExecute("DM2GetTagList", "99999999999999999999", ref spName))
            {
                return returnTable;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_xmlText", getTagsReq);
                // If doSelectCommand throws, returnTable is not reassigned and the empty table
                // created above is returned after logging.
                returnTable = doSelectCommand(cmd);
            }
            catch (Exception e)
            {

                logger.Error(funcName, "Failed to execute the command [" + spName + "].");
                logger.Error(funcName, "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                logger.DebugLvl(funcName, 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                // The inner exception is logged separately because the outer message alone often
                // hides the database error.
                if (null != e.InnerException)
                {
                    logger.Error(funcName, "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    logger.DebugLvl(funcName, 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
            }
            return returnTable;
        }
		/// <summary>
		/// Builds a request for at most one tag and delegates to GetTagInfo(string). The attribute
		/// and enabled values go into the root element whether or not a GUID is given.
		/// </summary>
		internal DataTable GetTagInfo(string TagGUID, int attribute, EDMEnabledDisabledTag isEnabled)
		{
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            // A null GUID is treated as empty, which leaves out the tags element so the request
            // carries no tag filter.
            if (TagGUID == null) TagGUID = "";
            string reqString = "";
            // Example: attribute 2 gives the root element isTableOutput="1" attribute="2"
            // enabled="N", where N is the integer value of isEnabled; isTableOutput="1" is set on
            // every request this method builds.
            reqString = reqString + "<DM2ContentIndexing_GetTagsReq isTableOutput=\"1\" attribute=\"" + attribute.ToString() + "\" enabled=\"" + ((int)isEnabled).ToString() + "\" >";
            if (TagGUID.Length > 0)
			{
				// The GUID goes through Utilities.FormatXMLString before being placed inside the
				// id attribute.
				reqString = reqString + "<tags id=\"" + Utilities.FormatXMLString(TagGUID) +"\" />";
			}
			reqString += "</DM2ContentIndexing_GetTagsReq>";
			return GetTagInfo(reqString);
		}
		/// <summary>
		/// Same request shape as the single-GUID overload, but with one tags element per list
		/// entry, in list order. It then runs DM2GetTagList itself instead of delegating, with the
		/// same empty-table results on lookup failure or exception.
		/// </summary>
		internal DataTable GetTagInfo(ArrayList TagGUIDList, int attribute, EDMEnabledDisabledTag isEnabled)
		{
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable returnTable = new DataTable();
            string reqString = "";
            reqString = reqString + "<DM2ContentIndexing_GetTagsReq isTableOutput=\"1\" attribute=\"" + attribute.ToString() + "\" enabled=\"" + ((int)isEnabled).ToString() + "\" >";
			// A null or empty list produces a request with no tags elements at all, the same as
			// the empty-GUID case above.
			if (null != TagGUIDList)
			{
				for (int i = 0; i < TagGUIDList.Count; i++)
				{
					// Each entry is turned into a string with ToString, so the list may hold any
					// object type, but a null entry throws here, before the try block.
					reqString = reqString + "<tags id=\"" + Utilities.FormatXMLString(TagGUIDList[i].ToString()) + "\" />";
				}
			}
			reqString += "</DM2ContentIndexing_GetTagsReq>";
            string spName = "";
            if (!GetSPToExecute("DM2GetTagList", "99999999999999999999", ref spName))
            {
                return returnTable;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_xmlText", reqString);
                returnTable = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logger.Error("csTagging::GetTagInfo", "Failed to execute the command [" + spName + "].");
                logger.Error("csTagging::GetTagInfo", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                logger.DebugLvl("csTagging::GetTagInfo", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (null != e.InnerException)
                {
                    logger.Error("csTagging::GetTagInfo", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    logger.DebugLvl("csTagging::GetTagInfo", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
            }
            return returnTable;
        }

        /// <summary>
        /// Runs DM2PerformTagOperation with the given XML and returns the first cell of the first
        /// result row as a string. Callers must tell three outcomes apart by content: a message
        /// sentence when the procedure name can't be resolved, an empty string when no rows come
        /// back or an exception is caught, or the returned value.
        /// </summary>
        internal string SaveTag(string tagOperationXml)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string spName = "";
            string jobId = string.Empty;
            if (!GetSPToExecute("DM2PerformTagOperation", "99999999999999999999", ref spName))
            {
                return "Unexpected error while performing save tag operation.";
            }
            DataTable resultTbl = new DataTable();
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_localeId", 0);
                cmd.Parameters.AddWithValue("@i_xmlText", tagOperationXml);
                // userId and localeId are always sent as 0; only the XML varies between calls.
                resultTbl = doSelectCommand(cmd);
                if (resultTbl != null && resultTbl.Rows != null && resultTbl.Rows.Count > 0)
                {
                    jobId = resultTbl.Rows.Count > 0 ? resultTbl.Rows[0][0].ToString() : string.Empty;
                }
            }
            catch (Exception e)
            {
                // The exception is only logged at debug level 1 and not rethrown, so jobId stays
                // empty.
                logger.DebugLvl("csTagging::SaveTag", 1, "Unexpected error occurred: [{0}]", e.ToString());
            }
            return jobId;
        }

        /// <summary>
        /// Reads an error message from a CVGui_GenericResp XML document held in the first cell of
        /// the first row. It returns an empty string for a null or empty table, or for a root
        /// element with any other name.
        /// </summary>
        internal string getErrorString(DataTable genErrTable)
        {
            string strReturn = string.Empty;
            if (genErrTable != null && genErrTable.Rows != null && genErrTable.Rows.Count > 0)
            {
                string genericResp = genErrTable.Rows.Count > 0 ? genErrTable.Rows[0][0].ToString() : string.Empty;
                XmlDocument xdoc = new XmlDocument();
                // The cell must hold well-formed XML; LoadXml throws otherwise, and nothing in
                // this method catches it.
                xdoc.LoadXml(genericResp);
                if (xdoc != null && xdoc.DocumentElement.Name == "CVGui_GenericResp") {
                    // The root must carry an errorMessage attribute; indexing a missing attribute
                    // yields null and reading Value from it throws.
                    strReturn = xdoc.DocumentElement.Attributes["errorMessage"].Value;
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Passes the operation to DM2PerformTagDelete with locale and user ids of 0; exceptions
        /// from executeXMLOnSP are not caught here.
        /// </summary>
        internal object ModifyTag(object tagOperation)
        {
            Hashtable htArgs;
            htArgs = new Hashtable();
            htArgs.Add("@i_localeId", 0);
            htArgs.Add("@i_userId", 0);
            return executeXMLOnSP(tagOperation, "DM2PerformTagDelete", htArgs);
        }
        /// <summary>
        /// Starts a tagging job for an existing complianceId and searchId. It returns true only
        /// when the procedure returns a non-empty response whose errorCode is 0; empty results, a
        /// nonzero errorCode and exceptions all give false.
        /// </summary>
        internal bool SubmitTaggingJobToScheduler(int complianceId, ref int jobId, string UserGUID, int cloudId, int searchId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string errorString = "";
            string genericResp = string.Empty;
            string speName = "";
            
            if (!GetSPToExecute("SchedCreateJobForComplinaceDirector", "99999999999999999999", ref speName))
            {
                return false;
            }
            DataTable resultTbl = new DataTable();
            try
            {
                ComplianceDirector complianceDirector = new ComplianceDirector();
                // TAGGING_FROM_WEB, defined at the end of this class, is the fixed description on
                // every job submitted here.
                complianceDirector.description = csTagging.TAGGING_FROM_WEB;
                complianceDirector.complianceId = (uint)complianceId;
                complianceDirector.userId = UserGUID;
                // A cloudId of 0 or less is sent as 0.
                complianceDirector.cloudId = cloudId > 0 ? (uint)cloudId : 0;
                complianceDirector.compliancePolicyName = string.Empty;
                ComplianceSelection selection = new DM2ContentIndexingMsg.ComplianceSelection();
                selection.tag = true;
                complianceDirector.complianceSteps = selection;
                complianceDirector.searchId = (uint)searchId;
                ComplianceOptions options = new ComplianceOptions();
                // searchId is set both on the director and inside its options, so the request
                // carries it in two places.
                options.searchId = (uint)searchId;
                complianceDirector.options = options;
                // startJob 1 is what makes this call start the job, while getTagOptionsXML sends 0
                // to only register options.
                complianceDirector.startJob = 1;

                string xmlMsg = DM2WebLib.XMLHelper.encode(complianceDirector);
                logger.DebugLvl("csTagging::SubmitTaggingJobToScheduler", 5, "Submit Tagging Job: [{0}]", xmlMsg);
                SqlCommand cmd = new SqlCommand(speName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_sequenceNumber", string.Empty);
                // This procedure takes its XML as @xmlText, unlike the @i_xmlText parameter used
                // for DM2GetTagList.
                cmd.Parameters.AddWithValue("@xmlText", xmlMsg);
                resultTbl = doSelectCommand(cmd);
                if (resultTbl != null && resultTbl.Rows != null && resultTbl.Rows.Count > 0)
                {
                    genericResp = resultTbl.Rows.Count > 0 ? resultTbl.Rows[0][0].ToString() : string.Empty;
                    if (string.IsNullOrEmpty(genericResp))
                    {
                        logger.DebugLvl("csTagging::SubmitTaggingJobToScheduler", 1, "Could not submit complianceOptions for tagging.Response received: [{0}] ", string.Empty);
                        return false;
                    }
                    ComplianceDirectorResp responseObj = new ComplianceDirectorResp();
                    // ReadXml fills responseObj from the response XML; a response that doesn't
                    // match ComplianceDirectorResp throws into the catch below.
                    DM2WebLib.XMLHelper.ReadXml(genericResp, responseObj);

                    // jobId is written before errorCode is checked, so the caller's variable
                    // changes even when the method returns false.
                    jobId = (int)responseObj.jobId;
                    uint errorCode = responseObj.errorCode;
                    errorString = responseObj.errorString;

                    if (errorCode != 0)
                    {
                        logger.Error("csTagging::SubmitTaggingJobToScheduler", "Error: [{0}]", errorString);
                        logger.Error("csTagging::SubmitTaggingJobToScheduler", "Failed to submitted the Tagging Job.");
                        return false;
                    }
                    else
                    {
                        logger.DebugLvl("csTagging::SubmitTaggingJobToScheduler", 1, "Submitted Tagging Job successfully, got jobID[{0}]", jobId);
                        logger.DebugLvl("csTagging::SubmitTaggingJobToScheduler", 5, "response received: [{0}] ", responseObj.ToString());
                    }
                }
                else
                {
                    logger.Error("csTagging::SubmitTaggingJobToScheduler", "Failed to submit the Tagging Job.");
                    return false;
                }
            }
            catch (Exception e)
            {
                // The format places jobId at {0} and the stack trace at {1}; jobId still holds the
                // caller's value unless the response was already parsed.
                logger.Error("csTagging::SubmitTaggingJobToScheduler", "Exception received [{1}], got jobID[{0}]", jobId, e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers tag operations for the rows in itemsToTag without starting a job. On success
        /// it writes the complianceId and searchId returned by the procedure back into the ref
        /// parameters, and these are the values SubmitTaggingJobToScheduler takes.
        /// </summary>
        internal bool SubmitTaggingJobOptions(ref int complianceId, DataTable itemsToTag, ref int searchId, string userGUID, int cloudId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            
            string errorString = "";
            string genericResp = string.Empty;
            string speName = "";

            if (!GetSPToExecute("SchedCreateJobForComplinaceDirector", "99999999999999999999", ref speName))
            {
                return false;
            }
            try
            {
                DataTable resultTbl = new DataTable();
                // The incoming complianceId goes into the request as is; the value returned by the
                // procedure then replaces it.
                string xmlMsg = getTagOptionsXML(complianceId, itemsToTag, userGUID, cloudId);
                logger.DebugLvl("csTagging::SubmitTaggingJobOptions", 5, "Submitting tagging job options to dornenia [{0}]", string.Empty);
                SqlCommand cmd = new SqlCommand(speName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", 0);
                cmd.Parameters.AddWithValue("@i_sequenceNumber", string.Empty);
                cmd.Parameters.AddWithValue("@xmlText", xmlMsg);
                resultTbl = doSelectCommand(cmd);
                if (resultTbl != null && resultTbl.Rows != null && resultTbl.Rows.Count > 0)
                {
                    genericResp = resultTbl.Rows.Count > 0 ? resultTbl.Rows[0][0].ToString() : string.Empty;
                    if (string.IsNullOrEmpty(genericResp))
                    {
                        logger.DebugLvl("csTagging::SubmitTaggingJobOptions", 1, "Could not submit complianceOptions for tagging.Response received: [{0}] ", string.Empty);
                        return false;
                    }
                    ComplianceDirectorResp responseObj = new ComplianceDirectorResp();
                    DM2WebLib.XMLHelper.ReadXml(genericResp, responseObj);
                    // complianceId and searchId are overwritten from the response before errorCode
                    // is checked, so they change even on the false path.
                    complianceId = (int)responseObj.complianceId;
                    uint errorCode = responseObj.errorCode;
                    errorString = responseObj.errorString;
                    searchId = (int)responseObj.searchId;
                    if (errorCode != 0)
                    {
                        logger.Error("csTagging::SubmitTaggingJobOptions", "Error: [{0}]", errorString);
                        logger.Error("csTagging::SubmitTaggingJobOptions", "Failed to submitted Tag options, complianceId [{0}]", complianceId);
                        logger.DebugLvl("csTagging::SubmitTaggingJobOptions", 5, "Response received [{0}]", genericResp);
                        return false;
                    }                    
                    logger.DebugLvl("csTagging::SubmitTaggingJobOptions", 1, "Tag options submitted successfully, complianceId [{0}]", complianceId);
                    logger.DebugLvl("csTagging::SubmitTaggingJobOptions", 5, "Response Received[{0}]", genericResp);
                }
                else
                {
                    logger.Error("csTagging::SubmitTaggingJobOptions", "Failed to submitted Tag options, complianceId [{0}]", complianceId);
                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("csTagging::SubmitTaggingJobOptions", "Failed to submitted Tag options, complianceId [{0}], error: [{1}], call stack:[{2}]", complianceId, e.Message, e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns the rows of itemsToTag into a ComplianceDirector XML message with one TagItem per
        /// run of consecutive rows sharing a ResultSetID, each holding one TagOperation per row. It
        /// needs rows grouped by ResultSetID, because a value that reappears after a different one
        /// starts a new TagItem.
        /// </summary>
        internal string getTagOptionsXML(int complianceId, DataTable itemsToTag, string userGUID, int cloudId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DM2ContentIndexingMsg.ComplianceDirector complianceDirector = new DM2ContentIndexingMsg.ComplianceDirector();
            // For a null or empty table, none of the fields below are set and an empty
            // ComplianceDirector is encoded.
            if (itemsToTag != null && itemsToTag.Rows != null && itemsToTag.Rows.Count > 0)
            {
                ComplianceOptions options = new ComplianceOptions();
                String prevFileId = "";
                String curFileId = "";
                TagItem tagItem = null;
                TagOperation tagOperation = null;
                options.webUITags = new List<TagItem>();
                for (int i = 0; i < itemsToTag.Rows.Count; i++)
                {
                    tagOperation = new TagOperation();
                    curFileId = Convert.ToString(itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.ResultSetID.ToString()]);
                    // Example: ResultSetID values A, A, B give a first TagItem from row 0 with two
                    // operations (rows 0 and 1) and a second TagItem from row 2 with one
                    // operation.
                    if (!prevFileId.Equals(curFileId))
                    {
                        // prevFileId is empty only before the first row, so no null tagItem is
                        // added; each finished item is added only when the next group begins.
                        if (prevFileId.Length != 0)
                        {
                            options.webUITags.Add(tagItem);
                        }
                        tagItem = new DM2ContentIndexingMsg.TagItem();
                        tagItem.TagInfo = new List<TagOperation>();
                        tagItem.archiveFileId = Convert.ToInt32(itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.aFileId.ToString()]);
                        // The cast unboxes directly, so the aFileOffset column must hold a long;
                        // any other stored type throws InvalidCastException, unlike the Convert
                        // calls around it.
                        tagItem.archiveFileOffset = (long)itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.aFileOffset.ToString()];
                        tagItem.ccId = Convert.ToInt32(itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.CommcellNumber.ToString()]);
                        tagItem.type = DM2ContentIndexingMsg.TaggingType.EDiscovery;
                        tagItem.documentId = Convert.ToString(itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.documentID.ToString()]);
                        prevFileId = curFileId;
                    }
                    // Operation type and tag id are read from every row, while file id, offset,
                    // CommCell number and document id come only from the first row of each group.
                    tagOperation.operationType = Utilities.GetOperationTypeEnum(itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.TagOperation.ToString()]);
                    tagOperation.tagId = Convert.ToString(itemsToTag.Rows[i][dmTagging.Columns_GetItemsToSyncWithCIServer.TagID.ToString()]);
                    tagItem.TagInfo.Add(tagOperation);
                }
                // The last group is never closed inside the loop, so it is added here.
                options.webUITags.Add(tagItem);
                complianceDirector.options = options;
                // startJob 0 only stores the options; SubmitTaggingJobToScheduler later sends
                // startJob 1.
                complianceDirector.startJob = 0;
                complianceDirector.userId = userGUID;
                complianceDirector.cloudId = cloudId > 0 ? (uint)cloudId : 0;
                complianceDirector.complianceId = (uint)complianceId;
                ComplianceSelection selection = new DM2ContentIndexingMsg.ComplianceSelection();
                selection.tag = true;
                complianceDirector.complianceSteps = selection;
                logger.DebugLvl("csTagging::getTagOptionsXML", 2, "Number of Items submitted for tagging: [{0}]", options.webUITags.Count);
            }
            return DM2WebLib.XMLHelper.encode(complianceDirector);
        }
        /// <summary>
        /// Returns true only when IsValidTaggingLicense returns at least one row whose retVal is
        /// nonzero. A failed name lookup, an exception, no rows, a DBNull retVal or 0 all give
        /// false.
        /// </summary>
        internal bool IsTaggingLicenseValid()
        {
           EvDebugDM2Wrapper logger = LogUtil.getLogger();
           bool IsValid = false;
           int result = 0;
           DataTable dtValidateLicense = new DataTable();
           string spName = "";
           if (!GetSPToExecute("IsValidTaggingLicense", "99999999999999999999", ref spName))
           {
               return false;
           }
           try
           {
               // The procedure runs with no parameters as a text command built by prefixing "exec
               // ".
               dtValidateLicense = doSafeSelect("exec " + spName);
           }
           catch (System.Exception e)
           {
                logger.Error("csTagging::IsTaggingLicenseValid", "Failed to execute the command [" + spName + "].");
                logger.Error("csTagging::IsTaggingLicenseValid", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                logger.DebugLvl("csTagging::IsTaggingLicenseValid", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (null != e.InnerException)
                {
                    logger.Error("csTagging::IsTaggingLicenseValid", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    logger.DebugLvl("csTagging::IsTaggingLicenseValid", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
               return false;
           }
           if (dtValidateLicense != null && dtValidateLicense.Rows != null && dtValidateLicense.Rows.Count > 0)
           {
               // A DBNull retVal is skipped, so result stays 0 and the license counts as invalid;
               // for example, retVal 1 gives true.
               if (!dtValidateLicense.Rows[0][dmTagging.IsTaggingLicenseValid_Columns.retVal.ToString()].Equals(System.DBNull.Value))
               {
                   result = Convert.ToInt32(dtValidateLicense.Rows[0][dmTagging.IsTaggingLicenseValid_Columns.retVal.ToString()]);
               }
               if(result == 0)
               {
                   IsValid = false;
               }
               else
               {
                   IsValid = true;
               }
               dtValidateLicense = null;
           }
           else
           {
               IsValid = false;
           }
           if(IsValid == false)
           {
                logger.DebugLvl("csTagging::IsTaggingLicenseValid", 5, "Tagging Licence Validation failed.");
           }
           return IsValid;
        }

        /// <summary>
        /// Always returns a new empty list without touching the database, and logs at level 4 that
        /// the call was skipped.
        /// </summary>
        internal List<string> GetBlacklistedTagList()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            List<string> blacklistedTagsList = new List<string>();

            logger.DebugLvl("csTagging::GetBlacklistedTagList", 4, "Database call has been skipped because this feature is obsolete");
            return blacklistedTagsList;
        }

        /// <summary>
        /// Compares the caller's last known tag count with the current row count of DM2DocTags and
        /// writes the current count back through tagCount. Example: passing 10 while the table
        /// holds 12 sets tagCount to 12 and returns false, and a later call passing 12 returns true
        /// if nothing changed.
        /// </summary>
        internal Boolean IsTagsCacheValid(ref int tagCount)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            Boolean IsTagsCacheValid = false;
            logger.DebugLvl("csTagging::IsTagsCacheValid", 5, "Request received with inputs: [{0}]", tagCount);
            try
            {
                int prevTagCount = tagCount;
                // NOLOCK lets the count read uncommitted rows, so it may differ briefly from the
                // committed count.
                SqlCommand sqlCmd = new SqlCommand("SELECT COUNT(*) FROM DM2DocTags WITH(NOLOCK)");
                sqlCmd.CommandType = CommandType.Text;
                DataTable result_table = csBase.doSelectCommand(sqlCmd);
                if (null != result_table && result_table.Rows.Count > 0)
                {
                    // If no row comes back, tagCount keeps the caller's value and the method
                    // returns true.
                    tagCount = Convert.ToInt32(result_table.Rows[0][0]);
                }
                IsTagsCacheValid = (tagCount == prevTagCount);
            }
            catch (Exception ex)
            { 
                // On an exception the method returns false and tagCount is left unchanged, so a
                // caller sees the cache as stale.
                logger.logException("csTagging::IsTagsCacheValid", ex);
            }
            return IsTagsCacheValid;
        }
        /// <summary>
        /// Loads one tag, matched by its TagID, and returns it as a
        /// DM2ContentIndexingDataContract.Tag, or null when the query returns no XML. Exceptions
        /// from the query or the parsing are not caught here.
        /// </summary>
        internal DM2ContentIndexingDataContract.Tag getTagInformation(string tagID)
        {
            DM2ContentIndexingDataContract.Tag returnTagInformation = null;            
            // FOR XML PATH shapes each matching row as a DM2ContentIndexing_Tag element with the
            // aliased columns as attributes, @tagOwnerType fixed to 1, and a nested attribute
            // element carrying val for each row of DM2DocTags with the same TagID.
            SqlCommand sqlCmd = new SqlCommand(@"SELECT T.id '@tagId', T.TagID '@id', T.TagValue '@name', T.TagDesc '@description', 1 '@tagOwnerType', T.Attribute '@flags',
		        (SELECT TE.Attribute '@val' from DM2DocTags te WITH(NOLOCK) WHERE te.TagID = t.TagID FOR XML PATH('attribute'), TYPE)
			FROM DM2DocTags T WITH(NOLOCK)
			WHERE t.TagID = @tagid
            FOR XML PATH('DM2ContentIndexing_Tag'),TYPE");
            sqlCmd.Parameters.AddWithValue("@tagid", tagID);
            string tagResp = readXMLFromCommand(sqlCmd);
            if (!string.IsNullOrEmpty(tagResp))
            {
                returnTagInformation = new DM2ContentIndexingDataContract.Tag();
                // ReadXml's return value is cast back to Tag, so the object passed in and the one
                // returned are both treated as the result.
                returnTagInformation = (DM2ContentIndexingDataContract.Tag)XMLHelper.ReadXml(tagResp, returnTagInformation);
            }
            return returnTagInformation;
        }
        /// <summary>
        /// Runs DM2ValidateTags by its literal name, without GetSPToExecute, passing both lists as
        /// comma-separated strings; no exception handling, so failures reach the caller.
        /// </summary>
        internal DataTable validateTagInformation(int userId, string tagIdCommaSepList, string tagGuidCommaSepList)
        {
            SqlCommand cmd = new SqlCommand("DM2ValidateTags");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_UserId", userId);
            cmd.Parameters.AddWithValue("@i_TagIds", tagIdCommaSepList);
            cmd.Parameters.AddWithValue("@i_TagGuids", tagGuidCommaSepList);
            return doSelectCommand(cmd);            
        }

        /// <summary>
        /// Returns every column of DM2DocTagsValues for one container GUID. Unlike the GetTagInfo
        /// methods, it returns null rather than an empty table when the query throws.
        /// </summary>
        public DataTable getExchangeRetentionTagsInfo(string containerGUID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable resultTbl = null;
            SqlCommand cmd = new SqlCommand("select *from DM2DocTagsValues where containerGuid = @containerGUID");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@containerGUID", containerGUID);
            try
            {
                resultTbl = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logger.logException("csTagging::getExchangeRetentionTagsInfo", e);
            }           
            return resultTbl;

        }
        /// <summary>
        /// Joins tags with their values for the two container GUIDs held in the constants below and
        /// returns TagID, TagName, TagDesc and TagValue per row, or null when the query throws.
        /// </summary>
        public DataTable getAllExchangeRetentionTagsDetails()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable resultTbl = null;
            // The join is an inner join, so tags in these containers that have no row in
            // DM2DocTagsValues are left out.
            SqlCommand cmd = new SqlCommand("select T.TagID as TagID, T.TagValue as TagName, T.TagDesc, V.TagValue as TagValue from DM2DocTags T (NOLOCK) INNER JOIN DM2DocTagsValues V (NOLOCK) on T.TagID = V.TagID where T.containerGuid IN(@containerGUID1,@containerGUID2)");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@containerGUID1", exchContainerGUID);
            cmd.Parameters.AddWithValue("@containerGUID2", aIPContainerGUID);
            try
            {
                resultTbl = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logger.logException("csTagging::getAllExchangeRetentionTagsDetails", e);
            }
            return resultTbl;

        }
        /// <summary>
        /// Constants
        /// </summary>
        private const string exchContainerGUID = "26A29909-9168-405C-B989-92A8EE243D35";
        private const string aIPContainerGUID = "26A29909-9168-405C-B989-92A8EE243D35";
        /// <summary>
        /// Used as the job description in SubmitTaggingJobToScheduler.
        /// </summary>
        internal const string TAGGING_FROM_WEB = "Tagging from Web";
    }
}

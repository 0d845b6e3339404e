using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Call-based class for legal hold (compliance policy) operations in the CommServe database:
    /// create, update, look up, prune and restore holds, their backup sets, storage policies and
    /// rights, and the legal hold licence. Column and parameter names follow dmLegalHold's column
    /// enums, with an "@i_" prefix for inputs. Failures are logged and turned into the value the
    /// facade checks: false, an empty table, an empty string or 0.
    /// </summary>
    internal sealed class csLegalHold : csBase
    {
        internal csLegalHold() { }

        /// <summary>
        /// Copies only the columns named in dmLegalHold.Columns that hold a non-null value in the
        /// source, so Insert sees the policy GUID, attribute and times the facade set.
        /// </summary>
        internal csLegalHold(dbBase v)
        {
            foreach (string i in Enum.GetNames(typeof(dmLegalHold.Columns)))
            {
                if (v[i] != null) this[i] = v[i];
            }
        }

        /// <summary>
        /// Creates the hold. When backupSetId is not positive, an on-demand backup set is first
        /// created for the storage policy on the destination client (AppCreateOnDemandBackupSet)
        /// and its id is written back to backupSetId. The hold row is then added with
        /// DM2AddLegalHold under this object's CompPolicyID. An open conn runs both commands on
        /// that connection; a null conn lets each command open its own.
        /// </summary>
        internal bool Insert(string LHName, string LHDesc, DateTime retainDate, int storagePolicyId, int dstClientId,
            string UserGUID, string mailIds, int flags, ref int backupSetId, DbConnection conn)
        {
            const string funcName = "csLegalHold::Insert";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (LHName == null) LHName = "";
            if (LHDesc == null) LHDesc = "";
            if (UserGUID == null) UserGUID = "";
            if (mailIds == null) mailIds = "";

            string compPolicyId = Convert.ToString(this[dmLegalHold.Columns.CompPolicyID.ToString()]);
            logger.DebugLvl(funcName, 5, "Received Parameters: CompPolicyID[{0}], LHName[{1}], retainDate[{2}], storagePolicyId[{3}], dstClientId[{4}], UserGUID[{5}], flags[{6}], backupSetId[{7}]",
                compPolicyId, LHName, retainDate, storagePolicyId, dstClientId, UserGUID, flags, backupSetId);

            // The policy id must come from the caller's object; without it the hold could not be
            // found again, so nothing is sent.
            if (string.IsNullOrEmpty(compPolicyId))
            {
                logger.Error(funcName, "No legal hold id (CompPolicyID) is set; legal hold [{0}] is not created.", LHName);
                return false;
            }

            string spName = "";
            try
            {
                if (backupSetId <= 0)
                {
                    if (!GetSPToExecute("AppCreateOnDemandBackupSet", dmConstants.CV_SP_REVISION_AppCreateOnDemandBackupSet, ref spName))
                    {
                        return false;
                    }
                    SqlCommand bkpCmd = new SqlCommand(spName);
                    bkpCmd.CommandType = CommandType.StoredProcedure;
                    bkpCmd.Connection = conn as SqlConnection;
                    bkpCmd.Parameters.AddWithValue("@i_storagePolicyId", storagePolicyId);
                    bkpCmd.Parameters.AddWithValue("@i_clientId", dstClientId);
                    bkpCmd.Parameters.AddWithValue("@i_backupSetName", LHName);
                    DataTable dtBkp = doSelectCommand(bkpCmd);

                    int newBackupSetId = 0;
                    string errorString = string.Empty;
                    if (dtBkp != null && dtBkp.Rows.Count > 0)
                    {
                        newBackupSetId = CellInt(dtBkp.Rows[0], dmLegalHold.CreateOnDemandBackupSet_Columns.backupSetId.ToString());
                        errorString = CellString(dtBkp.Rows[0], dmLegalHold.CreateOnDemandBackupSet_Columns.errorString.ToString());
                    }
                    if (newBackupSetId <= 0)
                    {
                        logger.Error(funcName, "Failed to create the backup set for legal hold [{0}]. Error [{1}]", LHName, errorString);
                        return false;
                    }
                    backupSetId = newBackupSetId;
                }

                if (!GetSPToExecute("DM2AddLegalHold", dmConstants.CV_SP_REVISION_DM2AddLegalHold, ref spName))
                {
                    return false;
                }
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyID.ToString(), compPolicyId);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyName.ToString(), LHName);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyDesc.ToString(), LHDesc);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.RetainUntil.ToString(), retainDate);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.BackupsetId.ToString(), backupSetId);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.Attribute.ToString(), this[dmLegalHold.Columns.Attribute.ToString()] ?? 0);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.UserGUID.ToString(), UserGUID);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CreateTime.ToString(), this[dmLegalHold.Columns.CreateTime.ToString()] ?? DateTime.UtcNow);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.ModifiedTime.ToString(), this[dmLegalHold.Columns.ModifiedTime.ToString()] ?? DateTime.UtcNow);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.emailIds.ToString(), mailIds);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.flags.ToString(), flags);
                return doCommand(cmd, conn);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Updates the hold found by name and owner through DM2UpdateLegalHold; the modified time
        /// is set to now (UTC). Returns false when the command fails.
        /// </summary>
        internal bool UpdateLegalHold(string LegalHoldName, string LegalHoldDesc, DateTime RetainUntil, int Attribute,
            string userGUID, string emailIds, int flags)
        {
            const string funcName = "csLegalHold::UpdateLegalHold";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (LegalHoldName == null) LegalHoldName = "";
            if (LegalHoldDesc == null) LegalHoldDesc = "";
            if (userGUID == null) userGUID = "";
            if (emailIds == null) emailIds = "";
            logger.DebugLvl(funcName, 5, "Received Parameters: LegalHoldName[{0}], RetainUntil[{1}], Attribute[{2}], userGUID[{3}], flags[{4}]",
                LegalHoldName, RetainUntil, Attribute, userGUID, flags);

            string spName = "";
            if (!GetSPToExecute("DM2UpdateLegalHold", dmConstants.CV_SP_REVISION_DM2UpdateLegalHold, ref spName))
            {
                return false;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyName.ToString(), LegalHoldName);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyDesc.ToString(), LegalHoldDesc);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.RetainUntil.ToString(), RetainUntil);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.Attribute.ToString(), Attribute);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.UserGUID.ToString(), userGUID);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.ModifiedTime.ToString(), DateTime.UtcNow);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.emailIds.ToString(), emailIds);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.flags.ToString(), flags);
                return doCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Reads holds through DM2GetLegalHold. Each filter left null or empty is sent as an empty
        /// string and does not narrow the result; attributes 0 matches every hold. The rows carry
        /// the dmLegalHold.Columns names. Returns an empty table on failure.
        /// </summary>
        internal DataTable Select(string CompPolicyID, string LegalHoldName, string userGUID, int attributes)
        {
            const string funcName = "csLegalHold::Select";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            if (CompPolicyID == null) CompPolicyID = "";
            if (LegalHoldName == null) LegalHoldName = "";
            if (userGUID == null) userGUID = "";
            logger.DebugLvl(funcName, 5, "Received Parameters: CompPolicyID[{0}], LegalHoldName[{1}], userGUID[{2}], attributes[{3}]",
                CompPolicyID, LegalHoldName, userGUID, attributes);

            string spName = "";
            if (!GetSPToExecute("DM2GetLegalHold", dmConstants.CV_SP_REVISION_DM2GetLegalHold, ref spName))
            {
                return dt;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyID.ToString(), CompPolicyID);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyName.ToString(), LegalHoldName);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.UserGUID.ToString(), userGUID);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.Attribute.ToString(), attributes);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return dt ?? new DataTable();
        }

        /// <summary>
        /// Removes the hold found by name and owner through DM2PruneLegalHold, which answers with
        /// one row of errorCode, errorString and the removed hold's CompPolicyID. On success
        /// compPolicyId receives that id; on failure errStr receives the reason.
        /// </summary>
        internal bool deleteLegalhold(string LegalHoldName, string userGUID, string userName, ref string errStr, ref string compPolicyId)
        {
            const string funcName = "csLegalHold::deleteLegalhold";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (LegalHoldName == null) LegalHoldName = "";
            if (userGUID == null) userGUID = "";
            if (userName == null) userName = "";
            logger.DebugLvl(funcName, 5, "Received Parameters: LegalHoldName[{0}], userGUID[{1}], userName[{2}]", LegalHoldName, userGUID, userName);

            string spName = "";
            if (!GetSPToExecute("DM2PruneLegalHold", dmConstants.CV_SP_REVISION_DM2PruneLegalHold, ref spName))
            {
                errStr = "Failed to delete legal hold.";
                return false;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyName.ToString(), LegalHoldName);
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.UserGUID.ToString(), userGUID);
                cmd.Parameters.AddWithValue("@i_userName", userName);
                DataTable dt = doSelectCommand(cmd);
                if (dt == null || dt.Rows.Count == 0)
                {
                    errStr = string.Format("Failed to delete legal hold [{0}]: no response from the database.", LegalHoldName);
                    return false;
                }

                DataRow row = dt.Rows[0];
                int errorCode = CellInt(row, dmLegalHold.deleteBackupSet_Columns.errorCode.ToString());
                if (errorCode != 0)
                {
                    errStr = CellString(row, dmLegalHold.deleteBackupSet_Columns.errorString.ToString());
                    logger.Error(funcName, "Failed to delete legal hold [{0}]. Error code [{1}], error [{2}]", LegalHoldName, errorCode, errStr);
                    return false;
                }
                compPolicyId = CellString(row, dmLegalHold.Columns.CompPolicyID.ToString());
                return true;
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
                errStr = string.Format("Failed to delete legal hold [{0}].", LegalHoldName);
            }
            return false;
        }

        /// <summary>
        /// Starts an index-free restore of the hold's backup set to the destination client through
        /// SchedLHIndexFreeRestore and returns the job id in LHRestJobId. A backup set id that is
        /// not a number, or no positive job id back, gives false.
        /// </summary>
        internal bool RestoreLegalHold(string backupSetId, string ContainerID, int destClientId, string UserGuid, ref int LHRestJobId)
        {
            const string funcName = "csLegalHold::RestoreLegalHold";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (ContainerID == null) ContainerID = "";
            if (UserGuid == null) UserGuid = "";
            logger.DebugLvl(funcName, 5, "Received Parameters: backupSetId[{0}], ContainerID[{1}], destClientId[{2}], UserGuid[{3}]",
                backupSetId, ContainerID, destClientId, UserGuid);

            int nBackupSetId;
            if (!int.TryParse(backupSetId, out nBackupSetId))
            {
                logger.Error(funcName, "Invalid backup set id [{0}].", backupSetId);
                return false;
            }

            string spName = "";
            if (!GetSPToExecute("SchedLHIndexFreeRestore", dmConstants.CV_SP_REVISION_SchedLHIndexFreeRestore, ref spName))
            {
                return false;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_backupSetId", nBackupSetId);
                cmd.Parameters.AddWithValue("@i_containerId", ContainerID);
                cmd.Parameters.AddWithValue("@i_destClientId", destClientId);
                cmd.Parameters.AddWithValue("@i_userGuid", UserGuid);
                DataTable dt = doSelectCommand(cmd);
                int jobId = (dt != null && dt.Rows.Count > 0) ? CellInt(dt.Rows[0], dmLegalHold.RestoreLegalHold_Columns.JobId.ToString()) : 0;
                if (jobId <= 0)
                {
                    logger.Error(funcName, "No restore job was started for backup set [{0}].", backupSetId);
                    return false;
                }
                LHRestJobId = jobId;
                return true;
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return false;
        }

        /// <summary>
        /// Gets the user groups and storage policy details (GetLegalHoldDetails_Columns) of a hold's
        /// backup set through SchedLHGetUGroupsFromBackupSet. Returns an empty table on failure.
        /// </summary>
        internal DataTable getLegalHoldDetails(int backupSetId)
        {
            const string funcName = "csLegalHold::getLegalHoldDetails";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            logger.DebugLvl(funcName, 5, "Received Parameters: backupSetId[{0}]", backupSetId);

            string spName = "";
            if (!GetSPToExecute("SchedLHGetUGroupsFromBackupSet", dmConstants.CV_SP_REVISION_SchedLHGetUGroupsFromBackupSet, ref spName))
            {
                return dt;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_backupSetId", backupSetId);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return dt ?? new DataTable();
        }

        /// <summary>
        /// Deletes the backup set of a hold through AppDeleteBackupSet, which answers with one row
        /// of errorCode and errorString. A non-zero code or a failed call gives false with errStr
        /// set.
        /// </summary>
        internal bool deleteBackupSet(int backupSetId, string userName, ref string errStr)
        {
            const string funcName = "csLegalHold::deleteBackupSet";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            if (userName == null) userName = "";
            logger.DebugLvl(funcName, 5, "Received Parameters: backupSetId[{0}], userName[{1}]", backupSetId, userName);

            string spName = "";
            if (!GetSPToExecute("AppDeleteBackupSet", dmConstants.CV_SP_REVISION_AppDeleteBackupSet, ref spName))
            {
                errStr = "Failed to delete backup set.";
                return false;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_backupSetId", backupSetId);
                cmd.Parameters.AddWithValue("@i_userName", userName);
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    int errorCode = CellInt(dt.Rows[0], dmLegalHold.deleteBackupSet_Columns.errorCode.ToString());
                    if (errorCode != 0)
                    {
                        errStr = CellString(dt.Rows[0], dmLegalHold.deleteBackupSet_Columns.errorString.ToString());
                        logger.Error(funcName, "Failed to delete backup set [{0}]. Error code [{1}], error [{2}]", backupSetId, errorCode, errStr);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
                errStr = string.Format("Failed to delete backup set [{0}].", backupSetId);
            }
            return false;
        }

        /// <summary>
        /// Storage policies the user may put a hold on, through SchedLHGetStoragePolicyList
        /// (GetLegalHoldStoragePolicy_Columns). Returns an empty table on failure.
        /// </summary>
        internal DataTable GetLegalHoldStoragePolicy(string userName)
        {
            return SelectWithXml("csLegalHold::GetLegalHoldStoragePolicy", "SchedLHGetStoragePolicyList", dmConstants.CV_SP_REVISION_SchedLHGetStoragePolicyList,
                BuildRequestXml("CVGui_GetStoragePolicyListReq", userName, null, null, null, null));
        }

        /// <summary>
        /// Same as the overload above, but rights are also matched through the domain and the
        /// user's groups.
        /// </summary>
        internal DataTable GetLegalHoldStoragePolicy(string userName, string domainName, ArrayList groupList)
        {
            return SelectWithXml("csLegalHold::GetLegalHoldStoragePolicy", "SchedLHGetStoragePolicyList", dmConstants.CV_SP_REVISION_SchedLHGetStoragePolicyList,
                BuildRequestXml("CVGui_GetStoragePolicyListReq", userName, domainName ?? "", groupList, null, null));
        }

        /// <summary>
        /// Holds visible to the user on the given web server client, through
        /// SchedLHGetLegalHoldFromBackuSet (GetLegalHoldList_Columns). Returns an empty table on
        /// failure.
        /// </summary>
        internal DataTable GetLegalHoldList(string userName, int dstClientId)
        {
            return SelectWithXml("csLegalHold::GetLegalHoldList", "SchedLHGetLegalHoldFromBackuSet", dmConstants.CV_SP_REVISION_SchedLHGetLegalHoldFromBackuSet,
                BuildRequestXml("CVGui_GetLegalHoldFromBackuSetReq", userName, null, null, dstClientId, null));
        }

        internal DataTable GetLegalHoldList(string userName, string domainName, ArrayList groupList, int dstClientId)
        {
            return SelectWithXml("csLegalHold::GetLegalHoldList", "SchedLHGetLegalHoldFromBackuSet", dmConstants.CV_SP_REVISION_SchedLHGetLegalHoldFromBackuSet,
                BuildRequestXml("CVGui_GetLegalHoldFromBackuSetReq", userName, domainName ?? "", groupList, dstClientId, null));
        }

        /// <summary>
        /// Passes the request message to DM2GetLegalHoldList and returns its decoded response, or
        /// null when the call fails.
        /// </summary>
        internal object GetLegalHoldList(object getLHReq)
        {
            return this.executeXMLOnSP(getLHReq, "DM2GetLegalHoldList");
        }

        /// <summary>
        /// Rows come back only when the user has admin rights on the backup set, through
        /// SchedLHGetAdminLegalHoldFromBackuSet. Returns an empty table on failure.
        /// </summary>
        internal DataTable checkAdminCapability(int backupSetId, string userName, int dstClientId)
        {
            return SelectWithXml("csLegalHold::checkAdminCapability", "SchedLHGetAdminLegalHoldFromBackuSet", dmConstants.CV_SP_REVISION_SchedLHGetAdminLegalHoldFromBackuSet,
                BuildRequestXml("CVGui_GetLegalHoldFromBackuSetReq", userName, null, null, dstClientId, backupSetId));
        }

        internal DataTable checkAdminCapability(int backupSetId, string userName, string domainName, ArrayList groupList, int dstClientId)
        {
            return SelectWithXml("csLegalHold::checkAdminCapability", "SchedLHGetAdminLegalHoldFromBackuSet", dmConstants.CV_SP_REVISION_SchedLHGetAdminLegalHoldFromBackuSet,
                BuildRequestXml("CVGui_GetLegalHoldFromBackuSetReq", userName, domainName ?? "", groupList, dstClientId, backupSetId));
        }

        /// <summary>
        /// Asks IsValidLegalHoldLicense; only a non-null, non-zero retVal counts as licensed. Any
        /// failure gives false.
        /// </summary>
        internal bool IsLegalHoldLicenseValid()
        {
            const string funcName = "csLegalHold::IsLegalHoldLicenseValid";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            bool isValid = false;
            DataTable dtValidateLicense = null;
            string spName = "";
            if (!GetSPToExecute("IsValidLegalHoldLicense", dmConstants.CV_SP_REVISION_IsValidLegalHoldLicense, ref spName))
            {
                return false;
            }
            try
            {
                dtValidateLicense = doSafeSelect("exec " + spName);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
                return false;
            }
            if (dtValidateLicense != null && dtValidateLicense.Rows.Count > 0)
            {
                isValid = CellInt(dtValidateLicense.Rows[0], dmLegalHold.IsLegalHoldLicenseValid_Columns.retVal.ToString()) != 0;
            }
            if (!isValid)
            {
                logger.DebugLvl(funcName, 5, "Legal Hold Licence Validation failed.");
            }
            return isValid;
        }

        /// <summary>
        /// The states XML from DM2GetStateXML, or an empty string on failure.
        /// </summary>
        internal string getStatesXML()
        {
            return SelectXmlText("csLegalHold::getStatesXML", "DM2GetStateXML", dmConstants.CV_SP_REVISION_DM2GetStateXML);
        }

        /// <summary>
        /// The tags XML from DM2GetTagsXML, or an empty string on failure.
        /// </summary>
        internal string getTagsXML()
        {
            return SelectXmlText("csLegalHold::getTagsXML", "DM2GetTagsXML", dmConstants.CV_SP_REVISION_DM2GetTagsXML);
        }

        /// <summary>
        /// Migration: fills in the owner id of every legacy hold from its owner's user GUID
        /// (DM2SetLegalHoldOwnerIdByUserGuid). Exceptions reach the caller, which logs them.
        /// </summary>
        internal bool setOwnerIdByUserGuid()
        {
            SqlCommand cmd = new SqlCommand("DM2SetLegalHoldOwnerIdByUserGuid");
            cmd.CommandType = CommandType.StoredProcedure;
            return doCommand(cmd);
        }

        /// <summary>
        /// Migration: gives each hold's owner the permissions on it that legacy holds lacked, so
        /// they can share it (sec_enableLegacyLegalHoldsSharing). Exceptions reach the caller,
        /// which logs them.
        /// </summary>
        internal bool ensureOwnerPermissionsOnLegalHolds()
        {
            SqlCommand cmd = new SqlCommand("sec_enableLegacyLegalHoldsSharing");
            cmd.CommandType = CommandType.StoredProcedure;
            return doCommand(cmd);
        }

        /// <summary>
        /// Jobs still running for the hold, through JMGetRunningJobsForLegalHold. Returns an empty
        /// table on failure.
        /// </summary>
        internal DataTable GetRunningJobsForLegalhold(string compPolicyid)
        {
            const string funcName = "csLegalHold::GetRunningJobsForLegalhold";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            if (compPolicyid == null) compPolicyid = "";
            logger.DebugLvl(funcName, 5, "Received Parameters: compPolicyid[{0}]", compPolicyid);
            string spName = "JMGetRunningJobsForLegalHold";
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmLegalHold.Columns.CompPolicyID.ToString(), compPolicyid);
                dt = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return dt ?? new DataTable();
        }

        /// <summary>
        /// Number of holds, counted from the unfiltered DM2GetLegalHold result; 0 when the lookup
        /// fails, as Select then gives an empty table.
        /// </summary>
        internal int GetLegalHoldCount()
        {
            return Select(null, null, null, 0).Rows.Count;
        }

        #region helpers
        /// <summary>
        /// Runs a legacy SchedLH* procedure that takes its request as @xmlText. Returns an empty
        /// table when the name cannot be resolved or the call throws.
        /// </summary>
        private static DataTable SelectWithXml(string funcName, string procName, string revision, string xmlText)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable dt = new DataTable();
            logger.DebugLvl(funcName, 5, "Received request: [{0}]", xmlText);
            string spName = "";
            if (!GetSPToExecute(procName, revision, ref spName))
            {
                return dt;
            }
            try
            {
                dt = doSelectCommandWithXmlTextInput(spName, xmlText, "@xmlText");
            }
            catch (Exception e)
            {
                logger.Error(funcName, "Failed to execute the command [" + spName + "].");
                logger.Error(funcName, "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                logger.DebugLvl(funcName, 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
            }
            return dt ?? new DataTable();
        }

        /// <summary>
        /// Builds the request element the SchedLH* procedures read, e.g.
        /// &lt;CVGui_GetLegalHoldFromBackuSetReq userName="CORP\jdoe" webServerClientId="2" domainName="CORP"&gt;&lt;groups val="g1"/&gt;&lt;/...&gt;.
        /// A non-null domainName adds the domain attribute and group children, and prefixes a bare
        /// user name with the domain, as csLegalHoldJobs does. All values are XML escaped.
        /// </summary>
        private static string BuildRequestXml(string reqName, string userName, string domainName, ArrayList groupList, int? dstClientId, int? backupSetId)
        {
            if (userName == null) userName = "";
            if (domainName != null && userName.IndexOf(@"\") == -1)
            {
                userName = domainName + @"\" + userName;
            }

            StringBuilder xml = new StringBuilder();
            xml.Append("<").Append(reqName).Append(" userName=\"").Append(Utilities.FormatXMLString(userName)).Append("\"");
            if (dstClientId.HasValue)
            {
                xml.Append(" webServerClientId=\"").Append(dstClientId.Value.ToString()).Append("\"");
            }
            if (backupSetId.HasValue)
            {
                xml.Append(" backupSetId=\"").Append(backupSetId.Value.ToString()).Append("\"");
            }
            if (domainName != null)
            {
                xml.Append(" domainName=\"").Append(Utilities.FormatXMLString(domainName)).Append("\"");
            }
            xml.Append(">");
            if (domainName != null && groupList != null)
            {
                foreach (object group in groupList)
                {
                    xml.Append("<groups val=\"").Append(Utilities.FormatXMLString(Convert.ToString(group))).Append("\"/>");
                }
            }
            xml.Append("</").Append(reqName).Append(">");
            return xml.ToString();
        }

        /// <summary>
        /// Runs a procedure without arguments and returns the first cell of its first row as text,
        /// or an empty string when there is none or the call fails.
        /// </summary>
        private string SelectXmlText(string funcName, string procName, string revision)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string spName = "";
            if (!GetSPToExecute(procName, revision, ref spName))
            {
                return string.Empty;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0 && dt.Columns.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                {
                    return Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                LogCommandError(spName, e, logger, funcName);
            }
            return string.Empty;
        }

        /// <summary>
        /// The cell as int, 0 when the column is missing or the value is DBNull.
        /// </summary>
        private static int CellInt(DataRow row, string column)
        {
            return (row.Table.Columns.Contains(column) && row[column] != DBNull.Value) ? Convert.ToInt32(row[column]) : 0;
        }

        /// <summary>
        /// The cell as string, empty when the column is missing or the value is DBNull.
        /// </summary>
        private static string CellString(DataRow row, string column)
        {
            return (row.Table.Columns.Contains(column) && row[column] != DBNull.Value) ? Convert.ToString(row[column]) : string.Empty;
        }
        #endregion
    }
}

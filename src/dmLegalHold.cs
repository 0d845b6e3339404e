/*
 * Wraps one legal hold record, kept as named column values in dbBase, and most methods hand this
 * object to a new csLegalHold and forward their arguments to it. Lookups by hold id or name go
 * through csLegalHold.Select, and several operations first read BackupsetId from the first
 * returned row and then call a backup-set-based csLegalHold method. Delete runs in two stages: it
 * removes the hold through csLegalHold, then removes its items through dmLegalHoldItemsToBackup,
 * using the policy id that the first stage returns by ref. The nested enums name the column sets
 * that the dbBase indexer and the returned tables use.
 */
#region Using directives
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;

using DM2WebDB.dmInterface;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.SQL2005;
using DM2WebDB.DorneNia;
using System.Collections;
using DM2ContentIndexingMsg;
using LegalHolDMsg = DM2ContentIndexingMsg;
#endregion

namespace DM2WebDB
{
    /// <summary>
    /// class dmLegalHold.</summary>
    public class dmLegalHold : dbBase, IdmLegalHold
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public dmLegalHold()
        {
            // Insert reads CompPolicyID back from this object after a successful csLegalHold
            // insert, so a fresh object starts with a new GUID in that column.
            this[Columns.CompPolicyID.ToString()] = Guid.NewGuid();
            this[Columns.Attribute.ToString()] = 0;
            // CreateTime and ModifiedTime come from two separate UtcNow calls, so they can differ
            // slightly.
            this[Columns.CreateTime.ToString()] = System.DateTime.UtcNow;
            this[Columns.ModifiedTime.ToString()] = System.DateTime.UtcNow;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="v">Object to be copied.</param>
        public dmLegalHold(dbBase v)
        {
            // Copies only the column names listed in Columns and skips any that are null in the
            // source. This constructor does not seed a GUID or timestamps, so columns missing from
            // the source stay unset.
            foreach (string item in Enum.GetNames(typeof(Columns)))
            {
                if (v[item] != null)
                {
                    this[item] = v[item];
                }
            }
        }

        /// <summary>
        /// Creates an object of dmLegalHold
        /// </summary>
        /// <returns>dmLegalHold object</returns>
        public static IdmLegalHold instance()
        {
            return new dmLegalHold();
        }

        /// <summary>
        /// Creates an object of dmLegalHold
        /// </summary>
        /// <param name="v">The object to be copied</param>
        /// <returns>dmLegalHold object</returns>
        public static IdmLegalHold instance(dbBase v)
        {
            return new dmLegalHold(v);
        }


        public bool Insert(string LHName, string LHDesc, DateTime retainDate, int storagePolicyId, int dstClientId, string UserGUID, string mailIds, DM2CompliancePolicy_Flags flags, ref string compPolicyId, ref int backupSetId)
        {
            // Forwards with a null connection, leaving the choice of connection to csLegalHold.
            bool bRet = Insert(LHName, LHDesc, retainDate, storagePolicyId, dstClientId, UserGUID, mailIds, flags, ref compPolicyId, ref backupSetId, null);
            return bRet;
        }

        public bool Insert(string LHName, string LHDesc, DateTime retainDate, int storagePolicyId, int dstClientId, string UserGUID, string mailIds, DM2CompliancePolicy_Flags flags, ref string compPolicyId, ref int backupSetId, System.Data.Common.DbConnection conn)
        {
            csLegalHold csObj = new csLegalHold(this);
            // The flags enum is passed as its int value. On failure the method returns before
            // compPolicyId is assigned, so the caller's value is left unchanged.
            if (false == csObj.Insert(LHName, LHDesc, retainDate, storagePolicyId, dstClientId, UserGUID, mailIds, (int)flags, ref backupSetId, conn))
            {
                return false;
            }
            compPolicyId = this[Columns.CompPolicyID.ToString()].ToString();
            return true;
        }

        public bool UpdateLegalHold(string LegalHoldName, string LegalHoldDesc, System.DateTime RetainUntil, int Attribute, string userGUID, string emailIds, DM2CompliancePolicy_Flags flags)       
        {
            csLegalHold csObj = new csLegalHold(this);
            // Forwards directly, passing flags as an int, and returns the csLegalHold result.
            return csObj.UpdateLegalHold(LegalHoldName, LegalHoldDesc, RetainUntil, Attribute, userGUID, emailIds, (int)flags);
        }


        /// <summary>
        /// Returns true only when a lookup by name with attributes 0 yields at least one row. A
        /// null table or an empty table both give false.
        /// </summary>
        public bool Exists(string LegalHoldName)
        {
            bool retVal = false;
            csLegalHold csObj = new csLegalHold(this);
            DataTable dt = csObj.Select(null, LegalHoldName, null, 0);
            if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
            {
                retVal = true;    
            }
            else
            {
                retVal = false;
            }
            dt = null;
            return retVal;
        }

        public DataTable Exists(string LegalHoldName, int attributes)
        {
            csLegalHold csObj = new csLegalHold(this);
            // Same lookup as the bool overload, but it applies the given attributes and returns
            // the table itself.
            return csObj.Select(null, LegalHoldName, null, attributes);
        }

        public DataTable Select(string LegalHoldName, string userGUID)
        {
            csLegalHold csObj = new csLegalHold(this);
            // csLegalHold.Select takes its arguments by position as (id, name, userGUID,
            // attributes), and each overload here fills a different subset of them with nulls and
            // 0.
            return csObj.Select(null, LegalHoldName, userGUID, 0);
        }

        public DataTable Select(string LegalHoldID)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.Select(LegalHoldID, null, null, 0);
        }

        public DataTable Select(string userGUID, int attributes)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.Select(null, null, userGUID, attributes);
        }

        /// <summary>
        /// The item rows are deleted only after the hold deletion succeeds, and they are keyed by
        /// the compPolicyId that deleteLegalhold writes back. If the item deletion fails, errStr is
        /// overwritten and false is returned, but this method does not undo the hold deletion.
        /// </summary>
        public bool Delete(string LegalHoldName, string userGUID, string userName, ref string errStr)
        {
            bool bRet = false;
            string compPolicyId = string.Empty;
            if (deleteLegalhold(LegalHoldName, userGUID, userName, ref errStr, ref compPolicyId))
            {
                dmLegalHoldItemsToBackup csObj = new dmLegalHoldItemsToBackup(this);
                if (csObj.Delete(compPolicyId) == true)
                {
                    bRet = true;
                }
                else
                {
                    errStr = string.Format(" Failed to delete legalhold entries from dm2 database.");
                }
            }
            return bRet;
        }
        public bool deleteLegalhold(string LegalHoldName, string userGUID, string userName, ref string errStr, ref string compPolicyId)
        {
            // Uses a parameterless csLegalHold, so none of this object's column values are passed
            // along.
            csLegalHold csObj = new csLegalHold();
            return csObj.deleteLegalhold(LegalHoldName, userGUID, userName, ref errStr, ref compPolicyId);
        }

        public bool RestoreLegalHold(string backupSetId, string ContainerID, int destClientId, string UserGuid, ref int LHRestJobId)
        {
            csLegalHold csObj = new csLegalHold(this);
            // Forwards the request, and csLegalHold fills LHRestJobId by ref.
            return csObj.RestoreLegalHold(backupSetId, ContainerID, destClientId, UserGuid, ref LHRestJobId);
        }

        /// <summary>
        /// Resolves the hold id to a backup set and returns that set's details. When no hold row is
        /// found or BackupsetId is not positive, it returns a new empty DataTable rather than null.
        /// </summary>
        public DataTable getLegalHoldDetails(string LegalHoldId)
        {
            int backupSetId = 0;
            DataTable dt = new DataTable();

            // First get backupset id from LegalHold Id
            csLegalHold csObj = new csLegalHold(this);
            DataTable dtTemp = csObj.Select(LegalHoldId, null, null, 0);
            if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0))
            {
                // If several rows match, only the first row's BackupsetId is used.
                backupSetId = Convert.ToInt32(dtTemp.Rows[0][Columns.BackupsetId.ToString()]); // Column name used for BackupsetId
                dtTemp = null;
            }
            else
            {
                return dt;
            }

            if (backupSetId > 0)
            {
                //go for getLegalhold Details from backupSetId
                return (csObj.getLegalHoldDetails(backupSetId));
            }

            return dt;
        }

        public DataTable getLegalHoldDetails(int BackupSetID)
        {
            csLegalHold csObj = new csLegalHold(this);
            return (csObj.getLegalHoldDetails(BackupSetID));
        }

        /// <summary>
        /// Looks the hold up by name and owner GUID and returns false when nothing matches. When
        /// the row's BackupsetId is 0 or less, it returns true without deleting anything.
        /// </summary>
        public bool deleteBackupSet(string LegalHoldName, string userGUID, string userName, ref string errStr)
        {
            int backupSetId = 0;
            // First get backupset id from LegalHold Name
            csLegalHold csObj_Bkp = new csLegalHold(this);
            DataTable dtTemp = csObj_Bkp.Select(null, LegalHoldName, userGUID, 0);
            if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0))
            {
                backupSetId = Convert.ToInt32(dtTemp.Rows[0][Columns.BackupsetId.ToString()]); // Column name used for BackupsetId
                dtTemp = null;
            }
            else
            {
                return false;
            }

            if (backupSetId > 0)
            {
                //go for deleteBackupSet Details  from backupSetId
                csLegalHold csObj = new csLegalHold(this);
                // A failure here returns false, and errStr holds whatever csLegalHold reported.
                if (false == csObj.deleteBackupSet(backupSetId, userName, ref errStr))
                {
                    return false;
                }
            }
            return true;
        }

        public DataTable GetLegalHoldStoragePolicy(String userName)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.GetLegalHoldStoragePolicy(userName);
        }

        /// <summary>
        /// This overload adds the domain and group list to the user name when looking up storage
        /// policies.
        /// </summary>
        public DataTable GetLegalHoldStoragePolicy(String userName, String domainName, ArrayList groupList)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.GetLegalHoldStoragePolicy(userName, domainName, groupList);
        }


        public DataTable GetLegalHoldList(string userName, int dstClientId)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.GetLegalHoldList(userName, dstClientId);
        }

        public DataTable GetLegalHoldList(string userName, string domainName, ArrayList groupList, int dstClientId)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.GetLegalHoldList(userName, domainName, groupList, dstClientId);
        }
        /// <summary>
        /// Passes an untyped request object straight through and returns csLegalHold's untyped
        /// result.
        /// </summary>
        public object GetLegalHoldList(object getLHReq)
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.GetLegalHoldList(getLHReq);
        }

        /// <summary>
        /// Returns true only when all three steps succeed: the hold is found by CompPolicyId, its
        /// BackupsetId is positive, and the capability query returns at least one row. Every other
        /// path gives false.
        /// </summary>
        public bool checkAdminCapability(string CompPolicyId, string userName, int dstClientId)
        {
            int backupSetId = 0;
            DataTable dt;
            // First get backupset id from CompPolicyId
            csLegalHold csObj = new csLegalHold(this);
            DataTable dtTemp = csObj.Select(CompPolicyId, null, null, 0);
            if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0))
            {
                backupSetId = Convert.ToInt32(dtTemp.Rows[0][Columns.BackupsetId.ToString()]); // Column name used for BackupsetId
                dtTemp = null;
            }
            else
            {
                return false;
            }

            if (backupSetId > 0)
            {
                dt = csObj.checkAdminCapability(backupSetId, userName, dstClientId);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Works like the overload above, but the capability check also takes the domain and group
        /// list.
        /// </summary>
        public bool checkAdminCapability(string CompPolicyId, string userName, string domainName, ArrayList groupList, int dstClientId)
        {
            int backupSetId = 0;
            DataTable dt;
            // First get backupset id from CompPolicyId
            csLegalHold csObj = new csLegalHold(this);
            DataTable dtTemp = csObj.Select(CompPolicyId, null, null, 0);
            if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0))
            {
                backupSetId = Convert.ToInt32(dtTemp.Rows[0][Columns.BackupsetId.ToString()]); // Column name used for BackupsetId
                dtTemp = null;
            }
            else
            {
                return false;
            }

            if (backupSetId > 0)
            {
                dt = csObj.checkAdminCapability(backupSetId, userName, domainName, groupList, dstClientId);
                if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool IsLegalHoldLicenseValid()
        {
            csLegalHold csObj = new csLegalHold(this);
            return (csObj.IsLegalHoldLicenseValid());
        }

        /// <summary>
        /// Returns the CompPolicyID of the first row matching the name and owner, or an empty
        /// string when nothing matches.
        /// </summary>
        public string getLegalHoldID(string LegalHoldName, string userGUID)
        {
            string CompPolId = "";
            csLegalHold csObj = new csLegalHold(this);
            DataTable dtTemp = csObj.Select(null, LegalHoldName, userGUID, 0);
            if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0))
            {
                CompPolId = Convert.ToString(dtTemp.Rows[0][Columns.CompPolicyID.ToString()]); 
                dtTemp = null;
            }
            return CompPolId;
        }


        /// <summary>
        /// There are three results. No matching hold gives DateTime.MaxValue.Date. A null
        /// RetainUntil cell gives DateTime.MinValue.Date. Otherwise the stored value is converted
        /// and returned.
        /// </summary>
        public DateTime getLegalHoldRetainUntilDate(string LegalHoldName, string userGUID)
        {
            DateTime retainUntil = DateTime.MaxValue.Date;
            csLegalHold csObj = new csLegalHold(this);
            DataTable dtTemp = csObj.Select(null, LegalHoldName, userGUID, 0);
            if ((dtTemp != null) && (dtTemp.Rows != null) && (dtTemp.Rows.Count > 0))
            {
                if (dtTemp.Rows[0][Columns.RetainUntil.ToString()] == null)
                {
                    retainUntil = DateTime.MinValue.Date;
                }
                else
                {
                    retainUntil = Convert.ToDateTime(dtTemp.Rows[0][Columns.RetainUntil.ToString()]);
                }
                
                dtTemp = null;
            }
            return retainUntil;
        }

        public String getStatesXML()
        {
            csLegalHold csObj = new csLegalHold(this);
            // Returns the XML string produced by csLegalHold unchanged.
            return csObj.getStatesXML();
        }

        public String getTagsXML()
        {
            csLegalHold csObj = new csLegalHold(this);
            return csObj.getTagsXML();
        }

        #region Migration
        /// <summary>
        /// Any exception is logged and turned into false, so callers cannot tell a thrown error
        /// from a false result.
        /// </summary>
        public bool setOwnerIdByUserGuid()
        {
            try
            {
                csLegalHold csObj = new csLegalHold(this);
                return csObj.setOwnerIdByUserGuid();
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(nameof(dmLegalHold) + "." + nameof(setOwnerIdByUserGuid), ex);
            }

            return false;
        }

        public bool ensureOwnerPermissionsOnLegalHolds()
        {
            try
            {
                csLegalHold csObj = new csLegalHold(this);
                return csObj.ensureOwnerPermissionsOnLegalHolds();
            }
            catch (Exception ex)
            {
                // The log entry is labelled enableLegacyLegalHoldsSharing rather than with this
                // method's name.
                LogUtil.getLogger().logException(nameof(dmLegalHold) + ".enableLegacyLegalHoldsSharing", ex);
            }

            return false;
        }

        #endregion

        public DataTable GetRunningJobsForLegalhold(string compPolicyid)
        {
            // Like the count method below, this uses a parameterless csLegalHold that carries no
            // column values from this object.
            csLegalHold csObj = new csLegalHold();
            return csObj.GetRunningJobsForLegalhold(compPolicyid);
        }

        public int GetLegalHoldCount()
        {
            csLegalHold csObj = new csLegalHold();
            return csObj.GetLegalHoldCount();
        }


        /// <summary>
        /// Each member's name, through ToString, is the string key for the dbBase indexer and for
        /// row lookups. The copy constructor walks all of them, so renaming a member changes which
        /// value is read or copied.
        /// </summary>
        public enum Columns
        {
            CompPolicyID,
            CompPolicyName,
            CompPolicyDesc,
            RetainUntil,
            BackupsetId,
            Attribute,
            UserGUID,
            CreateTime,
            ModifiedTime,
            ArchGroupName,
            RetentionDays,
            id,
            emailIds,
            flags,
        }

        public enum CreateOnDemandBackupSet_Columns
        {
            backupSetId,
            errorString,
        }

        /// <summary>
        /// The values are 1 and 2, and they are sent to csLegalHold as an int, so they can be
        /// combined; for example, both set gives 3.
        /// </summary>
        public enum DM2CompliancePolicy_Flags
        {
            DM2_COMPLIANCEPOLICY_LEGACY_LH = 1,
            DM2_COMPLIANCEPOLICY_REFCOPY = 2,
        }

        /// <summary>
        /// Names the columns of the result that getLegalHoldDetails returns for a backup set.
        /// </summary>
        public enum GetLegalHoldDetails_Columns
        {
            GroupNames,
            ArchGroupId,
            ArchGroupName,
            RetentionDays,
            LastAppend,
        }

        public enum GetLegalHoldList_Columns
        {
            CompPolicyID,
            CompPolicyName,
            CompPolicyDesc,
            RetainUntil,
            BackupsetId,
            Attribute,
            UserGUID,
            CreateTime,
            ModifiedTime,
        }

        public enum GetLegalHoldStoragePolicy_Columns
        {
            archGroupId,
            archGroupName,
            RetentionDays,
        }

        public enum IsLegalHoldLicenseValid_Columns
        {
            retVal,
        }

        public enum RestoreLegalHold_Columns
        {
            JobId,
        }

        public enum deleteBackupSet_Columns
        {
            errorCode,
            errorString,
        }
    }

}

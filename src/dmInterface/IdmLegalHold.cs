/*
 * Declares legal hold data access: storage policy and list lookups, existence and license checks,
 * creation, restore, detail reads and updates. Lookups come in overloads for a bare user name or
 * for a user with a domain and group list.
 */
using System;
using System.Data;
using System.Collections;


namespace DM2WebDB.dmInterface
{
    public interface IdmLegalHold
    {
        DataTable GetLegalHoldStoragePolicy(string userName);
        DataTable GetLegalHoldStoragePolicy(string userName, string domainName, ArrayList groupList);
        bool Exists(String LegalHoldName);
        DataTable Exists(String LegalHoldName, int attributes);
        bool IsLegalHoldLicenseValid();
        /// <summary>
        /// Insert passes the new compliance policy id and backup set id back through ref
        /// parameters.
        /// </summary>
        bool Insert(string LHName, string LHDesc, DateTime retainDate, int storagePolicyId,
                              int dstClientId, string UserGUID, string mailIds, dmLegalHold.DM2CompliancePolicy_Flags flags,
                              ref string compPolicyId, ref int backupSetId);

        // get
        DataTable GetLegalHoldList(string userName, int dstClientId);
        DataTable GetLegalHoldList(string userName, string domainName, ArrayList groupList, int dstClientId);
        object GetLegalHoldList(object getLHReq);

        /// <summary>
        /// Starts a legal hold restore and passes its job id back through ref LHRestJobId.
        /// </summary>
        bool RestoreLegalHold(string backupSetId, string ContainerID, int destClientId,
                                      string UserGuid, ref int LHRestJobId);

        /// <summary>
        /// Details can be fetched either by legal hold id string or by backup set id.
        /// </summary>
        DataTable getLegalHoldDetails(string LegalHoldId);
        DataTable getLegalHoldDetails(int BackupSetID);

        DataTable Select(string LegalHoldID);

        bool UpdateLegalHold(string LegalHoldName, string LegalHoldDesc, DateTime RetainUntil,
                                     int Attribute, string userGUID, string emailIds, dmLegalHold.DM2CompliancePolicy_Flags flags);
    }
}

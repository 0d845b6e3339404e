/*
 * Declares user and security lookups: adding user GUIDs, validating logins, provider and
 * user/group lookups, browse path and client content queries, suggestions and tenant admin group
 * ids.
 */
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;

namespace DM2WebDB.dmInterface
{
    public interface IdmSecurity
    {
        
        bool AddUserGUID(string userName, string canonicalName, ref string userGUID, ref string errorStr);
        /// <summary>
        /// Validates credentials and passes back the id, userGUID, email address, error text and
        /// error code through ref parameters.
        /// </summary>
        bool IsValidGalaxyUser(string userId, string userPswd, int localeId,
            ref int id, ref string userGUID, ref string emailAddr, ref string errorString, ref int errorCode);

        /// <summary>
        /// Returns matching provider rows as a DataRow array rather than a DataTable.
        /// </summary>
        System.Data.DataRow[] GetProvider(string providerName);

        GetAllUserAndGroupListResp getDiscoveryComplianceUsersAndGroups(GetAllUserAndGroupListReq userAndGroupsReq);

        GetBrowseIndexingPathResp getBrowseIndexingPath(GetBrowseIndexingPathReq request);

        /// <summary>
        /// This overload adds an exchangeFormatGuid argument.
        /// </summary>
        GetBrowseIndexingPathResp getBrowseIndexingPath(GetBrowseIndexingPathReq request,string exchangeFormatGuid);


        UserInfo GetMasterUserCredentialForBrowse();

        string ValidateDDSUser(string userName, string domainName, string inputCanonicalName);
        System.Data.DataTable getBrowseClientsContents(string userGuid, int fromTime, int toTime, int clientId, int serviceType, string mailBoxOrNFS, int mode);
        System.Data.DataTable GetSuggestion(string name, int offset, int pageSize);
        int GetTenantAdminGroupId(int umdsproviderId);
    }
}

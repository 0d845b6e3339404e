/*
 * Looks up users' companies, identity providers, SAML application settings, ownership, stored
 * password data and a few server-wide values in the database, and writes some user data back.
 * Every method builds its own SqlCommand, mostly parameterized text or a stored procedure, and
 * runs it through the shared helpers doSelectCommand, doSafeSelect or doCommand. Results come back
 * as return values or through ref and out parameters. Most methods catch exceptions, log them and
 * return a default such as false, zero, an empty string or an empty list, so callers must treat
 * those defaults as "not found or failed". The only link between methods is that
 * checkAndGetLaptopUserGroupId calls isSAMLAssociationsEnabledOnUserGroup, and
 * getOrganizationIdFromUserID calls getUMDSProviderIdfromUserIdBasedOnServiceType.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Linq.Expressions;


using CvEntitiesMsg;
using CVQSDKApiCsWrapper;
using DM2WebLib;
using DM2WebLib.Security;
using DM2WebLib.Utils;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using System.Xml;

#endregion

namespace DM2WebDB.DorneNia
{
    internal sealed partial class csSecurity : csBase
    {
        /// <summary>
        /// Runs sec_GetUserAssociationsForPermission and turns each result row into a list of five
        /// GenericEntity objects, giving one inner list per row. On a failure it logs and returns
        /// whatever rows were collected before the exception, which is usually an empty list.
        /// </summary>
        internal List<List<GenericEntity>> GetUserAssociationsForPermission(
            int userId,
            int entityType,
            int permissionid,
            int inherit = 1)
        {
            // The logger is created before the try so the catch block can use it.
            var log = LogUtil.getLogger(appName);
            DataTable dt = new DataTable();
            var spName = "sec_GetUserAssociationsForPermission";
            // The outer list starts empty and only grows per row, so callers get an empty list,
            // never null, when there are no rows or an error happens.
            List<List<GenericEntity>> lstAssociations = new List<List<GenericEntity>>();
            try
            {
                var cmd = new SqlCommand(spName)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("@userId", userId);
                cmd.Parameters.AddWithValue("@entityTypeReq", entityType);
                cmd.Parameters.AddWithValue("@permissionId", permissionid);
                // inherit defaults to 1 and is passed through unchanged as @inheritFromChildren.
                cmd.Parameters.AddWithValue("@inheritFromChildren", inherit);

                dt = doSelectCommand(cmd);
                // The null-conditional on Rows makes the comparison false when Rows is null, so
                // that case is skipped without an exception.
                if (dt != null && dt.Rows?.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each inner list always holds exactly five entries in a fixed order,
                        // entityType 3 through 7, and each entry fills only the id field that goes
                        // with it.
                        List<GenericEntity> lstEntity = new List<GenericEntity>();
                        // A NULL column becomes 0 through the nullable read and ??, so a row with
                        // only a clientId gives a list such as [client 12, app 0, instance 0,
                        // backupset 0, subclient 0].
                        lstEntity.Add(new GenericEntity() { entityType = 3, clientId = dr.Field<int?>("clientId") ?? 0 });
                        lstEntity.Add(new GenericEntity() { entityType = 4, applicationId = dr.Field<int?>("appTypeId") ?? 0 });
                        lstEntity.Add(new GenericEntity() { entityType = 5, instanceId = dr.Field<int?>("instanceId") ?? 0 });
                        lstEntity.Add(new GenericEntity() { entityType = 6, backupsetId = dr.Field<int?>("backupsetId") ?? 0 });
                        lstEntity.Add(new GenericEntity() { entityType = 7, subclientId = dr.Field<int?>("subclientId") ?? 0 });

                        // Rows are added in the order the procedure returns them; this code does
                        // no sorting or de-duplication.
                        lstAssociations.Add(lstEntity);
                    }
                }
            }
            catch (Exception ex)
            {
                // The debug line goes first and the full exception second, so the log keeps the
                // request parameters next to the stack trace.
                log.DebugLvl("csSecurity::GetUserAssociationsForPermission", 1, $"Failed to get user associations list for userId: [{userId}] entity:[{entityType}] and permission:[{permissionid}]");
                log.logException("csSecurity::GetUserAssociationsForPermission", ex);
            }

            return lstAssociations;
        }

        /// <summary>
        /// Gets the analytics application objects
        /// </summary>
        /// <param name="userId">user id in session</param>
        /// <returns>analytics applications response</returns>
        public static AnalyticsApplicationsResponse GetAnalyticsApplications(int userId)
        {
            // This method is static, so it only uses static members such as appName and
            // doSelectCommand.
            var log = LogUtil.getLogger(appName);
            // The response object is created up front, so callers still get a non-null object with
            // its default flag values when no row comes back or the query fails.
            AnalyticsApplicationsResponse resp = new AnalyticsApplicationsResponse();
            log.DebugLvl("csSecurity::GetAnalyticsApplications", 3, "Received params: userId {0} ", userId);
            DataTable dt = new DataTable();
            var spName = "sec_getAnalyticsApp";
            try
            {
                var cmd = new SqlCommand(spName)
                {
                    CommandType = CommandType.StoredProcedure
                };
                cmd.Parameters.AddWithValue("@userId", userId);

                dt = doSelectCommand(cmd);
                // Only the first row is read; any further rows from sec_getAnalyticsApp are
                // ignored.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Convert.ToBoolean throws on DBNull, and the catch then swallows it, leaving
                    // the flags that were not yet set at their defaults.
                    resp.IsFileAnalytics = Convert.ToBoolean(dt.Rows[0]["IsFileAnalytics"]);
                    resp.IsEmailAnalytics = Convert.ToBoolean(dt.Rows[0]["IsEmailAnalytics"]);
                    resp.IsDataConnector = Convert.ToBoolean(dt.Rows[0]["IsDataConnector"]);
                    resp.IsWebAnalytics = Convert.ToBoolean(dt.Rows[0]["IsWebAnalytics"]);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at level 3 and the exception text at level 1, and resp is
                // returned either way.
                log.DebugLvl("csSecurity::GetAnalyticsApplications", 3, "Failed to get anlaytics application list for userId : [{0}]", userId);
                log.DebugLvl("csSecurity::GetAnalyticsApplications", 1, "Exception: {0}", ex.ToString());
            }

            return resp;
        }

        /// <summary>
        /// Reads the user's identity provider and, if there is one, its owning provider in one
        /// query, and writes the id, name and guid of each to the ref parameters. It returns the
        /// provider's serviceType cast to ProviderServiceType, or Unknown when no row comes back or
        /// the value is not an integer. Ref parameters that no branch reaches keep the caller's
        /// values.
        /// </summary>
        public ProviderServiceType GetProviderTypeForUser(int userId, ref int providerId, ref string providerName, ref int ownerProviderId, ref string ownerProviderName, ref string providerGuid, ref string ownerProviderGuid)
        {
            ProviderServiceType serviceType = ProviderServiceType.Unknown;
            SqlCommand command = new SqlCommand();

            // Column order matters because the result is read by position: 0 provider id, 1
            // provider name, 2 service type, 3 owner id, 4 owner name, 5 provider guid, 6 owner
            // guid. ISNULL makes the owner id 0 and the owner name empty when the LEFT JOIN finds
            // no owner.
            string strQuery = @"select A.id, a.domainName, A.serviceType, ISNULL(B.id,0), ISNULL(b.domainName,''), a.guid, b.guid FROM  umusers u
                    INNER JOIN UMDSProviders A WITH(NOLOCK) on A.ID = U.umDSproviderId
                    LEFT JOIN UMDSProviders B WITH(NOLOCK) on b.id=a.ownerCompany
                    WHERE u.id=@userId";

            command.CommandText = strQuery;
            command.Parameters.AddWithValue("@userId", userId);

            // The inner join on UMDSProviders means a user with no matching provider row yields no
            // rows, and serviceType stays Unknown.
            DataTable dt = doSelectCommand(command, true);

            if (dt != null && dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0] != null)
                {
                    string tempProviderId = dt.Rows[0][0].ToString();
                    int temp = 0;
                    // TryParse keeps providerId unchanged instead of throwing if column 0 cannot
                    // be read as an integer.
                    if (int.TryParse(tempProviderId, out temp))
                    {
                        providerId = temp;
                    }
                    providerName = dt.Rows[0][1].ToString();
                    string tempServiceType = dt.Rows[0][2].ToString();
                    providerGuid = dt.Rows[0][5].ToString();
                    int tempProviderServiceType = 0;
                    // Any integer is cast to the enum even if no named member has that value; for
                    // example, a serviceType of 5 comes back as (ProviderServiceType)5.
                    if (int.TryParse(tempServiceType, out tempProviderServiceType))
                    {
                        serviceType = (ProviderServiceType)tempProviderServiceType;
                    }

                    if (dt.Rows[0][3] != null)
                    {
                        // Because the query wraps the owner id in ISNULL, a provider with no owner
                        // sets ownerProviderId to 0 and ownerProviderName to an empty string, and
                        // a NULL owner guid turns into an empty string through DBNull.ToString.
                        ownerProviderId = Convert.ToInt32(dt.Rows[0][3]);
                        ownerProviderName = dt.Rows[0][4].ToString();
                        ownerProviderGuid = dt.Rows[0][6].ToString();
                    }
                }
            }

            return serviceType;
        }

        /// <summary>
        /// Returns the company name shown for a user: the owning company's domain name when the
        /// user's provider has an ownerCompany greater than zero, otherwise the provider's own
        /// domain name.
        /// </summary>
        public string GetCompanyForUser(int userId)
        {
            string provider = "";
            SqlCommand command = new SqlCommand();

            // For example, a provider with ownerCompany 7 returns provider 7's domainName, or an
            // empty string if no provider 7 row exists. A provider with ownerCompany 0 or NULL
            // falls to the ELSE branch and returns its own domainName.
            string strQuery = @"select CASE WHEN a.ownerCompany > 0 THEN ISNULL(b.domainName,'') ELSE a.domainName END FROM  umusers u
                    INNER JOIN UMDSProviders A WITH(NOLOCK) on A.ID = U.umDSproviderId
                    LEFT JOIN UMDSProviders B WITH(NOLOCK) on b.id=a.ownerCompany
                    WHERE u.id=@userId";

            command.CommandText = strQuery;
            command.Parameters.AddWithValue("@userId", userId);

            DataTable dt = doSelectCommand(command, true);

            // When the user or the user's provider is not found, no row comes back and the method
            // returns the empty string it started with.
            if (dt != null && dt.Rows.Count > 0)
            {
                if (dt.Rows[0][0] != null)
                {
                    provider = dt.Rows[0][0].ToString();
                }
            }

            return provider;
        }

        /// <summary>
        /// Get the list of web servers
        /// </summary>
        /// <returns></returns>
        public List<string> GetWebServers()
        {
            // Collects the host names of clients that have package id 252 recorded in
            // SimInstalledpackages.
            SqlCommand command = new SqlCommand();

            // GROUP BY net_hostname removes duplicate host names, so each name shows up once even
            // if it is reached through several property rows.
            string strQuery = @"SELECT net_hostname    
    FROM APP_ClientProp AS appClientProp WITH(NOLOCK)
    INNER JOIN APP_Client AS appClient WITH(NOLOCK) 
    ON appClient.id = appClientProp.componentNameId
    WHERE appClientProp.componentNameId in (SELECT clientId FROM SimInstalledpackages WITH(NOLOCK) WHERE simpackageid = 252)
    GROUP BY net_hostname";

            command.CommandText = strQuery;
            DataTable dt = doSelectCommand(command, true);
            List<string> webServerList = new List<string>();

            // No rows gives an empty list rather than null; this method has no try/catch, so an
            // exception from doSelectCommand reaches the caller.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][0] != null)
                    {
                        webServerList.Add(dt.Rows[i][0].ToString());
                    }
                }
            }

            return webServerList;
        }

        /// <summary>
        /// Asks sec_IsClientOwner whether the user owns the client and reads the first column of
        /// the first row as the answer. Any error, empty result or NULL value gives false.
        /// </summary>
        internal bool IsClientOwner(int clientId, int userId)
        {
            var log = LogUtil.getLogger(appName);
            log.DebugLvl("csSecurity::IsClientOwner", 10, $"Determining if userId:[{userId}] is owner of clientId:[{clientId}]");
            bool isEntityOwner = false;

            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "sec_IsClientOwner";
            cmd.CommandType = CommandType.StoredProcedure;

            SqlParameter userIdParam = new SqlParameter()
            {
                ParameterName = "@i_userId",
                SqlDbType = SqlDbType.Int,
                Value = userId
            };
            SqlParameter clientIdParam = new SqlParameter()
            {
                ParameterName = "@i_clientId",
                SqlDbType = SqlDbType.Int,
                Value = clientId
            };
            // The flags parameter is always sent as 0.
            SqlParameter typeIdParam = new SqlParameter()
            {
                ParameterName = "@i_flags",
                SqlDbType = SqlDbType.Int,
                Value = 0
            };

            cmd.Parameters.AddRange(new SqlParameter[]
            {
                userIdParam,
                clientIdParam,
                typeIdParam
            });

            try
            {
                DataTable dt = doSelectCommand(cmd);
                // Unlike a plain null check, this also rejects DBNull, so a NULL result counts as
                // not-owner.
                if (dt != null && dt.Rows.Count > 0 && dt.Rows[0][0] != null && dt.Rows[0][0] != DBNull.Value)
                {
                    var parsedBool = false;
                    var parsedInt = 0;
                    // Both text forms are accepted. "True" passes the Boolean parse; "1" fails
                    // that parse, then passes the integer parse and gives true. "0", "2" or
                    // "False" all give false.
                    if (Boolean.TryParse(dt.Rows[0][0].ToString(), out parsedBool) ||
                        Int32.TryParse(dt.Rows[0][0].ToString(), out parsedInt))
                    {
                        // If the Boolean parse succeeds, the integer parse is skipped through
                        // short-circuiting and parsedInt stays 0, so only parsedBool decides the
                        // result.
                        isEntityOwner = parsedBool || parsedInt == 1;
                    }
                }
            }
            catch (Exception ex)
            {
                log.logException("csSecurity::IsClientOwner", ex);
            }
            log.DebugLvl("csSecurity::IsClientOwner", 10, $"Is userId:[{userId}] owner of clientId:[{clientId}]? [{isEntityOwner}]");

            return isEntityOwner;
        }

        /// <summary>
        /// Passes serviceType 5 to the shared lookup, so the call succeeds only when the user's
        /// provider has that service type. orgID is set only then and otherwise keeps the caller's
        /// value.
        /// </summary>
        internal bool getOrganizationIdFromUserID(int userID, ref int orgID)
        {
            return getUMDSProviderIdfromUserIdBasedOnServiceType(userID, ref orgID, 5);
        }

        /// <summary>
        /// Forwards to UpdateUMUsersProp with an empty string as the last argument, passing the
        /// error outputs straight through by ref.
        /// </summary>
        internal void disableLoginForSamlUsers(int userId, string attrName, string val, int encode,
            ref string errorString, ref int errorCode,
            int type)
        {
            UpdateUMUsersProp(userId, attrName, val, encode,
             ref errorString, ref errorCode,
             type, "");
        }    

        /// <summary>
        /// Gets the UMDS provider id of the user for the given service type
        /// </summary>
        /// <param name="userID">User ID</param>
        /// <param name="providerID">UMDS Provider ID corresponding to userId</param>
        /// <param name="serviceType">UMDS Service Type corresponding to userId</param>
        /// <returns>Success/Failure</returns>
        private bool getUMDSProviderIdfromUserIdBasedOnServiceType(int userID, ref int providerID, int serviceType = 1)
        {
            // Finds the id of the user's UMDS provider only if that provider has the requested
            // serviceType, which defaults to 1.
            var log = LogUtil.getLogger();
            log.DebugLvl("csSecurity::getUMDSProviderIdfromUserIdBasedOnServiceType", 5, "Received params: userID[{0}] and serviceType [{1}]", userID, serviceType);

            DataTable dt = new DataTable();
            // strCommand is never set from the query text, so the catch block passes an empty
            // command string to LogCommandError.
            string strCommand = string.Empty;

            try
            {

                SqlCommand comd = new SqlCommand("SELECT UMDS.id FROM UMDSProviders UMDS inner join UMUSERS U on U.umDSproviderId=UMDS.id Where U.id=@userID and UMDS.serviceType=@serviceType");
                comd.Parameters.AddWithValue("@userID", userID);
                comd.Parameters.AddWithValue("@serviceType", serviceType);
                dt = doSelectCommand(comd);


                // A row that exists but holds NULL still counts as success: providerID keeps its
                // incoming value and the method returns true.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0 && dt.Columns.Count > 0)
                {
                    if (dt.Rows[0][0] != DBNull.Value)
                        providerID = Convert.ToInt32(dt.Rows[0][0]);
                }
                else
                {
                    // No row means either the user does not exist or their provider has a
                    // different serviceType; these two cases are not told apart.
                    log.DebugLvl("csSecurity::getUMDSProviderIdfromUserIdBasedOnServiceType", 4, "No Provider found for userID :[{0}].",userID);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogCommandError(strCommand, ex, log, "csSecurity::getUMDSProviderIdfromUserIdBasedOnServiceType");
                return false;

            }
            log.DebugLvl("csSecurity::getUMDSProviderIdfromUserIdBasedOnServiceType", 3, "ProviderID for UserID [{0}] : [{1}] ", userID, providerID);
            return true;
        }

        /// <returns>bool based on AG Mongo client id value is mapped in APP_Properties table.</returns>
        public bool IsMongoDBInstalled()
        {
            // Returns true only when AppGetMongoDbClientId, called with this machine's client id,
            // returns an r_MongoClientId greater than 1.
            var log = LogUtil.getLogger(appName);
            try
            {
                var connectionString = DM2WebLib.dmConf.GetDorneNiaDBConnectionString();
                using (var cn = new SqlConnection(connectionString))
                {
                    uint cvClientId = 0;
                    // The client id comes from the native wrapper as an unsigned value and is
                    // converted to int for the parameter; Convert.ToInt32 throws OverflowException
                    // above int.MaxValue, which the catch logs as a failure.
                    SelreTix.CVClientIdManaged.getClientId(ref cvClientId);
                    var cmd = new SqlCommand("AppGetMongoDbClientId", cn)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    cmd.Parameters.AddWithValue("@clientId", Convert.ToInt32(cvClientId));
                    var dt = doSelectCommand(cmd);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var mongoAppInstalled = dt.Rows[0]["r_MongoClientId"];
                        var mInstalled = 0;
                        // A NULL value turns into an empty string through ToString and fails
                        // TryParse, giving false.
                        if (mongoAppInstalled != null && int.TryParse(mongoAppInstalled.ToString(), out mInstalled))
                        {
                            // For example, values 0 and 1 both give false, and 5 gives true.
                            return mInstalled > 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csSecurity::IsMongoDBInstalled", e);
            }

            return false;
        }

        /// <summary>
        /// Looks up a Notes user by internet e-mail address through AppGetLotusNotesUserDetails and
        /// returns the first row's first two columns as the canonical name and mail file name.
        /// </summary>
        public bool GetNotesUserCanonicalName(string UserInetAddress, ref string canonicalName, ref string mailFileName)
        {
            var log = LogUtil.getLogger();

            //stored procedure returns a table
            string strCommand = string.Empty;
            log.DebugLvl("csSecurity::GetNotesUserCanonicalName", 5, "Received params: user Internet address [{0}]", UserInetAddress);

            try
            {
                SqlCommand comd = new SqlCommand("AppGetLotusNotesUserDetails")
                {
                    CommandType = CommandType.StoredProcedure,
                };
                comd.Parameters.AddWithValue("@i_email", UserInetAddress);

                var commandExecRes = doSelectCommand(comd);

                // Only Columns.Count > 0 is checked, so a result with a single column throws when
                // index 1 is read, and the catch returns false.
                if (commandExecRes != null && commandExecRes.Rows != null && commandExecRes.Rows.Count > 0 && commandExecRes.Columns.Count > 0)
                {
                    // Convert.ToString turns DBNull into an empty string, so a found user with
                    // NULL columns returns true with empty outputs.
                    canonicalName = Convert.ToString(commandExecRes.Rows[0][0]);
                    mailFileName = Convert.ToString(commandExecRes.Rows[0][1]);
                }
                else
                {
                    // On no match the ref outputs are left with whatever values the caller passed
                    // in.
                    log.DebugLvl("csSecurity::GetNotesUserCanonicalName", 1, "No User found with inet adddress :[{0}].", UserInetAddress);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogCommandError(strCommand, ex, log, "csSecurity::GetNotesUserCanonicalName");
                return false;
            }

            log.DebugLvl("csSecurity::GetNotesUserCanonicalName", 3, "Canonical Name and Mail Filename for user with Internet address [{0}] :  [{1}] , [{2}] :  ", UserInetAddress, canonicalName, mailFileName);
            return true;
        }

        /// <summary>
        /// Get the public sharing user id
        /// </summary>
        /// <returns>Public Sharing User Id</returns>
        internal static int GetPublicSharingUserId()
        {
            // Returns 0 when no enabled user has the fixed login below; this method has no
            // try/catch.
            int publicSharingUserId = 0;

            // ISNULL keeps id from being NULL, which the non-nullable Field<int> read needs.
            SqlCommand cmd = new SqlCommand("SELECT ISNULL(id, 0) as id FROM UMUsers WITH(NOLOCK) WHERE login = @login and enabled = 1");
            cmd.Parameters.AddWithValue("@login", "_+_PublicSharingUser_");
            var dt = doSelectCommand(cmd);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                // If several enabled users shared that login, only the first row returned is used.
                publicSharingUserId = dt.Rows[0].Field<int>("id");
            }

            return publicSharingUserId;
        }

        /// <summary>
        /// Gets the DorneNiaer GUID
        /// </summary>
        /// <returns>DorneNiaer GUID</returns>
        internal static string getCsGUID()
        {
            // Reads csGUID from the APP_CommCell row with id 2 through doSafeSelect and returns an
            // empty string if the row is missing or the read fails.
            string csguid = string.Empty;
            var log = LogUtil.getLogger();
            try
            {
                DataTable dataTable = doSafeSelect("SELECT csGUID FROM APP_CommCell WITH(NOLOCK) WHERE id = 2");
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    // A NULL csGUID turns into an empty string through ToString.
                    csguid = dataTable.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                log.logException("getCsGUID", ex);
            }
            return csguid;
        }

        /// <summary>
        /// Reads the GUID of the APP_Client row with id 2 and returns it in upper case.
        /// </summary>
        internal static string getDorneNiaerGUID()
        {
            string dorneNiaerguid = string.Empty;
            var log = LogUtil.getLogger(appName);
            try
            {
                DataTable dataTable = doSafeSelect("SELECT GUID FROM APP_Client WITH(NOLOCK) WHERE id = 2");
                if (dataTable != null && dataTable.Rows != null && dataTable.Rows.Count > 0)
                {
                    dorneNiaerguid = dataTable.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                log.logException("getDorneNiaerGUID", ex);
            }

            // The empty default goes through ToUpper as well, so every failure path gives an empty
            // string, never null.
            return dorneNiaerguid.ToUpper();
        }

        /// <summary>
        /// Checks if Laptop user group is present and is not disabled(groupFlags=1). This is required to make SSO with Saml enabled via Security center. 
        /// </summary>
        /// <returns></returns>
        public bool checkAndGetLaptopUserGroupId(string samlAppKey, ref int groupId)
        {
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            try
            {
                // The name and provider id are fixed literals, so this only ever finds the local
                // group with that exact name.
                comd = new SqlCommand("select id,groupFlags from umgroups where name = 'Laptop users' and umdsproviderId=0");
                dt = doSelectCommand(comd);
                // Exactly one row is needed; none or several matching groups both fall through to
                // false without being logged.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1 && dt.Rows[0][1] != DBNull.Value)
                {
                    //Laptop users group present and enabled
                    if ((Convert.ToInt32(dt.Rows[0][1]) & 1) == 1)
                    {
                        // groupId is written before the association check, so a caller can receive
                        // a valid group id even when the method returns false.
                        groupId = Convert.ToInt32(dt.Rows[0][0]);
                        if (isSAMLAssociationsEnabledOnUserGroup(samlAppKey, groupId))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        log.DebugLvl("csSecurity::checkAndGetLaptopUserGroupId", 1, "Laptop Users group is not present or it is disabled.");
                    }
                }
            }

            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::checkAndGetLaptopUserGroupId", 1, "Exception: {0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Checks if SAML Associations are enabled for the given user group
        /// </summary>
        private bool isSAMLAssociationsEnabledOnUserGroup(string samlAppKey, int groupId)
        {
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            try
            {
                // Matches APP_ComponentProp rows of componentType 1034 on the SAML app that either
                // carry propertyTypeId 14, or carry propertyTypeId 15 with longlongVal equal to
                // the group id. Every match returns the constant 1.
                comd = new SqlCommand(
                    "select 1 from APP_ComponentProp prop with(nolock) inner join App_ThirdPartyApp app with(nolock) on app.appKey = @samlAppKey and prop.componentId =app.id and prop.componentType = 1034 " +
                                      "and (prop.propertyTypeId = 14 or (prop.propertyTypeId = 15 and prop.longlongVal = @groupId )) ");
                comd.Parameters.AddWithValue("@samlAppKey", samlAppKey);
                comd.Parameters.AddWithValue("@groupId", groupId);
                dt = doSelectCommand(comd);

                // The result counts as enabled only when exactly one row comes back;
                // Convert.ToBoolean on the constant 1 gives true.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1 && dt.Rows[0][0] != DBNull.Value)
                {
                    var isEnabled = Convert.ToBoolean(dt.Rows[0][0]);
                    log.DebugLvl("csSecurity::isSAMLAssociationsEnabledOnUserGroup", 5, "Associations enabled status {0}", isEnabled);
                    return (isEnabled);
                }
            }

            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::isSAMLAssociationsEnabledOnUserGroup", 1, "Exception: {0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Checks if given SAML App belongs to a company
        /// </summary>
        public bool doesSAMLAppBelongToACompany(string samlAppKey)
        {
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            try
            {
                // Links the SAML app to a provider through the 'SAML IDP' provider property, whose
                // attrVal stores the app id as text, which is why app.id is CAST to nvarchar for
                // the join. Only rows with modified = 0 are used.
                comd = new SqlCommand(@"select umds.ownerCompany from App_ThirdPartyApp app with (nolock)  join UMDSProviderProp umdsProp with (nolock) 
                                    on CAST(app.id as nvarchar)= umdsProp.attrVal
                                    join UMDSProviders umds with (nolock) on umds.id = componentNameId
                                    where app.appKey = @samlAppKey and umdsProp.attrName = 'SAML IDP' and umdsProp.modified=0");
                comd.Parameters.AddWithValue("@samlAppKey", samlAppKey);
                dt = doSelectCommand(comd);
                // The app belongs to a company only when exactly one provider row is found and its
                // ownerCompany is greater than zero; an ownerCompany of 0, no rows or several rows
                // all give false.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1 && dt.Rows[0][0] != DBNull.Value)
                {
                    var doesBelong = Convert.ToInt32(dt.Rows[0][0]) > 0;
                    log.DebugLvl("csSecurity::doesSAMLAppBelongToCompany", 20, "Associations enabled status {0}", doesBelong);
                    return (doesBelong);
                }
            }

            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::doesSAMLAppBelongToCompany", 1, "Exception: {0}", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads global parameter value based on name provided
        /// </summary>
        public string readGlobalParam(string key)
        {
            string retVal = string.Empty;
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            try
            {
                // Looks up a GXGlobalParam value by exact name.
                comd = new SqlCommand("select value from GXGlobalParam with (nolock) where name = @key");
                comd.Parameters.AddWithValue("@key", key);
                dt = doSelectCommand(comd);
                // A missing name, a NULL value, more than one match and an error all return an
                // empty string, and so does a value that really is empty; callers cannot tell
                // these apart.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1 && dt.Rows[0][0] != DBNull.Value)
                {
                    retVal = dt.Rows[0][0].ToString();
                }
            }

            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::readGlobalParam", 1, "Exception: {0}", ex.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Updates the user properties with the given XML through the stored procedure sec_performUserOperation.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="XMLrequest"></param>
        /// <param name="hashPassword"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        internal bool UpdateUserProperties(int userId, ref string XMLrequest, string hashPassword, string salt)
        {
            var log = LogUtil.getLogger(appName);
            log.DebugLvl("sec_performUserOperation", 5, "Updating user passowrd for userId: {0}", userId);

            try
            {
                // Disposing the scope without Complete rolls back any work enlisted in it, so the
                // early return and exception paths commit nothing.
                using (var scope = new TransactionScope())
                {

                    //This is the command object used to update the user
                    SqlCommand command = new SqlCommand("sec_performUserOperation")
                    {
                        CommandType = CommandType.StoredProcedure
                    };

                    // Parameter names come from the Columns_sec_performUserOperation enum member
                    // names with "@" in front, so renaming a member changes the parameter sent to
                    // the procedure.
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.autherUserId.ToString(), userId);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.origCCId.ToString(), 2);

                    SqlParameter xmlParam = null;
                    // The XML parameter is InputOutput, so the same parameter carries the request
                    // in and the procedure's response out.
                    xmlParam = command.Parameters.Add("@" + Columns_sec_performUserOperation.xmlText.ToString(), SqlDbType.Xml);
                    xmlParam.Direction = ParameterDirection.InputOutput;
                    xmlParam.Value = XMLrequest;
                    // operationType is always sent as 3, and origCCId above as 2.
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.operationType.ToString(), 3);

                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.createdefaultUserGroup.ToString(), 0);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.createdefaultClientGroup.ToString(), 0);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.isCmdLine.ToString(), 1);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.hashPassword.ToString(), hashPassword);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.userSalt.ToString(), salt);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.isRequestForReplication.ToString(), 0);
                    command.Parameters.AddWithValue("@" + Columns_sec_performUserOperation.isReturnCursor.ToString(), 0);

                    // The select helper is used only to run the procedure; its returned table is
                    // ignored and the result is read from the output parameter.
                    doSelectCommand(command);

                    // xmlParam cannot be null here, so in practice only a DBNull output means
                    // failure.
                    if (xmlParam != null && xmlParam.Value != DBNull.Value)
                    {
                        XMLrequest = xmlParam.Value.ToString();
                        log.DebugLvl("sec_performUserOperation", 5, "sec_performUserOperation output - {0}", XMLrequest);
                    }
                    else
                    {
                        log.DebugLvl("sec_performUserOperation", 1, "Error executing sec_performUserOperation - {0}", XMLrequest);
                        return false;
                    }
                    // Complete is reached only after the output has been copied into XMLrequest,
                    // so a committed transaction always comes with an updated ref value.
                    scope.Complete();
                }               
            }
            catch (Exception ex)
            {
                log.logException("sec_performUserOperation", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the groups of the user associated with login
        /// </summary>
        /// <param name="loginName"></param>
        /// <returns></returns>
        internal DataTable GetGroupsForTheUser(string loginName)
        {
            // Returns the id and name of each group the login belongs to, limited to groups from
            // the same UMDS provider as the user.
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            try
            {
                // Matching G.umdsProviderId to U.umDSproviderId drops memberships in groups that
                // belong to a different provider.
                comd = new SqlCommand("Select G.id, G.name FROM UMUserGroup UG WITH(NOLOCK) JOIN UMUsers U WITH(NOLOCK) ON U.id = UG.userId AND U.login = @login JOIN UMGroups G WITH(NOLOCK) ON G.id = UG.groupId AND G.umdsProviderId = U.umDSproviderId")
                {
                    CommandType = CommandType.Text
                };
                comd.Parameters.AddWithValue("@login", loginName);
                // If the query throws, the method returns the empty DataTable created above; if
                // doSelectCommand returns null, that null is returned.
                dt = doSelectCommand(comd);
            }
            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::GetGroupsForTheUser", 1, "Exception: {0}", ex.ToString());
            }
            return dt;
        }

        /// <summary>
        /// Get salt and hashPassword of the enabled user associated with login
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="salt"></param>
        /// <param name="hashPassword"></param>
        internal void GetSaltAndHashPasswordForTheUser(string loginName, out string salt, out string hashPassword)
        {
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            // Both outputs are set to empty before the try, so every path leaves them assigned,
            // including errors and a missing user.
            salt = hashPassword = string.Empty;
            try
            {
                comd = new SqlCommand("SELECT salt, password FROM UMUsers WITH(NOLOCK) WHERE login = @login and enabled = 1")
                {
                    CommandType = CommandType.Text
                };
                comd.Parameters.AddWithValue("@login", loginName);
                dt = doSelectCommand(comd);

                // Values are read only when exactly one enabled user has this login; zero or
                // several rows leave both outputs empty.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                {
                    // NULL salt or password columns are left as empty strings rather than passed
                    // through.
                    if (dt.Rows[0]["salt"] != DBNull.Value)
                        salt = Convert.ToString(dt.Rows[0]["salt"]);
                    if (dt.Rows[0]["password"] != DBNull.Value)
                        hashPassword = Convert.ToString(dt.Rows[0]["password"]);

                }
            }
            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::GetSaltAndHashPasswordForTheUser", 1, "Exception: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Update user hash password, salt associated with login
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="salt"></param>
        /// <param name="hashPassword"></param>
        /// <returns></returns>
        internal bool UpdateSaltAndHashPasswordForTheUser(string loginName, string salt, string hashPassword)
        {
            // Writes the salt and password hash for every row with this login, whether or not the
            // user is enabled, and returns doCommand's result. There is no try/catch here.
            SqlCommand comd = new SqlCommand("UPDATE UMUsers SET salt = @salt, password = @hashPassword WHERE login = @loginName")
            {
                CommandType = CommandType.Text
            };
            comd.Parameters.AddWithValue("@salt", salt);
            comd.Parameters.AddWithValue("@hashPassword", hashPassword);
            comd.Parameters.AddWithValue("@loginName", loginName);
            return (doCommand(comd));

        }

        /// <summary>
        /// Returns true if AutoCreateUserFlag is enabled for the SAML App. False if not
        /// </summary>
        internal bool isAutoCreateUserFlagEnabledInSAMLApp(string samlAppKey)
        {
            DataTable dt = new DataTable();
            var log = LogUtil.getLogger();
            SqlCommand comd;
            try
            {
                // Reads the SAML app's flags and tests bit value 2.
                comd = new SqlCommand(@"select flags from App_ThirdPartyApp with(nolock) where appKey =@samlAppKey");
                comd.Parameters.AddWithValue("@samlAppKey", samlAppKey);
                dt = doSelectCommand(comd);

                // Exactly one non-NULL row is needed; an unknown key or an error returns false.
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1 && dt.Rows[0][0] != DBNull.Value)
                {
                    // For example, flags 3 or 6 give true, and 1 or 4 give false.
                    var isAutoCreateUserFlagEnabled = (Convert.ToInt32(dt.Rows[0][0]) & 2) == 2;
                    log.DebugLvl("csSecurity::isAutoCreateUserFlagEnabledInSAMLApp", 5, "Auto-create user flag status {0} in saml app having key- {1}", isAutoCreateUserFlagEnabled,samlAppKey);
                    return (isAutoCreateUserFlagEnabled);
                }
            }

            catch (Exception ex)
            {
                log.DebugLvl("csSecurity::isAutoCreateUserFlagEnabledInSAMLApp", 1, "Exception: {0}", ex.ToString());
            }
            return false;
        }
    }
}

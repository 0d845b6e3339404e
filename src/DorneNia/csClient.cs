/*
 * Reads and writes client, subclient, CommCell, user and property rows in the database for the web
 * layer. Almost every method builds one SqlCommand, either inline text with bound parameters or a
 * stored procedure, and runs it through helpers inherited from csBase such as doSelectCommand,
 * doSafeSelect, executeScalar, doCommand and readXMLFromCommand. The method then turns the first
 * row or the whole table into a scalar, list, XML string or message object. Most methods catch and
 * log exceptions and return a neutral default (0, empty string, null, false or an empty table),
 * but several have no try block and let exceptions reach the caller. A few chain together, such as
 * GetIndexingClientType, which falls back to GetAppTypeForSubClient and GetObjectStoreType, and
 * GetDM2CacheInfo, which runs GetDm2CacheTable and then ExtractDm2CacheInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Data;
using System.Xml;
using XmlManagedMsg;
using AppMsg;
using System.Linq;
using DM2ContentIndexingMsg;
using static DM2WebLib.CSGlobalConstants;


namespace DM2WebDB.DorneNia {
    /// <summary>
    /// Data-access class over the csBase helpers. It declares no instance fields of its own, and
    /// each method builds and runs its own command, so calls do not depend on one another's order.
    /// </summary>
    internal sealed class csClient : csBase {
        /// <summary>
        /// Column-name enum for client rows. Member order gives each name its ordinal value
        /// starting at 0 with r_id.
        /// </summary>
        private enum Columns {
            r_id,
            r_name,
            r_desc,
            r_netHostName,
            r_OSId,
            r_OSName,
            r_hwId,
            r_hwName,
            r_licenses,
            r_bkpEnabled,
            r_rstEnabled,
            r_deleted,
            r_priority,
            r_clientFlag,
            r_isDorneNiaer,
            r_encryption,
            r_rsaPubKey,
            r_rsaPriKeySF,
            r_releaseId,
            r_status,
            r_virtual,
            r_isLicensed,
            r_physClientId,
            r_physClientName,
            r_DCinstalled,
            r_contentIndexingEnabled,
            r_CIActivityEnabled,
            r_updateStatus,
            r_snapBackupsEnabled,
            r_snapBackupsMAInstalled,
        };
        /// <summary>
        /// The member name clientId is used as the column key in GetDestinationClient through
        /// ToString(), so renaming the member changes which column is read.
        /// </summary>
        private enum Columns_GetDstClientID {
            clientId
        }
        /// <summary>
        /// GetOEMID reads the result through Columns_GetOEMID.oemId.ToString(), so the member name
        /// must match the column the procedure returns.
        /// </summary>
        private enum Columns_GetOEMID {
            oemId
        }

        /// <summary>
        /// Column names of APP_PlanProp. The multi-name overload of
        /// GetAttributeValueFromAPP_PlanProp concatenates these members into SQL text, where each
        /// converts to its own name.
        /// </summary>
        internal enum APP_PlanProp
        {
            id,
            componentNameId,
            attrName,
            attrType,
            attrVal,
            created,
            modified
        }
        /// <summary>
        /// Column names shared by the property queries on APP_SubClientProp and APP_BackupSetProp.
        /// They are concatenated into SQL text, so each member name must equal the real column
        /// name.
        /// </summary>
        internal enum EAPPBackupSetPropTable {
            attrName,
            attrVal,
            componentNameId,
            modified
        }
        const string sqlQueryFormat = @"
declare @i_userid int
set @i_userid = (select top 1 id from umusers where [userGUID] = @userGUID AND enabled=1)
exec {0} @i_userid
";

        /// <summary>
        /// Same batch text as sqlQueryFormat, kept as a separate constant for GetCIClients. The
        /// resolved procedure name replaces {0} and the user GUID stays a bound parameter.
        /// </summary>
        const string GetCIClientsQuery = @"
declare @i_userid int
set @i_userid = (select top 1 id from umusers where [userGUID] = @userGUID AND enabled=1)
exec {0} @i_userid
";


        internal csClient() { }

        /// <summary>
        /// Builds a csClient over the same entries as an existing dbBase object, assigning every
        /// key yielded by v.dmKeys() through the indexer.
        /// </summary>
        internal csClient(dbBase v)
        {
            foreach (String key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Returns true only when the procedure name resolves and its result has at least one row.
        /// oemId is set to 0 first, so it is 0 whenever false is returned. Exceptions are logged
        /// and give false.
        /// </summary>
        internal bool GetOEMID(out int oemId) {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool ret = false;
            DataTable GetOEMIDCmd_dt = new DataTable();
            oemId = 0;

            string strSPName = "";
            // GetSPToExecute writes the procedure name into strSPName. When it returns false, the
            // method returns false at once with oemId still 0 and no query sent.
            if (!GetSPToExecute("GetOEMId", "99999999999999999999", ref strSPName)) {
                return ret;
            }

            try {
                // The resolved procedure is run with no parameters, as the text exec followed by
                // its name.
                GetOEMIDCmd_dt = doSafeSelect("exec " + strSPName);

                if (GetOEMIDCmd_dt != null && GetOEMIDCmd_dt.Rows != null && GetOEMIDCmd_dt.Rows.Count > 0) {
                    // A NULL oemId makes Convert.ToInt32 throw InvalidCastException before the
                    // assignment. The catch then leaves oemId at 0 and ret false.
                    oemId = Convert.ToInt32(GetOEMIDCmd_dt.Rows[0][Columns_GetOEMID.oemId.ToString()]);
                    ret = true;
                }
            }
            catch (Exception e) {
                log.logException("csClient::GetOEMID", e);
            }
            log.DebugLvl("csClient::GetOEMID", 5, "Got OEMID [{0}]", oemId);
            return ret;
        }


        /// <summary>
        /// Returns every row of App_commcell as id and number. Any exception is logged and null is
        /// returned, so callers must check for null rather than for an empty table.
        /// </summary>
        internal DataTable GetAllCommCellNumbers()
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                return doSafeSelect("SELECT id, number from App_commcell");
            }
            catch (Exception e)
            {
                log.logException("csClient::GetAllCommCellNumbers", e);
            }

            return null;
        }

        /// <summary>
        /// Returns 0 when the id has no row, when number is NULL (ISNULL maps it to 0) or when the
        /// query fails. A result of 0 therefore does not tell these cases apart. WITH(NOLOCK) reads
        /// without taking shared locks.
        /// </summary>
        internal int GetCommCellNumberById(int commCellId)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            int number = 0;
            try
            {
                SqlCommand getNumber = new SqlCommand("SELECT ISNULL(number, 0) from App_commcell WITH(NOLOCK) where id = @id");
                getNumber.Parameters.AddWithValue("@id", commCellId);

                DataTable numberTable = doSelectCommand(getNumber);
                if (numberTable != null && numberTable.Rows != null && numberTable.Rows.Count > 0)
                {
                    number = Convert.ToInt32(numberTable.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetCommCellNumberById", e);
            }

            log.DebugLvl("csClient::GetCommCellNumberById", 5, "Got CommCellNumber [{0}]", number);

            return number;
        }

        /*
        *   Get a valid access node from the list of clients passed in proxyClientIds
        */
        internal int GetValidLDAPAccessNode(List<int> proxyClientIds)
        {
            // Sends the whole id list as one comma-joined parameter and lets dbo.SplitIDs expand
            // it on the server. For example, [4, 9, 12] is sent as "4,9,12". The first client
            // found with either listed package id is returned; TOP 1 has no ORDER BY, so which
            // match wins is not fixed. The result is 0 when nothing matches or the query fails.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            int ClientId = 0;

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 ClientId from simInstalledPackages WITH(NOLOCK) WHERE ((simPackageID = 957 OR simPackageID = 1601) AND ClientId IN (SELECT _ID FROM dbo.SplitIDs(@clientIds)))");

                cmd.Parameters.AddWithValue("@clientIds", string.Join(",", proxyClientIds));

                DataTable accessNodeClient = doSelectCommand(cmd);
                if (accessNodeClient != null && accessNodeClient.Rows != null && accessNodeClient.Rows.Count > 0)
                {
                    ClientId = Convert.ToInt32(accessNodeClient.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetValidLDAPAccessNode", e);
            }
            log.DebugLvl("csClient::GetValidLDAPAccessNode", 5, "Retrieved access node client id [{0}]", ClientId);

            return ClientId;
        }

        /*
         * Gets the simpana release version and OS of clientId
         */
        internal DataTable GetSimpanaAndOsVersionOfClient(int clientId)
        {
            // Returns one row with releaseId, HighestSP and isWindows, where isWindows is 1 when
            // the OS Type is 'windows' and 0 otherwise. The inner joins give an empty table when
            // the client lacks an installed-package row or an OS row. TOP 1 keeps a single row
            // when the client has several package rows. Returns null when the query throws.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable dt = null;
            try
            {
                // clientId is an int formatted straight into the SQL text, so only digits and a
                // sign can enter the statement.
                dt = doSafeSelect(string.Format("SELECT TOP 1 C.releaseId, P.HighestSP,(CASE WHEN S.Type = 'windows' THEN 1 ELSE 0 END) AS 'isWindows' FROM APP_Client C WITH(NOLOCK) " +
                    "JOIN simInstalledPackages P WITH(NOLOCK) ON P.ClientId=C.id " +
                    "JOIN simOperatingSystem S WITH(NOLOCK) ON S.id = C.simOperatingSystemId WHERE C.id = {0} ORDER BY C.releaseid DESC", clientId));

            }
            catch (Exception e)
            {
                log.logException("csClient::GetVersionOfClient", e);
            }
            return dt;
        }


        /*
       * Gets if User client mapping exist
       */
        internal bool IsClientUserMappingExist(int clientId, int userId)
        {
            // True as soon as any UmclientUsermap row pairs the two ids. No row or a failed query
            // both give false. Both ids are ints formatted into the text.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            try
            {
                DataTable dt = doSafeSelect(string.Format("select 1 FROM UmclientUsermap where clientId={0} AND umuserId={1}", clientId, userId));
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::IsClientUserMappingExist", e);
            }
            // Reached only on the false path, after no row was found or the query failed.
            log.DebugLvl("csClient::IsClientUserMappingExist", 5, "USer client mapping exist for the clientId [{0}], userId [{1}]", clientId, userId);

            return false;
        }


        /// <summary>
        /// True when simInstalledPackages has at least one row for this client and package id.
        /// Otherwise, or on an exception, returns false.
        /// </summary>
        internal bool IsPackageInstalled(int clientId, int simpackageId)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            try
            {
                DataTable dt = doSafeSelect(string.Format("select 1 FROM simInstalledPackages (NOLOCK) where clientId={0} AND simpackageId={1}", clientId, simpackageId));
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::IsPackageInstalled", e);
            }
            return false;
        }


        /// <summary>
        /// Returns the client's jobResultDir, or "" when there is no row. Convert.ToString maps a
        /// NULL column to "" as well, so an empty result covers a missing client, a NULL value and
        /// a failed query.
        /// </summary>
        internal string GetJobResultDirectory(int clientId)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string JobResultDir = "";

            try
            {
                SqlCommand cmd = new SqlCommand("SELECT jobResultDir from APP_Client WITH (NOLOCK) where id = @id");

                cmd.Parameters.AddWithValue("@id", clientId);

                DataTable JobResultDirTable = doSelectCommand(cmd);
                if (JobResultDirTable != null && JobResultDirTable.Rows != null && JobResultDirTable.Rows.Count > 0)
                {
                    JobResultDir = Convert.ToString(JobResultDirTable.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetJobResultDirectory", e);
            }

            log.DebugLvl("csClient::GetJobResultDirectory", 5, "Got JobResultDir [{0}]", JobResultDir);

            return JobResultDir;
        }


        /// <summary>
        /// Reads the number of the App_commcell row with id 2 and requires exactly one row.
        /// commCellNumber is reset to 0 first. A NULL number throws inside the try and leaves the
        /// output at 0 with false returned.
        /// </summary>
        internal bool GetCommCellNumber(out int commCellNumber) {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool blHasValue = false;
            commCellNumber = 0;

            try {
                DataTable CommCellNumberTable = doSafeSelect("SELECT number from App_commcell where id = 2");

                if (CommCellNumberTable != null && CommCellNumberTable.Rows != null && CommCellNumberTable.Rows.Count == 1) {
                    commCellNumber = Convert.ToInt32(CommCellNumberTable.Rows[0][0]);
                    blHasValue = true;
                }
            }
            catch (Exception e) {
                log.logException("csClient::GetCommCellNumber", e);
            }

            log.DebugLvl("csClient::GetCommCellNumber", 5, "Got CommCellNumber [{0}]", commCellNumber);

            return blHasValue;
        }

        //Executes AppGetClientListAndInitialProps - gets clients, subclients, client groups, client groups association, user-policy association etc relevant
        //to the given userGUID.
        //userGUID is autobind.
        internal DataTable GetClients(string userGUID) {
            // Runs the resolved client-list procedure for the user identified by userGUID. An
            // empty DataTable, not null, is returned when the procedure name cannot be resolved,
            // when userGUID is null or whitespace, or when the call throws before assignment.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetClients", 5, "Received input param: userGUID [{0}]", userGUID);

            DataTable clients = new DataTable();

            string strSPName = "";
            if (!GetSPToExecute("getClientListAndInitialProps", "99999999999999999999", ref strSPName)) {
                return clients;
            }
            if (!String.IsNullOrWhiteSpace(userGUID))
            {
                try
                {
                    // The procedure name is formatted into sqlQueryFormat, while the GUID itself
                    // is bound as @userGUID rather than placed in the text.
                    SqlCommand cmd = new SqlCommand(string.Format(sqlQueryFormat, strSPName));
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@userGUID", userGUID);
                    clients = doSelectCommand(cmd);
                }
                catch (Exception e)
                {
                    log.logException("csClient::GetClients", e);
                }
            }

            return clients;
        }

        //Gets id, name, host name and GUID of all clients
        internal DataTable GetAllClients()
        {
            // Lists every client with columns aliased r_id, r_name, r_net_hostname and r_guid. On
            // an exception the freshly created empty table is returned instead of null.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            DataTable clients = new DataTable();
            try
            {
                clients = doSafeSelect("SELECT ID AS r_id, name as r_name, net_hostname as r_net_hostname, GUID as r_guid FROM APP_CLIENT WITH(NOLOCK)");
            }
            catch (Exception e)
            {
                log.logException("csClient::GetAllClients", e);
            }

            return clients;
        }

        /* Returns commcell profile data in xml format
        */
        internal string PerformGetCommCellProfileData(WebReportMsg.GetCommcellProfileReq request)
        {
            // Serialises the request to XML and hands it to wr_GetCommCellProfileData as @request.
            // readXMLFromCommand supplies the XML string returned. There is no try block, so
            // failures reach the caller.
            SqlCommand cmd = new SqlCommand("wr_GetCommCellProfileData");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@request", XMLEncoder.encode(request));

            return readXMLFromCommand(cmd);
        }


        //Executes AppGetCIClientsAndProps - gets clients, subclients with contentIndexing enabled, associated client,subclients and other user specific
        //properties relevant to the given userGUID
        //userGUID is autobind.
        internal DataTable GetCIClients(string userGUID)
        {
            // Same flow as GetClients with the content-indexing procedure. Here only null or
            // zero-length GUIDs are rejected, so a whitespace-only GUID is still sent to the
            // database.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetCIClients", 5, "Received input param: userGUID [{0}]", (userGUID == null) ? "null" : userGUID);

            DataTable clients = new DataTable();

            string strSPName = "";
            if (!GetSPToExecute("DM2GetCIClientsAndProps", "99999999999999999999", ref strSPName))
            {
                return clients;
            }

            if((userGUID != null) && (userGUID.Length > 0))
            {
                try
                {
                    SqlCommand cmd = new SqlCommand(string.Format(GetCIClientsQuery, strSPName));
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@userGUID", userGUID);
                    clients = doSelectCommand(cmd);
                }
                catch (Exception e)
                {
                    log.logException("csClient::GetCIClients", e);
                }
            }

            return clients;
        }

        /// <summary>
        /// Returns the first column of the first row from AppGetCIPreviewLocDetails as a string, or
        /// null. A missing userGuid throws inside the try, so the caller receives null rather than
        /// an exception.
        /// </summary>
        internal string GetCIPreviewLocDetails(int appID, string userGuid)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string path = null;
            try
            {
                log.DebugLvl("csClient::GetCIPreviewLocDetails", 4, "Calling SP AppGetCIPreviewLocDetails to get the restore path, userGuid[{0}], appID {1}", userGuid, appID);

                SqlCommand cmd = new SqlCommand("AppGetCIPreviewLocDetails");
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // The check runs after the command is created but before any parameter is added,
                // so no parameters are bound when it fails.
                if (string.IsNullOrEmpty(userGuid))
                {
                    throw new Exception("csClient::GetCIPreviewLocDetails:userGuid not passed.");
                }
                cmd.Parameters.AddWithValue("@i_appId", appID);
                cmd.Parameters.AddWithValue("@i_userGUID", userGuid);
                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    path = dt.Rows[0][0].ToString();
                    log.DebugLvl("csClient::GetCIPreviewLocDetails", 4, "Got response for SP GetCIPreviewLocDetails: {0}", path);
                }
                else
                {
                    log.DebugLvl("csClient::GetCIPreviewLocDetails", 1, "Unable to get preview path for  appId: {0} ", appID);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetCIPreviewLocDetails", e);
            }
            return path;
        }

        /// <summary>
        /// subclientId must be positive. The CustomException with code 1001 is thrown outside any
        /// try and reaches the caller, as do errors from doSelectCommand.
        /// </summary>
        internal DataTable GetMailboxesByPreviewStatus(List<string> mailboxGuids, int subclientId, int previewStatus)
        {
            var log = LogUtil.getLogger();

            if (subclientId <= 0)
                throw new CustomException(1001, "subclient id is not valid");

            log.DebugLvl("csClient::GetMailboxesByPreviewStatus", 4, "Calling SP [AppGetMailboxByPreviewStatus], userGuid count[{0}], appID {1}", mailboxGuids?.Count, subclientId);

            var cmd = new SqlCommand("[AppGetMailboxByPreviewStatus]");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@i_subclientid", subclientId);
            // When the GUID list is null or empty, @i_mailboxGuids is left off the command
            // entirely rather than sent as an empty string. Otherwise the GUIDs are joined with
            // commas.
            if (mailboxGuids?.Count > 0)
            {
                cmd.Parameters.AddWithValue("@i_mailboxGuids", StringUtil.JoinValues(",", mailboxGuids));
            }
            cmd.Parameters.AddWithValue("@i_previewEnabled", previewStatus);
            return doSelectCommand(cmd);
        }

        internal DataTable GetLastActivePreviewPath(List<string> smtp, int subclientId)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            if (smtp == null || smtp.Count == 0)
                throw new CustomException(1001, "SMTP addresses not passed.");

            if (subclientId <= 0)
                throw new CustomException(1001, "subclient id is not valid");

            log.DebugLvl("csClient::GetLastActiveCIPreviewPath", 4, "Calling SP APPGetLastActiveCIPreviewPath, userGuid count[{0}], appID {1}", smtp.Count, subclientId);

            SqlCommand cmd = new SqlCommand("APPGetLastActivePreviewPath");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_subclientid", subclientId);
            cmd.Parameters.AddWithValue("@i_inputList", StringUtil.JoinValues(",", smtp));
            cmd.Parameters.AddWithValue("@i_inputType", 1);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Returns net_hostname of the APP_Client row with id 2 only when exactly one row comes
        /// back; otherwise returns "". Exceptions are logged only as a level-1 stack trace and also
        /// give "".
        /// </summary>
        internal string GetCSHostName()
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            string query = string.Format("select net_hostname from APP_Client with (NOLOCK) where id=2");
            try
            {
                DataTable ret = doSafeSelect(query);
                if (ret != null && ret.Rows != null && ret.Rows.Count == 1)
                {
                    return Convert.ToString(ret.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                log.DebugLvl("csClient::GetCSHostName", 1, "Exception [{0}]", e.StackTrace);
            }

            return string.Empty;
        }

        // This function can be used instead of doSelectCommand(). It does not use gxdm2 schema  and updateId
        internal bool GetClientID(string clientName, ref int clientID)
        {
            // Looks a client id up by exact name and succeeds only when exactly one row matches.
            // With zero or several matches, or on an exception, returns false and leaves clientID
            // as passed in.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetClientID", 5, "Received input param: clientName [{0}] ", clientName);
            bool ret = false;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "select id as ClientID from APP_Client (NOLOCK) where name=@clientName";
            cmd.Parameters.AddWithValue("@clientName", clientName);
            try
            {
                DataTable clientsInfoTable = doSelectCommand(cmd);

                if (clientsInfoTable != null && clientsInfoTable.Rows != null && clientsInfoTable.Rows.Count == 1)
                {
                    // The column is read by its alias ClientID from the select list, not by its
                    // table name id.
                    clientID = Convert.ToInt32(clientsInfoTable.Rows[0]["ClientID"]);
                    ret = true;
                }
                else
                {
                    log.DebugLvl("csClient::GetClientID", 1, "No records found or more than 1 record found for clientName {0}", clientName);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientID", e);
                ret = false;
            }
            return ret;
        }

        // This function can be used instead of doSelectCommand(). It does not use gxdm2 schema and updateId
        internal bool GetClient(ref string clientHostName, ref int clientID)
        {
            // Finds a client by host name or, failing that, by id, and writes back both values on
            // an exact single match. A null host name is rewritten to "" and a non-positive id to
            // 0 before the query, and these normalised values reach the caller even when false is
            // returned.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetClient", 5, "Received input param: clientHostName [{0}], clientID[{1}]", (clientHostName == null) ? "null" : clientHostName, clientID);
            bool ret = false;

            if (clientHostName == null)
            {
                clientHostName = "";
            }
            if (clientID <= 0)
            {
                clientID = 0;
            }

            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = System.Data.CommandType.Text;
            // A non-empty host name takes priority over the id. For example, host "h1" with id 5
            // queries net_hostname = 'h1', and if that row's id is 7, clientID becomes 7.
            if (clientHostName.Length > 0)
            {
                cmd.CommandText = "select id as ClientID, name as ClientHostName from APP_Client where net_hostname=@clientHostName";
                cmd.Parameters.AddWithValue("@clientHostName", clientHostName);
            }
            else if (clientID > 0)
            {
                cmd.CommandText = "select id as ClientID, name as ClientHostName from APP_Client where id=@clientID";
                cmd.Parameters.AddWithValue("@clientID", clientID);
            }
            else
            {
                // Neither a host name nor a positive id was supplied, so there is nothing to query
                // and false is returned.
                return ret;
            }
            try
            {
                DataTable clientsInfoTable = doSelectCommand(cmd);

                if (clientsInfoTable != null && clientsInfoTable.Rows != null && clientsInfoTable.Rows.Count == 1)
                {
                    // The query matches on net_hostname but returns the name column as
                    // ClientHostName, so on success clientHostName holds the client's name column.
                    clientHostName = Convert.ToString(clientsInfoTable.Rows[0]["ClientHostName"]);
                    clientID = Convert.ToInt32(clientsInfoTable.Rows[0]["ClientID"]);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClient", e);
                ret = false;
            }
            return ret;
        }

        // This function can be used instead of doSelectCommand(). It does not use gxdm2 schema and updateId
        internal string GetClientNetHostName(int clientId)
        {
            // Returns net_hostname for a positive id that matches exactly one row, otherwise
            // string.Empty. Field<string> yields null for a NULL column, so null can also be
            // returned. There is no try block.
            string netHostName = string.Empty;

            if (clientId > 0)
            {
                SqlCommand cmd = new SqlCommand
                {
                    CommandType = System.Data.CommandType.Text,
                    CommandText = "select net_hostname as ClientHostName from APP_Client WITH (NOLOCK) where id=@clientID",
                };

                cmd.Parameters.AddWithValue("@clientID", clientId);

                DataTable clientsInfoTable = doSelectCommand(cmd);

                if (clientsInfoTable != null && clientsInfoTable.Rows != null && clientsInfoTable.Rows.Count == 1)
                {
                    netHostName = clientsInfoTable.Rows[0].Field<string>("ClientHostName");
                }
            }

            return netHostName;
        }

        internal bool GetDestinationClient(ref int clientID)
        {
            // Replaces clientID with the clientId column of the first row returned by the resolved
            // procedure for that client. A non-positive input is set to 0 and returns false
            // without a query. On failure clientID keeps its input value.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetDestinationClient", 5, "Received input param: clientID[{0}]", clientID);
            bool ret = false;

            if (clientID <= 0)
            {
                clientID = 0;
            }

            DataTable clientsInfoTable = null;
            string strSPName = string.Empty;
            if (clientID > 0)
            {
                clientsInfoTable = new DataTable();
                // Resolving the procedure name is the only step before the query. If it fails,
                // false is returned with clientID unchanged.
                if (!GetSPToExecute("DM2GetWebServerProxyClient", "99999999999999999999", ref strSPName))
                {
                    return ret;
                }
            }
            else
            {
                return ret;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(strSPName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@iClientId", clientID);
                clientsInfoTable = doSelectCommand(cmd);
                if (clientsInfoTable != null && clientsInfoTable.Rows != null && clientsInfoTable.Rows.Count > 0)
                {
                    clientID = Convert.ToInt32(clientsInfoTable.Rows[0][Columns_GetDstClientID.clientId.ToString()]);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetDestinationClient", e);
            }
            log.DebugLvl("csClient::GetDestinationClient", 5, "Got Destination ClientID [{0}]", clientID);
            return ret;
        }

        // Gets distinct cloud ids of enabled content indexing rules for the client's subclients
        internal List<int> GetLegacyCloudIds(int clientid)
        {
            // Collects the distinct cloudId values of enabled content-indexing rules whose archive
            // group matches one of the client's subclients through dataArchGrpID. If a conversion
            // throws part way through, the ids added before it stay in the returned list.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            List<int> result = new List<int>();
            DataTable res = null;
            log.DebugLvl("csClient::GetLegacyCloudIds", 5, "Received input param: clientID:[{0}]", clientid);

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT DISTINCT cloudId from archContentIndexingRules ACI  WITH(NOLOCK) 
                            INNER JOIN APP_Application App  WITH(NOLOCK) ON
                            App.dataArchGrpID = ACI.archGroupId
                            WHERE App.clientId = @clientID
                            AND ACI.enabled = 1");
                cmd.Parameters.AddWithValue("@clientID", clientid);

                res = doSelectCommand(cmd);
                if (res != null && res.Rows != null && res.Rows.Count > 0)
                {
                    foreach (DataRow row in res.Rows)
                    {
                        int cloudid = Convert.ToInt32(row["cloudId"]);
                        log.DebugLvl("csClient::GetLegacyCloudIds", 10, "Adding cloudID :[{0}]", cloudid);
                        result.Add(cloudid);
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetLegacyCloudIds", e);
            }
            return result;
        }

        internal int GetSubClientIDByGUID(string guid)
        {
            // Maps a subclient GUID to its id through a bound parameter. Returns 0 when nothing
            // matches or the query fails; several matches give the first row's id.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable retVal = null;
            log.DebugLvl("csClient::GetSubClientIDByGUID", 5, "Received input param: SubClientGUID:[{0}]", guid);
            int subclientid = 0;

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(id, 0) AS id FROM APP_Application WITH(NOLOCK) WHERE GUID = @SubClientGUID");

                cmd.Parameters.AddWithValue("@SubClientGUID", guid);

                retVal = doSelectCommand(cmd);
                if (retVal != null && retVal.Rows != null && retVal.Rows.Count > 0)
                {
                    subclientid = Convert.ToInt32(retVal.Rows[0]["id"]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetSubClientIDByGUID", e);
            }

            log.DebugLvl("csClient::GetSubClientIDByGUID", 5, "Got SubClientID [{0}] for SubClientGUID [{1}]", subclientid, guid);

            return subclientid;
        }

        internal string GetSubClientNameById(int subClientId)
        {
            // Returns the subclient name for the id, with ISNULL turning a NULL name into "".
            // Returns "" as well when no row exists or the query fails.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable retVal = null;
            log.DebugLvl("csClient::GetSubClientNameById", 5, "Received input param: SubClientID:[{0}]", subClientId);
            string subclientName = "";

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(subCLientName, '') AS subCLientName FROM APP_Application WITH(NOLOCK) WHERE id = @SubClientID");

                cmd.Parameters.AddWithValue("@SubClientID", subClientId);

                retVal = doSelectCommand(cmd);
                if (retVal != null && retVal.Rows != null && retVal.Rows.Count > 0)
                {
                    subclientName = Convert.ToString(retVal.Rows[0]["subCLientName"]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetSubClientNameById", e);
            }

            log.DebugLvl("csClient::GetSubClientNameById", 5, "Got SubClientID [{0}] for SubClientID [{1}]", subclientName, subClientId);

            return subclientName;
        }

        internal List<string> GetSubClientContentById(int subClientId, int type)
        {
            // Lists fileName values from APP_ScFilterFile for the subclient and type, keeping only
            // rows with modified = 0. ISNULL turns NULL names into "" entries rather than dropping
            // them. The list may be partial if a row fails part way through.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable retVal = null;
            log.DebugLvl("csClient::GetSubClientContentById", 5, "Received input param: SubClientID:[{0}] Type:[{1}]", subClientId, type);
            List<string> fileNameList = new List<string>();

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(fileName, '') AS fileName FROM APP_ScFilterFile WITH(NOLOCK) WHERE componentNameId = @SubClientID AND type = @SCType AND modified = 0");

                cmd.Parameters.AddWithValue("@SubClientID", subClientId);
                cmd.Parameters.AddWithValue("@SCType", type);

                retVal = doSelectCommand(cmd);
                if (retVal != null && retVal.Rows != null && retVal.Rows.Count > 0)
                {
                    foreach (DataRow file in retVal.Rows)
                    {
                        string fileName = Convert.ToString(file["fileName"]);
                        fileNameList.Add(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetSubClientContentById", e);
            }

            log.DebugLvl("csClient::GetSubClientContentById", 5, "Got SubClientID [{0}] for SubClientID [{1}]", fileNameList, subClientId);

            return fileNameList;
        }

        internal int GetSubClientIDByName(string subClientName)
        {
            // A subclient name is not tied to one client here, so several rows can match. The
            // first one is used, and with no ORDER BY which row that is depends on the server.
            // Returns 0 when nothing matches.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable retVal = null;
            log.DebugLvl("csClient::GetSubClientIDByName", 5, "Received input param: subClientName:[{0}]", subClientName);
            int subClientId = 0;

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(id, 0) AS id FROM APP_Application WITH(NOLOCK) WHERE subclientName = @SubclientName");

                cmd.Parameters.AddWithValue("@SubclientName", subClientName);

                retVal = doSelectCommand(cmd);
                if (retVal != null && retVal.Rows != null && retVal.Rows.Count > 0)
                {
                    subClientId = Convert.ToInt32(retVal.Rows[0]["id"]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetSubClientIDByName", e);
            }

            log.DebugLvl("csClient::GetSubClientIDByName", 5, "Got SubClientID [{0}] for SubclientName [{1}]", subClientId, subClientName);

            return subClientId;
        }

        internal string GetSubClientGUIDByID(int subclientId)
        {
            // Returns the subclient's GUID as text, or string.Empty when no row comes back or the
            // query fails. This query has no NOLOCK hint, unlike the neighbouring lookups.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable retVal = null;
            log.DebugLvl("csClient::GetSubClientIDByGUID", 5, "Received input param: subclientId:[{0}]", subclientId);
            string subclientGUID = string.Empty;
            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT ISNULL(guid, '') AS guid FROM APP_Application WHERE ID = @subclientId");

                cmd.Parameters.AddWithValue("@subclientId", subclientId);
                retVal = doSelectCommand(cmd);

                if (retVal != null && retVal.Rows != null && retVal.Rows.Count > 0)
                {
                    subclientGUID = Convert.ToString(retVal.Rows[0]["guid"]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetSubClientIDByGUID", e);
            }

            log.DebugLvl("csClient::GetSubClientIDByGUID", 5, "Got SubClient GUID [{0}] for SubClientID [{1}]", subclientGUID, subclientId);

            return subclientGUID;
        }

        internal string GetClientGuid(int subclientId, int commCellNumber)
        {
            // Returns the client GUID for the subclient only when the subclient's origCCId points
            // to a commcell whose number equals commCellNumber. The value is unboxed as Guid and
            // formatted in the default form, lowercase hex with hyphens. A missing row, a NULL or
            // a cast failure gives string.Empty.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::GetClientGuid", 5, "Received input param: subclientId:[{0}]", subclientId);
            string clientGuid = string.Empty;

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT C.GUID FROM APP_Application S WITH (NOLOCK) 
JOIN APP_Client C WITH (NOLOCK) ON S.clientId = C.id 
JOIN APP_CommCell D WITH (NOLOCK) ON S.origCCId = D.id 
WHERE S.id = @subclientId AND D.number = @commCellNumber");

                cmd.Parameters.AddWithValue("@subclientId", subclientId);
                cmd.Parameters.AddWithValue("@commCellNumber", commCellNumber);

                DataTable dataTbl = doSelectCommand(cmd);

                if (dataTbl != null && dataTbl.Rows != null && dataTbl.Rows.Count > 0)
                {
                    if (dataTbl.Rows[0]["GUID"] != DBNull.Value)
                    {
                        clientGuid = ((Guid)dataTbl.Rows[0]["GUID"]).ToString();
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientGuid", e);
            }

            return clientGuid;
        }

        internal string GetClientGuid(int clientId)
        {
            // Returns the GUID of the client id as lowercase hyphenated text, or string.Empty when
            // the row is missing, the GUID is NULL or the query fails.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::GetClientGuid", 5, "Received input param: subclientId:[{0}]", clientId);
            string clientGuid = string.Empty;

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT C.GUID FROM APP_Client C with (NOLOCK) WHERE id = @id");

                cmd.Parameters.AddWithValue("@id", clientId);

                DataTable dataTbl = doSelectCommand(cmd);

                if (dataTbl != null && dataTbl.Rows != null && dataTbl.Rows.Count > 0)
                {
                    if (dataTbl.Rows[0]["GUID"] != DBNull.Value)
                    {
                        clientGuid = ((Guid)dataTbl.Rows[0]["GUID"]).ToString();
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientGuid", e);
            }

            return clientGuid;
        }

        internal string GetServiceCommcellGuid(int clientId)
        {
            // Returns the csGUID of the first APP_COMMCELL row whose clientid matches, formatted
            // with ToString. Returns string.Empty when there is no row, the value is NULL or the
            // query fails.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::GetServiceCommcellGuid", 5, "Received input param: clientId:[{0}]", clientId);
            string csGuid = string.Empty;

            try
            {
                SqlCommand cmd = new SqlCommand(@"SELECT C.csGUID FROM APP_COMMCELL C with (NOLOCK) WHERE clientid = @clientid");

                cmd.Parameters.AddWithValue("@clientid", clientId);

                DataTable dataTbl = doSelectCommand(cmd);

                if (dataTbl != null && dataTbl.Rows != null && dataTbl.Rows.Count > 0)
                {
                    if (dataTbl.Rows[0]["csGUID"] != DBNull.Value)
                    {
                        csGuid = dataTbl.Rows[0]["csGUID"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetServiceCommcellGuid", e);
            }

            return csGuid;
        }

        /// <summary>
        /// Writes the first cell of the procedure's first row into respXml. Returns true even when
        /// no row comes back, leaving respXml unchanged, and false only when an exception was
        /// caught. Either id may be 0, as GetServiceCommcellWebConsoleURL passes.
        /// </summary>
        internal bool GetServiceCommcellProperties(int commcellId, ref string respXml, int commcellClientId = 0)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            string sp_GetServiceCommcellProperties = "MCC_GetServiceCommcellProperties";
            try
            {
                SqlCommand sqlQuery = new SqlCommand(sp_GetServiceCommcellProperties);
                sqlQuery.CommandType = CommandType.StoredProcedure;
                sqlQuery.Parameters.AddWithValue("@icommcellId", commcellId);
                sqlQuery.Parameters.AddWithValue("@icommcellClientId", commcellClientId); //this will be 0 or a valid value.

                DataTable dataTbl = doSelectCommand(sqlQuery);
                if (dataTbl != null && dataTbl.Rows != null && dataTbl.Rows.Count > 0)
                {
                    respXml = Convert.ToString(dataTbl.Rows[0][0]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetServiceCommcellProperties", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up by commcell client id, passing 0 for the commcell id. The XML is decoded only
        /// when non-empty; otherwise the freshly built properties object supplies webconsoleUrl.
        /// Returns false only when the properties call failed. A decode or cast failure here is not
        /// caught.
        /// </summary>
        internal bool GetServiceCommcellWebConsoleURL(int commcellClientId, ref string webConsoleUrl)
        {
            AppMsg.ServiceCommcellProperties commcellProperties = new AppMsg.ServiceCommcellProperties();
            var respXml = string.Empty;
            if (GetServiceCommcellProperties(0, ref respXml, commcellClientId) == false) //0 for commcellId
            {
                return false;
            }

            if (!string.IsNullOrEmpty(respXml))
            {
                commcellProperties = (AppMsg.ServiceCommcellProperties)XMLDecoder.ReadXml(respXml, (object)null);
            }

            // A null object or a null URL both come out as string.Empty, so success never yields a
            // null URL.
            webConsoleUrl = commcellProperties?.webconsoleUrl ?? string.Empty;
            return true;
        }

        internal DataTable GetAllClientsAndSubClients()
        {
            // Returns commcell number, subclient id and client id for every subclient whose client
            // has a 'Content Indexing Enabled' property row. Only the row's existence is tested;
            // its value and modified flag are not. An exception returns the empty table created
            // first.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            DataTable clientSubClientIdTbl = new DataTable();
            try
            {
                clientSubClientIdTbl = doSafeSelect(
                    @"SELECT C.number AS r_commCellNumber, A.id AS r_subClientId, componentNameId AS r_clientId FROM APP_ClientProp CP with(nolock) JOIN APP_Application A with(nolock) ON 
                            CP.componentNameId = A.clientId JOIN APP_CommCell C with(nolock) ON A.origCCId = C.id 
                            WHERE attrName = 'Content Indexing Enabled'"
                );

            }
            catch (Exception e)
            {
                log.logException("csClient::GetAllClientsAndSubClients", e);
            }

            return clientSubClientIdTbl;
        }

        // Calls DM2DetectClientAndSecurityChanges on cs db, compares client and user credentials, returns true of false depending on whether there are changes found in client and user credentials
        // clientCount, maxClientId, subClientCount and maxSubClientId are updated through this function as well
        internal bool IsMasterClientSubClientCacheValid(ref int clientCount, ref int maxClientID, ref int subClientCount, ref int maxSubClientID, ref long userCredChangeTime)
        {
            // Sends the caller's cached counts, maximum ids and last credential-change time to
            // DM2DetectClientAndSecurityChanges, then overwrites each ref with the procedure's
            // value unless that column is NULL. The refs are refreshed even when the cache is
            // reported invalid, so the caller can store them for the next check.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            bool bRetVal = false;
            string strSProc = "DM2DetectClientAndSecurityChanges";
            try
            {
                SqlCommand cmd = new SqlCommand(strSProc);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_ClientCount", clientCount);
                cmd.Parameters.AddWithValue("@i_MaxClientId", maxClientID);
                cmd.Parameters.AddWithValue("@i_SubClientCount", subClientCount);
                cmd.Parameters.AddWithValue("@i_MaxSubClientId", maxSubClientID);
                cmd.Parameters.AddWithValue("@i_UnixDateTimeStart", userCredChangeTime);

                DataTable dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Starts at -1 so a NULL ReturnValue is treated as invalid. Only a ReturnValue
                    // of 0 makes the method return true.
                    int ret = -1;
                    // Columns are read in this order. If a later column is missing, the exception
                    // leaves the earlier refs already updated and the method returns false.
                    if (!(dt.Rows[0]["ReturnValue"] is DBNull))
                    {
                        ret = Convert.ToInt32(dt.Rows[0]["ReturnValue"]);
                    }
                    if (!(dt.Rows[0]["CIClientCount"] is DBNull))
                    {
                        clientCount = Convert.ToInt32(dt.Rows[0]["CIClientCount"]);
                    }
                    if (!(dt.Rows[0]["CISubClientCount"] is DBNull))
                    {
                        subClientCount = Convert.ToInt32(dt.Rows[0]["CISubClientCount"]);
                    }
                    if (!(dt.Rows[0]["MaxClientId"] is DBNull))
                    {
                        maxClientID = Convert.ToInt32(dt.Rows[0]["MaxClientId"]);
                    }
                    if (!(dt.Rows[0]["MaxSubClientId"] is DBNull))
                    {
                        maxSubClientID = Convert.ToInt32(dt.Rows[0]["MaxSubClientId"]);
                    }
                    if (!(dt.Rows[0]["UpdatedDateTimeValue"] is DBNull))
                    {
                        userCredChangeTime = Convert.ToInt64(dt.Rows[0]["UpdatedDateTimeValue"]);
                    }
                    if (ret == 0)
                    {
                        bRetVal = true;
                    }
                    else
                    {
                        log.DebugLvl("csClient::IsMasterClientSubClientCacheValid", 4, string.Format("ReturnValue:[{0}], so client-subclient master table cache not valid", ret));
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::IsMasterClientSubClientCacheValid", e);
            }

            return bRetVal;
        }

        internal DataRow GetPreviewSecFieldsFromSubClientID(string subClientID)
        {
            // Returns the first row describing the subclient, with backup set, app type, client,
            // commcell id, GUID, commcell number and the 'Cloud Apps Instance Type' value, under
            // alias names taken from dmClient's column enums. The LEFT JOINs keep the subclient
            // when either related row is absent, and ISNULL then supplies 0.
            var log = LogUtil.getLogger();
            DataRow dt = null;

            try
            {
                SqlCommand ExclusionQuery = new SqlCommand(string.Format(@"SELECT A.backupSet as {0}, A.appTypeId as {1}, A.clientId as {2}, A.origCCId as {3}, A.GUID as {4}, ISNULL(B.number, 0) as {5} , ISNULL(C.attrVal, 0) as {6}
FROM APP_Application A WITH (NOLOCK) 
LEFT JOIN APP_COMMCELL B WITH (NOLOCK) ON A.origCCId = B.Id 
LEFT JOIN APP_SubClientProp C WITH(NOLOCK) ON A.id = C.componentNameId AND attrName = 'Cloud Apps Instance Type' AND C.modified = 0  
WHERE A.id = @id",
                dmClient.Columns.r_bkpSetId,
                dmClient.Columns.r_appTypeId,
                dmClient.Columns.r_clientId,
                dmClient.Columns.r_commcellId,
                dmClient.Columns.r_guid,
                dmClient.Columns.r_commCellNumber.ToString(),
                dmClient.Columns_CloudSubClients.DataType.ToString()));

                // The id arrives as a string and is bound as text, so the server converts it for
                // the comparison with A.id. A non-numeric string fails there, is caught, and null
                // is returned.
                ExclusionQuery.Parameters.AddWithValue("@id", subClientID);
                var preview = doSelectCommand(ExclusionQuery);
                if (preview != null && preview.Rows != null && preview.Rows.Count > 0)
                {
                    // The returned DataRow still belongs to its DataTable, which stays reachable
                    // through the row's Table property.
                    dt = preview.Rows[0];
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetPreviewSecFieldsFromSubClientID", e);
            }
            return dt;
        }

        internal string GetIndexServerForArchGroup(string xmlReq)
        {
            // Sends the request XML as an InputOutput Xml parameter but takes the answer from the
            // first cell of the result set, not from the parameter. An empty request throws inside
            // the try and null is returned, as for no rows or any failure.
            var log = LogUtil.getLogger();
            string resp = null;
            try
            {
                if (string.IsNullOrEmpty(xmlReq))
                {
                    throw new Exception("csClient::AppGetIndexServerForArchGroup:xmlReq not passed.");
                }
                log.DebugLvl("csClient::GetIndexServerForArchGroup", 4, "Input:{0}", xmlReq);

                var cmd = new SqlCommand("AppGetIndexServerForArchGroup");
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter param;
                param = new SqlParameter();
                param.ParameterName = "@o_xmlText";
                param.Value = xmlReq;
                param.Direction = ParameterDirection.InputOutput;
                param.SqlDbType = System.Data.SqlDbType.Xml;
                cmd.Parameters.Add(param);
                var dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    resp = Convert.ToString(dt.Rows[0][0]);
                    log.DebugLvl("csClient::GetIndexServerForArchGroup", 4, "Got response for SP AppGetIndexServerForArchGroup: {0}", resp);
                }
                else
                {
                    log.DebugLvl("csClient::GetIndexServerForArchGroup", 1, "Unable to get response for request{0}", xmlReq);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetIndexServerForArchGroup", e);
            }
            return resp;
        }

        internal DataRow GetPreviewSecFieldsForSubClient(int subClientId, string subClientGUID, int cloudId = 0)
        {
            // Passes the id, the GUID and cloudId (0 unless given) to
            // AppGetSubclientDetailsForPreview and returns the first row, or null when there is no
            // row or an exception occurs.
            var log = LogUtil.getLogger();
            DataRow dt = null;
            var sp = "AppGetSubClientDetailsForPreview";
            try
            {
                SqlCommand cmd = new SqlCommand(sp);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_subclientId", subClientId);
                cmd.Parameters.AddWithValue("@i_subclientGUID", subClientGUID);
                cmd.Parameters.AddWithValue("@i_cloudId", cloudId);

                var preview = doSelectCommand(cmd);
                if (preview != null && preview.Rows != null && preview.Rows.Count > 0)
                {
                    dt = preview.Rows[0];
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetPreviewSecFieldsForSubClient", e);
            }
            return dt;
        }

        internal AppMsg.EdgeSystemDriveTypes GetObjectStoreType(int subClientId)
        {
            // Reads the 'System Drive Type' client property for the subclient's client and parses
            // it into EdgeSystemDriveTypes. There is no try block, so query errors reach the
            // caller.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::GetObjectStoreType", 4, "Received input param: subClientId:[{0}]", subClientId);
            // default() is the enum value 0 and is returned when there is no row, when the value
            // is NULL, or when parsing fails.
            AppMsg.EdgeSystemDriveTypes objStoreType = default(AppMsg.EdgeSystemDriveTypes);

            SqlCommand cmd = new SqlCommand(@"SELECT CLP.attrVal from App_Application SC WITH(NOLOCK)
                                INNER JOIN App_Client CL WITH(NOLOCK) ON SC.ClientID = CL.ID
                                INNER JOIN APP_CLIENTPROP CLP WITH(NOLOCK) ON CLP.ComponentNameID = CL.ID and CLP.Attrname = 'System Drive Type' 
                                WHERE SC.ID = @subclientID");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@subclientId", subClientId);

            DataTable storeTypeTable = doSelectCommand(cmd);
            if (storeTypeTable != null && storeTypeTable.Rows.Count > 0)
            {
                object val = storeTypeTable.Rows[0]["attrVal"];
                if (val != DBNull.Value)
                {
                    // TryParse accepts a member name or any integer text. For example, "3" yields
                    // (EdgeSystemDriveTypes)3 whether or not a member has that value. On failure
                    // it writes the default into objStoreType.
                    Enum.TryParse(val.ToString(), out objStoreType);
                }
            }

            return objStoreType;
        }

        internal DM2WebLib.IndexingClientType GetIndexingClientType(int subClientId)
        {
            // Classifies a subclient for indexing in two stages. If an App_IndexDBInfo row with
            // idxDbEngineType 2 exists for the subclient's backup set, its type column alone
            // decides, and unmatched types become V1ZLA. Otherwise the subclient's own app type is
            // mapped, with a cloud-apps branch and a final cast from the object store type.
            // Nothing is caught here.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::GetIndexingClientType", 4, "Received input param: subClientId:[{0}]", subClientId);
            int appTypeId = 0;
            IndexingClientType clientType = IndexingClientType.Unknown;
            SqlCommand cmd = new SqlCommand(@"SELECT idxInfo.type AS appTypeId FROM App_IndexDBInfo(NOLOCK) idxInfo, App_Application(NOLOCK) App
                                    WHERE idxInfo.backupSetId = App.backupSet AND App.id = @subclientID AND idxDbEngineType = 2");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@subclientId", subClientId);

            DataTable storeTypeTable = doSelectCommand(cmd);
            // Any row at all, even one with a NULL type, selects this first mapping. A NULL leaves
            // appTypeId at 0, which reaches the final else unless one of the compared constants is
            // 0.
            if (storeTypeTable != null && storeTypeTable.Rows.Count > 0)
            {
                object val = storeTypeTable.Rows[0]["appTypeId"];
                if (val != DBNull.Value)
                {
                    appTypeId = Convert.ToInt32(val);
                }

                if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_DOCUMENTUM_RENDITION_ARCHIVE ||
                    appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_REMOTE_ARCHIVE_LOCATION)
                {
                    clientType = IndexingClientType.Documentum;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_QUICKARCHIVER)
                {
                    clientType = IndexingClientType.QuickArchiver;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_SHP_WEB_CONTENT_INDEXING)
                {
                    clientType = IndexingClientType.Edge;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_DATAARCHIVER)
                {
                    clientType = IndexingClientType.V1Exchange;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_ACS_M365_EXCHANGE_BACKUPSET)
                {
                    clientType = IndexingClientType.Livelink;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_SALESFORCE)
                {
                    clientType = IndexingClientType.Salesforce;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_FILTERINGAGENT) // file archive - recall enabled
                {
                    clientType = IndexingClientType.FileArchive;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.APPTYPE_FSAGENT) // FS Agent - recall enabled
                {
                    clientType = IndexingClientType.FileArchiveAgent;
                }
                else
                {
                    clientType = IndexingClientType.V1ZLA;
                }
            }
            else
            {
                // Fallback stage: this path also maps DOCUMENTUM and REMOTE_ARCHIVE to Documentum
                // but has no cases for the web, filtering-agent or FS-agent app types the first
                // stage handles.
                appTypeId = GetAppTypeForSubClient(subClientId);
                if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_DOCUMENTUM_RENDITION_ARCHIVE)
                {
                    clientType = IndexingClientType.Documentum;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_REMOTE_ARCHIVE_LOCATION)
                {
                    clientType = IndexingClientType.Documentum;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_QUICKARCHIVER)
                {
                    clientType = IndexingClientType.QuickArchiver;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_DATAARCHIVER)
                {
                    clientType = IndexingClientType.V1Exchange;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS)
                {
                    // For cloud-apps subclients, the 'Cloud Apps Instance Type' property of the
                    // subclient's instance chooses the client type. A missing row or an unlisted
                    // value leaves Unknown for the step below.
                    var cmdV2CloudAppIndexServer = new SqlCommand
                        (@"SELECT I.attrVal FROM APP_Application SC WITH (NOLOCK)
                        INNER JOIN APP_InstanceProp I WITH (NOLOCK)ON SC.instance = I.componentNameId AND I.attrName = 'Cloud Apps Instance Type'
                        WHERE SC.ID = @subclientID");

                    cmdV2CloudAppIndexServer.CommandType = CommandType.Text;
                    cmdV2CloudAppIndexServer.Parameters.AddWithValue("@subclientId", subClientId);
                    storeTypeTable = doSelectCommand(cmdV2CloudAppIndexServer);

                    if (storeTypeTable.Rows != null && storeTypeTable.Rows.Count > 0)
                    {
                        int apiType = 0;
                        var val = storeTypeTable.Rows[0]["attrVal"];
                        if (val != DBNull.Value)
                        {
                            apiType = Convert.ToInt32(val);
                        }
                        if (apiType == DM2WebLib.CVXmlApiTypeEnum.kAzureCloudApplications)
                        {
                            clientType = IndexingClientType.Livelink;
                        }
                        else if (apiType == DM2WebLib.CVXmlApiTypeEnum.kCloudApplications)
                        {
                            clientType = IndexingClientType.Salesforce;
                        }
                        else if (apiType == DM2WebLib.CVXmlApiTypeEnum.kAWSCloudApplications || apiType == DM2WebLib.CVXmlApiTypeEnum.kAZURECloudApplications || apiType == DM2WebLib.CVXmlApiTypeEnum.kMergedCloudApplications)
                        {
                            clientType = IndexingClientType.V1ZLA;
                        }
                        else if (apiType == DM2WebLib.CVXmlApiTypeEnum.kOpenstackCloudApplications)
                        {
                            clientType = IndexingClientType.V1Exchange;
                        }
                    }
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_ACS_M365_EXCHANGE_BACKUPSET)
                {
                    clientType = IndexingClientType.Livelink;
                }
                else if (appTypeId == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_SALESFORCE)
                {
                    clientType = IndexingClientType.Salesforce;
                }
                // Still Unknown: the object store type value is cast numerically to
                // IndexingClientType, so drive type value N becomes client type value N.
                if (clientType == IndexingClientType.Unknown)
                {
                    clientType = (IndexingClientType)GetObjectStoreType(subClientId);
                }
            }
            return clientType;
        }

        internal bool IsHealthCareObjectStore(int subclientId)
        {
            // True only when the subclient's client has an active 'System Drive Type' property
            // equal to '1' and an active 'Edge Drive Staging Machine' property, and the scalar id
            // is positive.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool ret = false;

            log.DebugLvl("csClient::IsHealthCareObjectStore", 4, "Received input subclient id: {0}", subclientId);

            SqlCommand cmd = new SqlCommand(@"SELECT CP2.id
                            FROM APP_Application APP WITH(NOLOCK)
                            INNER JOIN APP_ClientProp CP WITH(NOLOCK) ON APP.clientId = CP.componentNameId AND CP.attrName = 'System Drive Type' AND Cp.modified = 0 AND Cp.attrVal = '1'
                            INNER JOIN APP_ClientProp CP2 WITH(NOLOCK) ON APP.clientId = CP2.componentNameId AND CP2.attrName = 'Edge Drive Staging Machine' AND CP2.modified = 0 -- Staging machine set
                            WHERE APP.id = @subclientId");
            cmd.Parameters.AddWithValue("@subclientId", subclientId);
            object val = executeScalar(cmd);

            // A null scalar from a query with no rows passes the DBNull test, and
            // Convert.ToInt32(null) gives 0, so no row yields false.
            ret = (val != DBNull.Value && Convert.ToInt32(val) > 0);

            log.DebugLvl("csClient::IsHealthCareObjectStore", 4, "Return : {0}", ret.ToString());

            return ret;
        }

        internal void GetObjectStoreDetails(int subClientId, ref ObjectStoreDetails objStoreDetails)
        {
            // Fills objStoreDetails from AppGetObjectStoreDetails. Defaults are set before the
            // query: delimiter backslash, case-insensitive, threshold 0. They are replaced only
            // when exactly one row comes back, and vmDetails is written only in that case. No
            // exception handling.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            AppMsg.GetObjectStoreDetailsReq apiReq = new AppMsg.GetObjectStoreDetailsReq();
            AppMsg.GetObjectStoreDetailsResp apiResp = new AppMsg.GetObjectStoreDetailsResp();

            log.DebugLvl("csClient::GetObjectStoreDetails", 4, "Received input param: subClientId:[{0}]", subClientId);

            // The int is cast to uint unchecked by default, so a negative id wraps; for example,
            // -1 becomes 4294967295.
            apiReq.subclientId = (uint)subClientId;
            objStoreDetails.delimiter = "\\"; //default setting
            objStoreDetails.isCaseSensitive = false; //default setting
            objStoreDetails.bulkDeletedhreshold = 0;
            string request = XMLEncoder.encode(apiReq);
            SqlCommand cmd = new SqlCommand("AppGetObjectStoreDetails");

            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@inXMl", request);
            DataTable result = doSelectCommand(cmd);

            if (result != null && result.Rows != null && result.Rows.Count == 1)
            {
                // ReadXml fills the existing apiResp object, whose fields are then copied one by
                // one into the caller's struct or object.
                XMLDecoder.ReadXml(Convert.ToString(result.Rows[0][0]), apiResp);
                objStoreDetails.isCaseSensitive = apiResp.isCaseSensitive;
                objStoreDetails.delimiter = apiResp.delimiter;
                objStoreDetails.bulkDeletedhreshold = apiResp.bulkDeletedhreshold;
                objStoreDetails.vmDetails = apiResp.vmDetails;
            }
            else
            {
                log.DebugLvl("csClient::GetObjectStoreDetails", 1, "No rows found for specified sub client id: [{0}]", subClientId);
            }
        }


        internal int GetSyncWebFolderIdFromSubClient(int subclientid)
        {
            // Returns the syncWebFolderId of the first folder whose flag has bit 0x10 set, linked
            // to a syncType 1 config for this subclient. Returns 0 when there is no such row or
            // the value is NULL. The other selected columns are not read.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::GetSyncWebFolderIdFromSubClient", 4, "Received input param: subclient:[{0}]", subclientid);

            int syncWebFolderId = 0;

            SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 SF.syncWebFolderId AS syncWebFolderId, clientId AS clientId, 
                                subclientId AS subclientId, SC.syncPath AS rootGUID FROM 
                                App_SyncCloudFolder SF INNER JOIN App_SyncCloudConfig SC ON SF.syncWebFolderId = Sc.syncWebFolderId 
                                WHERE SF.flag & 0x10 <> 0 AND SC.syncType = 1 AND  SC.subclientId = @subclientId");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@subclientId", subclientid);
            DataTable ret = doSelectCommand(cmd);

            if (ret == null || ret.Rows.Count == 0)
            {
                log.DebugLvl("csClient::GetSyncWebFolderIdFromSubClient", 1, "No entry found for specified subclient id: [{0}]", subclientid);
            }
            else
            {
                object clientId = ret.Rows[0]["syncWebFolderId"];
                if (clientId != DBNull.Value)
                {
                    syncWebFolderId = Convert.ToInt32(clientId);
                }
            }

            return syncWebFolderId;
        }


        internal int GetEdgeDriveSubClient(int userId)
        {
            // Returns the subclient id of the first flagged syncType 1 folder owned by the user,
            // or 0 when none exists or the value is NULL. Exceptions are not caught.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            log.DebugLvl("csClient::getEdgeDriveSubClient", 4, "Received input param: userId:[{0}]", userId);

            int subClient = 0;

            SqlCommand cmd = new SqlCommand(@"SELECT TOP 1 SC.subclientId
                                FROM App_SyncCloudFolder SF WITH(NOLOCK)
                                INNER JOIN App_SyncCloudConfig SC WITH(NOLOCK) ON SF.syncWebFolderId = Sc.syncWebFolderId 
                                WHERE SF.ownerId = @userId 
                                AND SF.flag & 0x10 <> 0 AND SC.syncType = 1");

            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@userId", userId);
            DataTable ret = doSelectCommand(cmd);

            if (ret == null || ret.Rows.Count == 0)
            {
                log.DebugLvl("csClient::getEdgeDriveSubClient", 1, "No entry found for specified user id: [{0}]", userId);
            }
            else
            {
                object ssubClient = ret.Rows[0]["subclientId"];
                if (ssubClient != DBNull.Value)
                {
                    subClient = Convert.ToInt32(ssubClient);
                }
            }

            return subClient;
        }

        internal DataTable GetClientsOrClientGroupsForCaseManager(CvEntitiesMsg.EntityType entityType, int userId, string sortOrder, int offset, int pageSize, int holdType, string searchText, out int totalCount)
        {
            // Pages through clients or client groups visible to a case manager. The entity type
            // picks the procedure, and only the client procedure receives @i_holdType. A null
            // search text is sent as "", and the sort order goes through
            // dbBase.FormatSortDirForSQL.
            var functionName = "csClient:GetClientsOrClientGroupsForCaseManager";
            totalCount = 0;
            if (searchText == null)
                searchText = string.Empty;

            var log = LogUtil.getLogger();
            log.DebugLvl(functionName, 3, "Requested case manager Id = {0}, Entity type = {1}, Hold type = {2}, search term = [{3}], sort order = [{4}], offset = {5}, page size = {6}", userId, entityType.ToString(), holdType.ToString(), searchText, sortOrder, offset, pageSize);
            var cmd = new SqlCommand();
            cmd.CommandType = CommandType.StoredProcedure;
            if (entityType == CvEntitiesMsg.EntityType.k_EntityType_ClientGroup)
            {
                cmd.CommandText = "sec_GetClientGroupsForUser";
            }
            else
            {
                cmd.CommandText = "DM2GetCMClientsForRefCopy";
                cmd.Parameters.AddWithValue("@i_holdType", holdType);
            }

            cmd.Parameters.AddWithValue("@i_CaseManagerId", userId);
            cmd.Parameters.AddWithValue("@i_sortOrder", dbBase.FormatSortDirForSQL(sortOrder));
            cmd.Parameters.AddWithValue("@i_offset", offset);
            cmd.Parameters.AddWithValue("@i_PageSize", pageSize);
            cmd.Parameters.AddWithValue("@i_searchText", searchText);

            // Declared as BigInt, then changed to Int on the next lines, so Int is the type
            // actually sent. The parameter is InputOutput, and its value is read back after the
            // select runs.
            var totCountParam = new SqlParameter("@o_TotalCount", System.Data.SqlDbType.BigInt);
            totCountParam.Direction = System.Data.ParameterDirection.InputOutput;
            totCountParam.SqlDbType = System.Data.SqlDbType.Int;
            cmd.Parameters.Add(totCountParam);

            var searchResult = doSelectCommand(cmd);
            // A DBNull total becomes 0, so a procedure that never sets the output reports zero
            // matches.
            totalCount = totCountParam.Value != System.DBNull.Value ? Convert.ToInt32(totCountParam.Value) : 0;

            log.DebugLvl(functionName, 3, "Total records matching for given inputs is {0}. Found # {1} records at offset {2} for term [{3}].", totalCount, searchResult != null && searchResult.Rows.Count > 0 ? searchResult.Rows.Count : 0, offset, searchText);
            return searchResult;
        }

        public DataTable getClientNames(HashSet<int> listOfClientId)
        {
            // Returns id and name rows for the given client ids, aliased with dmClient's r_id and
            // r_name, or null when the set is null or empty. The ids are ints joined into an IN
            // list, so only digits, signs and commas enter the text.
            DataTable clientNameTable = null;
            if (listOfClientId != null && listOfClientId.Count > 0)
            {
                var clientIdString = string.Join(",", listOfClientId);
                clientNameTable = doSelectCommand(new SqlCommand(string.Format("SELECT Id as {0}, Name as {1} FROM APP_Client WITH(NOLOCK) WHERE Id in ({2})",
                          dmClient.Columns.r_id, dmClient.Columns.r_name, clientIdString)));
                if (clientNameTable != null && clientNameTable.Rows.Count == listOfClientId.Count)
                {
                    LogUtil.getLogger().DebugLvl("csClient:getClientNames", 4, "Got client names for Ids: {0}", clientIdString);
                }
                else
                {
                    // Works out which ids were missing for the log. For example, input {3, 5, 8}
                    // with rows for 3 and 8 logs "5". When no rows come back, clientIdString still
                    // lists every input id.
                    if (clientNameTable != null && clientNameTable.Rows.Count > 0)
                    {
                        HashSet<int> returnedClients = new HashSet<int>();
                        foreach (DataRow row in clientNameTable.Rows)
                        {
                            returnedClients.Add(Convert.ToInt32(row[dmClient.Columns.r_id.ToString()]));
                        }
                        IEnumerable<int> exceptIds = listOfClientId.Except(returnedClients);
                        clientIdString = string.Join(",", exceptIds);
                    }
                    LogUtil.getLogger().DebugLvl("csClient:getClientNames", 1, "Following clientids not present in DB: [{0}]", clientIdString);
                }
            }
            else
            {
                LogUtil.getLogger().DebugLvl("csClient:getClientNames", 1, "No input clientids supplied");
            }
            return clientNameTable;
        }

        internal bool GetClientInfo(ref string clientHostName, ref int clientID, ref int evmgrcPort)
        {
            // Like GetClient, but matches and returns net_hostname and also reads evmgrcPort.
            // Inputs are normalised the same way, and a non-empty host name takes precedence over
            // the id.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetClientInfo", 5, "Received input param: clientHostName [{0}], clientID[{1}]", (clientHostName == null) ? "null" : clientHostName, clientID);
            bool ret = false;

            if (clientHostName == null)
            {
                clientHostName = "";
            }
            if (clientID <= 0)
            {
                clientID = 0;
            }

            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = System.Data.CommandType.Text;

            if (clientHostName.Length > 0)
            {
                cmd.CommandText = "select id as ClientID, net_hostname as ClientHostName,evmgrcPort from APP_Client where net_hostname=@net_hostname";
                cmd.Parameters.AddWithValue("@net_hostname", clientHostName);
            }
            else if (clientID > 0)
            {
                cmd.CommandText = "select id as ClientID, net_hostname as ClientHostName,evmgrcPort from APP_Client where id=@clientID";
                cmd.Parameters.AddWithValue("@clientID", clientID);
            }
            else
            {
                return ret;
            }
            try
            {
                DataTable clientsInfoTable = doSelectCommand(cmd);

                if (clientsInfoTable != null && clientsInfoTable.Rows != null && clientsInfoTable.Rows.Count == 1)
                {
                    // Host name and id are assigned before the port is converted. A NULL port
                    // throws after they changed, so the caller sees new values with false
                    // returned.
                    clientHostName = Convert.ToString(clientsInfoTable.Rows[0]["ClientHostName"]);
                    clientID = Convert.ToInt32(clientsInfoTable.Rows[0]["ClientID"]);
                    evmgrcPort = Convert.ToInt32(clientsInfoTable.Rows[0]["evmgrcPort"]);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientInfo", e);
                ret = false;
            }
            return ret;
        }

        internal object GetClientInfo(string clientHostName, int clientID, int ccn)
        {

            return null;
        }

        internal GetClientPropertiesResponse GetClientProperties(GetClientPropertiesRequest propertiesRequest)
        {
            // Serialises the request, runs AppGetClientProperties and decodes the single returned
            // XML cell into the response. Zero or several rows give an empty response. On an
            // exception the response carries one error with code 1003.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            AppMsg.GetClientPropertiesResponse apiResp = new AppMsg.GetClientPropertiesResponse();

            try
            {
                string xmlText = XMLEncoder.encode(propertiesRequest);
                SqlCommand cmd = new SqlCommand("AppGetClientProperties");

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@xmlText", xmlText);
                DataTable jobOptionsResult = doSelectCommand(cmd);

                if (jobOptionsResult != null && jobOptionsResult.Rows != null && jobOptionsResult.Rows.Count == 1)
                {
                    XMLDecoder.ReadXml(Convert.ToString(jobOptionsResult.Rows[0][0]), apiResp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientProperties", e);
                apiResp.errors = new List<GenericEntityResponse>() {new GenericEntityResponse() {errorCode = 1003,
                        errorString = "Failed to fetch client properties"}};
            }

            return apiResp;
        }

        //This function gets the users from the CS database
        //return userId, userGuid, userName
        internal DataTable GetUsersDetail()
        {
            // Returns id, GUID and login for users with a positive id and a non-empty userGuid, or
            // null when the query throws.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string gettingUserQry = "select id as UserId,userGuid as UserGuid, login as UserName from UMUsers where id > 0 and (userGuid is not null and LEN(userGuid)>0)";
            try
            {
                return doSafeSelect(gettingUserQry);
            }
            catch (Exception e)
            {
                log.logException("csClient::GetUserInfo", e);
            }
            return null;
        }


        internal bool GetCSInfo(ref int commCellNumber, ref string csHostName)
        {
            // Reads the commcell number and the host name of the row with id 2 in one statement.
            // The two single-row subqueries are cross joined, so if either is missing no row comes
            // back and false is returned. Both refs are reset to 0 and "" first.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool blHasValue = false;

            try
            {
                commCellNumber = 0;
                csHostName = string.Empty;
                DataTable csInfoTable = doSafeSelect(@"SELECT B.number,A.net_hostname FROM 
                                (SELECT TOP 1 net_hostname FROM APP_Client WHERE id = 2) AS A,
                                (SELECT TOP 1 number FROM APP_CommCell WHERE id=2) AS B");

                if (csInfoTable != null && csInfoTable.Rows != null && csInfoTable.Rows.Count == 1)
                {
                    commCellNumber = Convert.ToInt32(csInfoTable.Rows[0][0]);
                    csHostName = Convert.ToString(csInfoTable.Rows[0][1]);
                    blHasValue = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetCSInfo", e);
            }

            log.DebugLvl("csClient::GetCSInfo", 5, "Got CommCellNumber [{0}],csHostName : [{1}]", commCellNumber, csHostName);

            return blHasValue;
        }

        internal bool GetAppType(ref int clientID, ref int appTypeId)
        {
            // Returns the AppType of the client's LicType 1 row in LicUsage only when exactly one
            // such row exists. A non-positive id returns false before any query, and appTypeId is
            // left untouched whenever false is returned. clientID is never changed.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::GetAppType", 5, "Received input param: clientID[{0}]", clientID);
            bool ret = false;

            if (clientID <= 0)
            {
                return false;
            }
            try
            {
                SqlCommand query = new SqlCommand("select AppType from LicUsage where LicType = 1 AND CId=@clientId");
                query.Parameters.AddWithValue("@clientId", clientID);
                DataTable appType = doSelectCommand(query);

                if (appType != null && appType.Rows != null && appType.Rows.Count == 1)
                {
                    appTypeId = Convert.ToInt32(appType.Rows[0][0]);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetAppType", e);
                ret = false;
            }
            return ret;
        }

        internal string getClientProperty(int clientid, string propertyName)
        {
            // Returns attrVal of the first matching property row, mapping NULL to "". There is no
            // modified filter or ordering, so with several rows the one chosen depends on the
            // server. A missing property and a failure both give "".
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                log.DebugLvl("csClient::getClientTimeZoneName", 5, "Received input param: clientid[{0}]", clientid);
                SqlCommand cmd = new SqlCommand("SELECT * FROM App_ClientProp WHERE ComponentNameId = @clientId AND attrName=@propertyName");
                cmd.Parameters.AddWithValue("@clientId", clientid);
                cmd.Parameters.AddWithValue("@propertyName", propertyName);
                DataTable timeZone = doSelectCommand(cmd);

                if (timeZone != null && timeZone.Rows.Count > 0)
                {
                    string propertyValue = Convert.ToString(timeZone.Rows[0]["attrVal"] != DBNull.Value ? timeZone.Rows[0]["attrVal"] : string.Empty);
                    log.DebugLvl("csClient::getClientTimeZoneName", 5, "Found property [{0}] for client with id: [{1}] and returning value: [{2}]", propertyName, clientid, propertyValue);
                    return propertyValue;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::getClientTimeZoneName", e);
            }
            return string.Empty;
        }

        internal string getClientGroupProperty(int clientgroupid, string propertyName)
        {
            // Same lookup as getClientProperty against APP_ClientGroupProp with NOLOCK: first
            // row's attrVal, NULL mapped to "", and "" when absent or on error.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                log.DebugLvl("csClient::getClientGroupProperty", 5, "Received input param: clientgroupid[{0}]", clientgroupid);
                SqlCommand cmd = new SqlCommand(@"SELECT * FROM APP_ClientGroupProp  WITH (NOLOCK) WHERE ComponentNameId = @clientgroupId AND attrName=@propertyName");
                cmd.Parameters.AddWithValue("@clientgroupId", clientgroupid);
                cmd.Parameters.AddWithValue("@propertyName", propertyName);
                DataTable prop = doSelectCommand(cmd);

                if (prop != null && prop.Rows.Count > 0)
                {
                    string propertyValue = Convert.ToString(prop.Rows[0]["attrVal"] != DBNull.Value ? prop.Rows[0]["attrVal"] : string.Empty);
                    log.DebugLvl("csClient::getClientGroupProperty", 5, "Found property [{0}] for client group with id: [{1}] and returning value: [{2}]", propertyName, clientgroupid, propertyValue);
                    return propertyValue;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::getClientGroupProperty", e);
            }
            return string.Empty;
        }

        //Get last pruned time stamp for given list of subclient IDs
        internal long GetSubClientPruneDetails(List<int> apidList)
        {
            // Calls getMailboxPruneStatus once per positive subclient id and returns the smallest
            // timestamp among those that returned a row, or -1 when none did. A null list throws
            // at apidList.Count, which lies outside the try.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            long lastPruneTimestamp = -1;
            bool isPruneStubStatus = false;
            bool isPruneMsgStatus = false;
            log.DebugLvl("csClient::GetSubClientPruneDetails", 5, "Received subclintId list of size [{0}]", apidList.Count);

            DataTable thisAPIDRes;

            string getMailboxPruneStatusSP = "getMailboxPruneStatus";

            foreach (int subclientId in apidList)
            {
                thisAPIDRes = null;
                try
                {
                    // Non-positive ids are logged and skipped. An exception for one id is logged
                    // and the loop goes on with the next id.
                    if (subclientId > 0)
                    {
                        SqlCommand sqlQuery = new SqlCommand(getMailboxPruneStatusSP);
                        sqlQuery.CommandType = CommandType.StoredProcedure;
                        sqlQuery.Parameters.AddWithValue("@i_subclientId", subclientId);
                        thisAPIDRes = doSelectCommand(sqlQuery);
                        if (thisAPIDRes != null && thisAPIDRes.Rows != null && thisAPIDRes.Rows.Count > 0)
                        {
                            isPruneStubStatus = Convert.ToBoolean(thisAPIDRes.Rows[0][0]);
                            isPruneMsgStatus = Convert.ToBoolean(thisAPIDRes.Rows[0][1]);
                            // The first timestamp seeds the minimum, and later ones can only lower
                            // it. For example, results 500 then 300 give 300. The two flags keep
                            // the last row read, not the row holding the minimum.
                            lastPruneTimestamp = (lastPruneTimestamp > -1) ? Math.Min(lastPruneTimestamp, Convert.ToInt64(thisAPIDRes.Rows[0][2])) : Convert.ToInt64(thisAPIDRes.Rows[0][2]);
                        }
                    }
                    else
                    {
                        log.DebugLvl("csClient::GetSubClientPruneDetails", 1, "Invalid subclientId:[{0}] provided", subclientId);
                    }
                }
                catch (Exception e)
                {
                    log.DebugLvl("csClient::GetSubClientPruneDetails", 1, "Could not get source pruning details for subclientID:[{0}]", subclientId);
                    log.logException("csClient::GetSubClientPruneDetails", e);
                }
            }

            if (lastPruneTimestamp >= 0)
            {
                log.DebugLvl("csClient::GetSubClientPruneDetails", 5, "Data Retention Days [{0}], Prune Stubs? [{1}], Prune Messages? [{2}] ", lastPruneTimestamp, isPruneStubStatus, isPruneMsgStatus);
            }
            else
            {
                log.DebugLvl("csClient::GetSubClientPruneDetails", 1, "Could not get source pruning details for list of subclientIDs");
            }

            return lastPruneTimestamp;
        }

        internal List<int> GetAppIdsForType(int appTypeId)
        {
            // Returns ids of subclients with the given app type whose client has a 'Content
            // Indexing Enabled' property row and whose origCCId matches an APP_CommCell row. There
            // is no DISTINCT, so a client with several such property rows repeats its subclient
            // ids.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            List<int> subclientIds = new List<int>();
            try
            {
                log.DebugLvl("csClient::GetAppIdsForType", 5, "Received input param: appTypeId[{0}]", appTypeId);
                SqlCommand cmd = new SqlCommand(@"select A.id AS subClientId from APP_Application A inner join APP_ClientProp CP ON CP.componentNameId = A.clientId 
                inner join APP_CommCell C ON A.origCCId = C.id
                WHERE attrName = 'Content Indexing Enabled' and A.[appTypeId] = @appTypeId");

                cmd.Parameters.AddWithValue("@appTypeId", appTypeId);
                DataTable clientsResultTable = doSelectCommand(cmd);

                if (clientsResultTable != null && clientsResultTable.Rows.Count > 0)
                {
                    foreach (DataRow row in clientsResultTable.Rows)
                    {
                        // The cast unboxes directly, so the id column must come back as int.
                        subclientIds.Add((int)row[0]);
                    }
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetAppIdsForType", e);
            }
            return subclientIds;
        }

        internal string GetAttributeValueFromAPP_PlanProp(int planId, string attributeName)
        {
            // Returns attrVal of the first APP_PlanProp row for the plan and attribute, or null
            // when no row exists, the value is NULL, or the query fails.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string value = null;
            try
            {
                log.DebugLvl("csClient::GetAttributeValueFromAPP_PlanProp", 5, "Received input param: planId[{0}], attributeName[{1}]", planId, attributeName);

                SqlCommand cmd;
                cmd = new SqlCommand("SELECT attrVal FROM APP_PlanProp WHERE componentNameId = @componentNameId AND attrName = @attrName");
                cmd.Parameters.AddWithValue("@componentNameId", planId);
                cmd.Parameters.AddWithValue("@attrName", attributeName);

                DataTable dtAttribute = doSelectCommand(cmd);

                if (dtAttribute != null && dtAttribute.Rows != null && dtAttribute.Rows.Count > 0)
                {
                    value = dtAttribute.Rows[0].Field<string>("attrVal");
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetAttributeValueFromAPP_PlanProp", e);
            }
            return value;
        }

        // New API to get the value for multiple entries
        internal DataTable GetAttributeValueFromAPP_PlanProp(int planId, List<string> attributeNames)
        {
            // Fetches several plan attributes in one query. The names are sent joined by commas
            // and split on the server by dbo.split with the same delimiter. For example, plan 12
            // with ["A", "B"] binds @i_attributeName = "A,B". A non-positive plan or an empty list
            // throws inside the try, so null is returned.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable retValues = null;
            string paramPlanId = "@i_componentNameId";
            string paramAttributeName = "@i_attributeName";
            string delimeter = ",";

            try
            {
                // The ?. with > 0 treats both a null list and an empty list as invalid.
                if (planId <= 0 || !(attributeNames?.Count > 0))
                {
                    throw new Exception("Invalid planId or list of attributes is empty");
                }
                string strAttributeNames = string.Join(delimeter, attributeNames.ToArray());

                log.DebugLvl("csClient::GetAttributeValueFromAPP_PlanProp", 10, string.Format("Received input param: planId[{0}]", planId) + ", list of attribute names: [" + strAttributeNames + "]");

                // One row is returned for each requested name that is found.
                var query = "SELECT " + csClient.APP_PlanProp.attrName + ", " + csClient.APP_PlanProp.attrVal + " FROM " +
                    "APP_PlanProp WHERE " + csClient.APP_PlanProp.componentNameId + " = " + paramPlanId + " " +
                    "AND " + csClient.APP_PlanProp.attrName + " IN (SELECT Data FROM dbo.split(" + paramAttributeName + ",'" + delimeter + "'))";

                log.DebugLvl("csClient::GetAttributeValueFromAPP_PlanProp", 10, "Query: [" + query + "], list of attribute names: [" + strAttributeNames + "]");

                SqlCommand cmd = new SqlCommand(query);
                cmd.Parameters.AddWithValue(paramPlanId, planId);
                cmd.Parameters.AddWithValue(paramAttributeName, strAttributeNames);

                retValues = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException("csClient::GetAttributeValueFromAPP_PlanProp", e);
            }

            return retValues;
        }

        internal DataTable GetVSAFilteredClients(List<int> clientIdList)
        {
            // Converts the id list to a DataTable with the base helper and sends it as a
            // table-valued parameter of type dbo.Identifiers. When that table is null or empty no
            // call is made and null is returned.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable resultSet = null;
            try
            {
                DataTable tbl = convertListToDataTable(clientIdList);

                if (tbl != null && tbl.Rows.Count > 0)
                {
                    var cmd = new SqlCommand("DM2DetermineVSAClients");
                    cmd.CommandType = CommandType.StoredProcedure;
                    var param1 = cmd.Parameters.AddWithValue("@i_clientIdTbl", tbl);
                    param1.SqlDbType = SqlDbType.Structured;
                    param1.TypeName = "dbo.Identifiers";
                    resultSet = doSelectCommand(cmd);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetVSAFilteredClients", e);
            }

            return resultSet;
        }

        internal DataTable GetCommCellWebServerUrls()
        {
            // Returns client id, name and the stringVal of the matching active APP_ComponentProp
            // row for each client linked to a commcell, using the fixed componentType,
            // propertyTypeId and dataType filters. Returns null on an exception.
            var log = LogUtil.getLogger();

            try
            {
                return doSelectCommand(new SqlCommand(@"SELECT C.id AS clientId, C.name AS clientName, CP.stringVal AS webServerUrls 
                    FROM APP_Client C WITH (NOLOCK) INNER JOIN APP_CommCell CC WITH (NOLOCK) ON C.id = CC.clientId 
                    INNER JOIN APP_ComponentProp CP WITH (NOLOCK) ON CC.id = CP.componentId 
                    WHERE CP.componentType = 1 AND CP.propertyTypeId = 17 AND CP.dataType = 1 AND CP.modified = 0"));
            }
            catch (Exception e)
            {
                log.logException("csClient::GetCommcellWebServers", e);
            }

            return null;
        }

        /*
         *Set Client  Group property in CS database
         */
        public bool SetClientGroupProperty(int clientGroupId, string propertyName, string value)
        {
            // Upsert in one batch: updates the active row (modified = 0) for this group and name
            // if one exists, otherwise inserts one with attrType "1" and created set from
            // dbo.GetUnixTime(GETUTCDATE()). The result of doCommand is returned, or false after
            // an exception.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            try
            {
                log.DebugLvl("csClient::SetClientGroupProperty", 5, "Received input param: clientGroupId:[{0}], propertyName:[{1}], value:[{2}]", clientGroupId, (propertyName == null) ? "null" : propertyName, (value == null) ? "null" : value);

                SqlCommand cmd = new SqlCommand(@"IF EXISTS (select * from APP_ClientGroupProp where componentNameId = @clientGroupId and attrName = @attrName and modified = 0) BEGIN
UPDATE APP_ClientGroupProp SET attrVal = @attrValue WHERE componentNameId = @clientGroupId and attrName = @attrName and modified = 0
END ELSE BEGIN
insert into APP_ClientGroupProp (componentNameId, attrName, attrType, attrVal, created, modified)
values (@clientGroupId, @attrName, @attrType, @attrValue, dbo.GetUnixTime(GETUTCDATE()), 0)
END");

                cmd.Parameters.AddWithValue("@clientGroupId", clientGroupId);
                cmd.Parameters.AddWithValue("@attrName", propertyName);
                cmd.Parameters.AddWithValue("@attrValue", value);
                cmd.Parameters.AddWithValue("@attrType", "1");

                return doCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException("csClient::SetClientGroupProperty", e);
                return false;
            }
        }

        public bool SetClientProperty(int clientId, string propertyName, string value)
        {
            // Same upsert as SetClientGroupProperty against APP_ClientProp, with ccpId set to 0 on
            // insert. Only rows with modified = 0 are updated, so other rows for the same name are
            // left alone.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            try
            {
                log.DebugLvl("csClient::SetClientProperty", 5, "Received input param: clientid:[{0}], propertyName:[{1}], value:[{2}]", clientId, (propertyName == null) ? "null" : propertyName, (value == null) ? "null" : value);

                SqlCommand cmd = new SqlCommand(@"IF EXISTS (select * from APP_ClientProp where componentNameId = @clientId and attrName = @attrName and modified = 0) BEGIN
UPDATE APP_ClientProp SET attrVal = @attrValue WHERE componentNameId = @clientId and attrName = @attrName and modified = 0
END ELSE BEGIN
insert into APP_ClientProp (componentNameId, attrName, attrType, attrVal, created, modified, ccpId)
values (@clientId, @attrName, @attrType, @attrValue, dbo.GetUnixTime(GETUTCDATE()), 0, 0)
END");

                cmd.Parameters.AddWithValue("@clientId", clientId);
                cmd.Parameters.AddWithValue("@attrName", propertyName);
                cmd.Parameters.AddWithValue("@attrValue", value);
                cmd.Parameters.AddWithValue("@attrType", "1");

                return doCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException("csClient::SetClientProperty", e);
                return false;
            }
        }

        internal bool UpdateUMUsersFlagsProperty(int userId, int flags)
        {
            // Bitwise OR adds bits and never clears them. For example, stored flags 0x1 with input
            // 0x4 become 0x5, and repeating the call changes nothing.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            try
            {
                log.DebugLvl("csClient::UpdateUMUsersFlagsProperty", 5, "Received input param: userId:[{0}], flags:[{1}]", userId, flags);

                SqlCommand cmd = new SqlCommand(@"UPDATE UMUsers SET flags = flags | @flags WHERE id = @userId");

                cmd.Parameters.AddWithValue("@userId", userId);
                cmd.Parameters.AddWithValue("@flags", flags);

                return doCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException("csClient::UpdateUMUsersFlagsProperty", e);
                return false;
            }
        }

        internal DataTable GetInactiveVirtualExchangeSubclientForUser(string userGuid)
        {
            // Returns subclients where the user's USERMAILBOX rows are all inactive (modified !=
            // 0), excluding any subclient that still has an active row for the user. The mailbox
            // type is an int formatted into the text, while the GUID is bound.
            var logger = LogUtil.getLogger();

            var query = new StringBuilder();
            query.AppendFormat("select distinct subclientId " +
                                                "From APP_EmailConfigPolicyAssoc(NOLOCK) " +
                                                "where mailBoxType = {0} " +
                                                "AND userGuid = @guid " +
                                                "AND modified != 0 " +
                                                "AND subclientId not in " +
                                                " (select subclientId " +
                                                "From APP_EmailConfigPolicyAssoc(NOLOCK) " +
                                                "where mailBoxType = {0} " +
                                                "AND userGuid = @guid " +
                                                "AND modified = 0)", (int)IdaMsg.MailboxType.USERMAILBOX);

            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@guid", userGuid);
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = query.ToString();
            return doSelectCommand(cmd);
        }

        internal DataTable GetExchangeBackupSetTypes(int cloudId)
        {
            // Runs AppGetExchangeBackupsetType for the cloud id and returns its table. Exceptions
            // are not caught.
            var cmd = new SqlCommand("AppGetExchangeBackupsetType");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
            return doSelectCommand(cmd);
        }

        internal ApiMsg.GetAssociatedClientListResp GetClientsWithPackageIds(string packageIds)
        {
            // Returns clients that have any of the comma-separated package ids installed with one
            // of the listed operation types and none of status bits 0x26 set, ordered by name. The
            // response and its list are always non-null; a failure part way through leaves the
            // clients added so far.
            var response = new ApiMsg.GetAssociatedClientListResp()
            {
                clients = new List<CvEntitiesMsg.ClientEntity>()
            };

            try
            {
                var cmd = new SqlCommand()
                {
                    CommandType = CommandType.Text,
                    CommandText = "SELECT DISTINCT S.ClientId, C.name, c.net_hostname " +
                                    "FROM  simInstalledPackages S WITH (NOLOCK) " +
                                    "INNER JOIN APP_Client C WITH (NOLOCK) ON S.ClientId =C.id " +
                                    " WHERE simPackageID IN (SELECT _ID FROM dbo.SplitIDs(@packageIds)) " +
                                    "AND optype IN ('Install', 'Reinstall', 'Release Upgrade', 'Package Sync') " +
                                    " AND (C.status &  0x26)=0 " +
                                    " ORDER BY C.name"
                };
                cmd.Parameters.AddWithValue("@packageIds", packageIds);

                var table = doSelectCommand(cmd);

                if (table?.Rows?.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        int clientId;
                        // Rows whose ClientId does not parse to a positive int get 0 and are
                        // skipped below.
                        clientId = (int.TryParse(Convert.ToString(row["ClientId"]), out clientId)) ? clientId : 0;

                        var clientName = Convert.ToString(row["name"]);
                        var hostName = Convert.ToString(row["net_hostname"]);

                        if (clientId > 0)
                        {
                            var client = new CvEntitiesMsg.ClientEntity()
                            {
                                clientId = clientId,
                                clientName = clientName,
                                hostName = hostName
                            };
                            response.clients.Add(client);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csClient::GetClientsWithPackageIds", ex);
            }

            return response;
        }


        internal DataTable GetVirtualExchangeSubClientsForUser(List<string> userGuids, SearchProviderSubType subType = SearchProviderSubType.PRIMARY, bool onlyactive = true)
        {
            // Builds a distinct-select on App_EmailConfigPolicyAssoc. PRIMARY filters on
            // USERMAILBOX and also accepts rows discovered by type; any other subtype filters on
            // the offline and online mailbox types. When PRIMARY has users, userGuid is selected
            // too, and the result is filtered to those users and grouped by userGuid and
            // subClientId.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            var types = new List<int>();
            var fields = new List<string> { "subClientId" };
            var addDiscoverType = false;

            if (subType == SearchProviderSubType.PRIMARY)
            {
                types.Add((int)IdaMsg.MailboxType.USERMAILBOX);
                addDiscoverType = true;
                if (userGuids != null && userGuids.Count > 0)
                {
                    fields.Add("userGuid");
                }
            }
            else
            {
                types.Add((int)IdaMsg.MailboxType.OFFLINEUSERMAILBOX);
                types.Add((int)IdaMsg.MailboxType.ONLINEUSERMAILBOX);
            }


            log.DebugLvl("GetVirtualExchangeSubClientsForUser", 2, "Executing CS db call to get virtual exchange subclients for users [{0}]: subType:[{1}]",
                StringUtil.JoinValues(",", userGuids), subType);
            var cmd = new SqlCommand();
            List<string> whereClause = new List<string>();
            // The helper is given the type list, the column and the "type" prefix. The conditions
            // it leaves in whereClause are joined with OR, and an empty list falls back to "1 =
            // 0", which matches nothing.
            this.buildWhereClauseWithValues(types, "conf.mailBoxType", whereClause, cmd, "type");

            var query = new StringBuilder();
            query.Append("select distinct " + string.Join(",", fields)
                    + " from App_EmailConfigPolicyAssoc(NOLOCK) conf ");

            query.AppendFormat(" WHERE ( " + ((whereClause.Count > 0) ? string.Join(" OR ", whereClause) : " 1 = 0 "));

            // The discoverByType test sits inside the same parentheses as the type conditions, so
            // it is ORed with them, and the modified and user filters below apply to both.
            if (addDiscoverType)
            {
                query.Append(string.Format(" OR discoverByType = {0}", (int)IdaMsg.AppDiscoverType.APP_DISCOVER_NEW_STORE_PROVIDER));
            }

            query.Append(")");

            if (onlyactive)
            {
                query.AppendFormat(" AND conf.modified = 0 ");
            }
            // User filtering happens only for PRIMARY. For other subtypes the user list affects
            // nothing but the log line.
            if (userGuids != null && userGuids.Count > 0 && subType == SearchProviderSubType.PRIMARY)
            {
                // Dashes are replaced with X to match how GUIDs are stored in this table. For
                // example, "ab-cd" becomes "abXcd". The joined list is bound as @guids.
                userGuids = userGuids.Select(u => u.Replace("-", "X")).ToList();
                var gStr = StringUtil.ToCommaSepValue(userGuids, t => t);

                query.AppendFormat(" AND conf.userGuid in (select data from dbo.SplitString(@guids, ',')) GROUP BY userGuid, subClientId", gStr);
                cmd.Parameters.AddWithValue("@guids", gStr);
            }
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = query.ToString();
            return doSelectCommand(cmd);
        }

        internal DataTable GetMigratedSubclientID(string appGuid)
        {
            // Returns ids of subclients with an active 'MigratedFromClassic_AppGUID' property
            // equal to the given GUID. Exceptions are not caught.
            var logger = LogUtil.getLogger();
            logger.DebugLvl("csClient::GetMigratedSubclientID", 5, "Received input param: appGuid: {0}", appGuid);
            var cmd = new SqlCommand
            {
                CommandType = CommandType.Text,
                CommandText = "select distinct componentNameId From APP_SubClientProp(NOLOCK) Where attrName = 'MigratedFromClassic_AppGUID' and modified = 0 and attrVal = @appGuid"
            };
            cmd.Parameters.AddWithValue("@appGuid", appGuid);
            return doSelectCommand(cmd);
        }

        internal DataTable GetVirtualExchangeSubClients(SearchProviderSubType subType, bool onlyActive = true)
        {
            // Passes no users, so the query selects only subClientId and applies no user filter.
            return GetVirtualExchangeSubClientsForUser(null, subType, onlyActive);
        }

        internal IdaMsg.MailboxType? GetVirtualExchangeMailboxType(int subclientId)
        {
            // Returns the first distinct non-zero mailboxType for the subclient. ISNULL(...)<>0
            // excludes NULLs, so the cast always has a value. With several distinct types the row
            // order is not fixed. When no row exists, the backup set property is consulted
            // instead.
            var logger = LogUtil.getLogger();
            logger.DebugLvl("csClient:GetVirtualExchangeMailboxType", 2, String.Format("Executing CS db call to fetch mailboxType for subclient: [{0}]", subclientId));

            IdaMsg.MailboxType? mailboxType = null;
            DataTable subClientsDataTable = null;

            var query = new StringBuilder();
            query.AppendFormat("select distinct mailboxType from App_EmailConfigPolicyAssoc(NOLOCK) conf Where conf.subClientId=@subclient and ISNULL(mailBoxType,0)<>0");
            var cmd = new SqlCommand(query.ToString());
            cmd.Parameters.AddWithValue("@subclient", subclientId);
            subClientsDataTable = doSelectCommand(cmd);
            if (subClientsDataTable != null && subClientsDataTable.Rows != null && subClientsDataTable.Rows.Count > 0)
            {
                mailboxType = (IdaMsg.MailboxType)subClientsDataTable.Rows[0].Field<int?>("mailBoxType");
            }
            else
            {
                mailboxType = GetVirtualExchangeMailboxTypeFromBackupsetProp(subclientId);
            }
            return mailboxType;
        }

        internal IdaMsg.MailboxType? GetVirtualExchangeMailboxTypeFromBackupsetProp(int subclientId)
        {
            // Reads 'Exchange OnePass BackupSet Type' from the subclient's backup set with no
            // modified filter. It returns null when there is no row or the value does not parse.
            IdaMsg.MailboxType? mailboxType = null;
            DataTable subClientsDataTable = null;

            var query = new StringBuilder();
            query.AppendFormat("select attrVal from APP_BackupSetProp(NOLOCK) where attrName ='Exchange OnePass BackupSet Type'" +
                "  and componentNameId in ( select backupSet from APP_Application(NOLOCK) where id = @subclient)");
            var cmd = new SqlCommand(query.ToString());
            cmd.Parameters.AddWithValue("@subclient", subclientId);
            subClientsDataTable = doSelectCommand(cmd);
            // for non one pass, we don't have MB type set in app_emailconfigpolicyassoc for user mailbox subclients.
            if (subClientsDataTable != null && subClientsDataTable.Rows != null && subClientsDataTable.Rows.Count > 0)
            {
                var val = subClientsDataTable.Rows[0].Field<string>("attrVal");
                IdaMsg.MailboxType mbType = 0;
                // TryParse accepts a member name or an integer string. A NULL attrVal fails to
                // parse and leaves the result null.
                if (Enum.TryParse<IdaMsg.MailboxType>(val, out mbType))
                {
                    mailboxType = mbType;
                }
            }
            return mailboxType;
        }
        internal HashSet<int> GetV2JournalSubClients()
        {
            // Returns ids of data-archiver subclients whose active backup set type is journal or
            // eDiscovery journal. The enum values are formatted as quoted strings because attrVal
            // is compared as text. The HashSet collapses duplicate ids.
            var resultset = doSelectCommand(new SqlCommand(string.Format(@"SELECT a.id SubClientId From
APP_Application A WITH(NOLOCK), APP_BackupSetProp B WITH(NOLOCK)
Where A.backupSet = B.componentNameId
AND A.appTypeId = {0}
AND B.attrName = 'Exchange OnePass BackupSet Type'
AND B.modified = 0
AND B.attrVal in('{1}', '{2}')", (int)IdaMsg.CVApptype.CV_APPTYPE_DATAARCHIVER, (int)IdaMsg.CVMBSType.Journal_Archive, (int)IdaMsg.CVMBSType.Ediscovery_Journal_Archive)));

            HashSet<int> resultIds = new HashSet<int>();
            if (resultset?.Rows?.Count > 0)
            {
                LogUtil.getLogger().DebugLvl("csClient:GetJournalTypeSubClients", 2, string.Format("# [{0}] rows found.", resultset.Rows.Count));
                foreach (DataRow row in resultset.Rows)
                {
                    resultIds.Add(Convert.ToInt32(row["SubClientId"]));
                }
            }
            else
            {
                LogUtil.getLogger().DebugLvl("csClient:GetJournalTypeSubClients", 2, "No journal sub clients found.");
            }
            return resultIds;
        }

        internal int GetAppTypeForSubClient(int subclientId)
        {
            // Returns the subclient's appTypeId, or 0 when there is no row. Field<int> throws on a
            // NULL, and with no try that exception reaches the caller.
            var logger = LogUtil.getLogger();
            logger.DebugLvl("csClient:GetAppTypeForSubClient", 2, String.Format("Executing CS db call to fetch apptype for subclient: [{0}]", subclientId));

            int appType = 0;

            var query = new StringBuilder();
            query.AppendFormat("select appTypeId from App_Application (NOLOCK) where id=@subclient");
            var cmd = new SqlCommand(query.ToString());
            cmd.Parameters.AddWithValue("@subclient", subclientId);
            var subClientsDataTable = doSelectCommand(cmd);
            if (subClientsDataTable != null && subClientsDataTable.Rows != null && subClientsDataTable.Rows.Count > 0)
            {
                appType = subClientsDataTable.Rows[0].Field<int>("appTypeId");
            }
            return appType;
        }

        internal int GetBackupSetIdForSubClient(int subclientId)
        {
            // Returns the subclient's backup set id, or 0 when no row exists. A NULL backupset
            // throws from Field<int> to the caller.
            var logger = LogUtil.getLogger();
            logger.DebugLvl("csClient:GetBackupSetIdForSubClient", 2, String.Format("Executing CS db call to fetch backupset id for subclient: [{0}]", subclientId));

            int backupsetid = 0;

            var query = new StringBuilder();
            query.AppendFormat("select backupset from App_Application (NOLOCK) where id=@subclient");
            var cmd = new SqlCommand(query.ToString());
            cmd.Parameters.AddWithValue("@subclient", subclientId);
            var subClientsDataTable = doSelectCommand(cmd);
            if (subClientsDataTable != null && subClientsDataTable.Rows != null && subClientsDataTable.Rows.Count > 0)
            {
                backupsetid = subClientsDataTable.Rows[0].Field<int>("backupset");
            }
            return backupsetid;
        }

        internal DataTable GetCoreIds(List<string> userGuids)
        {
            // Returns distinct coreId and userGuid pairs for USERMAILBOX rows of the given users.
            // The list must not be null: the Select on the next lines throws for null.
            var logger = LogUtil.getLogger();

            logger.DebugLvl("csClient:GetCoreIds", 2, String.Format("Executing CS db call to fetch coreids for users: [{0}]", StringUtil.JoinValues(",", userGuids)));

            // Converts GUIDs to the stored form with X in place of each dash, as
            // GetVirtualExchangeSubClientsForUser also does.
            List<string> userGuidsWithoutDash = userGuids.Select(guid => guid.Replace('-', 'X')).ToList();

            var cmdText = "select distinct coreId,userGuid from App_EmailConfigPolicyAssoc(NOLOCK)  ";

            List<string> whereClause = new List<string>();
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.AddWithValue("@mailBoxType", IdaMsg.MailboxType.USERMAILBOX);
            // The per-GUID conditions are ORed inside the WHERE and then ANDed with the mailbox
            // type, and an empty list gives "1 = 0". The command text from the constructor is
            // replaced at the end with the full query.
            this.buildWhereClauseWithValues(userGuidsWithoutDash, "userGuid", whereClause, cmd);
            var query = new StringBuilder();
            query.Append(cmdText);
            query.AppendFormat(" WHERE " + ((whereClause.Count > 0) ? string.Join(" OR ", whereClause) : " 1 = 0 "));
            query.AppendFormat(" AND mailBoxType = @mailBoxType");

            cmd.CommandText = query.ToString();
            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Looks up the edge client id, owner id and owner email for a flagged syncType 3 config of
        /// the client and subclient, and succeeds only on exactly one row.
        /// </summary>
        internal bool GetUserInfo(int clientId, int subClientId, ref int edgeClientId, ref int userId, ref string userEmail)
        {
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            var ret = false;

            try
            {
                log.DebugLvl("csClient::GetUserInfo", 5, "Received input param: subClientId [{0}], clientId[{1}]", subClientId, clientId);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.CommandText = @"SELECT SUB.clientId as edgeClientId, SF.ownerId as userId, U.email as userEmail
					                FROM App_SyncCloudFolder SF (NOLOCK)
					                INNER JOIN App_SyncCloudConfig SC (NOLOCK) ON SF.syncWebFolderId = SC.syncWebFolderId
					                INNER JOIN UMUsers U on U.ID = SF.ownerId  
                                    INNER JOIN APP_Application SUB on SUB.ID = 	SC.subclientId
					                WHERE 
					                SF.flag & 0x10 = 0x10  and SC.clientId = @clientId AND SC.syncType = 3 AND SC.subclientId = @subClientId";
                cmd.Parameters.AddWithValue("@clientId", clientId);
                cmd.Parameters.AddWithValue("@subClientId", subClientId);

                DataTable clientInfoTable = doSelectCommand(cmd);
                if (clientInfoTable != null && clientInfoTable.Rows != null && clientInfoTable.Rows.Count == 1)
                {
                    // Outputs are written in order: email, user id, edge client id. A NULL id
                    // throws after the earlier refs changed, so the caller can see partial values
                    // with false returned.
                    userEmail = Convert.ToString(clientInfoTable.Rows[0]["userEmail"]);
                    userId = Convert.ToInt32(clientInfoTable.Rows[0]["userId"]);
                    edgeClientId = Convert.ToInt32(clientInfoTable.Rows[0]["edgeClientId"]);

                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetUserInfo", e);
                ret = false;
            }

            return ret;
        }

        internal ApiMsg.GetSessionInfoResponse GetUserSessionInfo(string sessionGuid)
        {
            // Wraps the session GUID in a request message, runs AppGetSessionInfo and decodes the
            // single XML cell. Zero or several rows leave the response empty. An exception sets
            // error code 99 instead of propagating.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            ApiMsg.GetSessionInfoResponse apiResp = new ApiMsg.GetSessionInfoResponse();

            try
            {
                log.DebugLvl("csClient::GetUserSessionInfo", 5, "Received input param: sessionGuid [{0}]", sessionGuid);

                ApiMsg.GetSessionInfoRequest apiReq = new ApiMsg.GetSessionInfoRequest() { sessionGuid = sessionGuid };

                string request = XMLEncoder.encode(apiReq);
                SqlCommand query = new SqlCommand("AppGetSessionInfo");

                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@i_xml", request);

                DataTable sessionInfoResult = doSelectCommand(query);

                if (sessionInfoResult != null && sessionInfoResult.Rows != null && sessionInfoResult.Rows.Count == 1)
                {
                    XMLDecoder.ReadXml(Convert.ToString(sessionInfoResult.Rows[0][0]), apiResp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetUserSessionInfo", e);
                apiResp.error = new AppMsg.GenericResp() { errorCode = 99, errorMessage = "Exception Occured while retrieving GetUserSessionInfo" };
            }

            return apiResp;
        }

        internal bool GetEdgeOfflineClientInfo(int clientId, int subclientId, ref string hostName, ref int userId, ref string userGuid, ref string userName, ref string userDisplayName)
        {
            // Fills host name, owner id, GUID, login and display name for the flagged syncType 3
            // folder of this client and subclient, requiring exactly one row. As in GetUserInfo, a
            // failure part way leaves earlier refs changed.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool ret = false;
            try
            {
                log.DebugLvl("csClient::GetSubclientInfo", 5, "Received input param: subclientId [{0}]", subclientId);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"SELECT 
										CL.net_hostname as hostName,
										SF.ownerId as userId,
										USR.userGuid as userGuid,  
										USR.login as userName, 
										USR.Name as userDisplayName
					                FROM 
					                App_SyncCloudFolder SF  WITH (NOLOCK) 
					                INNER JOIN App_SyncCloudConfig SC  WITH (NOLOCK) ON SF.syncWebFolderId = Sc.syncWebFolderId 
					                INNER JOIN App_Client CL  WITH (NOLOCK) ON CL.id = SC.clientId
					                INNER JOIN UMUsers USR  WITH (NOLOCK) ON USR.id = SF.ownerId
					                WHERE SF.flag & 0x10 <> 0 AND SC.syncType = 3 AND SC.SubclientId = @subclientId AND SC.ClientId = @clientId";

                cmd.Parameters.AddWithValue("@subclientId", subclientId);
                cmd.Parameters.AddWithValue("@clientId", clientId);

                DataTable subClientInfoTable = doSelectCommand(cmd);

                if (subClientInfoTable != null && subClientInfoTable.Rows != null && subClientInfoTable.Rows.Count == 1)
                {
                    hostName = Convert.ToString(subClientInfoTable.Rows[0]["hostName"]);
                    userId = Convert.ToInt32(subClientInfoTable.Rows[0]["userId"]);
                    userGuid = Convert.ToString(subClientInfoTable.Rows[0]["userGuid"]);
                    userName = Convert.ToString(subClientInfoTable.Rows[0]["userName"]);
                    userDisplayName = Convert.ToString(subClientInfoTable.Rows[0]["userDisplayName"]);

                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetSubclientInfo", e);
                ret = false;
            }

            return ret;
        }

        internal string GetEdgeRootGUID(int subclientId)
        {
            // Returns syncpath of the first flagged syncType 1 config for the subclient. TOP 1
            // makes a found row count as exactly one. Returns string.Empty when not found or on
            // error.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string rootGUID = string.Empty;
            try
            {
                log.DebugLvl("csClient::GetEdgeRootGUID", 5, "Received input param: subclientId [{0}]", subclientId);

                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @" SELECT 
									Top 1 SC.syncpath as rootGuid
					                FROM 
					                App_SyncCloudFolder SF  WITH (NOLOCK) 
					                INNER JOIN App_SyncCloudConfig SC  WITH (NOLOCK) ON SF.syncWebFolderId = Sc.syncWebFolderId 					                
					                WHERE SF.flag & 0x10 <> 0 AND SC.syncType = 1 AND SC.SubclientId = @subclientId";

                cmd.Parameters.AddWithValue("@subclientId", subclientId);

                DataTable subClientInfoTable = doSelectCommand(cmd);

                if (subClientInfoTable != null && subClientInfoTable.Rows != null && subClientInfoTable.Rows.Count == 1)
                {
                    rootGUID = Convert.ToString(subClientInfoTable.Rows[0]["rootGuid"]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetEdgeRootGUID", e);
            }

            return rootGUID;
        }

        internal ApiMsg.GetEdgeAuditNotificationFlagsResponse GetEdgeAuditNotificationFlags(int edgeClientId)
        {
            // Sends the edge client id in an XML request to AppGetEdgeAuditNotificationFlags and
            // decodes the first row's XML. Unlike the session lookup, extra rows are tolerated. An
            // exception sets error code 99.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            ApiMsg.GetEdgeAuditNotificationFlagsResponse apiResp = new ApiMsg.GetEdgeAuditNotificationFlagsResponse();

            try
            {
                ApiMsg.GetEdgeAuditNotificationFlagsRequest apiReq = new ApiMsg.GetEdgeAuditNotificationFlagsRequest() { edgeClient = new CvEntitiesMsg.ClientEntity() { clientId = edgeClientId } };

                string request = XMLEncoder.encode(apiReq);
                SqlCommand query = new SqlCommand("AppGetEdgeAuditNotificationFlags");

                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@i_xml", request);

                DataTable result = doSelectCommand(query);

                if (result != null && result.Rows != null && result.Rows.Count > 0)
                {
                    XMLDecoder.ReadXml(Convert.ToString(result.Rows[0][0]), apiResp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetEdgeAuditNotificationFlags", e);
                apiResp.error = new AppMsg.GenericResp() { errorCode = 99, errorMessage = "Exception Occured while retrieving GetEdgeAuditNotificationFlags" };
            }

            return apiResp;
        }

        internal ApiMsg.GetEdgeAuditPolicyResponse GetEdgeAuditPolicy(int edgeClientId)
        {
            // Same request/response pattern as GetEdgeAuditNotificationFlags for
            // AppGetEdgeAuditPolicy, with errors reported as code 99 in the response.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            var apiResp = new ApiMsg.GetEdgeAuditPolicyResponse();

            try
            {
                var apiReq = new ApiMsg.GetEdgeAuditPolicyRequest() { edgeClient = new CvEntitiesMsg.ClientEntity() { clientId = edgeClientId } };

                var request = XMLEncoder.encode(apiReq);
                var query = new SqlCommand("AppGetEdgeAuditPolicy");

                query.CommandType = CommandType.StoredProcedure;
                query.Parameters.AddWithValue("@i_xml", request);

                var result = doSelectCommand(query);

                if (result != null && result.Rows != null && result.Rows.Count > 0)
                {
                    XMLDecoder.ReadXml(Convert.ToString(result.Rows[0][0]), apiResp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetEdgeAuditPolicy", e);
                apiResp.error = new AppMsg.GenericResp() { errorCode = 99, errorMessage = "Exception Occured while retrieving GetEdgeAuditPolicy" };
            }

            return apiResp;
        }

        internal AppMsg.SecurityAssociationForEntityList GetSecurityAssociationForEntity(int userId, int entityType, int entityId)
        {
            // Reads the security associations from the @xmlOut InputOutput parameter after the
            // call; the select result itself is ignored. Exceptions are logged and an empty list
            // is returned.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            var apiResp = new AppMsg.SecurityAssociationForEntityList();

            try
            {
                var query = new SqlCommand("sec_getSecurityForEntity");
                query.CommandType = CommandType.StoredProcedure;
                var retVal = new SqlParameter()
                {
                    ParameterName = "@xmlOut",
                    Value = String.Empty,
                    Direction = ParameterDirection.InputOutput,
                    SqlDbType = SqlDbType.Xml
                };

                query.Parameters.AddWithValue("@userId", userId);
                query.Parameters.AddWithValue("@entityType1", entityType);
                query.Parameters.AddWithValue("@entityId1", entityId);
                query.Parameters.Add(retVal);

                doSelectCommand(query);
                // A DBNull output is not null, so it still reaches the wrapper; String.Format
                // renders it as "", producing an empty root element.
                if (retVal.Value != null)
                {
                    // The array received as the output of the SP has no root element
                    // Wrapping it here to facilitate the decoding infrastructure
                    XMLDecoder.ReadXml(String.Format("<App_SecurityAssociationForEntityList>{0}</App_SecurityAssociationForEntityList>", retVal.Value), apiResp);
                }
            }
            catch (Exception ex)
            {
                log.logException("csClient::GetSecurityAssociationForEntityList", ex);
            }

            return apiResp;
        }

        // Queries GXGlobalParam
        /*
         * Disabled = System.Convert.ToInt32(value)
         * enabled = !System.Convert.ToInt32(value)
         * IF value missing we do not send notification otherwise we send the notification
         */
        internal bool IsEdgeAuditNotificationFeaturedDisbled()
        {
            // The query returns a row only when EnableEdgeAuditNotification equals 0, so the
            // method returns true exactly then. A missing parameter or any other value leaves
            // isEnabled at 1 and returns false, as does an error.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool ret = false;
            int isEnabled = 1;
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"SELECT TOP 1 value FROM GXGlobalParam WITH (NOLOCK) where name = @globalParam and value = 0";
                cmd.Parameters.AddWithValue("@globalParam", "EnableEdgeAuditNotification");

                var value = executeScalar(cmd);
                if (value != null)
                {
                    isEnabled = Convert.ToInt32(value);
                }

                if (isEnabled == 0)
                {
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::IsEdgeAuditNotificationFeaturedDisbled", e);
                ret = false;
            }
            return ret;
        }

        internal int GetClientIdBySubclient(int subclientId)
        {
            // Returns the client id owning the subclient, or 0 when no row is found or the query
            // fails.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            var ret = 0;

            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = @"SELECT TOP 1 clientId FROM App_Application WITH (NOLOCK) where id = @subclientId";
                cmd.Parameters.AddWithValue("@subclientId", subclientId);

                var value = executeScalar(cmd);
                if (value != null)
                {
                    ret = Convert.ToInt32(value);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientIdBySubclient", e);
            }
            return ret;
        }

        public string ConvertEntityNameToId(string xmlReq)
        {
            // Sends the request XML as an InputOutput Xml parameter to EntityNameToIdConverter and
            // returns the first result cell as text. An empty request throws inside the try, so
            // null is returned, as for no rows.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string resp = null;
            try
            {
                log.DebugLvl("csClient::ConvertEntityNameToId", 4, "Calling SP EntityNameToIdConverter to get the entityId for request{0}", xmlReq);

                var cmd = new SqlCommand("EntityNameToIdConverter");
                cmd.CommandType = CommandType.StoredProcedure;

                if (string.IsNullOrEmpty(xmlReq))
                {
                    throw new Exception("csClient::ConvertEntityNameToId:xmlReq not passed.");
                }
                SqlParameter param;
                param = new SqlParameter();
                param.ParameterName = "@var";
                param.Value = xmlReq;
                param.Direction = ParameterDirection.InputOutput;
                param.SqlDbType = System.Data.SqlDbType.Xml;
                cmd.Parameters.Add(param);
                var dt = doSelectCommand(cmd);
                if (dt != null && dt.Rows.Count > 0)
                {
                    resp = Convert.ToString(dt.Rows[0][0]);
                    log.DebugLvl("csClient::ConvertEntityNameToId", 4, "Got response for SP EntityNameToIdConverter: {0}", resp);
                }
                else
                {
                    log.DebugLvl("csClient::ConvertEntityNameToId", 1, "Unable to get the entityId for request{0}", xmlReq);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::ConvertEntityNameToId", e);
            }
            return resp;
        }

        internal string GetClientListForProxy(int userId)
        {
            // Resolves the procedure name, runs it with the user id and returns the first cell as
            // text. Returns "" when resolution fails, no row comes back or the call throws.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string clientList = "";
            DataTable clientListTable = new DataTable();

            string strSPName = string.Empty;
            clientListTable = new DataTable();
            if (!GetSPToExecute("AppGetClientListForProxy", "99999999999999999999", ref strSPName))
            {
                log.DebugLvl("csClient::ConvertEntityNameToId", 4, "Unable to fetch SP to execute");
                return clientList;
            }

            try
            {
                SqlCommand cmd = new SqlCommand(strSPName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@userId", userId);
                clientListTable = doSelectCommand(cmd);

                if (clientListTable != null && clientListTable.Rows != null && clientListTable.Rows.Count > 0)
                {
                    clientList = Convert.ToString(clientListTable.Rows[0][0]);
                    return clientList;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::ConvertEntityNameToId", e);
            }
            return clientList;
        }

        /**
         * Calls stored procedure to add storage policy to one or more client and returns response xml
         */
        internal string AddStoragePolicyForClients(string request)
        {
            // Passes the request XML to addClientProperties and returns the @o_xmlText output
            // parameter as text. A DBNull output converts to "", and an exception also leaves "".
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            log.DebugLvl("csClient::addStoragePolicyForClients", 10, "Input request for addClientProperties : " + request);

            string response = string.Empty;
            try
            {
                SqlCommand cmd = new SqlCommand("addClientProperties");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_xmlText", request);

                SqlParameter paramId = new SqlParameter("@o_xmlText", string.Empty);
                paramId.Direction = ParameterDirection.InputOutput;
                paramId.SqlDbType = System.Data.SqlDbType.Xml;
                cmd.Parameters.Add(paramId);
                doSelectCommand(cmd);
                if (paramId.Value != null)
                {
                    response = Convert.ToString(paramId.Value.ToString());
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::addStoragePolicyForClients", e);
            }

            return response;
        }

        internal bool GetDM2CacheInfo(int ClientID, out string LocationRoot, out string Username, out string Password)
        {
            // Resolves the DM2 cache folder and credentials for a client by fetching its active
            // property rows and extracting the three values. Outputs start as empty strings, and
            // true requires all three to be non-blank.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            LocationRoot = string.Empty;
            Username = string.Empty;
            Password = string.Empty;
            bool ret = false;

            log.DebugLvl("csClient::GetDM2CacheInfo", 2, "Received input param: sessionGuid [{0}]", ClientID);

            DataTable dt = GetDm2CacheTable(ClientID);

            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                ret = ExtractDm2CacheInfo(dt, out LocationRoot, out Username, out Password);
            }
            else
            {
                log.DebugLvl("csClient::GetDM2CacheInfo", 1, "No Dm2 cache access information has been found");
                ret = false;
            }

            return ret;
        }

        private DataTable GetDm2CacheTable(int ClientID)
        {
            // Returns the active rows for the three DM2Cache property names of the client, with
            // the id bound as an Int parameter. An exception is logged at level 5 and gives null,
            // which GetDM2CacheInfo treats as no rows.
            const String logFunc = "csClient:: GetDm2CacheTable";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            String paramClientId = "@componentNameId";

            SqlCommand query = new SqlCommand(
                " select attrName,attrVal" +
                " from APP_ClientProp" +
                " where attrName" +
                " in ('DM2Cache Directory'," +
                      "'DM2Cache Dir Username'," +
                      "'DM2Cache Dir Password')" +
                " and componentNameId = " + paramClientId +
                " and modified = 0"
            );
            query.Parameters.Add(paramClientId, System.Data.SqlDbType.Int);
            query.Parameters[paramClientId].Value = ClientID;
            query.CommandType = System.Data.CommandType.Text;

            DataTable dm2CacheInfoTable = null;
            try
            {
                dm2CacheInfoTable = doSelectCommand(query);
            }
            catch (Exception e)
            {
                log.DebugLvl(logFunc, LogUtil.lv5, e);
            }

            return dm2CacheInfoTable;
        }

        private bool ExtractDm2CacheInfo(DataTable dm2CacheInfoTable, out String location, out String username, out String password)
        {
            // Maps each row by attrName onto location, username or password. A later row with the
            // same name overwrites an earlier one, and unknown or blank names are ignored. Returns
            // true only when all three end up non-whitespace; for example, a directory and
            // username with no password row gives false.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool ret = false;
            location = string.Empty;
            username = string.Empty;
            password = string.Empty;

            try
            {
                foreach (DataRow dr in dm2CacheInfoTable.AsEnumerable())
                {
                    String attrName = dr.Field<String>("attrName");
                    String attrVal = dr.Field<String>("attrVal");

                    if (string.IsNullOrWhiteSpace(attrName) == false)
                    {
                        switch (attrName)
                        {
                            case "DM2Cache Directory":
                                location = attrVal;
                                break;
                            case "DM2Cache Dir Username":
                                username = attrVal;
                                break;
                            case "DM2Cache Dir Password":
                                password = attrVal;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                if ((string.IsNullOrWhiteSpace(location)) || (string.IsNullOrWhiteSpace(username)) || (string.IsNullOrWhiteSpace(password)))
                {
                    log.DebugLvl("csClient::ExtractDm2CacheInfo", LogUtil.lv2, "[Warning] Please confirm if these information are correct: {0} [{1}], {2} [{3}] or {4}",
                                    "DM2Cache Directory", location, "DM2Cache Dir Username", username, "DM2Cache Dir Password");
                    ret = false;
                }
                else
                {
                    // Only the row count, location and username are logged here; the password is
                    // left out.
                    log.DebugLvl("csClient::ExtractDm2CacheInfo", 4, "Number of rows found [{0}]", dm2CacheInfoTable.Rows.Count);
                    log.DebugLvl("csClient::ExtractDm2CacheInfo", 4, "Location found [{0}]", location);
                    log.DebugLvl("csClient::ExtractDm2CacheInfo", 4, "Username found [{0}]", username);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                log.DebugLvl("csClient::ExtractDm2CacheInfo", 1, "Exception: ", e.Message);
                ret = false;
            }
            return ret;
        }

        internal CvEntitiesMsg.GenericEntity getUserMailBoxSubClientInfo(string newExhangeFormatUserGuid)
        {
            // Builds a configured-mailbox entity from the first active row for the user GUID, or
            // returns null when there is none. applicationId is always set to 137. Field<int>
            // throws on a NULL id column, and nothing is caught here.
            CvEntitiesMsg.GenericEntity clientInformation = null;

            var sqlQuery = new SqlCommand(@"SELECT e.subClientId, e.clientId, e.backupsetId, s.instance, C.Name clientName, e.displayName
FROM APP_EmailConfigPolicyAssoc E WITH(NOLOCK)
JOIN APP_Application S  WITH(NOLOCK) ON S.id = E.subClientId 
JOIN APP_CLIENT C WITH(NOLOCK) ON S.ClientId = C.Id
WHERE E.userGuid = @UserGUID AND E.modified = 0");

            sqlQuery.CommandType = CommandType.Text;
            sqlQuery.Parameters.AddWithValue("@UserGUID", newExhangeFormatUserGuid);
            var userSubclientInfoTable = doSelectCommand(sqlQuery);
            if (userSubclientInfoTable != null && userSubclientInfoTable.Rows.Count > 0)
            {
                var r = userSubclientInfoTable.Rows[0];
                clientInformation = new CvEntitiesMsg.GenericEntity();
                clientInformation.subclientId = r.Field<int>("subClientId");
                clientInformation.clientId = r.Field<int>("clientId");
                clientInformation.backupsetId = r.Field<int>("backupsetId");
                clientInformation.instanceId = r.Field<int>("instance");
                clientInformation.clientName = r.Field<string>("clientName");
                clientInformation.applicationId = 137;
                clientInformation.userName = r.Field<string>("displayName");
                clientInformation._type_ = CvEntitiesMsg.EntityType.k_EntityType_DFConfiguredMailbox;
            }

            return clientInformation;
        }


        internal DataTable getClientNameSuggestions(string matchString, int userId, int capability, int pageSize, int startIndex, bool exactMatch)
        {
            // Passes the search text, paging values and capability to sec_GetClientSuggestions.
            // exactMatch goes through FormatBooleanForSQL before binding. Exceptions propagate.
            var sqlCmd = new SqlCommand("sec_GetClientSuggestions");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.AddWithValue("@i_UserId", userId);
            sqlCmd.Parameters.AddWithValue("@i_Capability", capability);
            sqlCmd.Parameters.AddWithValue("@i_MatchString", matchString);
            sqlCmd.Parameters.AddWithValue("@i_startIndex", startIndex);
            sqlCmd.Parameters.AddWithValue("@i_pageSize", pageSize);
            sqlCmd.Parameters.AddWithValue("@i_ExactMatch", FormatBooleanForSQL(exactMatch));

            return doSelectCommand(sqlCmd);
        }


        internal DataTable GetBackupSetGUIDs(List<int> subclientIds)
        {
            // Returns each listed subclient id with its backup set's GUID, aliased r_subClientId
            // and r_guid. The ids become helper-built parameters with prefix "id" joined by OR,
            // and an empty list gives "1 = 0", so no rows.
            var logger = LogUtil.getLogger();

            logger.DebugLvl("csClient:GetBackupSetGUIDs", 2, String.Format("Executing CS db call to fetch backupsetguids for subclients: [{0}]", StringUtil.JoinValues(",", subclientIds)));

            //getting backupsetGUID from subClientId
            var query = "select distinct A.id as r_subClientId, B.GUID as r_guid " +
                "from APP_BackupSetName B (NOLOCK) " +
                "INNER JOIN APP_Application A (NOLOCK) " +
                "ON A.backupSet  = B.id  ";

            List<string> whereClause = new List<string>();
            SqlCommand cmd = new SqlCommand(query);
            this.buildWhereClauseWithValues(subclientIds, "A.id", whereClause, cmd, "id");
            var q = new StringBuilder();
            q.Append(query);
            q.AppendFormat(" WHERE " + ((whereClause.Count > 0) ? string.Join(" OR ", whereClause) : " 1 = 0 "));

            cmd.CommandText = q.ToString();
            return doSelectCommand(cmd);
        }

        internal DataTable GetSubclientGUIDs(List<int> subclientIds)
        {
            // Same parameter scheme as GetBackupSetGUIDs, returning each listed subclient's own
            // GUID instead of its backup set's.
            var logger = LogUtil.getLogger();

            logger.DebugLvl("csClient:GetSubclientGUIDs", 2, String.Format("Executing CS db call to fetch subclientguids for subclients: [{0}]", StringUtil.JoinValues(",", subclientIds)));

            var query = "select distinct A.id as r_subClientId, A.GUID as r_guid from APP_Application A (NOLOCK) ";

            List<string> whereClause = new List<string>();
            SqlCommand cmd = new SqlCommand(query);
            this.buildWhereClauseWithValues(subclientIds, "A.id", whereClause, cmd, "id");
            var q = new StringBuilder();
            q.Append(query);
            q.AppendFormat(" WHERE " + ((whereClause.Count > 0) ? string.Join(" OR ", whereClause) : " 1 = 0 "));

            cmd.CommandText = q.ToString();
            return doSelectCommand(cmd);
        }

        internal int GetDefaultSubclient(int backupsetid)
        {
            // With one subclient in the backup set, its id is returned whatever its name. With
            // several, only a row named exactly "default" (case-sensitive) counts. With none, 0 is
            // returned. For example, rows (5,"default") and (6,"x") give 5, and a single (9,"x")
            // gives 9.
            SqlCommand query = new SqlCommand(@"SELECT id, subclientName FROM APP_Application WITH(NOLOCK) WHERE backupSet = @backupsetid ");
            query.Parameters.AddWithValue("@backupsetid", backupsetid);
            var subClientsInfoTable = doSelectCommand(query);
            var defaultSubclient = 0;
            if (subClientsInfoTable?.Rows?.Count > 0)
            {
                var r = subClientsInfoTable.Rows[0];
                if (subClientsInfoTable?.Rows.Count > 1)
                {
                    r = subClientsInfoTable.AsEnumerable().FirstOrDefault(row => row.Field<string>("subclientName") == "default");
                }
                // If no row is named "default", FirstOrDefault returns null and 0 is returned.
                defaultSubclient = r?.Field<int?>("id") ?? 0;
            }

            return defaultSubclient;
        }

        internal string GetWebServerInstallPath(int clientId)
        {
            // Returns install_dir of the client's platformType 2 row, or string.Empty when there
            // is none. Exceptions propagate.
            string webserverInstallationDir = string.Empty;
            var query = new SqlCommand("SELECT install_dir FROM APP_Platform WITH(NOLOCK) WHERE clientId = @clientId and platformType = 2");
            query.Parameters.AddWithValue("@clientId", clientId);
            DataTable installationDir = doSelectCommand(query);
            if (installationDir != null && installationDir.Rows.Count > 0)
            {
                webserverInstallationDir = Convert.ToString(installationDir.Rows[0][0]);
            }
            return webserverInstallationDir;
        }

        internal int GetEntityTypeId(string entityType)
        {
            // The unboxing cast requires the column to be int. A null or DBNull scalar leaves 0.
            int entityTypeId = 0;
            SqlCommand cmd = new SqlCommand("select entitytype from App_Entity WITH (NOLOCK) WHERE entityTypeName = @entityType");
            cmd.Parameters.AddWithValue("@entityType", entityType);
            object val = executeScalar(cmd);
            if (val != DBNull.Value && val != null)
            {
                entityTypeId = (int)val;
            }
            return entityTypeId;
        }

        internal List<int> GetStoragePolicyIdListForSubClientIdList(List<int> subClientIdsList)
        {
            // Returns the distinct dataArchGrpID values for the positive ids in the list, or null
            // on failure. A null list makes string.Join throw before the try. An empty list or one
            // with no positive ids produces "IN ()", which fails in the database and is caught,
            // giving null.
            const String logFunc = "csClient:: GetStoragePolicyIdListForSubClientIdList";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            List<int> retVal = null;

            string query = "SELECT DISTINCT dataArchGrpID " +
                                "FROM App_Application WITH(NOLOCK)" +
                            " where id IN (" +
                                string.Join(",", subClientIdsList?.Where(id => id > 0).ToList()) +
                            ")";

            log.DebugLvl(logFunc, LogUtil.lv10, "Query Storage Policy: " + query);

            try
            {
                var dt = doSelectCommand(new SqlCommand(query));
                // dataArchGrpID is read as short, so a column that is not smallint throws
                // InvalidCastException, is caught, and null is returned.
                retVal = dt?.AsEnumerable().Select(t => (int)t.Field<short>("dataArchGrpID")).ToList();
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return retVal;
        }

        internal DataTable GetSimOsId(int clientId)
        {
            // Returns the client's simOperatingSystemId with an isWindows column of 1 when the OS
            // type is 'windows', else 0. Column names come from the DM2WebLib names and the id is
            // bound as @id. Returns null on error.
            const String logFunc = "csClient:: GetSimOsId";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable dataTable = null;
            String paramId = "@id";

            try
            {
                string query = string.Format(
                    "SELECT C.{0}, " +
                        "(CASE" +
                            "\r\n\t" + "WHEN S.{1} = 'windows' THEN 1"+
			                "\r\n\t" + "ELSE 0"+
                        "\r\n" + "END) AS '{2}'\r\n" +
                    "FROM APP_Client C WITH(NOLOCK)" +
                        "\r\n" + "JOIN simOperatingSystem S WITH(NOLOCK) ON S.id = C.simOperatingSystemId" +
                        "\r\n" + "WHERE C.id = {3}",
                    DM2WebLib.EAppClient.simOperatingSystemId,
                    DM2WebLib.ESimOperatingSystem.Type,
                    DM2WebLib.EAppClient.isWindows,
                    paramId);

                log.DebugLvl(logFunc, LogUtil.lv10, "Query simOperatingSystemId: " + query);
                SqlCommand cmd = new SqlCommand(query)
                {
                    CommandType = CommandType.Text
                };
                cmd.Parameters.AddWithValue(paramId, clientId);
                dataTable = doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return dataTable;
        }

        internal int GetSubclientIdForUsrMBox(int clientId)
        {
            // Returns a subclient id holding an active USERMAILBOX row for the client.
            // executeScalar takes the first distinct value, so with several the choice is not
            // fixed. Returns 0 when none is found or on error.
            const String logFunc = "csClient:: GetSubclientIdForUsrMBox";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            int subclientId = 0;
            String paramId = "@id";
            String paramMBType = "@MBType";

            try
            {
                String query = String.Format(
                    "SELECT DISTINCT " + DM2WebLib.EAPPEmailConfigPolicyAssoc.subClientId +
                    " FROM APP_EmailConfigPolicyAssoc WITH(NOLOCK)" +
                    " WHERE " + DM2WebLib.EAPPEmailConfigPolicyAssoc.clientId + " = " + paramId +
                      "  AND " + DM2WebLib.EAPPEmailConfigPolicyAssoc.mailBoxType + " = " + paramMBType +
                      "  AND " + DM2WebLib.EAPPEmailConfigPolicyAssoc.modified + " = 0 " +
                    "");
                log.DebugLvl(logFunc, LogUtil.lv10, "Query APP_EmailConfigPolicyAssoc: " + query);
                SqlCommand cmd = new SqlCommand(query);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue(paramId, clientId);
                cmd.Parameters.AddWithValue(paramMBType, (int)IdaMsg.MailboxType.USERMAILBOX);
                object retVal = executeScalar(cmd);
                if (retVal != null)
                {
                    subclientId = Convert.ToInt32(retVal);
                }
                log.DebugLvl(logFunc, LogUtil.lv10, String.Format("Found usermailbox subclientId: [{0}] for clientId: [{1}]", subclientId, clientId));
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }
            return subclientId;
        }

        internal string GetSubclientPropertyValue(int subclientId, string propName)
        {
            // Returns attrVal of an active subclient property row. A null scalar is cast to a null
            // string and returned as null. A DBNull value makes the cast throw, which is caught
            // and leaves String.Empty.
            const String logFunc = "csClient:GetSubclientPropertyValue";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            String propVal = String.Empty;

            String paramComponent = "@componentNameId";
            String paramAttrName = "@attrName";
            try
            {
                String query = String.Format(
                    "SELECT TOP 1 " + csClient.EAPPBackupSetPropTable.attrVal +
                    " FROM APP_SubClientProp WITH(NOLOCK)" +
                    " WHERE " + csClient.EAPPBackupSetPropTable.componentNameId + " = " + paramComponent +
                      "  AND " + csClient.EAPPBackupSetPropTable.attrName + " = " + paramAttrName +
                      "  AND " + csClient.EAPPBackupSetPropTable.modified + " = 0 " +
                    "");
                log.DebugLvl(logFunc, 10, "Query APP_SubClientProp: " + query);
                SqlCommand cmd = new SqlCommand(query);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue(paramComponent, subclientId);
                cmd.Parameters.AddWithValue(paramAttrName, propName);
                propVal = (String)executeScalar(cmd);
                log.DebugLvl(logFunc, 10, String.Format("Value found: [{0}], subclient Id: [{1}], property name: [{2}]", propVal, subclientId, propName));
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return propVal;
        }

        internal string GetClientHierarchy(String xmlReq)
        {
            // Sends the request as an InputOutput Xml parameter to APPGetClientHierarchy and
            // returns the XML written back to it. An empty request throws inside the try and
            // yields "".
            const String logFunc = "csClient:: GetClientHierarchy";
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            String result = string.Empty;
            String paramXmlText = "@xmlText";
            String sp = "APPGetClientHierarchy";
            try
            {
                if (String.IsNullOrEmpty(xmlReq))
                {
                    throw new Exception("Empty client hierarchy request received");
                }
                log.DebugLvl(logFunc, LogUtil.lv10, "Request [" + xmlReq + "]");

                SqlCommand cmd = new SqlCommand(sp);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(paramXmlText, SqlDbType.Xml).Direction = ParameterDirection.InputOutput;
                // The string is read through an XmlTextReader as a whole document, so malformed
                // XML fails here and is caught.
                cmd.Parameters[paramXmlText].Value = new System.Data.SqlTypes.SqlXml(new System.Xml.XmlTextReader(xmlReq, XmlNodeType.Document, null));
                doSelectCommand(cmd);
                // If the output is not an SqlXml, for example DBNull, the as cast gives null, so
                // null rather than "" is returned.
                result = (cmd.Parameters[paramXmlText].Value as System.Data.SqlTypes.SqlXml)?.Value;
                log.DebugLvl(logFunc, LogUtil.lv10, "Result from get client hierarchy query :[" + result + "]");
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return result;
        }

        internal string getInstancePropertyValue(int instanceId, string propertyName)
        {
            // Same lookup as getClientProperty against APP_InstanceProp: first row's attrVal, NULL
            // mapped to "", and "" when absent or on error.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                log.DebugLvl("csClient::getInstancePropertyValue", 5, "Received input param: clientid[{0}]", instanceId);
                SqlCommand cmd = new SqlCommand("SELECT * FROM APP_InstanceProp WHERE ComponentNameId = @instanceId AND attrName=@propertyName");
                cmd.Parameters.AddWithValue("@instanceId", instanceId);
                cmd.Parameters.AddWithValue("@propertyName", propertyName);
                DataTable values = doSelectCommand(cmd);

                if (values != null && values.Rows.Count > 0)
                {
                    string propertyValue = Convert.ToString(values.Rows[0]["attrVal"] != DBNull.Value ? values.Rows[0]["attrVal"] : string.Empty);
                    log.DebugLvl("csClient::getInstancePropertyValue", 5, "Found property [{0}] for Instance with id: [{1}] and returning value: [{2}]", propertyName, instanceId, propertyValue);
                    return propertyValue;
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::getInstancePropertyValue", e);
            }

            return string.Empty;
        }

        /*
         *Set Instance Property in CS database
         */
        public bool SetInstanceProperty(int instanceId, string propertyName, string value, int attributeType, int isPit)
        {
            // Calls AppInsertInstanceProp with every value bound as text. Returns the doCommand
            // result, or false after a logged exception.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            bool ret = false;
            try
            {
                log.DebugLvl("csClient::SetInstanceProperty", 5, "Received input param: instanceId:[{0}], propertyName:[{1}], value:[{2}]", instanceId, (propertyName == null) ? "null" : propertyName, (value == null) ? "null" : value);

                // The created time is local DateTime.Now minus 1970-01-01, truncated to whole
                // seconds as int.
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                TimeSpan epochTime = DateTime.Now - epoch;

                SqlCommand cmd = new SqlCommand("exec AppInsertInstanceProp @componentId, @isPIT, @createdTime, @attrName, @attrType, @newAttrVal");
                cmd.Parameters.AddWithValue("@componentId", instanceId);
                cmd.Parameters.AddWithValue("@isPIT", isPit.ToString());
                cmd.Parameters.AddWithValue("@createdTime", ((int)epochTime.TotalSeconds).ToString());
                cmd.Parameters.AddWithValue("@attrName", propertyName);
                cmd.Parameters.AddWithValue("@attrType", attributeType.ToString());
                cmd.Parameters.AddWithValue("@newAttrVal", value);

                ret = doCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException("csClient::SetInstanceProperty", e);
            }
            return ret;
        }

        internal DataTable GetExchangeUserDetails(string userSmtp)
        {
            // Returns userGuid, clientId, subClientId and mailType for active rows whose
            // smtpAddress equals the input, or null on error.
            const String logFunc = "csClient:: GetExchangeUserDetails";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable dataTable = null;

            try
            {
                SqlCommand query = new SqlCommand();
                query.CommandText = "SELECT distinct " +
                    String.Format("{0}, {1},{2}, {3} \n",
                        DM2WebLib.EAPPEmailConfigPolicyAssoc.userGuid,
                        DM2WebLib.EAPPEmailConfigPolicyAssoc.clientId,
                        DM2WebLib.EAPPEmailConfigPolicyAssoc.subClientId,
                        DM2WebLib.EAPPEmailConfigPolicyAssoc.mailType) +
                    String.Format("from App_EmailConfigPolicyAssoc (NOLOCK) where {0}=@smtp and {1} =0",
                        DM2WebLib.EAPPEmailConfigPolicyAssoc.smtpAddress,
                        DM2WebLib.EAPPEmailConfigPolicyAssoc.modified);
                query.Parameters.AddWithValue("@smtp", userSmtp);
                dataTable = doSelectCommand(query);
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return dataTable;
        }

        internal DataTable GetExchangeUserGUID(string user)
        {
            // Returns distinct user GUIDs whose SMTP or email address equals the input, with no
            // modified filter. Exceptions propagate.
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            SqlCommand query = new SqlCommand()
            {
                CommandText =
                String.Format("SELECT distinct {0} ", DM2WebLib.EAPPEmailConfigPolicyAssoc.userGuid) +
                "from App_EmailConfigPolicyAssoc (NOLOCK) where ( " +
                String.Format("{0}=@user OR ", DM2WebLib.EAPPEmailConfigPolicyAssoc.smtpAddress) +
                String.Format("{0} = @user)", DM2WebLib.EAPPEmailConfigPolicyAssoc.emailAddress)
            };

            query.Parameters.AddWithValue("@user", user);
            return doSelectCommand(query);
        }

        internal string GetExchangeServiceProperties(int clientId)
        {
            // Returns the XML text from AppGetExchangeServiceProperties for the client, or null
            // when the call throws.
            const String logFunc = "csClient::GetExchangeServiceProperties";
            string propVal = null;

            try
            {
                var cmd = new SqlCommand("AppGetExchangeServiceProperties");
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                propVal = readXMLFromCommand(cmd);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(logFunc, e);
            }

            return propVal;
        }

        internal string GetSharepointAzureProperties(int clientId)
        {
            // Returns the XML text from AppGetSharepointAzureProperties for the client, or null
            // when the call throws.
            const String logFunc = "csClient::GetSharepointAzureProperties";
            string propVal = null;

            try
            {
                var cmd = new SqlCommand("AppGetSharepointAzureProperties");
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                propVal = readXMLFromCommand(cmd);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(logFunc, e);
            }

            return propVal;
        }

        internal string GetOnedriveAzureProperties(int clientId)
        {
            // Returns the XML text from AppGetOneDriveAzureProperties for the client, or null when
            // the call throws.
            const String logFunc = "csClient::GetOnedriveAzureProperties";
            string propVal = null;

            try
            {
                var cmd = new SqlCommand("AppGetOneDriveAzureProperties");
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                propVal = readXMLFromCommand(cmd);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(logFunc, e);
            }

            return propVal;
        }

        internal string GetV2CloudAppAzureProperties(int clientId)
        {
            // Returns the XML text from AppGetCloudAppsAzureProperties for the client, or null
            // when the call throws.
            const String logFunc = "csClient::GetV2CloudAppAzureProperties";
            string propVal = null;

            try
            {
                var cmd = new SqlCommand("AppGetCloudAppsAzureProperties");
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                propVal = readXMLFromCommand(cmd);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(logFunc, e);
            }

            return propVal;
        }

        internal DataTable GetOffice365Credential(int backupSetId)
        {
            // Returns the attrName and attrVal rows of the two named backup set properties, with
            // both names bound as parameters in the IN list. There is no modified filter. Returns
            // null on error.
            const String logFunc = "csClient:GetOffice365Credential";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            DataTable dataTable = null;
            String paramBackupSetId = "@i_backupSetId";
            String paramAzureKey = "@i_azurekey";
            String paramPassword = "@i_password";

            try
            {
                log.DebugLvl(logFunc, LogUtil.lv10, string.Format("Query backupset info. Backupset Id: {0}", backupSetId));
                String query = "SELECT " + csClient.EAPPBackupSetPropTable.attrName + ", " + csClient.EAPPBackupSetPropTable.attrVal +
                    " FROM APP_BackupSetProp WITH(NOLOCK)" +
                        " WHERE " + csClient.EAPPBackupSetPropTable.componentNameId + " = " + paramBackupSetId +
                          "  AND " + csClient.EAPPBackupSetPropTable.attrName + " IN (" + paramAzureKey + "," + paramPassword + ") ";
                log.DebugLvl(logFunc, LogUtil.lv10, "Query APP_BackupSetProp: " + query);
                SqlCommand cmd = new SqlCommand(query) { CommandType = CommandType.Text };
                cmd.Parameters.AddWithValue(paramBackupSetId, backupSetId);
                cmd.Parameters.AddWithValue(paramAzureKey, "SP Office365 Azure Account Key");
                cmd.Parameters.AddWithValue(paramPassword, "SP Office365 Password");
                dataTable = doSelectCommand(cmd);
                log.DebugLvl(logFunc, LogUtil.lv10, "Done querying backupset");
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return dataTable;
        }

        internal string GetSharepointServiceAccount(int backupSetId)
        {
            // Returns attrVal of the first 'Sharepoint Service Accounts' row for the backup set,
            // with NULL mapped to "". Returns String.Empty when absent or on error.
            const String logFunc = "csClient:GetSharepointServiceAccount";
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            string ret = String.Empty;

            String paramBackupSetId = "@i_backupSetId";
            String paramServiceAccountPropName = "@i_serviceAccountPropName";

            try
            {
                log.DebugLvl(logFunc, LogUtil.lv10, string.Format("Query backupset info. Backupset Id: {0}", backupSetId));
                String query = "SELECT " + csClient.EAPPBackupSetPropTable.attrVal +
                    " FROM APP_BackupSetProp WITH(NOLOCK)" +
                        " WHERE " + csClient.EAPPBackupSetPropTable.componentNameId + " = " + paramBackupSetId +
                          "  AND " + csClient.EAPPBackupSetPropTable.attrName + " = " + paramServiceAccountPropName + " ";
                SqlCommand cmd = new SqlCommand(query) { CommandType = CommandType.Text };
                cmd.Parameters.AddWithValue(paramBackupSetId, backupSetId);
                cmd.Parameters.AddWithValue(paramServiceAccountPropName, "Sharepoint Service Accounts");
                var dataTable = doSelectCommand(cmd);
                if (dataTable?.Rows?.Count > 0)
                {
                    ret = dataTable.Rows[0].Field<string>(csClient.EAPPBackupSetPropTable.attrVal.ToString()) ?? string.Empty;
                }
                else
                {
                    log.DebugLvl(logFunc, LogUtil.lv1, String.Format("Found no service account info for this backup set: [{0}]", backupSetId));
                }
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            return ret;
        }

        internal bool IsCaseMgrSubclient(int subclientId)
        {
            // Asks the database function dbo.IsCaseMgrSubclient. No row gives false. A NULL result
            // makes Convert.ToBoolean throw to the caller.
            bool isCaseMgrSubclient = false;

            var cmd = new SqlCommand("SELECT  dbo.IsCaseMgrSubclient(@subclientId)")
            {
                CommandType = CommandType.Text
            };
            cmd.Parameters.AddWithValue("@subclientId", subclientId);
            var isCaseMgrSubclientTable = doSelectCommand(cmd);
            if (isCaseMgrSubclientTable?.Rows?.Count > 0)
            {
                isCaseMgrSubclient = Convert.ToBoolean(isCaseMgrSubclientTable.Rows[0][0]);
            }

            return isCaseMgrSubclient;
        }

        internal int findIndexgatewayClient(List<CIServer> indexServers)
        {
            // Sends each index server's host and port as a key/value row in a dbo.StringToString
            // table-valued parameter to dbo.SEFindIndexGateway and returns the client id found, or
            // 0. A URL that Uri cannot parse throws to the caller.
            int result = 0;
            var log = LogUtil.getLogger();
            var cmd = new SqlCommand(@"SELECT dbo.SEFindIndexGateway(@i_ServerHosts)");
            cmd.CommandType = CommandType.Text;

            var pTbl = new DataTable();
            pTbl.Columns.Add(new DataColumn("key", typeof(String)));
            pTbl.Columns.Add(new DataColumn("value", typeof(String)));
            DataRow pRow = null;

            if (indexServers?.Count > 0)
            {
                foreach (var index in indexServers)
                {
                    var uri = new Uri(index.cIServerURL);
                    pRow = pTbl.NewRow(); //New row based on above schema
                    pRow["key"] = uri.Host;
                    pRow["value"] = uri.Port;
                    pTbl.Rows.Add(pRow);
                }
            }
            else
            {
                log.Error("findIndexgatewayClient", "No search server URLs found.. finding indexgateway procedure cannot proceed!");
            }
            if (pTbl.Rows.Count > 0)
            {
                var pTVPParam = new SqlParameter("@i_ServerHosts", pTbl);
                pTVPParam.SqlDbType = SqlDbType.Structured;
                pTVPParam.TypeName = "dbo.StringToString";
                cmd.Parameters.Add(pTVPParam);
                var retVal = executeScalar(cmd);
                // A null scalar is not DBNull and converts to 0, so it ends up the same as no
                // match.
                if (retVal != System.DBNull.Value) //if any row found.. a non-null value returned for value field.
                {
                    result = Convert.ToInt32(retVal);
                    log.DebugLvl("findIndexgatewayClient", 2, string.Format("Found indexgateway installed on client # {0} for requested server(s).", result));
                }
                else
                {
                    log.DebugLvl("findIndexgatewayClient", 2, "No indexgateway client found.");
                }
            }
            else
            {
                log.DebugLvl("findIndexgatewayClient", 2, "Call to function SEFindIndexGateway skipped as no input index servers specified.");
            }

            return result;
        }

        internal ApiMsg.GetIdxRetentionInfoResp GetIdxRetentionInfo(AppMsg.IdxRetentionReq request)
        {
            // Serialises the request, reads XML from AppGetIdxRetentionInfo and returns the
            // decoded response, or null when the XML is empty. request must be non-null, since the
            // first log line reads its fields. Exceptions propagate.
            var log = LogUtil.getLogger();

            ApiMsg.GetIdxRetentionInfoResp response = new ApiMsg.GetIdxRetentionInfoResp();

            log.DebugLvl("csClient::GetIdxRetentionInfo", 4, "Received input param: Search Server:[{0}], appType:[{1}]", request.indexServerClientId, request.appType);

            string strRequest = XMLEncoder.encode(request);
            SqlCommand cmd = new SqlCommand("AppGetIdxRetentionInfo");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@inXMl", strRequest);
            var res = readXMLFromCommand(cmd);
            if (!String.IsNullOrEmpty(res))
            {
                XMLDecoder.ReadXml(res, response);
                return response;
            }
            else
            {
                log.DebugLvl("csClient::GetIdxRetentionInfo", 1, "No rows found for specified search server:[{0}], data type:[{1}]]", request.indexServerClientId, request.appType);
            }

            return null;
        }

        internal DataTable GetSubclientsList(int indexserverClientId, int idxAppType)
        {
            // Returns ids of subclients whose backup set has an App_IndexDBInfo row of the given
            // type currently on the given index server.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT APP.id from APP_IndexDBInfo IDX WITH(NOLOCK) JOIN APP_Application APP WITH(NOLOCK)ON IDX.backupsetId = APP.backupSet AND IDX.currentIdxServer =@indexserverClientId AND IDX.type=@idxAppType";
            cmd.Parameters.AddWithValue("@indexserverClientId", indexserverClientId);
            cmd.Parameters.AddWithValue("@idxAppType", idxAppType);
            return doSelectCommand(cmd);
        }

        internal int GetBkpJobCycleStartTime(int subclientId, int endTime)
        {
            // Returns the procedure's scalar as an int. DBNull gives 0, and so does a null result,
            // since Convert.ToInt32(null) is 0.
            SqlCommand cmd = new SqlCommand("JMGetBkpJobCycleStartTime");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_subclientId", subclientId);
            cmd.Parameters.AddWithValue("@i_endTime", endTime);
            var res = executeScalar(cmd);
            if (!Convert.IsDBNull(res))
            {
                return Convert.ToInt32(res);
            }
            // else return 0
            return 0;
        }

        internal DataTable GetFSAgentAppType(int clientId)
        {
            // Runs simGetFSAgentAppType for the client and returns its table. Exceptions
            // propagate.
            LogUtil.getLogger().DebugLvl("csClient::GetFSAgentAppType", 10, String.Format("Execute simGetFSAgentAppType with clientId: [{0}]", clientId));
            var cmd = new SqlCommand("simGetFSAgentAppType");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_clientId", clientId);
            return doSelectCommand(cmd);
        }

        internal SecureLoginDetailsResp GetClientSecureLoginInfo()
        {
            // Decodes the single XML cell from AppGetSecureLoginDetails into the response. Zero or
            // several rows leave it empty. Exceptions are logged and then rethrown to the caller.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            var resp = new SecureLoginDetailsResp();
            try
            {
                var cmd = new SqlCommand("AppGetSecureLoginDetails");
                cmd.CommandType = CommandType.StoredProcedure;
                var ret = doSelectCommand(cmd);
                if (ret != null && ret.Rows != null && ret.Rows.Count == 1)
                {
                    XMLDecoder.ReadXml(Convert.ToString(ret.Rows[0][0]), resp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::GetClientSecureLoginInfo", e);
                throw e;
            }
            return resp;
        }

        internal IndexServerListResp AnalyticsServersWithPermission(int userId, int permissionId, int cloudId, int cloudType, string roleIds, string roleOp)
        {
            // Passes user, permission, cloud and role filters to AppAnalyticsServersWithPermission
            // and decodes its single XML cell. Zero or several rows leave the list empty.
            // Exceptions are logged and rethrown.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            var resp = new IndexServerListResp();
            try
            {
                var cmd = new SqlCommand("AppAnalyticsServersWithPermission");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", userId);
                cmd.Parameters.AddWithValue("@i_permissionId", permissionId);
                cmd.Parameters.AddWithValue("@i_cloudId", cloudId);
                cmd.Parameters.AddWithValue("@i_cloudType", cloudType);
                cmd.Parameters.AddWithValue("@i_roleIds", roleIds);
                cmd.Parameters.AddWithValue("@i_roleOp", roleOp);
                var ret = doSelectCommand(cmd);
                if (ret != null && ret.Rows != null && ret.Rows.Count == 1)
                {
                    XMLDecoder.ReadXml(Convert.ToString(ret.Rows[0][0]), resp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::AnalyticsServersWithPermission", e);
                throw e;
            }
            return resp;
        }

        internal bool GetCommcellTypeForMultiCommcell(ref CommcellTypeInMultiCommcell commcellTypeInMultiCommcell, ref string commcellName, ref string commcellWebconsoleUrl)
        {
            // Fills the commcell type, name and web console URL from the single row returned. It
            // returns true on every path that does not throw, even when zero or several rows came
            // back and the refs are unchanged.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            try
            {
                var cmd = new SqlCommand("MCC_GetCommcellTypeForMultiCommcell");
                cmd.CommandType = CommandType.StoredProcedure;
                var res = doSelectCommand(cmd);
                if (res != null && res.Rows != null && res.Rows.Count == 1)
                {
                    // Parsing ignores case. On failure TryParse writes the enum default into the
                    // ref, overwriting whatever the caller passed.
                    Enum.TryParse(Convert.ToString(res.Rows[0][0]), true, out commcellTypeInMultiCommcell);
                    commcellName = Convert.ToString(res.Rows[0][1]);
                    commcellWebconsoleUrl = Convert.ToString(res.Rows[0][2]);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::MCC_GetCommcellTypeForMultiCommcell", e);
                throw e;
            }
            return true;
        }

        internal bool GetSPVersionInfo(int clientId, out SPVersionInfo clientVersion)
        {
            // Builds version info from the client's newest installed-package row, ordered by
            // transaction id then hotfix number. Returns true only when release, SP and
            // transaction id are all positive; clientVersion can be non-null while false is
            // returned.
            const String logFunc = "csClient::GetSPVersionInfo";
            EvDebugDM2Wrapper log = LogUtil.getLogger();

            clientVersion = null;
            bool retVal = false;

            try
            {
                // The text form is "Release" + release + "_SP" + SP, then "_HPK" + hotfix only
                // when the hotfix is non-zero, then "_" + transaction id. For example, 11, 20,
                // hotfix 3 and 12345 give "Release11_SP20_HPK3_12345", and hotfix 0 gives
                // "Release11_SP20_12345".
                SqlCommand query = new SqlCommand(@"SELECT TOP 1
                                        v.Release as 'release',
                                        v.spmajor as 'SP',
                                        s.upnumber as 'hotfix',
                                        v.transactionid as 'transactionID',
                                        'Release'+CAST(v.Release AS NVARCHAR(12))+'_SP'+CAST(v.spmajor AS NVARCHAR(12))+ IIF((ISNULL(s.upnumber,0))=0,'','_HPK'+ CAST(s.upnumber AS NVARCHAR(12)))+'_'+CAST(v.transactionid AS NVARCHAR(12)) AS SPVersionInfoText
                                FROM simInstalledPackages s(nolock) INNER JOIN  PatchSPVersion v(nolock) ON s.spversionid=v.id
                                WHERE clientid=@clientId ORDER BY transactionid DESC, upnumber DESC");

                query.Parameters.AddWithValue("@clientId", clientId);

                DataTable retTable = doSelectCommand(query);

                if (retTable != null && retTable.Rows != null && retTable.Rows.Count > 0)
                {
                    // return just top row
                    DataRow ret = retTable.Rows[0];
                    // The direct (int) casts need int columns; a NULL becomes 0 instead of
                    // throwing.
                    clientVersion = new SPVersionInfo()
                    {
                        release = ret["release"] != DBNull.Value ? (int)ret["release"] : 0,
                        SP = ret["SP"] != DBNull.Value ? (int)ret["SP"] : 0,
                        hotfix = ret["hotfix"] != DBNull.Value ? (int)ret["hotfix"] : 0,
                        transactionID = ret["transactionID"] != DBNull.Value ? (int)ret["transactionID"] : 0,
                        SPVersionInfoText = ret["SPVersionInfoText"] != DBNull.Value ? (string)ret["SPVersionInfoText"] : ""
                    };

                    // check all fields are good
                    retVal = (clientVersion.release > 0 && clientVersion.SP > 0 && clientVersion.transactionID > 0);
                }
            }
            catch (Exception e)
            {
                log.logException(logFunc, e);
            }

            log.DebugLvl(logFunc, 2, "SPVersionInfoText:  [" + clientVersion?.SPVersionInfoText + "]");
            return retVal;
        }

        internal DataTable GetSubclientDataSourceInfo(List<int> subclientIds)
        {
            // The id list becomes one parameter built by GetIdListParameter, added through the
            // collection initializer. Exceptions propagate.
            return doSelectCommand(new SqlCommand("APPGetSubclientsDataSource")
            {
                CommandType = System.Data.CommandType.StoredProcedure,
                Parameters = { GetIdListParameter("@subclientIds", subclientIds) }
            });
        }

        internal DataTable GetSubclientCloudIds(List<int> subclientIds)
        {
            // Same id-list parameter pattern for APPGetSubclientsDistinctCloudIds.
            return doSelectCommand(new SqlCommand("APPGetSubclientsDistinctCloudIds")
            {
                CommandType = System.Data.CommandType.StoredProcedure,
                Parameters = { GetIdListParameter("@subclientIds", subclientIds) }
            });
        }

        internal bool AppModifyIndexServerForCI(IndexingMsg.ModifyIndexServerForCIReq req)
        {
            // Serialises the request and runs AppModifyIndexServerForCI. Returns the doCommand
            // result, or false after a logged exception.
            bool ret = false;
            var log = LogUtil.getLogger();
            try
            {
                var xmlText = XMLEncoder.encode(req);
                log.DebugLvl("csClient::AppModifyIndexServerForCI", 5, "Received input param: [{0}]", xmlText);

                var cmd = new SqlCommand("AppModifyIndexServerForCI");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@xmlText", xmlText);
                ret = doCommand(cmd);
            }
            catch (Exception e)
            {
                log.logException("csClient::AppModifyIndexServerForCI", e);
            }

            return ret;
        }

        internal DataTable GetLastPlayedJobId(int subclientId, bool useDataSourceProperty = true)
        {
            // Reads the last played job id as BIGINT from XML stored in the database. The default
            // path reads completedJobId from the 'metaidxinfo' data source property of the data
            // source linked to the subclient's backup set GUID. The other path reads
            // lastPlayedBkpJobId from the index database state with idxDbEngineType 2.
            string query = null;
            if (useDataSourceProperty)
            {
                query = @"select CAST(DS1.PropertyValue as XML).value('(/dbProps/jobInfoList/@completedJobId)[1]','BIGINT') as lastPlayedJobId from SEDataSourceProperty DS (NOLOCK) JOIN SEDataSourceProperty DS1 (NOLOCK) ON DS.DataSourceId = DS1.DataSourceId JOIN APP_BackupSetName B (NOLOCK) ON(DS.PropertyId = (SELECT PropertyId FROM SEProperty WHERE PropertyName = 'backupsetguid') and CAST(B.GUID AS nvarchar(36)) = DS.PropertyValue)                                                     OR(dbo.isBackupSetGuidExists(DS.DataSourceId, CAST(B.GUID AS VARCHAR(36))) = 1) INNER JOIN APP_Application A (NOLOCK) ON B.id = A.backupSet where A.id = @subclientId AND DS1.PropertyId = (select PropertyId from SEProperty WHERE PropertyName = 'metaidxinfo')";
            }
            else
            {
                query = @"select dbState.properties.value('(/Indexing_DbStats/apps/@lastPlayedBkpJobId)[1]','BIGINT') as lastPlayedJobId from App_IndexDBInfo I (NOLOCK) INNER JOIN IdxDbState dbState (NOLOCK) ON dbState.dbId = I.id INNER JOIN APP_Application A (NOLOCK) ON I.backupSetId = A.backupSet where A.id = @subclientId  AND idxDbEngineType = 2";
            }

            var cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("subclientId", subclientId);
            return doSelectCommand(cmd);
        }

        internal IndexingMsg.GetIndexingVersionResp AppGetIndexingVersionForThisClient(IndexingMsg.GetIndexingVersionReq req)
        {
            // Sends the request XML and decodes the @o_xmlText output parameter after the call. A
            // DBNull output renders as "" and is skipped, leaving an empty response, as does a
            // logged exception.
            EvDebugDM2Wrapper log = LogUtil.getLogger();
            IndexingMsg.GetIndexingVersionResp resp = new IndexingMsg.GetIndexingVersionResp();
            try
            {
                String xmlText = XMLEncoder.encode(req);
                log.DebugLvl("csClient::AppGetIndexingVersionForThisClient", 5, "Received input param: [{0}]", xmlText);

                SqlCommand cmd = new SqlCommand("AppGetIndexingVersionForThisClient");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@xmlText", xmlText);
                SqlParameter param;
                param = new SqlParameter();
                param.ParameterName = "@o_xmlText";
                param.Value = String.Empty;
                param.Direction = ParameterDirection.Output;
                param.SqlDbType = System.Data.SqlDbType.Xml;
                cmd.Parameters.Add(param);
                doSelectCommand(cmd);

                if (param.Value != null && !String.IsNullOrEmpty(param.Value.ToString()))
                {
                    XMLDecoder.ReadXml(param.Value.ToString(), resp);
                }
            }
            catch (Exception e)
            {
                log.logException("csClient::AppGetIndexingVersionForThisClient", e);
            }
            return resp;
        }

		internal int GetInstanceIdForSubclient(int subclientId)
		{
			// Returns the instance column of the subclient row, or 0 when no row exists or the
			// query fails, including a NULL value that Convert.ToInt32 rejects.
			EvDebugDM2Wrapper log = LogUtil.getLogger(); 
			int instanceId = 0;

			string subclientIdParam = "@i_subclientId";
			string attrName = "instance";

			try
			{
				string query = "SELECT " + attrName + " FROM APP_Application WITH(NOLOCK) WHERE id = " + subclientIdParam;
				SqlCommand instanceIdCmd = new SqlCommand(query);

				instanceIdCmd.Parameters.AddWithValue(subclientIdParam, subclientId);

				DataTable instanceIdTbl = doSelectCommand(instanceIdCmd);
				if (instanceIdTbl != null && instanceIdTbl.Rows != null && instanceIdTbl.Rows.Count > 0)
				{
					instanceId = Convert.ToInt32(instanceIdTbl.Rows[0][attrName]);
				}
			}
			catch(Exception e)
			{
				log.logException("csClient::GetInstanceIdForSubclient", e);
			}

			log.DebugLvl("csClient::GetInstanceIdForSubclient", 5, string.Format("Got instanceId [{0}] for subclientid [{1}]", instanceId, subclientId));

			return instanceId;
		}
	}
}

/*
 * Reads and writes Download Center data in SQL Server: package repositories, lookup lists, entity
 * properties, package publish info, the admin user and the full-import flag. Each method builds a
 * SqlCommand and runs it through the inherited doSelectCommand, executeXMLOnSP or ExecuteNonQuery.
 * Most methods catch exceptions themselves and report failure through a GenericResp code, a null
 * result or a default value. getLocalPackageRepository and GetDownloadCenterAdmin do not catch, so
 * their exceptions reach the caller. getPackageRepository and getLocalPackageRepository share
 * populateRepositoryDetails to map a repository row, and the lookup method uses getErrorResponse.
 * IsDCFullImportNeededPostUpgrade and UpdateDCFullImportNeeded read and write the same
 * GXGlobalParam row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using DM2WebLib.Utils;
using DM2WebDB.DownloadCenter;
using AppMsg;
using CvEntitiesMsg;

namespace DM2WebDB.DorneNia.DownloadCenter
{
    /// <summary>
    /// Derives from DorneNia.csBase, which supplies the command runners used here; the class keeps
    /// no instance state, so each call stands alone.
    /// </summary>
    internal class csDataSource : DM2WebDB.DorneNia.csBase
    {
        /// <summary>
        /// Name of the GXGlobalParam row that holds the full-import flag;
        /// IsDCFullImportNeededPostUpgrade seeds and reads it and UpdateDCFullImportNeeded
        /// overwrites it, so both must use this same key.
        /// </summary>
        private static readonly string DOWNLOAD_CENTER_FULL_IMPORT_NEEDED = "DOWNLOAD_CENTER_FULL_IMPORT_NEEDED";
        /// <summary>
        /// Verbosity levels passed to trace.DebugLvl, rising from 1 to 10; failures log at the
        /// lowest level and unmatched property lookups only at the highest.
        /// </summary>
        private const int TRACE_MINIMAL_INFO = 1;
        private const int TRACE_DETAILED_INFO = 5;
        private const int TRACE_VERBOSE = 10;

        /// <summary>
        /// Loads one repository by PackageRepositoryId into a DCPackageRepository whose errorDetail
        /// is always set. On a match it is filled from the first row by populateRepositoryDetails;
        /// otherwise errorDetail carries 1002 for no rows, or 10062 if an exception escapes the
        /// inner try. Callers should test errorDetail.errorCode rather than null.
        /// </summary>
        internal DCPackageRepository getPackageRepository(int id)
        {
            var trace = LogUtil.getLogger();
            SqlCommand command = null;

            DCPackageRepository returnObject = new DCPackageRepository();//used to hold (whether success or failure) data
            returnObject.errorDetail = new GenericResp();

            try
            {
                trace.DebugLvl("csDataSource::getPackageRepository", TRACE_DETAILED_INFO, "Repository details requested for respository id:{0}", id);
                // SELECT * is needed because populateRepositoryDetails reads columns by the
                // PackageRepositoryColumns names.
                command = new SqlCommand("SELECT * FROM DCPackageRepository WHERE PackageRepositoryid = @id");
                command.Parameters.AddWithValue("@id", id);
                DataTable dt = null;
                try
                {
                    dt = doSelectCommand(command);
                }
                catch (Exception ex)
                {
                    // A failing select leaves dt null, so the no-rows branch below runs next and
                    // overwrites this 10063 code and message with 1002 and its own text.
                    returnObject.errorDetail = new GenericResp();
                    returnObject.errorDetail.errorCode = 10063;
                    returnObject.errorDetail.errorMessage = ex.ToString();
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is mapped; any further rows are ignored.
                    returnObject = populateRepositoryDetails(returnObject, dt);
                }
                else
                {
                    returnObject.errorDetail.errorCode = 1002;
                    returnObject.errorDetail.errorMessage = string.Format("Repository not found for package repository id: [{0}]", id);
                    trace.DebugLvl("csDataSource::getPackageRepository", TRACE_MINIMAL_INFO, returnObject.errorDetail.errorMessage);
                }
            }
            catch (Exception ex)
            {
                // Reached only for errors outside the select, since that call has its own catch.
                trace.DebugLvl("csDataSource::getPackageRepository", TRACE_MINIMAL_INFO, "Failed to fetch properties of requested package repository id:[{0}]", id);
                returnObject.errorDetail.errorCode = 10062;
                returnObject.errorDetail.errorMessage = ex.ToString();
                trace.DebugLvl("csDataSource::getPackageRepository", TRACE_MINIMAL_INFO, returnObject.errorDetail.errorMessage);
            }
            return returnObject;
        }

        /// <summary>
        /// Counts configured repositories. count is 0 both when no row comes back and when the
        /// query throws, so the returned errorCode (10403 on failure) is what tells an empty table
        /// from a failed read.
        /// </summary>
        internal GenericResp getPackageRepositoryCount(out int count)
        {
            var trace = LogUtil.getLogger();
            SqlCommand command = new SqlCommand("select COUNT(packageRepositoryId) from DCPackageRepository");
            DataTable dt = null;
            GenericResp returnObj = new GenericResp();
            // Set before the try so the out parameter has a value on every path, including the
            // catch.
            count = 0;
            try
            {
                dt = doSelectCommand(command);
                if (dt != null && dt.Rows.Count > 0)
                {
                    count = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                returnObj.errorCode = 10403;
                returnObj.errorMessage = string.Format("Unable to fetch repository count");
                trace.DebugLvl("csDataSource::getPackageRepositoryCount", TRACE_MINIMAL_INFO, ex.ToString());
            }
            return returnObj;
        }

        /// <summary>
        /// Runs DCGetDownloadCenterLookupData with one bit per requested list and expects a single
        /// XML string in the first cell, which is deserialized into the whole response. No rows
        /// leaves the fresh response with its new, unset errorDetail. An empty XML cell gives
        /// 10063, a failing select gives 10063, and an error while building the command gives
        /// 10062.
        /// </summary>
        public DCGetDataToCreatePackageResp getDownloadCenterLookupData(DCGetDataToCreatePackageReq request, string restrictServersToList = "")
        {
            DCGetDataToCreatePackageResp returnObject = new DCGetDataToCreatePackageResp();
            returnObject.errorDetail = new GenericResp();

            var trace = LogUtil.getLogger();
            try
            {
                SqlCommand sqlCommand = new SqlCommand("DCGetDownloadCenterLookupData");
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@i_GetUsers", dbBase.FormatBooleanForSQLAsBit(request.getListOfUsers));
                // getListOfGroups drives both the CommCell and external group flags, so one
                // request field asks for both kinds of group.
                sqlCommand.Parameters.AddWithValue("@i_GetCommCellGroups", dbBase.FormatBooleanForSQLAsBit(request.getListOfGroups));
                sqlCommand.Parameters.AddWithValue("@i_GetExternalGroups", dbBase.FormatBooleanForSQLAsBit(request.getListOfGroups));
                sqlCommand.Parameters.AddWithValue("@i_GetCategories", dbBase.FormatBooleanForSQLAsBit(request.getCategories));
                sqlCommand.Parameters.AddWithValue("@i_GetSubCategories", dbBase.FormatBooleanForSQLAsBit(request.getSubCategories));
                sqlCommand.Parameters.AddWithValue("@i_GetPlatforms", dbBase.FormatBooleanForSQLAsBit(request.getPlatforms));
                sqlCommand.Parameters.AddWithValue("@i_GetDownloadTypes", dbBase.FormatBooleanForSQLAsBit(request.getDownloadTypes));
                sqlCommand.Parameters.AddWithValue("@i_GetProductVersions", dbBase.FormatBooleanForSQLAsBit(request.getProductVersions));
                sqlCommand.Parameters.AddWithValue("@i_GetRecutNumbers", dbBase.FormatBooleanForSQLAsBit(request.getRecutNumbers));
                sqlCommand.Parameters.AddWithValue("@i_GetVendors", dbBase.FormatBooleanForSQLAsBit(request.getVendors));
                sqlCommand.Parameters.AddWithValue("@i_GetServerTypes", dbBase.FormatBooleanForSQLAsBit(request.getServerTypes));
                sqlCommand.Parameters.AddWithValue("@i_GetDownloadedPackageUsers", dbBase.FormatBooleanForSQLAsBit(request.getDownloadedPackageUsers));
                sqlCommand.Parameters.AddWithValue("@i_PackageId", request.packageId);
                // The server id list goes to the procedure as given; its default is an empty
                // string.
                sqlCommand.Parameters.AddWithValue("@s_WebServerIdList", restrictServersToList);

                try
                {
                    DataTable dt = doSelectCommand(sqlCommand);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // DBNull and whitespace are both treated as no response and lead to error
                        // 10063 below.
                        string resp = dt.Rows[0][0] != DBNull.Value ? Convert.ToString(dt.Rows[0][0]) : string.Empty;
                        if (!string.IsNullOrWhiteSpace(resp))
                        {
                            returnObject = (DCGetDataToCreatePackageResp)DM2WebLib.XMLHelper.ReadXml(resp, returnObject);
                        }
                        else
                        {
                            returnObject = getErrorResponse(null, 10063, "Stored Procedure returned empty response", true, "csDataSource::getDownloadCenterLookupData");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // logit is false here, so the function name passed has no effect and nothing
                    // is logged on this path.
                    returnObject = getErrorResponse(null, 10063, ex.ToString(), false, "csDataSource::getErrorResponse");
                }
            }
            catch (Exception ex)
            {
                trace.DebugLvl("csDataSource::getDownloadCenterLookupData", TRACE_MINIMAL_INFO, "Failed to get requested lookup data.");
                returnObject = getErrorResponse(null, 10062, ex.ToString(), false, "csDataSource::getErrorResponse");
            }

            return returnObject;
        }

        /// <summary>
        /// Builds or reuses a lookup response and always replaces its errorDetail with a new
        /// GenericResp holding errCode and errMsg. Every caller in this class passes null, so any
        /// partly filled response is discarded in favour of a fresh one. When logit is true it logs
        /// a fixed message under functionName, not errMsg.
        /// </summary>
        private DCGetDataToCreatePackageResp getErrorResponse(DCGetDataToCreatePackageResp exResp, Int32 errCode, string errMsg, bool logit = false, string functionName = "csDataSource::getErrorResponse")
        {
            if (exResp == null)
            {
                exResp = new DCGetDataToCreatePackageResp();
            }

            exResp.errorDetail = new GenericResp();
            exResp.errorDetail.errorCode = errCode;
            exResp.errorDetail.errorMessage = errMsg;

            if (logit)
            {
                var trace = LogUtil.getLogger();
                trace.DebugLvl(functionName, TRACE_MINIMAL_INFO, "Failed to get requested lookup data.");
            }

            return exResp;
        }

        /// <summary>
        /// Same pattern as getPackageRepositoryCount but over DCPackage; on failure it reports
        /// MC_GetPackagesCountFailed and count stays 0.
        /// </summary>
        internal GenericResp getSavedPackagesCount(out int count)
        {
            var trace = LogUtil.getLogger();
            GenericResp returnObj = new GenericResp();
            var command = new SqlCommand("select count(packageId) from DCPackage");
            command.CommandType = CommandType.Text;
            count = 0;
            try
            {
                DataTable dt = doSelectCommand(command);
                if (dt != null && dt.Rows.Count > 0)
                {
                    count = Convert.ToInt32(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                returnObj.errorCode = (int)MessageCode.MC_GetPackagesCountFailed;
                returnObj.errorMessage = string.Format("Unable to fetch package count");
                trace.DebugLvl("csDataSource::getSavedPackagesCount", TRACE_MINIMAL_INFO, ex.ToString());
            }
            return returnObj;
        }

        /// <summary>
        /// Maps EntityId to the raw PropertyValue of one property name across all entities of a
        /// type. Returns null, not an empty dictionary, when nothing matches or the query throws,
        /// so callers must null-check. A repeated EntityId keeps the last row read because the
        /// indexer overwrites. NOLOCK lets the read see uncommitted rows.
        /// </summary>
        internal Dictionary<Int32, Object> GetEntityProperties(int entityType, string propName)
        {
            Dictionary<Int32, Object> returnList = null;
            var trace = LogUtil.getLogger();
            try
            {
                var command = new SqlCommand() { CommandType = CommandType.Text, CommandText = "select EntityId, PropertyValue from DCEntityProperty with(NOLOCK) where EntityType=@entity_type AND PropertyName=@prop_name" };
                command.Parameters.AddWithValue("@entity_type", entityType);
                command.Parameters.AddWithValue("@prop_name", propName);

                DataTable dt = doSelectCommand(command);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnList = new Dictionary<int, object>();
                    foreach (DataRow row in dt.Rows)
                    {
                        // Values are stored as read, so a NULL column arrives as DBNull.Value
                        // rather than null.
                        returnList[Convert.ToInt32(row["EntityId"])] = row["PropertyValue"];
                    }
                }
                else
                {
                    // The cast to DCEntityType only formats the log; an int outside the enum
                    // prints as its number.
                    trace.DebugLvl("csDataSource::GetEntityProperties", TRACE_VERBOSE, string.Format("Could not find PropertyValue for EntityType=[{0}] & PropertyName=[{1}]", ((DCEntityType)entityType).ToString(), propName));
                }
            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::GetEntityProperties", ex);
            }
            return returnList;
        }

        /// <summary>
        /// Returns every property of a type, or of one entity when entityId is above 0. Keys join
        /// EntityId, the separator CV0X12 and PropertyName; for example, EntityId 7 with
        /// PropertyName Color gives key 7CV0X12Color. Null is returned when nothing matches or on
        /// error.
        /// </summary>
        internal Dictionary<string, string> GetAllEntityProperties(int entityType, int entityId = 0)
        {
            Dictionary<string, string> returnList = null;
            var trace = LogUtil.getLogger();
            try
            {
                // @entity_id = 0 switches the id filter off, so the default returns all entities;
                // a negative id matches neither branch and returns no rows.
                var command = new SqlCommand() { CommandType = CommandType.Text, CommandText = "select EntityId, PropertyName, PropertyValue from DCEntityProperty with(NOLOCK) where EntityType=@entity_type AND (@entity_id = 0 OR (@entity_id > 0 AND EntityId=@entity_id))" };
                command.Parameters.AddWithValue("@entity_type", entityType);
                command.Parameters.AddWithValue("@entity_id", entityId);

                DataTable dt = doSelectCommand(command);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnList = new Dictionary<string, string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        // Convert.ToString turns DBNull into an empty string, so a NULL
                        // PropertyValue becomes an empty string rather than null.
                        returnList[Convert.ToString(row["EntityId"]) + "CV0X12" + Convert.ToString(row["PropertyName"])] = Convert.ToString(row["PropertyValue"]);
                    }
                }
                else
                {
                    trace.DebugLvl("csDataSource::GetAllEntityProperties", TRACE_VERBOSE, string.Format("Could not find PropertyValue for EntityType=[{0}]", ((DCEntityType)entityType).ToString()));
                }
            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::GetAllEntityProperties", ex);
            }
            return returnList;
        }

        /// <summary>
        /// Fetches publish info for a package by name through DCGetPackagePublishInfo, whose first
        /// column holds DCPackage XML. With several rows the last one wins. No rows gives
        /// MC_PackageNameNotFoundInRepository in errorDetail, and an exception gives 1003.
        /// </summary>
        internal DCPackage GetPackagePublishInfo(string packageName)
        {
            var trace = LogUtil.getLogger();
            DCPackage returnObject = new DCPackage();
            try
            {
                SqlCommand sqlCommand = new SqlCommand("DCGetPackagePublishInfo");
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@s_packageName", packageName);
                DataTable dt = doSelectCommand(sqlCommand);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        string publishInfo = row[0] == DBNull.Value ? string.Empty : Convert.ToString(row[0]);
                        // A null or whitespace cell sets returnObject to null, so callers must
                        // check for null as well as for errorDetail.
                        returnObject = !string.IsNullOrWhiteSpace(publishInfo) ? (DCPackage)DM2WebLib.XMLHelper.ReadXml(publishInfo, new DCPackage()) : null;
                    }
                }
                else
                {
                    GenericResp err = new GenericResp();
                    err.errorCode = (int)MessageCode.MC_PackageNameNotFoundInRepository;
                    err.errorMessage = string.Format("Package not found: [{0}]", packageName);
                    returnObject.errorDetail = err;
                }
            }
            catch (Exception ex)
            {
                GenericResp err = new GenericResp();
                err.errorCode = 1003;
                err.errorMessage = string.Format("Unable to get publish information for package name [{0}]", packageName);
                returnObject.errorDetail = err;
                trace.logException("csDataSource::GetPackagePublishInfo", ex);
            }

            return returnObject;
        }

        /// <summary>
        /// Builds a CategoryId to CategoryName map from DCCategory, or returns null when the table
        /// is empty or the read fails.
        /// </summary>
        internal Dictionary<Int32, string> GetCategoryMap()
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = "select CategoryId, CategoryName from DCCategory with(NOLOCK)";

            Dictionary<int, string> returnList = null;
            var trace = LogUtil.getLogger();
            try
            {
                DataTable dt = doSelectCommand(sqlCommand);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnList = new Dictionary<int, string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        // Add throws on a repeated id; because returnList is already assigned, the
                        // catch then returns the dictionary filled up to that row.
                        returnList.Add(Convert.ToInt32(row["CategoryId"]), Convert.ToString(row["CategoryName"]));
                    }
                }
                else
                {
                    trace.DebugLvl("csDataSource::GetCategoryMap", TRACE_MINIMAL_INFO, "Could not find any Categories in database");
                }
            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::GetCategoryMap", ex);
            }
            return returnList;
        }

        /// <summary>
        /// Same shape as GetCategoryMap over DCPlatform: null when empty or on error, and a
        /// repeated PlatformId stops the loop and keeps the rows read so far.
        /// </summary>
        internal Dictionary<Int32, string> GetPlatformMap()
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = "select PlatformId, PlatformName from DCPlatform with(NOLOCK)";

            Dictionary<int, string> returnList = null;
            var trace = LogUtil.getLogger();
            try
            {
                DataTable dt = doSelectCommand(sqlCommand);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnList = new Dictionary<int, string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        returnList.Add(Convert.ToInt32(row["PlatformId"]), Convert.ToString(row["PlatformName"]));
                    }
                }
                else
                {
                    trace.DebugLvl("csDataSource::GetPlatformMap", TRACE_MINIMAL_INFO, "Could not find any Platforms in database");
                }
            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::GetPlatformMap", ex);
            }
            return returnList;
        }

        /// <summary>
        /// Sends objXML to DCSaveEntityProperty through executeXMLOnSP and returns the procedure's
        /// first cell as errorCode. If no row comes back, errorCode stays MC_Generic; an exception
        /// also keeps MC_Generic and sets only errorMessage.
        /// </summary>
        internal GenericResp SaveEntityProperties(object objXML)
        {
            GenericResp returnObject = new GenericResp();
            returnObject.errorCode = (int)MessageCode.MC_Generic;
            try
            {
                DataTable dt = (DataTable)executeXMLOnSP("AppMsg", "IMWSDataContract", "DCSaveEntityProperty", objXML, null, true);
                if (dt!=null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnObject.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                }

            }
            catch (Exception ex)
            {
                returnObject.errorMessage = ex.Message;
            }

            return returnObject;
        }

        /// <summary>
        /// Saves a repository through DCRepositoryConfiguration, which is expected to return a row
        /// holding a result code and a message. On success the procedure's code is copied. Any
        /// other code reports MC_PackageRepositoryAddFailed with a generic message, and for the
        /// listed conflict codes the procedure's code and message are passed on as a warning. An
        /// empty result also leaves MC_PackageRepositoryAddFailed.
        /// </summary>
        internal GenericResp AddPackageRepository(DCPackageRepository repository)
        {
            GenericResp returnObject = new GenericResp();
            returnObject.errorCode = (int)MessageCode.MC_PackageRepositoryAddFailed;
            var trace = LogUtil.getLogger();
            try
            {
                DataTable dt = (DataTable)executeXMLOnSP("AppMsg", "IMWSDataContract", "DCRepositoryConfiguration", repository, null, true);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    int errorCode = Convert.ToInt32(dt.Rows[0][0]);
                    string message = Convert.ToString(dt.Rows[0][1]);

                    if (errorCode != (int)MessageCode.MC_OperationSucceeded)
                    {
                        returnObject.errorCode = (int)MessageCode.MC_PackageRepositoryAddFailed;
                        returnObject.errorMessage = "Unable to save package repository to DB";

                        // A code outside this list adds no warning, so the caller sees only the
                        // generic failure text and the procedure's message is dropped.
                        switch (errorCode)
                        {
                            case (int)MessageCode.MC_FixPackageRepositoryAddFailed:
                            case (int)MessageCode.MC_SmallCacheServerExists:
                            case (int)MessageCode.MC_RepositoryNameExists:
                            case (int)MessageCode.MC_UniqueServerExists:
                            case (int)MessageCode.MC_UniqueServerPathExists:
                            case (int)MessageCode.MC_UniqueServerFQDNExists:
                            case (int)MessageCode.MC_ServerIPNotMatching:
                            case (int)MessageCode.MC_ServerOfTypeAlreadyExists:
                                returnObject.warningCode = errorCode;
                                returnObject.warningMessage = message;
                                break;
                        }
                    }
                    else
                    {
                        returnObject.errorCode = errorCode;
                    }
                }
            }
            catch (Exception ex)
            {
                returnObject.errorCode = (int)MessageCode.MC_PackageRepositoryAddFailed;
                returnObject.errorMessage = "Unable to save package repository to DB";
                trace.logException("csDataSource::AddPackageRepositories", ex);
            }
            return returnObject;
        }

        /// <summary>
        /// Lists clients that have the web service package installed and are not yet configured as
        /// repositories, ordered by client name. The client matching wsClientId is held back in the
        /// loop and inserted at position 0. For example, rows for clients 4, 9 and 2 with
        /// wsClientId 9 give 9, 4, 2. repositories stays null when the query finds no rows.
        /// </summary>
        internal DCPackageRepositoryResp GetAvailableRepositories(int wsClientId)
        {
            var trace = LogUtil.getLogger();
            DCPackageRepositoryResp returnObject = new DCPackageRepositoryResp();

            //If we are using DC in WebConsole, we should always show the webconsole as the first option to import
            DCPackageRepository repositoryForWsClientId = null;

            try
            {
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.CommandType = CommandType.Text;
                // Rows are limited by package id, operation type, client status mask and release
                // id as written. The NOT IN subquery drops clients that already have a
                // DCPackageRepository row, and its IS NOT NULL guard stops a NULL ClientId from
                // making NOT IN match nothing.
                sqlCommand.CommandText = @"
                      SELECT S.ClientId, C.net_hostname
                      FROM  simInstalledPackages S WITH (NOLOCK) 
                        INNER JOIN APP_Client C WITH (NOLOCK) ON S.ClientId =C.id 
                      WHERE 
                        simPackageID = 252 --N_WIN_PACKAGE_DM2_WEB_SERVICE 
                        AND optype IN ('Install', 'Reinstall', 'Release Upgrade', 'Package Sync') 
                        AND (C.status &  0x26)=0 
                        AND C.releaseId >= 15 
                        AND C.id not in(select ClientId  from DCPackageRepository DCP  WITH (NOLOCK) WHERE ClientId IS NOT NULL)
                      ORDER BY C.name";

                DataTable dt = doSelectCommand(sqlCommand);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnObject.repositories = new List<DCPackageRepository>();
                    foreach (DataRow row in dt.Rows)
                    {
                        var repo = new DCPackageRepository();
                        repo.clientId = Convert.ToInt32(row["ClientId"]);
                        // Only clientId and networkPath are set, and networkPath here holds the
                        // client's host name.
                        repo.networkPath = Convert.ToString(row["net_hostname"]);

                        if (repo.clientId == wsClientId)
                        {
                            repositoryForWsClientId = repo;
                        }
                        else
                        {
                            returnObject.repositories.Add(repo);
                        }
                    }
                    //Add WS repository as first option
                    if (repositoryForWsClientId != null)
                    {
                        returnObject.repositories.Insert(0, repositoryForWsClientId);
                    }

                    if (returnObject.repositories.Count == 0)
                    {
                        trace.DebugLvl("csDataSource::GetAvailableRepositories", TRACE_MINIMAL_INFO, "No package repositories available");
                    }
                }
            }
            catch (Exception ex)
            {
                returnObject.error = new GenericResp();
                returnObject.error.errorCode = 10403;
                // The response carries only ex.Message, while the full exception goes to the log.
                returnObject.error.errorMessage = string.Format("Unable to fetch available repositories. ErrorMsg:[{0}]", ex.Message);

                trace.logException("csDataSource::GetAvailableRepositories", ex);
            }
            return returnObject;
        }

        /// <summary>
        /// Reads every configured repository, left-joined to its client if it has one. For cloud
        /// repositories the address comes from the client host name and clientId is set, with 0
        /// when there is no linked client. Other types use the stored NetworkPath and do not set
        /// clientId. repositories stays null when the table has no rows.
        /// </summary>
        internal DCPackageRepositoryResp GetConfiguredRepositories()
        {
            var trace = LogUtil.getLogger();
            DCPackageRepositoryResp returnObject = new DCPackageRepositoryResp();
            try
            {
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.CommandText = @"
                select R.PackageRepositoryId as RepId, R.RepositoryType as RepType, C.id as RepClientId, R.RepositoryName as RepName, R.NetworkPath as RepNwkPath, C.net_hostname as RepFQDN, R.DomainUserName as RepDomainUser, R.ExtraProperties
                from DCPackageRepository R with(nolock)
                LEFT JOIN APP_Client C with(nolock) on C.id = R.ClientId";

                DataTable dt = doSelectCommand(sqlCommand);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    returnObject.repositories = new List<DCPackageRepository>();
                    foreach (DataRow row in dt.Rows)
                    {
                        var repo = new DCPackageRepository();
                        repo.repositoryId = Convert.ToInt32(row["RepId"]);
                        repo.serverType = Convert.ToInt32(row["RepType"]);
                        repo.respositoryName = Convert.ToString(row["RepName"]);
                        // \s*-\s* matches every hyphen with any surrounding whitespace, so 'Main -
                        // East' becomes 'Main-East'.
                        repo.respositoryName = Regex.Replace(repo.respositoryName, @"\s*-\s*", @"-");
                        if (repo.serverType == (int)DCRepositoryType.RT_CLOUD)
                        {
                            repo.clientId = row["RepClientId"] == DBNull.Value ? 0 : Convert.ToInt32(row["RepClientId"]);
                            repo.networkPath = row["RepFQDN"] == DBNull.Value ? string.Empty : Convert.ToString(row["RepFQDN"]);
                        }
                        else
                        {
                            repo.networkPath = Convert.ToString(row["RepNwkPath"]);
                        }

                        // Password is not selected, so these objects carry no encodedPassword.
                        repo.domainAndUserName = row["RepDomainUser"] == DBNull.Value ? string.Empty : Convert.ToString(row["RepDomainUser"]);
                        string xml = row["ExtraProperties"] == DBNull.Value ? string.Empty : Convert.ToString(row["ExtraProperties"]);
                        // An empty or NULL ExtraProperties leaves properties null rather than an
                        // empty DCProperties.
                        repo.properties = !string.IsNullOrWhiteSpace(xml) ? (DCProperties)DM2WebLib.XMLHelper.ReadXml(xml, new DCProperties()) : null;
                        returnObject.repositories.Add(repo);
                    }
                    if (returnObject.repositories.Count == 0)
                    {
                        trace.DebugLvl("csDataSource::GetConfiguredRepositories", TRACE_MINIMAL_INFO, "No repositories configured");
                    }
                }
            }
            catch (Exception ex)
            {
                returnObject.error = new GenericResp();
                returnObject.error.errorCode = 10403;
                returnObject.error.errorMessage = string.Format("Unable to fetch configured repositories. ErrorMsg:[{0}]", ex.Message);

                trace.logException("csDataSource::GetConfiguredRepositories", ex);
            }
            return returnObject;
        }

        /// <summary>
        /// Returns the stored NetworkPath of one repository, or null when no row matches or the
        /// read fails. With several rows the last one is kept, and a NULL path becomes an empty
        /// string through Convert.ToString.
        /// </summary>
        internal string GetWebconsoleUrl(int repositoryId)
        {
            var trace = LogUtil.getLogger();
            string returnObject = null;
            try
            {
                using (SqlCommand sqlCommand = new SqlCommand("select NetworkPath as RepNwkPath from DCPackageRepository where PackageRepositoryId = @repositoryId"))
                {
                    sqlCommand.Parameters.AddWithValue("@repositoryId", repositoryId);
                    DataTable dt = doSelectCommand(sqlCommand);
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            returnObject = Convert.ToString(row["RepNwkPath"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::GetWebconsoleUrl", ex);
            }
            return returnObject;
        }

        /// <summary>
        /// Finds the repository linked to a client and maps its first row, or returns null when
        /// none exists. There is no catch here, so database errors reach the caller.
        /// </summary>
        internal DCPackageRepository getLocalPackageRepository(int clientId)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT * FROM DCPackageRepository WHERE ClientId = @ClientId"))
            {
                cmd.Parameters.AddWithValue("@ClientId", clientId);
                DataTable dt = doSelectCommand(cmd);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Passing null makes populateRepositoryDetails create the object, so
                    // errorDetail is left unset here, unlike in getPackageRepository.
                    return populateRepositoryDetails(null, dt);
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the first row of a DCPackageRepository query into the given object, creating one
        /// when null. Columns are looked up by the names of PackageRepositoryColumns members, so
        /// those names must match the table's columns. Each DBNull becomes 0 or an empty string.
        /// Fields such as errorDetail are left as they were.
        /// </summary>
        private DCPackageRepository populateRepositoryDetails(DCPackageRepository returnObject, DataTable dt)
        {
            if (returnObject == null)
            {
                returnObject = new DCPackageRepository();
            }
            // An empty or NULL ExtraProperties gives properties null; otherwise ReadXml parses it
            // into a fresh DCProperties.
            string xml = dt.Rows[0][PackageRepositoryColumns.ExtraProperties.ToString()] != DBNull.Value ? Convert.ToString(dt.Rows[0][PackageRepositoryColumns.ExtraProperties.ToString()]) : string.Empty;
            DCProperties extraProperties = new DCProperties();
            returnObject.properties = !string.IsNullOrWhiteSpace(xml) ? (DCProperties)DM2WebLib.XMLHelper.ReadXml(xml, extraProperties) : null;

            returnObject.repositoryId = dt.Rows[0][PackageRepositoryColumns.PackageRepositoryId.ToString()] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][PackageRepositoryColumns.PackageRepositoryId.ToString()]) : 0;
            returnObject.respositoryName = dt.Rows[0][PackageRepositoryColumns.RepositoryName.ToString()] != DBNull.Value ? Convert.ToString(dt.Rows[0][PackageRepositoryColumns.RepositoryName.ToString()]) : string.Empty;
            returnObject.domainAndUserName = dt.Rows[0][PackageRepositoryColumns.DomainUserName.ToString()] != DBNull.Value ? Convert.ToString(dt.Rows[0][PackageRepositoryColumns.DomainUserName.ToString()]) : string.Empty;
            // The Password column is copied into encodedPassword as stored, with no decoding here.
            returnObject.encodedPassword = dt.Rows[0][PackageRepositoryColumns.Password.ToString()] != DBNull.Value ? Convert.ToString(dt.Rows[0][PackageRepositoryColumns.Password.ToString()]) : string.Empty;
            returnObject.networkPath = dt.Rows[0][PackageRepositoryColumns.NetworkPath.ToString()] != DBNull.Value ? Convert.ToString(dt.Rows[0][PackageRepositoryColumns.NetworkPath.ToString()]) : string.Empty;
            returnObject.clientId = dt.Rows[0][PackageRepositoryColumns.ClientId.ToString()] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][PackageRepositoryColumns.ClientId.ToString()]) : 0;
            returnObject.virtualPath = dt.Rows[0][PackageRepositoryColumns.VirtualPath.ToString()] != DBNull.Value ? Convert.ToString(dt.Rows[0][PackageRepositoryColumns.VirtualPath.ToString()]) : string.Empty;
            returnObject.serverType = dt.Rows[0][PackageRepositoryColumns.RepositoryType.ToString()] != DBNull.Value ? Convert.ToInt32(dt.Rows[0][PackageRepositoryColumns.RepositoryType.ToString()]) : 0;

            return returnObject;
        }

        /// <summary>
        /// Picks one user who holds the 'Download Center Management' capability and returns their
        /// id, login and password, or null when none exists. With no ORDER BY, the query does not
        /// fix which user TOP 1 returns when several qualify. Exceptions are not caught here.
        /// </summary>
        internal DM2ContentIndexingDataContract.UserInfo GetDownloadCenterAdmin()
        {
            // The capability's id is used as a bit position: POWER(2.0, id) cast to BIGINT builds
            // its mask, so id 3 gives 8, and a user qualifies when that bit is set in
            // capabilities.
            string strSyntax = @"select TOP 1 B.id, B.login,B.password from UMUserCredentials A join UMUsers B ON A.userId = B.id where ((A.capabilities & CAST(POWER(2.0, (select id from UMCapability where name = 'Download Center Management')) AS BIGINT)) > 0 )";

            DM2ContentIndexingDataContract.UserInfo userInfo = null;
            using (SqlCommand sqlCommandSelect = new SqlCommand(strSyntax))
            {
                DataTable dt = doSelectCommand(sqlCommandSelect);

                if (dt != null && dt.Rows.Count > 0)
                {
                    userInfo = new DM2ContentIndexingDataContract.UserInfo();
                    userInfo.userEntity = new UserEntity();
                    Int32 userId = 0;
                    // A non-numeric id leaves userId 0 instead of throwing.
                    Int32.TryParse(dt.Rows[0][0].ToString(), out userId);
                    userInfo.userEntity.userId = userId;
                    userInfo.userEntity.userName = dt.Rows[0][1].ToString();
                    // The password column's text is turned into UTF-8 bytes as it stands.
                    userInfo.password = System.Text.Encoding.UTF8.GetBytes(dt.Rows[0][2].ToString());

                }
            }

            return userInfo;

        }

        /// <summary>
        /// Reports whether a full import is needed. On first use it seeds the GXGlobalParam flag
        /// from the client's package 51 install record, then reads the flag back. Any exception or
        /// unparsable value answers true, so uncertainty leads to a full import.
        /// </summary>
        internal bool IsDCFullImportNeededPostUpgrade(int downloadCenterClientID)
        {
            var trace = LogUtil.getLogger();
            bool isFullImportNeeded = true;
            try
            {
                // The batch inserts the flag only when it is missing or empty: 'true' if package
                // 51's OpType for this client is Release Upgrade, otherwise 'false'. If the client
                // has no such row, the subquery yields NULL and the value reads back as DBNull.
                // Its ToString is empty, parsing fails and the method returns true.
                using (SqlCommand sqlCommandSelect = new SqlCommand(@"declare @gxParamImportNeeded nvarchar(max);
set @gxParamImportNeeded = (select value from GXGlobalParam WITH(NOLOCK) where name = @propName)
if(isnull(@gxParamImportNeeded,'') = '')
BEGIN
	insert into GxGlobalParam(name, created, modified, value) values(@propName, dbo.GetUnixTime(GETDATE()), dbo.GetUnixTime(GETDATE()),
	(select
		case
			when OpType = 'Release Upgrade' THEN 'true'
			else 'false'
		end
	from simInstalledPackages WITH(NOLOCK) where clientId = @clientID AND simPackageID = 51))   -- MediaAgent packageID = 51
END
select value as FullImportNeeded from GXGlobalParam WITH(NOLOCK) where name = @propName"))
                {
                    sqlCommandSelect.Parameters.AddWithValue("@propName", DOWNLOAD_CENTER_FULL_IMPORT_NEEDED);
                    sqlCommandSelect.Parameters.AddWithValue("@clientID", downloadCenterClientID);

                    DataTable dt = doSelectCommand(sqlCommandSelect);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Boolean.TryParse ignores case, so 'true' from the seed and 'True' from
                        // UpdateDCFullImportNeeded both parse. On failure TryParse sets the out
                        // value to false, which is why it is reset to true below.
                        if (!Boolean.TryParse(dt.Rows[0][0].ToString(), out isFullImportNeeded))
                        {
                            trace.DebugLvl("csDataSource::IsDCFullImportNeededPostUpgrade", TRACE_MINIMAL_INFO, "Could not parse property [{0}] value [{1}], client will perform full import for safety", DOWNLOAD_CENTER_FULL_IMPORT_NEEDED, dt.Rows[0][0].ToString());
                            isFullImportNeeded = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::IsDCFullImportNeededPostUpgrade", ex);
                trace.DebugLvl("csDataSource::IsDCFullImportNeededPostUpgrade", TRACE_MINIMAL_INFO, "Client will perform full import for safety");
            }
            return isFullImportNeeded;
        }

        /// <summary>
        /// Stores the flag by updating the GXGlobalParam row, and inserts the row when the update
        /// touched nothing, so it works before IsDCFullImportNeededPostUpgrade has seeded it.
        /// Returns true only when ExecuteNonQuery reports more than zero rows; failures are logged
        /// and return false.
        /// </summary>
        internal bool UpdateDCFullImportNeeded(bool isFullImportNeeded)
        {
            var trace = LogUtil.getLogger();
            bool isSuccessful = false;

            try
            {
                // bool.ToString writes 'True' or 'False', which the reader parses without regard
                // to case.
                string query = string.Format(@"UPDATE GxGlobalParam SET value = '{0}' WHERE name='{1}'
IF @@ROWCOUNT=0
    insert into GxGlobalParam(name, created, modified, value) values('{1}', dbo.GetUnixTime(GETDATE()), dbo.GetUnixTime(GETDATE()), '{0}')", isFullImportNeeded.ToString(), DOWNLOAD_CENTER_FULL_IMPORT_NEEDED);

                int rowsAffected = ExecuteNonQuery(query);

                if (rowsAffected > 0)
                {
                    isSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                trace.logException("csDataSource::UpdateDCFullImportNeeded", ex);
                trace.DebugLvl("csDataSource::UpdateDCFullImportNeeded", TRACE_MINIMAL_INFO, "Failed to update whether full import is required or not");
            }

            return isSuccessful;
        }
    }
}

/*
 * Reads and writes download center package records in SQL Server through csBase helpers, stored
 * procedures and inline queries. getPackage loads a package as XML from DCGetPackage, deserializes
 * it and copies a few extra properties onto typed fields. savePackage serializes a package back
 * through DCSavePackage, and InsertPackageReadmeInfo chains the two around a repository lookup to
 * record a platform readme. Most methods report failure in a GenericResp error code rather than
 * throwing, while the DataTable query methods have no try block of their own. Maintenance methods
 * mark expired packages deleted and later prune them, using retention days read from
 * GxGlobalParam, and others backfill visibility login names and package checksums.
 */
using System;
using System.Text;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using AppMsg;
using DM2WebLib.Utils;
using DM2WebLib;
using DM2ContentIndexingMsg;
using ErrorMessageFramework.ErrorCode;
using System.Collections;
using System.Data.SqlClient;

namespace DM2WebDB.DorneNia.DownloadCenter
{
    class csPackage : csBase
    {
        /// <summary>
        /// Error codes placed in GenericResp.errorCode by the methods below. savePackage,
        /// deletePackage and reassociatePackages use 10062 for a caught exception and 10063 for a
        /// failed database step. getPackage, InsertPackageReadmeInfo and GetReportPackage use 10063
        /// for exceptions too.
        /// </summary>
        private const int PACKAGE_NOT_FOUND_ERROR = 10056;
        private const int PACKAGE_OPERATION_FAILED_ERROR = 10063;
        private const int PACKAGE_OPERATION_EXCEPTION_ERROR = 10062;
        private const int PLATFORM_NOT_FOUND_ERROR = 10033;
        private const int PLATFORM_INFO_UNAVAILABLE_ERROR = 10087;

        internal csPackage()
        {
        }

        /// <summary>
        /// Copies every key that input reports through dmKeys into this object's own indexer, so
        /// the new instance starts with the same field values as input.
        /// </summary>
        internal csPackage(dbBase input)
        {
            foreach (String ky in input.dmKeys())
            {
                this[ky] = input[ky];
            }
        }

        /// <summary>
        /// Looks up a package by id or name through DCGetPackage and always returns a DCPackage. A
        /// missing package or an exception is reported through errorDetail instead of a null
        /// return. InsertPackageReadmeInfo tests errorDetail before using the data.
        /// </summary>
        internal DCPackage getPackage(int packageId, string packageName = "")
        {
            EvDebugDM2Wrapper evLogger = null;
            DCPackage package = new DCPackage();
            try
            {
                evLogger = LogUtil.getLogger();
                evLogger.DebugLvl("csPackage.getPackage",
                                4,
                                "Getting package information from database for package id:[{0}]",
                                packageId);
                SqlCommand cmd = new SqlCommand("DCGetPackage");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@packageId", packageId);
                cmd.Parameters.AddWithValue("@packageName", packageName);
                // The procedure returns the whole package as one XML string; null or empty XML is
                // treated as not found and gets error 10056.
                string packageXML = readXMLFromCommand(cmd);
                if (string.IsNullOrEmpty(packageXML))
                {
                    package.errorDetail = new GenericResp();
                    package.errorDetail.errorCode = PACKAGE_NOT_FOUND_ERROR;
                    package.errorDetail.errorMessage = string.Format("No package found in database for package id/name provided:[{0}]/[{1}]", packageId, packageName);
                    evLogger.DebugLvl("csPackage.getPackage",
                                    (int)DBG_LEVEL.DBG_INV,
                                    package.errorDetail.errorMessage);

                    return package;
                }
                
                evLogger.DebugLvl("csPackage.getPackage",
                                (int)DBG_LEVEL.DBG_OBJ,
                                "Package XML: [{0}] for package id:[{1}]",
                                packageXML, packageId);
                evLogger.DebugLvl("csPackage.getPackage",
                                (int)DBG_LEVEL.DBG_DATA,
                                "Deserializing package XML now",
                                packageXML);
                package = (DCPackage)XmlManagedMsg.XMLDecoder.ReadXml(packageXML, package);

                // Extra properties arrive as name/value strings. The loop copies the three known
                // names onto typed fields, matching names case-sensitively, and ignores any other
                // name. If a name repeats, the last one wins.
                if (package.extraPropContainer != null && package.extraPropContainer.extraProperties != null &&
                    package.extraPropContainer.extraProperties.Count > 0)
                {
                    foreach (var prop in package.extraPropContainer.extraProperties)
                    {
                        if (String.Equals(prop.name, "packageIconFileName", StringComparison.Ordinal))
                        {
                            package.packageIconFileName = prop.value;
                        }
                        else if (string.Equals(prop.name, "rank", StringComparison.Ordinal))
                        {
                            // rank uses int.Parse inside its own try/catch, so a value such as
                            // "abc" is only logged. rank then keeps whatever deserialization left
                            // in it, and the rest of the load goes on.
                            try
                            {
                                package.rank = int.Parse(prop.value);
                            }
                            catch
                            {
                                LogUtil.getLogger().DebugLvl("csPackage.getPackage",
                                                            (int)DBG_LEVEL.DBG_INV,
                                                            "Rank value in database is invalid: [{0}] for package id:[{1}]",
                                                            prop.value,
                                                            package.packageId);
                            }
                        }
                        else if(string.Equals(prop.name, "priceWeightage", StringComparison.Ordinal))
                        {
                            // TryParse gives the same outcome as the rank branch without an
                            // exception. "12" sets 12, while an unparsable value is logged as a
                            // warning and leaves the field unchanged.
                            int priceWeightage = 0;
                            if(int.TryParse(prop.value, out priceWeightage))
                            {
                                package.priceWeightage = priceWeightage;
                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl("csPackage.getPackage",
                                                            (int)DBG_LEVEL.DBG_WARN,
                                                            "Price wieghtage value in database is invalid: [{0}] for package id:[{1}]",
                                                            prop.value,
                                                            package.packageId);
                            }
                        }
                    }
                }
                // A package without a custom script description gets one marked certified = true,
                // and the property container is created first if needed. Callers can then read
                // certified without null checks.
                if(package.extraPropContainer == null || package.extraPropContainer.customScriptDescription == null)
                {
                    if(package.extraPropContainer == null)
                    {
                        package.extraPropContainer = new DCProperties();
                    }

                    LogUtil.getLogger().DebugLvl("csPackage.getPackage",
                                                (int)DBG_LEVEL.DBG_DATA,
                                                "Setting certified to default value true for package id: [{0}]",
                                                package.packageId);
                    package.extraPropContainer.customScriptDescription = new CustomScriptDescription();
                    package.extraPropContainer.customScriptDescription.certified = true;
                }
                evLogger.DebugLvl("csPackage.getPackage",
                                (int)DBG_LEVEL.DBG_DATA,
                                "Deserializing of package XML completed successfully.",
                                packageXML);
            }
            catch (Exception ex)
            {
                package.errorDetail = new GenericResp();
                package.errorDetail.errorCode = PACKAGE_OPERATION_FAILED_ERROR;
                package.errorDetail.errorMessage = ex.ToString();
                // Any exception, including a failed deserialization, returns the package as it
                // stood at that point, with error 10063 and the full exception text as the
                // message.
                evLogger.logException("csPackage.getPackage", ex);
            }

            return package;
        }
        
        /// <summary>
        /// Serializes the whole package to XML and hands it to DCSavePackage with the web server's
        /// current UTC time. The result is a new DCPackage carrying only the saved id, error
        /// detail, timestamps and any deleted mapping ids. The caller's package also receives the
        /// new packageId.
        /// </summary>
        internal DCPackage savePackage(DCPackage package)
        {
            EvDebugDM2Wrapper evLogger = LogUtil.getLogger();
            var retVal = new DCPackage { errorDetail = new GenericResp() };
            
            try
            {
                var packageXML = string.Empty;

                packageXML = XmlManagedMsg.XMLEncoder.encode(package) as string;
                DataTable results = null;

                // success separates a procedure call that threw from one that ran and reported an
                // error code. Only the second case is logged as a warning below.
                bool success = true;
                try
                {
                    var cmd = new SqlCommand("DCSavePackage") { CommandType = CommandType.StoredProcedure };
                    cmd.Parameters.AddWithValue("@PackageXML", packageXML);
                    cmd.Parameters.AddWithValue("@CurrentWebServerUTC", DateTime.UtcNow);
                    results = doSelectCommand(cmd);
                }
                catch
                {
                    // A thrown call leaves results null, so the row-reading block is skipped.
                    // 10063 then stays as the error code unless the finally block remaps it.
                    success = false;
                    retVal.errorDetail.errorCode = PACKAGE_OPERATION_FAILED_ERROR;
                }

                if (results != null && results.Rows.Count > 0)
                {
                    // Each output column is optional. A missing column or DBNull falls back to 0
                    // or an empty string, so ReturnCode 0 is assumed when the procedure omits it.
                    retVal.packageId = results.Columns.Contains("ReturnId") && results.Rows[0]["ReturnId"] != DBNull.Value
                                        ? Convert.ToInt32(results.Rows[0]["ReturnId"]) : 0;
                    package.packageId = retVal.packageId;
                    retVal.errorDetail.errorCode = results.Columns.Contains("ReturnCode") && results.Rows[0]["ReturnCode"] != DBNull.Value
                                                    ? Convert.ToInt32(results.Rows[0]["ReturnCode"]) : 0;
                    retVal.errorDetail.errorMessage = results.Columns.Contains("ReturnMessage") && results.Rows[0]["ReturnMessage"] != DBNull.Value
                                                        ? Convert.ToString(results.Rows[0]["ReturnMessage"]) : String.Empty;
                    retVal.createdTime = (results.Columns.Contains("CreateTime") && results.Rows[0]["CreateTime"] != DBNull.Value) ?
                                            Convert.ToInt64(results.Rows[0]["CreateTime"]) : 0;
                    retVal.modifiedTime = (results.Columns.Contains("ModifiedTime") && results.Rows[0]["ModifiedTime"] != DBNull.Value) ?
                                            Convert.ToInt64(results.Rows[0]["ModifiedTime"]) : 0;

                    // deletedPPMIds comes back as one value and is passed on unparsed, as the name
                    // of a single DCPlatform in retVal.platforms.
                    if (results.Columns.Contains("deletedPPMIds") && results.Rows[0]["deletedPPMIds"] != DBNull.Value)
                    {
                        retVal.platforms = new List<DCPlatform>();
                        retVal.platforms.Add(new DCPlatform() { name = results.Rows[0]["deletedPPMIds"].ToString() });
                    }

                    if (success && retVal.errorDetail.errorCode > 0)
                    {
                        evLogger.DebugLvl("csPackage.SavePackage",
                                        (int)DBG_LEVEL.DBG_WARN,
                                        "Failed to Package. XML: [{0}] with error: [{1}]/[{2}]",
                                        packageXML, retVal.errorDetail.errorCode, retVal.errorDetail.errorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                evLogger.logException("csPackage.SavePackage", ex);
                retVal.errorDetail.errorCode = PACKAGE_OPERATION_EXCEPTION_ERROR;
                retVal.errorDetail.errorMessage = ex.ToString();
            }
            finally
            {
                // Any positive code defined in neither PACKAGE_OPERATION_CODE nor
                // GEN_OPERATION_CODE is replaced with 10062, whichever path set it. Zero and
                // negative codes pass through unchanged.
                if (retVal != null && retVal.errorDetail != null &&
                    retVal.errorDetail.errorCode > 0 &&
                    !Enum.IsDefined(typeof(ErrorCodeConstants.PACKAGE_OPERATION_CODE), retVal.errorDetail.errorCode) &&
                    !Enum.IsDefined(typeof(ErrorCodeConstants.GEN_OPERATION_CODE), retVal.errorDetail.errorCode)
                    )
                {
                    retVal.errorDetail.errorCode = PACKAGE_OPERATION_EXCEPTION_ERROR;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the full package from getPackage, from which the caller takes the readme
        /// details; no narrower query is made.
        /// </summary>
        internal DCPackage GetPackageReadmeFilenameAndMime(int packageId)
        {
            return getPackage(packageId);
        }

        /// <summary>
        /// Records a readme file for one platform of a package. It loads the package, edits that
        /// platform in memory and saves the whole package back through savePackage. Failures come
        /// back as a GenericResp: the package's own error, 10087 when the package has no platforms,
        /// 10033 when the platform id is not in the package, the repository's error, or 10063 on an
        /// exception.
        /// </summary>
        internal GenericResp InsertPackageReadmeInfo(int packageId, int platformId, int repositoryId, string readmeFilename)
        {
            GenericResp result = new GenericResp();
            result.errorCode = 0;
            EvDebugDM2Wrapper evLogger = LogUtil.getLogger();

            try
            {
                DCPackage package = getPackage(packageId);

                if (package.errorDetail == null || package.errorDetail.errorCode == 0)
                {
                    if (package.platforms != null && package.platforms.Count > 0)
                    {
                        // Platforms are matched by id; with duplicate ids only the first match is
                        // updated.
                        DCPlatform platform = package.platforms.Where(p => p.id == platformId).FirstOrDefault();
                        if (platform != null)
                        {
                            // The repository is loaded only to check that it comes back without an
                            // error. Only its id is stored on the platform, in a new
                            // DCPackageRepository.
                            DCPackageRepository repository = new csDataSource().getPackageRepository(repositoryId);
                            if (repository != null)
                            {
                                if (repository.errorDetail == null || repository.errorDetail.errorCode == 0)
                                {
                                    platform.readMeLocation = readmeFilename;
                                    platform.readmeRepository = new DCPackageRepository();
                                    platform.readmeRepository.repositoryId = repositoryId;
                                    package = savePackage(package);
                                    if (package != null && package.errorDetail != null)
                                        result = package.errorDetail;
                                    // Returning here still runs the finally block, which logs the
                                    // outcome.
                                    return result;
                                }
                            }
                            // Used when the repository reports a nonzero error code: its
                            // errorDetail becomes the result.
                            result = repository.errorDetail;
                        }
                        else
                        {
                            result = new GenericResp() { errorCode = PLATFORM_NOT_FOUND_ERROR, errorMessage = "Input Platform not found" };
                        }
                    }
                    else
                    {
                        result = new GenericResp() { errorCode = PLATFORM_INFO_UNAVAILABLE_ERROR, errorMessage = "Unable to get platform info from DB" };
                    }
                }
                else
                {
                    result = package.errorDetail;
                }
            }
            catch (Exception ex)
            {
                result.errorCode = PACKAGE_OPERATION_FAILED_ERROR;
                result.errorMessage = string.Format("Failed to insert readme filename in the DB table");
                evLogger.logException("csPackage::InsertPackageReadmeFilename", ex);
            }
            finally
            {
                // A null error detail taken from a lookup becomes an empty GenericResp. Any other
                // result, success included, is logged at DBG_INV with the package, platform and
                // file.
                if (result == null)
                {
                    result = new GenericResp();
                }
                else
                {
                    evLogger.DebugLvl("csPackage::InsertPackageReadmeFilename",
                                    (int)DBG_LEVEL.DBG_INV,
                                    "ErrorCode:[{0}] ErrorMsg:[{1}] for packageID:[{2}] platformID:[{3}] readmeFile:[{4}]",
                                    result.errorCode, result.errorMessage, packageId, platformId, readmeFilename);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes a package through DCDeletePackage, passing softDelete converted by
        /// FormatBooleanForSQL. The first row's ReturnCode must be 0. No table, no rows or a
        /// nonzero code give 10063. An exception gives 10062, including one thrown when the result
        /// has no ReturnCode column.
        /// </summary>
        internal GenericResp deletePackage(int packageId, bool softDelete)
        {
            GenericResp deleteResult = new GenericResp();

            try
            {
                SqlCommand cmd = new SqlCommand("DCDeletePackage") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@PackageId", packageId);
                cmd.Parameters.AddWithValue("@SoftDelete", FormatBooleanForSQL(softDelete));

                DataTable resultTable = csBase.doSelectCommand(cmd);

                if (resultTable == null || resultTable.Rows == null || resultTable.Rows.Count == 0
                    || (resultTable != null && Convert.ToInt32(resultTable.Rows[0]["ReturnCode"]) != 0))
                {
                    deleteResult.errorCode = PACKAGE_OPERATION_FAILED_ERROR;
                    // The message names the mode, for example "Unable to Soft-Delete packageId:[7]
                    // from database" or "Unable to Delete packageId:[7] from database".
                    deleteResult.errorMessage = string.Format("Unable to {0}Delete packageId:[{1}] from database",
                        (softDelete ? "Soft-" : String.Empty), packageId);
                    LogUtil.getLogger().DebugLvl("csPackage::DeletePackage",
                                                (int)DBG_LEVEL.DBG_INV,
                                                deleteResult.errorMessage);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::DeletePackage", ex);
                deleteResult.errorCode = PACKAGE_OPERATION_EXCEPTION_ERROR;
                deleteResult.errorMessage = string.Format("Unable to {0}Delete packageId:[{1}] from database",
                    (softDelete ? "Soft-" : String.Empty), packageId);
            }
            return deleteResult;
        }

        /// <summary>
        /// Moves package associations from oldEntityId to newEntityId through
        /// DCReassociatePackages, passing entityType through unchanged. The ReturnCode check and
        /// the 10063/10062 split match deletePackage.
        /// </summary>
        internal GenericResp reassociatePackages(int entityType, int oldEntityId, int newEntityId)
        {
            GenericResp result = new GenericResp();
            try
            {
                SqlCommand cmd = new SqlCommand("DCReassociatePackages") { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@oldEntityId", oldEntityId);
                cmd.Parameters.AddWithValue("@newEntityId", newEntityId);
                cmd.Parameters.AddWithValue("@entityType", entityType);

                DataTable resultTable = csBase.doSelectCommand(cmd);

                if (resultTable == null || resultTable.Rows == null || resultTable.Rows.Count == 0
                    || (resultTable != null && Convert.ToInt32(resultTable.Rows[0]["ReturnCode"]) != 0))
                {
                    result.errorCode = PACKAGE_OPERATION_FAILED_ERROR;
                    result.errorMessage = string.Format("Unable to reassociate Package/packages from entity {0} to entity {1}",
                        oldEntityId, newEntityId);
                    LogUtil.getLogger().DebugLvl("csPackage::reassociatePackages",
                                                (int)DBG_LEVEL.DBG_INV,
                                                result.errorMessage);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::reassociatePackages", ex);
                result.errorCode = PACKAGE_OPERATION_EXCEPTION_ERROR;
                result.errorMessage = string.Format("Unable to reassociate Package/packages from entity {0} to entity {1}",
                        oldEntityId, newEntityId);
            }
            return result;
        }
        /// <summary>
        /// Passes both comma-separated lists to DCGetUserPackageVisibility as varchar parameters.
        /// Size -1 makes SqlClient send them as varchar(max), so long lists are not cut to a fixed
        /// length.
        /// </summary>
        internal DataTable getUserPackageVisibilityInfo(string packageIdCommaSep, string userAndGroupGuidCommaSep)
        {
            SqlCommand cmd = new SqlCommand("DCGetUserPackageVisibility") { CommandType = CommandType.StoredProcedure };
            SqlParameter parm = new SqlParameter("@UserAndGroupGuids", userAndGroupGuidCommaSep);
            parm.SqlDbType = SqlDbType.VarChar;
            parm.Size = -1;
            cmd.Parameters.Add(parm);
            parm = new SqlParameter("@PackageIdList", packageIdCommaSep);
            parm.SqlDbType = SqlDbType.VarChar;
            parm.Size = -1;
            cmd.Parameters.Add(parm);

            return doSelectCommand(cmd);
        }
        /// <summary>
        /// Calls DCGetPackagePlatformInfo with the three filters; platformId 0 and an empty
        /// download type are what gets sent when a caller omits them.
        /// </summary>
        internal DataTable getPackageInfo(int packageId, int platformId = 0, string downloadTypeName = "")
        {
            SqlCommand cmd = new SqlCommand("DCGetPackagePlatformInfo") { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_PackageId", packageId);
            cmd.Parameters.AddWithValue("@i_PlatformId", platformId);
            cmd.Parameters.AddWithValue("@i_DownloadType", downloadTypeName);

            return doSelectCommand(cmd);
        }

        internal DataTable getPackagesChecksumCalculationPending(int webServerClientId)
        {
            SqlCommand cmd = new SqlCommand("DCGetPackagePlatformInfo") { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@i_PackageId", 0);
            cmd.Parameters.AddWithValue("@i_PlatformId", 0);
            cmd.Parameters.AddWithValue("@i_DownloadType", string.Empty);
            cmd.Parameters.AddWithValue("@i_GetPackagesChecksumCalcPending", 1);
            cmd.Parameters.AddWithValue("@i_wsClientId", webServerClientId);

            return doSelectCommand(cmd);
        }

        /// <summary>
        /// Sends all checksum items in one call as a table-valued parameter of type dbo.IdNameList,
        /// one row per item with its id and name. The columns built here must match that type. An
        /// empty list sends an empty table. Convert.ToInt32 turns a null scalar into 0.
        /// </summary>
        internal int UpdatePackageChecksum(List<CommonDataItem> checkSumInfo)
        {
            //Use the Table parameter and stored procedure
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("name", typeof(string));

            foreach (var item in checkSumInfo)
            {
                //Creating DataRow
                DataRow row = dt.NewRow();
                row["Id"] = item.id;
                row["name"] = item.name;
                dt.Rows.Add(row);
            }

            SqlCommand cmd = new SqlCommand("DCSavePackagesChecksum");
            cmd.CommandType = CommandType.StoredProcedure;

            //Add the Temp table as a Table-Valued Parameter
            SqlParameter param = cmd.Parameters.AddWithValue("@checkSumData", dt);
            // Structured marks the DataTable as a table-valued parameter, and TypeName must name
            // the matching server-side table type.
            param.SqlDbType = SqlDbType.Structured;
            param.TypeName = "dbo.IdNameList";

            return Convert.ToInt32(executeScalar(cmd));
        }

        /// <summary>
        /// Sets PackageStatus 1 and stamps ModifiedTime on rows with status 2, or with status 0 and
        /// a past EndDate, once EndDate is more than the retention days ago. Returns the affected
        /// row count, or 0 after a logged exception. Status 1 rows are what PruneDeletedPackages
        /// removes, and the new ModifiedTime starts that retention period.
        /// </summary>
        internal int MarkExpiredPackagesDeleted()
        {
            int retVal = 0;
            int keepExpTimeSpan = GetKeepExpiredTimeSpan();

            try
            {
                // datediff(DAY) counts date boundaries. With the default 30, a package whose
                // EndDate fell 31 days ago is marked and one from 30 days ago is not. The datediff
                // test applies to both status cases, so a null EndDate never passes it.
                const string SQL_QUERY_TO_MARK_PACKAGES_DELETED =
               @"update DCPackage set PackageStatus = 1, ModifiedTime = GetUtcDate() where (PackageStatus = 2 OR (PackageStatus = 0 AND EndDate is not null AND EndDate < GetUtcDate())) " +
               "AND datediff(DAY, EndDate, GetUtcDate()) > @timeSpan";

                // Runs on its own connection from dmConf instead of the csBase helpers; the using
                // block closes it even when the update throws.
                using (SqlConnection conn = new SqlConnection(dmConf.GetDorneNiaDBConnectionString()))
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    var cmd = new SqlCommand(SQL_QUERY_TO_MARK_PACKAGES_DELETED, conn);
                    cmd.Parameters.AddWithValue("@timeSpan", keepExpTimeSpan);
                    retVal = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::PruneExpiredPackages", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Deletes status 1 rows whose ModifiedTime is more than the deleted retention days old, 60
        /// by default. MarkExpiredPackagesDeleted resets ModifiedTime when marking, so an expired
        /// package lasts about both retention periods after EndDate, for example 30 + 60 days.
        /// Returns the rows deleted, or 0 after a logged exception.
        /// </summary>
        internal int PruneDeletedPackages()
        {
            int retVal = 0;
            int keepDeletedTimeSpan = GetKeepDeletedTimeSpan();

            try
            {
                const string SQL_QUERY_TO_PRUNE_DELETED_PACKAGES =
                @"delete DCPackage where PackageStatus = 1 AND datediff(DAY, ModifiedTime, GetUtcDate()) > @timeSpan";

                using (SqlConnection conn = new SqlConnection(dmConf.GetDorneNiaDBConnectionString()))
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    SqlCommand cmd = new SqlCommand(SQL_QUERY_TO_PRUNE_DELETED_PACKAGES, conn);
                    cmd.Parameters.AddWithValue("@timeSpan", keepDeletedTimeSpan);
                    retVal = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::PruneDeletedPackages", ex);
            }

            return retVal;
        }
        
        /// <summary>
        /// Returns one row per package whose visibility entries have a GUID but no login name.
        /// Those GUIDs are upper-cased and joined by commas in the GUIDs column. The temp table is
        /// dropped first if it exists, so a repeated call in one session does not fail on CREATE.
        /// </summary>
        internal DataTable GetPackagesNeedingLoginNameBackfill()
        {
            StringBuilder query = new StringBuilder("IF OBJECT_ID('tempdb.dbo.#TempTable') IS NOT NULL ");
            query.AppendLine("BEGIN");
            query.AppendLine("DROP TABLE #TempTable");
            query.AppendLine("END");
            query.AppendLine("CREATE TABLE #TempTable (PackageId int, MergedGUIDS nvarchar(max), RowNum int);");
            query.AppendLine("declare @joinedUserGUIDs nvarchar(max);");
            query.AppendLine("INSERT INTO #TempTable");
            // ROW_NUMBER with ORDER BY 1/0 numbers each package's rows from 1 in no set order;
            // RowNum 1 marks where a package's list starts.
            query.AppendLine("select DCP.PackageId, UPPER(DCP.SecuredEntityGuid), RowNum = ROW_NUMBER() OVER (PARTITION BY PackageId ORDER BY 1/0)");
            query.AppendLine("FROM DCPackageVisibility DCP WITH(NOLOCK)");
            query.AppendLine("WHERE ISNULL(DCP.SecuredEntityLoginName, '') = '' AND ISNULL(DCP.SecuredEntityGuid, '') <> '';");
            query.AppendLine("UPDATE #TempTable");
            // The variable carries a running list across rows: a RowNum 1 row resets it to its own
            // GUID, and later rows append theirs. When a package's rows A, B, C are updated in
            // RowNum order, they hold A, then A,B, then A,B,C. MAX below picks A,B,C, because a
            // prefix sorts before its extension.
            query.AppendLine("SET @joinedUserGUIDs = MergedGUIDS = (CASE WHEN RowNum = 1 THEN MergedGUIDS ELSE @joinedUserGUIDs + ',' +  MergedGUIDS END);");
            query.AppendLine("select PackageId, MAX(MergedGUIDS) as GUIDs from #TempTable GROUP BY PackageId;");

            string queryString = query.ToString();
            LogUtil.getLogger().Error("csPackage::GetPackageCountNeedingLoginNameBackfill", "Executing query:[{0}]", queryString);
            return doSelectCommand(new SqlCommand(queryString) { CommandType = CommandType.Text }, false);
        }

        /// <summary>
        /// Lists the distinct visibility GUIDs of entity types 2 and 4 that still have no login
        /// name. Returns null, not an empty list, when the query yields no table or no rows.
        /// </summary>
        internal List<string> GetEmptyLoginNameDirectoryGUIDs()
        {
            List<string> directoryGUIDsLackingLoginName = null;
            string queryString = "select Distinct(SecuredEntityGuid) from DCPackageVisibility WITH(NOLOCK) where ISNULL(SecuredEntityLoginName,'')='' AND ISNULL(SecuredEntityGuid,'')<>'' AND SecuredEntityType IN(2,4)";

            LogUtil.getLogger().Error("csPackage::GetEmptyLoginNameDirectoryGUIDs", "Executing query:[{0}]", queryString);
            var distinctDirGuids = doSelectCommand(new SqlCommand(queryString) { CommandType = CommandType.Text }, false);
            if (distinctDirGuids != null && distinctDirGuids.Rows.Count > 0)
            {
                directoryGUIDsLackingLoginName = new List<string>();
                foreach (DataRow guidRow in distinctDirGuids.Rows)
                {
                    directoryGUIDsLackingLoginName.Add(guidRow[0].ToString());
                }
            }
            return directoryGUIDsLackingLoginName;
        }

        /// <summary>
        /// Hands the GUID-to-login-name table to DCUpgradeVisibilityInfo and returns the number in
        /// the first cell of the first row, or 0 when no rows come back. int.Parse throws if that
        /// cell is not numeric.
        /// </summary>
        internal int UpdateEmptyLoginNames(DataTable guidToNameDT)
        {
            int rowsUpdated = 0;

            SqlCommand cmd = new SqlCommand("DCUpgradeVisibilityInfo") { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@GUIDToLoginNameDT", guidToNameDT);
            var result = doSelectCommand(cmd);
            if (result != null && result.Rows.Count > 0)
            {
                rowsUpdated = int.Parse(result.Rows[0][0].ToString());
            }

            return rowsUpdated;
        }
        /// <summary>
        /// Finds the package with packagestatus 0 for a report GUID and engine version in
        /// DCPackages, then loads it with getPackage. Never returns null: no match or an id of 0
        /// gives an empty DCPackage, and an exception gives one carrying 10063.
        /// </summary>
        internal DCPackage GetReportPackage(string reportGUID, int engineVersion = 0)
        {
            DCPackage package = null;
            try
            {
                string queryString = @"SELECT packageid from DCPackages where reportguid=@reportGUID and engineversion = @engineVersion and packagestatus=0";

                int id = 0;

                var cmd = new SqlCommand(queryString) { CommandType = CommandType.Text };
                cmd.Parameters.AddWithValue("@reportGUID", reportGUID);
                cmd.Parameters.AddWithValue("@engineVersion", engineVersion);

                DataTable result = doSelectCommand(cmd);

                // Only the first row is used, and the query has no ORDER BY, so with several
                // matches the server decides which id is taken.
                if (result != null && result.Rows.Count > 0 && int.TryParse(result.Rows[0][0].ToString(), out id) && id > 0)
                {
                    package = getPackage(id);
                }
            }
            catch (Exception ex)
            {
                package = new DCPackage
                {
                    errorDetail = new GenericResp
                    {
                        errorCode = PACKAGE_OPERATION_FAILED_ERROR,
                        errorMessage = "Could not fetch report details from download center"
                    }
                };


                LogUtil.getLogger().logException("csPackage::GetReportPackage", ex);
            }
            finally
            {
                if (package == null)
                {
                    package = new DCPackage();
                }
            }

            return package;
        }

        /// <summary>
        /// Returns the PackagePlatformMappingId values for a package, limited to the given platform
        /// ids when any are supplied. A null or empty platformIDs returns every mapping of the
        /// package. A packageID of 0 or less, or an exception, is logged and gives null.
        /// </summary>
        internal DataTable GetPackagePlatformMapIDs(int packageID, IEnumerable<int> platformIDs)
        {
            DataTable result = null;

            try
            {
                if (packageID > 0 )
                {
                    const string QUERY_BASE = @"select PackagePlatformMappingId from DCPackagePlatform WITH(NOLOCK) where packageID = @packageID";
                    StringBuilder queryBuilder = new StringBuilder(QUERY_BASE);
                    if (platformIDs != null && platformIDs.Any())
                    {
                        // Platform ids are integers joined into the SQL text, so {3, 8} becomes "
                        // AND platformID IN (3,8)"; only packageID goes through a parameter.
                        queryBuilder.AppendFormat(" AND platformID IN ({0})", string.Join(",", platformIDs));
                    }
                    SqlCommand cmd = new SqlCommand(queryBuilder.ToString())
                    {
                        CommandType = CommandType.Text,
                    };
                    cmd.Parameters.AddWithValue("@packageID", packageID);
                    result = doSelectCommand(cmd);
                }
                else
                {
                    LogUtil.getLogger().error("csPackage::GetPackagePlatformMapIDs", "Invalid packageID:[{0}] OR platformID:[{1}]", packageID, platformIDs == null ? "null" : string.Join(",", platformIDs));
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::GetPackagePlatformMapIDs", ex);
                LogUtil.getLogger().error("csPackage::GetPackagePlatformMapIDs", "Unable to get PackagePlatformMappingIDs for packageID:[{0}] platformIDs:[{1}]", packageID, platformIDs != null? string.Join(",", platformIDs) : string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Retention in days before expired packages are marked as deleted. It reads a
        /// GxGlobalParam value and falls back to 30 days, also when the value does not parse.
        /// </summary>
        private int GetKeepExpiredTimeSpan()
        {
            int keepExpiredTimeStampOffset = 30;
            try
            {
                const string SQL_QUERY_TO_GET_TIMESPAN =
                @"SELECT value from GxGlobalParam where name = 'DOWNLOAD_CENTER_KEEP_EXPIRED_TIMESTAMP'";

                SqlCommand cmd = new SqlCommand(SQL_QUERY_TO_GET_TIMESPAN) { CommandType = CommandType.Text };
                var result = doSelectCommand(cmd);

                // A missing row, or an exception caught below, also leaves the 30-day default. Any
                // integer that parses is used as is, zero or negative included.
                if (result != null && result.Rows != null && result.Rows.Count > 0)
                {
                    int parsedTimeSpan;
                    if (!Int32.TryParse(result.Rows[0][0].ToString(), out parsedTimeSpan))
                        LogUtil.getLogger().DebugLvl("csPackage::getAdditionalPackageInfo", 1, "Invalid entry found:[{0}]", result.Rows[0][0].ToString());
                    else
                        keepExpiredTimeStampOffset = parsedTimeSpan;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::getAdditionalPackageInfo", ex);
            }

            return keepExpiredTimeStampOffset;
        }

        /// <summary>
        /// Retention in days before deleted packages are pruned. It falls back to 60 days when no
        /// row exists or when the value does not parse.
        /// </summary>
        private int GetKeepDeletedTimeSpan()
        {
            int keepDeletedTimeStampOffset = 60;
            try
            {
                const string SQL_QUERY_TO_GET_TIMESPAN =
                @"SELECT value from GxGlobalParam where name = 'DOWNLOAD_CENTER_KEEP_DELETED_TIMESTAMP'";

                SqlCommand cmd = new SqlCommand(SQL_QUERY_TO_GET_TIMESPAN) { CommandType = CommandType.Text };
                var result = doSelectCommand(cmd);

                if (result != null && result.Rows != null && result.Rows.Count > 0)
                {
                    int parsedTimeSpan;
                    // Any integer that parses replaces the default, zero or negative included; an
                    // exception caught below also leaves 60.
                    if (!Int32.TryParse(result.Rows[0][0].ToString(), out parsedTimeSpan))
                        LogUtil.getLogger().DebugLvl("csPackage::getAdditionalPackageInfo", 1, "Invalid entry found:[{0}]", result.Rows[0][0].ToString());
                    else
                        keepDeletedTimeStampOffset = parsedTimeSpan;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csPackage::getAdditionalPackageInfo", ex);
            }

            return keepDeletedTimeStampOffset;
        }

        /// <summary>
        /// Returns each mapping id with its ReadMeUpdatedTime, under the column names
        /// PlatformMappingID and ReadmeUpdateTime. The ids are joined into the IN list as integers.
        /// </summary>
        public DataTable getPackagePlatformReadmeUpdateTime(int[] pkgPlatformMapIds)
        {
            StringBuilder cmdBuilder = new StringBuilder("SELECT PackagePlatformMappingId as PlatformMappingID, ReadMeUpdatedTime as ReadmeUpdateTime FROM DCPackagePlatform WHERE ");
            if (pkgPlatformMapIds != null && pkgPlatformMapIds.Any())
            {
                cmdBuilder.AppendFormat("PackagePlatformMappingId in ({0})", string.Join(",", pkgPlatformMapIds));
            }
            else
            {
                // A null or empty id array appends 1 = 0, so the WHERE clause stays valid and the
                // query returns an empty table with the same columns.
                cmdBuilder.Append("1 = 0");
            }

            return doSelectCommand(new SqlCommand(cmdBuilder.ToString() ) { CommandType = CommandType.Text });
        }

        /// <summary>
        /// Stamps the mapping's readme time with the database server's UTC clock rather than the
        /// web server's, and returns whatever doCommand reports.
        /// </summary>
        internal bool UpdatePackagePlatformReadmeUpdateTime(int pkgPlatformMapId)
        {
            SqlCommand cmd = new SqlCommand("UPDATE DCPackagePlatform set ReadMeUpdatedTime = getutcdate() where PackagePlatformMappingId = @PackagePlatformMappingId");
            cmd.Parameters.AddWithValue("PackagePlatformMappingId", pkgPlatformMapId);
            return doCommand(cmd);
        }
        /// <summary>
        /// Selects all columns of DCPackages for one package. platformId 0 turns the platform
        /// filter off, and a null or empty downloadTypeName turns the download type filter off. For
        /// example, (5, 0, "") returns every row for package 5.
        /// </summary>
        internal DataTable GetDCPackages(int packageId, int platformId, string downloadTypeName)
        {
            SqlCommand cmd = new SqlCommand("SELECT * FROM DCPackages DC WITH (NOLOCK) WHERE DC.PackageId = @i_PackageId " +
                                            "AND (@i_PlatformId = 0 OR DC.platformid = @i_PlatformId) AND (ISNULL(@i_DownloadType,'') = '' OR DC.downloadtype = @i_DownloadType)") { CommandType = CommandType.Text };
            cmd.Parameters.AddWithValue("@i_PackageId", packageId);
            cmd.Parameters.AddWithValue("@i_PlatformId", platformId);
            cmd.Parameters.AddWithValue("@i_DownloadType", downloadTypeName);
            return doSelectCommand(cmd);
        }
    }
}

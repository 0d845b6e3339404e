/*
 * Wraps csPackage data calls for download-center packages and their per-platform mappings, and
 * turns the rows they return into DCPlatform, DCPackage and dictionary results.
 * GetPackagePlatformFromDataRow is the shared row mapper for the package-info, platform-info and
 * checksum-pending queries. For repository server types 2 and 3 it joins the repository network
 * path with the stored location. Some methods catch exceptions and report them through errorDetail
 * or a return flag, while the plain forwarding methods let exceptions reach the caller. Each call
 * creates its own csPackage, so the methods share no state.
 */
using AppMsg;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public class dbPackage
    {
        /// <summary>
        /// Returns the data source's package when it returns one. Otherwise it returns the input
        /// package, or a new one when the input is null, which first gets a fresh errorDetail, so
        /// an errorDetail already on the input is replaced. An exception is reported in that object
        /// with code 10062 and the exception text.
        /// </summary>
        public DCPackage SavePackage(DCPackage package)
        {
            DCPackage result = (package != null) ? package : new DCPackage();
            result.errorDetail = new GenericResp();
            string functionName = "dbPackage::SavePackage";
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                // The original argument is passed, so a null package reaches the data source as
                // null even though result is a new object.
                DCPackage returnValue = packageDataSource.savePackage(package);
                if(returnValue != null)
                {
                    result = returnValue;
                }
            }
            catch(Exception ex)
            {
                result.errorDetail.errorMessage = string.Format("Exception occurred: [{0}]", ex.ToString());
                result.errorDetail.errorCode = 10062;
            }

            // Logs any error message, whether it came from the exception above or from an
            // errorDetail set by the data source.
            if(result.errorDetail != null && !string.IsNullOrEmpty(result.errorDetail.errorMessage))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(functionName, 1, result.errorDetail.errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Returns whatever the data source returns, which may be null. Only an exception is turned
        /// into a new GenericResp, with code 10062.
        /// </summary>
        public GenericResp DeletePackage(int packageId, bool softDelete)
        {
            GenericResp result = null;
            string functionName = "dbPackage::DeletePackage";
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                result = packageDataSource.deletePackage(packageId, softDelete);
            }
            catch(Exception ex)
            {
                result = new GenericResp();
                result.errorMessage = string.Format("Exception occurred: [{0}]", ex.ToString());
                result.errorCode = 10062;
            }

            if (result != null && !string.IsNullOrEmpty(result.errorMessage))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(functionName, 1, result.errorMessage);
            }

            return result;
        }

        /// <summary>
        /// Same handling as DeletePackage: the data source's GenericResp is passed through, and an
        /// exception becomes code 10062 with the exception text, logged before returning.
        /// </summary>
        public GenericResp ReassociatePackages(int entityType, int oldEntityId, int newEntityId)
        {
            GenericResp result = null;
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                result = packageDataSource.reassociatePackages(entityType, oldEntityId, newEntityId);
            }
            catch (Exception ex)
            {
                result = new GenericResp();
                result.errorMessage = string.Format("Exception occurred: [{0}]", ex.ToString());
                result.errorCode = 10062;
            }

            if (result != null && !string.IsNullOrEmpty(result.errorMessage))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("dbPackage::ReassociatePackages", 1, result.errorMessage);
            }

            return result;
        }

        /// <summary>
        /// packageName defaults to empty and is forwarded unchanged along with packageId.
        /// </summary>
        public DCPackage getPackage(int packageId, string packageName = "")
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return packageDataSource.getPackage(packageId, packageName);
        }

        public DCPackage GetReportPackage(string reportGUID, int engineVersion=0)
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return packageDataSource.GetReportPackage(reportGUID,engineVersion);
        }

        public DCPackage GetPackageReadmeFilenameAndMime(int packageId)
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return packageDataSource.GetPackageReadmeFilenameAndMime(packageId);
        }

        public GenericResp InsertPackageReadmeInfo(int packageId, int platformId, int repositoryId, string readmeFilename)
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage packageDataSource = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return packageDataSource.InsertPackageReadmeInfo(packageId, platformId, repositoryId, readmeFilename);
        }

        /// <summary>
        /// Passes platform 0 and an empty download type to getPackageInfo, and every returned row
        /// becomes one entry in platforms. packageName comes from the first row whose PackageName
        /// is non-empty and stays empty when there are no rows. platforms is only created when rows
        /// exist. An exception keeps any platforms already added and sets code 10063 with a message
        /// naming the package id.
        /// </summary>
        public DCPlatformMsg GetPackageInfo(int packageId, out string packageName)
        {
            packageName = string.Empty;
            DCPlatformMsg result = new DCPlatformMsg();
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                DataTable packagePlatformInfo = package.getPackageInfo(packageId,0, "");
                if (packagePlatformInfo != null && packagePlatformInfo.Rows.Count > 0)
                {
                    result.platforms = new List<DCPlatform>();
                    foreach (DataRow platformRow in packagePlatformInfo.Rows)
                    {
                        result.platforms.Add(GetPackagePlatformFromDataRow(platformRow));
                        if(string.IsNullOrEmpty(packageName))
                        {
                            packageName = platformRow["PackageName"].ToString();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("dbPackage::GetPackageInfo", exception);
                result.errorDetail = new GenericResp();
                result.errorDetail.errorCode = 10063;
                result.errorDetail.errorMessage = string.Format("Unable to fetch package information for packageId:[{0}] due to unexpected DB error", packageId);
            }

            return result;
        }



        /// <summary>
        /// Uses only the first returned row and returns null when none come back. On an exception
        /// it returns a new DCPlatform that holds only errorDetail with code 10063, because result
        /// is still null whenever the catch runs.
        /// </summary>
        public DCPlatform GetPackagePlatformInfo(int packageId, int platformId, string downloadType="")
        {
            DCPlatform result = null;
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                DataTable packagePlatformInfo = package.getPackageInfo(packageId, platformId,downloadType);
                if (packagePlatformInfo != null && packagePlatformInfo.Rows.Count > 0)
                {
                    result = GetPackagePlatformFromDataRow(packagePlatformInfo.Rows[0]);
                }
            }
            catch (Exception exception)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("dbPackage::GetPackagePlatformInfo", exception);
                if (result == null)
                {
                    result = new DCPlatform();
                }
                result.errorDetail = new GenericResp();
                result.errorDetail.errorCode = 10063;
                result.errorDetail.errorMessage = string.Format("Unable to fetch package information for packageId:[{0}] platformId:[{1}] due to unexpected DB error", packageId, platformId);
            }

            return result;
        }

        /// <summary>
        /// platforms is always non-null on return. result becomes Success only when rows are found.
        /// With no rows it keeps its default, and an exception sets Failed with only the exception
        /// message, which is not logged here.
        /// </summary>
        public DCPlatformMsg GetPackagesChecksumCalculationPending(int webServerClientId)
        {
            DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();

            DCPlatformMsg dcPackagePlatformResposne = new DCPlatformMsg()
            {
                platforms = new List<DCPlatform>()
            };

            DataTable packagePlatformInfo = null;

            string functionName = "dbPackage:GetPackagesChecksumCalcPending";

            logger.DebugLvl(functionName, 1, "INFO: Start.");
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                packagePlatformInfo = package.getPackagesChecksumCalculationPending(webServerClientId);

                // A null table makes the lifted comparison false, so null and empty tables both
                // take the no-entries branch.
                if (packagePlatformInfo?.Rows.Count>0)
                {
                    foreach (DataRow platformRow in packagePlatformInfo.Rows)
                    {
                        dcPackagePlatformResposne.platforms.Add(GetPackagePlatformFromDataRow(platformRow));
                    }
                    dcPackagePlatformResposne.result = DCOperationResult.Success;
                    logger.DebugLvl(functionName, 1, string.Format("INFO: Found # {0} package platform rows for which checksum calculation will be done", packagePlatformInfo?.Rows.Count));

                } else
                {
                    logger.DebugLvl(functionName, 2, "No entries exist that need checksum calculation");
                }
            }
            catch (Exception e)
            {
                dcPackagePlatformResposne.errorDetail = new GenericResp() { errorMessage = e.Message };
                dcPackagePlatformResposne.result = DCOperationResult.Failed;
            }
            logger.DebugLvl(functionName, 1, "INFO: Exit.");
            return dcPackagePlatformResposne;
        }


        /// <summary>
        /// Returns (true, rows updated) when the update completes, and (false, count so far) when
        /// anything throws. A null list also gives false, because the first Count call throws
        /// ArgumentNullException. The exception is logged as an error and not rethrown.
        /// </summary>
        public Tuple<bool,int> UpdatePackageChecksum(List<DM2ContentIndexingMsg.CommonDataItem> checkSumInfo)
        {
            string funcName = "UpdatePackageChecksum";
            int updatedRowsCount = 0;
            bool result = false;
            var logger = DM2WebLib.Utils.LogUtil.getLogger();

            try
            {
                // Items with a non-empty name are counted as found; the full list is still sent to
                // the data source.
                logger.DebugLvl(funcName, 2, string.Format("Successful in finding Checksum for # {0} items out of # {1} items", 
                    checkSumInfo.Count(d => !string.IsNullOrEmpty(d.name)),checkSumInfo.Count));

                DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();

                updatedRowsCount = package.UpdatePackageChecksum(checkSumInfo);

                logger.DebugLvl(funcName, 2, $"Number of rows updated = {updatedRowsCount} for current batch");

                result = true;
            }
            catch(Exception e)
            {
                logger.Error(funcName, "Failed to update Checksum due to exception: " + e.Message);
            }

            return Tuple.Create(result, updatedRowsCount);
        }

        /// <summary>
        /// Same lookup and error handling as the three-argument overload, plus the readme update
        /// time from the first row. lastReadmeUpdateTime stays at the default DateTime when no rows
        /// return, the column is absent, the value does not parse or an exception occurs.
        /// </summary>
        public DCPlatform GetPackagePlatformInfo(int packageId, int platformId, string packageDownloadType, out DateTime lastReadmeUpdateTime)
        {
            DCPlatform result = null;
            lastReadmeUpdateTime = new DateTime();
            try
            {
                DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
                DataTable packagePlatformInfo = package.getPackageInfo(packageId, platformId, packageDownloadType);
                if (packagePlatformInfo != null && packagePlatformInfo.Rows.Count > 0)
                {
                    result = GetPackagePlatformFromDataRow(packagePlatformInfo.Rows[0], out lastReadmeUpdateTime);
                }
            }
            catch (Exception exception)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("dbPackage::GetPackagePlatformInfo", exception);
                if (result == null)
                {
                    result = new DCPlatform();
                }
                result.errorDetail = new GenericResp();
                result.errorDetail.errorCode = 10063;
                result.errorDetail.errorMessage = string.Format("Unable to fetch package information for packageId:[{0}] platformId:[{1}] due to unexpected DB error", packageId, platformId);
            }

            return result;
        }

        /// <summary>
        /// Sets isPresentOnVisibleTo and isPresentOnEarlyPreview on each package in place and
        /// returns the same list. Both lists must be non-null. When the visibility query returns no
        /// rows, the flags keep their previous values and are not set to false.
        /// </summary>
        public List<DCPackage> populateEarlyPreviewAndVisibleToStatus(List<DCPackage> packages, List<string> userAndGroupGuids)
        {
            string combinedGuids = string.Join(",", userAndGroupGuids.ToArray());
            string pkgIds = DM2WebLib.Utils.StringUtil.ToCommaSepValue(packages, pkg => pkg.packageId.ToString());
            string rowFilter = string.Empty;

            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            DataTable rawEarlyPreviewAndVisibleToStatus = package.getUserPackageVisibilityInfo(pkgIds, combinedGuids);

            if (rawEarlyPreviewAndVisibleToStatus != null && rawEarlyPreviewAndVisibleToStatus.Rows.Count>0)
            { 
                foreach (var pkg in packages)
                {
                     //find visible to status 
                     rowFilter = string.Format("PackageId = {0} AND IsVisibleTo = 1", pkg.packageId);
                     // Example: the rows (PackageId 7, IsVisibleTo 1, IsEarlyPreview 0) and (7, 0,
                     // 1) give package 7 both flags true, since each filter matches one row. A
                     // package with no matching rows gets both flags false.
                     pkg.isPresentOnVisibleTo = (new DataView(rawEarlyPreviewAndVisibleToStatus, rowFilter, "", DataViewRowState.CurrentRows).Count > 0);

                     //find early preview status
                     rowFilter = string.Format("PackageId = {0} AND IsEarlyPreview = 1", pkg.packageId);
                     pkg.isPresentOnEarlyPreview = (new DataView(rawEarlyPreviewAndVisibleToStatus, rowFilter, "", DataViewRowState.CurrentRows).Count > 0);
                }
            }

            return packages;
        }

        /// <summary>
        /// Marks expired packages deleted first and prunes deleted packages second, putting the
        /// count each call returns into the matching out parameter. Exceptions are not caught.
        /// </summary>
        public void PrunePackages(out int packagesDeleted, out int packagesPruned)
        {
            packagesDeleted = 0;
            packagesPruned = 0;
            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            packagesDeleted = package.MarkExpiredPackagesDeleted();
            packagesPruned = package.PruneDeletedPackages();
        }

        /// <summary>
        /// Returns the table from GetPackagesNeedingLoginNameBackfill unchanged.
        /// </summary>
        public DataTable GetPackageCountNeedingLoginNameBackfill()
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return package.GetPackagesNeedingLoginNameBackfill();
        }

        public List<string> GetEmptyLoginNameDirectoryGUIDs()
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return package.GetEmptyLoginNameDirectoryGUIDs();
        }
		
        public int UpdateEmptyLoginNames(DataTable guidToNameDT)
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return package.UpdateEmptyLoginNames(guidToNameDT);
        }

        /// <summary>
        /// Returns null, not an empty array, when there are no rows. Otherwise it returns one id
        /// per row from the first column, in row order. A DBNull or non-numeric first column makes
        /// int.Parse throw.
        /// </summary>
        public int[] GetPackagePlatformMapIDs(int packageID, IEnumerable<int> platformIDs)
        {
            int[] pkgPlatformMapIDs = null;

            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            var pkgPlatformMap = package.GetPackagePlatformMapIDs(packageID, platformIDs);

            if(pkgPlatformMap != null && pkgPlatformMap.Rows.Count > 0)
            {
                pkgPlatformMapIDs = new int[pkgPlatformMap.Rows.Count];
                int i = 0;
                foreach (DataRow row in pkgPlatformMap.Rows)
                {
                    pkgPlatformMapIDs[i++] = int.Parse(row[0].ToString());
                }
            }

            return pkgPlatformMapIDs;
        }

        /// <summary>
        /// Same as GetPackagePlatformMapIDs but keeps the first column as text, so a DBNull becomes
        /// an empty string instead of throwing.
        /// </summary>
        public string[] GetStringPackagePlatformMapIDs(int packageID, IEnumerable<int> platformIDs)
        {
            string[] pkgPlatformMapIDs = null;

            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            var pkgPlatformMap = package.GetPackagePlatformMapIDs(packageID, platformIDs);

            if (pkgPlatformMap != null && pkgPlatformMap.Rows.Count > 0)
            {
                pkgPlatformMapIDs = new string[pkgPlatformMap.Rows.Count];
                int i = 0;
                foreach (DataRow row in pkgPlatformMap.Rows)
                {
                    pkgPlatformMapIDs[i++] = row[0].ToString();
                }
            }

            return pkgPlatformMapIDs;
        }


        /// <summary>
        /// Builds a DCPlatform from one package-info row, and every named column must exist. DBNull
        /// values become 0 or an empty string, and numeric columns go through int.Parse, so
        /// non-numeric text throws. PackageLocation is read without a DBNull check, and a DBNull
        /// there becomes an empty string.
        /// </summary>
        private DCPlatform GetPackagePlatformFromDataRow(DataRow platformRow)
        {
            DCPlatform dCPlatform = new DCPlatform();
            dCPlatform.pkgRepository = new DCPackageRepository();
            dCPlatform.location = platformRow["PackageLocation"].ToString();

            dCPlatform.pkgRepository.clientId = (platformRow["PackageRepClientId"] != DBNull.Value) ? int.Parse(platformRow["PackageRepClientId"].ToString()) : 0;
            dCPlatform.pkgRepository.domainAndUserName = (platformRow["PackageRepUserName"] != DBNull.Value) ?  platformRow["PackageRepUserName"].ToString() : string.Empty;
            dCPlatform.pkgRepository.encodedPassword = (platformRow["PackageRepPassword"] != DBNull.Value) ?platformRow["PackageRepPassword"].ToString() : string.Empty;
            dCPlatform.pkgRepository.serverType = (platformRow["PackageRepType"] != DBNull.Value) ? int.Parse(platformRow["PackageRepType"].ToString()) : 0;
            dCPlatform.pkgPlatformMapId = (platformRow["PlatformMappingID"] != DBNull.Value) ? int.Parse(platformRow["PlatformMappingID"].ToString()) : 0;
            dCPlatform.pkgRepository.repositoryId = (platformRow["PackageRepositoryId"] != DBNull.Value) ? int.Parse(platformRow["PackageRepositoryId"].ToString()) : 0;
            dCPlatform.pkgRepository.networkPath = (platformRow["PackageNetworkPath"] != DBNull.Value) ? Convert.ToString(platformRow["PackageNetworkPath"]) : string.Empty;
            char[] trimSlashes = new char[] { '/', '\\' };

            // For server types 2 and 3 the location is joined onto the repository's network path.
            // Leading slashes are trimmed because Path.Combine returns the second path alone when
            // it is rooted. Example: networkPath \\host\share\ and location \pkg\a.zip become
            // \\host\share\pkg\a.zip. If either part is blank, only the leading-slash trim
            // applies.
            if (dCPlatform.pkgRepository.serverType > 0)
            {
                if (dCPlatform.pkgRepository.serverType == 3 || dCPlatform.pkgRepository.serverType == 2)
                {
                    dCPlatform.location = dCPlatform.location?.TrimStart(trimSlashes);
                    if (!string.IsNullOrWhiteSpace(dCPlatform.location) && !string.IsNullOrWhiteSpace(dCPlatform.pkgRepository.networkPath))
                    {
                        dCPlatform.pkgRepository.networkPath = dCPlatform.pkgRepository.networkPath.TrimEnd(trimSlashes);
                        dCPlatform.location = System.IO.Path.Combine(dCPlatform.pkgRepository.networkPath, dCPlatform.location);
                    }
                }
            }

            // readmeRepository is only created when ReadmeRepType is present; otherwise
            // readmeRepository and readMeLocation are left unset. The readme columns then follow
            // the same DBNull defaults and the same path joining for server types 2 and 3.
            if (platformRow["ReadmeRepType"] != DBNull.Value)
            {
                dCPlatform.readmeRepository = new DCPackageRepository();
                dCPlatform.readmeRepository.serverType = int.Parse(platformRow["ReadmeRepType"].ToString());

                dCPlatform.readMeLocation = (platformRow["ReadmeLocation"] != DBNull.Value) ? platformRow["ReadmeLocation"].ToString() : string.Empty;
                dCPlatform.readmeRepository.clientId = (platformRow["ReadmeRepClientId"] != DBNull.Value) ? int.Parse(platformRow["ReadmeRepClientId"].ToString()) : 0;
                dCPlatform.readmeRepository.domainAndUserName = (platformRow["ReadmeRepUserName"] != DBNull.Value) ? platformRow["ReadmeRepUserName"].ToString() : string.Empty;
                dCPlatform.readmeRepository.encodedPassword = (platformRow["ReadmeRepPassword"] != DBNull.Value) ? platformRow["ReadmeRepPassword"].ToString() : string.Empty;
                dCPlatform.readmeRepository.networkPath = (platformRow["ReadmeRepNetworkPath"] != DBNull.Value) ? platformRow["ReadmeRepNetworkPath"].ToString() : string.Empty;
                dCPlatform.readmeRepository.repositoryId = (platformRow["ReadmePackageRepId"] != DBNull.Value) ? int.Parse(platformRow["ReadmePackageRepId"].ToString()) : 0;
                if (dCPlatform.readmeRepository.serverType > 0)
                {
                    if (dCPlatform.readmeRepository.serverType == 3 || dCPlatform.readmeRepository.serverType == 2)
                    {
                        dCPlatform.readMeLocation = dCPlatform.readMeLocation?.TrimStart(trimSlashes);
                        if (!string.IsNullOrWhiteSpace(dCPlatform.readMeLocation) && !string.IsNullOrWhiteSpace(dCPlatform.readmeRepository.networkPath))
                        {
                            dCPlatform.readmeRepository.networkPath = dCPlatform.readmeRepository.networkPath.TrimEnd(trimSlashes);
                            dCPlatform.readMeLocation = System.IO.Path.Combine(dCPlatform.readmeRepository.networkPath, dCPlatform.readMeLocation);
                        }
                    }
                }
            }
            

            return dCPlatform;
        }

        /// <summary>
        /// Reads ReadmeUpdateTime only when the row's table has that column, so queries without it
        /// still map. The platform mapping id read along the way is discarded.
        /// </summary>
        private DCPlatform GetPackagePlatformFromDataRow(DataRow platformRow, out DateTime readmeUpdateTime)
        {
            int ppmid = 0;
            readmeUpdateTime = new DateTime();
            DCPlatform dCPlatform = GetPackagePlatformFromDataRow(platformRow);

            if (platformRow.Table.Columns.Contains("ReadmeUpdateTime"))
            {
                readmeUpdateTime = getDateTimeValueFromRow("dbPackage::tPackagePlatformFromDataRow", platformRow, out ppmid);
            }
            
            return dCPlatform;
        }

        /// <summary>
        /// Returns the parsed ReadmeUpdateTime and writes PlatformMappingID to ppmid.
        /// Field&lt;int&gt; throws InvalidCastException if PlatformMappingID is DBNull. A DBNull or
        /// unparsable time is logged with the mapping id and returned as the default DateTime,
        /// because TryParse sets its output to default on failure.
        /// </summary>
        private DateTime getDateTimeValueFromRow(string func, DataRow platformRow, out int ppmid)
        {
            string sReadmeUpdateTime;
            DateTime readmeUpdateTime = new DateTime();

            ppmid = platformRow.Field<int>("PlatformMappingID");

            if (!DateTime.TryParse(sReadmeUpdateTime = platformRow["ReadmeUpdateTime"].ToString(), out readmeUpdateTime))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(func, 1, "Failed to parse output ReadmeUpdateTime:[{0}] for package platform mapping id:[{1}]", sReadmeUpdateTime, ppmid);
            }
            return readmeUpdateTime;
        }

        /// <summary>
        /// Maps each returned platform mapping id to its readme update time. If an id appears in
        /// more than one row, the last row wins because the indexer overwrites. A null table is
        /// logged with the input ids and gives an empty dictionary.
        /// </summary>
        public Dictionary<int, DateTime> getReadmeUpdateTime(int[] pkgPlatformMappingIds)
        {
            Dictionary<int, DateTime> result = new Dictionary<int, DateTime>();

            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            var rdmTime = package.getPackagePlatformReadmeUpdateTime(pkgPlatformMappingIds);

            int ppMappingId = 0;

            if (rdmTime!=null && rdmTime.Rows !=null)
            {
                for(int i=0; i<rdmTime.Rows.Count;i++)
                {
                    DataRow row = rdmTime.Rows[i];
                    DateTime readmeUpdateTime = getDateTimeValueFromRow("dbPackage::getReadmeUpdateTime", row, out ppMappingId);
                    result[ppMappingId] = readmeUpdateTime;
                }
            } else
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("dbPackage::getReadmeUpdateTime", 1, "Unable to get readme update datetime from DB. Input package platform mapping IDs: [{0}]", string.Join(",", pkgPlatformMappingIds));
            }

            return result;
        }

        public bool UpdatePackagePlatformReadmeUpdateTime(int pkgPlatformMapId)
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return package.UpdatePackagePlatformReadmeUpdateTime(pkgPlatformMapId);
        }

        /// <summary>
        /// platformId and downloadTypeName default to 0 and empty, are forwarded with packageId,
        /// and the table is returned as is.
        /// </summary>
        public DataTable GetDCPackages(int packageId, int platformId=0, string downloadTypeName="")
        {
            DM2WebDB.DorneNia.DownloadCenter.csPackage package = new DM2WebDB.DorneNia.DownloadCenter.csPackage();
            return package.GetDCPackages(packageId,platformId,downloadTypeName);
        }

    }
}

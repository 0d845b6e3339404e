/*
 * Wraps the download tables behind the dmInterface.IdmDownLoad contract, and holds one download's
 * values in the dbBase indexer under the Columns names. Most methods build a new sqlDMDownload and
 * forward to it. Some pass `this`, so the SQL layer sees the object's values, and others pass
 * nothing. The Select and Update overloads each fill a fixed seven-argument call, putting zero,
 * null or empty values in the positions they don't use. A bulk download-set update runs in three
 * steps: get the temporary table from createDownloadSetTempTable, fill it with
 * buildDownloadSetTempTable, then send it through UpdateDMDownloadSetBulk.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;

using DM2WebLib ;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;
using DM2WebDB.SQL2005;

namespace DM2WebDB {

	public class dmDownload:dbBase,dmInterface.IdmDownLoad {
		/// <summary>
		/// Member names act as column keys through ToString() in the dbBase indexer. The copy
		/// constructor walks every name here, so any member added is also copied from a source
		/// object.
		/// </summary>
		public enum Columns {
			DownloadID,
			DestinationPath,
			Description,
			FileType,
			FileSizeKB,
			UserGUID,
			ContainerID,
			Status,
			Attribute,
			CreateTime,
			DownloadTime,
			RestoreJobID,
			DownLoadSetID,
			CabFilePath,
			PruneUpdateTime,
			PruneStatus,
			TotalItemCount,
			RestoredItemCount,
			RetryOption,
			ID,
			ManifestPath,
			ContentHash,
			retentionDays,
		};

        /// <summary>
        /// Column names of the download-set rows: the temporary update table uses ResultSetID,
        /// Status and FileName, and GetDownloadItemsByStatus reads FileName and Status.
        /// </summary>
        public enum DMDownloadSet_Columns
        {
            DownloadID,
            ResultSetID,
            AppType,
            Status,
            CreateTime,
            FileName,
            ID,
            ManifestPath,
            ContentHash,
        };

        /// <summary>
        /// Column names of the option rows; GetDownloadOptions reads OptionId as the key and
        /// OptionValue as the value.
        /// </summary>
        public enum DMDownloadOption_Column
        {
            DownloadId,
            CreateTime,
            UpdateTime,
            OptionId,
            OptionValue,
            Attribute,
        }

        #region Constructor
        /// <summary>
        /// Sets neither UserGUID nor DownloadID, so it fits methods that take their keys as
        /// arguments.
        /// </summary>
        public dmDownload():base()
		{
		}

		/// <summary>
		/// Stores a Guid object, not a string, as DownloadID; a successful Insert replaces it with
		/// the value held by the SQL layer.
		/// </summary>
		public dmDownload(string userGUID)
		{
			this[Columns.UserGUID.ToString()] = userGUID;
			this[Columns.DownloadID.ToString()] = Guid.NewGuid();
		}
		
		public dmDownload(string userGUID,string downloadId)
		{
			this[Columns.UserGUID.ToString()] = userGUID;
			this[Columns.DownloadID.ToString()] = downloadId;
		}
		
		/// <summary>
		/// The chained constructor runs first and sets a fresh DownloadID. After that, each Columns
		/// key that is non-null in v overwrites it. Example: if v has DownloadID "abc" and a null
		/// UserGUID, the result keeps "abc" and the userGUID argument.
		/// </summary>
		public dmDownload(dbBase	v,string userGUID):this(userGUID)
		{
			foreach(string key in Enum.GetNames(typeof(Columns)))
			{
				if(v[key]!=null)this[key] = v[key];
			}
		}
        #endregion

		public Boolean CleanDownloadItems(string downloadID)
		{
			sqlDMDownload dl = new sqlDMDownload();

			return dl.CleanDownloadItems(downloadID);
		}

		#region static construtors
		/// <summary>
		/// The static factories return the interface type and map one to one onto the four
		/// constructors.
		/// </summary>
		static public DM2WebDB.dmInterface.IdmDownLoad instance(string userGUID)
		{
			return new dmDownload(userGUID);
		}
		static public DM2WebDB.dmInterface.IdmDownLoad instance(dbBase v, string userGUID) 
		{
			return new dmDownload(v, userGUID);
		}
		static public DM2WebDB.dmInterface.IdmDownLoad instance()
		{
			return new dmDownload();
		}
		static public DM2WebDB.dmInterface.IdmDownLoad instance(string userGUID, string downloadId)
		{
			return new dmDownload(userGUID,downloadId);
		}
		#endregion

        /// <summary>
        /// Copies DownloadID back from the SQL object only after a successful insert, so the caller
        /// sees the stored key; on failure this object is left as it was.
        /// </summary>
        public bool Insert(DbConnection conn)
        {
            sqlDMDownload _sqlD = new sqlDMDownload(this);
            if (!_sqlD.Insert(conn))
            {
                return false;
            }
            //set members
            this[Columns.DownloadID.ToString()] = _sqlD[Columns.DownloadID.ToString()];
            return true;
        }

		/// <summary>
		/// Arguments go in the order user, download, container, restore job, description,
		/// attribute, download set; this overload fixes the restore job at 0 and the description
		/// and set at null.
		/// </summary>
		public DataTable Select(string userGUID,string downloadID, string containerID, EDMAttribute attr)
		{
			return new sqlDMDownload(this).Select(
				userGUID,
				downloadID,
				containerID,
				0,
				null,
				attr,
                null
			);
		}

		/// <summary>
		/// Passes String.Empty, not null, for user and container, unlike the other overloads; the
		/// SQL layer decides how each is treated.
		/// </summary>
		public DataTable Select(string downloadID,string description, string downLoadSetID)
		{
			return new sqlDMDownload(this).Select(
				String.Empty,
				downloadID,
				String.Empty,
				0,
				description,
				EDMAttribute.None,
                downLoadSetID
			);
		}

        public DataTable Select(string downLoadSetID)
        {
            return new sqlDMDownload(this).Select(
                null,
                null,
                null,
                0,
                null,
                EDMAttribute.None,
                downLoadSetID
            );
        }

        /// <summary>
        /// Looks up the result set by numeric restore job; the overload below takes the download id
        /// string.
        /// </summary>
        public DataTable GetDownloadResultSet(int restoreJobID)
		{
			return new sqlDMDownload(this).SelectDownloadResultSet(restoreJobID);
		}

		public DataTable GetDownloadResultSet(string downloadID)
        {
            return new sqlDMDownload(this).SelectDownloadResultSet(downloadID);
        }

        public DataTable Select(int restoreJobID)
		{
			return new sqlDMDownload(this).Select(
				null,
				null,
				null,
				restoreJobID,
				null,
				EDMAttribute.None,
                null
			);
		}


		public int GetCommittedStatus(string DownloadId)
		{
            return (new sqlDMDownload(this)).GetDownloadStatusCommitted(DownloadId);
		}


		/// <summary>
		/// True only when the query returns at least one row; a null table or an empty table counts
		/// as unused.
		/// </summary>
		public bool IsDescriptionUsed(string userGUID,string description)
		{
			DataTable t = new sqlDMDownload(this).Select(
				userGUID,
				null,
				null,
				0,
				description,
				EDMAttribute.None,
                null
			);
			return t!=null && t.Rows !=null && t.Rows.Count>0;
		}

		/// <summary>
		/// Same test as above, with the search also narrowed by downLoadSetID.
		/// </summary>
		public bool IsDescriptionUsed(string userGUID, string description, string downLoadSetID)
		{
			DataTable t = new sqlDMDownload(this).Select(
				userGUID,
				null,
				null,
				0,
				description,
				EDMAttribute.None,
				downLoadSetID
				);
			return t!=null && t.Rows !=null && t.Rows.Count>0;
		}

		/// <summary>
		/// Sets the Downloaded attribute and leaves status 0 and the other fields at their zero or
		/// null values.
		/// </summary>
		public bool MarkDownloaded(string downloadID)
		{
			return new sqlDMDownload(this).Update(downloadID,
				0,
				null,
				0,
				null,
				EDMDownload.Downloaded,
				0
			);
		}

		/// <summary>
		/// Also passes EDMDownload.Downloaded, so changing the description also sets the Downloaded
		/// attribute.
		/// </summary>
		public bool UpdateDownloadDescription(string downloadID,string description)
		{
			return new sqlDMDownload(this).Update(downloadID,
				0,
				null,
				0,
				description,
				EDMDownload.Downloaded,
				0
			);
		}

		/// <summary>
		/// Passes String.Empty for path and description and EDMDownload.None, so only the status
		/// argument carries a value.
		/// </summary>
		public bool UpdateDownloadStatus(string downloadID,int status)
		{
			return new sqlDMDownload(this).Update(downloadID,
				0,
				String.Empty,
				0,
				String.Empty,
				EDMDownload.None,
				status
			);
		}

		public bool UpdateDownload(string downloadID, int restoreJobID, string destinationPath, long fileSizeKB)
		{
			return new sqlDMDownload(this).Update(downloadID,
				restoreJobID,
				destinationPath,
				fileSizeKB,
				null,
				EDMDownload.Downloaded,
				0
			);
		}

		/// <summary>
		/// Works through a new dmDownload that has no user or id, not through `this`. It first
		/// writes path and size, and only if that succeeds writes status 100 for true or 502 for
		/// false. Example: status false with a good first update writes 502 and returns that second
		/// result; a failed first update returns false with no status written.
		/// </summary>
		public bool UpdateDownload(string downloadID, string destinationPath, long fileSizeKB, bool status)
        {
			dmDownload	downloadObj		=	new dmDownload();

			bool	updateResult	=	downloadObj.UpdateDownload(
				downloadID,
				0,
				destinationPath,
				fileSizeKB
            );

			if(updateResult)
				updateResult	&=	downloadObj.UpdateDownloadStatus(
					downloadID,
					(status == false) ? 502 : 100
                );

			return updateResult;
		}

		public bool UpdateAttribute(string downloadID,EDMDownload downloadAttrib)
		{
			return new sqlDMDownload(this).Update(downloadID,0,null, 0, null,downloadAttrib,0);
		}
	
		/// <summary>
		/// Calls the database only when CVFile.Exists reports the path; otherwise returns false and
		/// records nothing.
		/// </summary>
		public bool UpdateDownloadDestinationPath(string downloadID,string DestinationPath)
		{
			bool UpdateResults = false;
			if(CVFile.Exists(DestinationPath))
			{
				UpdateResults = new sqlDMDownload(this).Update(
					downloadID,
					0, /* restoreJobId */ 
					DestinationPath,
					0, /* fileSize */
					null/* description */,
					EDMDownload.Downloaded,
					0 /* Status */
				);
			}
			return UpdateResults;
		}

		/// <summary>
		/// Clamps the arguments before the call: restoreJobID and fileSizeKB at zero or below
		/// become 0, and a null or empty path or description becomes String.Empty. Example: (-5,
		/// null, -1, null) is sent as (0, "", 0, "").
		/// </summary>
		public bool Update(
			string downloadID,
			int restoreJobID,
			string destinationPath,
			long fileSizeKB,
			string descrption,
			EDMDownload attr, int status=0
		) 
		{
			return new sqlDMDownload(this).Update(
				downloadID,
				restoreJobID > 0 ? restoreJobID : 0,
				String.IsNullOrEmpty(destinationPath) ? String.Empty : destinationPath,
				fileSizeKB > 0 ? fileSizeKB : 0,
				String.IsNullOrEmpty(descrption) ? String.Empty : descrption ,
				attr,
				status
			);
		}

        /// <summary>
        /// downloadIds is passed through as a single string, unsplit.
        /// </summary>
        public bool UpdateContainerId(string downloadIds, string containerGuid)
        {
            return new sqlDMDownload().UpdateContainerId(downloadIds, containerGuid); 
        }

		public bool UpdateRestoreJobID(string downloadID,int restoreJobID)
		{
			return new sqlDMDownload(this).Update(downloadID,
				restoreJobID,
				null,
				0,
				null,
				EDMDownload.None,
				0
			);
		}

		/// <summary>
		/// Puts processID in the restore job position and casts the status enum to its integer
		/// value.
		/// </summary>
		public bool UpdateImapToCvXmlDownloadStatus(string downloadID, int processID, EDMDownloadStatus status)
		{
			return new sqlDMDownload(this).Update(downloadID,
				processID,
				null,
				0,
				null,
				EDMDownload.None,
				(int)status
			);
		}

		public bool AddDownloadResultBulk(string downloadID, string resultSets)
		{
			return new sqlDMDownload(this).AddDownloadResultBulk(downloadID, resultSets);
		}

		public bool UpdateDownloadResultBulk(string downloadID, string resultSets)
		{
			return new sqlDMDownload(this).UpdateDownloadResultBulk(downloadID, resultSets);
		}

		/// <summary>
		/// Forwards an XML string to the bulk delete without parsing it here.
		/// </summary>
		public bool DeleteBulk(string iXml)
		{
			return new sqlDMDownload().DeleteBulk(iXml);
		}

		public bool Delete(System.Collections.Generic.List<int> restoreJobIds)
		{
			return new sqlDMDownload().Delete(restoreJobIds);
		}

		/// <summary>
		/// Paging and order arguments reach the SQL layer unchanged.
		/// </summary>
		public DataTable GetDownLoadItems(string downloadID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, int restoreStatus)
		{
			return new sqlDMDownload(this).SelectDownLoadItems(
				downloadID,
				startPageNumber,
				itemsOnPage,
				numPages,
				orderByClause,
				restoreStatus
			);
		}

        /// <summary>
        /// totalCount is set by the SQL layer, along with the page it returns.
        /// </summary>
        public DataTable GetDownLoadItemsByArchiveStatus(string downloadID, int startIndex, int itemsOnPage, int status, string orderByClause, string userGuid, out int totalCount)
        {
            return new sqlDMDownload(this).SelectDownLoadItemsByArchiveStatus(
                downloadID,
                startIndex,
                itemsOnPage,
                status,
                orderByClause,
                userGuid,
                out totalCount
            );
        }

        /// <summary>
        /// Takes the status as a dmResultSet.ERestoreStatus; the overload below takes a plain int.
        /// </summary>
        public int GetDownLoadItemsCount(string downloadID, dmResultSet.ERestoreStatus status)
		{
            return (new sqlDMDownload(this).SelectDownLoadItemsCount(
                downloadID,
                status
            ));
        }

		public int GetDownLoadItemsCount(string downloadID,int status)
		{
			return (new sqlDMDownload(this).SelectDownLoadItemsCount(
				downloadID,
				status
			));
		}

		/// <summary>
		/// Virtual so a subclass can query through a different SQL class; the name filter and
		/// exact-match flag are optional.
		/// </summary>
		public virtual DataTable SelectDownLoadSetItems(
			string downloadSetID,
			int startPageNumber,
			int itemsOnPage,
			int numPages,
			string orderByClause,
			System.Collections.Generic.List<string> downloadNamesFilter = null,
			bool exactMatch = false

		)
		{
			return new sqlDMDownload(this).SelectDownLoadSetItems(
				downloadSetID,
				startPageNumber,
				itemsOnPage,
				numPages,
				orderByClause,
				downloadNamesFilter,
				exactMatch
			);
		}

		public int GetDownLoadSetItemsCount(string downLoadSetID, System.Collections.Generic.List<string> downloadNamesFilter = null, bool exactMatch = false)
		{
			return (new sqlDMDownload(this).SelectDownLoadSetItemsCount(downLoadSetID, downloadNamesFilter, exactMatch));
		}

		/// <summary>
		/// destPath and cabFilePath are passed by ref, and the lookup fills them.
		/// </summary>
		public bool GetDestinationPath(string downloadID, ref string destPath, ref string cabFilePath)
        {
            return new sqlDMDownload().GetDestinationPath(downloadID, ref destPath, ref cabFilePath);
        }

        public bool UpdateSetForUserDownloads(string downloadSetID, string userGuid)
        {
            return new sqlDMDownload(this).UpdateSetForUserDownloads(downloadSetID, userGuid);
        }

        public bool UpdateCabFilePath(string downloadID, string cabFilePath)
        {
            return new sqlDMDownload().UpdateCabFilePath(downloadID, cabFilePath);
        }

        public DataTable GetAllPaths(string downloadIdList, string downloadSetIdList) 
        {
            return new sqlDMDownload().GetAllPaths(downloadIdList, downloadSetIdList);
        }

        /// <summary>
        /// These three static helpers forward to static members of sqlDMDownload and need no
        /// instance state.
        /// </summary>
        public static String GetAllFilePaths()
        {
            return sqlDMDownload.GetAllFilePaths();
        }

        public static DataTable GetFilePaths(long stOffset, long endOffset)
        {
            return sqlDMDownload.GetFilePaths(stOffset, endOffset);
        }

        public static long GetFilePathsCount()
        {
            return sqlDMDownload.GetFilePathsCount();
        }

        public DataTable GetRestoreJobId(string userGuid, int withInHours, string excludeRestoreJobs)
        {
            return new sqlDMDownload().GetRestoreJobId(userGuid, withInHours, excludeRestoreJobs);
        }

        public DataTable GetDownloadIdsToPrune()
        {
            return new sqlDMDownload().GetDownloadIdsToPrune();
        }

        public bool UpdateRetryOption(string downloadId, string retryOption)
        {
            return new sqlDMDownload().UpdateRetryOption(downloadId, retryOption);
        }

        public bool SetDownloadStatusInProgress(string downloadID)
        {
            return new sqlDMDownload().SetDownloadStatusInProgress(downloadID);
        }

        public bool UpdateManifestPath(string commaSepDownloadResultSetIds, string manifestPath, string lockId)
        {
            return new sqlDMDownload().UpdateManifestPath(commaSepDownloadResultSetIds, manifestPath, lockId);
        }

        public bool updateExportJobDetails(string downloadID, string results, EDMJobState state)
        {
           return new sqlDMDownload().updateExportJobDetails(downloadID, results, state);
        }

        public int GetDownloadResultSetCount(string downloadId)
        {
            return new sqlDMDownload().GetDownloadResultSetCount(downloadId);
        }

        public bool UpdateDestinationAndStatus(string resultSetId, string newDest, string downloadGuid)
        {
            return new sqlDMDownload().UpdateDestinationAndStatus(resultSetId, newDest, downloadGuid);
        }

        public static bool GetDownloadedFile(string inputId, string downloadId, ref string destPath)
        {
            return new sqlDMDownload().GetDownloadedFile(inputId, downloadId, ref destPath);
        }

        public bool UpdateDownloadAttribute(string downloadId, EDMDownloadAttribute attribute)
        {
            return new sqlDMDownload().UpdateDownloadAttribute(downloadId, attribute);
        }

        /// <summary>
        /// Rebuilds updateTable from updateStatusInfo, which also clears its old rows, then calls
        /// the database only if rows result. A null table makes the ?. test false. The downloadId
        /// check runs only when there are no rows, so a filled table goes out even with an empty
        /// id. Both logged branches return false. updateTable should come from
        /// createDownloadSetTempTable.
        /// </summary>
        public bool UpdateDMDownloadSetBulk(string downloadId, DataTable updateTable, System.Collections.Generic.List<DownloadSetUpdateInfo> updateStatusInfo)
        {
            bool result = false;

            buildDownloadSetTempTable(updateTable, updateStatusInfo);
            if (updateTable?.Rows.Count > 0)
            {
                result = new sqlDMDownload().UpdateDMDownloadSetBulk(downloadId, ref updateTable, false);
            }
            else if (String.IsNullOrEmpty(downloadId))
            {
                LogUtil.getLogger().Error("dmDownload:UpdateDMDownloadSetBulk", "DownloadId input missing");
            }
            else
            {
                LogUtil.getLogger().Error("dmDownload:UpdateDMDownloadSetBulk", "Call to database skipped as no items supplied in the input.");
            }

            return result;
        }

        public bool UpdateDownloadResultItemStatus(string downloadId, string documentId, string filePath, int status)
        {
            return new sqlDMDownload().UpdateDownloadResultItemStatus(downloadId, documentId, filePath, status);
        }

        /// <summary>
        /// Calls the bulk update with a null id and the create flag true, and receives the table
        /// through ref. On failure it logs and still returns the variable, which stays null unless
        /// that call assigned it.
        /// </summary>
        public DataTable createDownloadSetTempTable()
        {
            DataTable updateTable = null;

            if (!new sqlDMDownload().UpdateDMDownloadSetBulk(null, ref updateTable, true))
            {
                LogUtil.getLogger().Error("dmDownload:createDownloadSetTempTable", "Unable to create the temporary table to populate tags and documents info.");
            }

            return updateTable;
        }

        /// <summary>
        /// Clears old rows first, so calling it again never adds to an earlier batch. Each info
        /// gives one row made of resultSetId, status and newPath, the last stored as FileName;
        /// documentId, filePath and appId are not written. A null list leaves the table empty.
        /// </summary>
        public void buildDownloadSetTempTable(DataTable updateTable, System.Collections.Generic.List<DownloadSetUpdateInfo> updateStatusInfo)
        {
            if (updateTable == null)
                return;
            updateTable.Rows.Clear();
            updateStatusInfo?.ForEach((info) =>
            {
                var dr = updateTable.NewRow();
                dr[DMDownloadSet_Columns.ResultSetID.ToString()] = info.resultSetId;
                dr[DMDownloadSet_Columns.Status.ToString()] = info.status;
                dr[DMDownloadSet_Columns.FileName.ToString()] = info.newPath;
                updateTable.Rows.Add(dr);
            }
            );           
        }

        /// <summary>
        /// Carries one download-set item. GetDownloadItemsByStatus fills documentId, filePath,
        /// resultSetId, status and appId, and buildDownloadSetTempTable reads resultSetId, status
        /// and newPath, so the caller sets newPath between the two.
        /// </summary>
        public class DownloadSetUpdateInfo
        {
            public string resultSetId;
            public string documentId;
            public string filePath;
            public string newPath;
            public EDMDownloadStatus status;
            public int appId;
        }

        /// <summary>
        /// pageNr is passed as the start index. The method returns null, not an empty list, when no
        /// rows come back. A null Status becomes 0 cast to EDMDownloadStatus, and a null AppId
        /// becomes 0.
        /// </summary>
        public System.Collections.Generic.List<DownloadSetUpdateInfo> GetDownloadItemsByStatus(string downloadId, int pageNr, int pageSize, int status, string orderby, string userguid)
        {
            int totalCount;
            System.Collections.Generic.List<DownloadSetUpdateInfo> dataList = null;

            var dt = GetDownLoadItemsByArchiveStatus(downloadId, pageNr, pageSize, status, orderby, userguid, out totalCount);
            if (dt?.Rows?.Count > 0)
            {
                dataList = (from row in dt.AsEnumerable()
                            select new DownloadSetUpdateInfo
                            {
                                documentId = row.Field<string>(dmResultSet.Columns.documentID.ToString()),
                                filePath = row.Field<string>(DMDownloadSet_Columns.FileName.ToString()),
                                resultSetId = row.Field<string>(dmResultSet.Columns.ResultSetID.ToString()),
                                status = (EDMDownloadStatus)(row.Field<int?>(DMDownloadSet_Columns.Status.ToString()) ?? 0),
                                appId = row.Field<int?>(dmResultSet.Columns.AppId.ToString()) ?? 0
                            }
                            ).ToList();
            }

            return dataList;
        }

        public bool UpdateDownloadResultSetStatus(string downloadId, int oldStatus, int newStatus)
        {
            return new sqlDMDownload().UpdateDMDownloadResultSetStatus(downloadId, oldStatus, newStatus);
        }

        /// <summary>
        /// Skips the database call when options is null or empty.
        /// </summary>
        public void InsertDownloadOptions(string downloadId, System.Collections.Generic.Dictionary<int, string> options)
        {
            if (options?.Count > 0)
            {
                new sqlDMDownload().InsertDownloadOptions(downloadId, options);
            }
        }

        /// <summary>
        /// Loads the whole option dictionary on each call; returns null when there are no options
        /// or optionId is absent.
        /// </summary>
        public string GetDownloadOption(string downloadId, int optionId)
        {
            var options = GetDownloadOptions(downloadId);
            return options?.ContainsKey(optionId) == true ? options[optionId]: null;
        }

        /// <summary>
        /// A row with a null OptionId gets the key -1. Repeated keys, including two null ids, make
        /// ToDictionary throw ArgumentException. Returns null, not an empty dictionary, when no
        /// rows come back.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, string> GetDownloadOptions(string downloadId)
        {
            System.Collections.Generic.Dictionary<int, string> options = null;
            var result = new sqlDMDownload().GetDownloadOptions(downloadId);
            if (result?.Rows.Count > 0)
            {
                options = result.AsEnumerable().ToDictionary(row => row.Field<int?>(DMDownloadOption_Column.OptionId.ToString()) ?? -1
                                                , row => row.Field<string>(DMDownloadOption_Column.OptionValue.ToString())
                                    );
            }

            return options;
        }

        /// <summary>
        /// Only 100 and 101 count as success; for example, the 502 that UpdateDownload writes on
        /// failure returns false.
        /// </summary>
        public bool IsSuccess(int status)
        {
            if (status == 100 || status == 101)
                return true;
            return false;
        }

        /// <summary>
        /// Gets the export container GUID from dmContainerExport, then returns the id that
        /// dmContainer gives for that GUID.
        /// </summary>
        public int GetDownloadsetContainerId(string downloadId)
        {
            int containerId;
            string containerGuid;
            dmContainerExport.GetContainerGuidForExport(downloadId, out containerId, out containerGuid);
            // Get the container ID.
            var id = new dmContainer().GetContainerId(containerGuid);
            return id;
        }

    }

    /// <summary>
    /// Runs the download-set item query through sqlDMDownloadSearchResultsExport. Its override
    /// always sends a null name filter and exactMatch false, whatever the caller supplies.
    /// </summary>
    public class dmDownloadSearchResultsExport : dmDownload
    {
        public override DataTable SelectDownLoadSetItems(
            string downloadSetID,
            int startPageNumber,
            int itemsOnPage,
            int numPages,
            string orderByClause,
            System.Collections.Generic.List<string> downloadNamesFilter = null,
            bool exactMatch = false
        )
        {
            return new sqlDMDownloadSearchResultsExport(this).SelectDownLoadSetItems(
                downloadSetID,
                startPageNumber,
                itemsOnPage,
                numPages,
                orderByClause,
                null,
                false
            );
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.DM2Cache;

using AppMsg;

using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;


namespace DM2WebDB
{
	/// <summary>
	/// Data-access facade over csArchiveFile and sqlArchiveFile for restore validity checks, chunk
	/// offsets and index archive-file processing; results are cached under CacheEntity.Restore.
	/// </summary>
	public class dmArchiveFile
	{

		/// <summary>
		/// Ordinals and names match the result-set columns; rows are read by ToString() of a
		/// member, so renaming a member breaks column lookups.
		/// </summary>
		public enum Columns
		{
			ArchFileId = 0,
			AppId = 1,
			CloudId = 2,
			InvalidArchFileId = 3
		}

		/// <summary>
		/// Member names are used as column names via ToString(), so they must match the casing
		/// returned by GetValidArchChunkForJob exactly.
		/// </summary>
		public enum dmChunkListByJobColumns
		{
			archFileId = 0,
			chunkNumber = 1,
			physicalOffset = 2,
			physicalSize = 3
		}

        public DataTable GetCloudIds(List<int> subClientIds)
        {
            csArchiveFile csArchiveFile = new csArchiveFile();
            return csArchiveFile.GetCloudIds(subClientIds);
        }

        /// <summary>
        /// Generic call for running GetInvalidArchiveFileIds stored procedure in DB.
        /// ***** Not meant for direct use, please use either one of:
        /// 1. dmArchiveFile.GetInvalidArchiveFileIds(string input)
        /// 2. dmArchiveFile.isArchiveFileIdValid()
        /// Reason: Each usecase has different parameters, can't guess the defaults programmatically without hardocding here *****
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public DataTable GetInvalidArchiveFileIds(string input)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string methodName = "dmArchiveFile::GetInvalidArchiveFileIds";
            
            // When the restore offset sync option is 3, every id in the input is reported invalid
            // without touching the database.
            if (isForceSyncOn())
            {
                logger.DebugLvl(methodName, 5, "Assuming all entries as invalid:[{0}] for test purpose", input);
                return populateTable(input);
            }

            csArchiveFile csArchFile = new csArchiveFile();
            return csArchFile.GetInvalidArchiveFileIds(input, false);
        }

        private DataTable makeInvalidArchFileSchema()
        {
            DataTable ArchiveFileSchema = new DataTable
            {
                Columns = { new DataColumn(Columns.ArchFileId.ToString(), typeof(Int32)) }
            };
           
            return ArchiveFileSchema;
        }

        private DataTable populateTable(string values)
        {
            // Empty entries are dropped, so "5,,7," yields two rows; a non-numeric entry makes
            // int.Parse throw FormatException.
            string[] IdValues = values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            DataRow dr = null;
            DataTable ArchiveFileSchema = makeInvalidArchFileSchema();
            foreach (var value in IdValues)
            {
                dr = ArchiveFileSchema.NewRow();
                dr[Columns.ArchFileId.ToString()] = int.Parse(value);
                ArchiveFileSchema.Rows.Add(dr);
            }

            return ArchiveFileSchema;
        }

        private bool isForceSyncOn()
        {
            // Missing setting defaults to 0, which leaves force-sync off.
            return (dmSetting.GetSettingIntValue(EDMSetting.RESTORE_OFFSET_SYNC_OPTION.ToString(), 0) == 3);
        }

        /// <summary>
        /// Check and return boolean indicate if an archive file id is valid for restore or not
        /// </summary>
        /// <param name="Id">Archive file Id to check</param>
        /// <param name="TreatTapeOnlyDataAsValid">
        ///     Some archive files may only have copy on the tapes. While most of the restore ops work
        ///     fine with online-only data as it doesn't need any data in the archive file cache, others
        ///     such as Aging, Refresh-Copy, Data Leak Check etc. uses archive file cache. Such ops need
        ///     archive files cache to have the data populated. Default value is False, set this to True
        ///     only if you're sure the the given op can safely treat tape only data as valid.
        /// </param>
        /// <returns></returns>
        public bool isArchiveFileIdValid(int Id, bool TreatTapeOnlyDataAsValid)
        {
            bool isArchFileValid = false;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            string methodName = "dmArchiveFile::isArchiveFileIdValid";
            
            // The flag is part of the key because the same id can be valid with tape-only data
            // allowed and invalid without it, e.g. "ArchiveFile_42_Status_TapeOnlyCopyValid_True".
            string cacheKey = string.Format("ArchiveFile_{0}_Status_TapeOnlyCopyValid_{1}", Id, TreatTapeOnlyDataAsValid);
            Object ArchFileValidOrNot = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.Restore);            
            if (ArchFileValidOrNot == null)
            {                
                DataTable InvalidArchFileList = new csArchiveFile().GetInvalidArchiveFileIds(Id.ToString(), TreatTapeOnlyDataAsValid);
                // A null table counts as invalid, so a failed lookup never reports the file as
                // restorable.
                isArchFileValid = (InvalidArchFileList != null && InvalidArchFileList.Rows.Count == 0);
                // Stored as a string and kept for 300 seconds, so a status change can take up to
                // five minutes to show.
                CacheImpl.AddWithExpiry(cacheKey, isArchFileValid.ToString(), CacheImpl.CacheEntity.Restore, 5*60);
            }
            else
            {
                // The cached value is the string written above ("True"/"False"), which
                // Convert.ToBoolean parses back.
                isArchFileValid = Convert.ToBoolean(ArchFileValidOrNot.ToString());
            }
            // Invalid results log at level 1 so they show up at lower verbosity than valid ones at
            // level 3.
            logger.DebugLvl(methodName, (isArchFileValid == true ? 3 : 1), "Archive file id {0} is {1}. Requested flag TreatTapeOnlyDataAsValid = ${2}. {3}",
                Id, (isArchFileValid == true ? "valid" : "invalid"), TreatTapeOnlyDataAsValid, (ArchFileValidOrNot != null ? "Got status from cache" : "") );

            return isArchFileValid;
        }

        public bool AddInvalidArchiveFilesToDM2DB(DataTable tblItems)
		{
			// Under force sync nothing is written, yet success is returned so callers proceed as
			// normal.
			if(isForceSyncOn())
			{
				return true;
			}
			sqlArchiveFile oArchiveFileDB = new sqlArchiveFile();
			return oArchiveFileDB.AddInvalidArchiveFilesToDM2DB(tblItems);
		}

		public static Int32 GetSubClientCount(Int32 cloudId)
		{
			csArchiveFile archFile = new csArchiveFile();
			return archFile.GetSubClientCount(cloudId);
		}

        public static NameValueMaps GetValidArchInfoForJob(Int64 jobId, UInt32 commcellId)
		{
			/// Get valid archive chunk info for given jobId from Cache.
			/// If Cache does not contain this vallue, call DB API to get the information.
			/// Once we get valid information from DB, save it in Cache.

			NameValueMaps archChunkData = null;
            
            string cacheKey = string.Format("GetArchChunkByJob_{0}_{1}", jobId, commcellId);

			Object tmp = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.Restore);
			// An empty cached map is treated as a miss and reloaded from the database.
			if (tmp != null && ((tmp as NameValueMaps)?.nameValues?.Count ?? 0) != 0)
			{
				archChunkData = tmp as NameValueMaps;
				return archChunkData;
			}

			DataTable archChunk = csArchiveFile.GetValidArchChunkForJob(jobId,commcellId);

			/// We only need archive file id and maximum offset for all the chunks of given job
			/// That's sufficient to stub it for Extractor to restore

			if (archChunk != null)
			{
				if (archChunk.Rows?.Count > 0)
				{
					archChunkData = new NameValueMaps();
					archChunkData.nameValues = new List<NameValueMap>();
					foreach (DataRow dr in archChunk.Rows)
					{
						int archFileId = dr.Field<int>(dmChunkListByJobColumns.archFileId.ToString());
						Int64 physicalOffset = dr.Field<Int64>(dmChunkListByJobColumns.physicalOffset.ToString());
						Int64 physicalSize = dr.Field<Int64>(dmChunkListByJobColumns.physicalSize.ToString());

						// Example: offset 1000 with size 500 gives end offset 1500.
						Int64 endOffset = physicalOffset + physicalSize;

						int indexOfArchId;
						// Linear search per row, so cost grows with rows times distinct archive
						// files.
						if ((indexOfArchId = archChunkData.nameValues.FindIndex(n => n.name == archFileId.ToString())) == -1)
						{ 
							archChunkData.nameValues.Add(new NameValueMap()
							{
								name = archFileId.ToString(),
								value = endOffset.ToString()
							});
						}
						else
						{ 
							/// We update it only with the maximum of current endoffset and the one saved in Cache
							/// We can skip the earlier one, as a higher endoffset will anyway restore file from 0 till that offset
							if (endOffset > Convert.ToInt64(archChunkData.nameValues[indexOfArchId].value))
							{ 
								archChunkData.nameValues[indexOfArchId].value = endOffset.ToString();
							}
						}
					}


					// Added without expiry, unlike the validity status; only non-empty results are
					// cached, so a job with no chunks is queried each time.
					CacheImpl.Add(cacheKey, archChunkData, CacheImpl.CacheEntity.Restore);
				}
			}
			return archChunkData;
		}

        public string GetArchiveFilesToSkipRefCopy(string commaSeparatedSubClientIdList)
        {
            /// An archive files may only have copy on tape, we can't take such archive file for Ref-Copy or other such
            /// operations. Pls look at GetInvalidArchiveFileIds() for more details.

            DorneNia.csArchiveFile csArchiveFile = new csArchiveFile();

            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            StringBuilder tapeOnlyArchFiles = new StringBuilder();
            DataTable tapeOnlyData = csArchiveFile.GetArchiveFilesToSkipRefCopy(commaSeparatedSubClientIdList);

            logger.DebugLvl("dmArchiveFile:GetArchiveFilesToSkipRefCopy", 4, "Input received: [{0}]", commaSeparatedSubClientIdList);

            // An empty or null result yields an empty string, not null.
            if (tapeOnlyData != null && tapeOnlyData.Rows.Count > 0)
            {
                logger.DebugLvl("dmArchiveFile:GetArchiveFilesToSkipRefCopy", 4, "Found # {0} archive files which have copy only on tape.", tapeOnlyData.Rows.Count);
                for (int i = 0; i < tapeOnlyData.Rows.Count; i++)
                {
                    // Output is a comma-separated id list such as "3,8,12" with no trailing comma.
                    tapeOnlyArchFiles.Append(tapeOnlyData.Rows[i][Columns.ArchFileId.ToString()]);
                    
                    /// do not append the last comma
                    if (i < tapeOnlyData.Rows.Count - 1)
                        tapeOnlyArchFiles.Append(",");
                }
            }
            else
            {
                logger.DebugLvl("dmArchiveFile:GetArchiveFilesToSkipRefCopy", 4, "None of sub clients requested have tape only data.");
            }

            return tapeOnlyArchFiles.ToString();
        }

        public IdxArchiveFileInsertResp BuildIdxArchFile(IndexingMsg.IdxArchiveFileInfoList archList)
        {
            IdxArchiveFileInsertResp csResp = new IdxArchiveFileInsertResp();
            csArchiveFile csArchiveFile = new csArchiveFile();
            DataTable dt = csArchiveFile.BuildIdxArchFile(archList);

            if (dt != null)
            {
                if (dt.Rows?.Count > 0)
                {
                    // A null error code maps to 0; the count columns are read as non-nullable
                    // long, so a null count throws.
                    csResp.errorCode = dt.Rows[0].Field<int?>("o_errorCode") ?? 0;
                    csResp.errorMessage = dt.Rows[0].Field<string>("o_errorMsg");
                    csResp.csdbOnlyAFileCount = dt.Rows[0].Field<long>("o_csdbOnlyCount");
                    csResp.indexOnlyAFileCount = dt.Rows[0].Field<long>("o_IndexOnlyCount");
                    csResp.csdbAndIndexAFileCount = dt.Rows[0].Field<long>("o_csdbAndIndexCount");
                }
            }
            return csResp;
        }

        public IdxArchiveFileProcessResp ProcessIdxArchFile(int subclientId)
        {
            IdxArchiveFileProcessResp csResp = new IdxArchiveFileProcessResp();
            csArchiveFile csArchiveFile = new csArchiveFile();
            DataTable dt = csArchiveFile.ProcessIdxArchFile(subclientId);

            if (dt != null)
            {
                if (dt.Rows?.Count > 0)
                {
                    csResp.errorCode = dt.Rows[0].Field<int?>("o_errorCode") ?? 0;
                    csResp.errorMessage = dt.Rows[0].Field<string>("o_errorMsg");
                    csResp.readyToIndexDeleteCount = dt.Rows[0].Field<long>("o_readyToIndexDelete");
                    csResp.readyToSynthesisCount = dt.Rows[0].Field<long>("o_readyToSynthesis");
                    csResp.readyToPruneCount = dt.Rows[0].Field<long>("o_readyToPrune");
                }
            }
            return csResp;
        }

        /// <summary>
        /// Per-call counts of archive files found only in CSDB, only in the index, or in both.
        /// </summary>
        public class IdxArchiveFileInsertResp
        {
            public long csdbOnlyAFileCount;
            public long indexOnlyAFileCount;
            public long csdbAndIndexAFileCount;
            public int errorCode;
            public string errorMessage;

        }

        /// <summary>
        /// Counts of archive files ready for index delete, synthesis and pruning for one subclient.
        /// </summary>
        public class IdxArchiveFileProcessResp
        {
            public long readyToIndexDeleteCount;
            public long readyToSynthesisCount;
            public long readyToPruneCount;
            public int errorCode;
            public string errorMessage;
        }
    }
}

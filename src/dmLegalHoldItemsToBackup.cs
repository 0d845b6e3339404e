/*
 * Records the items added to a legal hold, in two stages. BulkInsertLegalHoldItemsToBackup first
 * writes the items as XML metadata files in chunks of up to 100, registering each file through
 * sqlLegalHoldItemsToBackup. It then builds the item rows, either as a delimited text file when
 * the remote database option is off or as a DataSet of batched tables when it is on, and hands
 * them to BulkInsertItemsToBackupList. A per-job counter kept in DM2Cache numbers items across
 * successive calls for the same job until ClearItemPointerForJob removes it. The other methods
 * forward queries, counts and deletes to sqlLegalHoldItemsToBackup.
 */
#region Using directives
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

using DM2WebDB.dmInterface;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.SQL2005;
using DM2WebDB.DorneNia;
using DM2ContentIndexingMsg;
using LegalHolDMsg = DM2ContentIndexingMsg;
using static DM2WebDB.dmLegalHoldItemsToBackup;

#endregion

namespace DM2WebDB
{
    /// <summary>
    /// class dmLegalHoldItemsToBackup.</summary>
    public class dmLegalHoldItemsToBackup : dbBase, IdmLegalHoldItemsToBackup
    {
        /// <summary>
        /// Set only at the start of BulkInsertLegalHoldItemsToBackup and read by
        /// createLegalHoldItemsToBackupListFile, so that private builder sees their defaults if it
        /// is reached any other way.
        /// </summary>
        private bool enableRemoteDB;
        /// <summary>
        /// The number of rows per DataTable in remote mode; it is read from the
        /// LegalHoldBatchSizeForRemoteDB setting, which defaults to 100.
        /// </summary>
        private int RemoteDBBatchLimit;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public dmLegalHoldItemsToBackup()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="v">Object to be copied.</param>
        public dmLegalHoldItemsToBackup(dbBase v)
        {
            // Copies only the names in this class's Columns enum, and only when they are non-null
            // in the source.
            foreach (string item in Enum.GetNames(typeof(Columns)))
            {
                if (v[item] != null)
                {
                    this[item] = v[item];
                }
            }
        }

        /// <summary>
        /// Creates an object of dmLegalHoldItemsToBackup
        /// </summary>
        /// <returns>dmLegalHoldItemsToBackup object</returns>
        public static IdmLegalHoldItemsToBackup instance()
        {
            return new dmLegalHoldItemsToBackup();
        }

        /// <summary>
        /// Creates an object of dmLegalHoldItemsToBackup
        /// </summary>
        /// <param name="v">The object to be copied</param>
        /// <returns>dmLegalHoldItemsToBackup object</returns>
        public static IdmLegalHoldItemsToBackup instance(dbBase v)
        {
            return new dmLegalHoldItemsToBackup(v);
        }


        #region Insert_BulkInsertOperation
        /// <summary>
        /// This method inserts legalhold items into dm2legalholditems table
        /// </summary>
        /// <param name="backupItemsList">List of items to be added to legal hold</param>
        /// <param name="filePath">Temporary file path to create a .txt file that has bulk insert data</param>
        /// <returns>bool</returns>
        public bool BulkInsertLegalHoldItemsToBackup(LegalHoldItemsToBackup backupItemsList, string filePath)
        {
            string methodName = "BulkInsertLegalHoldItemsToBackup";
            DateTime startTime = DateTime.Now;

            try
            {
                // Both settings are read again on every call, so a configuration change takes
                // effect on the next batch.
                enableRemoteDB = dmConf.IsRemoteDM2Enabled();
                RemoteDBBatchLimit = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("LegalHoldBatchSizeForRemoteDB", 100);

                // The DataSet exists only in remote mode. In local mode it stays null and the rows
                // go to a text file instead.
                DataSet addItemToLHSet = enableRemoteDB ? new DataSet() : null;
                string restoreBasePath = dmConf.getRestoreFolderPath();
                // Reads the first item directly, so the list must hold at least one item. Every
                // item is treated as belonging to the first item's hold and job.
                restoreBasePath = Path.Combine(restoreBasePath, "LegalHold", FileOperation.RemoveInvalidFileNameCharacter(backupItemsList[0].LegalHoldName, dmSetting.GetReplaceCharforInvalidFileNameChar()));

                // createLegalHoldItemsXMLFiles writes into the parent directory of the path it is
                // given. The final LegalHoldItems segment is therefore treated as a file name, and
                // the XML files land in the job-id folder.
                string strPath1 = Path.Combine(restoreBasePath, backupItemsList[0].JobId.ToString(), "LegalHoldItems");
                // The XML stage runs first; if it fails, no rows reach the item table.
                bool success = createLegalHoldItemsXMLFiles(strPath1, backupItemsList);

                if (success == false)
                {
                    return false;
                }

                // insert into the DB request to the sql server using bulk insert method
                string fileName = Guid.NewGuid().ToString() + ".txt";
                // A GUID file name keeps separate batches that share filePath from writing over
                // each other.
                string listFileName = Path.Combine(filePath, fileName);
                TextFileWriter itemTxtWriterObj = null;
                if (createLegalHoldItemsToBackupListFile(listFileName, backupItemsList, ref itemTxtWriterObj, addItemToLHSet))
                {
                    sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
                    // The text file is deleted whether the bulk insert succeeds or fails. In
                    // remote mode the writer is null, so there is nothing to delete.
                    if (!csImpl.BulkInsertItemsToBackupList(listFileName, addItemToLHSet))
                    {
                        if (itemTxtWriterObj != null)
                        {
                            itemTxtWriterObj.delete();
                        }
                        return false;
                    }
                    else
                    {
                        if (itemTxtWriterObj != null)
                        {
                            itemTxtWriterObj.delete();
                        }
                    }
                }
                else
                {
                    if (itemTxtWriterObj != null)
                    {
                        itemTxtWriterObj.delete();
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                // Exceptions from either stage are logged and reported as false, and the timing
                // log below is then skipped.
                LogUtil.getLogger().logException(methodName, e);
                return false;
            }            
            
            DateTime endTime = DateTime.Now;
            LogUtil.getLogger().DebugLvl(methodName, 3, "Total time taken by " + nameof(BulkInsertLegalHoldItemsToBackup) +
                " :[{0}]ms ", (endTime - startTime).TotalMilliseconds);            
            return true;
        }

        public static string getCacheKeyForJobPointer(int jobid)
        {
            // For example, job 42 gives the key ItemPointerForJob_42.
            return string.Format("ItemPointerForJob_{0}", jobid);
        }

        public static void ClearItemPointerForJob(int jobId)
        {
            // With the key gone, the next cache read converts null to 0, so the job's numbering
            // starts again at 1.
            DM2Cache.CacheImpl.Remove(getCacheKeyForJobPointer(jobId));
        }

        /// <summary>
        /// This method creates the delimiter separated file with all the required columns on
        /// an item
        /// </summary>
        /// <param name="listFileName">Path of the file to be created</param>
        /// <param name="backupItemsList">List of items to be inserted into LegalHoldItems table</param>
        /// <returns>bool</returns>
        private bool createLegalHoldItemsToBackupListFile(string listFileName, LegalHoldItemsToBackup backupItemsList, ref TextFileWriter itemTxtWriterObj, DataSet addItemToLHSet)
        {
            // Builds the rows for the bulk insert: a text file in local mode, or batched tables in
            // remote mode. Each item gets a running pointer number, continued from the cache for
            // jobs with a positive id.
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataRow newRow = null;
            System.IO.FileInfo listFileInfoObj = new System.IO.FileInfo(listFileName);
            DataTable resultsetToInsert = null;
            // check for directory existence, if not create
            if (!System.IO.Directory.Exists(listFileInfoObj.DirectoryName))
            {
                System.IO.Directory.CreateDirectory(listFileInfoObj.DirectoryName);
            }
            // The fixed literal is used as the delimiter only when the DMBulkInsert_Delim setting
            // is absent.
            object delimitObj = new dmSetting(this).GetSetting("DMBulkInsert_Delim");
            String delim = (delimitObj == null) ? "CV0X12" : delimitObj.ToString();

            itemTxtWriterObj = enableRemoteDB ? null : new TextFileWriter(listFileInfoObj.DirectoryName, listFileInfoObj.Name);
            // In remote mode the first condition is true and the file is never opened. In local
            // mode a failed open skips the loop, and the result then comes from close() further
            // down.
            if ((itemTxtWriterObj == null && enableRemoteDB) || itemTxtWriterObj.openFile(true))
            {
                logger.DebugLvl(nameof(dmLegalHoldItemsToBackup) + ":" + nameof(createLegalHoldItemsToBackupListFile), 4, string.Format("Number of items in current batch is {0}", backupItemsList?.BackupItemCount));

                int pointer = 0;
                string jobpointercachekey = string.Empty;
                if (backupItemsList.BackupItemCount > 0)
                {
                    if (backupItemsList[0].JobId > 0)
                    {
                        jobpointercachekey = getCacheKeyForJobPointer(backupItemsList[0].JobId);
                        // Resumes numbering from the cached value. For example, if an earlier
                        // batch of 3 left 3 in the cache, a new batch of 2 numbers its items 4 and
                        // 5 and stores 5.
                        pointer = Convert.ToInt32(DM2Cache.CacheImpl.Get(jobpointercachekey));
                    }
                    else
                    {
                        // Jobs without a positive id are numbered from 1 on every call, and their
                        // counter is never cached.
                        jobpointercachekey = null;
                        pointer = 0;
                    }
                    logger.DebugLvl(nameof(dmLegalHoldItemsToBackup) + ":" + nameof(createLegalHoldItemsToBackupListFile), 4, string.Format("Backup path pointer is now at {0}. JobID: {1}", pointer, backupItemsList[0].JobId));
                }

                for (int i = 0; i < backupItemsList.BackupItemCount; i++)
                {
                    if (enableRemoteDB)
                    {
                        // Starts a new table every RemoteDBBatchLimit items. With a limit of 100
                        // and 250 items, ResultBatch0 holds items 0–99, ResultBatch1 holds 100–199
                        // and ResultBatch2 holds 200–249.
                        if (i % RemoteDBBatchLimit == 0)
                        {
                            resultsetToInsert = new sqlLegalHoldItemsToBackup().CreateLHItemsToBackupTable();
                            resultsetToInsert.TableName = $"ResultBatch{i / RemoteDBBatchLimit}";
                            addItemToLHSet.Tables.Add(resultsetToInsert);
                        }
                        // The empty row is added to the table first and filled afterwards by
                        // writeToFile. In local mode newRow stays null.
                        newRow = resultsetToInsert.NewRow();
                        resultsetToInsert.Rows.Add(newRow);
                    }

                    // The pre-increment gives the first item the cached value plus one.
                    string line = backupItemsList[i].writeToFile(backupItemsList.StateXML, backupItemsList.TagsXML, delim, (++pointer), newRow);
                    if (!enableRemoteDB)
                    {
                            itemTxtWriterObj.write(line, false, true);
                    }
                }
                // write jobpointer to cache
                if (jobpointercachekey != null)
                {
                    // Stored without expiration, so the counter lasts until ClearItemPointerForJob
                    // removes it.
                    DM2Cache.CacheImpl.AddWithNoExpiration(jobpointercachekey, pointer);
                }
            }

            bool IsSucceeded = false;

            // Remote mode reports success without any further check, because the rows are only
            // sent to the database later, by the caller.
            if (enableRemoteDB)
            {
                IsSucceeded = true;
            }
            else if (itemTxtWriterObj != null)
            {
                IsSucceeded = itemTxtWriterObj.close();
            }
            else
            {
                IsSucceeded = false;
            }
            return IsSucceeded;
        }

        /// <summary>
        /// Writes the items as XML files of up to 100 items each, named LegalHoldItems_1.xml,
        /// LegalHoldItems_2.xml and so on, and registers each file in the database once it has been
        /// closed. With zero items the loop never runs and true is returned.
        /// </summary>
        public bool createLegalHoldItemsXMLFiles(string XMLFileName, LegalHoldItemsToBackup backupItemsList)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DateTime methodStartTime = DateTime.Now;
            System.IO.FileInfo XMLFolderInfiObj = new System.IO.FileInfo(XMLFileName);

            // check for directory existence, if not create
            if (!System.IO.Directory.Exists(XMLFolderInfiObj.DirectoryName))
            {
                System.IO.Directory.CreateDirectory(XMLFolderInfiObj.DirectoryName);
            }
            TextFileWriter XMLWriterObj = null;

            try
            {
                int lowerBound = 0;
                int batchSize = Math.Min(100, backupItemsList.BackupItemCount);
                int pointer = 0;
                // lowerBound is a chunk's first index and batchSize its exclusive end. For 250
                // items the chunks are [0,100), [100,200) and [200,250). Then lowerBound becomes
                // 250 and the condition fails.
                for (; lowerBound < batchSize && lowerBound < backupItemsList.BackupItemCount;
                    lowerBound = batchSize, batchSize = lowerBound + Math.Min(100, backupItemsList.BackupItemCount - lowerBound))
                {
                    ++pointer;
                    string xmlFile = "LegalHoldItems_" + pointer.ToString() + ".xml";
                    XMLWriterObj = new TextFileWriter(XMLFolderInfiObj.DirectoryName, xmlFile);
                    // Returning here leaves earlier chunk files written and registered.
                    if (!XMLWriterObj.openFile(false))
                    {
                        return false;
                    }
                    LegalHolDMsg.Container containerInfo = new LegalHolDMsg.Container();
                    // Every chunk carries the container described by the first item's
                    // ContainerXML.
                    XMLHelper.ReadXml(backupItemsList[0].ContainerXML, containerInfo);

                    LegalHolDMsg.LegalHoldItemMetaData LHXML = new LegalHolDMsg.LegalHoldItemMetaData();
                    // Passes the chunk bounds exactly as the loop computes them.
                    ContainerItemList containerItems = backupItemsList.getContainerItemList(lowerBound, batchSize);
                    LHXML.containerInfo = containerInfo;
                    LHXML.containerItems = containerItems;

                    XMLWriterObj.write(XMLHelper.encode(LHXML), true, true);
                    if (XMLWriterObj != null)
                    {
                        if (false == XMLWriterObj.close())
                        {
                            return false;
                        }
                    }
                    // The file is registered only after it has been closed. A failed registration
                    // stops the remaining chunks but keeps the files already written.
                    if (false == new sqlLegalHoldItemsToBackup(this).InsertXMLFileInfo(backupItemsList[0].JobId, backupItemsList[0].CommCellId, backupItemsList[0].CompPolicyID, backupItemsList[0].LegalHoldName, XMLFolderInfiObj.DirectoryName, xmlFile))
                    {
                        return false;
                    }
                }
            }
            catch (IOException e)
            {
                logger.Error("dmLegalHoldItemsToBackup::createLegalHoldItemsXMLFiles", (e.Message + " - Failed to write to XML File."));
                return false;
            }
            DateTime methodEndTime = DateTime.Now;
            logger.DebugLvl("dmLegalHoldItemsToBackup::createLegalHoldItemsXMLFiles", 3, "Total time taken by " + "createLegalHoldItemsXMLFiles" + 
                " :[{0}]ms ", (methodEndTime - methodStartTime).TotalMilliseconds);
            return true;
        }

        #endregion

        /// <summary>
        /// Reads TotalCount from the first result row and returns 0 when no row comes back.
        /// </summary>
        public int GetLegalHoldItemsCount(string CompPolicyID, string status, bool fetchEmails, bool fetchFiles)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            DataTable dt = csImpl.GetLegalHoldItemsCount(CompPolicyID, status, fetchEmails, fetchFiles);
            int recCount = 0;
            if ((dt != null) && (dt.Rows != null) && (dt.Rows.Count > 0))
            {
                recCount = Convert.ToInt32(dt.Rows[0][GetLegalHoldItemsCount_Columns.TotalCount.ToString()]);
                dt = null;
            }

            return recCount;
        }

        public DataTable MoveFailedLegalHoldItems(string LegalHoldId, string Containerguid, string UserGUID)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            return (csImpl.MoveFailedLegalHoldItems(LegalHoldId, Containerguid, UserGUID));
        }

        /// <summary>
        /// This overload pages by page number and items per page; the next one takes an offset and
        /// a limit instead.
        /// </summary>
        public DataTable GetLegalHoldItemsList(string CompPolicyID, int startPageNumber, int itemsOnPage, int numPages, string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            return csImpl.GetLegalHoldItemsList(CompPolicyID, startPageNumber, itemsOnPage, numPages, orderByClause, backupStatus, fetchEmails, fetchFiles);
        }

        public DataTable GetLegalHoldItemsList(string CompPolicyID, int offset, int limit, string orderByClause, string backupStatus, bool fetchEmails, bool fetchFiles)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            return csImpl.GetLegalHoldItemsList(CompPolicyID, offset, limit, orderByClause, backupStatus, fetchEmails, fetchFiles);
        }

        public bool GetLegalHoldItemsWithGrouping(dmResultSet.GetItems getItemsObj)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            return csImpl.GetLegalHoldItemsWithGrouping(getItemsObj);
        }
        #region GetLegalHoldItemsSize
        public double GetLegalHoldItemsSize(string CompPolicyID, string backupStatus)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            return csImpl.GetLegalHoldItemsSize(CompPolicyID, backupStatus);
        }
        #endregion


        /// <summary>
        /// Deletes a hold's items by hold name and owner. dmLegalHold.Delete uses the policy-id
        /// overload below instead.
        /// </summary>
        public bool Delete(string LegalHoldName, string userGUID)
        {
            sqlLegalHoldItemsToBackup csImpl = new sqlLegalHoldItemsToBackup(this);
            return csImpl.Delete(LegalHoldName, userGUID);
        }
        
        public bool Delete(String CompPolicyID)
        {
            sqlLegalHoldItemsToBackup csObj = new sqlLegalHoldItemsToBackup(this);
            return csObj.Delete(CompPolicyID);
        }

        public DataTable GetFilePaths(long stOffset, long endOffset)
        {
            // This and the methods below use a parameterless sqlLegalHoldItemsToBackup, so no
            // column values from this object are passed along.
            sqlLegalHoldItemsToBackup csObj = new sqlLegalHoldItemsToBackup();
            return (csObj.GetFilePaths(stOffset, endOffset));
        }

        public long GetFilePathsCount()
        {
            sqlLegalHoldItemsToBackup csObj = new sqlLegalHoldItemsToBackup();
            return (csObj.GetFilePathsCount());
        }

        public bool PruneLegalHoldItemsToBackup(String compPolicyId, int jobId)
        {
            sqlLegalHoldItemsToBackup csObj = new sqlLegalHoldItemsToBackup();
            return (csObj.PruneLegalHoldItemsToBackup(compPolicyId, jobId));
        }

        public DataTable getDistinctJobs(String compPolicyId)
        {
            sqlLegalHoldItemsToBackup csObj = new sqlLegalHoldItemsToBackup();
            return (csObj.getDistinctJobs(compPolicyId));
        }

        public bool IsItemExistsInLegalHold(string ResultItemID, string LegalHoldID)
        {
            sqlLegalHoldItemsToBackup obj = new sqlLegalHoldItemsToBackup();
            return obj.IsItemExistsInLegalHold(ResultItemID, LegalHoldID);
        }

        /// <summary>
        /// Enum for columns available in dmLegalHoldItemsToBackup
        /// </summary>
        public enum Columns
        {
            i_itemList,
            JobId,
            CommCellId,
            ContainerID,
            ResultSetID,
            MetaDataXML
        }
        public enum GetLegalHoldItemsCount_Columns
        {
            TotalCount
        }
        public enum GetLegalHoldItemsList_Columns
        {
            JobId,
            CommCellId,
            CompPolicyId,
            ContainerID,
            ResultSetID,
            OriginalPath,
            BackupPath,
            MetaDataXML,
            BackupStatus,
            Attribute,
            AppType,
            FileSizeKB,
            ModifiedTime,
            OriginalFullPath,
            ClientID,
            OwnerField,
            FromField,
            FolderPath,            
        }

        public enum GetLegalHoldXMLData_Columns
        {
            DataType,
            AssignId,
            UserGUID,
            UserName,
            StateId,
            StateValue,
            StateNotes,
            TagType,
            TagId,
            TagValue,
            TagNotes,
            TagAttr,
            UserComment,
            CreationTime,
            LastModifiedTime
        }
        public enum LHItemsToBackupColumns
        {
            JobID,
            CommCellID,
            CompPolicyID,
            ContainerID,
            ResultSetID,
            OriginalPath,
            BackupPath,
            MetaDataXML,
            AppType,
            FileSizeKB,
            ModifiedTime,
            OriginalFullPath,
            ClientID,
            OwnerField,
            FromField,
            FolderPath,
        }

        /// <summary>
        /// The backup status filters that the item list, count and size queries accept as strings.
        /// </summary>
        public enum LegalHoldItems_BackupStatus
        {
            ALL,
            SUCCESS,
            FAILED
        }

        public enum MoveFailedLegalHoldItems_Columns
        {
            CompPolicyId,
            ContainerId,
            UserGUID,
        }

        public enum MoveFailedLegalHoldItems_Output
        {
            AlreadyExistsInContainer,
            NewlyInserted,
            DuplicateEntries,
            AlreadyExistsWithNewId,
            NewlyAddedInDMResultSet,
            ErrorCode,
            ErrorMessage
        }        
    }
}

/*
 * Covers dmResultSet and the helpers that turn result rows into GResultItem objects.
 * Database-bound methods run only so their logged SQL and parameters can be read. The temp-table
 * scripts are loaded from embedded resources and checked for the table and columns the code fills,
 * and MapRestoreStatusFromJMStatus is checked case by case. ResultRows and Row build one row shape
 * shared by the three populate helpers, which place OriginalFullPath as a mail link or a file path
 * by AppType and add their own columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebLib;
using Xunit;

namespace DM2WebDB.Tests
{
    public class ResultSetTests
    {
        [Fact]
        public void GroupingReadSendsTheRequestXmlAndFailsWithoutTheServer()
        {
            var request = new dmResultSet.GetItems { containerId = "rs-group-4711", whereCondition = "OwnerField = 'ann'" };
            bool found = true;
            string log = TestLog.During(() => found = new dmResultSet().GetResultSetWithGrouping(request));
            Assert.False(found);
            // The request is serialized with ignoreResultItems and ignoreGrouping defaulting to 0;
            // the expected text stops before the element closes, so later attributes do not affect
            // the match.
            Assert.Contains("Executing [sp_dm2_GetResultSetWithGrouping] with @i_XML:[<GetItems containerId=\"rs-group-4711\" ignoreResultItems=\"0\" ignoreGrouping=\"0\" whereCondition=\"OwnerField = 'ann'\"", log);
        }

        [Fact]
        public void EmailRestoreUpdateLoadsItsTempTableFromTheResourceAndFailsWithoutTheServer()
        {
            var items = new List<dmResultSet.DMResultSet>
            {
                new dmResultSet.DMResultSet { ResultSetID = "rs-mail-81", RestoreStatus = 4, DestinationPath = "/restore/mail-81.eml", ID = 81 }
            };
            bool updated = true;
            string log = TestLog.During(() => updated = new dmResultSet().UpdateDBEmailRestoreToXml(items, "dl-mail-81"));
            Assert.False(updated);
            // The script drops any existing temp table, creates it anew, and then inserts each
            // item as parameters numbered by row, such as @Row1_ID for the first.
            Assert.Contains("IF OBJECT_ID('tempdb.dbo.#DownloadEmailXmlInfo') IS NOT NULL", log);
            Assert.Contains("create table #DownloadEmailXmlInfo", log);
            Assert.Contains("INSERT INTO #DownloadEmailXmlInfo (ResultSetID, RestoreStatus, DestinationPath, ID)", log);
            Assert.Contains("EXEC sp_dm2_UpdateDownloadEmailXml @i_DownLoadID] with @Row1_ResultSetID:[rs-mail-81] , @Row1_RestoreStatus:[4] , @Row1_DestinationPath:[/restore/mail-81.eml] , @Row1_ID:[81] , @i_DownLoadID:[dl-mail-81]", log);
        }

        [Theory]
        [InlineData("DM2WebDB.Resources.LHItemsToBackup.spb", "#LHItemsToBackup", "JobID,CommCellID,CompPolicyID,ContainerID,ResultSetID,OriginalPath,BackupPath,MetaDataXML,AppType,FileSizeKB,ModifiedTime,OriginalFullPath,ClientID,OwnerField,FromField,FolderPath")]
        [InlineData("DM2WebDB.Resources.DownloadEmailXmlInfo.spb", "#DownloadEmailXmlInfo", "ResultSetID,RestoreStatus,DestinationPath,ID")]
        [InlineData("RenraVik.Resources.AddResultSetBulk.spb", "#tmpBulkResultSet", "ResultSetID,CommCellNumber,aFileID,aFileOffset,AppType,OriginalFullPath")]
        [InlineData("RenraVik.Resources.UpdateRestoreJobIDBulkTbl.spb", "#UpdateRestoreJobIDBulk", "CommCellNumber,aFileID,aFileOffset,IndexGUID,AppType,OriginalFullPath")]
        [InlineData("CVDM2WebDBCore.Resources.UpdateDMDownloadSetBulk.spb", "#UpdateDMDownloadSetBulk", "ResultSetID,Status,FileName")]
        public void TempTableScriptsShipUnderTheNamesTheCodeAsksForAndCreateTheTablesItFills(string resource, string tempTable, string columns)
        {
            string ddl;
            // The resource names carry several different prefixes, yet all are looked up in the
            // assembly that holds dmResultSet.
            using (Stream stream = typeof(dmResultSet).Assembly.GetManifestResourceStream(resource))
            {
                Assert.NotNull(stream);
                ddl = new StreamReader(stream).ReadToEnd();
            }
            // CRLF is turned into LF so the check holds for either line ending, and the newline
            // after the name stops a longer table name from matching.
            Assert.Contains("create table " + tempTable + "\n", ddl.Replace("\r\n", "\n"));
            foreach (string column in columns.Split(','))
            {
                // Multiline mode lets ^ match each line start, so every column must begin a line
                // and be followed by a type word, as in "  ID int".
                Assert.Matches(@"(?m)^\s*" + column + @"\s+\w+", ddl);
            }
        }

        [Theory]
        [InlineData(EJobStatus.Running, dmResultSet.ERestoreStatus.Submitted_for_viewing)]
        [InlineData(EJobStatus.DownloadSucceeded, dmResultSet.ERestoreStatus.Submitted_for_viewing)]
        [InlineData(EJobStatus.CompletedwithErrors, dmResultSet.ERestoreStatus.Restore_completed)]
        [InlineData(EJobStatus.Suspended, dmResultSet.ERestoreStatus.Suspended)]
        [InlineData(EJobStatus.Failed, dmResultSet.ERestoreStatus.Failed)]
        [InlineData(EJobStatus.Killed, dmResultSet.ERestoreStatus.Killed)]
        [InlineData(EJobStatus.Queued, dmResultSet.ERestoreStatus.ANY)]
        public void JobManagerStatesMapToRestoreStates(EJobStatus jobStatus, dmResultSet.ERestoreStatus expected)
        {
            Assert.Equal(expected, new dmResultSet().MapRestoreStatusFromJMStatus(jobStatus));
        }

        /// <summary>
        /// String columns come first, then int and long columns that match the numeric values the
        /// item assertions compare against.
        /// </summary>
        private static DataTable ResultRows()
        {
            var table = new DataTable();
            foreach (string name in new[] { "ResultSetID", "documentID", "IndexGUID", "FolderPath", "Title", "OriginalFullPath", "EmailFrom", "EmailTo", "EmailCc", "EmailBcc", "OwnerField", "FileName" })
            {
                table.Columns.Add(name, typeof(string));
            }
            table.Columns.Add("AppType", typeof(int));
            table.Columns.Add("CommCellNumber", typeof(int));
            table.Columns.Add("aFileID", typeof(long));
            table.Columns.Add("aFileOffset", typeof(long));
            table.Columns.Add("FileSizeKB", typeof(long));
            table.Columns.Add("ModifiedTime", typeof(int));
            table.Columns.Add("RestoreStatus", typeof(int));
            table.Columns.Add("ClientID", typeof(int));
            return table;
        }

        /// <summary>
        /// Ids are built from the app type, so a row for type 137 gets "rs-137"; modifiedTime is an
        /// object so DBNull can be stored.
        /// </summary>
        private static DataRow Row(DataTable table, int appType, object modifiedTime)
        {
            DataRow row = table.NewRow();
            row["ResultSetID"] = "rs-" + appType;
            row["documentID"] = "doc-" + appType;
            row["IndexGUID"] = "idx-" + appType;
            row["FolderPath"] = "/inbox";
            row["Title"] = "Quarterly numbers";
            row["OriginalFullPath"] = "/mail/ann/quarterly.msg";
            row["EmailFrom"] = "ann@example.com";
            row["EmailTo"] = "bob@example.com";
            row["EmailCc"] = "cy@example.com";
            row["EmailBcc"] = "dee@example.com";
            row["OwnerField"] = "ann";
            row["FileName"] = "/restore/quarterly.msg";
            row["AppType"] = appType;
            row["CommCellNumber"] = 2;
            row["aFileID"] = 300L;
            row["aFileOffset"] = 4096L;
            row["FileSizeKB"] = 12L;
            row["ModifiedTime"] = modifiedTime;
            row["RestoreStatus"] = 4;
            row["ClientID"] = 17;
            table.Rows.Add(row);
            return row;
        }

        [Fact]
        public void ResultRowsMapToItemsWithThePathPlacedByAppType()
        {
            DataTable table = ResultRows();
            var helper = new ResultItemPopulateHelper();

            // For a mailbox item OriginalFullPath goes to eMail.links and filePath stays null,
            // while Title fills both subject and fileName.
            GResultItem mail = helper.BuildResultItem(Row(table, APPTYPECONSTANTS.CV_APPTYPE_EXCHANGE_MAILBOX, 1700000000));
            Assert.Equal("rs-137", mail.ResultItemID);
            Assert.Equal("doc-137", mail.documentId);
            Assert.Equal("idx-137", mail.turboGuid);
            Assert.Equal("/inbox", mail.folderPath);
            Assert.Equal("/mail/ann/quarterly.msg", mail.appSpecific.eMail.links);
            Assert.Null(mail.filePath);
            Assert.Equal("ann@example.com", mail.appSpecific.eMail.from);
            Assert.Equal("bob@example.com", mail.appSpecific.eMail.to);
            Assert.Equal("cy@example.com", mail.appSpecific.eMail.cc);
            Assert.Equal("dee@example.com", mail.appSpecific.eMail.bcc);
            Assert.Equal("ann", mail.appSpecific.eMail.mailBox);
            Assert.Equal("Quarterly numbers", mail.appSpecific.eMail.subject);
            Assert.Equal("Quarterly numbers", mail.fileName);
            Assert.Equal(2, mail.commcellNo);
            Assert.Equal(300L, mail.aFileId);
            Assert.Equal(4096L, mail.aFileOffset);
            Assert.Equal(12L, mail.sizeKB);
            Assert.Equal(1700000000, mail.modifiedTime);

            // The rendition archive type also puts the path into links but leaves the mail fields
            // unset.
            GResultItem document = helper.BuildResultItem(Row(table, APPTYPECONSTANTS.CV_APPTYPE_DOCUMENTUM_RENDITION_ARCHIVE, 5));
            Assert.Equal("/mail/ann/quarterly.msg", document.appSpecific.eMail.links);
            Assert.Null(document.filePath);
            Assert.Null(document.appSpecific.eMail.from);

            // For the file agent the path goes to filePath instead, mailBox still comes from
            // OwnerField, and a DBNull time becomes 0.
            GResultItem file = helper.BuildResultItem(Row(table, APPTYPECONSTANTS.APPTYPE_FSAGENT, DBNull.Value));
            Assert.Equal("/mail/ann/quarterly.msg", file.filePath);
            Assert.Null(file.appSpecific.eMail.links);
            Assert.Null(file.appSpecific.eMail.to);
            Assert.Equal("ann", file.appSpecific.eMail.mailBox);
            Assert.Equal(0, file.modifiedTime);
        }

        [Fact]
        public void ManifestAndReviewSetHelpersAddTheirOwnColumns()
        {
            DataTable table = ResultRows();

            // The manifest helper fills destinationPath from FileName but leaves restoreStatus at
            // 0 even though the row holds 4.
            GResultItem manifest = new ViewManifestResultItemPopulateHelper().BuildResultItem(Row(table, APPTYPECONSTANTS.APPTYPE_FSAGENT, 5));
            Assert.Equal("/restore/quarterly.msg", manifest.metaData.destinationPath);
            Assert.Equal("/mail/ann/quarterly.msg", manifest.filePath);
            Assert.Equal(0, manifest.restoreStatus);

            // The review-set helper reads RestoreStatus and ClientID and leaves metaData null.
            GResultItem reviewed = new ReviewSetResultItemPopulateHelper().BuildResultItem(Row(table, APPTYPECONSTANTS.APPTYPE_FSAGENT, 5));
            Assert.Equal(4, reviewed.restoreStatus);
            Assert.Equal(17, reviewed.clientId);
            Assert.Null(reviewed.metaData);
            Assert.Equal("/mail/ann/quarterly.msg", reviewed.filePath);
        }
    }
}

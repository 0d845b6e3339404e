/*
 * Turns one search result-set DataRow into a GResultItem, reading each column by the name of its
 * dmResultSet.Columns member. The base helper fills the fields common to all results and routes
 * the original path and mail fields by application type. The two subclasses call it first and then
 * add the columns only their views need, so a caller picks the helper that matches the query it
 * ran.
 */
using DM2ContentIndexingDataContract;
using DM2WebLib.Utils;
using DM2WebLib;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace DM2WebDB
{
    public class ResultItemPopulateHelper
    {
        /// <summary>
        /// Field&lt;T&gt; with a value type such as int or long throws on a DBNull cell, so those
        /// columns must be filled; only ModifiedTime below tolerates NULL.
        /// </summary>
        public virtual GResultItem BuildResultItem(DataRow row)
        {
            GResultItem item = new GResultItem();
            item.ResultItemID = row.Field<string>(dmResultSet.Columns.ResultSetID.ToString());
            item.documentId = row.Field<string>(dmResultSet.Columns.documentID.ToString());
            item.turboGuid = row.Field<string>(dmResultSet.Columns.IndexGUID.ToString());
            item.folderPath = row.Field<string>(dmResultSet.Columns.FolderPath.ToString());
            item.appType = row.Field<int>(dmResultSet.Columns.AppType.ToString());
            string title = row.Field<string>(dmResultSet.Columns.Title.ToString());
            string originalFullPath = row.Field<string>(dmResultSet.Columns.OriginalFullPath.ToString());

            //appSpecific
            bool isEmail = Utilities.isEmailTypeIDA(item.appType);
            item.appSpecific = new GAppSpecificResult();
            item.appSpecific.eMail = new GEMailResult();

            // Email and Documentum items keep the original path in eMail.links and leave filePath
            // unset; every other type gets it as filePath instead.
            if (isEmail || Utilities.isDocumentumTypeIDA(item.appType))
            {
                item.appSpecific.eMail.links = originalFullPath;
            } 
            else
            {
                item.filePath = originalFullPath;
            }

            if (isEmail)
            {
                item.appSpecific.eMail.from = row.Field<string>(dmResultSet.Columns.EmailFrom.ToString());
                item.appSpecific.eMail.to = row.Field<string>(dmResultSet.Columns.EmailTo.ToString());
                item.appSpecific.eMail.cc = row.Field<string>(dmResultSet.Columns.EmailCc.ToString());
                item.appSpecific.eMail.bcc = row.Field<string>(dmResultSet.Columns.EmailBcc.ToString());
            }

            // Runs for every type, so non-email items also carry the owner field as mailBox and
            // the title as subject, alongside fileName.
            item.appSpecific.eMail.mailBox = row.Field<string>(dmResultSet.Columns.OwnerField.ToString());
            item.appSpecific.eMail.subject = item.fileName = title;

            item.commcellNo = row.Field<int>(dmResultSet.Columns.CommCellNumber.ToString());
            item.aFileId = row.Field<long>(dmResultSet.Columns.aFileID.ToString());
            item.aFileOffset = row.Field<long>(dmResultSet.Columns.aFileOffset.ToString());
            item.sizeKB = row.Field<long>(dmResultSet.Columns.FileSizeKB.ToString());
            // A NULL modified time becomes 0 rather than throwing.
            item.modifiedTime = (row[dmResultSet.Columns.ModifiedTime.ToString()] == DBNull.Value ? 0 : (int)row[dmResultSet.Columns.ModifiedTime.ToString()]);

            return item;
        }
    }

    public class ViewManifestResultItemPopulateHelper : ResultItemPopulateHelper
    {
        public override GResultItem BuildResultItem(DataRow row)
        {
            GResultItem item = base.BuildResultItem(row);

            item.metaData = new GResultItemMetaData();
            // The destination path comes from the FileName column, which is separate from
            // fileName, since fileName holds the title.
            item.metaData.destinationPath = row.Field<string>(dmResultSet.Columns.FileName.ToString());

            return item;
        }
    }

    public class ReviewSetResultItemPopulateHelper : ResultItemPopulateHelper
    {
        public override GResultItem BuildResultItem(DataRow row)
        {
            GResultItem item = base.BuildResultItem(row);
            // These are unboxing casts, so both columns must hold non-null int values.
            item.restoreStatus = (int)row[dmResultSet.Columns.RestoreStatus.ToString()];

            item.clientId = (int)row[dmResultSet.Columns.ClientID.ToString()];

            return item;
        }
    }
}

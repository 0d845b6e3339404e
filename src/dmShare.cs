using System;
using System.Collections.Generic;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.SQL2005;
using System.Data;

namespace DM2WebDB
{
    /// <summary>
    /// Holds a share record keyed by Columns; all database work goes through sqlDMShare.
    /// </summary>
    public class dmShare : dbBase
    {
        public dmShare()
        {
        }


        /// <summary>
        /// Copies only names listed in Columns, and skips null values so they are not written into
        /// this record.
        /// </summary>
        public dmShare(dbBase v, string userGUID)
        {
            foreach (string cl in System.Enum.GetNames(typeof(Columns)))
            {
                if (v[cl] != null)
                {
                    this[cl] = v[cl];
                }

            }
        }

        //class Columns
        public enum Columns
        {
            /// <summary>
            /// Enum names double as column keys in the copying constructor, so renaming a member
            /// stops that column from being copied.
            /// </summary>
            DownloadID,
            EmailList,
            DownloadLink,
            Token,
            DownloadInfo,
            SharedFileName,
            Type,
            Message,
        }
        /// <summary>
        /// Insert a record 
        /// </summary>
        /// <param name="downloadID">ID of the downloaded file</param>
        /// <param name="emailList">List of emails in which the file is shared with seperated by a comma</param>
        /// <param name="downloadLink">Constructed download link</param>
        /// <param name="token">token associated while uploading the file</param>
        /// <param name="message">Custom message</param>
        /// <param name="type">Downloaded File type</param>		
        /// <returns></returns>
        public bool Insert(string downloadID, string emailList, string downloadLink, string token, string message, int type)
        {
            // Each call builds its own sqlDMShare bound to this record.
            sqlDMShare sqlDMShare = new sqlDMShare(this);

            return sqlDMShare.Insert(downloadID, emailList, downloadLink, token, message, type);

        }
        /// <summary>
        /// Select a record associated with the given downloadId and token in the DB
        /// </summary>
        /// <param name="downloadId">ID of the downloaded file</param>
        /// <param name="token">token associated while uploading the file</param>
        /// <param name="mode">0 - Both type, 1- Bulk , 2- Password Protected</param>
        /// <returns></returns>
        public DataTable Select(string downloadId, string token, int mode)
        {
            sqlDMShare sqlDMShare = new sqlDMShare(this);

            return sqlDMShare.Select(downloadId, token, mode);
        }
        /// <summary>
        /// Select a record associated with the given downloadId 
        /// </summary>
        /// <param name="downloadID">ID of the downloaded file</param>
        /// <returns></returns>
        public DataTable SelectSharedFileName(string downloadID)
        {
            sqlDMShare sqlDMShare = new sqlDMShare(this);
            return sqlDMShare.SelectSharedFileName(downloadID);
        }
    }
}

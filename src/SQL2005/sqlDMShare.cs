/*
 * Records and reads e-mail shares of a download through stored procedures. Insert writes one share
 * row made of download id, recipient list, link, token, message and type. Select looks shares up
 * by download id, token and mode, and SelectSharedFileName returns the file name for a shared
 * download. String inputs that are null are turned into empty strings before use, and the token is
 * masked in debug logs.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib;
    using DM2WebLib.Utils;
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    internal sealed class sqlDMShare : sqlBase
    {
        internal sqlDMShare()
        {
        }

        /// <summary>
        /// Copies non-null values for each download column name, not for the share columns.
        /// </summary>
        internal sqlDMShare(dbBase v)
        {
            foreach (string str in Enum.GetNames(typeof(dmDownload.Columns)))
            {
                if (v[str] != null)
                {
                    this[str] = v[str];
                }
            }
        }

        /// <summary>
        /// Returns true when the procedure ran without throwing; the helper's result is ignored.
        /// </summary>
        internal bool Insert(string downloadID, string emailList, string downloadLink, string token, string message, int type)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            downloadID = downloadID ?? string.Empty;
            emailList = emailList ?? string.Empty;
            downloadLink = downloadLink ?? string.Empty;
            token = token ?? string.Empty;
            message = message ?? string.Empty;
            // A non-empty token is logged as "****", so a token "abc" never reaches the log, while
            // an empty token logs as empty.
            logger.DebugLvl("sqlDMShare::Insert", 5, "Received Parameters: downloadID[{0}], emailList[{1}], downloadLink[{2}], token[{3}], Message[{4}]", new object[] { downloadID, emailList, downloadLink, (token.Length > 0) ? "****" : token, message });
            try
            {
                SqlCommand command = new SqlCommand("sp_dm2_AddEmailShare")
                {
                    CommandType = CommandType.StoredProcedure
                };
                // Parameter names follow the share column names, for example "@i_DownloadID".
                command.Parameters.AddWithValue("@i_" + dmShare.Columns.DownloadID, downloadID);
                command.Parameters.AddWithValue("@i_" + dmShare.Columns.EmailList, emailList);
                command.Parameters.AddWithValue("@i_" + dmShare.Columns.DownloadLink, downloadLink);
                command.Parameters.AddWithValue("@i_" + dmShare.Columns.Token, token);
                command.Parameters.AddWithValue("@i_" + dmShare.Columns.Type, type);
                command.Parameters.AddWithValue("@i_" + dmShare.Columns.Message, message);
                sqlBase.doCommand(command, null);
            }
            catch (Exception exception)
            {
                logger.Error("sqlDMShare::Insert", "Failed to execute the command [sp_dm2_AddShare].", new object[0]);
                logger.Error("sqlDMShare::Insert", "Exception [{0}]. Error message ...\n\t{1}", new object[] { exception.GetType(), exception.Message });
                logger.DebugLvl("sqlDMShare::Insert", 3, "Exception [{0}] stack trace \n{1}", new object[] { exception.GetType(), exception.StackTrace });
                // The inner exception is logged separately because its message is often the more
                // specific one.
                if (exception.InnerException != null)
                {
                    logger.Error("sqlDMShare::Insert", "InnerException is [{0}]. Error message ...\n\t{1}", new object[] { exception.InnerException.GetType(), exception.InnerException.Message });
                    logger.DebugLvl("sqlDMShare::Insert", 3, "InnerException [{0}] stack trace \n{1}", new object[] { exception.InnerException.GetType(), exception.InnerException.StackTrace });
                }
                // Failures are logged and reported through the return value rather than thrown.
                return false;
            }
            return true;
        }

        internal DataTable Select(string downloadId, string token, int mode)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            downloadId = downloadId ?? "";
            token = token ?? "";
            // Same masking as Insert: only an empty token is logged as it is.
            logger.DebugLvl("sqlDMShare::Select", 5, "Received Parameters: DownloadId[{0}], Token[{1}], Mode[{2}]", new object[] { downloadId, (token.Length > 0) ? "****" : token, mode });
            SqlCommand command = new SqlCommand("sp_dm2_GetEmailShare")
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@i_DownloadId", downloadId);
            command.Parameters.AddWithValue("@i_Token", token);
            command.Parameters.AddWithValue("@i_Mode", mode);
            // No catch here, so database errors reach the caller.
            return sqlBase.doSelectCommand(command);
        }

        internal DataTable SelectSharedFileName(string downloadID)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            downloadID = downloadID ?? "";
            logger.DebugLvl("sqlDMShare::SelectSharedFileName", 5, "Received Parameters: downloadID[{0}]", new object[] { downloadID });
            SqlCommand command = new SqlCommand("sp_dm2_GetEmailShareFileName")
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@i_DownLoadID", downloadID);
            // Returns the select helper's table for the given download id.
            return sqlBase.doSelectCommand(command);
        }
    }
}

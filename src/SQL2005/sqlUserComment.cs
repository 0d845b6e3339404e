/*
 * Sends user comment rows to SQL Server and reads them back. The constructor copies column values
 * from a dbBase by the names in dmUserComment.Columns. Insert then turns each non-null column into
 * an "@i_"-prefixed stored procedure parameter. Update and Delete address one comment by its ID
 * and replace null arguments with empty strings first. These three write methods catch any
 * exception, log it along with any inner exception, and return false; the two Select methods catch
 * nothing and return the table from doSelectCommand.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    internal sealed class sqlUserComment : sqlBase
    {
        internal sqlUserComment()
        {
        }

        /// <summary>
        /// Copies only the columns whose value in v is non-null, walking the dmUserComment.Columns
        /// names, so any column that is null in v is left untouched on this object.
        /// </summary>
        internal sqlUserComment(dbBase v)
        {
            foreach (string s in Enum.GetNames(typeof(dmUserComment.Columns)))
            {
                if (v[s] != null)
                    this[s] = v[s];
            }
        }

        #region Base Methods

        /// <summary>
        /// Unlike Update and Delete, this runs on the caller's connection through doCommand(cmd,
        /// conn). A column that is null on this object gets no parameter at all, so the procedure
        /// receives only the columns that were set.
        /// </summary>
        internal bool Insert(DbConnection conn)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_AddUserComment");
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameter names come from the enum names, so the column CommentID becomes
                // "@i_CommentID"; renaming an enum member changes the parameter sent to the
                // procedure.
                foreach (string s in Enum.GetNames(typeof(dmUserComment.Columns)))
                {
                    if (this[s] != null)
                        cmd.Parameters.AddWithValue("@i_" + s, this[s]);
                }
                doCommand(cmd, conn);
            }
            catch (Exception e)
            {
                // The caller sees only false, so these log lines are the only record of why the
                // insert failed; stack traces are written only at debug level 3.
                debug.Error("sqlUserComment::Insert", "Failed to execute the command [sp_dm2_AddUserComment].");
                debug.Error("sqlUserComment::Insert", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                debug.DebugLvl("sqlUserComment::Insert", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (e.InnerException != null)
                {
                    debug.Error("sqlUserComment::Insert", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    debug.DebugLvl("sqlUserComment::Insert", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
                return false;
            }
            return true;
        }

        internal bool Update(string commentID, string newComments)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            // Null arguments become empty strings, so both parameters are always added with a
            // non-null value.
            if (commentID == null) commentID = "";
            if (newComments == null) newComments = "";
            debug.DebugLvl("sqlUserComment::Update", 5, "Received Parameters: commentID[{0}], newComments[{1}]", commentID, newComments);

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_UpdateUserComment");
                cmd.CommandType = CommandType.StoredProcedure;
                // The same "@i_" + column-name scheme as Insert, giving "@i_CommentID" and
                // "@i_Comment".
                cmd.Parameters.AddWithValue("@i_" + dmUserComment.Columns.CommentID.ToString(), commentID);
                cmd.Parameters.AddWithValue("@i_" + dmUserComment.Columns.Comment.ToString(), newComments);
                doCommand(cmd);
            }
            catch (Exception e)
            {
                debug.Error("sqlUserComment::Update", "Failed to execute the command [sp_dm2_UpdateUserComment].");
                debug.Error("sqlUserComment::Update", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                debug.DebugLvl("sqlUserComment::Update", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (e.InnerException != null)
                {
                    debug.Error("sqlUserComment::Update", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    debug.DebugLvl("sqlUserComment::Update", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
                return false;
            }
            return true;
        }

        internal bool Delete(string commentID)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            // A null ID is sent as an empty string rather than leaving the parameter out.
            if (commentID == null) commentID = "";
            debug.DebugLvl("sqlUserComment::Delete", 5, "Received Parameters: commentID[{0}]", commentID);

            try
            {
                SqlCommand cmd = new SqlCommand("sp_dm2_PruneUserComment");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_" + dmUserComment.Columns.CommentID.ToString(), commentID);
                doCommand(cmd);
            }
            catch (Exception e)
            {
                debug.Error("sqlUserComment::Delete", "Failed to execute the command [sp_dm2_PruneUserComment].");
                debug.Error("sqlUserComment::Delete", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                debug.DebugLvl("sqlUserComment::Delete", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                if (e.InnerException != null)
                {
                    debug.Error("sqlUserComment::Delete", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                    debug.DebugLvl("sqlUserComment::Delete", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Uses inline SQL rather than a procedure and returns every comment for one result set and
        /// container, newest first. The sort key is ModifiedTime when it is set and CreateTime
        /// otherwise. Example: a comment created at 10:00 and edited at 12:00 sorts ahead of one
        /// created at 11:00 and never edited. Unlike the other methods, null arguments are not
        /// replaced here.
        /// </summary>
        internal DataTable Select(string resultSetID, string containerID)
        {
            string cmdText = "SELECT * " +
                "FROM ( SELECT *, CASE WHEN ModifiedTime IS NOT NULL THEN ModifiedTime ELSE CreateTime END AS CommentSaveTime FROM DMUserComment " +
                "WHERE ResultSetID = @resultSetID" +
                " AND ContainerID = @containerID" +
                " ) A ORDER BY A.CommentSaveTime DESC";

            LogUtil.getLogger().DebugLvl("sqlUserComment::Select", 5, "Received Parameters: resultSetID[{0}], containerID[{1}]",
                resultSetID, containerID);

            SqlCommand sqlCmd = new SqlCommand(cmdText);
            sqlCmd.CommandType = CommandType.Text;
            sqlCmd.Parameters.AddWithValue("@resultSetID", resultSetID);
            sqlCmd.Parameters.AddWithValue("@containerID", containerID);

            return doSelectCommand(sqlCmd);
        }

        /// <summary>
        /// All five string filters are sent as empty strings when null. The items table goes to the
        /// procedure as a table-valued parameter, so its columns must fit the server table type
        /// named below.
        /// </summary>
        internal DataTable Select(string commentID, string userGUID, string containerID, string resultSetID, string parentCommentID, DataTable items)
        {
            EvDebugDM2Wrapper debug = LogUtil.getLogger();
            if (commentID == null) commentID = "";
            if (userGUID == null) userGUID = "";
            if (containerID == null) containerID = "";
            if (resultSetID == null) resultSetID = "";
            if (parentCommentID == null) parentCommentID = "";
            debug.DebugLvl("sqlUserComment::Select", 5, "Received Parameters: commentID[{0}], userGUID[{1}], containerID[{2}], resultSetID[{3}], parentCommentID[{4}]",
                commentID, userGUID, containerID, resultSetID, parentCommentID);

            SqlCommand sqlCmd = new SqlCommand("sp_dm2_GetUserComment");
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.Parameters.AddWithValue("@i_CommentID", commentID);
            sqlCmd.Parameters.AddWithValue("@i_UserGUID", userGUID);
            sqlCmd.Parameters.AddWithValue("@i_ContainerID", containerID);
            sqlCmd.Parameters.AddWithValue("@i_ResultSetID", resultSetID);
            sqlCmd.Parameters.AddWithValue("@i_ParentCommentID", parentCommentID);
            var itemParam = sqlCmd.Parameters.AddWithValue("@Items", items);
            // Structured plus TypeName makes SqlClient send the DataTable as a table-valued
            // parameter of that user-defined table type.
            itemParam.SqlDbType = SqlDbType.Structured;
            itemParam.TypeName = "DMItemsToSyncWithIndexingTypeV2";
            return doSelectCommand(sqlCmd);
        }

        #endregion
    }
}

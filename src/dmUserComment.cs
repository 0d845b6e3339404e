/*
 * Holds one user comment row in the dbBase indexer. Each data method builds a sqlUserComment from
 * this object and forwards to it, so the values set here reach the SQL layer. Constructors either
 * seed a new comment with user, session, id and UTC time, or copy the Columns values from another
 * row.
 */
using System;
using System.Data.Common;
using System.Data;
using DM2ContentIndexingDataContract;
using DM2WebLib;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
    public class dmUserComment : dbBase
    {
        public enum Columns : int
        {
		    CommentID,
		    UserGUID,
		    SessionID,
		    ContainerID,
		    ResultSetID,
		    ParentCommentID,
		    Comment,
		    CreateTime,
            Attribute 
        }

        public enum NewColumns : int
        {
            ModifiedTime
        }

        /// <summary>
        /// Each new comment gets a fresh Guid CommentID and a CreateTime converted to UTC.
        /// </summary>
        public dmUserComment(String userGUID, String sessionID)
            : base()
        {
            this[Columns.UserGUID.ToString()] = userGUID;
            this[Columns.SessionID.ToString()] = sessionID;
            this[Columns.CommentID.ToString()] = Guid.NewGuid();
            this[Columns.CreateTime.ToString()] = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Sets no values, so the sqlUserComment calls see only what callers store afterwards.
        /// </summary>
        public dmUserComment()
        { }

        /// <summary>
        /// The user and session defaults are set first. Then each non-null Columns value from v
        /// overwrites them, including CommentID and CreateTime.
        /// </summary>
        public dmUserComment(dbBase v, String userGUID, String sessionID)
            : this(userGUID, sessionID)
        {
            foreach (string myName in Enum.GetNames(typeof(Columns)))
            {
                if (v[myName] != null)
                {
                    this[myName] = v[myName];
                }
            }
        }


        public bool Insert(DbConnection conn)
        {
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
            return oSQLUserComment.Insert(conn);
        }
 
        public DataTable Select(string restoreBinID,string resultSetID)
        {
            DataTable dt = null;
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
            // Passes null for the user and a null table, so this query is not restricted to one
            // user.
            return oSQLUserComment.Select(null,null,restoreBinID,resultSetID,null,dt);
        }

        public DataTable Select(string restoreBinID, string resultSetID,string userGuid)
        {
            DataTable dt = null;
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
            return oSQLUserComment.Select(null,userGuid,restoreBinID, resultSetID, null, dt);
        }

        /// <summary>
        /// Returns the first matching row's CommentID as a string, or an empty string when there
        /// are no rows or the value is DBNull.
        /// </summary>
        public string getCommentID(string restoreBinID, string resultSetID, string userGuid)
        {
            DataTable dt = Select(restoreBinID, resultSetID, userGuid);
            if (dt != null && dt.Rows.Count > 0)
            {
                if (dt.Rows[0][Columns.CommentID.ToString()] != DBNull.Value)
                {
                    return dt.Rows[0][Columns.CommentID.ToString()].ToString();
                }
            }
            return "";
        }

        public bool Update(string commentID,string newComment)
        {
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
            return oSQLUserComment.Update(commentID,newComment);
        }

        public bool Delete(string commentID)
        {
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
            return oSQLUserComment.Delete(commentID);
        }

        public DataTable Select(GetAnnotationReq oGetAnnotationReq)
        {
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
            return oSQLUserComment.Select(oGetAnnotationReq.resultSetID, oGetAnnotationReq.containerGuid);
        }

        public DataTable Select(String containerID, DataTable items)
        {
            sqlUserComment oSQLUserComment = new sqlUserComment(this);
      
            // The caller's items table is passed through with the container id, while the
            // restore-bin and result-set arguments stay null.
            return oSQLUserComment.Select(null, null, containerID, null, null, items);
        }

    }
}

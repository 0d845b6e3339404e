/*
 * Runs user session persistence against SQL Server. Stored procedures add, renew, delete and
 * re-key sessions, and inline parameterized SQL checks, touches and reads them. Instances carry
 * column values through the inherited indexer: the copying constructor fills them from another
 * dbBase, and Insert reads them to build parameters, while every other method takes its input as
 * arguments. Commands run through the inherited doCommand and doSelectCommand helpers, on a
 * caller-supplied connection in RenewSession and Insert and without one elsewhere. Most methods
 * catch and log every exception; Select, SelectSession, GetUsers and GetIPForSession have no
 * handler of their own.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using EvTracer = DM2WebLib.EvDebugDM2Wrapper;
using LogUtil = DM2WebLib.Utils.LogUtil;
namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// Session data access for SQL Server, with column values held through the inherited indexer
    /// and keyed by dmUserSession.Columns names.
    /// </summary>
    internal sealed class sqlUserSession : sqlBase
    {
        #region Public Methods

        internal sqlUserSession() : base()
        {
        }
        /// <summary>
        /// Copies every dmUserSession column that is non-null in dbObject, so columns left null
        /// there stay unset here and Insert later skips them.
        /// </summary>
        internal sqlUserSession( dbBase dbObject ) : base()
        {
            foreach( string col in Enum.GetNames( typeof( dmUserSession.Columns ) ) )
            {
                if( dbObject[ col ] != null )
                    this[ col ] = dbObject[ col ];
            }
        }
        #region AddUserSession
        /// <summary>
        /// Asks sp_dm2_RenewUserSession to replace curSessionId for deviceid and returns the
        /// procedure's error code: 0 means success and any positive value is logged as a failure.
        /// The new id comes back through a 36-character InputOutput parameter, and null ids are
        /// sent as empty strings.
        /// </summary>
        internal int RenewSession(DbConnection conn, string deviceid, string curSessionId, int attribute, out string newSessionId)
        {
            EvTracer logger = LogUtil.getLogger();
            logger.DebugLvl("sqlUserSession::RenewSession()", 5, "Received Parameters: sessionid[{0}] and deviceid:[{1}]", curSessionId, deviceid);
            // Set before the try so the out parameter is assigned on every path, including when
            // the command throws.
            newSessionId = string.Empty;
            int retval = 0;
            try
            {
                SqlCommand cmdRenew = new SqlCommand("sp_dm2_RenewUserSession");
                cmdRenew.CommandType = CommandType.StoredProcedure;

                cmdRenew.Parameters.AddWithValue("@i_CurSessionId", (curSessionId != null ? curSessionId : string.Empty));
                cmdRenew.Parameters.AddWithValue("@i_DeviceId", (deviceid != null ? deviceid : string.Empty));

                // InputOutput with an empty starting value, since the procedure both receives and
                // writes it; 36 characters fits a GUID in its dashed text form.
                SqlParameter newSessionIdParam = new SqlParameter("@i_NewSessionId", System.Data.SqlDbType.VarChar, 36);
                newSessionIdParam.Direction = System.Data.ParameterDirection.InputOutput;
                newSessionIdParam.Value = string.Empty;
                cmdRenew.Parameters.Add(newSessionIdParam);    
                
                SqlParameter attrib = new SqlParameter("@i_Attribute", System.Data.SqlDbType.Int);
                attrib.Value = attribute;
                cmdRenew.Parameters.Add(attrib);

                // The error code travels back the same way and starts at 0, so an untouched value
                // reads as success.
                SqlParameter outputError = new SqlParameter("@i_errorCode", System.Data.SqlDbType.Int);
                outputError.Direction = System.Data.ParameterDirection.InputOutput;
                outputError.Value = 0;
                cmdRenew.Parameters.Add(outputError);

                // Runs on the caller's connection; the output parameters are read only after it
                // returns.
                doCommand(cmdRenew, conn);
                // A DBNull result maps to an empty id and to an error code of 0.
                newSessionId = (newSessionIdParam.Value != DBNull.Value) ? Convert.ToString(newSessionIdParam.Value) : string.Empty;
                retval = (outputError.Value != DBNull.Value) ? Convert.ToInt32(outputError.Value) : 0;
                // Positive error codes log at level 1 and all others at level 2.
                logger.DebugLvl("sqlUserSession::RenewSession()", (retval > 0) ? 1 : 2, "NewSessionId=[{0}],Error=[{1}]", newSessionId, retval);
            }
            catch (Exception ex)
            {
                logger.logException("sqlUserSession::RenewSession()", ex);
            }
            finally
            {
                // Runs after both the normal and the exception path; retval changes only when the
                // command completes, so only a positive code from the procedure logs here.
                if (retval > 0)
                {
                    logger.DebugLvl("sqlUserSession::RenewSession()", 1, "Session renew failed for Parameters: sessionid[{0}] and deviceid:[{1}]", curSessionId, deviceid);
                }
            }
            return retval;
        }

        /// <summary>
        /// Adds a session row for userGUID through sp_dm2_AddUserSession from the column values
        /// this instance holds, then registers the session with UserSessionCacheHandler. Returns
        /// false with errorStr set when userGUID is null or empty, false with errorStr untouched
        /// when the command throws, and true otherwise.
        /// </summary>
        internal bool Insert( DbConnection conn, string userGUID, ref string errorStr )
        {
            EvTracer logger = LogUtil.getLogger();
            logger.DebugLvl( "sqlUserSession::Insert", 5, "Received Parameters: userGUID[{0}]", userGUID );
            if ( string.IsNullOrEmpty( userGUID ) )
            {
                errorStr = "UserGUID supplied was null or empty";
                return false;
            }
            try
            {
                SqlCommand cmdAdd = new System.Data.SqlClient.SqlCommand( "sp_dm2_AddUserSession" );
                cmdAdd.CommandType = CommandType.StoredProcedure;
                string[] cols = Enum.GetNames( typeof( dmUserSession.Columns ) );
                bool val = false;
                // Builds one @i_<column> parameter per held value; UserGUID is skipped here
                // because it is added below with an explicit type and direction.
                foreach( string col in cols )
                {
                    if( this[ col ] != null )
                    {
                        if( col != dmUserSession.Columns.UserGUID.ToString() )
                        {
                            // DeviceId and SpecialProperties are sent only when their text is
                            // non-empty, and every other non-null column is always sent. For
                            // example, a DeviceId holding an empty string produces no @i_DeviceId
                            // parameter at all.
                            if( string.Equals( dmUserSession.Columns.DeviceId.ToString(), col ) || string.Equals( dmUserSession.Columns.SpecialProperties.ToString(), col ) )
                            {
                                val = !string.IsNullOrEmpty( Convert.ToString( this[ col ] ) );
                            }
                            else
                            {
                                val = true;
                            }
                            if ( val )
                            {
                                cmdAdd.Parameters.AddWithValue( "@i_" + col, this[ col ]);
                            }
                        }
                    }
                }
                // Char(36) InputOutput, matching a GUID in dashed text form.
                SqlParameter p1 = new SqlParameter( "@i_" + dmUserSession.Columns.UserGUID.ToString(), SqlDbType.Char, 36 );
                p1.Value = userGUID;
                p1.Direction = System.Data.ParameterDirection.InputOutput;
                cmdAdd.Parameters.Add( p1 );
                doCommand( cmdAdd, conn );
                logger.DebugLvl( "sqlUserSession::Insert", 2, "UserGUID={0}", userGUID );
                // The cache is updated only after the command succeeds, and only when SessionID is
                // non-empty and CreateTime holds a DateTime; a CreateTime of any other type, such
                // as a string, is ignored rather than parsed.
                string sessionid = ( this[ dmUserSession.Columns.SessionID.ToString() ] ?? String.Empty ).ToString();
                if ( !string.IsNullOrEmpty( sessionid ) )
                {
                    var tic = ( this[ dmUserSession.Columns.CreateTime.ToString() ] );
                    if ( tic != null )
                    {
                        if(tic is DateTime)
                        {
                            DateTime tic2 = (DateTime)tic;
                            UserSessionCacheHandler.addSession(sessionid, tic2);
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                logger.Error( "sqlUserSession::Insert", "Failed to execute the command [sp_dm2_AddUserSession]." );
                logger.Error( "sqlUserSession::Insert", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message );
                logger.DebugLvl( "sqlUserSession::Insert", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace );
                if( ex.InnerException != null )
                {
                    logger.Error( "sqlUserSession::Insert", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message );
                    logger.DebugLvl( "sqlUserSession::Insert", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace );
                }
                return false;
            }
            return true;
        }
        #endregion AddUserSession
        #region DeleteUserSession
        /// <summary>
        /// Deletes the sessions described by a logoff request. It serializes the whole request to
        /// XML with XMLEncoder and passes it as one Xml-typed parameter to
        /// sp_dm2_deleteUserSessions. Returns doCommand's result, or false if encoding or execution
        /// throws.
        /// </summary>
        internal bool Delete( ApiMsg.LogoffUsersRequest logoffReq )
        {
            EvTracer logger = LogUtil.getLogger();
            
            try {
                string serlzd = new XmlManagedMsg.XMLEncoder().encodeObject(logoffReq);
                SqlCommand cmdDelete = new System.Data.SqlClient.SqlCommand("sp_dm2_deleteUserSessions");
                cmdDelete.CommandType = CommandType.StoredProcedure;

                SqlParameter xmlparam = new SqlParameter() { ParameterName = "@sessions", Value = serlzd, DbType = DbType.Xml };
                cmdDelete.Parameters.Add(xmlparam);
                return doCommand(cmdDelete);
            }
            catch (Exception ex)
            {
                logger.Error("sqlUserSession::Delete", "Failed to execute the command [sp_dm2_deleteUserSessions].");
                logger.Error("sqlUserSession::Delete", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message);
                logger.DebugLvl("sqlUserSession::Delete", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace);
                if (ex.InnerException != null)
                {
                    logger.Error("sqlUserSession::Delete", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message);
                    logger.DebugLvl("sqlUserSession::Delete", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace);
                }
                return false;
            }
        }


        /// <summary>
        /// Calls sp_dm2_PruneUserSession for a user and an optional session id; null for either is
        /// sent as an empty string, the same value the sessionId default supplies. Returns true
        /// whenever the command did not throw.
        /// </summary>
        internal bool Delete( string userGUID, string sessionId = "" )
        {
            EvTracer logger = LogUtil.getLogger();
            userGUID = userGUID != null ? userGUID : "";
            logger.DebugLvl( "sqlUserSession::Delete", 5, "Received Parameters: userGUID[{0}]", userGUID );
            try
            {
                SqlCommand cmdDelete = new System.Data.SqlClient.SqlCommand( "sp_dm2_PruneUserSession" );
                cmdDelete.CommandType = CommandType.StoredProcedure;
                cmdDelete.Parameters.AddWithValue( "@i_" + dmUserSession.Columns.UserGUID.ToString(), userGUID );
                cmdDelete.Parameters.AddWithValue( "@i_" + dmUserSession.Columns.SessionID.ToString(), sessionId != null? sessionId : string.Empty );
                doCommand( cmdDelete );
            }
            catch( Exception ex )
            {
                logger.Error( "sqlUserSession::Delete", "Failed to execute the command [sp_dm2_PruneUserSession]." );
                logger.Error( "sqlUserSession::Delete", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message );
                logger.DebugLvl( "sqlUserSession::Delete", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace );
                if( ex.InnerException != null )
                {
                    logger.Error( "sqlUserSession::Delete", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message );
                    logger.DebugLvl( "sqlUserSession::Delete", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace );
                }
                return false;
            }
            return true;
        }
        #endregion DeleteUserSession
        #region UpdateOperator

        internal bool UpdateUserGUID( string origUserGUID, string userGUID )
        {
            EvTracer logger = LogUtil.getLogger();
            if( origUserGUID == null || userGUID == null )
                return false;

            logger.DebugLvl( "sqlUserSession::UpdateUserGUID", 5, "Received Parameters: origUserGUID[{0}], userGUID[{1}]", origUserGUID, userGUID );
            try
            {
                SqlCommand cmdUpdate = new System.Data.SqlClient.SqlCommand( "sp_dm2_UpdateUserGUID" );
                cmdUpdate.CommandType = CommandType.StoredProcedure;
                cmdUpdate.Parameters.AddWithValue( "@i_orig" + dmUserSession.Columns.UserGUID.ToString(), origUserGUID );
                cmdUpdate.Parameters.AddWithValue( "@i_" + dmUserSession.Columns.UserGUID.ToString(), userGUID );
                doCommand( cmdUpdate );
            }
            catch( Exception ex )
            {
                logger.Error( "sqlUserSession::UpdateUserGUID", "Failed to execute the command [sp_dm2_UpdateUserGUID]." );
                logger.Error( "sqlUserSession::UpdateUserGUID", "Exception [{0}]. Error message ...\n\t{1}", ex.GetType(), ex.Message );
                logger.DebugLvl( "sqlUserSession::UpdateUserGUID", 3, "Exception [{0}] stack trace \n{1}", ex.GetType(), ex.StackTrace );
                if( ex.InnerException != null )
                {
                    logger.Error( "sqlUserSession::UpdateUserGUID", "InnerException is [{0}]. Error message ...\n\t{1}", ex.InnerException.GetType(), ex.InnerException.Message );
                    logger.DebugLvl( "sqlUserSession::UpdateUserGUID", 3, "InnerException [{0}] stack trace \n{1}", ex.InnerException.GetType(), ex.InnerException.StackTrace );
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the sp_dm2_GetUserSession result for a user, with a null GUID sent as empty;
        /// this method has no exception handler of its own.
        /// </summary>
        internal DataTable Select( string userGUID )
        {
            EvTracer logger = LogUtil.getLogger();
            userGUID = userGUID != null ? userGUID : "";
            logger.DebugLvl( "sqlUserSession::Select", 5, "Received Parameters: userGUID[{0}]", userGUID );
            SqlCommand cmdSelect = new System.Data.SqlClient.SqlCommand( "sp_dm2_GetUserSession" );
            cmdSelect.CommandType = CommandType.StoredProcedure;
            cmdSelect.Parameters.AddWithValue( "@i_UserGUID", userGUID );
            return doSelectCommand( cmdSelect );
        }

        /// <summary>
        /// Returns at most one row: the most recently created DMUserSession row with this id,
        /// joined to its DMUserSessionDetail row to add SiteMode. A session with no detail row
        /// yields no rows because of the inner join. NOLOCK reads do not wait on writers and may
        /// see uncommitted data.
        /// </summary>
        internal DataTable SelectSession(string sessionId)
        {
            sessionId = sessionId != null ? sessionId : "";
            var selectComm = @"select TOP 1 A.*,B.SiteMode from DMUserSession A WITH(NOLOCK) JOIN DMUserSessionDetail B WITH(NOLOCK) on A.SessionID = B.SessionID where A.SessionID = @sessionId ORDER BY A.CreateTime DESC";
            SqlCommand cmdSelect = new System.Data.SqlClient.SqlCommand(selectComm);
            cmdSelect.CommandType = CommandType.Text;
            cmdSelect.Parameters.AddWithValue("@sessionId", sessionId);
            return doSelectCommand(cmdSelect, false);
        }

        /// <summary>
        /// Checks and touches a session in one batch. If the session is valid, LastAccessTime is
        /// set to the current UTC time and 1 is returned, so each successful check extends the
        /// session; otherwise 0 is returned. The method returns false when no rows come back or
        /// anything throws.
        /// </summary>
        internal bool isSessionValid(string sessionId, int timeout)
        {
            var logger = LogUtil.getLogger();
            logger.DebugLvl("sqlUserSession.isSessionValid", 5,
                "Received Parameters: sessionId[{0}], timeout[{1}]",
                sessionId, timeout);

            SqlCommand cmdSelect = null;
            try
            {
                // A session is valid when the bit value 4 of Attribute is clear and fewer minutes
                // have passed than its own TimeOutInMin allows, or the timeout argument when that
                // column is null. Time is counted from LastAccessTime, or from CreateTime when
                // LastAccessTime is null. Example: CreateTime 10 minutes ago, no LastAccessTime,
                // null TimeOutInMin and timeout 30 gives 10 < 30, so the row is touched and 1
                // returned; at 30 minutes the test is 30 < 30 and fails. DATEDIFF counts minute
                // boundaries crossed, so the measured age differs from the elapsed time by less
                // than a minute.
                var stbSelectQuery = new string[] { 
                    "IF EXISTS (", 
                    "SELECT * FROM DMUserSession WITH(NOLOCK)", 
                    "WHERE Attribute & 4 = 0 AND SessionID = @SessionID AND DATEDIFF(minute, ISNULL(LastAccessTime, CreateTime), GETUTCDATE()) < ISNULL(TimeOutInMin, @TimeOutInMin)", 
                    ")", 
                    "BEGIN\t",
                    "UPDATE DMUserSession SET LastAccessTime = GETUTCDATE() WHERE SessionID = @SessionID",
                    "SELECT 1 AS SessionState",
                    "END",
                    "ELSE",
                    "BEGIN",
                    "SELECT 0 AS SessionState",
                    "END"
                    };

                cmdSelect = new SqlCommand(string.Join(Environment.NewLine, stbSelectQuery));
                sessionId = (sessionId != null ? sessionId : string.Empty);                
                // Null was turned into an empty string just above so Trim cannot throw; trimming
                // keeps surrounding whitespace from blocking the match.
                cmdSelect.Parameters.AddWithValue("@SessionID", sessionId.Trim());
                cmdSelect.Parameters.AddWithValue("@TimeOutInMin", timeout);
                var dt = doSelectCommand(cmdSelect,false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The batch yields a single SessionState row, and only the value 1 counts as
                    // valid.
                    return Convert.ToInt32(dt.Rows[0][0]) == 1;
                }
            }
            catch (Exception ex)
            {
                LogCommandError(cmdSelect != null ? cmdSelect.CommandText : "", ex, logger, "sqlUserSession.isSessionValid");
            }

            return false;
        }

        /// <summary>
        /// Reads the last access time of a still-valid session, using the same validity rule as
        /// isSessionValid but without updating the row. On success, lastAccessTime holds
        /// ISNULL(LastAccessTime, CreateTime) and true is returned. A null sessionId returns false
        /// before any query and leaves lastAccessTime unchanged.
        /// </summary>
        internal bool getLastAccessTime(string sessionId, int timeout, ref DateTime lastAccessTime)
        {
            var logger = LogUtil.getLogger();
            bool retval = false;
            SqlCommand cmdSelect = null;
            try
            {
                if (null == sessionId)
                {
                    return false;
                }

                var stbSelectQuery = "SELECT ISNULL(LastAccessTime, CreateTime) as LastAccessTime FROM DMUserSession WITH(NOLOCK)  WHERE Attribute & 4 = 0 AND SessionID = @SessionID AND DATEDIFF(minute, ISNULL(LastAccessTime, CreateTime), GETUTCDATE()) < ISNULL(TimeOutInMin, @TimeOutInMin)";
                cmdSelect = new SqlCommand(stbSelectQuery);
                cmdSelect.Parameters.AddWithValue("@SessionID", sessionId.Trim());
                cmdSelect.Parameters.AddWithValue("@TimeOutInMin", timeout);

                var dt = doSelectCommand(cmdSelect, false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // A null column value becomes DateTime.MinValue, which the next check treats
                    // as not found; when no row matches, the caller's lastAccessTime keeps its
                    // incoming value, and that value is what gets logged.
                    lastAccessTime =  dt.Rows[0].Field<DateTime?>(0)??DateTime.MinValue;
                    if (lastAccessTime != DateTime.MinValue)
                    {
                        retval = true;
                    }
                }
                logger.DebugLvl("sqlUserSession.getLastAccessTime", 3,
                    "SessionId[{0}], timeout[{1}], lastaccessTime [{2}], retvalue [{3}], current UTC [{4}]",
                    sessionId, timeout, lastAccessTime, retval, DateTime.UtcNow.ToString("s"));
            }
            catch (Exception ex)
            {
                LogCommandError(cmdSelect != null ? cmdSelect.CommandText : "", ex, logger, "sqlUserSession.getLastAccessTime");
                retval = false;
            }


            return retval;
        }

        /// <summary>
        /// Retrieves all unique users who are currently logged in.
        /// </summary>
        /// <returns>The all unique users names</returns>
        internal DataTable GetUsers()
        {
            // Reads without locks, so a session being added or removed at the same moment may or
            // may not be counted.
            return sqlBase.doSelect("SELECT DISTINCT UserName FROM DMUserSession WITH(NOLOCK)");
        }

        /// <summary>
        /// Returns the IP of a session, or an empty string when no row matches; ISNULL in the query
        /// also maps a null IP to an empty string. sessionId must not be null because it is trimmed
        /// before use, and this method has no exception handler.
        /// </summary>
        internal string GetIPForSession(string sessionId)
        {
            var ip = string.Empty;
            SqlCommand cmdSelect = new SqlCommand("SELECT TOP 1 ISNULL(U.IP,'') AS IP FROM DMUserSession U WITH (NOLOCK) WHERE U.SessionID = @SessionID");            
            cmdSelect.Parameters.AddWithValue("@SessionID", sessionId.Trim());
            var dt = doSelectCommand(cmdSelect, false);
            if (dt != null && dt.Rows.Count > 0)
            {                
                ip = dt.Rows[0].Field<string>(0);
            }
            return ip;
        }
        /// <summary>
        /// Fills invalidSessionIds with every non-empty value in the first column of the result.
        /// The list must not be null when rows come back. Returns true when the command ran.
        /// </summary>
        internal bool UpdateUserSessionBulk(string inputXml, List<string> invalidSessionIds)
        {
            var logger = LogUtil.getLogger();

            var retval = false;
            SqlCommand cmdSelect = null;
            try
            {
                // Blank or whitespace-only input returns false without running the procedure.
                if (String.IsNullOrWhiteSpace(inputXml)  )
                {
                    return false;
                }

                cmdSelect = new System.Data.SqlClient.SqlCommand("sp_dm2_UpdateUserSessionBulk");
                cmdSelect.CommandType = CommandType.StoredProcedure;
                cmdSelect.Parameters.AddWithValue("@i_inputxml", inputXml);

                DataTable dt1 = doSelectCommand(cmdSelect);
                // Set as soon as the procedure returns, so a true result does not depend on any
                // rows coming back.
                retval = true;
                if (null != dt1 && dt1.Rows.Count > 0)
                {
                    // Keeps the first column of every row whose value has non-empty text. A
                    // database NULL arrives as DBNull.Value, which is not null but has empty text,
                    // so the length check drops it; for example, rows holding "a1", NULL and ""
                    // add only "a1".
                    var invalids = (from DataRow row in dt1.Rows
                                    select new { row, name = row[0] }
                                     into a
                                     where a.name != null && a.name.ToString().Length > 0
                                     select a.row[0].ToString());
                    if (invalids.Count() > 0)
                    {
                        // Appends to the caller's list without clearing it; a null list throws
                        // here, inside the try, so the error is logged and false is returned.
                        invalidSessionIds.AddRange(invalids.AsEnumerable());
                    }
                }
            }
            catch (Exception ex)
            {
                LogCommandError(cmdSelect != null ? cmdSelect.CommandText : "", ex, logger, "sqlUserSession.UpdateUserSessionBulk");
                retval = false;
            }

            return retval;
        }
        #endregion UpdateOperator      

        #endregion
    }
}

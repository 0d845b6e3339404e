/*
 * Represents a user session row and routes its database work through sqlUserSession, with a
 * fallback lookup in csSecurity. It keeps two caches in step: SelectSession and GetIPForSession
 * store results in CacheImpl under keys built from the session id. The delete methods remove the
 * database row first and clear the in-memory entry held by UserSessionCacheHandler only when that
 * succeeds. isSessionValid defers wholly to UserSessionCacheHandler.
 */
using System.Collections.Generic;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using DM2WebDB;
using DM2WebLib;
using DM2WebDB.SQL2005;
using DM2WebDB.DorneNia;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using System.Timers;
using XmlManagedMsg;
using DM2ContentIndexingMsg;
using AppMsg;


namespace DM2WebDB
{
public class dmUserSession : dbBase {
	public enum Columns {
		IP, SessionID, UserGUID, CommCellNumber, UserName, CreateTime, Attribute, LastAccessTime, TimeOutInMin, ConsoleType, SiteMode, DeviceId, SpecialProperties
	}
		
	/// <summary>
	/// Session event values, stored in the Attribute column as an int.
	/// </summary>
	public enum UserSession { 
		None = 0x0, 
		User_Login = 0x1, 
		User_Logout = 0x4, 
		Time_Out = 0x8, 
		Killed = 0x10,
		Renewed_Login = 0x20,
	}

	public dmUserSession()
	{
	}

	public dmUserSession(dbBase v)
	{
		string [] vals = Enum.GetNames(typeof(dmUserSession.Columns));
		foreach( string eachVal in vals )
			if( v[eachVal] != null )
				this[eachVal] = v[eachVal];
	}

	/// <summary>
	/// Fills the columns for a new session and stamps CreateTime with UTC now. SpecialProperties
	/// keeps the XML only if it parses to at least one name-value pair; otherwise it is stored as
	/// an empty string.
	/// </summary>
	public dmUserSession(string iP, string sessionID, string userGUID, int commCellNumber, string userName, 
		UserSession us, int timeout, int consoleType, int siteMode, string deviceID, string specialPropertiesXML)
	{
		this[dmUserSession.Columns.IP.ToString()] = iP;
		this[dmUserSession.Columns.UserGUID.ToString()] = userGUID;
		this[dmUserSession.Columns.CommCellNumber.ToString()] = commCellNumber;
		this[dmUserSession.Columns.UserName.ToString()] = userName;
		this[dmUserSession.Columns.SessionID.ToString()] = sessionID;
		this[dmUserSession.Columns.Attribute.ToString()] = (int)us;
		this[dmUserSession.Columns.CreateTime.ToString()] = DateTime.UtcNow;
		this[dmUserSession.Columns.TimeOutInMin.ToString()] = timeout;
		this[dmUserSession.Columns.ConsoleType.ToString()] = consoleType;
		this[dmUserSession.Columns.SiteMode.ToString()] = siteMode;
		this[dmUserSession.Columns.DeviceId.ToString()] = deviceID;
		this[dmUserSession.Columns.SpecialProperties.ToString()] = ( parseNameValueMap(specialPropertiesXML) ) ? specialPropertiesXML : string.Empty;
	}

	/// <summary>
	/// Returns true only for non-empty XML that decodes to a map with one or more entries. A parse
	/// exception is logged together with the XML and gives false.
	/// </summary>
	private bool parseNameValueMap(string testXML)
	{
		try
		{
			NameValueMaps map = new NameValueMaps();
			if(! string.IsNullOrEmpty(testXML) )
			{
				map = (NameValueMaps)XMLDecoder.ReadXml(testXML, map);
				if( map != null && map.nameValues != null && map.nameValues.Count > 0 )
				{
					return true;
				}
			}
		}
		catch( Exception ex )
		{
			LogUtil.getLogger().logException("dmUserSession::parseNameValueMap", ex);
			LogUtil.getLogger().Error("dmUserSession::parseNameValueMap", "Special properties XML is invalid: [{0}]", testXML  );
		}
		return false;
	}

	/// <summary>
	/// Refuses a null or empty user GUID before any database work.
	/// </summary>
	public bool Insert(DbConnection conn, string userGUID, ref string errorStr )
	{
		if (string.IsNullOrEmpty(userGUID))
		{
			return false;
		}

		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		return sqlimpl.Insert(conn, userGUID, ref errorStr);
	}

	/// <summary>
	/// On success errorStr receives the session's user GUID.
	/// </summary>
	public bool Insert(DbConnection conn, ref string errorStr)
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		string userGuid = "";
		// A missing UserGUID column is sent to the insert as an empty string.
		if( this[dmUserSession.Columns.UserGUID.ToString()] != null )
		{
			userGuid = this[dmUserSession.Columns.UserGUID.ToString()].ToString();
		}
		bool retVal = sqlimpl.Insert(conn, userGuid, ref errorStr );
		if( retVal == true )
		{
			this[dmUserSession.Columns.UserGUID.ToString()]= userGuid;
			errorStr = userGuid;
		}
		return retVal;
	}

	public bool Delete(string userName)
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		return sqlimpl.Delete( userName, "");
	}


	public DataTable SelectUserSessions(string userName)
	{
		DataTable dt = null;
		
		LogUtil.getLogger().DebugLvl("dmUserSession::SelectUserSessions", 5, "Received Parameters : userName [{0}]", userName);

		if( userName == null || userName == "" )
			return new DataTable();
		
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		dt = sqlimpl.Select( userName );
		return dt;
	}
	
	public DataTable SelectLoginUsers()
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		DataTable dt = sqlimpl.Select( null );
		return dt;
	}

	public UserSessionDetail SelectSession(string sessionID)
	{
		return SelectSession(sessionID, false);
	}

	/// <summary>
	/// Reads the cache only when allowFetchFromCache is true, but any row found in the database is
	/// always written to the cache under SESSION_INFO_&lt;id&gt;. Returns null when neither source
	/// has a row.
	/// </summary>
	public UserSessionDetail SelectSession(string sessionID, bool allowFetchFromCache)
	{
		EvDebugDM2Wrapper logger = LogUtil.getLogger();
		string cacheKeyForSessionDetail = string.Format("SESSION_INFO_{0}", sessionID);
		UserSessionDetail sessionDetail = ( allowFetchFromCache ) ? CacheImpl.Get(cacheKeyForSessionDetail) as UserSessionDetail : null;
		if( sessionDetail == null )
		{
			DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
			DataTable dt = sqlimpl.SelectSession(sessionID);
			bool isDm2Session = false;
			if ( dt == null || dt.Rows.Count == 0)
			{
				logger.DebugLvl("dmUserSession:SelectSession", 3, "Record not found in DM2 DB. Attempting to fall back on data in UMQSDKSession table.");
				
				// No row in the primary session table, so the lookup moves to the csSecurity
				// session details, and isDm2Session stays false.
				dt = new DM2WebDB.DorneNia.csSecurity().FetchUserSessionDetails(sessionID);
			}
			else
			{
				isDm2Session = true;
			}

			if( dt != null && dt.Rows.Count > 0 )
			{
				DataRow dr = dt.Rows[0];
				sessionDetail = new UserSessionDetail();
				sessionDetail.userGUID = Convert.ToString( dr[dmUserSession.Columns.UserGUID.ToString()] );
				
				string tempUsername = Convert.ToString( dr[dmUserSession.Columns.UserName.ToString()] );
				string[] tokens = tempUsername.Split("@".ToCharArray());
				// Only rows from the primary table are cut at the first '@'; for example
				// "alice@corp" becomes "alice". Fallback rows keep the full name.
				sessionDetail.userName = (isDm2Session) ? tokens[0] : tempUsername;
				
				// A null timeout falls back to the configured session timeout; null create or
				// access times become Unix time 0.
				sessionDetail.timeout = ( dr[dmUserSession.Columns.TimeOutInMin.ToString()] != DBNull.Value ) ? Convert.ToInt32(dr[dmUserSession.Columns.TimeOutInMin.ToString()]) : dmSetting.getSessionTimeOut();
				sessionDetail.sessionID = ( dr[dmUserSession.Columns.SessionID.ToString()] != DBNull.Value ) ? Convert.ToString(dr[dmUserSession.Columns.SessionID.ToString()]) : string.Empty;
				sessionDetail.ipAddress = ( dr[dmUserSession.Columns.IP.ToString()] != DBNull.Value ) ? Convert.ToString(dr[dmUserSession.Columns.IP.ToString()]) : string.Empty;
				sessionDetail.lastLoginTime = Utilities.getUnixTimeFromDateTime( ( dr[dmUserSession.Columns.CreateTime.ToString()] != DBNull.Value ) ? Convert.ToDateTime(dr[dmUserSession.Columns.CreateTime.ToString()]) : Utilities.getDateTimeFromUnixSeconds(0) );
				sessionDetail.lastAccessTime = Utilities.getUnixTimeFromDateTime( ( dr[dmUserSession.Columns.LastAccessTime.ToString()] != DBNull.Value ) ? Convert.ToDateTime(dr[dmUserSession.Columns.LastAccessTime.ToString()]) : Utilities.getDateTimeFromUnixSeconds(0) );
				// SiteMode is read only if the returned table has that column, and otherwise
				// defaults to 0.
				sessionDetail.siteMode = ( dt.Columns.Contains(dmUserSession.Columns.SiteMode.ToString()) ) ? Convert.ToInt32(dr[dmUserSession.Columns.SiteMode.ToString()]) : 0;
				
				CacheImpl.Add(cacheKeyForSessionDetail, sessionDetail);
			}
		}
		else
		{
			logger.DebugLvl("dmUserSession:SelectSession", 5, "Returning session info from cache for session # [" + sessionID + "]");
		}
		return sessionDetail;
	}
   
	public static bool isSessionValid(string sessionId)
	{
		return UserSessionCacheHandler.isSessionValid(sessionId);
	}

	public bool Update(string originalGuid, string userGuid)
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		return (bool)sqlimpl.UpdateUserGUID(originalGuid, userGuid);
	}

	/// <summary>
	/// Returns each user name cut at its first '@', one entry per row, so duplicates are possible.
	/// </summary>
	public List<string> GetUsers()
	{
		List<string> retVal = new List<string>();
		
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		DataTable dt = sqlimpl.GetUsers();
		if( dt != null && dt.Rows.Count > 0 )
		{
			foreach(DataRow dr in dt.Rows)
			{
				string tempUserName = Convert.ToString( dr[dmUserSession.Columns.UserName.ToString()].ToString() );
				string[] tokens = tempUserName.Split("@".ToCharArray());
				retVal.Add(tokens[0]);
			}
		}
		return retVal;
	}
	
	/// <summary>
	/// Blank ids return an empty string without any lookup. A missing IP is cached as an empty
	/// string, so repeated lookups for an unknown session within the expiry do not reach the
	/// database.
	/// </summary>
	public string GetIPForSession(string sessionId)
	{
		string retVal = null;
		if( string.IsNullOrWhiteSpace(sessionId) )
		{
			return string.Empty;
		}
		string tokenCacheKey      = string.Format("stoken_{0}", sessionId);
		object cached = CacheImpl.Get(tokenCacheKey, CacheImpl.CacheEntity.SESSION);
		if( cached != null )
		{
			retVal = (string)cached;
		}
		else
		{
			DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession();
			retVal = sqlimpl.GetIPForSession(sessionId);
			if( retVal == null )
			{
				retVal = string.Empty;
			}
			CacheImpl.AddWithExpiry(tokenCacheKey, retVal, CacheImpl.CacheEntity.SESSION, 0, 180);   
		}
		return retVal;
	}
	
	/// <summary>
	/// Clears the in-memory entry for each id in req.sessions only after the database delete
	/// succeeds; on failure nothing is cleared.
	/// </summary>
	public bool DeleteSessions(ApiMsg.LogoffUsersRequest req)
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession();
		if( sqlimpl.Delete(req) )
		{
			foreach(string sessionId in req.sessions)
			{
				UserSessionCacheHandler.deleteSession(sessionId);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Deletes by session id alone, passing an empty user name.
	/// </summary>
	public bool DeleteSession(string sessionId)
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession();
		if( sqlimpl.Delete(string.Empty, sessionId) )
		{
			UserSessionCacheHandler.deleteSession(sessionId);
			return true;
		}
		return false;
	}

	public bool getLastAccessTime(string sessionId, int timeout, ref DateTime lastAccessTime)
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		return sqlimpl.getLastAccessTime(sessionId, timeout, ref lastAccessTime);
	}
	
	public bool UpdateUserSessionBulk( string inputXml, List<string> invalidSessionIds )
	{
		DM2WebDB.SQL2005.sqlUserSession sqlimpl = new DM2WebDB.SQL2005.sqlUserSession( this );
		return sqlimpl.UpdateUserSessionBulk(inputXml, invalidSessionIds);
	}

	/// <summary>
	/// Asks the database for a new token. If none comes back and the returned code is zero or
	/// negative, the code is set to 1142. When a positive code comes back with an empty id, that
	/// code is kept and token is set to the empty string.
	/// </summary>
	public RenewSessionResp RenewSession(string deviceid, string curSessionId)
	{
		string newSessionId = string.Empty;
		RenewSessionResp resp = new RenewSessionResp();
		resp.error = new Error();

		resp.error.errorCode = new DM2WebDB.SQL2005.sqlUserSession().RenewSession(null, deviceid, curSessionId, Convert.ToInt32(UserSession.Renewed_Login), out newSessionId );
		if( string.IsNullOrEmpty(newSessionId) && resp.error.errorCode <= 0 )
		{
			resp.error.errorCode = 1142;
		}
		else
		{
			resp.token = newSessionId;
		}
		return resp;
	}
}
}

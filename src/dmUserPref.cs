/*
 * Wraps user preference records stored as a dbBase column bag. It reads, deletes and lists
 * preferences and user sessions by creating a sqlUserPrefs over this instance for each call.
 */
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
using DM2ContentIndexingMsg;


namespace DM2WebDB
{
public class dmUserPref : dbBase {
	/// <summary>
	/// Column names used as keys into the dbBase indexer; the enum member names must match the data
	/// column names.
	/// </summary>
	public enum Columns {
		UserPrefName, UserGUID, UserPrefValue, CreateTime, ViewName, UserName, Setting, LastModifiedTime, IpAddress, isUser
	}
	
	/// <summary>
	/// Every new instance starts with CreateTime set to the current UTC time.
	/// </summary>
	public dmUserPref()
	{
		this[dmUserPref.Columns.CreateTime.ToString()] = DateTime.UtcNow; 
	}
	/// <summary>
	/// Copies each named column that is non-null in v. A CreateTime present in v therefore replaces
	/// the one set by the chained constructor.
	/// </summary>
	public dmUserPref(dbBase v) : this()
	{
		string [] vals = Enum.GetNames(typeof(dmUserPref.Columns));
		foreach( string eachVal in vals )
		{
			if( v[eachVal] != null )
				this[eachVal] = v[eachVal];
		}
	}

	public bool Delete(EDMUserPreference userPrefName, string userGUID)
	{
		DM2WebDB.SQL2005.sqlUserPrefs sqlimpl = new DM2WebDB.SQL2005.sqlUserPrefs( this );
		return sqlimpl.Delete(userPrefName.ToString(), userGUID);
	}
	
	public DataTable getUserPreferences( string userGUID, string viewId, string preferenceList, string siteMode, int offset, int limit, string orderByClause, string groupGUIDs, ref long totalCount, bool showDefault = true ) 
	{
		DataTable dt = null;
		DM2WebDB.SQL2005.sqlUserPrefs sqlimpl = new DM2WebDB.SQL2005.sqlUserPrefs(this );
		dt = sqlimpl.Select(userGUID, viewId, preferenceList, siteMode, offset, limit, orderByClause, groupGUIDs, ref totalCount, showDefault : showDefault );
		return dt;
	}

	public string getUserPreference( string userGUID, string viewId, string preferenceName, string groupGUIDs ) 
	{
		return getUserPreference(userGUID, viewId, preferenceName, groupGUIDs, showDefault : true);
	}

	/// <summary>
	/// Asks for a single row (offset 0, limit 1, empty site mode). It returns that row's
	/// UserPrefValue, or an empty string when no row comes back or the value is DBNull.
	/// </summary>
	public string getUserPreference( string userGUID, string viewId, string preferenceName, string groupGUIDs, bool showDefault ) 
	{
		string value = string.Empty;
		long totalCount = 0;
		DataTable table = this.getUserPreferences( userGUID, viewId, preferenceName,"", 0, 1, string.Empty, groupGUIDs, ref  totalCount, showDefault : showDefault );
		if( table != null && table.Rows != null && table.Rows.Count > 0 )
		{
			value = ( table.Rows[0][dmUserPref.Columns.UserPrefValue.ToString()] != DBNull.Value ) ? Convert.ToString(table.Rows[0][dmUserPref.Columns.UserPrefValue.ToString()]) : string.Empty;
		}
		return value;
	}
	
	/// <summary>
	/// The userGUIDs filter is optional, and null is passed through unchanged.
	/// </summary>
	public DataTable getAllUsersSession( int offset, int limit, string orderByClause, ref long totalCount, string userGUIDs = null ) 
	{
		DataTable dt = null;
		DM2WebDB.SQL2005.sqlUserPrefs sqlimpl = new DM2WebDB.SQL2005.sqlUserPrefs(this );
		dt = sqlimpl.SelectSession(offset, limit, orderByClause, ref totalCount, userGUIDs);
		return dt;
	}
	
}
}

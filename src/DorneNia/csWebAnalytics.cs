/*
 * Wraps site-registration tables for web analytics behind calls that return DataTables. Each
 * method builds a SqlCommand that either names a stored procedure or carries inline SQL, binds its
 * arguments as named parameters, and hands the command to the inherited doSelectCommand. Sites are
 * keyed by their GUID string. Adding, updating and deleting sites and view permissions go through
 * stored procedures, while the lookups query the WARegisteredSite tables directly. The class holds
 * no fields of its own, so its methods can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DM2WebDB.DorneNia
{
	class csWebAnalytics:csBase
	{
		/// <summary>
		/// Timestamps arrive as long values and are bound unchanged, and ixml is bound to the
		/// domain-list parameter, so the procedure receives the caller's domain list exactly as
		/// given.
		/// </summary>
		public DataTable addSite(int userID,string siteName,string GUID, string siteData, int cloudId, long created, long modified, string ixml, string email)
		{
			SqlCommand cmd = new SqlCommand("DM2WAAddSite");
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@i_UserID", userID);
			cmd.Parameters.AddWithValue("@i_SiteName", siteName);
			cmd.Parameters.AddWithValue("@i_GUID", GUID);
			cmd.Parameters.AddWithValue("@i_SiteData", siteData);
			cmd.Parameters.AddWithValue("@i_CloudId", cloudId);
            cmd.Parameters.AddWithValue("@i_CreateTime", created);
            cmd.Parameters.AddWithValue("@i_ModifyTime", modified);
            cmd.Parameters.AddWithValue("@i_ListOfDomains", ixml);
			cmd.Parameters.AddWithValue("@i_Email", email);
			return doSelectCommand(cmd);
		}

		/// <summary>
		/// Only the modify time, name, data and domain list are sent, so the creation time, cloud
		/// id and email set by addSite are not part of this call.
		/// </summary>
		public DataTable updateSite(int userID, string siteName, string GUID, string siteData, long modified, string ixml)
		{
			SqlCommand cmd = new SqlCommand("DM2WAUpdateSite");
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@i_UserID", userID);
			cmd.Parameters.AddWithValue("@i_SiteName", siteName);
			cmd.Parameters.AddWithValue("@i_GUID", GUID);
			cmd.Parameters.AddWithValue("@i_SiteData", siteData);
			cmd.Parameters.AddWithValue("@i_ModifyTime", modified);
			cmd.Parameters.AddWithValue("@i_ListOfDomains", ixml);
			return doSelectCommand(cmd);
		}

		public DataTable deleteSite(int UserID, string GUID)
		{
			SqlCommand cmd = new SqlCommand("DM2WADeleteSite");
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@i_UserID", UserID);
			cmd.Parameters.AddWithValue("@i_GUID", GUID);
			return doSelectCommand(cmd);
		}

		public DataTable getDomains(string GUID)
		{
			// The subquery takes top 1 without ORDER BY, so if several registered rows share the
			// GUID, the one whose URLs are returned is not fixed. The READUNCOMMITTED hint lets
			// this read see rows that are not yet committed.
			SqlCommand cmd = new SqlCommand("select Url from WAUrls where RegisteredSiteID=(select top 1 ID from WARegisteredSite WITH (READUNCOMMITTED) where SiteGUID =@GUID)");
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.AddWithValue("@GUID", GUID);
			return doSelectCommand(cmd);
        }

        public int GetCloudIdForSite(string GUID)
        {
            int cloudId = 0;
            SqlCommand cmd = new SqlCommand("select W.CloudId FROM WARegisteredSite W WITH (READUNCOMMITTED) where W.SiteGUID = @GUID");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@GUID", GUID);
            DataTable dt = doSelectCommand(cmd);
            // A null table or zero rows leaves cloudId at 0, so 0 is the "no site found" result;
            // only the first row is used if several match.
            if(null != dt && null != dt.Rows && dt.Rows.Count > 0)
            {
                // Field<Int32> throws if the column holds a database NULL, so a site registered
                // without a cloud id raises an exception instead of returning 0.
                cloudId = dt.Rows[0].Field<Int32>("CloudId");
            }
            return cloudId;
        }

		public DataTable addViewOnlyUser(string SiteGUID, string ixml, int userID)
		{
			SqlCommand cmd = new SqlCommand("DM2WAAddView");
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@i_SiteGUID", SiteGUID);
			cmd.Parameters.AddWithValue("@i_ListOfDomains",ixml);
			cmd.Parameters.AddWithValue("@i_userID", userID);
			return doSelectCommand(cmd);
		}

		public DataTable deleteView(string Email, string SiteGUID, int userID)
		{
			SqlCommand cmd = new SqlCommand("DM2WADeleteView");
			cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_Email", Email);
			cmd.Parameters.AddWithValue("@i_SiteGUID", SiteGUID);
			cmd.Parameters.AddWithValue("@i_userID", userID);
			return doSelectCommand(cmd);
		}

		public DataTable getViewOnlyUser(string GUID)
		{
			// PermissionFlag=2 limits the result to view-only grants, and the same top-1 subquery
			// used by getDomains picks the site.
			SqlCommand cmd = new SqlCommand("select Email from WARegisteredSitePermission where RegisteredSiteID =(select top 1 ID from WARegisteredSite WITH (READUNCOMMITTED) where SiteGUID = @GUID) AND PermissionFlag=2");
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.AddWithValue("@GUID", GUID);
			return doSelectCommand(cmd);
		}

		public DataTable getSiteData(string GUID)
		{
			SqlCommand cmd = new SqlCommand("select SiteData from WARegisteredSite WITH (READUNCOMMITTED) where SiteGUID = @GUID");
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.AddWithValue("@GUID", GUID);
			return doSelectCommand(cmd);
		}

        /// <summary>
        /// Because the inner joins require a matching DM2Cloud row and APP_Client row, sites
        /// lacking either are left out. A site appears once for each permission row that matches
        /// the user id or the email.
        /// </summary>
        public DataTable getSites(string email, int userID)
        {
            SqlCommand cmd = new SqlCommand("SELECT a.SiteGUID, a.SiteName,a.CreateTime, a.ModifyTime, a.SiteData, b.PermissionFlag, c.Name as ClientName FROM WARegisteredSitePermission b (NOLOCK) JOIN WARegisteredSite a (NOLOCK) ON b.RegisteredSiteid = a.Id JOIN DM2Cloud S (NOLOCK) ON A.CloudId =S.CloudId JOIN APP_Client c (NOLOCK) ON S.pseudoClientId = C.id WHERE  (b.UserID= @UserID OR b.Email=@Email) ORDER BY a.SiteName");
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddWithValue("@UserID", userID);
            cmd.Parameters.AddWithValue("@Email", email);
            return doSelectCommand(cmd);
        }

        public DataTable getSiteTitle(string siteGUID, string email, int userID)
		{
			// SiteData is returned only when a permission row for this user id or email links to
			// the site, so an empty table means the site is missing or not shared with the caller.
			SqlCommand cmd = new SqlCommand("select a.SiteData from WARegisteredSite a,WARegisteredSitePermission b where (b.UserID= @UserID OR b.Email=@Email) AND (a.ID=b.RegisteredSiteID) AND (a.SiteGUID=@SiteGUID)");
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.AddWithValue("@UserID", userID);
			cmd.Parameters.AddWithValue("@Email", email);
			cmd.Parameters.AddWithValue("@SiteGUID", siteGUID);
			return doSelectCommand(cmd);
		}

        public DataTable getMediaAgents(int userID)
        {
            SqlCommand cmd = new SqlCommand("AppGetIndexServerClients");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@i_userId", userID);
            return doSelectCommand(cmd);
        }
    }

	
}

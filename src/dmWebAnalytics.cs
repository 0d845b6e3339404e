/*
 * Forwards each web analytics operation on sites, view-only users, domains and media agents to a
 * new csWebAnalytics instance. Each method passes its arguments through unchanged and returns that
 * call's result with no caching, checks or shared state, so one instance of this class can serve
 * many calls.
 */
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
  public class dmWebAnalytics {
    /// <summary>
    /// Passes creation and modification times as longs along with the site data and owner email;
    /// the result table comes straight from csWebAnalytics.
    /// </summary>
    public DataTable addSite(int userID, string siteName, string GUID, string siteData, int solrURL, long created, long modified, string ixml, string email) {
        csWebAnalytics csservimpl = new csWebAnalytics();
        return csservimpl.addSite(userID, siteName, GUID, siteData, solrURL, created, modified, ixml, email);
    }

      /// <summary>
      /// Unlike addSite, takes only a modified time and no email or solrURL.
      /// </summary>
      public DataTable updateSite(int userID, string siteName, string GUID, string siteData, long modified, string ixml)
      {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.updateSite(userID, siteName, GUID, siteData, modified, ixml);
      }
      
      /// <summary>
      /// Lists sites using both an email and a user id; how the two are combined is decided by
      /// csWebAnalytics.
      /// </summary>
      public DataTable getSites( string email, int userID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.getSites(email, userID);
      }
      
      public DataTable getSiteTitle(string siteGUID, string email, int userID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.getSiteTitle(siteGUID, email, userID);
      }
      
      public DataTable getSiteData(string GUID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.getSiteData(GUID);
      }
      
      public DataTable deleteSite(int UserID, string GUID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.deleteSite(UserID, GUID);
      }
      
      public DataTable getDomains(string GUID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.getDomains(GUID);
      }
      
      /// <summary>
      /// Returns the int from csWebAnalytics directly, with no check of the GUID.
      /// </summary>
      public int GetCloudIdForSite(string GUID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.GetCloudIdForSite(GUID);
      }
      
      /// <summary>
      /// Adds a view-only user to a site; the user details travel in ixml.
      /// </summary>
      public DataTable addViewOnlyUser(string SiteGUID, string ixml, int userID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.addViewOnlyUser(SiteGUID, ixml, userID);
      }
      
      /// <summary>
      /// Removes a view-only user from a site by email, site GUID and user id.
      /// </summary>
      public DataTable deleteView(string Email, string SiteGUID, int userID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.deleteView(Email, SiteGUID, userID);
      }
      
      public DataTable getViewOnlyUser(string GUID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.getViewOnlyUser(GUID);
      }
      
      /// <summary>
      /// Looks up media agents by user id alone, with no site argument.
      /// </summary>
      public DataTable getMediaAgents(int userID) {
          csWebAnalytics csservimpl = new csWebAnalytics();
          return csservimpl.getMediaAgents(userID);
      }
  }

}

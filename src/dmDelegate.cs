/*
 * Holds delegate mailbox fields in the dbBase indexer and fetches a user's delegate information
 * through csDelegate. It adds braces around the user GUID before the lookup.
 */
using System.Data;
using DM2WebLib;
using DM2WebDB.SQL2005;
using DM2WebDB.DorneNia;

namespace DM2WebDB 
{
    public class dmDelegate : dbBase
    {
        public enum Column
        {
            folder = 0,
            mailboxUserGUID,
            mailboxUserName,
            rights
        }	

        public dmDelegate() : base()
        {
        }
        /// <summary>
        /// Copies every key from v, including keys whose value is null, unlike the dmContainer copy
        /// constructor.
        /// </summary>
        public dmDelegate(dbBase v) : base()
        {
            string[] keys = v.dmKeys().ToArray();
            foreach (string key in keys)
            {
                this[key] = v[key];
            }		
        }
        public DataTable GetDelegateInfo(string userGUID)
        {
            if (!string.IsNullOrEmpty(userGUID))
            {
                // For example "abc" becomes "{abc}". A null or empty GUID is passed on unchanged.
                userGUID = "{" + userGUID + "}";
            }

            return new csDelegate(this).GetDelegateInfo(userGUID);
        }
    }
}

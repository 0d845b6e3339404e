/*
 * Fetches advanced search group rows for a site mode and group id through sqlAdvSearchGroupData,
 * passing this object along with its copied values.
 */
using System.Data;
using DM2WebDB.SQL2005;
using DM2WebLib.Utils;

namespace DM2WebDB
{
    public class dmAdvSearchGroupData:dbBase
    {
        public enum Columns
        {
            Id,
            Name,
            IntraGroupOperators,
            InterFieldOperators,
            AllowedCount
        }

        public dmAdvSearchGroupData() { }

        /// <summary>
        /// Copies each key that the source lists in dmKeys.
        /// </summary>
        public dmAdvSearchGroupData(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        public DataTable GetAdvSearchGroupData(string siteMode, int groupId)
        {
            // Only siteMode is logged, although groupId is also passed to the query.
            LogUtil.getLogger().DebugLvl("dmAdvSearchGroupData::GetAdvSearchGroupData", 5,
                "Received Parameters : SiteMode[{0}]", siteMode);
            sqlAdvSearchGroupData objAdvSearch = new sqlAdvSearchGroupData(this);
            return objAdvSearch.Select(siteMode, groupId);
        }
    }
}

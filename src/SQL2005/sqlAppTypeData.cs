/*
 * Implements IAppTypeData by reading the application-type map joined to its groups. The copying
 * constructor copies non-null values named in dmAdvSearchGroupData.Columns.
 */
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;

namespace DM2WebDB.SQL2005
{
    internal class sqlAppTypeData : sqlBase, IAppTypeData
    {
        internal sqlAppTypeData() : base() { }
        
        internal sqlAppTypeData(dbBase v) :base()
        {
            string[] columnNames = System.Enum.GetNames(typeof(dmAdvSearchGroupData.Columns));

            foreach (string sP in columnNames)
            {
                if (v[sP] != null)
                {
                    this[sP] = v[sP];
                }
            }

        }

        public DataTable Select()
        {
            // Every DMUIAppTypeMap column comes back with the group's resource key and friendly
            // name, the latter renamed GroupName. The inner join drops map rows whose
            // AppTypeGroupId has no matching group.
            string sSql = "SELECT M.*, G.GroupNameResourceKey, G.FriendlyName AS GroupName FROM DMUIAppTypeMap M JOIN DMUIAppTypeGroup G ON M.AppTypeGroupId = G.Id";

            return doSafeSelect(sSql);
        }
        
    }
}

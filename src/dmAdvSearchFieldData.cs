/*
 * Fetches advanced search field rows for a site mode and group through sqlAdvSearchFieldData. It
 * hands over this object, so any values copied into it travel with the query.
 */
using DM2WebDB.SQL2005;
using DM2WebLib.Utils;
using System.Data;

namespace DM2WebDB
{
    public class dmAdvSearchFieldData:dbBase
    {
        public enum Columns
        {
            FieldName = 0,
            FieldLabel,
            DataType,
            Container,
            IntraFieldOperators,
            UIControlType,
            DefaultValues,
            IdxFieldId,
            Id,
            InitialDefaultValue,
            MonikerType
        }

        public dmAdvSearchFieldData() { }

        /// <summary>
        /// Copies every key listed by the source's dmKeys into this object through the indexer, so
        /// both objects hold the same values afterwards.
        /// </summary>
        public dmAdvSearchFieldData(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        public DataTable GetAdvSearchFieldData(string siteMode, int groupId)
        {
            LogUtil.getLogger().DebugLvl("dmAdvSearchGroupData::GetAdvSearchFieldData", 5,
                "Received Parameters : siteMode[{0}], groupId[{1}]", siteMode, groupId);
            sqlAdvSearchFieldData objAdvSearch = new sqlAdvSearchFieldData(this);
            return objAdvSearch.Select(siteMode, groupId);
        }
    }
}

/*
 * Copies selected values from another dbBase and hands out a new sqlAppTypeData as an
 * IAppTypeData.
 */
using DM2WebDB.SQL2005;
using System;

namespace DM2WebDB
{
    public class dmAppTypeData:dbBase
    {
        public dmAppTypeData() { }

        public dmAppTypeData(dbBase v)
        {
            // Only keys named after dmAdvSearchGroupData.Columns that have non-null values are
            // copied.
            foreach (string val in Enum.GetNames(typeof(dmAdvSearchGroupData.Columns)))
            {
                if (v[val] != null)
                {
                    this[val] = v[val];
                }
            }
        }

        public IAppTypeData GetAppTypeDataInstace()
        {
            return new sqlAppTypeData();
        }
    }
}

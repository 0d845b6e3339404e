/*
 * Restore bin built on dmContainer: Select forwards the item list to a dmResultSet built from this
 * record, and instance returns a new bin as an IdmContainer.
 */
using System.Data;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB
{
    public class dmRestoreBin : dmContainer
    {
        public dmRestoreBin():base()
        {
        }

        public dmRestoreBin(dbBase v):base()
        {
            foreach (string key in v.dmKeys())
            {
                this[key]=v[key];
            }
        }
        public DataTable Select(string resultSetItemList)
        {
             return new dmResultSet(this).Select(resultSetItemList);
        }

        public static dmInterface.IdmContainer instance()
        {
            return new dmRestoreBin();
        }
    }
}

using System;
using System.Data.SqlClient;
using DM2ContentIndexingDataContract;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia;
namespace DM2WebDB
{
    public class dmTimeZone : dbBase
    {
        public enum Columns : int
        {
            TimeZoneID,
            TimeZoneName,
            TimeZoneStdName
        }

        public dmTimeZone()
            : base()
        { }

        /// <summary>
        /// Copies every key of the source, nulls included, unlike the column-filtered copies
        /// elsewhere.
        /// </summary>
        public dmTimeZone(dbBase v)
        {
            foreach (string myName in v.dmKeys())
            {
                this[myName] = v[myName];
            }
        }

        public TimeZoneList GetListOfTimeZones()
        {
            EvDebugDM2Wrapper llLog = LogUtil.getLogger();
            TimeZoneList timeZoneListStruct = null;
            try
            {
                object objectValue = DM2WebLib.DM2Cache.CacheImpl.Get("DorneNiaTimeZone");
                if (objectValue != null)
                {
                    timeZoneListStruct = objectValue as TimeZoneList;
                }

                // A cached list that is empty or has no timezones is treated as a miss and read
                // again.
                if (timeZoneListStruct == null || timeZoneListStruct.timezones == null || timeZoneListStruct.timezones.Count == 0)
                {

                    csTimeZone oCSTZOperations = new csTimeZone();
                    timeZoneListStruct = oCSTZOperations.GetListOfTimeZones();
                    // another temporoary hack since there is no API to read the CS TZ, so appending the CS's TimeZone
                    if (timeZoneListStruct != null)
                    {
                        // Adds a fixed entry with id 1000 standing for the DorneNiae's own zone.
                        // It is added once per fetch, before caching, so cache hits don't add it
                        // again.
                        timeZoneListStruct.timezones.Add(new DM2TimeZone() { tzId = 1000, timezoneStdName = "DorneNiae TimeZone", timezoneDisplayName = "DorneNiae TimeZone" });
                        DM2WebLib.DM2Cache.CacheImpl.Add("DorneNiaTimeZone", timeZoneListStruct, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.DORNENIA_ENTITY);
                    }
                }
            }
            catch (Exception e)
            {
                llLog.logException("dmTimeZone:GetListOfTimeZones", e);
            }
            return timeZoneListStruct;
        }

    }

     
}

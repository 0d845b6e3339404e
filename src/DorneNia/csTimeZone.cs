/*
 * Loads the time zones stored in SchedTimeZone and returns them as a TimeZoneList, with the
 * default set to the entry whose standard name matches the server's local time zone. Any exception
 * is logged at debug level 5 and the list built so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DM2ContentIndexingDataContract;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    sealed class csTimeZone : csBase
    {
        internal csTimeZone() { }

        /// <summary>
        /// Copies every key that v reports through dmKeys, including null values.
        /// </summary>
        internal csTimeZone(dbBase v)
        {
            foreach (string n in v.dmKeys())
                this[n] = v[n];
}
        internal TimeZoneList GetListOfTimeZones() {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            TimeZoneList listOfTimeZones = new TimeZoneList();
            try
            {
                // Only rows with Flags = 0 are listed, ordered by Bias from highest to lowest.
                DataTable timezoneTb = csBase.doSelectCommand(new SqlCommand("select TimeZoneID, TimeZoneName, TimeZoneStdName from SchedTimeZone where Flags = 0 order by Bias desc"));
                if (timezoneTb != null && timezoneTb.Rows != null)
                {
                    listOfTimeZones.timezones = new List<DM2TimeZone>();
                    foreach (DataRow timeZoneRow in timezoneTb.Rows)
                    {
                        DM2TimeZone timeZoneInfo = new DM2TimeZone
                        {
                            tzId = timeZoneRow.Field<int>(dmTimeZone.Columns.TimeZoneID.ToString()),
                            timezoneDisplayName = timeZoneRow.Field<string>(dmTimeZone.Columns.TimeZoneName.ToString()),
                            timezoneStdName = timeZoneRow.Field<string>(dmTimeZone.Columns.TimeZoneStdName.ToString())
                        };
                        
                        listOfTimeZones.timezones.Add(timeZoneInfo);
                    }
                    // The match ignores case. If no entry matches, FindIndex returns -1, the
                    // indexer below throws, and the catch logs it, leaving the time zones filled
                    // but the default unset.
                    int localTzIndex = listOfTimeZones.timezones.FindIndex(z => z.timezoneStdName.Equals(TimeZoneInfo.Local.StandardName, StringComparison.OrdinalIgnoreCase));
                    //set the local timezone value as default
                    listOfTimeZones.defaultTimeZone = listOfTimeZones.timezones[localTzIndex].tzId;
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("csTimeZone::GetListOfTimeZones", 5, "Error[{0}]", e.Message);
            }

            return listOfTimeZones;
        }
    }
}

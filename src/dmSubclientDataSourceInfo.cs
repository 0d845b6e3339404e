/*
 * Looks up data-source details for subclients by id through one shared instance of an IdLookupInfo
 * cache, filling gaps with a database query per batch of ids. The static GetSubclientsInfo methods
 * all go through that instance, then filter the values by cloud id or cloud type and, optionally,
 * by property. Whether a cached entry counts as partial depends on the UpgradeToCvCloud global
 * parameter, read lazily into SupportedCVCloudTypes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using AppMsg;
using DM2WebLib.Utils;
using System.Xml.Serialization;

namespace DM2WebDB
{
    public class dmSubclientDataSourceInfo : IdLookupInfo<int, SubclientDataSourceInfo>
    {
        /// <summary>
        /// Null until the global parameter is read successfully; it stays null after a failed read,
        /// so the next call retries.
        /// </summary>
        protected List<string> SupportedCVCloudTypes;

        private static dmSubclientDataSourceInfo _instance = new dmSubclientDataSourceInfo();
        private dmClient _dmClient = new dmClient();

        /// <summary>
        /// Private, so the static _instance is the only object and is shared by every static
        /// lookup.
        /// </summary>
        private dmSubclientDataSourceInfo()
        {

        }

        protected override string CacheKey => "SubclientDataSourceInfoForSearch_{0}";

        protected override bool CachePartialData => true;

        protected List<string> GetSupportedCVCloudTypes()
        {
            if (SupportedCVCloudTypes == null)
            {
                try
                {
                    // A missing parameter falls back to "0", and a value that does not parse as
                    // int also leaves val at 0; both give an empty list. Values map as 1 to {"1"},
                    // 2 to {"2","3"} and 3 to {"1","2","3"}.
                    string sCVCloudType = new dmGlobalParam().GetGlobalParam("UpgradeToCvCloud")?.ToString() ?? "0";

                    if (!string.IsNullOrEmpty(sCVCloudType))
                    {
                        int val;
                        int.TryParse(sCVCloudType, out val);
                        SupportedCVCloudTypes = new List<string>();

                        switch (val)
                        {
                            case 1:
                                SupportedCVCloudTypes.Add("1");
                                break;
                            case 2:
                                SupportedCVCloudTypes.Add("2");
                                SupportedCVCloudTypes.Add("3");
                                break;
                            case 3:
                                SupportedCVCloudTypes.Add("1");
                                SupportedCVCloudTypes.Add("2");
                                SupportedCVCloudTypes.Add("3");
                                break;
                            default:
                                break;
                        }
                        LogUtil.getLogger().DebugLvl("GetSupportedCVCloudTypes", 2, "SupportedCVCloudTypes [" + String.Join(",", SupportedCVCloudTypes) + "]");
                    }
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().DebugLvl("GetSupportedCVCloudTypes", 1, "Error in reading UpgradeToCvCloud GlobalParam [" + e.Message + "]");
                }                
            }
            return SupportedCVCloudTypes;
        }

        protected override bool IsPartialData(SubclientDataSourceInfo info)
        {            
            bool isPartialData = false;       

            // Amazon CVPD subclients outside a case client whose Property is not in the supported
            // list are reported as not partial, whatever their DataSourceId. For example, with the
            // parameter set to 2, a Property of "1" returns false here. If the list is null
            // because the read failed, this check is skipped.
            if (info.AppType == (int)AppMsg.IDAType._IDA_NAME_CVPD && info.CloudType == AppMsg.CloudServerType.Amazon && info.CaseClient == false)
            {
                if (GetSupportedCVCloudTypes() != null && !GetSupportedCVCloudTypes().Contains(info.Property))
                {
                    isPartialData = false;
                    return isPartialData;
                }
            }

            // Otherwise an entry is partial when it has no positive data-source id, for example 0
            // or -1.
            isPartialData = info.DataSourceId <= 0;
            return isPartialData;
        }
        
        protected override SubclientDataSourceInfo GetMissingInfo(int id)
        {
            // Placeholder for an id with no data, carrying only its SubClientId.
            return new SubclientDataSourceInfo()
            {
                SubClientId = id
            };
        }

        protected override Dictionary<int, SubclientDataSourceInfo> ExecuteDBCall(List<int> subclientIds)
        {
            // Each call builds a new dmClient for the query.
            return new dmClient().GetSubclientDataSourceInfo(subclientIds);
        }

        public static List<SubclientDataSourceInfo> GetSubclientsInfo<T>(List<int> subclientIds, int cloudId, List<T> properties = null)
        {
            var subclientInfos = _instance.GetInfo(subclientIds);
            if (subclientInfos == null) return null;

            var values = subclientInfos.Values;
            if (values == null) return null;

            // Entries must match cloudId exactly and pass the property filter; null properties
            // keep every entry of that cloud.
            var cloudSubclients = values.Where(s => s.CloudId == cloudId && ContainsProperty(properties, s));
            if (cloudSubclients == null) return null;

            return cloudSubclients.ToList();
        }

        public static List<SubclientDataSourceInfo> GetSubclientsInfo(List<int> subclientIds)
        {
            var subclientInfos = _instance.GetInfo(subclientIds);
            if (subclientInfos == null) return null;

            var values = subclientInfos.Values;
            if (values == null) return null;

            return values.ToList();
        }

        public static List<SubclientDataSourceInfo> GetSubclientsInfo<T>(List<int> subclientIds, CloudServerType cloudType, List<T> properties = null)
        {
            var subclientInfos = _instance.GetInfo(subclientIds);
            if (subclientInfos == null) return null;

            var values = subclientInfos.Values;
            if (values == null) return null;

            var cloudSubclients = values.Where(s => s.CloudType == cloudType && ContainsProperty(properties, s));
            if (cloudSubclients == null) return null;

            return cloudSubclients.ToList();
        }

        private static bool ContainsProperty<T>(List<T> properties, SubclientDataSourceInfo info)
        {
            // Property is converted to T before the comparison, so with T as int the value "3"
            // matches properties [2, 3]. Entries with an empty Property never match a non-null
            // list, and a Property that cannot convert to T makes Convert.ChangeType throw.
            return properties == null ||
                (!string.IsNullOrEmpty(info.Property) && properties.Contains((T)Convert.ChangeType(info.Property, typeof(T))));
        }
    }
}

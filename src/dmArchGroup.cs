/*
 * Turns storage policy and subclient backup queries from csArchGroup into message and detail
 * objects. GetStoragePolicesForUser orders the policy rows by name and copies the id and name into
 * each entity. GetSubClientBackupInfo checks its inputs, maps each row to a CIDetail, and logs
 * failures rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AppDataContract;
using CvEntitiesMsg;
using DM2WebDB.DorneNia;
using DM2WebLib.Utils;

namespace DM2WebDB
{
    public class dmArchGroup : dmBase     
    {
        public enum Columns
        {
            archGroupId = 0,
            archGroupName 
        }

        /// <summary>
        /// All optional flags pass unchanged to csArchGroup. The result's policies list is created
        /// up front, so it is empty rather than null when the table has no rows.
        /// </summary>
        public UserStoragePolicyMsg GetStoragePolicesForUser(UserEntity oUser, bool fetchOnlyCIEnabledPolicies = false,
            int userCapability = 0x4, bool bNoPlanEntities = false, bool getAllSchedules = false)
            
        {
            UserStoragePolicyMsg sp = new UserStoragePolicyMsg();
            sp.policies = new List<StoragePolicyEntity>();
            csArchGroup oCsArchGroup = new csArchGroup();
            DataTable dt = oCsArchGroup.GetStoragePolicesForUser(oUser, fetchOnlyCIEnabledPolicies, userCapability, bNoPlanEntities, getAllSchedules);
            // The view sorts by archGroupName with no row filter, so policies come out in name
            // order. For example, names B and A give A then B.
            DataView dv = new DataView(dt, string.Empty, dmArchGroup.Columns.archGroupName.ToString(), DataViewRowState.CurrentRows);
            DataRow dr = null;
            for (int i = 0; i < dv.Count; i++)
            {
                dr = dv[i].Row;
                StoragePolicyEntity item = new StoragePolicyEntity();
                // Convert.ToInt32 throws on a null id, while Convert.ToString turns a null name
                // into an empty string.
                item.storagePolicyId = Convert.ToInt32(dr[dmArchGroup.Columns.archGroupId.ToString()]);
                item.storagePolicyName = Convert.ToString(dr[dmArchGroup.Columns.archGroupName.ToString()]);
                sp.policies.Add(item);
            }

            return sp;
        }

        /// <summary>
        /// GetSubClientBackupInfo fills only subclientId, subclientName and contentIndexTime; the
        /// other fields keep their defaults.
        /// </summary>
        public class CIDetail
        {
            public CIDetail()
            {

            }

            public CIDetail(int id, string name, int ciTime)
            {
                subclientId = id;
                subclientName = name;
                contentIndexTime = ciTime;
            }

            public int subclientId;
            public string subclientName;
            public string appTypeName;
            public int backupSetId;
            public string backupSetName;
            public string instanceName;
            public int contentIndexTime;

        }
     

        public List<CIDetail> GetSubClientBackupInfo(List<int> subclientIdList, List<int> appTypeId)
        {
            string methodName = "dmArchGroup:GetSubClientBackupInfo";
            List<CIDetail> backupInfo = null;
            var log = LogUtil.getLogger();
            try
            {
                if (subclientIdList == null || subclientIdList.Count == 0 || appTypeId == null || appTypeId.Count == 0)
                {
                    // Thrown only to reach the catch below, which logs it and returns null.
                    throw new Exception("Empty subclientId list/appType Id list received");
                }
                csArchGroup objCsArchGroup = new csArchGroup();

                DataTable dtBackupInfo = objCsArchGroup.GetSubClientBackupInfo(subclientIdList, appTypeId);
                // The null-conditional chain makes a null table or row collection compare false,
                // so it takes the logging branch and null is returned.
                if (dtBackupInfo?.Rows?.Count > 0)
                {
                    // Field<int> throws on a null subclientId or contentIndexTime, and the catch
                    // turns that into a null result.
                    backupInfo = dtBackupInfo.AsEnumerable()
                                .Select(t => new CIDetail(t.Field<int>("subclientId"),
                                t.Field<string>("subclientName"), t.Field<int>("contentIndexTime")))
                                .ToList();
                }
                else
                {
                    log.DebugLvl(methodName, 2, "No subclient backup Info found");
                }
             
            }catch(Exception e)
            {
                log.logException(methodName, e);
            }

            return backupInfo;
        }
    }
    
}

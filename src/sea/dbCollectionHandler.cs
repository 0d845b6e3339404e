/*
 * Passes collection operations through to csCollectionHandler and adapts their results for
 * callers. Each instance method creates a new handler and forwards its arguments, so no state is
 * kept between calls. The two static methods take a NameValueMaps request, check a required input,
 * call the matching instance method, XML-encode the result and wrap it in a NameValueMapsList
 * holding exactly one map. GetCollections turns each DataTable row into an SECollectionInfo,
 * looking up columns by the member names of ESECollectionInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using AppMsg;

using static DM2WebDB.DbHelper;

using DM2ContentIndexingMsg;

using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;

using Xml = XmlManagedMsg;

using DM2WebDB.DorneNia.sea;

namespace DM2WebDB.sea
{
    public class dbCollectionHandler
    {
        /// <summary>
        /// The returned int and the values placed in errorCode and errorMessage come straight from
        /// csCollectionHandler; nothing here checks or changes them.
        /// </summary>
        public int CreateCollection(
            string coreName,
            int clientId,
            int cloudId,
            int userId,
            string description,
            string schemaType,
            int attribute,
            SEDSType dsType,
            ref int errorCode,
            ref string errorMessage)
        {
            csCollectionHandler collHandler = new csCollectionHandler();

            return collHandler.CreateCollection(
                coreName,
                clientId,
                cloudId,
                userId,
                description,
                schemaType,
                attribute,
                dsType,
                ref errorCode,
                ref errorMessage);
        }

        public List<SECollectionInfo> GetCollections(
            int coreId,
            string coreName,
            List<string> actualCoreNames,
            int userId,
            int clientId,
            int cloudId)
        {
            csCollectionHandler collHandler = new csCollectionHandler();
            // Every filter argument is passed through unchanged; how zero or empty values narrow
            // the query is decided by the handler.
            DataTable dt = collHandler.GetCollections(coreId, coreName, actualCoreNames, userId, clientId, cloudId);
            
            List<SECollectionInfo> outputList = new List<SECollectionInfo>();
            // A null or empty table yields an empty list rather than null, so callers can iterate
            // the result without a null check.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    outputList.Add(PopulateSECollectionInfo(row));
                }
            }

            return outputList;
        }

        public static NameValueMapsList GetCollections(
            NameValueMaps inputList)
        {
            NameValueMapsList outputList = new NameValueMapsList()
            { nameValueMaps = new List<NameValueMaps>() };

            // Get the core names that are to be fetched from database
            List<string> coreNames = inputList.GetValues(DbInOutParam.CoreNames);
            // Only a non-null empty list throws; a null list makes the comparison false, so it is
            // passed on to the query as null.
            if (coreNames?.Count == 0)
            {
                throw new CustomException(
                    1001,
                    "Core names not supplied");
            }

            int cloudId = inputList.GetValue<int>(DbInOutParam.CloudId);

            // Only coreNames and cloudId come from the request; coreId, coreName, userId and
            // clientId are passed as 0 or empty.
            GetCollectionsResp collections = new GetCollectionsResp()
            {
                collections = new dbCollectionHandler()
                .GetCollections(
                0,                  // coreId
                string.Empty,       // coreName
                coreNames,
                0,                  // userId
                0,                  // clientId
                cloudId
                )
            };

            NameValueMaps outputMap = new NameValueMaps();
            // The whole collection list is encoded into a single XML string under CoresInfo rather
            // than one map per collection.
            outputMap.AddValue(
                DbInOutParam.CoresInfo,
                Xml.XMLEncoder.encode(collections));

            outputList.nameValueMaps.Add(outputMap);

            return outputList;

        }

        public static NameValueMapsList UpdateIndexScalingResults(
            NameValueMaps inputList)
        {
            NameValueMapsList outputList = new NameValueMapsList()
            { nameValueMaps = new List<NameValueMaps>() };

            // Get the scale job result to be stored in database
            string scaleJobResult = inputList.GetValue<string>(
                DbInOutParam.IndexScalingJobResult);
            // A null or empty result string is rejected with code 1001 before any handler is
            // created.
            if (string.IsNullOrEmpty(scaleJobResult))
            {
                throw new CustomException(
                    1001,
                    "Scale job result not supplied");
            }

            // The Error object the handler returns is encoded as it is, so a failure reported
            // inside it reaches the caller as data, not as an exception.
            Error resp = new dbCollectionHandler()
                .UpdateIndexScalingResults(
                    scaleJobResult
                );

            NameValueMaps outputMap = new NameValueMaps();
            outputMap.AddValue(
                DbInOutParam.IndexScalingJobUpdateOutput,
                Xml.XMLEncoder.encode(resp));

            outputList.nameValueMaps.Add(outputMap);

            return outputList;

        }

        public Error UpdateIndexScalingResults(
                string scaleJobResultXml)
        {
            csCollectionHandler collHandler = new csCollectionHandler();
            return collHandler.UpdateIndexScalingResults(
                   scaleJobResultXml);
        }

        private SECollectionInfo PopulateSECollectionInfo(DataRow row)
        {
            // Column names are the ESECollectionInfo member names from ToString, so renaming a
            // member changes which column is read, and DataRow.Field throws if no column has that
            // name. Null integer columns become 0.
            SECollectionInfo info = new SECollectionInfo()
            {
                coreId = row.Field<int?>(
                    dbCollectionHandler.ESECollectionInfo.CoreId.ToString()) ?? 0,
                cloudId = row.Field<int?>(
                    dbCollectionHandler.ESECollectionInfo.CloudID.ToString()) ?? 0,
                clientId = row.Field<int?>(
                    dbCollectionHandler.ESECollectionInfo.ClientId.ToString()) ?? 0,
                attribute = row.Field<int?>(
                    dbCollectionHandler.ESECollectionInfo.Attribute.ToString()) ?? 0,
                ownerUserId = row.Field<int?>(
                    dbCollectionHandler.ESECollectionInfo.OwnerUserId.ToString()) ?? 0,
            };

            // A null CreateTime falls back to default(DateTime), and that value is still converted
            // and stored in createUTCTime.
            DateTime dateValue = row.Field<DateTime?>(
                dbCollectionHandler.ESECollectionInfo.CreateTime.ToString()) ?? new DateTime();
            info.createUTCTime = Utilities.getUnixTimeFromDateTime(dateValue);

            // The string columns are read without a fallback, so a database null leaves coreName,
            // computedCoreName or schemaType null.
            info.coreName = row.Field<string>(
                dbCollectionHandler.ESECollectionInfo.CoreName.ToString());

            info.computedCoreName = row.Field<string>(
                dbCollectionHandler.ESECollectionInfo.ActualCoreName.ToString());

            info.schemaType = row.Field<string>(
                dbCollectionHandler.ESECollectionInfo.SchemaType.ToString());

            return info;
        }

        public bool DeleteCollectionInfo(int coreId)
        {
            bool retVal;

            csCollectionHandler collHandler = new csCollectionHandler();
            retVal = collHandler.DeleteCollectionInfo(coreId);

            return retVal;
        }

        public bool UpdateFailureStatus(int coreId, string failureMsg)
        {
            csCollectionHandler collHandler = new csCollectionHandler();

            return collHandler.UpdateFailureStatus(coreId, failureMsg);
        }

        public bool UpdateActualCoreName(int coreId, string actualCoreName)
        {
            csCollectionHandler collHandler = new csCollectionHandler();

            return collHandler.UpdateActualCoreName(coreId, actualCoreName);
        }

        /// <summary>
        /// Member names double as DataTable column names in PopulateSECollectionInfo. Description
        /// is listed, but that method does not read it.
        /// </summary>
        public enum ESECollectionInfo
        {
            CoreId,
            CoreName,
            ClientId,
            CloudID,
            OwnerUserId,
            Description,
            CreateTime,
            Attribute,
            ActualCoreName,
            SchemaType
        }

        /// <summary>
        /// The table is returned without parsing; isFlaReq defaults to false and is forwarded as it
        /// stands.
        /// </summary>
        public DataTable GetSECommcell(
            int userId,
            int commcellId,
            bool isFlaReq = false)
        {
            csCollectionHandler sehandler = new csCollectionHandler();
            return sehandler.GetSECommcell(userId, commcellId, isFlaReq);
        }

        public enum ESECommcell
        {
            id,
            clientId,
            aliasName,
            CCHostName,
            csGUID,
            flags,
            sqlInstance,
            sqlAccessInfo,
            ProxyClientName,
            ProxyHostName,
            ProxyPortNumber,
            RemoteRegistered,
            o_errorCode,
            o_errorMsg
        }

        /// <summary>
        /// This call uses csSECommcellHandler rather than csCollectionHandler and forwards the
        /// caller's connection string unchanged.
        /// </summary>
        public DataTable GetWebconsoleUrl(string connectionString)
        {
            csSECommcellHandler sehandler = new csSECommcellHandler();
            return sehandler.GetWebconsoleUrl(connectionString);
        }

        public bool IsCollectionExists(string collectionName)
        {
            csCollectionHandler collectionHandler = new csCollectionHandler();

            return collectionHandler.IsCollectionExists(collectionName);
        }

        public int GetDataSourceId(int coreId)
        {
            csCollectionHandler collectionHandler = new csCollectionHandler();

            return collectionHandler.GetDataSourceId(coreId);
        }

        /// <summary>
        /// Member names are the column names read by GetGuiAuditPolicyInfo.
        /// </summary>
        public enum EGetGuiAuditInfo
        {
            CloudId,
            OwnerUserId,
            PolicyStatus
        }

        public bool GetGuiAuditPolicyInfo(
            ref int cloudID,
            ref int ownerUserId,
            ref int status
            )
        {
            // retVal becomes true only once a row has been read and checked, so the empty-table
            // and exception paths both return false.
            bool retVal = false;
            string funcName = "GetGuiAuditPolicyInfo";

            try
            {
                csCollectionHandler collectionHandler = new csCollectionHandler();

                DataTable dt = collectionHandler.GetGuiAuditPolicyInfo();
                if(dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is used; any further rows are ignored.
                    DataRow dr = dt.Rows[0];

                    // CloudId and OwnerUserId are read as strings and parsed with a fallback of 0,
                    // while PolicyStatus is read as a nullable int that defaults to -1.
                    cloudID = ConversionUtil.ParseInt(
                        dr.Field<string>(EGetGuiAuditInfo.CloudId.ToString()), 0);
                    ownerUserId = ConversionUtil.ParseInt(
                        dr.Field<string>(EGetGuiAuditInfo.OwnerUserId.ToString()), 0);
                    status = dr.Field<int?>(
                        EGetGuiAuditInfo.PolicyStatus.ToString()) ?? -1;

                    LogUtil.getLogger().DebugLvl(funcName, 2,
                        "Fetched cloudId {0} and owner userid {1} for GUI Audit trail policy with status {2}",
                        cloudID,
                        ownerUserId,
                        status);

                    // For example, a row with CloudId "5", OwnerUserId "12" and status 1 gives
                    // true; the same row with status 3, or with an unparsable CloudId that becomes
                    // 0, gives false. The ref values are assigned either way.
                    retVal = ((cloudID > 0) && (ownerUserId > 0) && (status != 3));
                }
                else
                {
                    // On this path the ref arguments keep whatever values the caller passed in.
                    LogUtil.getLogger().DebugLvl(funcName, 2,
                        "GUI Audit trail policy doesnt seems to be in configured state");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the method returns false. Ref
                // arguments assigned before the failure keep their new values.
                LogUtil.getLogger().logException(funcName, ex);
            }

            return retVal;
        }
    }
}

using System;
using System.Collections.Generic;
using AppMsg;
using SelreTix;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB.sea;
using XmlManagedMsg;


namespace DM2WebDB
{
    public class ExchangeDetailsForEmailReply
    {
        public int clientId;

        public AppMsg.ExchangeVersion exchVersion;

        public AppMsg.ExchangeOnePassProperties clientProps;
    }

    public class ExchangeUserDetails
    {
        public string userSMTP;

        public string userGUID;

        public int clientId;

        public int subclientId;

        public AppMsg.ExchangeVersion exchVersion;
    }

    public static class CommCell
    {
        /// <summary>
        /// Two-way cache keyed by ccn with ccid as the value, shared by all callers and filled
        /// lazily on first lookup. It is also the lock object for that first fill.
        /// </summary>
        private static BiDirectionalCollection<int, int> cellMap =
            new BiDirectionalCollection<int, int>();

        public static void putEntry(int ccn, int ccid)
        {
            // Entries are added into the shared map under the map's lock.
            lock(cellMap)
            {
                cellMap.Add(ccn, ccid);
            }
        }

        // Get ccn associated with a specific ccid
        public static int getCCN(int ccid)
        {
            // -1 is the result whenever no positive ccn maps to the given ccid.
            int result = -1;

            // Fetching list of cells for populating in cache if it is null
            if (cellMap.Count == 0)
            {
                lock(cellMap)
                {
                    /*
                    if the list is still null after acquiring lock only then proceed else someone else has 
                    proceeded further to populate the value and thus no need to perform it at this moment
                    */
                    if (cellMap.Count == 0)
                    {
                        // Only the first caller through the lock on an empty map triggers the
                        // load; later waiters see a non-zero Count and skip it. The load itself is
                        // expected to fill cellMap through putEntry.
                        dmClient DM = new dmClient();
                        DM.GetAllCells();
                    }
                }
            }

            // Look up the value in cache
            int index;
            lock(cellMap)
            {
                index = cellMap.getByValue(ccid);
            }

            // If the search does not yield a positive result, log not found
            if (index > 0)
            {
                result = index;
                LogUtil.getLogger().DebugLvl("CommCell::getCCN", 20,
                    "Returning {0} as ccn for ccid: {1}", result, ccid);
            }
            else
            {
                LogUtil.getLogger().DebugLvl("CommCell::getCCN", 1,
                    "Assuming ccn as -1 because program could not find matching ccn for ccid: {0}", ccid);
            }
            
            // Returning the result
            return result;
        }

        // Get ccid associated with a specific ccn
        public static int getCCId(int ccn)
        {
            // 2 is returned for a ccn of -1 and whenever the lookup throws, so callers never see
            // an exception from this method.
            int ccid = 2; // default to 2

            try
            {
                if (ccn == -1)
                {
                    ccid = 2; // default to 2
                }
                else
                {
                    // Fetching list of cells for populating in cache if it is null
                    if (cellMap.Count == 0)
                    {
                        lock(cellMap)
                        {
                            /*
                            if the list is still null after acquiring lock only then proceed else someone else has 
                            proceeded further to populate the value and thus no need to perform it at this moment
                            */
                            if (cellMap.Count == 0)
                            {
                                dmClient DM = new dmClient();
                                DM.GetAllCells();
                            }
                        }
                    }

                    // Look up the value in cache
                    lock(cellMap)
                    {
                        ccid = cellMap.getByKey(ccn);
                    }
                }
            }
            catch (Exception ex)
            {
                // There is no key with the specified value. We will get an error, so just log this information.
                LogUtil.getLogger().logException("CommCell::getCCId", ex);
            }

            return ccid;
        }
    }

    public class DbHelper
    {
        /// <summary>
        /// Signature every routed database request handler must match: name/value maps in, a list
        /// of maps out.
        /// </summary>
        public delegate NameValueMapsList DbMessageHandler(NameValueMaps input);

        /// <summary>
        /// Filled once by the static constructor and only read afterwards, so lookups need no
        /// locking.
        /// </summary>
        static Dictionary<DbMessageId, DbMessageHandler> DbMessageHandlerMap =
            new Dictionary<DbMessageId, DbMessageHandler>();

        /// <summary>
        /// Types of Database messages to be supported.
        /// </summary>
        public enum DbMessageId : int
        {
            LastActivePreviewPath = 1, // EXT
            MailboxesByPreviewStatus = 2, // EXT
            DataSourceProperty = 3, // EXT
            CoresInfo = 4, // EXT
            IndexScalingJobResult = 5, // EXT
        };

        public static class DbInOutParam // EXT
        {
            public static readonly string SubclientId = "SubclientId";
            public static readonly string MailboxGuids = "MailboxGuids";
            public static readonly string PreviewPath = "previewPath";
            public static readonly string PreviewStatus = "PreviewStatus";
            /// <summary>
            /// Unlike the other keys, this name comes from the enum member's ToString, so renaming
            /// that member changes the key.
            /// </summary>
            public static readonly string UserGuid = EAPPEmailConfigPolicyAssoc.USERGUID.ToString();
            public static readonly string SMTP = "SMTP";
            public static readonly string SMTPs = "SMTPs";
            public static readonly string DataSourceId = "DataSourceId";
            public static readonly string DataSourcePropertiesName = "DataSourcePropertiesName";
            public static readonly string DataSourcePropertyName = "DataSourcePropertyName";
            public static readonly string DataSourcePropertyValue = "DataSourcePropertyValue";
            public static readonly string CoreNames = "CoreNames";
            public static readonly string CoresInfo = "CoresInfo";
            public static readonly string CloudId = "CloudId";
            public static readonly string IndexScalingJobResult = "IndexScalingJobResult";
            public static readonly string IndexScalingJobUpdateOutput = "IndexScalingJobUpdateOutput";
        }

        /// <summary>
        /// Each DbMessageId needs an entry here; an id left out makes InvokeHandler throw.
        /// </summary>
        static DbHelper()
        {
            DbMessageHandlerMap[DbMessageId.LastActivePreviewPath] = dmClient.GetLastActivePreviewPath; // EXT
            DbMessageHandlerMap[DbMessageId.MailboxesByPreviewStatus] = dmClient.GetMailboxesByPreviewStatus; // EXT
            DbMessageHandlerMap[DbMessageId.DataSourceProperty] = dbDatasourceHandler.GetDataSourceProperty; // EXT
            DbMessageHandlerMap[DbMessageId.CoresInfo] = dbCollectionHandler.GetCollections; // EXT
            DbMessageHandlerMap[DbMessageId.IndexScalingJobResult] = dbCollectionHandler.UpdateIndexScalingResults; // EXT
        }

        /// <summary>
        /// Typed wrapper: serialises the request object to XML, runs the procedure and reads the
        /// reply XML back into respXml, which the caller must supply already created.
        /// </summary>
        public static void ExecuteAppMgrSP(int messageId, object reqXml, object respXml)
        {
            string inXml = XMLEncoder.encode(reqXml);
            string outXml = "";

            ExecuteAppMgrSP(messageId, inXml, ref outXml);

            XMLDecoder.ReadXml(outXml, respXml);
        }

        // METHODS  **************************************/

        // 1. ExecuteSPManaged  ----------------------
        public static void ExecuteAppMgrSP(int messageId, string inXml, ref string outXml)
        {
            string fn = "DbHelper:ExecuteAppMgrSP";
            App_ExecuteSPManaged NativeManager = new App_ExecuteSPManaged();

            // Full request and reply XML are logged at level 5, so anything carried in them
            // reaches the log at that level.
            LogUtil.getLogger().DebugLvl(fn, 5, "InputXml " + inXml);

            // Any non-zero return is treated as failure; outXml is then not decoded and the caller
            // gets an ArgumentException.
            if (NativeManager.ExecuteStoredProcedure(messageId, inXml, ref outXml) != 0)
                throw new ArgumentException("Failed to execute stored procedure.");

            LogUtil.getLogger().DebugLvl(fn, 5, "OutXml " + outXml);
        } // End Method

        public static NameValueMapsList InvokeHandler(DbMessageId messageId, NameValueMaps input)
        {
            // Unknown ids raise CustomException code 1001 rather than returning null, so callers
            // can rely on a non-null handler being run.
            if (DbMessageHandlerMap.ContainsKey(messageId))
                return DbMessageHandlerMap[messageId](input);
            else
                throw new CustomException(1001,
                    string.Format("MessageId: [{0}] does not exists in DBHandlerMap", messageId));
        }
    } // End class
} // End namespace

/*
 * Wraps record-center and record-connector calls. Each method serializes its request message to
 * XML with XMLHelper.encode, passes it with the user id to a new csRecordManagement built from the
 * current record, and returns that call's result. Exceptions are logged instead of rethrown, and
 * the value returned on failure differs by method. The center table, the connector operation and
 * both deletes return null, while the connector list and the center operation return an empty
 * string. The XML-value and license lookups have no such handler.
 */
#region Using Directives
using System;
using System.Data;
using System.Data.SqlClient;

using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;

using DM2WebLib;
using DM2WebLib.Utils;

using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;

#endregion Using Directives

namespace DM2WebDB
{
    public class dmRecordManagement : dbBase
    {

        public enum Column
        {
            RecordId = 0,
            URL ,
            name,
            type,
            description,
            status,
            userName,
            password,
            domain,
            xmlValue
        }

        public enum IsValidRecordCenterLicense_Columns
        {
            retVal=0,
        }
        
        public dmRecordManagement() : base() { }

        /// <summary>
        /// Calls base() rather than this(), which has the same effect here because the
        /// parameterless constructor only calls base(); then copies every key of v.
        /// </summary>
        public dmRecordManagement(dbBase v):base()
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// Sets isTableOutput on the caller's own request object before encoding, so the caller
        /// sees the flag changed afterwards. A null request is replaced by a fixed XML element with
        /// isTableOutput set to 1, so the table form is always requested.
        /// </summary>
        public DataTable GetRegisteredRecordCenters(GetRecordCentersReq recordCenterReq, int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("dmRecordManagement::GetRegisteredRecordCenters", 3, "Request received.. ");
            DataTable centers = null;
            try
            {
                string recordCenterReqXml = String.Empty;
                if (recordCenterReq != null)
                {
                    recordCenterReq.isTableOutput = true;
                    recordCenterReqXml = XMLHelper.encode(recordCenterReq);
                }
                else
                {
                    recordCenterReqXml = "<DM2ContentIndexing_GetRecordCentersReq isTableOutput=\"1\" />";
                }
                centers = new csRecordManagement(this).GetRegisteredRecordCenters(userId, recordCenterReqXml);
            }
            catch(Exception e)
            {
                logger.logException("dmRecordManagement::GetRegisteredRecordCenters", e);
                centers = null;
            }
            logger.DebugLvl("dmRecordManagement::GetRegisteredRecordCenters", 3, "Response Sent.. ");

            return centers;
        }


        public string GetRegisteredRecordConnectors(RecordConnectorListReq ermConnectorListRequestMessage, Int32 userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("dmRecordManagement::GetRegisteredRecordConnectors", 3, "Request received.. ");
            string GetRegisteredrecordConnectors = string.Empty;
            try
            {
                string recordConnectorsReqXml = string.Empty;
                // There is no null-request fallback here as in GetRegisteredRecordCenters; any
                // exception from encoding or from the call yields an empty string.
                recordConnectorsReqXml = XMLHelper.encode(ermConnectorListRequestMessage);                
                GetRegisteredrecordConnectors = new csRecordManagement(this).getRegisteredRecordConnectors(userId, recordConnectorsReqXml);
            }
            catch (Exception e)
            {
                logger.logException("dmRecordManagement::GetRegisteredRecordConnectors", e);
                GetRegisteredrecordConnectors = string.Empty;
            }
            logger.DebugLvl("dmRecordManagement::GetRegisteredRecordConnectors", 3, "Response Sent.. ");

            return GetRegisteredrecordConnectors;
        }


        /// <summary>
        /// The encrypted password travels as a separate argument next to the encoded operation XML;
        /// on any exception the result is an empty string.
        /// </summary>
        public string performRecordCenterOperation(RecordCenterOperation recordCenterOperation, string encryptedPassword, int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("dmRecordManagement::performRecordCenterOperation", 3, "Request received.. ");
            string result = string.Empty;
            try
            {
                result = new csRecordManagement(this).performRecordCenterOperation(userId, XMLHelper.encode(recordCenterOperation), encryptedPassword);
            }
            catch (Exception e)
            {
                logger.logException("dmRecordManagement::performRecordCenterOperation", e);
                result = string.Empty;
            }
            logger.DebugLvl("dmRecordManagement::performRecordCenterOperation", 3, "Response Sent.. ");
            return result;
        }


        /// <summary>
        /// Starts as null and is null again on failure, so callers must handle null rather than an
        /// empty string.
        /// </summary>
        public string performRecordConnectorOperation(RecordConnectorOperation recordConnectorOperation, int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("dmRecordManagement::performRecordConnectorOperation", 3, "Request received.. ");
            string result = null;
            try
            {
                result = new csRecordManagement(this).performRecordConnectorOperation(userId, XMLHelper.encode(recordConnectorOperation));
            }
            catch (Exception e)
            {
                logger.logException("dmRecordManagement::performRecordConnectorOperation", e);
                result = null;
            }
            logger.DebugLvl("dmRecordManagement::performRecordConnectorOperation", 3, "Response Sent.. ");
            return result;
        }

        /// <summary>
        /// Starts as an empty string but is set to null on an exception, so callers see null only
        /// on failure and otherwise the value from csRecordManagement.
        /// </summary>
        public string RecordConnectorDeleteOperation(RecordConnectorDeleteReq deleteReq, int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("dmRecordManagement::RecordConnectorDeleteOperation", 3, "Request received.. ");
            string result = string.Empty;
            try
            {
                result = new csRecordManagement(this).RecordConnectorDeleteOperation(userId, XMLHelper.encode(deleteReq));
            }
            catch (Exception e)
            {
                logger.logException("dmRecordManagement::RecordConnectorDeleteOperation", e);
                result = null;
            }
            logger.DebugLvl("dmRecordManagement::RecordConnectorDeleteOperation", 3, "Response Sent.. ");
            return result;
        }

        /// <summary>
        /// Internal, unlike the other operations, but built the same way as
        /// RecordConnectorDeleteOperation, returning null when an exception is caught.
        /// </summary>
        internal string RecordCenterDeleteOperation(RecordCenterDeleteReq deleteReq, int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("dmRecordManagement::RecordCenterDeleteOperation", 3, "Request received.. ");
            string result = string.Empty;
            try
            {
                result = new csRecordManagement(this).RecordCenterDeleteOperation(userId, XMLHelper.encode(deleteReq));
            }
            catch (Exception e)
            {
                logger.logException("dmRecordManagement::RecordCenterDeleteOperation", e);
                result = null;
            }
            logger.DebugLvl("dmRecordManagement::RecordCenterDeleteOperation", 3, "Response Sent.. ");
            return result;
        }

        /// <summary>
        /// Returns the first column of the first row as a string, or an empty string when no row
        /// comes back; a DBNull value also converts to an empty string. Exceptions are not caught
        /// here.
        /// </summary>
        public string GetRecordCenterXmlValue(int recordCenterId)
        {
            DataTable recordCenterDataTable = new csRecordManagement(this).GetRecordCenterXmlValue(recordCenterId);
            string recordCenterXmlValue = string.Empty ;
            if (recordCenterDataTable != null && recordCenterDataTable.Rows.Count > 0)
            {
                recordCenterXmlValue = Convert.ToString(recordCenterDataTable.Rows[0][0]);
            }
            return recordCenterXmlValue;
        }

        /// <summary>
        /// This function returns a boolean that tells whether the product (Engine)
        /// has a valid record center license installed.
        /// </summary>
        /// <returns></returns>
        public bool IsValidRecordCenterLicense()
        {
            // Exceptions from the license check reach the caller.
            return new csRecordManagement(this).IsValidRecordCenterLicense();
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Data access for record centers and record connectors: lists them, creates, updates and
    /// deletes them from request XML, reads a record center's stored XML and checks the record
    /// center licence. Failures are logged and the method returns the failure value its caller
    /// in dmRecordManagement checks (null, an empty string or false) instead of rethrowing.
    /// </summary>
    sealed class csRecordManagement : csBase
    {
        /// <summary>
        /// Copies only the columns named in dmRecordManagement.Column, and only those that hold a
        /// non-null value in the source.
        /// </summary>
        internal csRecordManagement(dbBase v)
        {
            foreach (string i in System.Enum.GetNames(typeof(dmRecordManagement.Column)))
            {
                if (v[i] != null) this[i] = v[i];
            }
        }

        /// <summary>
        /// Returns the record centers the user can see as a table (the request asks for table
        /// output). Null when the procedure name cannot be resolved or the call fails.
        /// </summary>
        internal DataTable GetRegisteredRecordCenters(int userId, string recordCenterReqXml)
        {
            return executeXmlTextOnSP("csRecordManagement::GetRegisteredRecordCenters", "DM2GetRecordCenterList",
                dmConstants.CV_SP_REVISION_DM2GetRecordCenterList, userId, recordCenterReqXml, null);
        }

        /// <summary>
        /// Returns the XML list of record connectors; an empty string on failure.
        /// </summary>
        internal string getRegisteredRecordConnectors(int userId, string recordConnectorsReqXml)
        {
            DataTable result = executeXmlTextOnSP("csRecordManagement::getRegisteredRecordConnectors", "DM2GetRecordConnectorList",
                dmConstants.CV_SP_REVISION_DM2GetRecordConnectorList, userId, recordConnectorsReqXml, null);
            return readXmlResult(result, string.Empty);
        }

        /// <summary>
        /// Creates or updates a record center. The encrypted password travels as its own
        /// parameter, not inside the request XML. Returns the response XML, or an empty string on
        /// failure.
        /// </summary>
        internal string performRecordCenterOperation(int userId, string recordCenterOperationXml, string encryptedPassword)
        {
            SqlParameter passwordParam = new SqlParameter("@i_password", SqlDbType.NVarChar, -1);
            passwordParam.Value = (object)encryptedPassword ?? DBNull.Value;
            DataTable result = executeXmlTextOnSP("csRecordManagement::performRecordCenterOperation", "DM2PerformRecordCenterCreate",
                dmConstants.CV_SP_REVISION_DM2PerformRecordCenterCreate, userId, recordCenterOperationXml, passwordParam);
            return readXmlResult(result, string.Empty);
        }

        /// <summary>
        /// Creates or updates a record connector. Returns the response XML, or null on failure.
        /// </summary>
        internal string performRecordConnectorOperation(int userId, string recordConnectorOperationXml)
        {
            DataTable result = executeXmlTextOnSP("csRecordManagement::performRecordConnectorOperation", "DM2PerformRecordConnectorCreate",
                dmConstants.CV_SP_REVISION_DM2PerformRecordConnectorCreate, userId, recordConnectorOperationXml, null);
            return readXmlResult(result, null);
        }

        /// <summary>
        /// Deletes the record connectors named in the request. Returns the response XML, or null
        /// on failure.
        /// </summary>
        internal string RecordConnectorDeleteOperation(int userId, string deleteReqXml)
        {
            DataTable result = executeXmlTextOnSP("csRecordManagement::RecordConnectorDeleteOperation", "DM2PerformRecordConnectorDelete",
                dmConstants.CV_SP_REVISION_generic_revision, userId, deleteReqXml, null);
            return readXmlResult(result, null);
        }

        /// <summary>
        /// Deletes the record centers named in the request. Returns the response XML, or null on
        /// failure.
        /// </summary>
        internal string RecordCenterDeleteOperation(int userId, string deleteReqXml)
        {
            DataTable result = executeXmlTextOnSP("csRecordManagement::RecordCenterDeleteOperation", "DM2PerformRecordCenterDelete",
                dmConstants.CV_SP_REVISION_generic_revision, userId, deleteReqXml, null);
            return readXmlResult(result, null);
        }

        /// <summary>
        /// Returns the stored XML of one record center in the first column of the first row. An
        /// unknown id gives no rows; a failure gives null.
        /// </summary>
        internal DataTable GetRecordCenterXmlValue(int recordCenterId)
        {
            string funcName = "csRecordManagement::GetRecordCenterXmlValue";
            string spName = "";
            if (!GetSPToExecute("DM2GetRecordCenterXmlValue", dmConstants.CV_SP_REVISION_generic_revision, ref spName))
            {
                return null;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_recordCenterId", recordCenterId);
                return doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logFailure(funcName, spName, e);
            }
            return null;
        }

        /// <summary>
        /// This function returns a boolean that tells whether the product (Engine) has a valid
        /// record center license installed. Any failure to ask the database reports no licence.
        /// </summary>
        internal bool IsValidRecordCenterLicense()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            bool IsValid = false;
            int result = 0;
            DataTable dtValidateLicense = null;
            string spName = "";
            if (!GetSPToExecute("IsValidRecordCenterLicense", dmConstants.CV_SP_REVISION_IsValidRecordCenterLicense, ref spName))
            {
                return false;
            }
            try
            {
                // Only the resolved procedure name goes into the command text; it takes no values.
                dtValidateLicense = doSafeSelect("exec " + spName);
            }
            catch (Exception e)
            {
                logFailure("csRecordManagement::IsValidRecordCenterLicense", spName, e);
                return false;
            }
            if (dtValidateLicense != null && dtValidateLicense.Rows != null && dtValidateLicense.Rows.Count > 0)
            {
                // retVal is the first column; DBNull leaves result at 0, which is treated as invalid.
                object retVal = dtValidateLicense.Rows[0][(int)dmRecordManagement.IsValidRecordCenterLicense_Columns.retVal];
                if (!retVal.Equals(System.DBNull.Value))
                {
                    result = Convert.ToInt32(retVal);
                }
                IsValid = result != 0;
            }
            logger.DebugLvl("csRecordManagement::IsValidRecordCenterLicense", 3, "IsValidRecordCenterLicense check returned [{0}]", IsValid ? "yes" : "no");
            return IsValid;
        }

        /// <summary>
        /// Runs a record management procedure that takes the user id and the request XML as
        /// @i_userId and @i_xmlText, plus an optional extra parameter. Returns null when the
        /// procedure name cannot be resolved or the call fails.
        /// </summary>
        private DataTable executeXmlTextOnSP(string funcName, string procName, string revision, int userId, string xmlText, SqlParameter extraParam)
        {
            string spName = "";
            if (!GetSPToExecute(procName, revision, ref spName))
            {
                return null;
            }
            try
            {
                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", userId);
                cmd.Parameters.AddWithValue("@i_xmlText", (object)xmlText ?? DBNull.Value);
                if (extraParam != null)
                {
                    cmd.Parameters.Add(extraParam);
                }
                return doSelectCommand(cmd);
            }
            catch (Exception e)
            {
                logFailure(funcName, spName, e);
            }
            return null;
        }

        /// <summary>
        /// Joins the first column of every row: a FOR XML result longer than one row arrives split
        /// over several rows. A null table gives the failure value.
        /// </summary>
        private static string readXmlResult(DataTable result, string failureValue)
        {
            if (result == null)
            {
                return failureValue;
            }
            StringBuilder xml = new StringBuilder();
            if (result.Columns.Count > 0)
            {
                foreach (DataRow row in result.Rows)
                {
                    xml.Append(Convert.ToString(row[0]));
                }
            }
            return xml.ToString();
        }

        private static void logFailure(string funcName, string spName, Exception e)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.Error(funcName, "Failed to execute the command [" + spName + "].");
            logger.Error(funcName, "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
            logger.DebugLvl(funcName, 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
            if (null != e.InnerException)
            {
                logger.Error(funcName, "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
                logger.DebugLvl(funcName, 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
            }
        }
    }
}

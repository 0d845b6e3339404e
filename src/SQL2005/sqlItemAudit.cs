/*
 * Sends XML documents to two audit stored procedures. One records an audit event and returns an
 * id, and the other returns audit values as a table. The two handle errors differently: recording
 * swallows them and returns an empty id, while reading logs them and throws again.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib.Utils;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    internal class sqlItemAudit : sqlBase
    {
        public sqlItemAudit()
        {
        }

        /// <summary>
        /// Returns the first column of the first result row as a string, or an empty string when
        /// there are no rows or any exception occurs.
        /// </summary>
        internal string InsertItemEvent(string iXml)
        {
            var logger = LogUtil.getLogger();
            string spInsertItemEventParameterized = "sp_dm2_AuditOperation";
            string iaId = string.Empty;

            try
            {
                DataTable dt = new DataTable();
                // The name has no format placeholders, so String.Format returns it unchanged.
                SqlCommand sq = new SqlCommand(String.Format(spInsertItemEventParameterized))
                {
                    CommandType = CommandType.StoredProcedure
                };
                sq.Parameters.AddWithValue("@inputXML", iXml);
                dt = doSelectCommand(sq);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Convert.ToString turns a database null into an empty string, the same result
                    // as no rows.
                    iaId = Convert.ToString(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not thrown again; callers see only the empty id.
                logger.logException("sqlItemAudit::InsertItemEvent", ex);
            }
            return iaId;
        }


        /// <summary>
        /// Unlike InsertItemEvent, any failure is logged and thrown again to the caller.
        /// </summary>
        internal DataTable GetAuditValue(string iXml)
        {
            var logger = LogUtil.getLogger();
            DataTable tblItems = new DataTable();
            string SQL_SELECT = "sp_dm2_GetAuditValue";

            try
            {
                SqlCommand sq = new SqlCommand(String.Format(SQL_SELECT))
                {
                    CommandType = CommandType.StoredProcedure
                };
                sq.Parameters.AddWithValue("@inputXML", iXml);
                tblItems = doSelectCommand(sq);
            }
            catch (Exception ex)
            {
                tblItems = null;
                logger.logException("sqlItemAudit::GetAuditValue", ex);
                throw ex;
            }
            return tblItems;
        }
    }
}

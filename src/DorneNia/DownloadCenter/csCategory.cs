/*
 * Saves a download-center category through the DCSaveCategory stored procedure and reports the
 * outcome on the returned category rather than by throwing. Inputs go in as @i_ parameters, and
 * the first result row supplies the stored id, return code and message. Exceptions are logged and
 * become a general exception code, and a final check maps unknown positive codes to that same
 * code.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DM2WebDB;

namespace DM2WebDB.DorneNia.DownloadCenter
{
    class csCategory : csBase
    {
        enum Columns
        {
            CategoryId,
            Name,
            Description,
            Attribute
        }

        internal csCategory()
        { }
        /// <summary>
        /// Copies every key of the given object through the indexer.
        /// </summary>
        internal csCategory(dbBase v)
        {

            foreach (string s in v.dmKeys())
            {
                this[s] = v[s];
            }
        }
        public AppMsg.DCLookupEntity saveCategory(AppMsg.DCLookupEntity category)
        {
            DM2WebLib.EvDebugDM2Wrapper edWrapper = DM2WebLib.Utils.LogUtil.getLogger();
            try
            {
                if (category != null)
                {
                    // Creates the error holder first so later steps can set codes on it directly.
                    if (category.errorDetail == null)
                    {
                        category.errorDetail = new AppMsg.GenericResp();
                    }
                    SqlCommand comm = new SqlCommand("DCSaveCategory");
                    comm.CommandType = CommandType.StoredProcedure;

                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.CategoryId.ToString()), category.id);
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.Name.ToString()), category.name);
                    // A null description is sent as an empty string, while the other fields are
                    // passed as they are.
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.Description.ToString()), (category.description == null ? string.Empty : category.description));
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.Attribute.ToString()), category.attribute);

                    DataTable dtResp = null;
                    try
                    {
                        // A database failure here is recorded as NULL_RESPONSE, and dtResp stays
                        // null, so the result block below is skipped.
                        dtResp = doSelectCommand(comm);
                    }
                    catch
                    {
                        category.errorDetail.errorCode = (int)ErrorMessageFramework.ErrorCode.ErrorCodeConstants.GEN_OPERATION_CODE.NULL_RESPONSE;
                    }
                    if (dtResp != null && dtResp.Rows.Count > 0)
                    {
                        // Only the first row is read, and a missing or DBNull column yields 0 or
                        // an empty string.
                        category.id = (dtResp.Columns.Contains("ReturnId") && dtResp.Rows[0]["ReturnId"] != DBNull.Value ? Convert.ToInt32(dtResp.Rows[0]["ReturnId"]) : 0);
                        category.errorDetail.errorCode = (dtResp.Columns.Contains("ReturnCode") && dtResp.Rows[0]["ReturnCode"] != DBNull.Value ? Convert.ToInt32(dtResp.Rows[0]["ReturnCode"]) : 0);
                        category.errorDetail.errorMessage = (dtResp.Columns.Contains("ReturnMessage") && dtResp.Rows[0]["ReturnMessage"] != DBNull.Value ? Convert.ToString(dtResp.Rows[0]["ReturnMessage"]) : string.Empty);
                    }
                }
                else
                {
                    // A null input returns a new entity whose error holder has no code set.
                    category = new AppMsg.DCLookupEntity();
                    category.errorDetail = new AppMsg.GenericResp();
                }

            }
            catch (Exception expGen)
            {
                edWrapper.logException("csCategory.saveCategory", expGen);

                category.errorDetail.errorCode = (int)ErrorMessageFramework.ErrorCode.ErrorCodeConstants.GEN_OPERATION_CODE.GEN_EXCEPTION;
                category.errorDetail.errorMessage = expGen.ToString();
            }
            finally
            {
                // A positive code found in neither enum, such as an unlisted value from the
                // procedure, is replaced with GEN_EXCEPTION, while zero or negative codes pass
                // through unchanged.
                if (category != null && category.errorDetail != null && category.errorDetail.errorCode > 0 && !Enum.IsDefined(typeof(ErrorMessageFramework.ErrorCode.ErrorCodeConstants.CATEGORY_OPERATION_CODE), category.errorDetail.errorCode) && !Enum.IsDefined(typeof(ErrorMessageFramework.ErrorCode.ErrorCodeConstants.GEN_OPERATION_CODE), category.errorDetail.errorCode))
                {
                    category.errorDetail.errorCode = (int)ErrorMessageFramework.ErrorCode.ErrorCodeConstants.GEN_OPERATION_CODE.GEN_EXCEPTION;
                }
            }
            return category;
        }
    }
}

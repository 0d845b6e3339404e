/*
 * Saves a download-center sub-category through the DCSaveSubCategory stored procedure and writes
 * the outcome back onto the object it was given. Its fields become @i_-prefixed parameters named
 * after the Columns enum, and the first result row supplies the id, return code and message.
 * Exceptions are caught and recorded as error codes on the object, and any positive code outside
 * the sub-category and general operation code enums becomes 10062.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DM2WebDB.DorneNia;
using DM2WebLib.Utils;
using AppMsg;
using ErrorMessageFramework.ErrorCode;

namespace DM2WebDB.DorneNia.DownloadCenter
{
    internal class csSubCategory : csBase
    {
        internal csSubCategory()
            : base()
        {
        }

        private enum Columns
        {
            SubCategoryId,
            CategoryId,
            Name,
            Description,
            Attribute
        }

        /// <summary>
        /// A null argument skips all work and returns null.
        /// </summary>
        internal DCSubCategory saveSubCategory(DCSubCategory subCategory)
        {
            DataTable dt = null;

            try
            {
                if (subCategory != null)
                {
                    if (subCategory.errorDetail == null)
                    {
                        subCategory.errorDetail = new GenericResp();
                    }

                    SqlCommand comm = new SqlCommand("DCSaveSubCategory");
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.SubCategoryId.ToString()), subCategory.id);
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.CategoryId.ToString()), subCategory.categoryId);
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.Name.ToString()), subCategory.name);
                    // A null description is sent as an empty string, while the other fields are
                    // passed as they are.
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.Description.ToString()), (subCategory.description ?? String.Empty));
                    comm.Parameters.AddWithValue(string.Format("@i_{0}", Columns.Attribute.ToString()), subCategory.attribute);

                    try
                    {
                        dt = doSelectCommand(comm);
                    }
                    catch
                    {
                        // A failed query leaves dt null, so this code stays and reading the result
                        // is skipped.
                        subCategory.errorDetail.errorCode = 10063;
                    }

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // A missing or null column falls back to id 0, code 0 or an empty message.
                        subCategory.id = dt.Columns.Contains("ReturnId") && dt.Rows[0]["ReturnId"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["ReturnId"]) : 0;
                        subCategory.errorDetail.errorCode = dt.Columns.Contains("ReturnCode") && dt.Rows[0]["ReturnCode"] != DBNull.Value ? Convert.ToInt32(dt.Rows[0]["ReturnCode"]) : 0;
                        subCategory.errorDetail.errorMessage = dt.Columns.Contains("ReturnMessage") && dt.Rows[0]["ReturnMessage"] != DBNull.Value ? Convert.ToString(dt.Rows[0]["ReturnMessage"]) : string.Empty;
                    }

                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("csSubCategory::saveSubCategory", ex);

                if (subCategory != null)
                {
                    // Replaces the holder, dropping any code set earlier, and keeps the full
                    // exception text.
                    subCategory.errorDetail = new GenericResp();
                    subCategory.errorDetail.errorMessage = ex.ToString();
                    subCategory.errorDetail.errorCode = 10062;
                }
            }
            finally
            {
                // For example, 10063 survives only if one of the two enums defines it, and a code
                // of zero is left unchanged.
                if (subCategory != null && subCategory.errorDetail != null && subCategory.errorDetail.errorCode > 0 && !Enum.IsDefined(typeof(ErrorCodeConstants.SUB_CATEGORY_OPERATION_CODE), subCategory.errorDetail.errorCode) && !Enum.IsDefined(typeof(ErrorCodeConstants.GEN_OPERATION_CODE), subCategory.errorDetail.errorCode))
                {
                    subCategory.errorDetail.errorCode = 10062;
                }
            }

            return subCategory;
        }
    }
}

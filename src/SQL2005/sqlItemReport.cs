/*
 * Writes item report records through two stored procedures. The dbBase constructor copies report
 * column values into this instance. Insert sends them as parameters and reads the new id back into
 * the instance, and Update sets status, error code and reason for a job. Both methods log failures
 * through the shared error logger and return false instead of throwing.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib;
    using DM2WebLib.Utils;
    using System;
    using System.Data.SqlClient;

    internal sealed class sqlItemReport : sqlBase
    {
        internal sqlItemReport()
        {
        }

        /// <summary>
        /// Only non-null source values are copied, so columns that are null in the source keep this
        /// instance's value.
        /// </summary>
        internal sqlItemReport(dbBase v)
        {
            foreach (string str in Enum.GetNames(typeof(dmItemReport.Columns)))
            {
                if (v[str] != null)
                {
                    this[str] = v[str];
                }
            }
        }

        /// <summary>
        /// True only means the procedure ran without throwing; rows affected are not checked.
        /// </summary>
        internal bool Update(int jobId, int status, int errCode, string reason)
        {
            var logger = LogUtil.getLogger();
            bool bRtn = false;
            // A null reason is sent as an empty string.
            reason = reason ?? String.Empty;

            try
            {
                SqlCommand sq = new SqlCommand("sp_dm2_UpdateItemReport")
                {
                    CommandType = System.Data.CommandType.StoredProcedure
                };
                sq.Parameters.AddWithValue("@i_" + dmItemReport.Columns.jobId, jobId);
                sq.Parameters.AddWithValue("@i_" + dmItemReport.Columns.status, status);
                sq.Parameters.AddWithValue("@i_" + dmItemReport.Columns.errCode, errCode);
                sq.Parameters.AddWithValue("@i_" + dmItemReport.Columns.reason, reason);
                sqlBase.doCommand(sq, null);
                bRtn = true;
            }
            catch (Exception ex)
            {
                LogCommandError("sp_dm2_UpdateItemReport", ex, logger, "sqlItemReport::Update");
                bRtn = false;
            }
            return bRtn;
        }

        internal bool Insert()
        {
            var logger = LogUtil.getLogger();
            bool bRtn = false;
            try
            {
                SqlCommand sq = new SqlCommand("sp_dm2_AddItemReport")
                {
                    CommandType = System.Data.CommandType.StoredProcedure
                };
                // Every non-null column except Id becomes an input parameter named after its enum
                // member, for example "@i_status"; null columns are left out, so the procedure
                // needs defaults for them.
                foreach (string str2 in Enum.GetNames(typeof(dmItemReport.Columns)))
                {
                    if (this[str2] != null && str2 != dmItemReport.Columns.Id.ToString())
                    {
                        sq.Parameters.AddWithValue("@i_" + str2, this[str2]);
                    }
                }
                // Id goes in both directions: its current value is sent and the procedure's value
                // is read back after the call.
                SqlParameter sqlParam = new SqlParameter("@i_" + dmItemReport.Columns.Id.ToString(), this[dmItemReport.Columns.Id.ToString()])
                {
                    Direction = System.Data.ParameterDirection.InputOutput
                };
                sq.Parameters.Add(sqlParam);
                sqlBase.doCommand(sq, null);
                // The returned id is stored even when it is not positive.
                this[dmItemReport.Columns.Id.ToString()] = sqlParam.Value;
                // Success means a positive id; a database null makes Convert.ToInt32 throw, which
                // the catch turns into false.
                bRtn = Convert.ToInt32(sqlParam.Value) > 0;
            }
            catch (Exception ex)
            {
                LogCommandError("sp_dm2_AddItemReport", ex, logger, "sqlItemReport::Insert");
                bRtn = false;
            }
            return bRtn;
        }
    }
}

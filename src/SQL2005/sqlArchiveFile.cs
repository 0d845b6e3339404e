/*
 * Writes archive file rows marked invalid into the DM2 database in a single call, sending the
 * whole DataTable to a stored procedure as a table-valued parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;


namespace DM2WebDB.SQL2005
{
    internal class sqlArchiveFile : sqlBase
    {
        internal sqlArchiveFile() : base(){

        }

        /// <summary>
        /// Add punned archive files(INVALID source file) into DM DB.
        /// </summary>
        internal bool AddInvalidArchiveFilesToDM2DB(DataTable tblItems)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            bool isSuccess = false;
            try
            {
                // A null or empty table counts as success without touching the database, so an
                // empty batch is accepted. Otherwise the result is whatever doCommand returns, and
                // an exception leaves it false.
                if (tblItems != null && tblItems.Rows.Count > 0)
                {
                    SqlCommand sqlCommand = new SqlCommand("sp_dm2_AddPunedArchFile");
                    SqlParameter tableParam = sqlCommand.Parameters.AddWithValue("@tblInvalidArchFiles", tblItems);
                    // With Structured and TypeName dbo.ArchFileType, SQL Server receives the table
                    // as that user-defined table type, so the columns of tblItems have to line up
                    // with it.
                    tableParam.SqlDbType = SqlDbType.Structured;
                    tableParam.TypeName = "dbo.ArchFileType";
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    isSuccess = doCommand(sqlCommand);
                }
                else
                {
                    isSuccess = true;
                }
                
            }
            catch (Exception ex)
            {
                logger.logException("sqlArchiveFile::AddInvalidArchiveFilesToDM2DB()", ex);
            }

            return isSuccess;
        }
    }
}

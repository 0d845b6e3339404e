/*
 * Adds, reads and removes a user's favorites through three stored procedures. Add and remove send
 * a whole DataTable as one table-valued parameter of the database type DMFavoritesType, so the
 * table's columns must match that type's layout. Reading takes a user and client id and returns
 * the procedure's rows. Each method logs any failure and throws it again to the caller.
 */
namespace DM2WebDB.SQL2005
{
    using DM2WebLib;
    using DM2WebLib.Utils;
    using System;
    using System.Data;
    using System.Data.SqlClient;

    internal class sqlDMFavorites : sqlBase
    {
        internal sqlDMFavorites()
        {
        }

        /// <summary>
        /// Returns false without touching the database when the table is null or has no rows;
        /// otherwise returns the shared command helper's result.
        /// </summary>
        internal bool AddFavorites(DataTable tblItems)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            bool flag = false;
            try
            {
                if ((tblItems != null) && (tblItems.Rows.Count > 0))
                {
                    SqlCommand command = new SqlCommand("sp_dm2_AddFavorites")
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    SqlParameter parameter = command.Parameters.AddWithValue("@FavoriteList", tblItems);
                    // Structured plus a TypeName are both needed for the DataTable to go over as a
                    // table-valued parameter rather than a scalar.
                    parameter.SqlDbType = SqlDbType.Structured;
                    parameter.TypeName = "DMFavoritesType";
                    flag = sqlBase.doCommand(command);
                }
            }
            catch (Exception exception)
            {
                logger.logException("sqlDMFavorites::AddFavorites()", exception);
                throw exception;
            }
            return flag;
        }

        internal DataTable GetFavorites(int userId, int clientId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            DataTable tblItems = null;
            try
            {
                // The ids are only logged at debug level 5; they reach the procedure unchanged.
                logger.DebugLvl("sqlDMFavorites::GetFavorites", 5, "Received Parameters: userID : [{0}], clientId : [{1}]", new object[] { userId, clientId });
                SqlCommand command = new SqlCommand("sp_dm2_GetFavorites")
                {
                    CommandType = CommandType.StoredProcedure
                };
                command.Parameters.AddWithValue("@userId", userId);
                command.Parameters.AddWithValue("@clientId", clientId);
                // The table comes straight from the select helper.
                tblItems = sqlBase.doSelectCommand(command);
            }
            catch (Exception exception)
            {
                logger.logException("sqlDMFavorites::GetFavorites", exception);
                throw exception;
            }
            return tblItems;
        }

        /// <summary>
        /// Mirrors AddFavorites with the same table type: a null or empty table returns false and
        /// no procedure runs.
        /// </summary>
        internal bool RemoveFavorites(DataTable tblItems)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            bool flag = false;
            try
            {
                if ((tblItems != null) && (tblItems.Rows.Count > 0))
                {
                    SqlCommand command = new SqlCommand("sp_dm2_RemoveFavorites")
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    SqlParameter parameter = command.Parameters.AddWithValue("@FavoriteList", tblItems);
                    parameter.SqlDbType = SqlDbType.Structured;
                    parameter.TypeName = "DMFavoritesType";
                    flag = sqlBase.doCommand(command);
                }
            }
            catch (Exception exception)
            {
                logger.logException("sqlDMFavorites::RemoveFavorites()", exception);
                throw exception;
            }
            return flag;
        }
    }
}

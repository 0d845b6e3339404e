/*
 * Wraps the setting stored procedures and two fixed queries for SQL Server. A setting can be added
 * from the columns copied onto this object (Insert with a connection) or from an explicit name and
 * value. It is removed by its SettingName column alone and read back by name. The bool methods
 * catch every exception, log it and return false, while the DataTable methods leave error handling
 * to the sqlBase helpers. isUpgrade and GetCurrentRelease run fixed SQL text and read
 * database-side values without touching this object's columns.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    sealed class sqlSetting : sqlBase
    {
        internal sqlSetting()
            : base()
        {
        }

        /// <summary>
        /// Copies only the dmSetting.Columns columns that are non-null in v; other values in v are
        /// ignored.
        /// </summary>
        internal sqlSetting(dbBase v)
            : base()
        {
            foreach (string ss in Enum.GetNames(typeof(dmSetting.Columns)))
            {
                if (v[ss] != null)
                    this[ss] = v[ss];
            }
        }

        internal bool Insert(DbConnection conn)
        {
            var logger = LogUtil.getLogger();
            try
            {
                // prepare commands
                SqlCommand cmd = new SqlCommand("sp_dm2_AddSetting");
                cmd.CommandType = CommandType.StoredProcedure;

                // Column names become parameter names, so the SettingName column is sent as
                // @i_SettingName, the same name the two-argument overload uses explicitly. Null
                // columns are omitted from the call.
                foreach (string dbColumn in Enum.GetNames(typeof(dmSetting.Columns)))
                {
                    if (this[dbColumn] != null)
                        cmd.Parameters.AddWithValue("@i_" + dbColumn, this[dbColumn]);
                }

                // True is returned whenever doCommand, given the caller's connection, completes
                // without throwing.
                doCommand(cmd, conn);
            }
            catch (Exception e)
            {
                logger.Error("sqlSetting::Insert", "Failed to execute the command [sp_dm2_AddSetting].");
                logger.Error(
                    "sqlSetting::Insert",
                    "Exception [{0}]. Error message ...\n\t{1}",
                    e.GetType(),
                    e.Message
                );
                logger.DebugLvl(
                    "sqlSetting::Insert",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlSetting::Insert",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlSetting::Insert",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }

                // Exceptions are logged with message, stack trace at debug level 3 and one inner
                // exception, then turned into false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs no column setup on this object and takes no connection, so doCommand is called
        /// with the command alone. Failures are logged and reported exactly as in the other Insert.
        /// </summary>
        internal bool Insert(string settingName, string settingValue)
        {
            var logger = LogUtil.getLogger();
            try
            {
                // prepare commands
                SqlCommand cmd = new SqlCommand("sp_dm2_AddSetting");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@i_SettingName", settingName);
                cmd.Parameters.AddWithValue("@i_SettingValue", settingValue);

                doCommand(cmd);
            }
            catch (Exception e)
            {
                logger.Error("sqlSetting::Insert", "Failed to execute the command [sp_dm2_AddSetting].");
                logger.Error(
                    "sqlSetting::Insert",
                    "Exception [{0}]. Error message ...\n\t{1}",
                    e.GetType(),
                    e.Message
                );
                logger.DebugLvl(
                    "sqlSetting::Insert",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlSetting::Insert",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlSetting::Insert",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }

                return false;
            }

            return true;
        }

        internal bool Delete(DbConnection conn)
        {
            var logger = LogUtil.getLogger();
            try
            {
                // prepare commands
                SqlCommand cmd = new SqlCommand("sp_dm2_PruneSetting");
                cmd.CommandType = CommandType.StoredProcedure;
                // Only SettingName is sent, so Delete works on an object where just that column
                // has been set. Its enum name builds the parameter @i_SettingName from this
                // object's value.
                cmd.Parameters.AddWithValue("@i_" + dmSetting.Columns.SettingName.ToString(), this[dmSetting.Columns.SettingName.ToString()]);

                doCommand(cmd, conn);
            }
            catch (Exception e)
            {
                logger.Error("sqlSetting::Delete", "Failed to execute the command [sp_dm2_PruneSetting].");
                logger.Error(
                    "sqlSetting::Delete",
                    "Exception [{0}]. Error message ...\n\t{1}",
                    e.GetType(),
                    e.Message
                );
                logger.DebugLvl(
                    "sqlSetting::Delete",
                    3,
                    "Exception [{0}] stack trace \n{1}",
                    e.GetType(),
                    e.StackTrace
                );

                if (e.InnerException != null)
                {
                    logger.Error(
                        "sqlSetting::Delete",
                        "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(),
                        e.InnerException.Message
                    );
                    logger.DebugLvl(
                        "sqlSetting::Delete",
                        3,
                        "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(),
                        e.InnerException.StackTrace
                    );
                }

                // Any failure, whether building or running the command, is logged and returned as
                // false.
                return false;
            }

            return true;
        }

        internal DataTable Select(string settingName)
        {
            var logger = LogUtil.getLogger();
            // A null name becomes the empty string so the procedure always receives a string
            // value. What comes back for "" is decided by sp_dm2_GetSetting.
            if (settingName == null)
                settingName = "";

            logger.DebugLvl("sqlSetting::Select", 5, "Received Parameters: settingName[{0}]", settingName);

            // The using block disposes the command once doSelectCommand has returned its table.
            using (SqlCommand cmd = new SqlCommand("sp_dm2_GetSetting"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_SettingName", settingName);

                return doSelectCommand(cmd);
            }
        }

        internal bool isUpgrade()
        {
            // Runs the database function isUpgrade and reads its single scalar from the first
            // column of the first row.
            DataTable dt = doSafeSelect($"SELECT dbo.isUpgrade() AS IsUpgrade");
            if (dt != null && dt.Rows.Count > 0)
            {
                object dbObj = dt.Rows[0][0];
                // A value of 1 or higher gives true. Zero, a negative value, DBNull, a null table
                // or zero rows all fall through to false, so for example 2 gives true and 0 gives
                // false.
                if (dbObj != null && dbObj != null && dbObj != System.DBNull.Value)
                    return (Convert.ToInt32(dbObj) > 0);
            }
            return false;
        }

        internal DataTable GetCurrentRelease()
        {
            // TOP 1 with ORDER BY id desc returns at most one row, the one with the highest id,
            // with the columns release and id in that order.
            return doSafeSelect("SELECT TOP 1 release, id FROM simAllGalaxyRel ORDER BY id desc");
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.SQL2005
{
    /// <summary>
    /// Builds a SQL Server connection string from one row of sp_dm2_GetConnectionConfig. The row's
    /// columns are kept as this object's keys; the determine methods read them and set the
    /// protected fields of dmConnectionBuilder, so getDBName and getIdentifier are set once
    /// determineConnectionString has run.
    /// </summary>
    internal class sqlConnectionBuilder : dmConnectionBuilder
    {
        public enum Columns
        {
            Identifier = 0,
            ServerName,
            DBName,
            UserId,
            Password
        }

        /// <summary>
        /// Copies every column of the configuration row, DBNull read as null.
        /// </summary>
        internal sqlConnectionBuilder(DataRow dr)
        {
            foreach (DataColumn col in dr.Table.Columns)
            {
                this[col.ColumnName] = dr[col] == DBNull.Value ? null : dr[col];
            }
        }

        public override string determineIdentifier()
        {
            identifier = Convert.ToString(this[Columns.Identifier.ToString()]);
            return identifier;
        }

        public override string determineServerName()
        {
            serverName = Convert.ToString(this[Columns.ServerName.ToString()]);
            return serverName;
        }

        public override string determineDBName()
        {
            dbName = Convert.ToString(this[Columns.DBName.ToString()]);
            return dbName;
        }

        /// <summary>
        /// Returns the credential part of the connection string: SQL login with the stored
        /// password decrypted, or integrated security when the row names no user.
        /// </summary>
        public override string determineUserIdPwd()
        {
            userId = Convert.ToString(this[Columns.UserId.ToString()]);
            string storedPassword = Convert.ToString(this[Columns.Password.ToString()]);
            password = string.IsNullOrEmpty(storedPassword) ? string.Empty : dmConf.GetDecryptedPassword(storedPassword);

            SqlConnectionStringBuilder credentials = new SqlConnectionStringBuilder();
            if (string.IsNullOrEmpty(userId))
            {
                credentials.IntegratedSecurity = true;
            }
            else
            {
                credentials.UserID = userId;
                credentials.Password = password;
            }
            return credentials.ConnectionString;
        }

        public override string determineConnectionString()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(determineUserIdPwd());
            builder.DataSource = determineServerName();
            builder.InitialCatalog = determineDBName();
            determineIdentifier();

            logger.DebugLvl("sqlConnectionBuilder::determineConnectionString", 5, "Built connection for DB [{0}], identifier [{1}], server [{2}], user [{3}]", dbName, identifier, serverName, string.IsNullOrEmpty(userId) ? "(integrated)" : userId);
            return builder.ConnectionString;
        }
    }
}

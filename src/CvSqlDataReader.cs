/*
 * Holds a SQL data reader together with the connection it reads from, so that disposing this one
 * object closes both.
 */
using DM2WebLib.Utils;
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace DM2WebDB
{
    public class CvSqlDataReader: IDisposable
    {
        private SqlDataReader reader;

        public SqlDataReader Reader {
            get { return reader; }
            set { reader = value; }
        }
        private SqlConnection sqlConnection;
        public SqlConnection SqlConnection {
            get { return sqlConnection; }
            set { sqlConnection = value; }
        }
      
        /// <summary>
        /// Closes the reader before the connection and skips either one left null, so a holder that
        /// was only partly filled can still be disposed.
        /// </summary>
        public void Dispose()
        {
            var log = LogUtil.getLogger();
            if (reader != null)
            {
                reader.Close();
                log.Error("CvSqlDataReader::Dispose", "SqlReader is closed.");
            }

            if (sqlConnection != null)
            {
                sqlConnection.Close();
                log.Error("CvSqlDataReader::Dispose", "Sql connection  closed.");
            }
        }
    }
}

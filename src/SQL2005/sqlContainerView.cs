/*
 * Stores and reads container views and their filter criteria in SQL Server. Each method builds a
 * SqlCommand and passes it to the base class's doSelectCommand or doCommand, fetching a logger per
 * call. Reads go through a stored procedure or a parameterized join. Saving replaces a view's
 * criteria: a delete statement and one batched INSERT text are handed to the sp_dm2_ExecuteSql
 * procedure together. Deletion removes a view's criteria rows and then its view row in one text
 * command.
 */
using DM2WebLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DM2WebDB.SQL2005
{
    internal class sqlContainerView : sqlBase
    {
        internal sqlContainerView()
            : base()
        {
        }
        /// <summary>
        /// Copies, from another record, each value whose key is a name in dmDownload.Columns and
        /// whose value is not null; keys with null values stay unset here.
        /// </summary>
        internal sqlContainerView(dbBase c)
        {
            foreach (string str in Enum.GetNames(typeof(dmDownload.Columns)))
            {
                if (c[str] != null)
                {
                    base[str] = c[str];
                }
            }
        }

        internal DataTable SelectContainerViews(string userGUID, bool tableOutput)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();

            // A null user GUID is sent to the procedure as an empty string, so the parameter
            // always carries a string.
            if (userGUID == null)
            {
                userGUID = "";
            }

            logger.DebugLvl("sqlContainerView::SelectContainerViews", 5, "Received Parameters: userGUID[{0}], tableOutput[{1}]", new Object[] { userGUID, tableOutput});

            SqlCommand sqlCommand = new SqlCommand("sp_dm2_GetContainerViews")
            {
                CommandType = CommandType.StoredProcedure
            };
            sqlCommand.Parameters.AddWithValue("@i_UserGUID", userGUID);
            sqlCommand.Parameters.AddWithValue("@i_TableOutput", tableOutput);

            return sqlContainerView.doSelectCommand(sqlCommand);
        }

        internal DataTable getContainerViewDetails(string containerViewId)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            DataTable tbl = null;
            try
            {
                logger.DebugLvl("sqlContainerView::getContainerViewDetails", 5, "Received containerViewId [{0}]", new Object[] { containerViewId });
                // The join condition keeps only criteria rows for the given id, each tagged with
                // the UserGUID of its view row.
                string containerViewQuery = "SELECT B.UserGUID, A.* " +
                                            "FROM DMFilterCriteria A " +
                                            "JOIN DMContainerView B " +
                                            "on  A.RequestId = B.RequestId and A.RequestId = @containerViewId";

                SqlCommand getContainerViewCommand = new SqlCommand(containerViewQuery)
                {
                    CommandType = CommandType.Text
                };
                getContainerViewCommand.Parameters.AddWithValue("@containerViewId", containerViewId);
                return doSelectCommand(getContainerViewCommand);
            }
            catch (Exception e)
            {
                // On any exception the error is logged and the method returns null instead of a
                // table.
                LogCommandError("getContainerViewDetails", e, logger, "sqlContainerView::getContainerViewDetails");
            }
            return tbl;
        }

        private static string EscapeSqlLiteral(object value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. it's
            // becomes it''s.
            return Convert.ToString(value).Replace("'", "''");
        }

        internal bool saveContainerViewDetails(List<DM2ContentIndexingMsg.ViewFilterCriteria> list)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            bool result = false;
            try
            {
                logger.DebugLvl("sqlContainerView::saveContainerViewDetails", 5, "Received records # [{0}]", new Object[] { list.Count });

                List<string> queries = new List<string>();
                string sql = String.Empty;

                // An empty list returns true without touching the database.
                if (list == null || list.Count == 0)
                {
                    return true;
                }

                // The delete targets only the first item's RequestId, so all items are expected to
                // share one request.
                string deleteSql = String.Format("DELETE FROM DMFilterCriteria WHERE RequestId = '{0}'", EscapeSqlLiteral(list[0].RequestId));
                queries.Add("INSERT INTO DMFilterCriteria(RequestId, CriteriaFieldId, IsRange, Seperator, FilterValues, GroupId, IntraFieldOperator)");
                for (int i = 0; i < list.Count; i++)
                {
                    var criteria = list[i];
                    // Text fields are quoted and escaped, IsRange goes through
                    // FormatBooleanForSQL, and GroupId and the operator enum (cast to Int32) are
                    // written unquoted as numbers.
                    sql = String.Format(@"SELECT '{0}', '{1}', {2}, '{3}', '{4}', {5}, {6}
                    ", EscapeSqlLiteral(criteria.RequestId), EscapeSqlLiteral(criteria.CriteriaFieldId), sqlBase.FormatBooleanForSQL(criteria.IsRange), EscapeSqlLiteral(criteria.Seperator), criteria.FilterValues.Replace("'", "''"), criteria.GroupId, (Int32)criteria.intraFieldOperator);
                    // UNION goes between rows only, so two items give INSERT ... SELECT row1 UNION
                    // SELECT row2 with no trailing UNION; UNION merges identical rows, so
                    // duplicate items insert once.
                    if (i + 1 < list.Count)
                    {
                        sql += @"UNION
                        ";
                    }
                    logger.DebugLvl("sqlContainerView::saveContainerViewDetails", 5, "SQL built successfully: [{0}]", new Object[] { sql });
                    queries.Add(sql);
                }

                // The column-list INSERT line and every SELECT piece are joined with spaces into
                // one statement.
                sql = string.Join(" ", queries.ToArray());
                logger.DebugLvl("sqlContainerView::saveContainerViewDetails", 5, "Batch SQL built successfully: [{0}]", new Object[] { sql });

                SqlCommand sqlCommand = new SqlCommand()
                {
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "sp_dm2_ExecuteSql"
                };

                // The procedure gets the batch text, the item count as expected row count, 0 for
                // roll back on error, and the delete as pre-SQL.
                sqlCommand.Parameters.AddWithValue("@i_Sql", sql);
                sqlCommand.Parameters.AddWithValue("@i_ExpectedRowCount", list.Count);
                sqlCommand.Parameters.AddWithValue("@i_RollBackOnError", 0);
                sqlCommand.Parameters.AddWithValue("@i_PreSql", deleteSql);

                doCommand(sqlCommand);
                result = true;
            }
            catch (Exception commandError)
            {
                // Any failure is logged and the method returns false; true is returned only after
                // doCommand finishes without throwing.
                LogCommandError("sp_dm2_ExecuteSql", commandError, logger, "sqlContainerView::saveContainerViewDetails");
            }
            return result;
        }

        internal bool deleteContainerView(string viewId)
        {
            EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();
            bool result = false;
            try
            {
                logger.DebugLvl("sqlContainerView::deleteContainerView", 5, "Received input containerViewId:[{0}]", new Object[] { viewId });

                // Criteria rows for the view are deleted before the view row, with one parameter
                // shared by both statements.
                string sqlCommand = @"DELETE FROM DMFilterCriteria WHERE RequestId = @viewId; " +
                                     "DELETE FROM DMContainerView WHERE RequestId = @viewId";
                SqlCommand deleteSqlCommand = new SqlCommand(sqlCommand)
                {
                    CommandType = CommandType.Text
                };

                deleteSqlCommand.Parameters.AddWithValue("@viewId", viewId);

                doSelectCommand(deleteSqlCommand);
                result = true;
            }
            catch (Exception SQLCommandError)
            {
                // On an exception the error is logged and the method returns false.
                LogCommandError("sp_dm2_ExecuteSql", SQLCommandError, logger, "sqlContainerView::deleteContainerView");
            }
            return result;
        }

    }
}

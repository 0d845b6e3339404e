/*
 * Loads full template rows for a set of template IDs. It builds an IN list of numbered parameters,
 * one per ID, and runs the query through the base select helper; any exception is logged and the
 * method returns null.
 */
using System;

using DM2WebLib.Utils;

using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace DM2WebDB.DorneNia.sea
{
    /// <summary>
    /// Handling of source types 
    /// </summary>
    internal class csSETemplateHandler : csBase
    {
        //This will be used for internal purpose only.
        internal DataTable GetTemplatesWithIds(HashSet<int> templateIds)
        {
            try
            {
                string selectTemplateDetailById = "SELECT * FROM SETemplate AS S WITH (NOLOCK) WHERE S.templateId in ({0})";
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;
                List<string> templateIdParams = new List<string>();
                int index = 0;
                foreach (int templateId in templateIds)
                {
                    string templateIdParam = "@templateIdParam" + index;
                    cmd.Parameters.AddWithValue(templateIdParam, templateId);
                    templateIdParams.Add(templateIdParam);
                    index++;
                }
                // For the IDs {5, 9} the text ends in (@templateIdParam0,@templateIdParam1), so ID
                // values are bound as parameters and never spliced into the SQL.
                cmd.CommandText = string.Format(selectTemplateDetailById, string.Join(",", templateIdParams));
                return doSelectCommand(cmd);
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException("csDatasourceHandler:GetTemplatesWithIds", exp);
            }

            // Reached only after an exception was logged, so callers must handle a null table.
            return null;
        }
    }
}

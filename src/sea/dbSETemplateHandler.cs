/*
 * Fetches templates for a set of ids from csSETemplateHandler, returning null without querying
 * when the set is null or empty.
 */
using System.Data;
using System.Collections.Generic;
using System.Linq;
using DM2WebDB.DorneNia.sea;
using DM2WebLib;

namespace DM2WebDB.sea {
		public class dbSETemplateHandler
		{
			public DataTable GetTemplatesWithIds(HashSet<int> templateIds)
			{
				if (templateIds != null && templateIds.Any())
				{
					return new csSETemplateHandler().GetTemplatesWithIds(templateIds);
				}

				return null;
			}
		}
}

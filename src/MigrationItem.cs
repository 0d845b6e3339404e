/*
 * Pairs one GResultItem with the result set it belongs to, by both the numeric info id and the
 * string id.
 */
using System;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;

namespace DM2WebDB
{
    public class MigrationItem
    {
        public int ResultSetInfoId { get; set; }
        public String ResultSetId { get; set; }
        public GResultItem Item { get; set; }
    }
}

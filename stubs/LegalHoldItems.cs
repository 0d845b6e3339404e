// Stand-in for the legal-hold request messages of the product's DM2ContentIndexingMsg assembly,
// which is not available here: the list of items a caller asks to back up for a legal hold, with
// the hold's state and tags XML. It does the work its caller relies on: indexing, batching into
// container item lists, and writing an item as one delimited line (and into a table row).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2ContentIndexingMsg
{
    public partial class LegalHoldItemsToBackup
    {
        public List<LegalHoldItemToBackup> items { get; set; } = new List<LegalHoldItemToBackup>();

        public string StateXML { get; set; }

        public string TagsXML { get; set; }

        public int BackupItemCount
        {
            get { return items.Count; }
        }

        public LegalHoldItemToBackup this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// The items from lowerBound up to (not including) upperBound.
        /// </summary>
        public ContainerItemList getContainerItemList(int lowerBound, int upperBound)
        {
            int upper = Math.Min(upperBound, items.Count);
            return new ContainerItemList { containerItems = items.Skip(lowerBound).Take(Math.Max(0, upper - lowerBound)).ToList() };
        }
    }

    public partial class LegalHoldItemToBackup
    {
        // The columns of the #LHItemsToBackup temp table (dmLegalHoldItemsToBackup.LHItemsToBackupColumns).
        private static readonly string[] columns = { "JobID", "CommCellID", "CompPolicyID", "ContainerID", "ResultSetID", "OriginalPath", "BackupPath", "MetaDataXML",
                                                     "AppType", "FileSizeKB", "ModifiedTime", "OriginalFullPath", "ClientID", "OwnerField", "FromField", "FolderPath" };

        public int JobId { get; set; }

        public int CommCellId { get; set; }

        public string CompPolicyID { get; set; }

        public string LegalHoldName { get; set; }

        public string ContainerXML { get; set; }

        public string ContainerID { get; set; }

        public string ResultSetID { get; set; }

        public string OriginalPath { get; set; }

        public int AppType { get; set; }

        public long FileSizeKB { get; set; }

        public int ModifiedTime { get; set; }

        public string OriginalFullPath { get; set; }

        public int ClientID { get; set; }

        public string OwnerField { get; set; }

        public string FromField { get; set; }

        public string FolderPath { get; set; }

        /// <summary>
        /// The item as one line of the bulk-insert list file: the #LHItemsToBackup columns joined by
        /// the delimiter, the line ended by a newline. BackupPath is the item's number in the job
        /// (the pointer) and MetaDataXML the hold's state and tags XML. When a row is given, its
        /// columns of the same names are filled too.
        /// </summary>
        public string writeToFile(string stateXml, string tagsXml, string delimiter, int pointer, DataRow row)
        {
            object[] values = { JobId, CommCellId, CompPolicyID, ContainerID, ResultSetID, OriginalPath, pointer, (stateXml ?? string.Empty) + (tagsXml ?? string.Empty),
                                AppType, FileSizeKB, ModifiedTime, OriginalFullPath, ClientID, OwnerField, FromField, FolderPath };
            if (row != null)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    if (row.Table.Columns.Contains(columns[i]))
                    {
                        row[columns[i]] = values[i] ?? DBNull.Value;
                    }
                }
            }
            return string.Join(delimiter, values) + "\n";
        }
    }

    public partial class ContainerItemList
    {
        public List<LegalHoldItemToBackup> containerItems { get; set; } = new List<LegalHoldItemToBackup>();
    }
}

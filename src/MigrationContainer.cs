/*
 * Holds one container's migration status: its GUID and numeric id, the last result set id, a
 * MigrationState, the last-change time and a process id.
 */
using System;
using DM2ContentIndexingDataContract;
using DM2WebLib.Utils;
using DM2WebLib;
using DM2ContentIndexingMsg;
using XmlManagedMsg;

namespace DM2WebDB
{
    public class MigrationContainer
    {
        public string ContainerGuid { get; set; }
        public int ContainerId { get; set; }
        public string LastResultSetId { get; set; }
        public MigrationState State { get; set; }
        public DateTime LastUpdated { get; set; }
        public int ProcessId { get; set; } 
    }
}

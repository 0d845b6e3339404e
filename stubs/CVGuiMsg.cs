// Stand-in for the CVGuiMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace CVGuiMsg
{
    public partial class InsertPowerRstSearchPathReq
    {
        public List<CVGuiMsg.PowerRstSearchItem> paths { get; set; } = new List<CVGuiMsg.PowerRstSearchItem>();
        public int searchId { get; set; }
    }

    public partial class PowerRstSearchItem
    {
        public int ccNumber { get; set; }
        public int archiveFileId { get; set; }
        public long archiveFileOffset { get; set; }
        public string turboguid { get; set; }
        public int appType { get; set; }
        public string fileName { get; set; }
    }
}

/*
 * Defines container item bit flags, each a distinct single bit from 0x01 to 0x20 with 0x02
 * skipped, so members combine with OR.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMContainerItemAttribute
    {
        Mark_for_prune = 0x01,
        Mark_deleted = 0x04,
        Mark_Legally_Held = 0x08,
        Mark_download_by_API = 0x10,
        Mark_Submit_By_Compliance_Policy = 0x20,
    };
}

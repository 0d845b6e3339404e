/*
 * Defines item tag bit flags; All is 0, and bit 0x01 has no member.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMItemTagAttribute
    {
        All = 0,
        SyncToCIServer = 0x02,
        Mark_deleted = 0x04,
        SubmittedToSync = 0x08,
    };
}

/*
 * Defines result set attribute bits, each a distinct single bit, so members combine with OR. Bits
 * 0x20 and 0x40 have no member, and no member is zero.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMResultSetAttribute
    {
        Mark_for_prune = 0x01,
        Restored_to_zip = 0x02,
        Mark_deleted = 0x04,
        Mark_Legally_Held = 0x08,
        Mark_Legal_Restored_Item = 0x10,
        EdgeDrive_Download_Cache = 0x80,
        Stub = 0x100,
        IsFolder = 0x200, 
        Mark_Email_Restore_To_Xml = 0x400, 
    };
}

/*
 * Defines download flag bits; ANY is -1, which has every bit set, so it contains each other
 * member.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMDownload
    {
        ANY = -1,
        None = 0,
        Downloaded = 0x0001,
        FileCreated = 0x0002,
        FolderPath = 0x4000,
        OwnerField = 0x8000
    }
}

/*
 * Defines container attribute bit flags; All is 0, and bit 0x02 has no member.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMContainerAttribute
    {
        All = 0,
        Mark_for_prune = 0x01,
        Mark_deleted = 0x04,
        Migrated_to_CS = 0x08,
    };
}

/*
 * Defines state attribute bit flags; ALL_STATE is 0, so it sets no bit.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMStateAttribute
    {
        ALL_STATE = 0x00,
        DEFAULT_STATE = 0x01,
        SYSTEM_STATE = 0x02,
        DISABLED_STATE = 0x04
    };
}

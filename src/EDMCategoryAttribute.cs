/*
 * Defines category attribute bit flags; ALL_CATEGORY is 0, so it sets no bit.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMCategoryAttribute
    {
        ALL_CATEGORY = 0x00,
        DEFAULT_CATEGORY = 0x01,
        SYSTEM_CATEGORY = 0x02,
        DISABLED_CATEGORY = 0x04
    };
}

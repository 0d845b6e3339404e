/*
 * Defines tag attribute flags, where WEBREPORTS_TAG, 0x05, sets the DEFAULT_TAG and DISABLED_TAG
 * bits together.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMTagAttribute
    {
        ALL_TAG = 0x00,
        DEFAULT_TAG = 0x01,
        SYSTEM_TAG = 0x02,
        DISABLED_TAG = 0x04,
        WEBREPORTS_TAG = 0x05
    };
}

/*
 * Defines tag operations as bits: ADD is 0x01 and REMOVE is 0x02.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMTagOperation
    {
        ADD = 0x01,
        REMOVE = 0x02
    };
}

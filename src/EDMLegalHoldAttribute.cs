/*
 * Defines legal hold flags holding only All at 0 and Mark_deleted at 0x04.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMLegalHoldAttribute
    {
        All = 0,
        Mark_deleted = 0x04,
    };
}

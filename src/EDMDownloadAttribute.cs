/*
 * Defines two download attribute bits plus None at 0; the bits can be combined with OR.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMDownloadAttribute
    {
        None = 0,
        DataInReviewSetIndex = 0x01,
        DataMayBeInReviewSetIndex = 0x02,
    };
}

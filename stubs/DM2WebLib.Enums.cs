// Stand-in for the DM2WebLib.Enums namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace DM2WebLib.Enums
{
    public enum DEBUG_LEVEL
    {
        NORMAL = 1,
        HIGH = 3,
        VERY_HIGH = 5,
        VERBOSE = 10,
    }

    public enum EvAMDebugLogLevel
    {
        kError = 1,
        kInformational = 2,
        kDebug = 5,
        kVerbose = 10,
    }
}

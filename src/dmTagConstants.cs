using System;

namespace DM2WebDB
{
    /// <summary>
    /// Tag flag bits; combine with bitwise OR and test with AND. NORMAL is zero, so it means no
    /// bits set rather than a bit to test.
    /// </summary>
    public class dmTagConstants
    {
        // Tag's Flags
        public const int DM2_TAG_NORMAL         = 0x0000;    // normal tag
        public const int DM2_TAG_SYSTEM         = 0x0002;    // system tag    
        public const int DM2_TAG_DISABLE        = 0x0008;   // Deprecated
        public const int DM2_TAG_HIDDEN         = 0x0010; // hidden tag, user won't be allow to create/tag/delete the tag.
        public const int DM2_TAG_HIDE_ITEMS     = 0x0020; // tag the item of items, IDV will hide the tagged result items       

    }
}

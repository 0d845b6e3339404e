/*
 * Defines a tag enabled filter in which ALL is -1, outside the DISABLED 0 and ENABLED 1 states.
 */
namespace DM2WebDB
{
    public enum EDMEnabledDisabledTag
    {
        ALL = -0x01,
        DISABLED = 0x00,
        ENABLED = 0x01
    };
}

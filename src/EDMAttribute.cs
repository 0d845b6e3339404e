/*
 * Holds only None, whose value is 0, so it carries no attribute bits.
 */
namespace DM2WebDB
{
    public enum EDMAttribute
    {
        None = 0x00000000
    };
}

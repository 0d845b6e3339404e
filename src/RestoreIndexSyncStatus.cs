/*
 * Defines restore index sync outcomes with explicit codes, from None 0 through MapResultAlsoPruned
 * 6.
 */
namespace DM2WebDB
{
    public enum RestoreIndexSyncStatus
    {
        None = 0,
        Okay = 1,
        Failed = 2,
        Stub = 3,
        Duplicate = 4,
        OverwrittenResult = 5,
        MapResultAlsoPruned = 6
    }
}

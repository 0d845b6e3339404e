/*
 * Defines four restore offset sync levels with explicit values 0 through 3.
 */
namespace DM2WebDB
{
    public enum EDMRestoreOffsetSyncOption
    {
        SYNC_NEVER = 0,
        SYNC_ONLY_TURBO = 1,
        SYNC_ALL = 2,
        SYNC_FORCE_ALL = 3
    }
}

/*
 * Numbers job states by declaration order, from None at 0 through Killed at 9.
 */
namespace DM2WebDB
{
    public enum EDMJobState
    {
        None,
        Started,
        Running,
        Completed,
        Suspended,
        Resumed,
        Pending,
        Waiting,
        Failed,
        Killed,
    }
}

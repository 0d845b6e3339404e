/*
 * Numbers result set operation status explicitly, from Not_Submitted 0 to Successful 3.
 */
namespace DM2WebDB
{
    public enum EDMResultSetOperationStatus
    {
        Not_Submitted = 0,
        Submitted = 1,
        Failed = 2,
        Successful = 3
    };
}

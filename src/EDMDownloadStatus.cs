/*
 * Defines download status codes with explicit values that leave gaps: progress steps run 1 to 40,
 * Failed_To_Start is 50, completion is 100 and 101, and Undefined, failures and
 * PendingPostProcessing run from 500 to 504.
 */
namespace DM2WebDB
{

    // download status
    public enum EDMDownloadStatus
    {
        None            = 0,
        Pending         = 1,
        InProgress      = 2,
        Search_Items    = 10,
        Convert_Items   = 20,
        Convert_Completed = 30,
        Convert_Partial = 35,
        Compressing     = 40,
        Failed_To_Start = 50,
        Completed_Full  = 100,
        Completed_Partial = 101,
        Undefined = 500,
        Failed_Create   = 501,
        Failed          = 502,
        Killed          = 503,
        PendingPostProcessing = 504,
    }
}

namespace DM2WebDB
{
    /// <summary>
    /// Restore job records. The Columns names are the columns of the restore job status table;
    /// information management job status is reshaped into the same columns so callers can treat
    /// both kinds of job alike.
    /// </summary>
    public class dmRestoreJob : dbBase
    {
        public enum Columns
        {
            RestoreJobId = 0
            , JobType
            , DestinationComputer
            , Status
            , Progress
            , Errors
            , StartTime
            , EndTime
        };
    }
}

/*
 * Numbers operations on a result set explicitly, from 0 through 3.
 */
namespace DM2WebDB
{
    public enum EDMResultSetOperation
    {
        Legal_Hold = 0,
        Tagging = 1,
        ERM_Submit = 2,
        ExportToWebServer = 3
    };
}

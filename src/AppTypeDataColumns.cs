/*
 * Gives fixed column positions 0 to 6 for application type rows, from AppTypeId to
 * IsOfflineAppType.
 */
namespace DM2WebDB
{
    public enum AppTypeDataColumns
    {
        AppTypeId = 0,
        GroupNameResourceKey = 1,
        GroupName = 2,
        IsEmailAppType = 3,
        IsFileAppType = 4,
        IsOnlineAppType = 5,
        IsOfflineAppType = 6
    }
}

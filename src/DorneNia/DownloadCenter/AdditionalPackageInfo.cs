/*
 * Indexes six extra package fields by fixed position, from ReturnCode at 0 to PlatformMappingId at
 * 5.
 */
namespace DM2WebDB.DorneNia.DownloadCenter
{
    public enum AdditionalPackageInfo
    {
        ReturnCode = 0,
        Location = 1,
        UserName = 2,
        Password = 3,
        RepositoryType = 4,
        PlatformMappingId = 5
    }
}

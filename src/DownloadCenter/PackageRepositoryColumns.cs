/*
 * Fixes positions 0 to 12 for package repository columns. The values are explicit, so reordering
 * the list leaves each number unchanged.
 */
namespace DM2WebDB.DownloadCenter
{
    public enum PackageRepositoryColumns
    {
        PackageRepositoryId = 0,
        ClientId = 1,
        NetworkPath = 2,
        DomainUserName = 3,
        Password = 4,
        RepositoryName = 5,
        CreatedBy = 6,
        Attribute = 7,
        CreateTime = 8,
        ModifiedTime = 9,
        ExtraProperties = 10,
        VirtualPath = 11,
        RepositoryType = 12
    }
}

/*
 * Defines the callback shape for deleting a package, given its id and location and returning a
 * bool.
 */
namespace DM2WebDB.DownloadCenter
{
    public delegate bool DeletePackageLogic(int packageid, string location);
}

/*
 * Defines two job kinds in declaration order: Downloading is 0 and Pruning is 1.
 */
namespace DM2WebDB
{
    public enum EDMJobType
    {
        Downloading,
        Pruning
    }
}

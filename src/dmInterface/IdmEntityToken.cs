/*
 * Extends IdmBase with one call that returns the entity token list as object.
 */
namespace DM2WebDB.dmInterface
{
    public interface IdmEntityToken: IdmBase
    {
        object getEntityTokenList();
    }
}

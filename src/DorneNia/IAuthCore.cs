/*
 * Declares GetTFAStatusForNewUser, which returns a bool and passes the user's email back through
 * an out parameter.
 */
namespace DM2WebDB.DorneNia
{
    public interface IAuthCore
    {
        bool GetTFAStatusForNewUser(string userName, out string userEmail);
    }
}

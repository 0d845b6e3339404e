/*
 * Declares one lookup that returns a named setting's value as object.
 */
namespace DM2WebDB.dmInterface
{
    public interface IdmSetting
    {
        object GetSetting(string settingName);
    }
}

/*
 * Defines extended restore options; only None 0 and ER_EX_ZIP_FILE_RESTORE 43 exist.
 */
namespace DM2WebDB
{
    public enum ERestoreExtendedOption
    {
        None = 0,
        ER_EX_ZIP_FILE_RESTORE = 43,
    }
}

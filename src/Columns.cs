/*
 * Names two columns by position: xmlValue is 0 and id is 1.
 */
namespace DM2WebDB
{
    public enum Columns
    {
        xmlValue,
        id
    }
}

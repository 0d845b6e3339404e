/*
 * Names a single database object, dmEntityToken, whose value is 0.
 */
namespace DM2WebDB
{
    public enum DBObject
    {
        dmEntityToken
    }
}

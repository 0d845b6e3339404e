/*
 * Declares an empty subclass of dbBase that adds no members.
 */
using System.Data.Common;
using DM2WebDB.DorneNia;

namespace DM2WebDB
{
    public class dbParam: dbBase
    {
    }
}

using DM2WebDB.dmInterface;

namespace DM2WebDB
{
    public class dbFactory
    {
        /// <summary>
        /// Only dmEntityToken has a concrete type; every other DBObject value yields null, so callers
        /// must check the result.
        /// </summary>
        public static IdmBase getDBBase(DBObject obj)
        {
            switch (obj)
            {
                case DBObject.dmEntityToken:

                    return new dmEntityToken();

                default:

                    return null;

            }
        }
    }
}

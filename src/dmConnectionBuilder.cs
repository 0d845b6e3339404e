/*
 * Abstract base for building a database connection: subclasses supply the identifier, server,
 * database, credential and connection-string steps through the determine methods, with the
 * protected fields holding the values. getDBName and getIdentifier only return dbName and
 * identifier, which stay null until a subclass assigns them.
 */
namespace DM2WebDB
{
    public abstract class dmConnectionBuilder : dbBase
    {
        protected string identifier;
        protected string serverName;
        protected string dbName;
        protected string userId;
        protected string password;

        public abstract string determineIdentifier();
        public abstract string determineServerName();
        public abstract string determineDBName();
        public abstract string determineUserIdPwd();
        public abstract string determineConnectionString();

        public dmConnectionBuilder()
        {
        }

        public string getDBName()
        {
            return dbName;
        }

        public string getIdentifier()
        {
            return identifier;
        }
    }
}

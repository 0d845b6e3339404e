// The start of DM2WebDB: loads the settings and runs a few jobs through the public classes, the
// way the web console calls them. No SQL Server runs here, so each database job logs the command
// it built (see example.log) and then takes its own failure path.
using System;
using System.IO;
using DM2WebDB;
using DM2WebDB.dmInterface;

namespace DM2WebDB.Example
{
    public static class Program
    {
        public static int Main()
        {
            string settings = Path.Combine(AppContext.BaseDirectory, "example.settings");
            Environment.SetEnvironmentVariable("DM2WEBDB_SETTINGS", settings);
            Console.WriteLine("Settings: " + settings);
            Console.WriteLine("DM2 database: " + DM2WebLib.dmConf.GetDBConnectionString());

            // A CommServe database job: the entity-token list.
            IdmEntityToken tokens = (IdmEntityToken)dbFactory.getDBBase(DBObject.dmEntityToken);
            object tokenList = tokens.getEntityTokenList();
            Console.WriteLine("Entity tokens: " + (tokenList ?? "none (the CommServe database could not be reached)"));

            // An in-process job: encrypt and decrypt with the default key.
            CryptoHelper crypto = new CryptoHelper();
            crypto.init();
            byte[] cipher = crypto.EncryptStringToBytes("dm2 web console");
            Console.WriteLine("Encrypted " + cipher.Length + " bytes, decrypted back to: " + crypto.DecryptStringFromBytes(cipher));

            Console.WriteLine("Log: " + DM2WebLib.dmConf.LogFilePath);
            return 0;
        }
    }
}

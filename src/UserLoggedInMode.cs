namespace DM2WebDB
{
    public enum UserLoggedInMode
    {
        /// <summary>
        /// Values start at 13 and are compared as numbers, so they must not be renumbered.
        /// </summary>
        EC_EMCLI = 13,      // EM Client (New EM Web console)
        EC_EMJA = 14,       // EM Java Applet (Functions are limited now - Only few features present here - Only VSA related features are present)
        EC_EMOA = 15,       // OtheApplet (Old User mailbox for Mail aging) 
        EC_API = 16,        // API (Command Line operations-> EX: qinfo, qsql, webreport, PS login script, CS Login script cannot be replaced)
        EC_LS_MA = 17,      // Live sync mailbox application
        EC_EMWORKFLOW = 18, // Workflow
        EC_EMWEB_CONSOLE = 19 // User in Admin Console (Old EmWebApp) - Will not see new UI and can perform all operations done by admin
    };
}

namespace DM2WebDB
{
    //value deliberated to be the state in the DB
    //these corresponds to Migrations_Jobctrl table state column
    public enum MigrationState : short
    {
        NotStarted = 0,
        Started = 1,
        Failed = 2,
        Completed = 3
    }


}

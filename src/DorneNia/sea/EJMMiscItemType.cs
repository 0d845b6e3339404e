namespace DM2WebDB.DorneNia.sea
{
    /// <summary>
    /// Kinds of rows in the JMMisc table (its itemType column).
    /// </summary>
    public enum EJMMiscItemType
    {
        _JMMT_COLLECTIONID_DATASOURCE = 1,
    }
}

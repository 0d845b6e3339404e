namespace DM2WebDB.dmInterface
{
    /// <summary>
    /// Common base of the data-access interfaces that dbFactory hands out.
    /// </summary>
    public interface IdmBase
    {
    }
}

/*
 * Declares one method that returns application type data as a DataTable.
 */
namespace DM2WebDB
{
    public interface IAppTypeData
    {
        System.Data.DataTable Select();
    }
}

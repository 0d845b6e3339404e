/*
 * Declares an empty internal class that has only a parameterless constructor.
 */
namespace DM2WebDB.dataContext
{
    class ResultItemView
    {
        public ResultItemView()
        {
        }
    }
}

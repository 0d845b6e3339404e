/*
 * Reads the IsMSPCommcell global parameter once, when the type is first used; IsMspCommCell is
 * true only when the parameter's trimmed text is "1".
 */
namespace DM2WebDB
{
    public class CommCellType
    {
        public static readonly bool IsMspCommCell;

        static CommCellType()
        {
            object isMspCommCellParam = new dmGlobalParam().GetGlobalParam("IsMSPCommcell");
            if (isMspCommCellParam != null && isMspCommCellParam.ToString().Trim().Equals("1"))
            {
                IsMspCommCell = true;
            }
        }
    }
}

/*
 * Returns the clients of a named client group by passing the name to a new csFla and returning its
 * table unchanged.
 */
using System.Data;
using DM2WebDB.DorneNia;

namespace DM2WebDB
{
    public class dmFla : dbBase
    {
        public enum Columns_GetClientIds
        {
            clientId = 0
        }

        public dmFla()
        { }


        public DataTable GetClientsByClientGroup(string clientGroupName)
        {
            var csFla = new csFla();
            return csFla.GetClientsByClientGroup(clientGroupName);
        }
    }
}

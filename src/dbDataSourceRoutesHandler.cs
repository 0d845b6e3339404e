/*
 * Forwards data source route reads and creations to a new csDataSourceRoutesHandler on every call,
 * so no state is kept between calls and each result table comes straight from that handler.
 */
using DM2ContentIndexingMsg;
using DM2WebDB.DorneNia;
using System.Data;


namespace DM2WebDB
{
    public class dbDataSourceRoutesHandler
    {
        public DataTable GetRoutes(SEGetDataSourceRoutesReq req)
        {
            csDataSourceRoutesHandler  mCSDataSourceRouteHandler= new csDataSourceRoutesHandler();
            return mCSDataSourceRouteHandler.GetRoutes(req);
        }
        public DataTable CreateRoutes(SEDataSourceRoutesFDS req)
        {
            csDataSourceRoutesHandler mCSDataSourceRouteHandler = new csDataSourceRoutesHandler();
            return mCSDataSourceRouteHandler.CreateRoutes(req);
        }
    }
}

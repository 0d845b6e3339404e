/*
 * Exposes object-server lookups as IdmObjectServer, created through the static instance factories,
 * with the query delegated to csObjectServer.
 */
#region Using Directives
using System.Data;
using DM2WebDB;
using DM2WebDB.DorneNia;
using DM2WebDB.dmInterface;

#endregion 

namespace DM2WebDB
{
    public class dmObjectServer : dbBase,IdmObjectServer
    {
        public enum Columns_GetObjectServers
        {
            ccn = 0,
            Id,
            name,
            clientHostName,
            appTypeId,
            subclientId,
            subClientName,
            content
        }
		public dmObjectServer()
		{

		}

        /// <summary>
        /// Copies every key and value of the given record into this one.
        /// </summary>
        public dmObjectServer(dbBase v) 
        {
            foreach (string key in v.dmKeys())
            {
                this[key]=v[key];
            }
        }

        public static IdmObjectServer instance()
        {
            return new dmObjectServer();
        }

        public static IdmObjectServer instance(dbBase v)
        {
            return new dmObjectServer(v);
        }

        /// <summary>
        /// Builds a new csObjectServer around this record on every call.
        /// </summary>
        public DataTable GetObjectServers(string userGUID, int serviceType)
        {
            return new csObjectServer(this).GetObjectServers(userGUID, serviceType);
        }

    }

}

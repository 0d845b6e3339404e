/*
 * Thin wrappers that create a new csArchiving object for each call and return its result
 * unchanged.
 */
using DM2WebDB.DorneNia;

namespace DM2WebDB
{
	public class dmArchiving : dbBase
	{
		public dmArchiving()
		{
		}

		public string GetArchivingClients(int userId)
		{
			csArchiving oArchiving = new csArchiving();
			return oArchiving.GetServerList(userId);
		}

		/// <summary>
		/// subclientId defaults to 0 and requestType to 3, and both are passed through as given.
		/// </summary>
		public bool SetPsedoClientProperties(int clientId, int idxDSId, string clientDescription, int subclientId = 0, int requestType = 3)
		{
			csArchiving csArch = new csArchiving();
			return csArch.UpdatePsedoClientProperties(clientId, idxDSId, clientDescription, subclientId, requestType);
		}
	}
}

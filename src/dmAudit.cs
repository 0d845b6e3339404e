/*
 * Audit data access: each method creates a fresh csAudit or sqlItemAudit object and returns its
 * result, so calls share no state. The methods that take XML first turn a null input into an empty
 * string, so the lower layer never receives null.
 */
using System.Data;
using DM2WebLib.Utils;
using DM2WebDB.DorneNia;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
	public class dmAudit : dmBase
	{
		public dmAudit()
		{
		}

		public string Insert(string iXml)
		{
			iXml = string.IsNullOrEmpty(iXml) ? "" : iXml;

			csAudit oAudit = new csAudit();

			return oAudit.Insert(iXml);
		}

        public string InsertItemEvent(string iXml)
        {
            iXml = string.IsNullOrEmpty(iXml) ? "" : iXml;

            sqlItemAudit oAudit = new sqlItemAudit();

            return oAudit.InsertItemEvent(iXml);
        }

		public DataTable GetAuditValue(string iXml)
        {
            iXml = string.IsNullOrEmpty(iXml) ? "" : iXml;

            sqlItemAudit oAudit = new sqlItemAudit();

            return oAudit.GetAuditValue(iXml);
        }

		public string InsertEDiscovery(string iXml, int iEntityType, int iEntityId)
		{
            iXml = string.IsNullOrEmpty(iXml) ? "" : iXml;

			csAudit oAudit = new csAudit();

            return oAudit.InsertEDiscovery(iXml, iEntityType, iEntityId);
		}

		/// <summary>
		/// The empty table created here is replaced by the csAudit result, so the caller gets
		/// exactly what GetAudit returns.
		/// </summary>
		public DataTable GetAudit(int playbackLevel, int entityType, int entityId)
		{
			DataTable dtAuditData = new DataTable();

			csAudit obj = new csAudit();

			dtAuditData = obj.GetAudit(playbackLevel, entityType, entityId);

			return dtAuditData;
		}

		public bool skipAuditLoginAndLogout(int userId)
		{
			bool skipLoginAndLogout = false;
			csAudit obj = new csAudit();
			skipLoginAndLogout = obj.skipAuditLoginAndLogout(userId);
			return skipLoginAndLogout;
		}

		/// <summary>
		/// Column positions in the GetAudit result. Only eventId is numbered explicitly, so the
		/// rest follow in declaration order; for example, CreateTime is 7.
		/// </summary>
		public enum Col_GetAuditResponse
		{
			eventId = 0,
			ContainerGuid,
			ResultSetId,
			ParamId,
			ParamValue,
			UserGuid,
			UserName,
			CreateTime,
		}
	}
}

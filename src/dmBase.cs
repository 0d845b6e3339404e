/*
 * Abstract base for the data-management layer on top of dbBase. It adds static helpers that open
 * and close database connections and a protected XML deserializer. GetDBConnection returns null
 * instead of throwing when no connection can be obtained, and CloseDBConnection ignores null or
 * already closed connections, so the two can be paired safely.
 */
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Data.Common;
using System.Data;
using XmlManagedMsg;

using DM2WebDB.SQL2005;

namespace DM2WebDB
{
	public abstract class dmBase : dbBase
	{
		public dmBase()
		{
		}

		/// <summary>
		/// Copies each key reported by dmKeys through the indexer, so the new instance starts with
		/// the same values as v.
		/// </summary>
		public dmBase(dbBase v)
		{
			foreach (string k in v.dmKeys()) this[k] = v[k];
		}

		public static DbConnection GetDBConnection()
		{
			EvDebugDM2Wrapper logger = LogUtil.getLogger();
			DbConnection oConn;
			oConn = null;
			try
			{
				logger.DebugLvl("dmBase::GetDBConnection", 5, "Get DB Connection");
				oConn = sqlBase.GetDBConnection();
			}
			catch (Exception ex)
			{
				logger.Error("dmBase::GetDBConnection", "Failed to get DB Connection");
				logger.Error("dmBase::GetDBConnection", "Exception [{0}]. Error message ...\n\t{1}",
					ex.GetType(),
					ex.Message);
				logger.DebugLvl("dmBase::GetDBConnection", 3, "Exception [{0}] stack trace \n{1}",
					ex.GetType(),
					ex.StackTrace);
				// Inner exception details are logged only when one exists: the message at error
				// level and the stack trace at debug level 3.
				if (ex.InnerException != null)
				{
					logger.Error("dmBase::GetDBConnection", "InnerException is [{0}]. Error message ...\n\t{1}",
						ex.InnerException.GetType(),
						ex.InnerException.Message);
					logger.DebugLvl("dmBase::GetDBConnection", 3, "InnerException [{0}] stack trace \n{1}",
						ex.InnerException.GetType(),
						ex.InnerException.StackTrace);
				}
				oConn = null;
			}
			return oConn;
		}

		public static void CloseDBConnection(DbConnection _conn)
		{
			EvDebugDM2Wrapper logger = LogUtil.getLogger();

			if (_conn != null && _conn.State != ConnectionState.Closed)
			{
				logger.DebugLvl("dmBase::CloseDBConnection", 5, "Closing DB Connection");
				_conn.Close();
			}
		}

		/// <summary>
		/// Empty namespace or assembly arguments fall back to fixed defaults. A deserialization
		/// failure is logged at level 1 and yields null, so callers must check the result.
		/// </summary>
		protected object getObjectFromXml(string inputXml, string namespaceName, string assembly)
		{
			if (string.IsNullOrEmpty(namespaceName))
			{
				namespaceName = "DM2ContentIndexingDataContract";
			}
			if (string.IsNullOrEmpty(assembly))
			{
				assembly = "IMWSDataContract";
			}
			try
			{
					return XMLDecoder.ReadXml(inputXml, null, namespaceName, assembly);
			}
			catch (Exception e)
			{
				EvDebugHelper.getLogger().DebugLvl("dbBase:getObjectFromXml()", 1, "Error de-serializing the input XML : [{0}]. Exception Details: {1}",
					inputXml, e.ToString());
			}
			return null;
		}
	}
}

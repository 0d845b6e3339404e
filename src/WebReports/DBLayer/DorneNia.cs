/*
 * Fetches a stored procedure's result through SPDorneNiaExecutor and offers it at three levels.
 * These are the raw DataTable, the rows of its single column joined into one XML string, and an
 * object of type T read from that XML by XMLHelper. Each level calls the one below it. Null
 * results, tables of the wrong shape and XML read errors are logged and turned into an empty
 * string or a default-constructed object.
 */
using System;
using System.Data;
using System.Text;

using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.WebReports.DBLayer
{
    public class DorneNia
    {
        /// <summary>
        /// T needs a public parameterless constructor, because an instance is created up front and
        /// returned as it is when the XML comes back empty.
        /// </summary>
        public static T GetMsgObjectFromStoredProc<T>(string storedProcName, params object[] args) where T : class, new()
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            T csObject = new T();
            logger.DebugLvl("DBLayer::DorneNia::GetObjectFromStoredProc<T>", 2, "Request for [{0}.{1}] object from stored procedure [{2}].", csObject.GetType().Namespace, csObject.GetType().Name, storedProcName);

            string xml = DorneNia.GetXMLStringFromStoredProc(storedProcName, args);

            if (xml == null || xml.Length == 0)
            {
                logger.DebugLvl("DBLayer::DorneNia::GetObjectFromStoredProc<T>", 1, "Request for [{0}.{1}] object from stored procedure [{2}] failed. Object is not created.", csObject.GetType().Namespace, csObject.GetType().Name, storedProcName);
                return csObject;
            }

            try
            {
                // If ReadXml throws, the object handed to it is returned. The as cast yields null
                // when ReadXml returns something other than a T.
                csObject = XMLHelper.ReadXml(xml, csObject) as T;
            }
            catch (Exception ex)
            {
                logger.DebugLvl("DBLayer::DorneNia::GetObjectFromStoredProc<T>", 1, "Object [{0}.{1}] creation failed. Error : [{2}].[{3}]. XML message : [{4}]", 
                    csObject.GetType().Namespace, csObject.GetType().Name, ex.Source, ex.Message, xml);
            }

            return csObject;
        }

        public static String GetXMLStringFromStoredProc(string storedProcName, params object[] args)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();

            String xml = String.Empty;

            logger.DebugLvl("DBLayer::DorneNia::GetStringFromStoredProc", 2, "Request for string from stored procedure [{0}].", storedProcName);

            DataTable dtResult = DorneNia.GetResultsetFromStoredProc(storedProcName, args);

            if (dtResult == null)
            {
                logger.DebugLvl("DBLayer::DorneNia::GetStringFromStoredProc", 1, "Request for string from stored procedure [{0}] failed.", storedProcName);
                return xml;
            }

            // Exactly one column is accepted. Rows are appended in order, so XML spread over
            // several rows, for example "<a>" followed by "</a>", comes back as "<a></a>".
            if (dtResult.Columns.Count != 1)
            {
                logger.DebugLvl("DBLayer::DorneNia::GetStringFromStoredProc", 1, "Incompatible output from [{0}] stored procedure. Number of columns returned [{1}].", storedProcName, dtResult.Columns.Count);
                return xml;
            }


            // The initial capacity of 16384 characters only avoids early reallocations; longer
            // results still grow the builder.
            StringBuilder xmlBuilder = new StringBuilder(16384);
            foreach (DataRow row in dtResult.Rows)
            {
                xmlBuilder.Append(row[0].ToString());
            }
            xml = xmlBuilder.ToString();

            return xml;
        }

        /// <summary>
        /// Adds only debug logging around SPDorneNiaExecutor.ExecuteStoredProcedure and passes its
        /// table, which may be null, straight back.
        /// </summary>
        public static DataTable GetResultsetFromStoredProc(string storedProcName, params object[] args)
        {
            DataTable dtResult;

            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            logger.DebugLvl("DBLayer::DorneNia::GetResultsetFromStoredProc", 2, "Request for resultset from stored procedure [{0}].", storedProcName);

            dtResult = SPDorneNiaExecutor.ExecuteStoredProcedure(storedProcName, args);

            return dtResult;
        }
    }
}

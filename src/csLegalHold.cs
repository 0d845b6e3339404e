/*
 * Runs legal-hold and media database calls through two csBase subclasses. Each method builds a
 * request, gets a stored procedure name from csBase.GetSPToExecute, and runs it through a csBase
 * helper. csLegalHoldJobs sends one XML string as the @xmlText parameter and returns the resulting
 * DataTable. csMedia sets SqlCommand parameters directly for its pin, unpin and lookup calls.
 * Every method returns early when the procedure lookup fails. Exceptions from the database call
 * are caught inside the method, so callers get a DataTable, null or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Security.Cryptography;

namespace DM2WebDB
{
    namespace DorneNia
    {
        #region class csLegalHold

        //////////////////////////////////////////////////////////////////////////////
        ///                                                                       ////
        ///  Call-based class to handle LegalHold related DB operations           ////
        ///                                                                       ////
        //////////////////////////////////////////////////////////////////////////////

        internal sealed class csLegalHoldJobs : csBase
        {
            /// <summary>
            /// Creates an instance without copying any keyed values.
            /// </summary>
            internal csLegalHoldJobs() { }

            internal csLegalHoldJobs(dbBase v)
            {
                // Copies every key from v.dmKeys() into this object through the indexer, so the
                // new instance starts with the same keyed values as v; v must not be null.
                foreach (string key in v.dmKeys())
                {
                    this[key] = v[key];
                }
            }

            #region framework method

            /// <summary>
            /// Asks JMGetJobStatusForLegalHoldJobs for legal-hold job status for one user and web
            /// server client, sent as attributes of a single self-closing XML element. Unlike the
            /// overload that takes a domain and groups, this one uses the user name as given, with
            /// no domain prefix, and escapes it with dbBase.EscapeInvalidXMLChar.
            /// </summary>
            internal DataTable getLegalHoldBackupJobStatus(string userName, int dstClientId)
            {
                EvDebugDM2Wrapper logger = LogUtil.getLogger();
                // A null user name becomes an empty string, so the logged value and the XML
                // attribute are empty rather than null.
                if (userName == null)
                {
                    userName = "";
                }
                
                logger.DebugLvl("csLegalHoldJobs::getLegalHoldBackupJobStatus", 5, "Received input param: userName [{0}], dstClientId [{1}]",
                        new object[] { userName, dstClientId.ToString() });

                // Starts as an empty table, so the caller gets an empty table, not null, when the
                // procedure lookup fails or the query throws.
                DataTable rc = new DataTable();
                string xmlText = "";
                // Example: a user name with nothing to escape such as user1, with dstClientId 2,
                // gives <CVGui_GetLegalHoldFromBackuSetReq  userName="user1"
                // webServerClientId="2"/>.
                xmlText += "<CVGui_GetLegalHoldFromBackuSetReq  userName=\"" + dbBase.EscapeInvalidXMLChar(userName) 
                        + "\" webServerClientId=\"" + dstClientId.ToString() + "\"/>";

                string spText = "";

                // GetSPToExecute reports through its return value whether a procedure name was
                // written into spText; on false no database call is made.
                if (
                       !csBase.GetSPToExecute(
                           "JMGetJobStatusForLegalHoldJobs"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return rc;
                }

                // Any exception is logged and swallowed, and rc then keeps the empty table created
                // above.
                try
                {
                    // Get results
                    rc = csBase.doSelectCommandWithXmlTextInput(spText, xmlText, "@xmlText");
                }
                catch (Exception e)
                {
                    // The failing procedure name, exception type and message are logged as errors,
                    // while the stack trace goes only to debug level 3.
                    logger.Error("csLegalHoldJobs::getLegalHoldBackupJobStatus", "Failed to execute the command [" + spText + "].");
                    logger.Error("csLegalHoldJobs::getLegalHoldBackupJobStatus", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                    logger.DebugLvl("csLegalHoldJobs::getLegalHoldBackupJobStatus", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                    // Only one level of inner exception is logged; causes nested deeper are not
                    // reported.
                    if (e.InnerException != null)
                    {
                        logger.Error("csLegalHoldJobs::getLegalHoldBackupJobStatus", "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(), e.InnerException.Message);

                        logger.DebugLvl("csLegalHoldJobs::getLegalHoldBackupJobStatus", 3, "InnerException [{0}] stack trace \n{1}",
                        e.InnerException.GetType(), e.InnerException.StackTrace);
                    }
                }
                return rc;
            }

            /// <summary>
            /// Builds the same request as the single-user overload, but qualifies the user with a
            /// domain, adds a domainName attribute, and adds one child element per group name.
            /// </summary>
            internal DataTable getLegalHoldBackupJobStatus(string userName, string domainName,
                    List<string> groupList, int dstClientId)
            {
                EvDebugDM2Wrapper logger = LogUtil.getLogger();
                if (userName == null)
                {
                    userName = "";
                }

                if (domainName == null)
                {
                    domainName = "";
                }

                if (userName.IndexOf(@"\") == -1)
                {
                    userName = domainName + @"\" + userName;
                }

                // Formatting runs after the domain prefix is added, so the whole qualified name
                // goes through FormatXMLString, and the log below shows the formatted values.
                userName = DM2WebLib.Utilities.FormatXMLString(userName);
                domainName = DM2WebLib.Utilities.FormatXMLString(domainName);
                
                logger.DebugLvl("csLegalHoldJobs::getLegalHoldBackupJobStatus", 5,
                        "Received input param: userName [{0}], domainName [{1}], dstClientId [{2}]",
                        new object[] { userName, domainName, dstClientId.ToString() });

                DataTable rc = new DataTable();
                string xmlText = "";
                // Here the root element is opened rather than self-closed, so group child elements
                // can follow it.
                xmlText += "<CVGui_GetLegalHoldFromBackuSetReq userName=\"" + userName;
                xmlText += "\" webServerClientId=\"" + dstClientId.ToString();
                xmlText += "\" domainName=\"" + domainName + "\" >";
                
                // groupList must not be null, because Count is read without a check. An empty list
                // gives a root element with no children. Two groups give two <groups val="..."/>
                // elements in list order, each formatted separately.
                for(int i = 0; i < groupList.Count; i ++)
                {
                    xmlText += "<groups val=\"" + DM2WebLib.Utilities.FormatXMLString(groupList[i].ToString()) +"\"/>";
                }

                // The closing tag keeps the request well-formed even when no groups were added.
                xmlText += "</CVGui_GetLegalHoldFromBackuSetReq>";

                string spText = "";

                if (
                       !csBase.GetSPToExecute(
                           "JMGetJobStatusForLegalHoldJobs"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return rc;
                }

                // Errors are handled as in the first overload: the exception is logged and the
                // empty table is returned.
                try
                {
                    // Get results
                    rc = csBase.doSelectCommandWithXmlTextInput(spText, xmlText, "@xmlText");
                }
                catch (Exception e)
                {
                    logger.Error("csLegalHoldJobs::getLegalHoldBackupJobStatus", "Failed to execute the command [" + spText + "].");
                    logger.Error("csLegalHoldJobs::getLegalHoldBackupJobStatus", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                    logger.DebugLvl("csLegalHoldJobs::getLegalHoldBackupJobStatus", 3,
                        "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                    if (e.InnerException != null)
                    {
                        logger.Error("csLegalHoldJobs::getLegalHoldBackupJobStatus", "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(), e.InnerException.Message);

                        logger.DebugLvl("csLegalHoldJobs::getLegalHoldBackupJobStatus", 3,
                            "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(),
                            e.InnerException.StackTrace);
                    }
                }
                return rc;
            }
            /// <summary>
            /// Fetches backup history for one backup set through JMGetBackupHistory. The set id is
            /// the only request attribute, e.g. 42 gives &lt;CVGui_GetBackupHistoryReq
            /// backupSetId="42" /&gt;, and as an int it needs no XML escaping.
            /// </summary>
            internal DataTable getLegalHoldJobs(int backupSetID)
            {
                EvDebugDM2Wrapper logger = LogUtil.getLogger();
                DataTable rc = new DataTable();
                string xmlText = "";
                xmlText += "<CVGui_GetBackupHistoryReq backupSetId=\"" + backupSetID.ToString() + "\" />";

                string spText = "";
                if (
                       !csBase.GetSPToExecute(
                           "JMGetBackupHistory"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return rc;
                }

                // Failures are logged as in the methods above, and the empty table is returned.
                try
                {
                    // Get results
                    rc = csBase.doSelectCommandWithXmlTextInput(spText, xmlText, "@xmlText");
                }
                catch (Exception e)
                {
                    logger.Error("csLegalHoldJobs::getLegalHoldJobs", "Failed to execute the command [" + spText + "].");
                    logger.Error("csLegalHoldJobs::getLegalHoldJobs", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
                    logger.DebugLvl("csLegalHoldJobs::getLegalHoldJobs", 3,
                        "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
                    if (e.InnerException != null)
                    {
                        logger.Error("csLegalHoldJobs::getLegalHoldJobs", "InnerException is [{0}]. Error message ...\n\t{1}",
                        e.InnerException.GetType(), e.InnerException.Message);

                        logger.DebugLvl("csLegalHoldJobs::getLegalHoldJobs", 3,
                            "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), 
                            e.InnerException.StackTrace);
                    }
                }
                return rc;
            }
            #endregion
        }


        #endregion class csLegalHold
        #region class csMedia

        // /////////////////////////////////////////////////////////////////////////
        ///                                                                       ////
        ///  Call-based class to handle legacy Media related DB                   ////
        ///  operations                                                           ////
        ///                                                                       ////
        // /////////////////////////////////////////////////////////////////////////

        internal sealed class csMedia : csBase
        {
            internal csMedia() { }

            /// <summary>
            /// Copies keyed values from v in the same way as the csLegalHoldJobs constructor.
            /// </summary>
            internal csMedia(dbBase v)
            {
                foreach (string key in v.dmKeys())
                {
                    this[key] = v[key];
                }
            }

            #region framework method
            /// <summary>
            /// Pins or unpins the jobs in jobList through archPinJobsByCopyPrecedenceWrapper until
            /// expirationTime, with doPin sent as 1 or 0. Returns true only when the command ran
            /// without throwing. A failed procedure lookup, a null or empty jobList, or any
            /// exception gives false, and the exception is not logged.
            /// </summary>
            internal bool PinJob(string jobList, DateTime expirationTime, bool doPin)
            {
                // Only the date part of expirationTime is logged, although the full DateTime,
                // including the time, is sent to the procedure.
                LogUtil.getLogger().DebugLvl("csMedia::PinJob", 5,
                            "Received input param: jobList [{0}], expirationTime[{1}]",
                            new object[] { jobList == null ? "null" : jobList, expirationTime.ToLongDateString() });
                
                string spText = "";
                if (
                       !csBase.GetSPToExecute(
                           "archPinJobsByCopyPrecedenceWrapper"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return false;
                }

                // The procedure lookup above runs before this check, so it happens even for an
                // empty list.
                if (jobList == null || jobList.Length <= 0)
                {
                    return false;
                }

                try
                {
                    // Get results
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(spText);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Parameter names come from Columns_PinJob member names, e.g. i_jobList
                    // becomes @i_jobList, so renaming a member renames the parameter sent to the
                    // procedure.
                    cmd.Parameters.AddWithValue(
                        @"@" + Columns_PinJob.i_jobList.ToString(), jobList);

                    cmd.Parameters.AddWithValue(
                        @"@" + Columns_PinJob.i_pinEndTime.ToString(), expirationTime);

                    cmd.Parameters.AddWithValue(
                        @"@" + Columns_PinJob.i_pinOrUnpin.ToString(), doPin ? 1 : 0);

                    // The result of doCommand is not read, so success is judged only by the
                    // absence of an exception.
                    csBase.doCommand(cmd, null);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Follows the same flow as PinJob but calls MMPinMedia with a media list. doPin is
            /// passed as a bool instead of 1 or 0, so AddWithValue infers a bit parameter.
            /// </summary>
            internal bool PinMedia(string mediaList, DateTime expirationTime, bool doPin)
            {
                LogUtil.getLogger().DebugLvl("csMedia::PinMedia", 5,
                            "Received input param: mediaList [{0}], expirationTime[{1}]",
                            new object[] { mediaList == null ? "null" : mediaList, expirationTime.ToLongDateString() });
                string spText = "";
                if (
                       !csBase.GetSPToExecute(
                           "MMPinMedia"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return false;
                }

                if (mediaList == null || mediaList.Length <= 0)
                {
                    return false;
                }

                try
                {
                    // Get results
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(spText);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue(
                        @"@" + Columns_PinMedia.i_mediaList.ToString(), mediaList);

                    cmd.Parameters.AddWithValue(
                        @"@" + Columns_PinMedia.i_expirationTime.ToString(), expirationTime);

                    cmd.Parameters.AddWithValue(
                        @"@" + Columns_PinMedia.i_pinUnpin.ToString(), doPin);

                    csBase.doCommand(cmd, null);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Looks up media through archFileMediaByOffsetWrapper for a copy precedence, with
            /// includeAgedData sent as 1 or 0. A null or empty mediaList gives null, checked before
            /// the procedure lookup. A failed lookup or a thrown query gives an empty table, so
            /// callers must handle both cases.
            /// </summary>
            internal DataTable GetMediaList(int copyPrecedence, bool includeAgedData, string mediaList)
            {
                LogUtil.getLogger().DebugLvl("csMedia::GetMediaList", 5,
                            "Received input param: copyPrecedence [{0}], includeAgedData[{1}], mediaList[{2}]",
                            new object[] { copyPrecedence, includeAgedData ? "true" : "false", mediaList == null ? "null" : mediaList});
                DataTable rc = new DataTable();

                if (mediaList == null || mediaList.Length <= 0)
                {
                    return null;
                }

                string spText = "";
                if (
                       !csBase.GetSPToExecute(
                           "archFileMediaByOffsetWrapper"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return rc;
                }

                try
                {
                    // Get results
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(spText);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Parameter names here are literal strings rather than taken from an enum.
                    cmd.Parameters.AddWithValue("@i_copyPrecedence", copyPrecedence);
                    
                    cmd.Parameters.AddWithValue("@i_includeAgedData", includeAgedData ? 1 : 0);

                    cmd.Parameters.AddWithValue("@i_mediaList", mediaList);

                    rc = csBase.doSelectCommand(cmd);
                }
                catch (Exception)
                {
                }
                // After an exception rc is still the empty table created at the start, and nothing
                // is logged.
                return rc;
            }

            /// <summary>
            /// Returns rows from archViewSearchedJobsWrapper for jobList, with the same results as
            /// GetMediaList: null for a null or empty list, and an empty table when the lookup
            /// fails or the call throws.
            /// </summary>
            internal DataTable GetJobList(string jobList)
            {
                LogUtil.getLogger().DebugLvl("csMedia::GetJobList", 5,
                            "Received input param: jobList [{0}]",
                            new object[] { jobList == null ? "null" : jobList });
                DataTable rc = new DataTable();

                if (jobList == null || jobList.Length <= 0)
                {
                    return null;
                }

                string spText = "";
                if (
                       !csBase.GetSPToExecute(
                           "archViewSearchedJobsWrapper"
                           , "99999999999999999999", ref spText)
                   )
                {
                    return rc;
                }

                try
                {
                    // Get results
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(spText);
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@i_jobList", jobList);

                    rc = csBase.doSelectCommand(cmd);
                }
                catch (Exception)
                {
                }
                return rc;
            }
            #endregion
            #region Table Columns
            /// <summary>
            /// PinJob turns these member names into parameter names, so they must match the
            /// procedure's parameter names exactly.
            /// </summary>
            private enum Columns_PinJob
            {
                i_pinOrUnpin = 0,
                i_pinEndTime = 1,
                i_jobList = 2,
            }

            /// <summary>
            /// PinMedia turns these member names into parameter names, so they must match
            /// MMPinMedia's parameter names exactly.
            /// </summary>
            private enum Columns_PinMedia
            {
                i_expirationTime = 0,
                i_mediaList = 1,
                i_pinUnpin = 2,
            }
            #endregion
        }

        #endregion class csMedia
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    /// <summary>
    /// Preview-engine setup on the CommServe database: configures a client as preview engine,
    /// opens the content analyzer tunnel port between two clients, and reads the content
    /// analyzer cloud a user can reach.
    /// </summary>
    internal sealed class csPreviewEngine : csBase
    {
        internal csPreviewEngine() { }

        /// <summary>
        /// Configures the client as preview engine with the given data location through
        /// AppConfigurePreviewEngine. The procedure's error code and string are returned in the
        /// response; a failure of the command itself is reported as DB_UPDATE_FAILED.
        /// </summary>
        internal AppMsg.GenericResp ConfigurePreviewEngine(int clientId, string dataLocation)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            AppMsg.GenericResp resp = new AppMsg.GenericResp();

            logger.DebugLvl("csPreviewEngine::ConfigurePreviewEngine", 5, "Received params: clientId[{0}], dataLocation[{1}]", clientId, dataLocation);
            try
            {
                SqlCommand cmd = new SqlCommand("AppConfigurePreviewEngine");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_clientId", clientId);
                cmd.Parameters.AddWithValue("@i_dataLocation", dataLocation ?? string.Empty);

                SqlParameter errorCodeParam = new SqlParameter("@o_errorCode", SqlDbType.Int);
                errorCodeParam.Value = 0;
                errorCodeParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(errorCodeParam);

                SqlParameter errorMsgParam = new SqlParameter("@o_errorStr", SqlDbType.VarChar, 512);
                errorMsgParam.Value = string.Empty;
                errorMsgParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(errorMsgParam);

                doCommand(cmd);

                int dbErrorCode = 0;
                if (errorCodeParam.Value != null && errorCodeParam.Value != DBNull.Value)
                {
                    int.TryParse(errorCodeParam.Value.ToString(), out dbErrorCode);
                }
                resp.errorCode = dbErrorCode;
                resp.errorMessage = (errorMsgParam.Value != null && errorMsgParam.Value != DBNull.Value) ? errorMsgParam.Value.ToString() : string.Empty;

                if (resp.errorCode != 0)
                {
                    logger.DebugLvl("csPreviewEngine::ConfigurePreviewEngine", 1, "Configuring preview engine on client [{0}] failed with {1}:{2}", clientId, resp.errorCode, resp.errorMessage);
                }
            }
            catch (Exception e)
            {
                logger.logException("csPreviewEngine::ConfigurePreviewEngine", e);
                resp.errorCode = (int)dmError.ErrorCodes.DB_UPDATE_FAILED;
                resp.errorMessage = string.Format("Failed to configure preview engine on client [{0}]: {1}", clientId, e.Message);
            }
            return resp;
        }

        /// <summary>
        /// Sets up the content analyzer tunnel (tppm) port from the source client to the
        /// destination client through AppSetupCATppmPort. Returns the procedure's error code
        /// (0 on success), or -1 when the command fails.
        /// </summary>
        internal int SetupCATppmPort(int srcClientId, int destClientId, int caPortNo)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            int result = -1;

            logger.DebugLvl("csPreviewEngine::SetupCATppmPort", 5, "Received params: srcClientId[{0}], destClientId[{1}], caPortNo[{2}]", srcClientId, destClientId, caPortNo);
            try
            {
                SqlCommand cmd = new SqlCommand("AppSetupCATppmPort");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_srcClientId", srcClientId);
                cmd.Parameters.AddWithValue("@i_destClientId", destClientId);
                cmd.Parameters.AddWithValue("@i_caPortNo", caPortNo);

                SqlParameter errorCodeParam = new SqlParameter("@o_errorCode", SqlDbType.Int);
                errorCodeParam.Value = 0;
                errorCodeParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(errorCodeParam);

                if (doCommand(cmd))
                {
                    result = 0;
                    if (errorCodeParam.Value != null && errorCodeParam.Value != DBNull.Value)
                    {
                        int.TryParse(errorCodeParam.Value.ToString(), out result);
                    }
                }
                logger.DebugLvl("csPreviewEngine::SetupCATppmPort", result == 0 ? 5 : 1, "Tppm setup from client [{0}] to client [{1}] on port [{2}] returned [{3}]", srcClientId, destClientId, caPortNo, result);
            }
            catch (Exception e)
            {
                logger.logException("csPreviewEngine::SetupCATppmPort", e);
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Reads the content analyzer cloud for the user through DM2GetContentAnalyzerCloud, which
        /// returns the details as XML in its first cell. Returns null when nothing is found or the
        /// call fails.
        /// </summary>
        internal static ContentAnalyzerDetails GetContentAnalyzerCloud(int userId)
        {
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            ContentAnalyzerDetails details = null;

            logger.DebugLvl("csPreviewEngine::GetContentAnalyzerCloud", 5, "Received params: userId[{0}]", userId);
            try
            {
                SqlCommand cmd = new SqlCommand("DM2GetContentAnalyzerCloud");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@i_userId", userId);
                DataTable dTable = doSelectCommand(cmd);
                if (dTable != null && dTable.Rows != null && dTable.Rows.Count > 0 && dTable.Rows[0][0] != DBNull.Value)
                {
                    string xmlStr = Convert.ToString(dTable.Rows[0][0]);
                    if (!string.IsNullOrEmpty(xmlStr))
                    {
                        logger.DebugLvl("csPreviewEngine::GetContentAnalyzerCloud", 10, " Response [{0}]", xmlStr);
                        details = XMLHelper.ReadXml(xmlStr, new ContentAnalyzerDetails());
                    }
                }
                if (details == null)
                {
                    logger.DebugLvl("csPreviewEngine::GetContentAnalyzerCloud", 1, "No content analyzer cloud found for userId[{0}]", userId);
                }
            }
            catch (Exception e)
            {
                logger.DebugLvl("csPreviewEngine::GetContentAnalyzerCloud", 1, "Failed to execute DM2GetContentAnalyzerCloud");
                logger.logException("csPreviewEngine::GetContentAnalyzerCloud", e);
            }
            return details;
        }
    }
}

/*
 * Reads information-management job data from the database. GetInfoManagementJobStatus looks up
 * which stored procedure to run and calls it for one user; errors are logged and an empty table is
 * returned. GetCompletedLegalHoldJobList is static and runs a fixed query, appending job ids to a
 * list the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.Security;

namespace DM2WebDB.DorneNia {
  sealed class csInfoManagementJobs : csBase {
    internal csInfoManagementJobs( dbBase bdInst ) {
      // initialize some connection variables
      foreach (string k in bdInst.dmKeys()) {
        // Values are copied only at construction time, so keys added to bdInst later are not seen
        // here.
        this[k] = bdInst[k];
      }
    }

    internal DataTable GetInfoManagementJobStatus(String userGuid) {
      EvDebugDM2Wrapper ev = DM2WebLib.Utils.LogUtil.getLogger();

      DataTable dt = new DataTable();

      String spToCall = "";
      // When no procedure name resolves, no query runs and the caller gets an empty table with no
      // columns.
      if( !GetSPToExecute( "JMGetJobStatusForComplianceJobs", "99999999999999999999", ref spToCall ) )
        return dt;

      try {
        SqlCommand cmd = new SqlCommand(spToCall);
        cmd.CommandType = CommandType.StoredProcedure;

        cmd.Parameters.AddWithValue("@userguid", userGuid);
        // If this throws, dt keeps the empty table from above, so callers never receive null.
        dt = doSelectCommand(cmd);
      } catch (System.Exception e) {
        ev.Error("csInfoManagementJobs::GetInfoManagementJobStatus", "Failed to execute the command [" + spToCall + "].");
        ev.Error("csInfoManagementJobs::GetInfoManagementJobStatus", "Exception [{0}]. Error message ...\n\t{1}", e.GetType(), e.Message);
        ev.DebugLvl("csInfoManagementJobs::GetInfoManagementJobStatus", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
        if (e.InnerException != null) {
          ev.Error("csInfoManagementJobs::GetInfoManagementJobStatus", "InnerException is [{0}]. Error message ...\n\t{1}", e.InnerException.GetType(), e.InnerException.Message);
          ev.DebugLvl("csInfoManagementJobs::GetInfoManagementJobStatus", 3, "InnerException [{0}] stack trace \n{1}", e.InnerException.GetType(), e.InnerException.StackTrace);
        }
      }

      return dt;
    }

    //getting completed jobs list since CC view shows legal hold job which is completed
    internal static bool GetCompletedLegalHoldJobList(List<string> completedLegalHoldJobList)
    {
      EvDebugDM2Wrapper ev = DM2WebLib.Utils.LogUtil.getLogger();
      bool out_bFlag = false;
      try {
        DataTable dt = csBase.doSafeSelect("select jobId from JMJobStats where opType=64 and status = 2");
        if ( dt!=null && dt.Rows!=null && dt.Rows.Count>0 ) {
          foreach (DataRow dr in dt.Rows) {
            // A database NULL arrives as DBNull, which passes this check and adds an empty string.
            if (dr["jobId"] != null) {
              completedLegalHoldJobList.Add(dr["jobId"].ToString());
            }
          }
          // Ids are appended without clearing the list. An empty result returns false and leaves
          // the list unchanged. An exception also returns false, and the list may then be partly
          // filled.
          out_bFlag = true;
        }

      }catch(Exception e){
        ev.DebugLvl("csInfoManagementJobs::GetCompletedLegalHoldJobList", 1, e.Message);
      }
      return out_bFlag;
    }
  }
}  // DM2WebDB.DorneNia

using System.Data.Common;

using DM2ContentIndexingMsg;
using CVGuiMsg;

namespace DM2WebDB.dmInterface
{
    public interface IdmSchedule
    {
        // this function may not really belong to this interface
        // no need for actual dbtransaction,
        // since BP_SaveSchedulePolicy insert/delete queries may be be covered in the transaction.
        // these two methods are factored out, and could be placed in idmdownload.cs, and idmlegalhold.cs as needed
        // actually this function exists in idmdownload.cs as a copy.
        // returns schedule policy id upon success
        bool SubmitRestoreToScheduler(string userGUID, InsertPowerRstSearchPathReq rstRequest, StartPowerRstSearchReq finalMessage, ref int jobId, ref int lhJobId, bool shouldStartRestore);

        /// <summary>
        /// Returns an int id instead of a bool; the restoreType codes are not defined in this file.
        /// </summary>
        int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq rstRequest, string userGuid, int powerRestoreLimit, int restoreType);

        /// <summary>
        /// The overload with restoreType takes the same inputs and adds one, so both must stay
        /// consistent.
        /// </summary>
        ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq finalMessage,
                                          StartLegalHoldRestoreReq lhRestoreReq,
                                          bool isComplianceRestore,
                                          string userGuid,
                                          bool isFolderRestore);

        ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq finalMessage,
                                         StartLegalHoldRestoreReq lhRestoreReq,
                                         bool isComplianceRestore,
                                         string userGuid,
                                         bool isFolderRestore,
                                         int restoreType);

        /// <summary>
        /// Overload taking only the final message and the user.
        /// </summary>
        ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq finalMessage, string userGuid);


        // main function used by scheduler to write to DB
        int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq rstRequest);
    }
}

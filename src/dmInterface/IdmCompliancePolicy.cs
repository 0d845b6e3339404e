/*
 * Declares compliance director submission. It takes a request and options, returns the response
 * through an out parameter, and has a finalSubmission switch.
 */
namespace DM2WebDB.dmInterface
{
    public interface IdmCompliancePolicy
    {
        bool SubmitComplianceDirector(DM2ContentIndexingMsg.ComplianceDirector compDirectorReq, DM2ContentIndexingMsg.ComplianceOptions compOptions, out DM2ContentIndexingMsg.ComplianceDirectorResp resp, string userGuid, bool finalSubmission);

    }
}

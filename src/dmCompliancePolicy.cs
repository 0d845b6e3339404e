/*
 * Serves the compliance policy interface by building a fresh DorneNia.csCompliancePolicy from this
 * object for each call and forwarding submission, paging, update and bulk-job work to it. The
 * migration method is the only one with its own logic. It pages through legacy requests ten at a
 * time, decodes each stored XML into a SearchRequestOption, attaches a converted search request
 * and writes the re-encoded XML back by record id. A failing record does not stop the run; it only
 * lowers the returned exit code.
 */
using DM2ContentIndexingMsg;
using System;
using System.Data;
using DM2WebLib;
using DM2WebLib.Utils;
using XmlManagedMsg;


namespace DM2WebDB
{
    /// <summary>
    /// Entry point for compliance policy submission and legacy request migration; work is delegated
    /// to a DorneNia helper built from this object.
    /// </summary>
    public class dmCompliancePolicy : dbBase, DM2WebDB.dmInterface.IdmCompliancePolicy
    {
        public dmCompliancePolicy()
        {

        }

        /// <summary>
        /// Copies all keys from the source so the DorneNia helper inherits the same values.
        /// </summary>
        public dmCompliancePolicy(dbBase v)
        {
            foreach (string key in v.dmKeys())
            {
                this[key] = v[key];
            }
        }

        /// <summary>
        /// The factories return the interface type; the overload taking v copies its keys through
        /// the copying constructor.
        /// </summary>
        public static DM2WebDB.dmInterface.IdmCompliancePolicy instance()
        {
            return new dmCompliancePolicy();
        }

        public static DM2WebDB.dmInterface.IdmCompliancePolicy instance(dbBase v)
        {
            return new dmCompliancePolicy(v);
        }

        #region IdmComplianceDirectorSubmission Members

        public bool SubmitComplianceDirector(ComplianceDirector compDirectorReq, ComplianceOptions compOptions, out ComplianceDirectorResp resp, string userGuid, bool finalSubmission)
        {
            DorneNia.csCompliancePolicy CSClass = new DorneNia.csCompliancePolicy(this);
            return CSClass.SubmitComplianceDirector(compDirectorReq, compOptions, out resp, userGuid, finalSubmission);
        }

        /// <summary>
        /// Returns one page of rows starting at offset; the migration loop reads their xmlValue and
        /// id columns by name.
        /// </summary>
        public System.Data.DataTable getLegacyCompliancePolicyRequests(int offset, int pageSize)
        {
            DorneNia.csCompliancePolicy CSClass = new DorneNia.csCompliancePolicy(this);
            return CSClass.getLegacyCompliancePolicyRequests(offset, pageSize);
        }

        /// <summary>
        /// Keeps fetching pages at the current offset until a fetch comes back null or with no
        /// rows.
        /// </summary>
        public DM2WebLib.ProcessExitCode migrateLegacyCompliancePolicyRequests()
        {
            DataTable dt = null;

            DM2WebLib.ProcessExitCode ret = DM2WebLib.ProcessExitCode.SUCCESS;

            // offset grows only on failures, never per processed row: after a page of 10 with 2
            // failures the next fetch asks from offset 2, and after an all-successful page it asks
            // from the same offset again.
            int offset = 0;
            do
            {
                //1. Fetch all legacy 8.3 Search Requests from Compliance Policy
                dt = this.getLegacyCompliancePolicyRequests(offset, 10);
                // A null table counts as zero rows here and also ends the do-while.
                int totalRecords = (dt != null) ? dt.Rows.Count : 0;
                if (totalRecords > 0)
                {
                    LogUtil.getLogger().DebugLvl("dmQuery.migrateLegacyCompliancePolicyRequests", 2, "Retreived #{0} legacy compliance policy requests", totalRecords);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("dmQuery.migrateLegacyCompliancePolicyRequests", 2, "No legacy compliance policy requests found.", totalRecords);
                }
                //2. Convert 8.3 Search Request to 9.0 Search Request
                if (dt != null && dt.Rows.Count > 0)
                {
                    // One helper is shared by every row of this page.
                    DorneNia.csCompliancePolicy CSClass = new DorneNia.csCompliancePolicy(this);
                    int recordId = 0;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        try
                        {
                            // Reset per row so that a failure while reading xmlValue, before the
                            // id is parsed, skips the record-specific log line in the catch.
                            recordId = 0;
                            string encoded = string.Empty;
                            string xmlValue = dt.Rows[i][Columns.xmlValue.ToString()].ToString();
                            // A DBNull or non-numeric id throws here and is handled by the catch
                            // like any other row failure.
                            recordId = Convert.ToInt32(dt.Rows[i][Columns.id.ToString()]);
                            SearchRequestOption ob = new SearchRequestOption();
                            // ReadXml receives an empty instance and its result is cast back; a
                            // result of another type throws InvalidCastException into the catch.
                            ob = (SearchRequestOption)XMLDecoder.ReadXml(xmlValue, ob);
                            //Convert to 9.0 Search Query.

                            LogUtil.getLogger().DebugLvl("dmQuery.migrateLegacyCompliancePolicyRequests", 4, "Attempting Migrating Search Request for Compliance Policy record Id = [{0}].", recordId);
                            // The converted request is stored as searchReq90 on the existing
                            // searchRequest rather than replacing it, and the whole option is then
                            // re-encoded.
                            CVSearchReq v90searchQuery = (new SearchRequestConverter(ob.searchRequest)).getNewRequest();
                            ob.searchRequest.searchReq90 = v90searchQuery;
                            encoded = XMLHelper.encode(ob);
                            // A false return is handled like an exception: it marks the run
                            // WITH_ERRORS and advances offset.
                            bool updateSucceeded = CSClass.UpdateCompliancePolicyRequestOption(recordId, encoded);
                            if (updateSucceeded)
                            {
                                LogUtil.getLogger().DebugLvl("dmQuery.migrateLegacyCompliancePolicyRequests", 4, "Migrating Search Request to 9.0 format for Compliance Policy RecordId = [{0}] is successful.", recordId);
                            }
                            else
                            {
                                ret = DM2WebLib.ProcessExitCode.WITH_ERRORS;
                                offset++;
                                LogUtil.getLogger().DebugLvl("dmQuery.migrateLegacyCompliancePolicyRequests", 4, "Updating Migrated Search Request to 9.0 format for Compliance Policy RecordId = [{0}] ha failed", recordId);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed request stays unmigrated and is stepped over on the next page.
                            ret = DM2WebLib.ProcessExitCode.WITH_ERRORS;
                            offset++;
                            if (recordId > 0)
                            {
                                LogUtil.getLogger().DebugLvl("dmQuery.migrateLegacyCompliancePolicyRequests", 4, "Migrating Search Request to 9.0 format for Compliance Policy RecordId = [{0}] has failed", recordId);
                            }
                            LogUtil.getLogger().logException("dmQuery.migrateLegacyCompliancePolicyRequests", ex);
                        }
                    }
                }
            }
            while (dt != null && dt.Rows != null && dt.Rows.Count > 0);

            // SUCCESS only if every row of every page was decoded, converted and updated;
            // otherwise WITH_ERRORS.
            return ret;
        }

        public bool SubmitBulkJob(DM2ContentIndexingMsg.ComplianceDirector compDirectorReq, out DM2ContentIndexingMsg.ComplianceDirectorResp resp, int restoreType)
        {
            DorneNia.csCompliancePolicy CSClass = new DorneNia.csCompliancePolicy(this);
            return CSClass.SubmitBulkJob(compDirectorReq, out resp, restoreType);
        }

        #endregion
    }
}

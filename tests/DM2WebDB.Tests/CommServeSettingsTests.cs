/*
 * Tests the CommServe-side lookups (global parameters, delegates, monikers, time zones and
 * workflows) with no database server reachable. Some tests seed CacheImpl and check that the
 * seeded object comes back with no command logged. Others check the logged command text and the
 * failure result. Entries seeded under fixed keys are removed in finally blocks, so they cannot
 * leak into other tests that share the process-wide cache.
 */
using System;
using DM2ContentIndexingDataContract;
using DM2WebLib.DM2Cache;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// CommServe global parameters; time zones, monikers, delegates and web-API mapping;
    /// workflow details.
    /// </summary>
    public class CommServeSettingsTests
    {
        [Fact]
        public void GlobalParamLogsItsProcedureReturnsNullAndCachesTheMiss()
        {
            // A fresh name keeps the first read from hitting a miss marker cached by an earlier
            // read in the same process.
            string name = "TestParam_" + Guid.NewGuid().ToString("N");
            var param = new dmGlobalParam();
            object value = "unset";

            string log = TestLog.During(() => value = param.GetGlobalParam(name));
            Assert.Null(value);
            Assert.Contains("Executing [AppGetGlobalParam] with @i_paramName:[" + name + "]", log);

            // The miss is cached as a marker: the second read gives null without a database call.
            string again = TestLog.During(() => value = param.GetGlobalParam(name));
            Assert.Null(value);
            Assert.DoesNotContain("@i_paramName:[" + name + "]", again);
        }

        [Fact]
        public void DelegateInfoLogsTheBracedUserGuidAndReturnsNullWithoutTheServer()
        {
            string userGuid = Guid.NewGuid().ToString();
            object delegates = "unset";

            string log = TestLog.During(() => delegates = new dmDelegate().GetDelegateInfo(userGuid));
            Assert.Null(delegates);
            // The plain GUID is sent wrapped in braces.
            Assert.Contains("Executing [DM2GetDelegateList] with @i_userGUID:[{" + userGuid + "}]", log);
        }

        [Fact]
        public void MonikerNamesAreCachedPerTypeAndLocale()
        {
            var cached = new System.Collections.Generic.Dictionary<string, string> { { "Test", "Moniker" } };
            // The key format is MonikerNames_{type}_{locale}, here type 1 and locale 23, stored
            // under the eMoniker entity.
            CacheImpl.Add("MonikerNames_1_23", cached, CacheImpl.CacheEntity.eMoniker);
            try
            {
                Assert.Same(cached, new dmMoniker().GetMonikerNames((DM2ContentIndexingMsg.MonikerType)1, 23));
                // Type 12 with locale 3 has no cached entry, so the lookup reaches
                // GetSearchMonikerNames, and the failure escapes as an exception rather than a
                // null.
                string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => new dmMoniker().GetMonikerNames((DM2ContentIndexingMsg.MonikerType)12, 3)));
                Assert.Contains("Executing [GetSearchMonikerNames] with @i_monikerType:[12] , @i_localeId:[3]", log);
            }
            finally
            {
                CacheImpl.Remove("MonikerNames_1_23", CacheImpl.CacheEntity.eMoniker);
            }
        }

        [Fact]
        public void TimeZoneListIsServedFromTheCacheItWasStoredIn()
        {
            var cached = new TimeZoneList { timezones = new System.Collections.Generic.List<DM2TimeZone> { new DM2TimeZone { tzId = 61, timezoneStdName = "Test Zone" } } };
            // The whole list is stored under one fixed key, so a single entry serves every caller.
            CacheImpl.Add("DorneNiaTimeZone", cached, CacheImpl.CacheEntity.DORNENIA_ENTITY);
            try
            {
                TimeZoneList list = null;
                string log = TestLog.During(() => list = new dmTimeZone().GetListOfTimeZones());
                Assert.Same(cached, list);
                // No command naming SchedTimeZone appears, which shows the cached list was
                // returned without a query.
                Assert.DoesNotContain("SchedTimeZone", log);
            }
            finally
            {
                CacheImpl.Remove("DorneNiaTimeZone", CacheImpl.CacheEntity.DORNENIA_ENTITY);
            }
        }

        [Fact]
        public void WorkflowDetailsLogTheQueryForTheNameAndFailWithZeroIds()
        {
            string wfName = "TestWorkflow_" + Guid.NewGuid().ToString("N");
            int clientId = -1, workflowId = -1;
            bool found = true;

            string log = TestLog.During(() => found = new dmWorkflow().GetWorkFlowDetails(wfName, out clientId, out workflowId));
            Assert.False(found);
            // On failure both out values are set to 0, overwriting the -1 they held before the
            // call.
            Assert.Equal(0, clientId);
            Assert.Equal(0, workflowId);
            // The query takes the highest Version among the Status 1 deployments of the named
            // workflow definition.
            Assert.Contains("Executing [select TOP 1 clientId, WorkflowId from WF_Deploy where WorkflowId in (  select WorkflowId from WF_Definition where Name=@Name) AND Status=1 ORDER BY Version desc] with @Name:[" + wfName + "]", log);
        }
    }
}

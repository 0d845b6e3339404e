/*
 * Tests the dispatch in DbHelper from a message id to its database handler, and the AppMgr
 * stored-procedure bridge, with no server reachable. Handlers get NameValueMaps built from
 * name/value pairs. The tests check either the logged command or the input-validation error a
 * handler throws before it queries.
 */
using System;
using AppMsg;
using DM2WebLib.Utils;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Message-id dispatch to the database handlers and the AppMgr stored-procedure bridge.
    /// </summary>
    public class DispatchTests
    {
        private static NameValueMaps Input(params string[] nameValues)
        {
            var input = new NameValueMaps();
            // Reads names and values in pairs, and an odd last name with no value is ignored.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                input.AddValue(nameValues[i], nameValues[i + 1]);
            }
            return input;
        }

        [Fact]
        public void MailboxesByPreviewStatusReachesItsProcedureWithTheInputValues()
        {
            string guid1 = Guid.NewGuid().ToString(), guid2 = Guid.NewGuid().ToString();
            NameValueMaps input = Input(DbHelper.DbInOutParam.SubclientId, "7",
                                        DbHelper.DbInOutParam.MailboxGuids, guid1 + "," + guid2,
                                        DbHelper.DbInOutParam.PreviewStatus, "1");

            string log = TestLog.During(() => Assert.ThrowsAny<Exception>(() => DbHelper.InvokeHandler(DbHelper.DbMessageId.MailboxesByPreviewStatus, input)));
            // Each input name maps to its own procedure parameter, and the procedure name is
            // logged inside a second pair of brackets.
            Assert.Contains("Executing [[AppGetMailboxByPreviewStatus]] with @i_subclientid:[7] , @i_mailboxGuids:[" + guid1 + "," + guid2 + "] , @i_previewEnabled:[1]", log);
        }

        [Theory]
        [InlineData(DbHelper.DbMessageId.LastActivePreviewPath, "SubclientId", "7", "SMTPs input is missing")]
        [InlineData(DbHelper.DbMessageId.DataSourceProperty, "DataSourceId", "0", "DataSourceId [0] is missing or not valid")]
        [InlineData(DbHelper.DbMessageId.CoresInfo, "CloudId", "3", "Core names not supplied")]
        [InlineData(DbHelper.DbMessageId.IndexScalingJobResult, "CloudId", "3", "Scale job result not supplied")]
        [InlineData((DbHelper.DbMessageId)99, "CloudId", "3", "MessageId: [99] does not exists in DBHandlerMap")]
        public void DispatchTableReachesEachHandler(DbHelper.DbMessageId messageId, string name, string value, string expectedError)
        {
            // Each row gives an input the handler accepts but leaves out or invalidates the value
            // it needs, so the CustomException message shows which handler ran. Id 99 is not in
            // the map at all.
            CustomException error = Assert.Throws<CustomException>(() => DbHelper.InvokeHandler(messageId, Input(name, value)));
            Assert.Equal(expectedError, error.Message);
        }

        [Fact]
        public void AppMgrBridgeFailureThrowsAfterLoggingTheRequest()
        {
            string request = "<TestReq id=\"" + Guid.NewGuid().ToString("N") + "\"/>";
            string reply = "unset";

            string log = TestLog.During(() => Assert.Throws<ArgumentException>(() => DbHelper.ExecuteAppMgrSP(42, request, ref reply)));
            Assert.Contains("InputXml " + request, log);
            // The reply is reset to empty before the failure is thrown.
            Assert.Equal(string.Empty, reply);
        }
    }
}

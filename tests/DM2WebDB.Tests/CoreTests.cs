/*
 * Covers assorted data-layer helpers. Some tests reach the database through the factory, the
 * connection map or the sync-upload records and check their failure paths with no server. The rest
 * cover pure helpers for encryption, currency symbols, DataRow reads and log formatting, which run
 * without a database.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using DM2WebDB.Cloud;
using DM2WebDB.dmInterface;
using Xunit;

namespace DM2WebDB.Tests
{
    public class CoreTests
    {
        [Fact]
        public void EntityTokenListLogsItsProcedureAndReturnsNullWithoutTheServer()
        {
            object tokens = "unset";
            // The factory returns a base object that is cast to its interface, and the call fixes
            // locale 1 and options 0.
            string log = TestLog.During(() => tokens = ((IdmEntityToken)dbFactory.getDBBase(DBObject.dmEntityToken)).getEntityTokenList());
            Assert.Null(tokens);
            Assert.Contains("Executing [AppCIEntityTokenList] with @localeId:[1] , @options:[0]", log);
        }

        [Fact]
        public void ConnectionMapLoadsItsConfigurationAndRethrowsTheFailureWithoutTheServer()
        {
            var lookup = new dmSearchParameter();
            lookup["DM2"] = new System.Collections.Generic.List<string> { "primary" };
            TypeInitializationException failure = null;
            // The connection configuration is loaded during type initialization, so the
            // SqlException reaches the caller wrapped in a TypeInitializationException.
            string log = TestLog.During(() => failure = Assert.Throws<TypeInitializationException>(() => new connectionMap(lookup).GetDBConnectionString()));
            Assert.IsType<System.Data.SqlClient.SqlException>(failure.InnerException);
            Assert.Contains("exec sp_dm2_GetConnectionConfig", log);
        }

        [Fact]
        public void SyncUploadBackupCheckLogsItsQueryAndReportsNotBackedUpWithoutTheServer()
        {
            bool complete = true;
            string log = TestLog.During(() => complete = new dmSyncUploadInfo().IsBackupComplete(@"C:\edge\cache\file-7.dat"));
            Assert.False(complete);
            // Backup completion is the 0x400 bit of flag. The regular string literal with doubled
            // backslashes matches the single backslashes of the verbatim path passed in.
            Assert.Contains("SELECT 1 FROM SYNCUPLOADINFO WITH (NOLOCK) WHERE localpath = @localPath AND (flag & 0x400 = 0x400)] with @localPath:[C:\\edge\\cache\\file-7.dat]", log);
        }

        [Fact]
        public void SyncInfoDeleteSkipsEmptyListsAndSendsIdsAsOneList()
        {
            // An empty list returns true at once, without a database call.
            Assert.True(new dmSyncUploadInfo().DeleteSyncInfoByIds(new System.Collections.Generic.List<int>()));
            string log = TestLog.During(() => Assert.Throws<System.Data.SqlClient.SqlException>(() => new dmSyncUploadInfo().DeleteSyncInfoByIds(new System.Collections.Generic.List<int> { 4, 9, 15 })));
            // The three ids go out as one comma-joined parameter, not as one command per id.
            Assert.Contains("with @i_Ids:[4,9,15]", log);
        }

        [Fact]
        public void CryptoHelperRoundTripsAndDependsOnItsKeys()
        {
            var helper = new CryptoHelper();
            Assert.True(helper.init());
            byte[] cipher = helper.EncryptStringToBytes("review set 42");
            // Decrypting with the same helper restores the original text.
            Assert.Equal("review set 42", helper.DecryptStringFromBytes(cipher));

            // Null token and secret fall back to the default keys; the IV is fixed, so the same
            // text gives the same bytes.
            var defaults = new CryptoHelper();
            Assert.True(defaults.init(null, null));
            Assert.Equal(cipher, defaults.EncryptStringToBytes("review set 42"));

            var single = new CryptoHelper();
            Assert.True(single.init("SECRET_PLACEHOLDERTOKEN_PLACEHOLDER"));
            Assert.Equal(cipher, single.EncryptStringToBytes("review set 42"));

            var other = new CryptoHelper();
            Assert.True(other.init("token", "another secret"));
            // A different token and secret give different bytes for the same text.
            Assert.NotEqual(cipher, other.EncryptStringToBytes("review set 42"));
            // A single null argument makes init fail, unlike the two-null call above, which falls
            // back to the default keys.
            Assert.False(new CryptoHelper().init(null));
        }

        [Fact]
        public void ThirdPartyLoginCryptoRoundTripsAndDependsOnItsKeys()
        {
            var helper = new CryptoHelperForThirdPartyLogins();
            Assert.True(helper.init());
            byte[] cipher = helper.EncryptStringToBytes("saml user");
            Assert.Equal("saml user", helper.DecryptStringFromBytes(cipher));

            var other = new CryptoHelperForThirdPartyLogins();
            Assert.True(other.init("token", "another secret"));
            Assert.NotEqual(cipher, other.EncryptStringToBytes("saml user"));
        }

        [Fact]
        public void CurrencySymbolsComeFromTheCulturesAndUnknownCodesStayCodes()
        {
            Assert.Equal("€", CurrencyCodeMapper.GetSymbol("EUR"));
            // A code with no known symbol comes back unchanged, instead of empty or as an
            // exception.
            Assert.Equal("XYZ", CurrencyCodeMapper.GetSymbol("XYZ"));
        }

        [Fact]
        public void GetValueDefReadsTheColumnOrFallsBackToTheDefault()
        {
            var table = new DataTable();
            table.Columns.Add("cloudId", typeof(int));
            DataRow row = table.Rows.Add(7);
            Assert.Equal(7, row.GetValueDef("cloudId", -1));
            // A missing column yields the default instead of the ArgumentException that the
            // DataRow indexer throws.
            Assert.Equal(-1, row.GetValueDef("missing", -1));
        }

        [Fact]
        public void LoggedStringsLoseTabsAndLineBreaks()
        {
            // Carriage returns, line feeds and tabs are removed rather than replaced with spaces,
            // so "<a>\r\n\tb</a>\n" becomes "<a>b</a>".
            Assert.Equal("<a>b</a>", dbBase.FormatStringForLogging("<a>\r\n\tb</a>\n"));
        }
    }
}

/*
 * Tests the raw and typed setting reads of dmSetting against the settings cache and an unreachable
 * database. Command builds the exact log text of a setting query. Tests use it to assert whether a
 * read reached the database or was served from a value seeded in SETTINGS_LIST_CACHE.
 */
using System;
using DM2WebLib.DM2Cache;
using Xunit;

namespace DM2WebDB.Tests
{
    /// <summary>DM2 settings (dmSetting over sqlSetting) and the typed getters built on them.</summary>
    public class DM2SettingsTests
    {
        private static string Unique(string prefix)
        {
            // A fresh suffix keeps each setting name clear of the cache entries other tests
            // create.
            return prefix + "_" + Guid.NewGuid().ToString("N");
        }

        private static string Command(string settingName)
        {
            return "Executing [sp_dm2_GetSetting] with @i_SettingName:[" + settingName + "]";
        }

        [Fact]
        public void GetSettingLogsItsProcedureAndReturnsNullWithoutTheServer()
        {
            string name = Unique("TestSetting");
            object value = "unset";
            string log = TestLog.During(() => value = new dmSetting().GetSetting(name));
            Assert.Null(value);
            Assert.Contains(Command(name), log);
        }

        [Fact]
        public void TypedGettersFallBackToTheirDefaultsAndAskTheDatabaseAgainAfterAFailure()
        {
            // A failed read is not cached, so the second getter asks the database again.
            string name = Unique("TestUnreachable");
            int number = 0;
            bool flag = false;
            string log = TestLog.During(() =>
            {
                number = dmSetting.GetSettingIntValue(name, 17);
                flag = dmSetting.GetSettingBoolValue(name, true);
            });
            Assert.Equal(17, number);
            Assert.True(flag);
            // Splitting on the command text gives one more piece than it has occurrences, so 2
            // means each getter queried once.
            Assert.Equal(2, log.Split(new[] { Command(name) }, StringSplitOptions.None).Length - 1);
        }

        /// <summary>
        /// Values that fail to parse fall back to the default. " 42x" fails as an int and gives -7,
        /// "-1" is out of range for ulong and gives 7, and "##" is more than one char and gives
        /// '_'. For bool, "1" reads as true.
        /// </summary>
        [Theory]
        [InlineData("int", "42", "42")]
        [InlineData("int", " 42x", "-7")]
        [InlineData("int", "CV0X12NULLCV0X12VALUECV0X12", "-7")] // the marker GetSetting caches for a setting the database lacks
        [InlineData("ulong", "18446744073709551615", "18446744073709551615")]
        [InlineData("ulong", "-1", "7")]
        [InlineData("bool", "False", "False")]
        [InlineData("bool", "1", "True")]
        [InlineData("char", "#", "#")]
        [InlineData("char", "##", "_")]
        [InlineData("integer", "12", "12")]
        [InlineData("integer", "twelve", "-7")]
        [InlineData("integer", "CV0X12NULLCV0X12VALUECV0X12", "-7")]
        public void TypedGettersParseTheCachedValueOrReturnTheDefault(string type, string cached, string expected)
        {
            string name = Unique("TestTyped");
            // Settings are cached under the bare setting name.
            CacheImpl.Add(name, cached, CacheImpl.CacheEntity.SETTINGS_LIST_CACHE);
            string actual = null;
            string log = TestLog.During(() =>
            {
                switch (type)
                {
                    case "int": actual = dmSetting.GetSettingIntValue(name, -7).ToString(); break;
                    case "ulong": actual = dmSetting.GetSettingUlongValue(name, 7).ToString(); break;
                    case "bool": actual = dmSetting.GetSettingBoolValue(name, true).ToString(); break;
                    case "char": actual = dmSetting.GetSettingCharValue(name, '_').ToString(); break;
                    default: actual = dmSetting.GetIntegerDMSetting(name, -7).ToString(); break;
                }
            });
            Assert.Equal(expected, actual);
            // No query is logged, so every row, including the fallbacks, is decided from the
            // cached string alone.
            Assert.DoesNotContain(Command(name), log);
        }
    }
}

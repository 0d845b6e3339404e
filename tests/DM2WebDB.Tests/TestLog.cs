using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DM2WebDB.Tests
{
    /// <summary>
    /// Points the library at tests.settings (every database unreachable, log level 5) and reads
    /// back what a job wrote to the log.
    /// </summary>
    internal static class TestLog
    {
        [ModuleInitializer]
        internal static void UseTestSettings()
        {
            Environment.SetEnvironmentVariable("DM2WEBDB_SETTINGS", Path.Combine(AppContext.BaseDirectory, "tests.settings"));
        }

        /// <summary>The log written while the action ran (other tests' lines may be mixed in).</summary>
        internal static string During(Action action)
        {
            string path = DM2WebLib.dmConf.LogFilePath;
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;
            action();
            using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}

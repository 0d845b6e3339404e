/*
 * A TextWriter that buffers every string and character range written to it in memory. It writes
 * nothing until disposed, and then emits the whole text as one level-5 debug entry tagged with the
 * function name.
 */
using System;
using System.IO;
using System.Text;
using DM2WebLib.Utils;

namespace DM2WebDB.DownloadCenter
{
    public class LinqLogger : TextWriter, IDisposable
    {
        public override Encoding Encoding
        { get { return Encoding.UTF8; } }
        private StringBuilder logData = new StringBuilder();
        private string function = string.Empty;

        /// <summary>
        /// Private, so every instance must be given the function name used to tag the log entry.
        /// </summary>
        private LinqLogger() { }
        public LinqLogger(string function)
        {
            this.function = function;
        }
        override public void Write(char[] buffer, int index, int count)
        {
            logData.Append(new String(buffer, index, count));
        }
        override public void Write(string value)
        {
            logData.Append(value);
        }
        /// <summary>
        /// Explicit re-implementation: only disposal through IDisposable, such as a using block,
        /// logs; calling the inherited public Dispose directly does not.
        /// </summary>
        void IDisposable.Dispose()
        {
            LogUtil.getLogger().DebugLvl(function, 5, logData.ToString());
        }
    }
}

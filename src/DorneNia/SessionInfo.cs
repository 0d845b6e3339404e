/*
 * Holds one cached web session: owner, client host, location, web console URL, last access time in
 * Unix seconds, and an idle timeout in minutes. Clone gives a copy that callers can edit and then
 * swap into the session map, so the stored instance is not changed in place.
 */
namespace DM2WebDB.DorneNia
{
    public class SessionInfo
    {
        public string Location { get; set; }

        public int UserId { get; set; }

        public int LastAccessTime { get; set; }

        public string UserName { get; set; }

        public string ClientHostName { get; set; }

        public string SessionGuid { get; set; }

        public string WebConsoleUrl { get; set; }

        private double timeout = 0;
        /// <summary>
        /// Converts the minute-based timeout for expiry checks; for example, a Timeout of 30 gives
        /// 1800.
        /// </summary>
        public double TimeoutInSeconds
        {
            get { return this.timeout * 60; }
        }

        public double Timeout
        {
            get { return this.timeout; }
            set
            {
                this.timeout = value;
            }
        }

        public SessionInfo Clone()
        {
            return new SessionInfo
            {
                ClientHostName = ClientHostName,
                LastAccessTime = LastAccessTime,
                SessionGuid = SessionGuid,
                Timeout = Timeout,
                UserId = UserId,
                UserName = UserName,
                Location = Location,
                WebConsoleUrl = WebConsoleUrl
            };
        }
    }
}

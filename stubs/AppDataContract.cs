// Stand-in for the AppDataContract namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace AppDataContract
{
    public partial class AppUrlConvertion
    {
        public string shortURL { get; set; }
        public int userId { get; set; }
        public string longURL { get; set; }
    }

    public partial class SessionDetail
    {
        public string guid { get; set; }
        public int lastAccesstime { get; set; }
        public string location { get; set; }
    }

    public partial class UpdateSessionDetailsRequest
    {
        public List<AppDataContract.SessionDetail> sessionDetails { get; set; } = new List<AppDataContract.SessionDetail>();
    }
}

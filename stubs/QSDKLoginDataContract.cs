// Stand-in for the QSDKLoginDataContract namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace QSDKLoginDataContract
{
    public partial class QAllTokenInfo
    {
        public List<QSDKLoginDataContract.QLoginTokenInfo> tokenInfo { get; set; } = new List<QSDKLoginDataContract.QLoginTokenInfo>();
    }

    public partial class QLoginTokenInfo
    {
        public string userName { get; set; }
        public string sessionId { get; set; }
        public string dorneNiaer { get; set; }
        public string csClientName { get; set; }
    }
}

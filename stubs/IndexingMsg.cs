// Stand-in for the IndexingMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace IndexingMsg
{
    public partial class GetIndexingVersionReq
    {
    }

    public partial class GetIndexingVersionResp
    {
    }

    public partial class IdxArchiveFileInfoList
    {
    }

    public partial class ModifyIndexServerForCIReq
    {
    }
}

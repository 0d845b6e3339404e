// Stand-in for the DM2WebLib.AuthManager namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace DM2WebLib.AuthManager
{
    public partial class CommCellAuthManager
    {
        public enum CvBitMaskPermissions
        {
            CV_EV_ANALYTICS_EDIT_OPS_EXPORT_PERMISSION = 1,
            CV_EV_ANALYTICS_READ_PERMISSION,
            CV_EV_ANALYTICS_VIEW_AND_EDIT_OPS_PERMISSION,
            CV_EV_EDIT_PERMISSION,
            CV_EV_READ_PERMISSION,
            EV_ENABLE_EXPORT_PERMISSION,
        }
        public uint CV_EV_EDIT_PERMISSION { get; set; }
        public uint CV_EV_ANALYTICS_VIEW_AND_EDIT_OPS_PERMISSION { get; set; }
        public uint EV_ENABLE_EXPORT_PERMISSION { get; set; }
        public uint CV_EV_ANALYTICS_EDIT_OPS_EXPORT_PERMISSION { get; set; }
        public uint CV_EV_READ_PERMISSION { get; set; }
        public uint CV_EV_ANALYTICS_READ_PERMISSION { get; set; }
    }
}

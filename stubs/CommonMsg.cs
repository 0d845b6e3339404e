// Stand-in for the CommonMsg namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace CommonMsg
{
    public enum OperationType
    {
        NONE,
        O_CREATED,
        O_INSTALLEDPACKAGEORUPDATE,
        REMOVE,
        CLOUD_CREATE,
    }

    public partial class UserPassword
    {
        public int passwordEncryptionType { get; set; }
        public string userName { get; set; }
        public byte[] password { get; set; }
    }
}

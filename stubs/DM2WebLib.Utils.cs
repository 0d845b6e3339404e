// Stand-in for the DM2WebLib.Utils namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace DM2WebLib.Utils
{
    public partial class CVConstants
    {
        public enum QSearchProviderSubType
        {
            Circular_Aggregation,
            Virtual_Cloud,
        }
        public DM2ContentIndexingMsg.SearchProviderSubType Circular_Aggregation { get; set; }
        public DM2ContentIndexingMsg.SearchProviderSubType Virtual_Cloud { get; set; }
    }

    public enum CommcellDebugLevels
    {
        CommcellNone = 0,
        CommcellHigh = 1,
        CommcellMedium = 3,
        CommcellLow = 5,
    }

    public class CustomException : Exception
    {
        public CustomException(int errorCode, string message) : base(message)
        {
            this.errorCode = errorCode;
        }

        public int errorCode { get; private set; }
    }

    public partial class CvEventUsers
    {
        public List<DM2ContentIndexingDataContract.CvEventUser> users { get; set; } = new List<DM2ContentIndexingDataContract.CvEventUser>();
    }

    public enum DBG_LEVEL
    {
        DBG_WARN = 1,
        DBG_INV = 2,
        DBG_OBJ = 3,
        DBG_DATA = 5,
    }

    public enum ESearchErrCode
    {
        SUCCESS,
        SERR_NODE_SERVICE_USER_PERMISSION_FAILED,
        SERR_INTERNAL_GENERAL_ERROR,
        SERR_NODE_SERVICE_OP_FAILED,
        SERR_ROLE_SERVICE_OP_FAILED,
        SERR_DATASOURCE_OP_NO_RESULT,
    }

    public static partial class ErrorCode
    {
        public const int EINVALIDINPUT = 22;
        public const int EDLP_SQL_QUERY = 1009;
    }

    public static class EvLogLevelConst
    {
        public const int EvLOGERROR = 1;
        public const int EvLOGFUNCENTRY = 2;
        public const int EvLOGDEBUG = 3;
        public const int EvLOGCODEDEBUG = 5;
        public const int EvLOGCODEPROFILING = 10;
    }

    [Flags]
    public enum ExchangeServerDisplayMode
    {
        None = 0,
        MailStores = 1,
        Indexes = 2,
        OnlyJournalIndex = 4,
    }

    public enum MessageCode
    {
        MC_GetPackagesCountFailed = 1,
        MC_PackageNameNotFoundInRepository,
        MC_Generic,
        MC_PackageRepositoryAddFailed,
        MC_OperationSucceeded,
        MC_FixPackageRepositoryAddFailed,
        MC_SmallCacheServerExists,
        MC_RepositoryNameExists,
        MC_UniqueServerExists,
        MC_UniqueServerPathExists,
        MC_UniqueServerFQDNExists,
        MC_ServerIPNotMatching,
        MC_ServerOfTypeAlreadyExists,
    }

    public partial class NameValue
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public enum PriorityLevel
    {
        Priority_1 = 1,
        Priority_3 = 3,
        Priority_4 = 4,
        Priority_5 = 5,
        Priority_10 = 10,
    }

    public enum debuglevel
    {
        CVD_TRACE = 5,
        CVD_DBOP = 5,
        CVD_TRACE_2 = 10,
    }

    public partial class dmError
    {
        public enum ErrorCodes
        {
            DB_QUERY_FAILED = 1,
            DB_UPDATE_FAILED,
            FETCH_STORE_CATEGORIES_FAILED,
            NO_DATA_FOUND,
            STORE_CATEGORIES_QUERY_FAILED,
        }
        public int DB_QUERY_FAILED { get; set; }
        public int DB_UPDATE_FAILED { get; set; }
        public int STORE_CATEGORIES_QUERY_FAILED { get; set; }
        public int NO_DATA_FOUND { get; set; }
        public int FETCH_STORE_CATEGORIES_FAILED { get; set; }
    }
}

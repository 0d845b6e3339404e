// Stand-in for the ErrorMessageFramework.ErrorCode namespace of the product's other assemblies, which are not available here.
// Generated from the members DM2WebDB calls; data contracts are plain properties.
using System;
using System.Collections.Generic;

namespace ErrorMessageFramework.ErrorCode
{
    public static class ErrorCodeConstants
    {
        public enum GEN_OPERATION_CODE
        {
            GEN_EXCEPTION = 1,
            NULL_RESPONSE = 2,
        }

        public enum CATEGORY_OPERATION_CODE
        {
            CATEGORY_SAVE_FAILED = 101,
        }

        public enum SUB_CATEGORY_OPERATION_CODE
        {
            SUB_CATEGORY_SAVE_FAILED = 201,
        }

        public enum PACKAGE_OPERATION_CODE
        {
            PACKAGE_SAVE_FAILED = 301,
        }
    }
}

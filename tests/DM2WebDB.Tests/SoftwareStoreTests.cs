/*
 * GetStoreCategories returns a response rather than throwing when its query fails, and the
 * response carries STORE_CATEGORIES_QUERY_FAILED. The two log fragments identify which category
 * query was run.
 */
using DM2WebDB.SoftwareStore;
using Xunit;

namespace DM2WebDB.Tests
{
    public class SoftwareStoreTests
    {
        [Fact]
        public void GetStoreCategoriesRunsItsCategoryQueryAndReportsItsFailure()
        {
            AppMsg.DCSaveLookupEntityResp categories = null;
            string log = TestLog.During(() => categories = new dmSoftwareStore().GetStoreCategories());
            // The failed query keeps its own code rather than the no-rows one.
            Assert.Equal((int)DM2WebLib.Utils.dmError.ErrorCodes.STORE_CATEGORIES_QUERY_FAILED, categories.errorDetail.errorCode);
            // The query is matched by its opening and its WHERE clause, not as one whole
            // statement.
            Assert.Contains("csBase::doSelectCommand exec SELECT C.CategoryId, C.CategoryName, ISNULL(S.SubCategoryId, 0) AS SubCategoryId,", log);
            Assert.Contains("WHERE P.CategoryId IS NOT NULL OR E2.EntityId IS NOT NULL", log);
        }
    }
}

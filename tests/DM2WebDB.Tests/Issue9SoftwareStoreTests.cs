using DM2WebDB.SoftwareStore;
using Xunit;

namespace DM2WebDB.Tests
{
    public class Issue9SoftwareStoreTests
    {
        [Fact]
        public void GetStoreCategoriesRunsItsCategoryQueryAndReportsNoData()
        {
            AppMsg.DCSaveLookupEntityResp categories = null;
            string log = TestLog.During(() => categories = new dmSoftwareStore().GetStoreCategories());
            // The failed query's code is overwritten by the no-rows branch, as the code notes.
            Assert.Equal((int)DM2WebLib.Utils.dmError.ErrorCodes.NO_DATA_FOUND, categories.errorDetail.errorCode);
            Assert.Equal("Categories and subcategories not found", categories.errorDetail.errorMessage);
            Assert.Contains("csBase::doSelectCommand exec SELECT C.CategoryId, C.CategoryName, ISNULL(S.SubCategoryId, 0) AS SubCategoryId,", log);
            Assert.Contains("WHERE P.CategoryId IS NOT NULL OR E2.EntityId IS NOT NULL", log);
        }
    }
}

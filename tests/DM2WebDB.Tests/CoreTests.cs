using DM2WebDB.dmInterface;
using Xunit;

namespace DM2WebDB.Tests
{
    public class CoreTests
    {
        [Fact]
        public void EntityTokenListLogsItsProcedureAndReturnsNullWithoutTheServer()
        {
            object tokens = "unset";
            string log = TestLog.During(() => tokens = ((IdmEntityToken)dbFactory.getDBBase(DBObject.dmEntityToken)).getEntityTokenList());
            Assert.Null(tokens);
            Assert.Contains("Executing [AppCIEntityTokenList] with @localeId:[1] , @options:[0]", log);
        }
    }
}

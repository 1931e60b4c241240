/*
 * Desk.EmployeeLogin(2) must reach the Gh desk with code "1" and leave employee 0000 in
 * TenantInfoCache.
 */
using RenlaDex.common.cache;
using Xunit;

namespace RenlaDex.Tests
{
    [Collection("db")]
    public class DeskSmokeTests
    {
        [Fact]
        public void EmployeeLoginReachesTheGhDesk()
        {
            var res = Desk.EmployeeLogin(2);
            Assert.Equal("1", res.Code);
            Assert.Equal("0000", TenantInfoCache.Employee.EmployeeCode);
        }
    }
}

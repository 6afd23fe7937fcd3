using DRATETIX.Portable;
using Xunit;

namespace DRATETIX.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithNoStoredStateTheAppStartsOnTheSignInPage()
        {
            using (var app = new AppHarness())
            {
                Assert.IsType<LoginPage>(app.Launch());
            }
        }
    }
}

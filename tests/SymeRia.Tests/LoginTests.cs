using Xunit;

namespace SymeRia.Tests
{
    public class LoginTests : PhoneTest
    {
        [Fact]
        public void LogInShowsTheScheduleTab()
        {
            var screen = LogIn();
            Assert.Contains("Schedule", screen);
        }
    }
}

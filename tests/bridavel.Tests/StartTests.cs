using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bridavel.Tests
{
    public class StartTests
    {
        [Fact]
        public void SignedOutStartShowsTheWelcomeScreen()
        {
            using var device = new DeviceSession();
            Assert.True(device.Shows("Welcome"), device.Screen);
            Assert.True(device.Shows("Skip for now"), device.Screen);
        }
    }
}

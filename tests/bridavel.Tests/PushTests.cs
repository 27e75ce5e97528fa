/*
 * Checks push handling. A push sent while the app is closed shows a notification that reopens the
 * app on the Recipes tab. The token from the data folder's instance-id file reaches the log file.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace bridavel.Tests
{
    public class PushTests
    {
        [Fact]
        public void APushMessageShowsANotificationThatOpensTheApp()
        {
            using var device = new DeviceSession().SkipToTabs();
            device.Back();
            Assert.True(device.Shows("(the app is closed)"), device.Screen);

            // The notification shows the text after the '|'. Tapping it reopens the app, and the
            // notification is gone.
            device.Do("push Offer|Ten new recipes today");
            Assert.True(device.Shows("(notification) ZennoVex: Ten new recipes today"), device.Screen);
            device.Tap("(notification)");
            Assert.True(device.Shows("[tab] Recipes (selected)"), device.Screen);
            Assert.False(device.Shows("(notification)"), device.Screen);
        }

        [Fact]
        public void TheRefreshedTokenIsWrittenToTheLog()
        {
            using var device = new DeviceSession();
            var logcat = Path.Combine(device.DataDir, "logcat.txt");
            var token = File.ReadAllText(Path.Combine(device.DataDir, "instance-id.txt")).Trim();
            // Polls the log file every 100 ms, at most 50 times (about five seconds), until the
            // token line appears.
            for (var wait = 0; wait < 50 && !File.ReadAllText(logcat).Contains("Refreshed token: "); wait++) Thread.Sleep(100);
            Assert.Contains("Refreshed token: " + token, File.ReadAllText(logcat));
        }
    }
}

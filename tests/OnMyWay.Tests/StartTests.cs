/*
 * Checks, through the text a PhoneRun prints, that a fresh start shows the main page with its
 * three sections and every switch off, stores false for animation and notify, and that the About
 * entries for review and share print their markers.
 */
using Common;
using Common.Resources;
using Xunit;

namespace OnMyWay.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_StoresTheDefaultsAndShowsTheMainPage()
        {
            // Started holds the text printed once the app has started, before any command is
            // typed.
            using (var run = new PhoneRun())
            {
                Assert.StartsWith("== MainPage ==", run.Started);
                Assert.Contains("\"Records\"", run.Started);
                Assert.Contains("\"Settings\"", run.Started);
                Assert.Contains("\"About\"", run.Started);
                Assert.Contains("TaskToggleSwitch \"Auto record\" [off]", run.Started);
                // Notify starts disabled because Auto record is off; checking the task switch
                // enables it.
                Assert.Contains("NotifyToggleSwitch \"Notify\" [off] [disabled]", run.Started);
                Assert.Contains("AnimationToggleSwitch \"Animation\" [off]", run.Started);
                // Without stored values both would read true.
                Assert.False(SettingsUtil.GetAnimationEnabled());
                Assert.False(SettingsUtil.GetNotifyEnabled());
            }
        }

        [Fact]
        public void Review_OpensTheStoreReview()
        {
            using (var run = new PhoneRun())
            {
                Assert.Contains("[review]", run.Do("tap " + StringLibrary.AboutReview));
            }
        }

        [Fact]
        public void Share_SharesTheLinkWithItsMessage()
        {
            using (var run = new PhoneRun())
            {
                // The share line joins title, message and link with " | ", so this fixes both
                // their order and their separators.
                Assert.Contains("[share] OnMyWay | " + StringLibrary.AboutShareMsg + " | http://windowsphone.com/s?appid=YOUR_APP_ID", run.Do("tap " + StringLibrary.AboutShare));
            }
        }
    }
}

/*
 * Drives the main page's three switches and the background agent through PhoneRun commands: check
 * and uncheck a switch, gps to set or remove a position, an empty line to let time pass, and agent
 * to run the scheduled task once. Each test checks the printed text together with what is left in
 * settings, the scheduled action service and the location database, and Restart shows that switch
 * states survive a fresh start.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Common;
using Common.Database;
using Common.Resources;
using Microsoft.Phone.Scheduler;
using Xunit;

namespace OnMyWay.Tests
{
    public class SwitchesTests
    {
        [Fact]
        public void AutoRecord_SchedulesTheAgentAndRemovesIt()
        {
            using (var run = new PhoneRun())
            {
                string on = run.Do("check TaskToggleSwitch");
                // The trailing newline shows Notify lost its [disabled] marker and was switched on
                // along with the task.
                Assert.Contains("NotifyToggleSwitch \"Notify\" [on]\n", on);
                Assert.Equal(StringLibrary.SettingsDescription, ScheduledActionService.Find("PeriodicAgent").Description);
                Assert.True(SettingsUtil.GetNotifyEnabled());

                run.Restart();
                Assert.Contains("TaskToggleSwitch \"Auto record\" [on]", run.Started);
                Assert.Contains("NotifyToggleSwitch \"Notify\" [on]\n", run.Started);

                string off = run.Do("uncheck TaskToggleSwitch");
                Assert.Contains("NotifyToggleSwitch \"Notify\" [off] [disabled]", off);
                Assert.Null(ScheduledActionService.Find("PeriodicAgent"));
                Assert.False(SettingsUtil.GetNotifyEnabled());
                // Once disabled, checking Notify is refused with a message instead of changing the
                // setting.
                Assert.Contains("(NotifyToggleSwitch is disabled)", run.Do("check NotifyToggleSwitch"));
            }
        }

        [Fact]
        public void Notify_StoresTheSetting()
        {
            using (var run = new PhoneRun())
            {
                run.Do("check TaskToggleSwitch");
                // Notify can only be changed while the task switch is on, so that is checked
                // first.
                run.Do("uncheck NotifyToggleSwitch");
                Assert.False(SettingsUtil.GetNotifyEnabled());
                run.Do("check NotifyToggleSwitch");
                Assert.True(SettingsUtil.GetNotifyEnabled());
            }
        }

        [Fact]
        public void Animation_WalksTheBoardUntilTurnedOff()
        {
            using (var run = new PhoneRun())
            {
                // Step names are captured so that consecutive outputs can be compared.
                var lit = new Regex(@"BackBoard \[lit: (Step\d+)\]");
                string step = lit.Match(run.Do("check AnimationToggleSwitch")).Groups[1].Value;
                Assert.True(SettingsUtil.GetAnimationEnabled());
                // Each step lasts a second, as long as one typed line, and its end starts the next,
                // whichever way the walk branches.
                for (int i = 0; i < 40; i++)
                {
                    string next = lit.Match(run.Do("")).Groups[1].Value;
                    // A failed match yields an empty group value, so this catches an output with
                    // nothing lit.
                    Assert.NotEqual(string.Empty, next);
                    Assert.NotEqual(step, next);
                    step = next;
                }

                run.Restart();
                Assert.Contains("AnimationToggleSwitch \"Animation\" [on]", run.Started);
                // After the restart the walk runs again on its own, because the stored setting is
                // on.
                Assert.Matches(lit, run.Started);

                Assert.Contains("BackBoard [lit: none]", run.Do("uncheck AnimationToggleSwitch"));
                Assert.False(SettingsUtil.GetAnimationEnabled());
            }
        }

        [Fact]
        public void Agent_StoresOneFix()
        {
            using (var run = new PhoneRun())
            {
                // Before the task switch is checked, running the agent finds nothing scheduled.
                Assert.Contains("[agent] no task is scheduled", run.Do("agent"));
                run.Do("check TaskToggleSwitch");
                run.Do("gps 35.0 135.0");
                string ran = run.Do("agent");
                Assert.Contains("[agent] PeriodicAgent completed", ran);
                // Notify is on here, yet a successful fix shows no toast.
                Assert.DoesNotContain("[toast]", ran);
                // Single also asserts that exactly one row was stored.
                LocationData row = LocationDataContext.GetDB().LocationDataTbl.Single();
                Assert.Equal(135.0, row.Longitude);
            }
        }

        [Fact]
        public void Agent_ToastsWhyNoFixCameOnlyWhenNotifyIsOn()
        {
            using (var run = new PhoneRun())
            {
                run.Do("check TaskToggleSwitch");
                run.Do("gps off");
                // With the location service off, the toast text ends with MsgDisabled right before
                // the completion line.
                Assert.Contains(" " + StringLibrary.MsgDisabled + "\n[agent] PeriodicAgent completed", run.Do("agent"));
                run.Do("gps none");
                // Each agent call runs the task again, so the toast marker and the no-data message
                // are checked on two separate runs.
                Assert.Contains("[toast] ", run.Do("agent"));
                Assert.Contains(StringLibrary.MsgNoData, run.Do("agent"));

                run.Do("uncheck NotifyToggleSwitch");
                // With Notify off, neither failure case toasts, though the agent still completes.
                foreach (string gps in new[] { "gps off", "gps none" })
                {
                    run.Do(gps);
                    string quiet = run.Do("agent");
                    Assert.DoesNotContain("[toast]", quiet);
                    Assert.Contains("[agent] PeriodicAgent completed", quiet);
                }
                // No run in this test got a position, so nothing was stored.
                Assert.Empty(LocationDataContext.GetDB().LocationDataTbl);
            }
        }
    }
}

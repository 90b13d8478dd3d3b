/*
 * These tests drive the app through PhoneRun with typed lines ("gps", "tap", "hold", "menu",
 * "check", "back" or an empty line), passing the message box answer as the second argument. They
 * check what the phone printed against the rows that the app stored, read back through
 * LocationDataContext. Every test opens its own PhoneRun, so it starts with a storage folder of
 * its own and no rows.
 */
using System;
using System.Linq;
using System.Windows;
using Common.Database;
using Common.Resources;
using Xunit;

namespace OnMyWay.Tests
{
    public class RecordsTests
    {
        /// <summary>
        /// Orders the rows by Date, so index 0 is the earliest record and the order of adding is
        /// kept.
        /// </summary>
        static LocationData[] Rows()
        {
            return LocationDataContext.GetDB().LocationDataTbl.OrderBy(d => d.Date).ToArray();
        }

        /// <summary>
        /// The day of the first record, as the main page lists it.
        /// </summary>
        static string Day()
        {
            // The assertions wrap this text in quotes to match the day's label in the main page's
            // list.
            return Rows()[0].Date.ToString("yyyy/MM/dd");
        }

        static void Add(PhoneRun run, string position)
        {
            run.Do("gps " + position);
            run.Do("tap " + StringLibrary.RecordsAdd, "ok");
            // The empty line brings in the located fix. After the tap alone, the page is still
            // disabled with a progress bar, as the first test asserts.
            run.Do("");
        }

        [Fact]
        public void Add_StoresOneFixAndListsItsDay()
        {
            using (var run = new PhoneRun())
            {
                run.Do("gps 35.6812 139.7671");
                string locating = run.Do("tap " + StringLibrary.RecordsAdd, "ok");
                Assert.Contains("MainPanorama [disabled]", locating);
                Assert.Contains("ProgressBar", locating);
                string added = run.Do("");
                Assert.Contains(StringLibrary.MsgAddSuccess, added);
                Assert.DoesNotContain("MainPanorama [disabled]", added);
                Assert.Contains("\"" + Day() + "\"", added);
                Add(run, "35.0 135.0");
                // The latitudes come back in the order the fixes were added.
                Assert.Equal(new double?[] { 35.6812, 35.0 }, Rows().Select(r => r.Latitude));

                // Restart keeps Folder, so the stored day must still be listed on the new start.
                run.Restart();
                Assert.Contains("\"" + Day() + "\"", run.Started);
            }
        }

        [Fact]
        public void Add_CancelGpsOffAndNoFixStoreNothing()
        {
            using (var run = new PhoneRun())
            {
                run.Do("gps 35.6812 139.7671");
                // With "cancel" the progress bar never appears, so no locating is started.
                Assert.DoesNotContain("ProgressBar", run.Do("tap " + StringLibrary.RecordsAdd, "cancel"));

                run.Do("gps off");
                string disabled = run.Do("tap " + StringLibrary.RecordsAdd, "ok");
                Assert.Contains(StringLibrary.MsgDisabled, disabled);
                Assert.DoesNotContain("MainPanorama [disabled]", disabled);

                run.Do("gps none");
                run.Do("tap " + StringLibrary.RecordsAdd, "ok");
                string noData = run.Do("");
                Assert.Contains(StringLibrary.MsgNoData, noData);
                Assert.DoesNotContain("MainPanorama [disabled]", noData);
                Assert.DoesNotContain("ProgressBar", noData);
                Assert.Empty(Rows());
            }
        }

        [Fact]
        public void View_ShowsTheDayOnTheMapAndInTheList()
        {
            using (var run = new PhoneRun())
            {
                Add(run, "35.6812 139.7671");
                Add(run, "35.0 135.0");
                string day = run.Do("tap " + Day());
                Assert.Contains("LayoutPivot \"" + Day() + "\"", day);
                Assert.Contains("Map [RoadMode, centre 35, 135]", day);
                // Each pushpin prints "[at ". Two fixes split the text into 3 pieces, hence the
                // count minus one.
                Assert.Equal(2, day.Split("[at ").Length - 1);
                string list = day.Substring(day.IndexOf("LocationDataBox"));
                // The second fix's longitude, 135, must come before the first's, 139.7671, in the
                // list that follows LocationDataBox.
                Assert.True(list.IndexOf("\"135\"") < list.IndexOf("\"139.7671\""));

                string earliest = Rows()[0].Date.ToShortTimeString();
                Assert.Contains("centre 35.6812, 139.7671", run.Do("tap " + earliest));
                Assert.Contains("Map [AerialMode,", run.Do("check AerialMode"));
                Assert.Contains("Map [RoadMode,", run.Do("check RoadMode"));
                Assert.StartsWith("== MainPage ==", run.Do("back"));

                // A day with no rows opens empty, with no pushpin.
                string before = Rows()[0].Date.AddDays(-1).ToString("yyyy/MM/dd");
                ((App)Application.Current).RootFrame.Navigate(new Uri("/DisplayPage.xaml?ParamDate=" + before, UriKind.Relative));
                string empty = run.Do("");
                Assert.Contains("LayoutPivot \"" + before + "\"", empty);
                Assert.DoesNotContain("[at ", empty);
            }
        }

        [Fact]
        public void Delete_RemovesTheDayOnlyWhenConfirmed()
        {
            using (var run = new PhoneRun())
            {
                Add(run, "35.6812 139.7671");
                string today = Day();
                // Switches the animation on, so that holding a day can show it paused while the
                // menu is open.
                run.Do("check AnimationToggleSwitch");
                string held = run.Do("hold " + today);
                Assert.Contains("menu: " + StringLibrary.RecordsDelete, held);
                Assert.Contains("(paused)", held);

                string kept = run.Do("menu " + StringLibrary.RecordsDelete, "cancel");
                Assert.Contains("\"" + today + "\"", kept);
                Assert.DoesNotContain("(paused)", kept);
                Assert.Single(Rows());

                run.Do("hold " + today);
                // Only the "ok" answer removes the day from the list and its row from storage.
                Assert.DoesNotContain("\"" + today + "\"", run.Do("menu " + StringLibrary.RecordsDelete, "ok"));
                Assert.Empty(Rows());
            }
        }
    }
}

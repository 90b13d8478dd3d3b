using Common;
using Common.Resources;
using Common.Database;
using Microsoft.Phone.Scheduler;
using System;
using System.Diagnostics;
using System.Windows;
using Microsoft.Phone.Shell;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Device.Location;

namespace OnMyWayBackAgent
{
    /// <summary>
    /// Each periodic run takes one position fix and stores it, or reports through a toast why no
    /// fix came.
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private static volatile bool _classInitialized;
        private LocationService locationService = null;
        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The flag keeps the UnhandledException handler from being added again when another
            // agent instance is built in the same process.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Called when your ScheduledAgent is being invoked from the background
        /// </summary>
        /// <param name="task">
        /// The task object describing the current instance of the periodic task
        /// </param>
        protected override void OnInvoke(ScheduledTask task)
        {
            if (task is PeriodicTask)
            {
                // The handlers are attached only when the service is first created, so reusing
                // this instance never subscribes twice and never writes duplicate rows.
                if (locationService == null)
                {
                    locationService = new LocationService();
                    locationService.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
                    // success
                    locationService.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate>>(watcher_PositionChanged);
                }
                locationService.Start();
            }
        }

        #region service event callbacks
        // location service status has changed
        private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            if (e.Status == GeoPositionStatus.Disabled)
            {
                // show a message
                if (SettingsUtil.GetNotifyEnabled())
                {
                    ShellToast toast = new ShellToast();
                    toast.Content = StringLibrary.MsgDisabled;
                    // The title carries the local short time so a toast says when the failure
                    // happened.
                    toast.Title = DateTime.Now.ToShortTimeString();
                    toast.Show();
                }
                // Disabled ends the run at once; no position will arrive, and waiting would only
                // hold the agent open until the system kills it. The service is stopped first, as
                // after a fix, so no later event stores a row or completes the run again.
                locationService.Stop();
                NotifyComplete();
            }
            else if (e.Status == GeoPositionStatus.NoData)
            {
                // show a message
                if (SettingsUtil.GetNotifyEnabled())
                {
                    ShellToast toast = new ShellToast();
                    toast.Content = StringLibrary.MsgNoData;
                    toast.Title = DateTime.Now.ToShortTimeString();
                    toast.Show();
                }
                locationService.Stop();
                NotifyComplete();
            }
        }

        // location position has changed
        private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate> e)
        {
            // insert into DB
            LocationDataContext db = LocationDataContext.GetDB();
            // A failed insert or submit is swallowed so the run still reaches Stop and
            // NotifyComplete; that position is simply lost.
            try
            {
                // add location
                LocationData location = new LocationData
                {
                    Date = DateTime.Now,
                    Latitude = e.Position.Location.Latitude,
                    Longitude = e.Position.Location.Longitude
                };
                db.LocationDataTbl.InsertOnSubmit(location);
                db.SubmitChanges();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The context is opened fresh for each fix and always disposed, so the database is
                // never held open between runs.
                db.Dispose();
            }

            // Stop before NotifyComplete so the one fix taken per run is the only one stored; a
            // later PositionChanged would otherwise insert again and call NotifyComplete a second
            // time.
            locationService.Stop();
            NotifyComplete();
        }
        #endregion
    }
}

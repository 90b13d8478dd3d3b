// Stand-in for the phone device and its location API (System.Device.Location): the folder that
// stands for the app's isolated storage, and a GPS that the phone's host sets.
using System;
using System.IO;
using System.Windows;
using WindowsPhone;

namespace WindowsPhone
{
    internal static class PhoneDevice
    {
        /// <summary>
        /// The app's isolated storage: PHONE_ISOSTORE, else a folder beside the program.
        /// </summary>
        internal static string StorageFolder = Environment.GetEnvironmentVariable("PHONE_ISOSTORE") ?? Path.Combine(AppContext.BaseDirectory, "isostore");

        /// <summary>
        /// False while location is turned off on the phone.
        /// </summary>
        internal static bool GpsOn = true;

        /// <summary>
        /// Where the GPS finds itself, or null while it gets no fix.
        /// </summary>
        internal static System.Device.Location.GeoCoordinate Fix;

        /// <summary>
        /// How long the GPS takes to answer.
        /// </summary>
        internal static readonly TimeSpan FixTime = TimeSpan.FromSeconds(1.5);
    }
}

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }

    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public override string ToString()
        {
            return Latitude + ", " + Longitude;
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location)
        {
            Location = location;
        }

        public T Location { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    /// <summary>
    /// Reads the device's GPS once started; its events come through the dispatcher, never inside Start.
    /// </summary>
    public class GeoCoordinateWatcher : IDisposable
    {
        bool started;

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
        }

        public double MovementThreshold { get; set; }
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            if (started)
                return;
            started = true;
            // Turned-off location answers at once; a fix, or the lack of one, takes the GPS a while.
            Deployment.Current.Dispatcher.Schedule(PhoneDevice.GpsOn ? PhoneDevice.FixTime : TimeSpan.Zero, () =>
            {
                if (!started)
                    return;
                if (!PhoneDevice.GpsOn)
                {
                    Report(GeoPositionStatus.Disabled);
                }
                else if (PhoneDevice.Fix == null)
                {
                    Report(GeoPositionStatus.NoData);
                }
                else
                {
                    Report(GeoPositionStatus.Ready);
                    if (started && PositionChanged != null)
                        PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(PhoneDevice.Fix)));
                }
            });
        }

        public void Stop()
        {
            started = false;
        }

        /// <summary>
        /// Stops the watcher and lets go of its handlers.
        /// </summary>
        public void Dispose()
        {
            Stop();
            StatusChanged = null;
            PositionChanged = null;
        }

        void Report(GeoPositionStatus status)
        {
            if (StatusChanged != null)
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(status));
        }
    }
}

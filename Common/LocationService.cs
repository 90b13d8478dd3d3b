/*
 * Wraps a high-accuracy GPS watcher reporting moves of 20 metres or more to caller-set handlers.
 */
using System;
using System.Device.Location;

namespace Common
{
    public class LocationService
    {
        GeoCoordinateWatcher watcher = null;

        /// <summary>
        /// Read only when the watcher is created, so set these before Start; later changes need
        /// Stop then Start.
        /// </summary>
        public EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged = null;
        public EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged = null;

        public void Start()
        {
            if (watcher == null)
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
                watcher.MovementThreshold = 20;
                watcher.StatusChanged += StatusChanged;
                watcher.PositionChanged += PositionChanged;
            }
            watcher.Start();
        }

        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Stop();
                // Disposing and clearing lets the next Start create a new watcher.
                watcher.Dispose();
                watcher = null;
            }
        }
    }
}

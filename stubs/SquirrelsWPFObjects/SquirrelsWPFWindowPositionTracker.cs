// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsWPFWindowPositionTracker,
// which tells the app where a window now is after the user moves (or resizes) it, so the app can save the place.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace SquirrelsWPFObjects
{
    public class SquirrelsWPFWindowPositionTracker
    {
        public delegate void WindowPositionChangedDelegate(Window window, WindowPosition windowPosition);

        private static readonly Dictionary<Window, SquirrelsWPFWindowPositionTracker> Trackers = new Dictionary<Window, SquirrelsWPFWindowPositionTracker>();

        private readonly Window TrackedWindow;
        private readonly WindowPositionChangedDelegate Callback;
        private readonly DispatcherTimer SettleTimer;

        private SquirrelsWPFWindowPositionTracker(Window window, WindowPositionChangedDelegate callback)
        {
            TrackedWindow = window;
            Callback = callback;
            TrackSize = true;

            // Report once the window has stopped moving rather than for every pixel of a drag.
            SettleTimer = new DispatcherTimer(DispatcherPriority.Background, window.Dispatcher);
            SettleTimer.Interval = TimeSpan.FromMilliseconds(500);
            SettleTimer.Tick += SettleTimer_Tick;
        }

        /// <summary>Whether a change of size alone is reported too (a move always is).</summary>
        public bool TrackSize { get; set; }

        /// <summary>Starts reporting the window's position to callback; replaces any earlier tracking of that window.</summary>
        public static SquirrelsWPFWindowPositionTracker BeginTrackingWindowPosition(Window window, WindowPositionChangedDelegate callback)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            StopTrackingWindowPosition(window);

            SquirrelsWPFWindowPositionTracker tracker = new SquirrelsWPFWindowPositionTracker(window, callback);
            window.LocationChanged += tracker.Window_LocationChanged;
            window.SizeChanged += tracker.Window_SizeChanged;
            window.Closed += tracker.Window_Closed;
            Trackers[window] = tracker;
            return tracker;
        }

        /// <summary>Stops reporting the window's position.</summary>
        public static void StopTrackingWindowPosition(Window window)
        {
            SquirrelsWPFWindowPositionTracker tracker;
            if (window == null || !Trackers.TryGetValue(window, out tracker))
            {
                return;
            }

            window.LocationChanged -= tracker.Window_LocationChanged;
            window.SizeChanged -= tracker.Window_SizeChanged;
            window.Closed -= tracker.Window_Closed;
            tracker.SettleTimer.Stop();
            Trackers.Remove(window);
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            RestartSettleTimer();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TrackSize)
            {
                RestartSettleTimer();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            StopTrackingWindowPosition(TrackedWindow);
        }

        private void RestartSettleTimer()
        {
            SettleTimer.Stop();
            SettleTimer.Start();
        }

        private void SettleTimer_Tick(object sender, EventArgs e)
        {
            SettleTimer.Stop();

            // A minimized or maximized window has no place of its own worth saving.
            if (TrackedWindow.WindowState != WindowState.Normal || Callback == null)
            {
                return;
            }
            Callback(TrackedWindow, new WindowPosition(TrackedWindow.Left, TrackedWindow.Top, TrackedWindow.ActualWidth, TrackedWindow.ActualHeight));
        }
    }
}

// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsWindowsSystemFunctions,
// keeping the machine awake while devices are connected and telling a window when another user signs on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsWindowsSystemFunctions
    {
        private static readonly Dictionary<Window, HwndSourceHook> SessionChangeHooks = new Dictionary<Window, HwndSourceHook>();

        /// <summary>True while DisableSleep is in force.</summary>
        public static bool SleepDisabled { get; private set; }

        /// <summary>Keeps the system and the display from sleeping (call on the UI thread, which lives as long as the app).</summary>
        public static void DisableSleep()
        {
            if (Win32.SetThreadExecutionState(Win32.ES_CONTINUOUS | Win32.ES_SYSTEM_REQUIRED | Win32.ES_DISPLAY_REQUIRED) != 0)
            {
                SleepDisabled = true;
            }
        }

        /// <summary>Lets the system and the display sleep again.</summary>
        public static void EnableSleep()
        {
            if (Win32.SetThreadExecutionState(Win32.ES_CONTINUOUS) != 0)
            {
                SleepDisabled = false;
            }
        }

        /// <summary>Calls handler (with the window as sender) when another user signs on to this machine, e.g. through
        /// fast user switching. False when the notification could not be registered.</summary>
        public static bool RegisterSessionChangeHandler(Window window, RoutedEventHandler handler)
        {
            if (window == null || handler == null)
            {
                return false;
            }

            UnregisterSessionChangeHandler(window);

            IntPtr handle = new WindowInteropHelper(window).EnsureHandle();
            HwndSource source = HwndSource.FromHwnd(handle);
            if (source == null || !Win32.WTSRegisterSessionNotification(handle, Win32.NOTIFY_FOR_ALL_SESSIONS))
            {
                return false;
            }

            int ownSessionId = Process.GetCurrentProcess().SessionId;
            HwndSourceHook hook = (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                if (msg == Win32.WM_WTSSESSION_CHANGE && wParam.ToInt32() == Win32.WTS_SESSION_LOGON && lParam.ToInt32() != ownSessionId)
                {
                    handler(window, new RoutedEventArgs());
                }
                return IntPtr.Zero;
            };
            source.AddHook(hook);
            SessionChangeHooks[window] = hook;
            return true;
        }

        /// <summary>Stops the notifications RegisterSessionChangeHandler set up for the window.</summary>
        public static void UnregisterSessionChangeHandler(Window window)
        {
            HwndSourceHook hook;
            if (window == null || !SessionChangeHooks.TryGetValue(window, out hook))
            {
                return;
            }

            SessionChangeHooks.Remove(window);
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                return;
            }

            Win32.WTSUnRegisterSessionNotification(handle);
            HwndSource.FromHwnd(handle)?.RemoveHook(hook);
        }
    }
}

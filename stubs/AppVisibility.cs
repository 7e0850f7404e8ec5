// Stand-in for the Windows shell's app-visibility object (IAppVisibility and IAppVisibilityEvents),
// which these machines lack. It keeps the sinks advised to it, and lets a caller show or hide the
// launcher (Start screen) and change an app's visibility on a monitor, reporting each change to
// every advised sink.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ShellAppVisibility
{
    public enum MONITOR_APP_VISIBILITY
    {
        MAV_UNKNOWN = 0,
        MAV_NO_APP_VISIBLE = 1,
        MAV_APP_VISIBLE = 2
    }

    public interface IAppVisibilityEvents
    {
        void AppVisibilityOnMonitorChanged(IntPtr hMonitor, MONITOR_APP_VISIBILITY previousMode, MONITOR_APP_VISIBILITY currentMode);

        void LauncherVisibilityChange(bool currentVisibleState);
    }

    public interface IAppVisibility
    {
        void Advise(IAppVisibilityEvents pCallback, out uint pdwCookie);

        void Unadvise(uint dwCookie);
    }

    /// <summary>
    /// The shell's app-visibility object. Its state is the shell's, shared by every instance.
    /// </summary>
    [Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514")]
    public class AppVisibility : IAppVisibility
    {
        private static readonly Dictionary<uint, IAppVisibilityEvents> sinks = new Dictionary<uint, IAppVisibilityEvents>();
        private static readonly Dictionary<IntPtr, MONITOR_APP_VISIBILITY> monitors = new Dictionary<IntPtr, MONITOR_APP_VISIBILITY>();
        private static uint lastCookie;

        public void Advise(IAppVisibilityEvents pCallback, out uint pdwCookie)
        {
            lock (sinks)
            {
                pdwCookie = ++lastCookie;
                sinks.Add(pdwCookie, pCallback);
            }
        }

        public void Unadvise(uint dwCookie)
        {
            lock (sinks)
            {
                sinks.Remove(dwCookie);
            }
        }

        /// <summary>
        /// Shows or hides the launcher.
        /// </summary>
        public static void SetLauncherVisible(bool visible)
        {
            foreach (IAppVisibilityEvents sink in AdvisedSinks())
            {
                sink.LauncherVisibilityChange(visible);
            }
        }

        /// <summary>
        /// Changes whether an app is visible on the monitor.
        /// </summary>
        public static void SetAppVisibilityOnMonitor(IntPtr monitor, MONITOR_APP_VISIBILITY mode)
        {
            MONITOR_APP_VISIBILITY previous;
            lock (sinks)
            {
                if (!monitors.TryGetValue(monitor, out previous))
                {
                    previous = MONITOR_APP_VISIBILITY.MAV_UNKNOWN;
                }
                monitors[monitor] = mode;
            }
            foreach (IAppVisibilityEvents sink in AdvisedSinks())
            {
                sink.AppVisibilityOnMonitorChanged(monitor, previous, mode);
            }
        }

        private static List<IAppVisibilityEvents> AdvisedSinks()
        {
            lock (sinks)
            {
                return new List<IAppVisibilityEvents>(sinks.Values);
            }
        }
    }
}

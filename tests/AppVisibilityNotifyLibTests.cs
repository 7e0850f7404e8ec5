/*
 * Checks that OSVisibilityNotifier passes shell launcher and per-monitor app visibility notices to
 * the callbacks set on it, and passes none after it is disposed.
 */
using System;
using System.Collections.Generic;
using AppVisibilityNotifyLib;
using ShellAppVisibility;
using Xunit;

public class AppVisibilityNotifyLibTests
{
    [Fact]
    public void NotifierPassesShellNoticesToItsCallbacksUntilDisposed()
    {
        List<bool> launcher = new List<bool>();
        List<bool> apps = new List<bool>();
        OSVisibilityNotifier notifier = OSVisibilityNotifier.Create();
        // This notice is raised before any callback is set, so it must not appear in launcher; the
        // expected true comes from the later notice.
        AppVisibility.SetLauncherVisible(true);
        notifier.LauncherVisibilityChanged = launcher.Add;
        notifier.AppVisibilityOnMonitorChanged = apps.Add;

        AppVisibility.SetLauncherVisible(true);
        AppVisibility.SetLauncherVisible(false);
        AppVisibility.SetAppVisibilityOnMonitor(new IntPtr(7), MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE);
        AppVisibility.SetAppVisibilityOnMonitor(new IntPtr(7), MONITOR_APP_VISIBILITY.MAV_NO_APP_VISIBLE);
        notifier.Dispose();
        // A second Dispose must not throw, and the notices after it must reach neither list.
        notifier.Dispose();
        AppVisibility.SetLauncherVisible(true);
        AppVisibility.SetAppVisibilityOnMonitor(new IntPtr(7), MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE);

        Assert.Equal(new[] { true, false }, launcher);
        Assert.Equal(new[] { true, false }, apps);
    }
}

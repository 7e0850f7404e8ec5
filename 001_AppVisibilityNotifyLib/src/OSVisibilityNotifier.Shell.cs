using System;
using System.Runtime.InteropServices;
using ShellAppVisibility;

namespace AppVisibilityNotifyLib {
    /// <summary>
    /// The native COM object that a notifier holds; only its address is used.
    /// </summary>
    internal struct IUnknown {
    }

    public sealed partial class OSVisibilityNotifier {
        private uint adviseCookie_;

        /// <summary>
        /// Activates the shell's app-visibility object and advises it a sink that hands its notices
        /// to the new notifier.
        /// </summary>
        public static unsafe OSVisibilityNotifier Create() {
            IAppVisibility appVisibility = new AppVisibility();
            OSVisibilityNotifier notifier = new OSVisibilityNotifier((IUnknown*)Marshal.GetIUnknownForObject(appVisibility));
            appVisibility.Advise(new VisibilityEventsSink(notifier), out notifier.adviseCookie_);
            return notifier;
        }

        /// <summary>
        /// Unadvises the sink and releases the native instance; later calls do nothing.
        /// </summary>
        private unsafe void ReleaseNativeInstance() {
            if (nativeInstance_ == null) {
                return;
            }
            IntPtr unknown = (IntPtr)nativeInstance_;
            nativeInstance_ = null;
            ((IAppVisibility)Marshal.GetObjectForIUnknown(unknown)).Unadvise(adviseCookie_);
            Marshal.Release(unknown);
        }

        private sealed class VisibilityEventsSink : IAppVisibilityEvents {
            private readonly OSVisibilityNotifier owner_;

            public VisibilityEventsSink(OSVisibilityNotifier owner) {
                owner_ = owner;
            }

            public void AppVisibilityOnMonitorChanged(IntPtr hMonitor, MONITOR_APP_VISIBILITY previousMode, MONITOR_APP_VISIBILITY currentMode) {
                owner_.OnAppVisibilityOnMonitorChanged(currentMode == MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE);
            }

            public void LauncherVisibilityChange(bool currentVisibleState) {
                owner_.OnLauncherVisibilityChanged(currentVisibleState);
            }
        }
    }
}

/*
 * Wraps a raw native interface pointer and forwards two visibility notifications, for the launcher
 * and for the app on a monitor, to optional managed Action<bool> handlers. The pointer is supplied
 * at construction, handed back by GetNativeContent, and released through ReleaseNativeInstance on
 * the dispose path.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace AppVisibilityNotifyLib {
    public sealed partial class OSVisibilityNotifier : IDisposable {
        private unsafe IUnknown* nativeInstance_;
        private Action<bool> launcherVisibilityChanged_;
        private Action<bool> appVisibilityOnMonitorChanged_;

        private void Destroy() {
            GC.SuppressFinalize(this);
            ReleaseNativeInstance();
        }

        public Action<bool> AppVisibilityOnMonitorChanged {
            get { return appVisibilityOnMonitorChanged_; }
            set { appVisibilityOnMonitorChanged_ = value; }
        }

        public Action<bool> LauncherVisibilityChanged {
            get { return launcherVisibilityChanged_; }
            set { launcherVisibilityChanged_ = value; }
        }

        internal unsafe OSVisibilityNotifier(IUnknown* source) {
            nativeInstance_ = source;
        }

        internal unsafe IUnknown* GetNativeContent() {
            return nativeInstance_;
        }

        /// <summary>
        /// Forwards the new visibility to the handler if one is set; with no handler the
        /// notification is dropped. U1 declares a one-byte boolean for interop callers.
        /// </summary>
        internal void OnLauncherVisibilityChanged([MarshalAs(UnmanagedType.U1)] bool isVisible) {
            if (launcherVisibilityChanged_ != null) {
                launcherVisibilityChanged_(isVisible);
            }
        }

        internal void OnAppVisibilityOnMonitorChanged([MarshalAs(UnmanagedType.U1)] bool isVisible) {
            if (appVisibilityOnMonitorChanged_ != null) {
                appVisibilityOnMonitorChanged_(isVisible);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                GC.SuppressFinalize(this);
                ReleaseNativeInstance();
            } else {
                ReleaseNativeInstance();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

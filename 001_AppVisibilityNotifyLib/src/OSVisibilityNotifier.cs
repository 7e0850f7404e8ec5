using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace AppVisibilityNotifyLib {
    public sealed partial class OSVisibilityNotifier : IDisposable {
        private unsafe IUnknown* nativieInstance_;
        private Action<bool> launcherVisibilityChanged_;
        private Action<bool> AppVisibilityOnMonitorChanged_;

        private void Destroy() {
            GC.SuppressFinalize(this);
            ReleaseNativeInstance();
        }

        public Action<bool> AppVisibilityOnMonitorChanged {
            get { return AppVisibilityOnMonitorChanged_; }
            set { AppVisibilityOnMonitorChanged_ = value; }
        }

        public Action<bool> LauncherVisibilityChanged {
            get { return launcherVisibilityChanged_; }
            set { launcherVisibilityChanged_ = value; }
        }

        /// <summary>
        /// The wrapper takes the native pointer as given and releases it when disposed.
        /// </summary>
        internal unsafe OSVisibilityNotifier(IUnknown* source) {
            nativieInstance_ = source;
        }

        internal unsafe IUnknown* GetNativeContent() {
            return nativieInstance_;
        }

        /// <summary>
        /// The flag is marshalled as a single byte. With no callback set, the notice is dropped.
        /// </summary>
        internal void OnLauncherVisibilityChanged([MarshalAs(UnmanagedType.U1)] bool isVisible) {
            if (launcherVisibilityChanged_ != null) {
                launcherVisibilityChanged_(isVisible);
            }
        }

        /// <summary>
        /// Same rule: a missing callback means the change is ignored.
        /// </summary>
        internal void OnAppVisibilityOnMonitorChanged([MarshalAs(UnmanagedType.U1)] bool isVissible) {
            if (AppVisibilityOnMonitorChanged_ != null) {
                AppVisibilityOnMonitorChanged_(isVissible);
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

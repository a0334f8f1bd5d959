using System;
using System.Globalization;
using System.Net;

using log4net;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.HttpClient {
    /// <summary>
    /// A native connection.
    /// </summary>
    [FriendVisible(false)]
    internal abstract class NativeHttpConnection : IDisposable {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NativeHttpConnection));
        private static readonly bool FinalizerLoggingEnabled = Settings.Default.FinalizerLoggingEnabled;

        /// <summary>
        /// A zero handle means not connected; IsConnected and Dispose both rely on this.
        /// </summary>
        private nint connectionHandle = System.IntPtr.Zero;
        private nint contextPointer = System.IntPtr.Zero;
        private readonly String callstack;

        /// <summary>
        /// Connect.
        /// </summary>
        /// <param name="sessionHandle">the session handle</param>
        /// <param name="serverName">the host name</param>
        /// <param name="port">the port</param>
        /// <returns>the connection handle</returns>
        protected abstract nint Connect(nint sessionHandle, String serverName, short port);

        /// <summary>
        /// Close.
        /// </summary>
        /// <param name="connectionHandle">the connection</param>
        protected abstract void Close(nint connectionHandle);

        /// <summary>
        /// Gets the unsafe handle.
        /// </summary>
        /// <value>unsafe handle</value>
        public nint UnsafeHandle {
            get { return connectionHandle; }
        }

        /// <summary>
        /// Gets the unsafe native context pointer.
        /// </summary>
        /// <value>unsafe native context pointer</value>
        public nint UnsafeContextPointer {
            get { return contextPointer; }
        }

        /// <summary>
        /// Gets a value indicating whether is connected.
        /// </summary>
        /// <value><c>true</c> if is connected; otherwise, <c>false</c>.</value>
        public bool IsConnected {
            get {
                return connectionHandle != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sessionHandle">the session handle</param>
        /// <param name="uri">any uri where same host/port is used</param>
        public NativeHttpConnection(nint sessionHandle, Uri uri) {
            // The stack trace is captured before validation, so it is recorded even when the
            // constructor throws.
            if (FinalizerLoggingEnabled) {
                callstack = System.Environment.StackTrace;
            }

            if (sessionHandle == IntPtr.Zero) {
                throw new ArgumentException("Session handle may not be a null-pointer.", "sessionHandle");
            }

            Robustness.ValidateArgumentNotNull("uri", uri);
            contextPointer = IntPtr.Zero;
            // Connect is a virtual call from the constructor, so it runs before the derived
            // class's constructor body. The cast to short turns ports above 32767 negative; for
            // example 65535 becomes -1.
            connectionHandle = Connect(sessionHandle, uri.Host, (short)uri.Port);
            // A zero handle is turned into a WebException with ConnectFailure, so callers see the
            // same failure kind the managed stack reports.
            if (connectionHandle == IntPtr.Zero) {
                throw new WebException(Localization.FormatInvariant("Could not establish connection to {0}.", uri), WebExceptionStatus.ConnectFailure);
            }

            if (ServicesSettings.Instance.HttpLoggingEnabled && Log.IsDebugEnabled) {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Created http connection {0} to {1}:{2} from {3}", connectionHandle, uri.Host, uri.Port, sessionHandle);
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            // Closing happens in both the disposing and the finalizing paths, and the handle is
            // cleared afterwards, so repeated calls close the handle only once.
            if (connectionHandle != IntPtr.Zero) {
                if (ServicesSettings.Instance.HttpLoggingEnabled && Log.IsDebugEnabled) {
                    Log.DebugFormat(CultureInfo.InvariantCulture, "Closing http connection {0}.", connectionHandle);
                }

                Close(connectionHandle);
                connectionHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Cleans up unmanaged resources.
        /// </summary>
        ~NativeHttpConnection() {
            // Disposal that was missed is cleaned up here. A properly disposed connection never
            // reaches this, because Dispose suppresses finalization.
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledFramework();
            Dispose(false);
            if (FinalizerLoggingEnabled) {
                Log.InfoFormat("Finalize {0}. {1}", GetType().Name, callstack);
            } else if (Log.IsDebugEnabled) {
                Log.DebugFormat("Finalize {0}.", GetType().Name);
            }
        }
    }
}

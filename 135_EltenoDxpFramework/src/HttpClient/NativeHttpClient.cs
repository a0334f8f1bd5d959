using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using log4net;

using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.HttpClient {
    /// <summary>
    /// A native client.
    /// </summary>
    [FriendVisible(false)]
    internal abstract class NativeHttpClient : HttpClient {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NativeHttpClient));
        private static readonly string FrameworkAssemblyVersion = AssemblyInformation.GetVersion(System.Reflection.Assembly.GetExecutingAssembly());

        private nint sessionHandle = IntPtr.Zero;
        private readonly bool httpLoggingEnabled;
        private readonly IDictionary<Uri, NativeHttpConnection> connections;

        /// <summary>
        /// Whether http-decoding is enabled.
        /// </summary>
        public abstract bool HttpDecodingEnabled { get; }

        /// <summary>
        /// Returns the client specified string.
        /// </summary>
        protected abstract String ClientIdentifier { get; }

        /// <summary>
        /// Opens a session.
        /// </summary>
        /// <returns>session handle</returns>
        protected abstract nint OpenSession();

        /// <summary>
        /// Ends a session.
        /// </summary>
        /// <param name="sessionHandle">the session handle</param>
        /// <returns>true if session ended</returns>
        protected abstract bool EndSession(nint sessionHandle);

        /// <summary>
        /// Creates a connection.
        /// </summary>
        /// <param name="sessionHandle">the session handle</param>
        /// <param name="uri">any uri where same host/port is used</param>
        /// <returns>the connection</returns>
        protected abstract NativeHttpConnection CreateConnection(nint sessionHandle, System.Uri uri);

        /// <summary>
        /// Gets the session handle.
        /// </summary>
        /// <value>session handle</value>
        public nint SessionHandle {
            get {
                return sessionHandle;
            }
        }

        internal bool HttpLoggingEnabled {
            get {
                return httpLoggingEnabled;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected NativeHttpClient()
            : base() {
            httpLoggingEnabled = ServicesSettings.Instance.HttpLoggingEnabled;
            connections = new Dictionary<Uri, NativeHttpConnection>();
            // OpenSession is a virtual call made from the base constructor. It runs before any
            // field initializers and constructor body of the derived class, so an override must
            // not depend on derived state.
            sessionHandle = OpenSession();
            if (sessionHandle == IntPtr.Zero) {
                throw ExceptionHelper.NativeException("Could not open an Internet session.");
            }

            if (HttpLoggingEnabled && Log.IsDebugEnabled) {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Created http session {0}", sessionHandle);
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">passed from dispose</param>
        protected override void Dispose(bool disposing) {
            // Base runs first so this instance leaves its static slot before the handles are
            // closed.
            base.Dispose(disposing);
            if (disposing) {
                // Every pooled connection is closed before the session that owns its handle is
                // ended.
                lock (connections) {
                    foreach (NativeHttpConnection connection in connections.Values) {
                        connection.Dispose();
                    }

                    connections.Clear();
                }

                if (sessionHandle != IntPtr.Zero) {
                    if (HttpLoggingEnabled && Log.IsDebugEnabled) {
                        Log.DebugFormat(CultureInfo.InvariantCulture, "Closing http session {0}", sessionHandle);
                    }

                    if (!EndSession(sessionHandle)) {
                        IntPtr currentSessionHandle = sessionHandle;
                        // The handle is cleared before the throw, so a later Dispose does not try
                        // to end the same session again.
                        sessionHandle = IntPtr.Zero;
                        throw ExceptionHelper.NativeException("The session with handle {0} could not be closed.", currentSessionHandle.ToInt64());
                    }

                    sessionHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Get connection.
        /// </summary>
        /// <param name="uri">any uri with correct hostname and port</param>
        /// <returns>the connection</returns>
        public NativeHttpConnection GetConnection(System.Uri uri) {
            Robustness.ValidateArgumentNotNull("uri", uri);
            // Keyed by lower-cased scheme, host and port, so every path on an origin shares one
            // pooled connection.
            Uri connectionKey = new Uri(HttpClient.GetSchemeHostPort(uri));
            NativeHttpConnection connection = null;
            lock (connections) {
                // A pooled connection that has lost its handle is replaced, not reused. The
                // replaced object is not disposed here, but its handle is already zero.
                if (!connections.TryGetValue(connectionKey, out connection)
                    || !connection.IsConnected) {
                    // Created under the lock, so two callers cannot open duplicate connections for
                    // one key.
                    connection = CreateConnection(sessionHandle, connectionKey);
                    if (connection == null) throw new ArgumentNullException("NativeHttpClient.CreateConnection may not return null.");
                }

                connections[connectionKey] = connection;
            }

            return connection;
        }

        /// <summary>
        /// Returns the client identifier string.
        /// </summary>
        /// <returns>the client identifier string</returns>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            // Builds the user agent text, for example "Mozilla/4.0
            // Elteno.Dxp.Framework.HttpClient/<version> <id> ... (compatible; .NET
            // CLR<version>)". There is no space after "CLR".
            sb.Append("Mozilla/4.0 ");
            sb.Append("Elteno.Dxp.Framework.HttpClient/");
            sb.Append(FrameworkAssemblyVersion);
            sb.Append(' ');
            sb.Append(ClientIdentifier);
            sb.Append(' ');
            sb.Append("Elteno.Dxp.VersionInfo/");
            sb.Append(ProductConstants.ProductVersion);
            sb.Append(' ');
            sb.Append("Elteno.Dxp.ClientType/");
            // Reads the static Client type set at Initialize, so every native client reports the
            // same type.
            sb.Append(HttpClient.Client);
            sb.Append(' ');
            sb.Append("(compatible; .NET CLR");
            sb.Append(System.Environment.Version);
            sb.Append(")");
            return sb.ToString();
        }
    }
}

using DraraNor.LiveView.API.Impl;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Utility class for obtaining connections to LiveView [http|https] endpoints.
    /// </summary>
    public sealed class LiveViewConnectionFactory
    {
        /// <summary>
        /// Explicit static constructor to tell C# compiler not to mark type as beforefieldinit.
        /// </summary>
        static LiveViewConnectionFactory()
        { // try to log the versions of core library and assembly, not essential, but useful
            // Version logging happens once per process, only when this variable parses to an
            // integer above 1.
            string loggingLevel = System.Environment.GetEnvironmentVariable("DRARANOR_LOG_LEVEL");
            if (loggingLevel != null)
            {
                try {
                    if (UInt32.Parse(loggingLevel) > 1)
                    {
                        // Location can be empty for assemblies loaded from memory; the catch below
                        // swallows any failure, so logging never blocks type initialization.
                        Console.WriteLine(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ToString());
                        Console.WriteLine(FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(DraraNor.SB.Schema)).Location).ToString());
                    } // still NOT essential, do not freeze anything if this fails on a minimal platform: ignore exceptions without logging
                } catch (Exception) { }
            }
        }

        private LiveViewConnectionFactory()
        {
            // non-instantiable
        }

        /// <summary>
        /// Returns a connection using the given URI string.
        /// </summary>
        /// <param name="uri">URI string.</param>
        /// <returns> A new LiveView connection.</returns>
        /// <exception cref="LiveViewException">If the URI is invalid.</exception>
        public static ILiveViewConnection GetConnection(string uri)
        {
            // An invalid string throws from FromString before any connection object is created.
            LiveViewURI lvUri = LiveViewURI.FromString(uri);
            ConnectionConfig cfg = new ConnectionConfig(lvUri);
            return new LiveViewConnectionWebServiceImpl(cfg);
        }

        /// <summary>
        /// Returns a connection to a LiveView endpoint.
        /// </summary>
        /// <param name="uri">URI instance.</param>
        /// <returns>A new LiveView connection.</returns>
        public static ILiveViewConnection GetConnection(LiveViewURI uri)
        {
            ConnectionConfig cfg = new ConnectionConfig(uri);
            return new LiveViewConnectionWebServiceImpl(cfg);
        }

        /// <summary>
        /// Returns a connection given the configured connection.
        /// </summary>
        /// <param name="cfg">The configuration for this connection.</param>
        /// <returns>A new LiveView connection.</returns>
        public static ILiveViewConnection GetConnection(ConnectionConfig cfg)
        {
            return new LiveViewConnectionWebServiceImpl(cfg);
        }

        /// <summary>
        /// Return a connection that will contact many LiveView servers to aggregate/join the query results.
        /// </summary>
        /// <param name="cfg">Configuration describing how to connect to the LiveView servers and how to combine the results.</param>
        /// <param name="waitForConnection">Wait for all connection attempts to either succeed or error.</param>
        /// <returns>A new connection that uses multiple LiveView endpoints.</returns>
        public static ILiveViewMultiConnection GetConnection(MultiConnectionConfig cfg, bool waitForConnection)
        {
            // Connect runs before the caller receives the connection; with waitForConnection it
            // blocks until every endpoint succeeds or fails.
            LiveViewMultiConnectionImpl impl = new LiveViewMultiConnectionImpl(cfg);
            impl.Connect(waitForConnection);
            return impl;
        }

        /// <summary>
        /// Build a connection from an auth-enabled, but token-less, initial TCDS URI.
        /// The supplied credentials are used to authenticate to the TCDS URI, which
        /// responds with an HTTP redirect, which carries the real LiveView URI for 
        /// connecting and the credentials that should be used to connect. From there
        /// on, ConnectionConfig.FromTcdsAuthUri provides the actual configuration.
        /// </summary>
        /// <exception cref="LiveViewException">Construction fails with ArgumentException if authentication produces a bad redirect, or fails</exception>
        /// <param name="cfg">Configuration holding the auth-enabled TCDS URI and the authentication for it</param>
        /// <returns></returns>
        public static ILiveViewConnection GetConnectionFromTcds(ConnectionConfig cfg)
        {
            // Makes a blocking HTTP precheck to the TCDS endpoint and throws on failure.
            ConnectionConfig newCfg  = ConnectionConfig.FromTcdsAuthUri(cfg.URI, cfg.Authentication);
            // The redirect only supplies URI and credentials, so handlers, timeout, compression
            // and the remaining settings must be copied from the caller's config.
            newCfg.CopyNonTcdsFrom(cfg); // reset handler etc., let LiveView client implementation take it from here
            // The new connection uses the redirected configuration, not the caller's.
            return GetConnection(newCfg);
        }

        /// <summary>
        /// Returns a connection that is bound to the returned background worker.
        /// </summary>
        /// <remarks>
        /// The connection asynchronously connects to the server.  Any actions on the connection will 
        /// fail until the connection is established.
        /// </remarks>
        /// <param name="cfg">The configuration to use.</param>
        /// <returns>A new background worker bound to a LiveView connection.</returns>
        public static ConnectionBackgroundWorker GetBackgroundConnection(ConnectionConfig cfg)
        {
            ConnectionBackgroundWorker bk = new ConnectionBackgroundWorker();

            // The connection is bound to the worker, which then runs Connect; the caller must
            // still call RunWorkerAsync to start it.
            LiveViewConnectionWebServiceImpl conn = new LiveViewConnectionWebServiceImpl(cfg, bk);
            bk.Connection = conn;
            bk.DoWork += new DoWorkEventHandler(conn.Connect);

            return bk;
        }
    }
}

using System;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using log4net;

using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.HttpClient {
    /// <summary>
    /// Client initialization.
    /// </summary>
    [FriendVisible(false)]
    internal sealed class ManagedHttpClient : HttpClient {
        private X509Certificate clientCertificate;

        /// <summary>
        /// Gets or sets the client certificate.
        /// </summary>
        public X509Certificate ClientCertificate {
            get {
                return clientCertificate;
            }
            set {
                // Null is rejected, so after a certificate is set it cannot be cleared again.
                Robustness.ValidateArgumentNotNull("ClientCertificate", value);
                clientCertificate = value;
            }
        }

        /// <summary>
        /// Gets whether the client is interactive.
        /// </summary>
        /// <returns>true if interactive</returns>
        public override bool IsInteractive {
            get {
                // The managed client never counts as interactive.
                return false;
            }
        }

        /// <summary>
        /// Creates this type of client.
        /// </summary>
        /// <param name="uri">The uri</param>
        /// <param name="isInternalRequest">whether the request is internal</param>
        /// <returns>the request</returns>
        protected override WebRequest CreateCore(Uri uri, bool isInternalRequest) {
            // Note activator overloads are platform specific (cannot rely on default activator overloads).
            WebRequest request = Activator.CreateInstance(typeof(HttpWebRequest), BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { uri, null }, null) as HttpWebRequest;

            // Activator.CreateInstance with NonPublic binding calls the internal (uri, null)
            // constructor, so request is null only if the result is not an HttpWebRequest. The
            // client certificate goes only to internal requests, so it is never sent to outside
            // hosts.
            if (clientCertificate != null && request != null && isInternalRequest) {
                ((HttpWebRequest)request).ClientCertificates = new X509CertificateCollection(new X509Certificate[] { clientCertificate });
            }

            return request;
        }

        /// <summary>
        /// Does nothing: the managed client keeps no browser session to end.
        /// </summary>
        internal override void EndBrowserSession() { }
    }
}

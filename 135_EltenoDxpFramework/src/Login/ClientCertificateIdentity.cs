using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Implements a client certificate identity. <br />
    /// Instances of this class are serializable.
    /// </summary>
    [Serializable]
    internal class ClientCertificateIdentity : EltenoIdentity
    {
        [NonSerialized]
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ClientCertificateIdentity));

        /// <summary>
        /// Only the thumbprint, store location and store name are serialized, so a restored
        /// identity can find its certificate again in the Windows store.
        /// </summary>
        private string thumbprint;
        private StoreLocation storeLocation;
        private StoreName storeName;
        /// <summary>
        /// The certificate object is not serialized. After deserialization it stays null until
        /// ClientCertificate loads it again by thumbprint.
        /// </summary>
        [NonSerialized] private X509Certificate2 clientCertificate;

        private ClientCertificateIdentity(string name, X509Certificate2 clientCertificate, StoreLocation storeLocation, StoreName storeName)
            : base(name, null, AuthenticationScheme.ClientCertificate)
        {
            // The name goes to the base first; the certificate, thumbprint and store fields are
            // then set through the same validation that ReplaceCertificate applies to callers.
            ReplaceCertificate(clientCertificate, storeLocation, storeName);
        }

        public ClientCertificateIdentity(X509Certificate2 clientCertificate, StoreLocation storeLocation = StoreLocation.CurrentUser, StoreName storeName = StoreName.My)
            : this(GetDisplayNameFromCertificate(clientCertificate), clientCertificate, storeLocation, storeName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the identity class using the specified serialization.
        /// </summary>
        /// <param name="info">The object that holds the object's data.</param>
        /// <param name="context">The context of the serialization.</param>
        public ClientCertificateIdentity(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The certificate itself is not restored here. It is loaded lazily on first access to
            // ClientCertificate.
            this.thumbprint = GetValue<string>(info, SerializationKeys.Thumbprint, null, false);
            this.storeLocation = GetValue<StoreLocation>(info, SerializationKeys.StoreLocation, null, false);
            this.storeName = GetValue<StoreName>(info, SerializationKeys.StoreName, null, false);
        }

        private static class SerializationKeys
        {
            public const string Thumbprint = "thumbprint";
            public const string StoreLocation = "storeLocation";
            public const string StoreName = "storeName";
        }

        /// <summary>
        /// Gets the object data for later serialization.
        /// </summary>
        /// <param name="info">The object that holds the object's data.</param>
        /// <param name="context">The context of the serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(SerializationKeys.Thumbprint, this.thumbprint);
            info.AddValue(SerializationKeys.StoreLocation, this.storeLocation);
            info.AddValue(SerializationKeys.StoreName, this.storeName);
        }

        /// <summary>
        /// Client certificate used for authentication.
        /// </summary>
        public X509Certificate2 ClientCertificate
        {
            get
            {
                // Lazy-load client certificate
                if (this.clientCertificate == null)
                {
                    // If the load fails, the field stays null and the next access searches the
                    // store again. A certificate that has been removed therefore gives null each
                    // time rather than an exception.
                    TryLoadCertificate(this.Thumbprint, this.storeLocation, this.storeName, out this.clientCertificate);
                }

                return this.clientCertificate;
            }
        }

        /// <summary>
        /// The thumbprint for the client certificate.
        /// </summary>
        public string Thumbprint
        {
            get { return this.thumbprint; }
        }

        /// <summary>
        /// The StoreLocation for the client certificate.
        /// </summary>
        public StoreLocation StoreLocation
        {
            get { return this.storeLocation; }
        }

        /// <summary>
        /// The StoreName for the client certificate.
        /// </summary>
        public StoreName StoreName
        {
            get { return this.storeName; }
        }

        /// <summary>
        /// Create a client identity from a certificate stored in a certificate store.
        /// </summary>
        /// <param name="thumbprint">Thumbprint of the client certificate.</param>
        /// <param name="storeLocation">Certificate store location for the certificate.</param>
        /// <param name="storeName">Certificate store name for certificate.</param>
        /// <returns>New instance.</returns>
        public static ClientCertificateIdentity CreateFromThumbprint(string thumbprint, StoreLocation storeLocation = StoreLocation.CurrentUser, StoreName storeName = StoreName.My)
        {
            Robustness.ValidateArgumentNotNull("thumbprint", thumbprint);

            // A missing, duplicate or unreadable certificate all show up as false here, so every
            // one of them ends in the same AuthenticationException.
            if (TryLoadCertificate(thumbprint, storeLocation, storeName, out X509Certificate2 certificate))
            {
                string name = GetDisplayNameFromCertificate(certificate);
                return new ClientCertificateIdentity(name, certificate, storeLocation, storeName);
            }

            throw new AuthenticationException("Could not load certificate with thumbprint " + thumbprint + ".");
        }

        /// <summary>
        /// Replace the certificate for this client certificate identity.
        /// </summary>
        /// <param name="clientCertificate">The new client certificate.</param>
        /// <param name="storeLocation">Certificate store location for the certificate.</param>
        /// <param name="storeName">Certificate store name for certificate.</param>
        public void ReplaceCertificate(X509Certificate2 clientCertificate, StoreLocation storeLocation, StoreName storeName)
        {
            Robustness.ValidateArgumentNotNull("clientCertificate", clientCertificate);
            // The thumbprint is the key used to reload the certificate after deserialization, so a
            // certificate without one is rejected here.
            Robustness.ValidateArgumentNotNull("Thumbprint", clientCertificate.Thumbprint);

            this.clientCertificate = clientCertificate;
            // The thumbprint is always taken from the certificate, which keeps it matching the
            // cached certificate object.
            this.thumbprint = clientCertificate.Thumbprint;
            this.storeLocation = storeLocation;
            this.storeName = storeName;
        }

        /// <summary>
        /// Create a good display name for the certificate.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <returns>Display name for certificate.</returns>
        public static string GetDisplayNameFromCertificate(X509Certificate2 certificate)
        {
            Robustness.ValidateArgumentNotNull("certificate", certificate);
            // If FriendlyName is empty, the result starts with " - " followed by the subject.
            return certificate.FriendlyName + " - " + certificate.Subject;
        }

        /// <summary>
        /// Returns the display string for the object.
        /// </summary>
        /// <returns>The object.</returns>
        public override string ToString()
        {
            // This reads ClientCertificate, so ToString can open the certificate store and log
            // warnings when the certificate is not cached yet.
            return $"{nameof(ClientCertificateIdentity)}: {this.storeLocation}/{this.storeName}, {X509CertificateInformation.GetCertificateDebugInformation(this.ClientCertificate)}";
        }

        private static bool TryLoadCertificate(string thumbprint, StoreLocation storeLocation, StoreName storeName, out X509Certificate2 certificate)
        {
            certificate = null;

            // A deserialized identity can carry a null thumbprint, and that case is turned away
            // before the store is opened.
            if (string.IsNullOrEmpty(thumbprint) == true)
            {
                Log.Info("Cannot load certificate with empty thumbprint.");            //NOSONAR
                return false;
            }

            try
            {
                using (X509Store store = new X509Store(storeName, storeLocation))
                {
                    store.Open(OpenFlags.ReadOnly);

                    // validOnly is false, so expired or untrusted certificates are still found.
                    // Validation is left to whoever uses the certificate.
                    X509Certificate2Collection certificateCollectionFound = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);
                    if (certificateCollectionFound.Count == 0)
                    {
                        Log.Warn($"Cannot load certificate with thumbprint {thumbprint} in {storeLocation}/{storeName}. No result when searching for it.");                    //NOSONAR
                        return false;
                    }

                    // More than one match is treated as a failure, not a pick, so the identity
                    // never binds to an ambiguous certificate.
                    if (certificateCollectionFound.Count != 1)
                    {
                        Log.Warn($"Cannot load certificate with thumbprint {thumbprint} in {storeLocation}/{storeName}. More than one result from it.");                    //NOSONAR

                        foreach (var cert in certificateCollectionFound)
                        {
                            Log.Warn(X509CertificateInformation.GetCertificateDebugInformation(cert));                //NOSONAR
                        }

                        return false;
                    }

                    certificate = certificateCollectionFound[0];
                    return true;
                }
            }

            //NOSONARBEGIN
            catch (Exception ex)
            {
                // Every store failure, such as access denied or a missing store, is logged and
                // reported as false. The exception is never passed to the caller.
                Log.Warn($"Cannot load certificate with thumbprint {thumbprint} from {storeLocation}/{storeName}.", ex);
            }

            //NOSONAREND

            return false;
        }
    }
}

using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// Client certificate authentication.
    /// </summary>
    internal class ClientCertificateAuthenticator : PromptingAuthenticator<ClientCertificateIdentity>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ClientCertificateAuthenticator));

        /// <summary>
        /// Certificates are always looked up in the current user's personal store.
        /// </summary>
        public const StoreLocation StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser;
        public const StoreName StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;

        public ClientCertificateAuthenticator(ServerInformation serverInformation)
            : base(serverInformation)
        {
        }

        protected override void ConfigureWebRequest(EltenoHttpRequest request,
            ClientCertificateIdentity identity)
        {
            if (identity.ClientCertificate == null)
            {
                Log.Warn("Cannot authenticate request with Client Certificate Authentication without a " +
                         "certificate.");
            }
            else
            {
                request.AddClientCertificateAuthentication(identity.ClientCertificate);
            }
        }

        protected override bool IsCorrectAuthenticationScheme(AuthenticationScheme authenticationScheme)
        {
            return (authenticationScheme == AuthenticationScheme.ClientCertificate);
        }

        protected override bool TryReAuthenticateUsingPrompt(IServiceProvider serviceProvider,
            PromptService promptService,
            ServerInformation serverInformation,
            LoginInfo currentLoginInfo,
            EltenoPrincipal principal,
            ClientCertificateIdentity identityFromPrincipal)
        {
            var parentWindowHandleCallback = new ClientCertificatePromptModel.ShowSelectCertificateDialogCallback(parentWindow =>
            {
                return PromptForCertificateIfMoreThanOne(
                    serverInformation.Uri,
                    parentWindow,
                    ClientCertificateAuthenticator.StoreLocation,
                    ClientCertificateAuthenticator.StoreName,
                    ProductConstants.ProductCaption);
            });

            // The chosen certificate is registered for the server before the identity
            // is switched to it.
            var certificateLoginCallback = new ClientCertificatePromptModel.CertificateLoginCallback((X509Certificate2 certificate, out string error) =>
            {
                EltenoHttpClient.Instance.Settings.SetClientCertificate(serverInformation.Uri, certificate);
                identityFromPrincipal.ReplaceCertificate(certificate, ClientCertificateAuthenticator.StoreLocation, ClientCertificateAuthenticator.StoreName);
                var logged = TryReAuthenticateAndSave(serverInformation,
                    currentLoginInfo,
                    principal,
                    identityFromPrincipal.Name, out error);

                return logged;
            });

            var model = new ClientCertificatePromptModel(serverInformation, parentWindowHandleCallback, certificateLoginCallback);

            if (promptService.Prompt(model) == PromptResult.Cancel)
            {
                Log.Info("User cancelled the prompt for password, so no longer authorized on the Elteno Server.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method tries to find the client certificates that are installed in the operating system, and performs various
        /// checks to see which certificates can be used for client certificate authentication. If we find more than one
        /// certificate that can be used for client certificate authentication, this method shows a dialog
        /// <see cref="X509Certificate2UI.SelectFromCollection"/> to give end desicion to the user. If we don't find any
        /// certificates <c>null</c> is returned, and if we only find one certificate, this certificate is returned.
        /// </summary>
        /// <param name="parentWindow">The parent window to use when showing the dialog, or <c>IntPtr.Zero</c> if no parent window.</param>
        /// <param name="storeLocation">
        /// Store Location for the certificate.
        /// </param>
        /// <param name="storeName">
        /// Store name for the certificate.
        /// </param>
        /// <param name="productCaption">The product caption.</param>
        /// <returns>
        /// The X509 certificate that the user selected, or <c>null</c> if the user does not select any certificate.
        /// </returns>
        public static X509Certificate2 PromptForCertificateIfMoreThanOne(Uri server,
            IntPtr parentWindow,
            StoreLocation storeLocation,
            StoreName storeName,
            string productCaption)
        {
            // The selection dialog exists only on Windows; elsewhere no certificate is offered.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return null;
            }

            var certificates = GetClientAuthenticationCertificates(storeLocation, storeName);

            if (EltenoHttpClient.HttpTraceEnabled(Log))
            {
                TraceLogger.Trace(Log, "Prompt for certificate found following certificates to select from.");
                foreach (var certificate in certificates)
                {
                    TraceLogger.Trace(Log, " * " + X509CertificateInformation.GetCertificateDebugInformation(certificate));

                }
            }

            // A single candidate is returned without a dialog; with none, the dialog is still
            // shown with an empty list and then null is returned.
            if (certificates.Count == 1)
            {
                return certificates[0];
            }

            var selectedCertificates = X509Certificate2UI.SelectFromCollection(certificates,
                Localization.FormatInvariant(Framework.Properties.Resources.ClientCertificatePromptCaption, productCaption),
                Localization.FormatInvariant(Framework.Properties.Resources.ClientCertificatePromptMessage, server.Host),
                X509SelectionFlag.SingleSelection,
                parentWindow);

            return selectedCertificates.Count > 0 ? selectedCertificates[0] : null;
        }

        /// <summary>
        /// Returns only certificates valid for client authentication that carry a private key;
        /// expired ones are included because validity is not checked.
        /// </summary>
        public static X509Certificate2Collection GetClientAuthenticationCertificates(StoreLocation storeLocation,
            StoreName storeName)
        {
            using (var store = new X509Store(storeName, storeLocation))
            {
                // OpenExistingOnly makes Open throw when the store does not exist instead of
                // creating it.
                store.Open(OpenFlags.OpenExistingOnly);
                var allCerts = store.Certificates.Find(X509FindType.FindByApplicationPolicy,
                    "1.3.6.1.5.5.7.3.2", false);

                var certs = new X509Certificate2Collection();
                foreach (var certificate in allCerts)
                {
                    if (certificate.HasPrivateKey)
                    {
                        certs.Add(certificate);
                    }
                }

                return certs;
            }
        }

        /// <since>9.2</since>
        public static void ShowCertificate(X509Certificate2 certificate, IntPtr parent)
        {
            Robustness.ValidateArgumentNotNull("certificate", certificate);
            X509Certificate2UI.DisplayCertificate(certificate, parent);
        }
    }
}

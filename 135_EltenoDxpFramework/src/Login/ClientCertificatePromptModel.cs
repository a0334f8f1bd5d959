using System;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.Login
{
    /// <summary>
    /// This holds the server together with the two callbacks a certificate prompt needs: one to
    /// pick a certificate and one to try signing in with it.
    /// </summary>
    internal class ClientCertificatePromptModel
    {
        public ClientCertificatePromptModel(ServerInformation server, ShowSelectCertificateDialogCallback selectCertificate, CertificateLoginCallback loginCertificate)
        {
            this.Server = server;
            this.SelectCertificate = selectCertificate;
            this.LoginCertificate = loginCertificate;
        }

        public ServerInformation Server { get; }
        public ShowSelectCertificateDialogCallback SelectCertificate { get; }
        public CertificateLoginCallback LoginCertificate { get; }

        /// <summary>
        /// Callback for showing certificate selection dialog, returns selected certificate or null if user cancelled.
        /// </summary>
        /// <param name="parentWindow">Parent window for dialog, can be IntPtr.Zero</param>
        /// <returns>Client certificate to use, or null if user cancelled.</returns>
        public delegate X509Certificate2 ShowSelectCertificateDialogCallback(IntPtr parentWindow);

        /// <summary>
        /// Callback when selected a client certificate, success or fail, error is set when fail.
        /// </summary>
        /// <param name="certificateToLogin">Client certificate for login.</param>
        /// <param name="error">Error string on fail, explanation why login could not succeed.</param>
        /// <returns>True if successful login, false if fail.</returns>
        public delegate bool CertificateLoginCallback(X509Certificate2 certificateToLogin, out string error);
    }
}

using System;
using System.Net;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Basic authentication (user name and password) for accessing an authenticated LiveView endpoint.
    /// </summary>
    public sealed class LiveViewBasicAuth : IAppliableLveViewAuth, ILiveViewAuth
    {
        /// <summary>
        /// Use this user and password to authenticate, unless part of the URI.
        /// </summary>
        public NetworkCredential credentials { get; set; }

        /// <summary>
        /// Create basic authentication config
        /// </summary>
        /// <param name="creds">Username and password for a LiveView service</param>
        public LiveViewBasicAuth(NetworkCredential creds)
        {
            this.credentials = creds;
        }

        /// <summary>
        /// Create basic authentication config
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="password">The password</param>
        public LiveViewBasicAuth(string username, string password)
        {
            credentials = new NetworkCredential(username, password);
        }

        /// <summary>
        /// The credential cache is keyed to this request's URI with the Basic scheme, so the
        /// credentials are offered only there. With no user name nothing is attached.
        /// </summary>
        void IAppliableLveViewAuth.ApplyAuth(HttpWebRequest webRequest)
        {
            webRequest.UseDefaultCredentials = false; // explicit authentication only
            if (credentials != null && credentials.UserName != null) // credentials were provided
            {
                CredentialCache cd = new CredentialCache();
                cd.Add(new Uri(webRequest.RequestUri.AbsoluteUri), "Basic", credentials);
                webRequest.Credentials = cd;
            }
        }
    }

    /// <summary>
    /// Use NTLM authentication. No credentials by default. Specific credentials must be also available
    /// in a Kerberos ticket in the CLR environment. Set UseKerberosTickets = true to connect
    /// with a Windows user's credentials.
    /// </summary>
    public sealed class LiveViewKerberosNtlmAuth : IAppliableLveViewAuth, ILiveViewAuth
    {
        /// <summary>
        /// Use Kerberos ticket to authenticate as the currently logged-in Windows user. Only available on 
        /// Windows platform with Kerberos CredSSP available and configured.
        /// </summary>
        public bool UseKerberosTickets { get; set; }

        /// <summary>
        /// Create NTLM Kerberos authentication config
        /// </summary>
        public LiveViewKerberosNtlmAuth()
        {
        }

        void IAppliableLveViewAuth.ApplyAuth(HttpWebRequest webRequest)
        {
            // False leaves the request without any credentials.
            webRequest.UseDefaultCredentials = UseKerberosTickets;
        }
    }

    /// <summary>
    /// Use Bearer header with the given Token
    /// </summary>
    public sealed class LiveViewBearerAuth : IAppliableLveViewAuth, ILiveViewAuth
    {
        public string Token { get; set; }

        void IAppliableLveViewAuth.ApplyAuth(HttpWebRequest webRequest)
        {
            webRequest.UseDefaultCredentials = false; // explicit authentication only
            // A null Token still sends the header, with an empty value after "Bearer ".
            webRequest.Headers.Add("Authorization", "Bearer " + Token);
        }
    }
}

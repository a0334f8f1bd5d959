using System;
using System.Xml;

namespace Elteno.Dxp.Services.WCF
{
    /// <summary>
    /// Holds data about the service that is currently being built, used to share data between the client, binding element and the request channel.
    /// </summary>
    internal class WcfServiceData
    {
        /// <summary>
        /// Both accessors check the principal against the current one, so all reads and writes must
        /// happen on a thread running as this principal.
        /// </summary>
        private EltenoPrincipal? principal;

        /// <summary>
        /// The name of the service, normally is the URL to the service.
        /// </summary>
        public string? ServiceName { get; set; }

        /// <summary>
        /// True if the service is using HTTPS.
        /// </summary>
        public bool IsHttps { get; set; }

        /// <summary>
        /// The Elteno principal that this service is currently used in. Only allow the principal to be the same as the current principal.
        /// </summary>
        public EltenoPrincipal? Principal
        {
            get
            {
                // The comparison is by reference or overloaded equality; any other current
                // principal throws instead of returning a stale identity.
                if (EltenoPrincipal.CurrentNotNull != this.principal)
                {
                    throw new InvalidOperationException($"Cannot create SOAP call since service principal '{this.principal}' is not the same as the current principal '{EltenoPrincipal.CurrentIPrincipal}'.");
                }

                return this.principal;
            }

            set
            {
                if (EltenoPrincipal.CurrentNotNull != value)
                {
                    throw new InvalidOperationException($"Cannot create SOAP service since service principal '{value}' is not the same as the current principal '{EltenoPrincipal.CurrentIPrincipal}'.");
                }

                this.principal = value;
            }
        }

        /// <summary>
        /// If a 401 reply from the web server should cause a re-authentication to be performed.
        /// </summary>
        public bool AllowReAuthenticate { get; set; } = true;

        /// <summary>
        /// Controls the quota settings for the dictionary reader when the SOAP message is read.
        /// </summary>
        public XmlDictionaryReaderQuotas? XmlDictionaryReaderQuotas { get; set; }

        /// <summary>
        /// Override to display user name and service name for error tracking.
        /// </summary>
        /// <returns>Text description of the service data.</returns>
        public override string ToString()
        {
            // This uses the checked getter, so ToString throws when called from a thread with a
            // different principal.
            return this.Principal!.Identity.Name + " - " + this.ServiceName;
        }
    }
}

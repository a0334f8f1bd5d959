/*
 * Describes a failed OAuth2 client registration with an optional raw message, an optional
 * exception and a fixed localized message for display.
 */
using Elteno.Dxp.Framework.Properties;
using System;

namespace Elteno.Dxp.Framework.Login
{
    internal sealed class OAuth2ClientRegistrationError
    {
        public string Message { get; }

        /// <summary>
        /// Every instance gets this same resource text, whatever message or exception is passed.
        /// </summary>
        public string LocalizedMessage { get; } = Resources.OAuth2_Authentication_RegisterClient_FailedToRegisterOAuthClient;

        public Exception Exception { get; }

        public OAuth2ClientRegistrationError(string message, Exception exception = null)
        {
            Message = message;
            Exception = exception;
        }

        public OAuth2ClientRegistrationError(Exception exception)
            : this(null, exception)
        {
        }
    }
}

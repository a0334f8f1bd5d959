/*
 * Runs a browser popup sign-in that gets an OAuth 2.0 authorization code and exchanges it for an
 * adapter token. The constructor asks the token authentication service for a redirect address
 * built from placeholder protocol and host, then for web authentication info (sign-in address and
 * state) for the given settings. GetSignInJavascript emits a script that opens the sign-in address
 * in a popup, waits for a localStorage entry keyed by the state, and copies the result into the
 * hidden inputs written by AppendResultHiddenInputElements. Those values then feed
 * GetAuthenticationRedirectAddress and ExchangeAuthorizationCodeForTokens, or
 * GetAuthorizationEndpointErrorMessage on error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.MicrosoftCommon.Properties;

namespace Elteno.Dxp.Data.Adapters.MicrosoftCommon
{
    internal sealed class AzureWebAuthorization
    {
        #region Constants

        /// <summary>
        /// These IDs are used both by the hidden inputs written in AppendResultHiddenInputElements
        /// and by the jQuery selectors in the script, so the two stay in step only through these
        /// constants.
        /// </summary>
        internal const string AuthorizationCodeHtmlHiddenInputId = "aadSignInAuthCode";
        internal const string ErrorCodeHtmlHiddenInputId = "aadSignInAuthError";
        internal const string UrlProtocolHtmlHiddenInputId = "aadRedirectProtocol";
        internal const string UrlHostHtmlHiddenInputId = "aadRedirectHost";

        /// <summary>
        /// Passed to the service instead of a real protocol and host, so the sign-in URL contains
        /// them literally; the script swaps them for window.location.protocol and
        /// window.location.host in the browser.
        /// </summary>
        private const string RedirectProtocolPlaceholder = "_RedirectProtocol_";
        private const string RedirectHostPlaceholder = "_RedirectHost_";

        private const string AuthorizationCodeJsFieldName = "code";
        private const string ErrorCodeJsFieldName = "error";

        private const string HiddenInputFieldFormat = @"<input type=""hidden"" name=""{0}"" id=""{0}"" />";

        /// <summary>
        /// {0} and {1} are filled with literal braces because String.Format would otherwise read
        /// the JavaScript braces as slots. {2} is the sign-in function name, {3} a variable holding
        /// the state {5} that serves as the storage key, {4} the sign-in address, {6}-{11} pair
        /// hidden input IDs with result fields, {12}/{13} the placeholders and {14} the dialog
        /// root. The window flag stops a second popup if the script runs twice; both the storage
        /// handler and the dialogclose handler clear the key, listener and flag.
        /// </summary>
        private const string AuthenticationJsScriptFormat = @"
var {3} = '{5}';
function {2}()
{0}
    // TSDC-3088: this is to make sure that only one popup is opened in IE even if this script runs twice
    if (!window.Elteno{2}PopupOpened)
    {0}
        var url = '{4}'.replace('{12}', window.location.protocol).replace('{13}', window.location.host);
        window.open(url, 'EltenoMsAadAuth' );
        window.Elteno{2}PopupOpened = true;
        window.addEventListener('storage', On{2}StorageChanged);
    {1}
{1};
function On{2}StorageChanged(e)
{0}
    if (e.key === {3})
    {0}
        var result = JSON.parse(e.newValue);
        localStorage.removeItem({3});
        window.removeEventListener('storage', On{2}StorageChanged);
        window.Elteno{2}PopupOpened = undefined;
        $('#{6}').val(result.{7});
        $('#{8}').val(result.{9});
        $('#{10}').val(window.location.protocol);
        $('#{11}').val(window.location.host);
        Prompt.clickOk();
    {1}
{1};
$('#{14}').closest('.sf-element-modal-dialog').on('dialogclose', function()
    {0}
        localStorage.removeItem({3});
        window.removeEventListener('storage', On{2}StorageChanged);
        window.Elteno{2}PopupOpened = undefined;
    {1});";

        #endregion

        #region Fields

        private readonly TokenAuthenticationSettings tokenAuthenticationSettings;
        private readonly ITokenAuthenticationService tokenAuthenticationService;
        private readonly TokenWebAuthenticationInfo webAuthenticationInfo;

        #endregion

        #region Constructors

        public AzureWebAuthorization(TokenAuthenticationSettings tokenAuthenticationSettings, IDataAdapterExecutionContext executionContext)
        {
            this.tokenAuthenticationSettings = tokenAuthenticationSettings;

            this.tokenAuthenticationService = executionContext.GetService<ITokenAuthenticationService>();

            // Placeholders stand in for protocol and host here because the script fills in the
            // page's own values when it opens the popup.
            string authenticationRedirectAddress = tokenAuthenticationService.GetAuthenticationRedirectAddress(RedirectProtocolPlaceholder, RedirectHostPlaceholder);
            this.webAuthenticationInfo = tokenAuthenticationService.GetWebAuthenticationInfo(tokenAuthenticationSettings, authenticationRedirectAddress);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes four empty hidden inputs, each with matching name and id, that the script fills
        /// with code, error, protocol and host; e.g. the first is &lt;input type="hidden"
        /// name="aadSignInAuthCode" id="aadSignInAuthCode" /&gt;.
        /// </summary>
        public static void AppendResultHiddenInputElements(TextWriter writer)
        {
            writer.Write(String.Format(CultureInfo.InvariantCulture, HiddenInputFieldFormat, AuthorizationCodeHtmlHiddenInputId));
            writer.Write(String.Format(CultureInfo.InvariantCulture, HiddenInputFieldFormat, ErrorCodeHtmlHiddenInputId));
            writer.Write(String.Format(CultureInfo.InvariantCulture, HiddenInputFieldFormat, UrlProtocolHtmlHiddenInputId));
            writer.Write(String.Format(CultureInfo.InvariantCulture, HiddenInputFieldFormat, UrlHostHtmlHiddenInputId));
        }

        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1505: OpeningCurlyBracketsMustNotBeFollowedByBlankLine", Justification = "Cs7 formatting is not correct")]
        public static string GetAuthorizationEndpointErrorMessage(string errorCode)
        {
            // https://tools.ietf.org/html/rfc6749#section-5.2
            string errorDescription;
            // Matching is case-insensitive through upper-casing, and a null code reaches default
            // through the null-conditional; e.g. "access_denied" becomes "ACCESS_DENIED" and
            // selects the consent-denied message.
            switch (errorCode?.ToUpperInvariant())
            {
                case "INVALID_REQUEST":
                    errorDescription = Resources.InvalidRequestErrorMessage;
                    break;
                case "UNAUTHORIZED_CLIENT":
                    errorDescription = Resources.AuthCodeFlowUnauthorizedClientErrorMessage;
                    break;
                case "ACCESS_DENIED":
                    errorDescription = Resources.ResourceOwnerDeniedConsentErrorMessage;
                    break;
                case "UNSUPPORTED_RESPONSE_TYPE":
                    errorDescription = Resources.AuthServerUnsupportedResponseTypeErrorMessage;
                    break;
                case "SERVER_ERROR":
                    errorDescription = Resources.ServerErrorErrorMessage;
                    break;
                case "TEMPORARILY_UNAVAILABLE":
                    errorDescription = Resources.TemporarilyUnavailableErrorMessage;
                    break;
                case "INVALID_RESOURCE":
                    errorDescription = Resources.InvalidResourceErrorMessage;
                    break;
                case "LOGIN_REQUIRED":
                    errorDescription = Resources.LoginRequiredErrorMessage;
                    break;
                case "INTERACTION_REQUIRED":
                    errorDescription = Resources.InteractionRequiredErrorMessage;
                    break;
                default:
                    errorDescription = null;
                    break;
            }

            // Known codes get the description followed by the code as originally given; unknown or
            // null codes fall back to a message carrying only the code.
            if (errorDescription != null)
            {
                return Localization.Format(Resources.ErrorDescriptionErrorCodeFormat, errorDescription, errorCode);
            }

            return Localization.Format(Resources.ErrorCodeMessage, errorCode);
        }

        /// <summary>
        /// Called with the real protocol and host read back from the hidden inputs, giving the
        /// redirect address to pass to ExchangeAuthorizationCodeForTokens.
        /// </summary>
        public string GetAuthenticationRedirectAddress(string protocol, string host)
        {
            return this.tokenAuthenticationService.GetAuthenticationRedirectAddress(protocol, host);
        }

        public string GetSignInJavascript(string signInFunctionName, string storageKeyVariableName, string contentsRootHtmlId)
        {
            // Argument order must match the numbered slots of AuthenticationJsScriptFormat;
            // inserting or moving one argument shifts every later slot.
            return string.Format(
                CultureInfo.InvariantCulture,
                AuthenticationJsScriptFormat,
                "{",
                "}",
                signInFunctionName,
                storageKeyVariableName,
                this.webAuthenticationInfo.AuthenticationAddress,
                this.webAuthenticationInfo.State,
                AuthorizationCodeHtmlHiddenInputId,
                AuthorizationCodeJsFieldName,
                ErrorCodeHtmlHiddenInputId,
                ErrorCodeJsFieldName,
                UrlProtocolHtmlHiddenInputId,
                UrlHostHtmlHiddenInputId,
                RedirectProtocolPlaceholder,
                RedirectHostPlaceholder,
                contentsRootHtmlId);
        }

        public AdapterToken ExchangeAuthorizationCodeForTokens(string authorizationCode, string redirectAddress, CancellationToken cancellationToken)
        {
            // Uses the same settings the sign-in address was built from and passes null for the
            // fourth argument.
            return this.tokenAuthenticationService.ExchangeAuthorizationCodeForToken(authorizationCode, this.tokenAuthenticationSettings, redirectAddress, null, cancellationToken);
        }

        #endregion
    }
}

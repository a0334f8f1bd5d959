/*
 * Exposes consent operations to a page script, which calls GiveConsent, RevokeConsent, HasConsent
 * and GetConsents by name; each call is answered on a background thread against a consent manager.
 * That manager is chosen by the origin type of the document save location. It is built in the
 * constructor and rebuilt whenever the document manager raises SaveLocationChanged, and any
 * existing consents are moved into the new one. Failed give, revoke and transfer steps are
 * reported as error notifications rather than exceptions.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Consent;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using System.Security.Principal;

namespace Elteno.Dxp.Web
{
    /// <summary>
    /// A web view for handling consent related tasks.
    /// </summary>
    internal sealed class ConsentWebView : Application.WebView.NonDocumentWebView
    {
        private readonly ConnectivityService connectivityService;
        private readonly DocumentManager<Application.Document> documentManager;
        /// <summary>
        /// Not readonly because CreateService replaces it on every save location change; it stays
        /// null when the location has no usable backing, such as a server origin with no connected
        /// server or a file system origin off Windows.
        /// </summary>
        private ConsentManager consentManager;
        private readonly NotificationService notificationService;

        public ConsentWebView(IServiceProvider serviceProvider, DocumentManager<Application.Document> documentManager, ConnectivityService connectivityService, NotificationService notificationService) : base(serviceProvider)
        {
            this.documentManager = documentManager;
            this.connectivityService = connectivityService;
            this.notificationService = notificationService;

            // Runs while consentManager is still null, so no consent transfer is attempted for the
            // first manager.
            this.CreateService();

            this.documentManager.SaveLocationChanged += this.SaveLocationChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching the handler stops the document manager from calling CreateService on a
            // disposed view and from keeping it reachable through the event.
            this.documentManager.SaveLocationChanged -= this.SaveLocationChanged;

            base.Dispose(disposing);
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            // The view Id is placed inside a single-quoted script string so the page can address
            // this view.
            scriptBuilder.AppendFormat("Elteno.Application.Consent.initialize('{0}');", this.Id);
        }

        /// <summary>
        /// Fails unless args is JSON holding a "consentDecision" object that converts to a
        /// decision; consentDecision is null unless the conversion succeeds.
        /// </summary>
        private static bool TryParseConsentDecision(string args, out ConsentDecision consentDecision)
        {
            consentDecision = null;
            return JsonBundle.TryDeserialize(args, out JsonBundle argsBundle)
                && argsBundle.TryGet("consentDecision", out JsonBundle consentDecisionBundle)
                && ConsentDecision.TryFromBundle(consentDecisionBundle, out consentDecision);
        }

        /// <summary>
        /// Consent is given through a read on the background thread; no modify call is handled.
        /// </summary>
        protected override void InvokeModifyCore(string method, string args)
        {
        }

        protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            // The comparison is ordinal, so method names must match exactly, including case.
            if (method.EqualsOrdinal("GiveConsent"))
            {
                var giveConsentDone = false;
                if (TryParseConsentDecision(args, out var consentDecision))
                {
                    // A null manager counts as failure. For example, if args fails to parse or no
                    // manager exists, giveConsentDone stays false and the error notification below
                    // is raised.
                    giveConsentDone = this.consentManager?.GiveConsent(consentDecision) ?? false;
                }

                if (!giveConsentDone)
                {
                    this.notificationService.AddErrorNotification(
                        WebControlResources.ConsentGiveFailedTitle,
                        WebControlResources.ConsentGiveFailedDescription);
                }

                // The same empty result is returned whether or not consent was given, so the page
                // learns of a failure only through the notification.
                return string.Empty.AsReadResult();
            }

            if (method.EqualsOrdinal("RevokeConsent"))
            {
                var revokeConsentDone = false;
                if (TryParseConsentDecision(args, out var consentDecision))
                {
                    revokeConsentDone = this.consentManager?.RevokeConsent(consentDecision) ?? false;
                }

                if (!revokeConsentDone)
                {
                    this.notificationService.AddErrorNotification(
                        WebControlResources.ConsentRevokeFailedTitle,
                        WebControlResources.ConsentRevokeFailedDescription);
                }

                return string.Empty.AsReadResult();
            }

            if (method.EqualsOrdinal("HasConsent"))
            {
                var hasConsent = false;
                if (TryParseConsentDecision(args, out var consentDecision))
                {
                    // No notification is raised here: bad arguments and a missing manager both
                    // produce {"hasConsent": false}.
                    hasConsent = this.consentManager?.HasConsent(consentDecision) ?? false;
                }

                return new JsonBundle
                {
                    ["hasConsent"] = hasConsent,
                }.AsReadResult();
            }

            if (method.EqualsOrdinal("GetConsents"))
            {
                var bundle = new JsonBundle
                {
                    ["consentDecisions"] = this.consentManager?.Consents.Select(cd => cd.ToBundle()).ToList() ?? new System.Collections.Generic.List<JsonBundle>(),
                };
                return bundle.AsReadResult();
            }

            // Any other method name is passed to the base view.
            return base.InvokeReadOnBackgroundThreadCore(method, args);
        }

        private void CreateService()
        {
            ConsentManager newConsentManager = null;

            switch (this.documentManager.DocumentSaveLocation.OriginType)
            {
                case DocumentLocationType.Server:
                    // Without a connected server, the manager stays null for server-origin
                    // locations.
                    if (this.connectivityService.Server != null)
                    {
                        newConsentManager = new ConsentManager(this.documentManager.DocumentSaveLocation.Id);
                    }

                    break;
                case DocumentLocationType.FileSystem:
                    // On other platforms a file system location gets no manager; on Windows the
                    // manager is keyed by the current Windows account name and the save path.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        newConsentManager = new ConsentManager(WindowsIdentity.GetCurrent().Name,
                            this.documentManager.DocumentSaveLocation.Path);
                    }
                    break;
                default:
                    // Every other origin type is keyed by the save path alone.
                    newConsentManager = new ConsentManager(this.documentManager.DocumentSaveLocation.Path);
                    break;
            }

            // Consents are transferred only when both managers exist; if the new one is null, the
            // old manager is dropped with no transfer and no notification.
            if (this.consentManager != null && newConsentManager != null &&
                !ConsentManager.ClearAndCopyConsents(this.consentManager, newConsentManager))
            {
                this.notificationService.AddErrorNotification(
                    WebControlResources.ConsentTransferFailedTitle,
                    WebControlResources.ConsentTransferFailedDescription);
            }

            // The new manager is installed even when the transfer failed.
            this.consentManager = newConsentManager;
        }

        private void SaveLocationChanged(object sender, EventArgs args)
        {
            // The manager is rebuilt on every change, even when the resulting manager has the same
            // kind.
            this.CreateService();
        }
    }
}

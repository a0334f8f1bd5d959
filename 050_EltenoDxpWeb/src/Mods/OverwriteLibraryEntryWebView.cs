/*
 * Drives a web dialog that shows two mod cards side by side: an existing library entry and a new
 * definition. The constructors capture the two card-data objects, and InitializeCore emits the
 * script that opens the dialog with both cards as JSON. Background reads serve card data for
 * either side in two ways: reloaded from the library by guid, which replaces the stored field, or
 * taken from the fields as they stand. Any other read goes to the icon lookup and then to the base
 * view. The modify path exports a certificate for whichever side's hash matches the argument.
 */
#pragma warning disable
namespace Elteno.Dxp.Web.Mods
{
    using System;
    using System.Text;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Mods;
    using Elteno.Dxp.Application.WebView;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Json;
    using Elteno.Dxp.Web.Export;

    internal sealed class OverwriteLibraryEntryWebView : NonDocumentWebView
    {
        readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Set by the three-argument constructor or replaced by a GetModCardData read with modPick
        /// "existing"; it stays null when the two-argument constructor is used.
        /// </summary>
        IModCardData existingMod;
        /// <summary>
        /// Never null after construction, but replaced by a GetModCardData read whose modPick is
        /// anything other than "existing".
        /// </summary>
        IModCardData newMod;

        /// <summary>
        /// Chains to the two-argument constructor first, so serviceProvider and newMod are
        /// validated before existingMod.
        /// </summary>
        public OverwriteLibraryEntryWebView(IServiceProvider serviceProvider, IModCardData existingMod, IModCardData newModDefinition)
            : this(serviceProvider, newModDefinition)
        {
            Robustness.ValidateArgumentNotNull("existingMod", existingMod);
            this.existingMod = existingMod;
        }

        public OverwriteLibraryEntryWebView(IServiceProvider serviceProvider, IModCardData newMod)
            : base(serviceProvider)
        {
            Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
            Robustness.ValidateArgumentNotNull("newMod", newMod);

            this.serviceProvider = serviceProvider;
            this.newMod = newMod;
        }

        protected override void InitializeCore(StringBuilder scriptBuilder)
        {
            // With the two-argument constructor existingMod is null and nothing is appended, so no
            // dialog script is emitted here.
            if (existingMod != null)
            {
                // Id is quoted as a string literal, while both bundles are inserted as raw JSON
                // object literals, existing first and new second.
                scriptBuilder.AppendFormat("Elteno.Mods.OverwriteLibraryEntryDialog.show('{0}', {1}, {2});", Id, existingMod.GetCardBundle().ToJson(), newMod.GetCardBundle().ToJson());
            }
        }

        protected override void InvokeModifyCore(string method, string args)
        {
            if ("exportCertificate".Equals(method, StringComparison.Ordinal))
            {
                IModCardData modToExport = null;

                // args is compared ordinally with each mod's hash, existing first; if neither
                // matches, modToExport stays null and is passed on as null.
                if (existingMod.GetMetadata().Hash.EqualsOrdinal(args))
                {
                    modToExport = existingMod;
                }
                else if (newMod.GetMetadata().Hash.EqualsOrdinal(args))
                {
                    modToExport = newMod;
                }

                // The document argument is null when no AnalysisApplication service is registered,
                // through the null-conditional access.
                CertificateExportTool.ExportModCertificate(serviceProvider.GetService<AnalysisApplication>()?.Document, modToExport);
            }
        }

        protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
        {
            if ("GetModCardData".Equals(method, StringComparison.Ordinal))
            {
                // args is expected to be a JSON object carrying a guid and a modPick string.
                var json = JsonBundle.Deserialize(args);
                Guid guid;
                // A missing or empty guid, a missing modPick, a failed library load and a null
                // definition all yield a null result rather than an exception.
                if (!json.TryGetGuid("guid", out guid) || guid.Equals(Guid.Empty))
                {
                    return null;
                }

                string modPick;
                if (!json.TryGet("modPick", out modPick))
                {
                    return null;
                }

                ModDefinition.ReadResult readResult;
                ModOrigin origin;
                Exception exception;
                if (!serviceProvider.RequireService<ILibraryMods>().TryLoadModDefinition(guid, out readResult, out origin, out exception))
                {
                    return null;
                }

                var modDefinition = readResult.ModDefinition;
                if (modDefinition == null)
                {
                    return null;
                }

                if (modPick.EqualsOrdinal("existing"))
                {
                    // Only the existing side gets its signature trust synced, and that work is
                    // handed to the application thread with the current session's trust service.
                    ApplicationThread.Invoke((ApplicationInvocation)(() =>
                        {
                            var signatureTrustService = SessionOverrides.CurrentOverrides.SignatureTrustService;
                            modDefinition.SignatureInfo.SyncTrustIfNeeded(signatureTrustService);
                        }));
                    // Reloading replaces the field, so later cached reads, certificate exports and
                    // icon reads use this definition.
                    existingMod = modDefinition;
                }
                else
                {
                    // Any modPick other than "existing", not only "new", replaces newMod.
                    newMod = modDefinition;
                }

                return modDefinition.GetCardBundle().AsReadResult();
            }

            // Serves the fields as they stand without touching the library; a modPick other than
            // "existing" or "new" falls through to the icon lookup below.
            if ("GetCachedModCardData".Equals(method, StringComparison.Ordinal))
            {
                string modPick;
                if (!JsonBundle.Deserialize(args).TryGet("modPick", out modPick))
                {
                    return null;
                }

                if (modPick.EqualsOrdinal("existing"))
                {
                    return existingMod.GetCardBundle().AsReadResult();
                }
                if (modPick.EqualsOrdinal("new"))
                {
                    return newMod.GetCardBundle().AsReadResult();
                }
            }

            // Unhandled methods are offered to ModSvgIcon with both mods (existingMod may still be
            // null), and go to the base class only when that returns null.
            var modSvgIconReadResult = ModSvgIcon.WebViewRead(method, args, new[] { existingMod, newMod });

            if (modSvgIconReadResult != null)
            {
                return modSvgIconReadResult;
            }

            return base.InvokeReadOnBackgroundThreadCore(method, args);
        }
    }
}

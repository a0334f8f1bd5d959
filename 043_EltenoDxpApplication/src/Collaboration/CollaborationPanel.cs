using log4net;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Collaboration
{
    /// <summary>
    /// Use to show a web page in a panel in the Client.
    /// </summary>
    /// <seealso cref="Elteno.Dxp.Application.Extension.PanelTypeIdentifier">Find the web panel using the <c>WebPagePanelFactory.PanelTypeIdentifier</c></seealso>
    [Serializable]
    [PersistenceVersion(9, 10)]
    [ApiVersion("4.0.0")]
    public sealed class CollaborationPanel : Panel
    {
        /// <summary>
        /// Provides string identifiers for (public) properties of <see cref="CollaborationPanel"/>.
        /// </summary>
        [ApiVersion("4.0.0")]
        public abstract new class PropertyNames : Panel.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Identifies the <see cref="CollaborationPanel.Url"/> property.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName Url = CreatePropertyName("Url");
        }

        /// <summary>
        /// Stores the URL as a string, so the undo and persistence machinery never holds a Uri
        /// object.
        /// </summary>
        private readonly UndoableProperty<string> url;

        [DoNotUseOutsideAssembly]
        internal CollaborationPanel()
        {
            this.CreateProperty(PropertyNames.Url, out this.url, null);
        }

        [DoNotUseOutsideAssembly]
        internal CollaborationPanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.Url, out this.url);
        }

        /// <summary>
        /// Gets and sets the url of the page to which this panel is navigated. The panel also updates this proeprty when navigating to a new web page.
        /// Only http and https protocolls are permitted.
        /// </summary>
        public Uri Url
        {
            [ApiVersion("4.0.0")]
            get
            {
                // The getter returns null for a stored value that is empty or whose scheme is not
                // http or https. A stored relative or malformed string makes the Uri constructor
                // throw.
                string urlString = this.url.Value;
                if (string.IsNullOrEmpty(urlString))
                {
                    return null;
                }
                else
                {
                    Uri uri = new Uri(urlString, UriKind.Absolute);
                    return IsValidUrl(uri) ? uri : null;
                }
            }

            [ApiVersion("4.0.0")]
            set
            {
                if (value == null)
                {
                    this.url.Value = null;
                    return;
                }

                // Only absolute http and https URLs are accepted here; the allow list is not
                // checked in this setter.
                if (IsValidUrl(value))
                {
                    this.url.Value = value.ToString();
                    return;
                }

                throw ExceptionHelper.Argument("Attempt to assign non-valid Url.");
            }
        }

        internal bool IsUriValidAndAllowed(string uriString)
        {
            // An empty string counts as allowed, which matches an unset Url.
            if (string.IsNullOrEmpty(uriString))
            {
                return true;
            }

            Uri uri;
            // Checks run from cheap to costly: parse first, then scheme, then the preference allow
            // list.
            return Uri.TryCreate(uriString, UriKind.Absolute, out uri) && IsValidUrl(uri) && this.IsUriAllowed(uri);
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CollaborationPanel));
        /// <summary>
        /// Static and shared by all panels, so each rejected URI is logged once per process. The
        /// set only grows.
        /// </summary>
        private static HashSet<Uri> nonAllowedUrisWrittenToLog = new HashSet<Uri>();

        internal bool IsUriAllowed(Uri uri)
        {
            bool result = this.Context.GetService<IImmutablePreferences>().IsAllowedInSecuritySensitiveContext(uri, out _);

            // The lookup runs only when warnings are enabled, so skipped URIs are not recorded and
            // would still be logged once warnings are turned on.
            if (!result && Logger.IsWarnEnabled && !nonAllowedUrisWrittenToLog.Contains(uri))
            {
                Logger.WarnFormat("Uri '{0}' not covered by the whitelist.", uri);
                nonAllowedUrisWrittenToLog.Add(uri);
            }

            return result;
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            // Reset the panel state to docked as this is a new feature in the panel. 
            // By resetting the panel state we make sure the value is the default value and no PanelStateChanged-event will be emitted.
            this.PanelState = PanelState.Docked;
        }

        /// <summary>
        /// INTERNAL ONLY: This method is only intended to be used by the internal presisting framework.
        /// You should never call this method directly.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.url);
        }

        private static bool IsValidUrl(Uri uri)
        {
            if (uri.IsAbsoluteUri)
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Wraps the WebPagePanel with a factory method so it can be instantiated.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WebPagePanelFactory : PanelFactory<CollaborationPanel>
    {
        internal WebPagePanelFactory()
            : base(
            PanelTypeIdentifiers.CollaborationPanel,
            () => PanelTypeIdentifiers.CollaborationPanel.DisplayName,
            () => Resources.WebPagePanelMenuText,
            null,
            new DockingPlacement(PanelRegion.Left, 1),
            PanelState.Docked,
            LicensedFeatures.WebPagePanel,
            null,
            context => new CollaborationPanel())
        {
        }
    }
}

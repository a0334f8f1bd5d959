/*
 * Registers the Google Analytics adapter type with its identifier and resource-based display name,
 * and reports it as a web adapter with an installed driver and web UI support. It hands out the
 * adapter's pieces: adapters built from XML elements, a builder, a view model wrapping that
 * builder, and a web UI handler set up with OAuth settings read from the execution context.
 * Construction logs the assembly file version when debug logging is enabled.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    internal sealed class GoogleAnalyticsFactory : DataAdapterFactory
    {
        /// <summary>
        /// The identifier passed to the base constructor; it is public and static so other code can
        /// compare adapter types against it.
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.GoogleAnalyticsAdapter");

        /// <summary>
        /// The logger is keyed on the adapter type, not the factory, so factory messages appear
        /// under the adapter's logger name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleAnalyticsAdapter));

        public GoogleAnalyticsFactory() : base(TypeIdSingleton, Properties.Resources.AdapterName)
        {
            // The check skips the file version lookup, which reads the assembly file from disk,
            // when debug output would be discarded.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated GoogleAnalytics adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        protected override DataAdapterFactoryKind AdapterFactoryKindCore
        {
            get
            {
                return DataAdapterFactoryKind.Web;
            }
        }

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                return DriverAvailability.Installed;
            }
        }

        protected override bool SupportsWebUICore
        {
            get
            {
                return true;
            }
        }

        protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
        {
            get
            {
                // Each read of the property builds a new resources object from the description and
                // tooltip strings.
                return new DataAdapterFactoryResourcesBuilder().
                    Description(Properties.Resources.AdapterDescription).
                    DetailedDescription(Properties.Resources.AdapterTooltip).
                    Build();
            }
        }

        public override WebUIHandler<DataAdapter> CreateWebUIHandler(IDataAdapterExecutionContext executionContext)
        {
            // OAuth settings come from the execution context on each call, so every handler
            // reflects the context it was created for.
            GoogleOAuthSettings oauthSettings = GoogleAnalyticsAdapter.GetOAuthSettings(executionContext);

            return new GoogleAnalyticsWebUIHandler(oauthSettings);
        }

        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new GoogleAnalyticsAdapter(adapterElement);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return null;
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new GoogleAnalyticsAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast expects the builder made by CreateDataAdapterBuilderCore; any other builder
            // type throws InvalidCastException.
            return new GoogleAnalyticsViewModel(executionContext, credentialSettings, (GoogleAnalyticsAdapterBuilder)builder);
        }

        /// <summary>
        /// Returns the executing assembly's file version, or an empty string if the lookup throws
        /// one of the three caught exceptions or yields a null version; failures are logged as
        /// errors rather than rethrown.
        /// </summary>
        private static string GetFileVersion()
        {
            string result = string.Empty;

            try
            {
                result = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }
            catch (NotSupportedException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }
            catch (ArgumentException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }

            return result ?? string.Empty;
        }
    }
}

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GA4.Properties;

namespace Elteno.Dxp.Data.Adapters.GA4 {
	/// <summary>
	/// Provides functionality relating to the whole adapter, as well as functionality relating to the
	/// specific adapter type appointed by TypeIdSingleton.
	/// <para>
	/// If this data adapter is deployed to Elteno Server it must have a default constructor to work with Enterprise features.
	/// </para>
	/// </summary>
	internal sealed class GA4Factory : DataAdapterFactory {
        /// <summary>
        /// The logger is keyed on the adapter type, so factory messages share the adapter's log
        /// category.
        /// </summary>
        static readonly ILog Logger = LogManager.GetLogger(typeof(GA4Adapter));
		public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.GA4Adapter");

		/// <summary>
		/// The parameterless constructor is required for the adapter to work with Enterprise
		/// features on the server.
		/// </summary>
		public GA4Factory()
			: base(TypeIdSingleton, Resources.AdapterName) {
			// Skips the file version lookup entirely unless debug logging is on.
			if (Logger.IsDebugEnabled) {
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated GA4 adapter factory with file version '{0}'", GetFileVersion());
			}
		}

		protected override DataAdapterFactoryKind AdapterFactoryKindCore {
			get {
				return DataAdapterFactoryKind.Web;
			}
		}

		/// <summary>
		/// Returns one of the enumeration values <see cref="DriverAvailability"/>.
		/// </summary>
		protected override DriverAvailability DriverAvailabilityCore {
			get {
				return DriverAvailability.Installed;
			}
		}

		protected override bool SupportsWebUICore {
			get { return true; }
		}


		/// <summary>
		/// Returns a DataAdapterFactoryResources instance, encapsulating resources needed for the
		/// adapter, such as adapter name and description.
		/// </summary>
		protected override DataAdapterFactoryResources AdapterFactoryResourcesCore {
			get {
				return new DataAdapterFactoryResourcesBuilder()
					.Description(Resources.AdapterDescription)
					.DetailedDescription(Resources.AdapterTooltip)
					.Build();
			}
		}

		/// <summary>
		/// Instantiates the properties view, i.e. a web UI handler supporting specification of
		/// the connection to the data source to be used with the adapter.
		/// </summary>
		/// <param name="executionContext">
		/// The adapter execution context containing information such as localization options, time
		/// zone option and expression date time interpretation options, and which determines the
		/// execution state of the adapter via the ExecutionMode property, i.e. if it is in data load
		/// mode, on-demand execution, or in-DB execution; this context can be used to modify the
		/// type and domain of the user-interface elements created.
		/// </param>
		/// <returns>
		/// A <see cref="GA4WebUIHandler"/> instance to be used as properties view for the
		/// adapter represented by the adapter instance stored in the webUIHandler.
		/// </returns>
		public override WebUIHandler<DataAdapter> CreateWebUIHandler(IDataAdapterExecutionContext executionContext) {
			// The web UI handler receives the OAuth settings from the execution context.
			return new GA4WebUIHandler(GA4Adapter.GetOAuthSettings(executionContext));
		}

		/// <summary>
		/// Instantiates the adapter.
		/// </summary>
		/// <returns>The instantiated adapter.</returns>
		public override DataAdapter Create(XmlElement adapterElement) {
			return new GA4Adapter(adapterElement);
		}

		/// <summary>
		/// Deserializes the custom adapter specific schema persisted in the <paramref name="adapterElement"/> node
		/// into an <see cref="AdapterSchemaInfo"/> instance that has been enhanced with custom schema information.
		/// </summary>
		/// <param name="adapterElement">The xml element containing the persisted schema.</param>
		/// <returns>Null, we do not have enhanced schema information.</returns>
		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement) {
			// No enhanced schema information is persisted, so nothing is deserialized.
			return null;
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore() {
			return new GA4AdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder) {
			// The cast assumes the builder came from CreateDataAdapterBuilderCore of this factory.
			return new GA4ViewModel(executionContext, credentialSettings, (GA4AdapterBuilder) builder);
		}


		/// <summary>
		/// Only file-not-found and not-supported failures are caught here; any other exception
		/// propagates out of the constructor.
		/// </summary>
		private static string GetFileVersion() {
			string version = string.Empty;
			try {
				version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			}
			catch (FileNotFoundException ex) {
				Logger.Error("Unable to load file version.", ex);
			}
			catch (NotSupportedException ex) {
				Logger.Error("Unable to load file version.", ex);
			}
			catch (ArgumentException ex) {
				Logger.Error("Unable to load file version.", ex);
			}
			// Empty is returned when the version cannot be read, so the debug log line never
			// receives null.
			return version ?? string.Empty;
		}
	}
}

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.ClouderaHive.Properties;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive {
	/// <summary>
	/// Implements a factory that is responsible for creating a
	/// <see cref="ClouderaHiveAdapter"/>.
	/// </summary>
	internal sealed class ClouderaHiveAdapterFactory : DataAdapterFactory {
		/// <summary> The single static instance of logging. </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ClouderaHiveAdapter));

		/// <summary>
		/// Singleton unique type identifier for this data adapter type. The variable
		/// is declared first, i.e. before any constructor or other member that might
		/// want to access it, since it must be initialized before any other member
		/// in the class.
		/// </summary>
		private static DataAdapterTypeIdentifier typeIdSingleton =
				new DataAdapterTypeIdentifier("Elteno.ClouderaHiveAdapter");

		/// <summary>
		/// Initializes a new instance of the <see cref="ClouderaHiveAdapterFactory"/> class.
		/// </summary>
		public ClouderaHiveAdapterFactory() : base(TypeIdSingleton, Resources.ClouderaHiveAdapterName) {
			// The check avoids reading the assembly file version when debug logging is off, since
			// that call touches the file system.
			if(Logger.IsDebugEnabled) {
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated ClouderaHive adapter factory with file version '{0}'", GetFileVersion());
			}
		}

		/// <summary> Gets a unique type identifier for this data adapter type. </summary>
		/// <returns>A unique type identifier for this data adapter type.</returns>
		public static DataAdapterTypeIdentifier TypeIdSingleton {
			get { return typeIdSingleton; }
		}

		/// <summary> Gets the name of the installed ODBC driver, or null if none could be found. </summary>
		/// <returns> The name of the installed ODBC driver, or null if none could be found. </returns>
		internal static string InstalledDriver {
			// The lookup runs on every read and is not cached, so an ODBC driver installed while
			// the application runs can be picked up later.
			get { return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.ClouderaHiveAdapterName); }
		}

		/// <summary> Gets a value that indicates whether the adapter is available given the current environment and
		/// installed ODBC drivers. </summary>
		/// <value> True if the driver of the data adapter is available. </value>
		protected override DriverAvailability DriverAvailabilityCore {
			get {
				// A null name means none of the configured ODBC driver names was found; any
				// non-null name counts as available.
				if(InstalledDriver != null) {
					return DriverAvailability.Installed;
				}

				// Missing drivers are logged at debug level only, because availability is checked
				// routinely and a missing driver is an expected state.
				Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", "ClouderaHive");
				return DriverAvailability.Unavailable;
			}
		}

		/// <summary> Gets a message that should be displayed if a user wants to create/use
		/// this data adapter given that the environment cannot be used (<see cref="DataAdapterFactory.DriverAvailability"/>).</summary>
		/// <value>The message shown as the reason for the data adapter being unavailable.</value>
		protected override string UnavailableMessageCore {
			get { return UnavailableMessage; }
		}

		private static string UnavailableMessage {
			get { return Resources.ClouderaHiveDriverFailedToLoad; }
		}

		/// <summary>
		/// Creates a data adapter for the specified XmlElement.
		/// This method is used when reconstructing views, filters and other
		/// components that must be serialized and de serialized.
		/// </summary>
		/// <param name="adapterElement">The Xml element that will describe the data adapter.</param>
		/// <returns>A ClouderaHiveAdapter object.</returns>
		public override DataAdapter Create(XmlElement adapterElement) {
			// Saved adapters are restored from their XML element, so this must accept whatever
			// element a serialized adapter of this type produced.
			return new ClouderaHiveAdapter(adapterElement);
		}

		/// <summary>
		/// Creates an restored instance of the <see cref="TableIdentity"/> class.
		/// </summary>
		/// <param name="tableElement">The XML element that will identify the table, and possible data from which to restore the
		/// class.</param>
		/// <returns>A <see cref="TableIdentity"/> class.</returns>
		public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement) {
			// Saved table references are restored through the generic identity; this adapter has
			// no table identity type of its own.
			return new GenericTableIdentity(tableElement);
		}

		/// <summary>
		/// Creates a ClouderaHiveAdapterBuilder to start construction of the adapter
		/// </summary>
		protected override DataAdapterBuilder CreateDataAdapterBuilderCore() {
			return new ClouderaHiveAdapterBuilder();
		}

		/// <summary>
		/// Creates view-model to be used when constructing the adapter in the add data wizard.
		/// </summary>
		/// <param name="executionContext">
		/// Service for accessing execution context dependent functionality, for example data source credentials.
		/// </param>
		/// <param name="credentialSettings">The initial credentials settings.</param>
		/// <param name="builder">The data adapter builder to use.</param>
		/// <returns>Created view model.</returns>
		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings,
				DataAdapterBuilder builder) {
			// The cast assumes the builder came from this factory's builder method; any other
			// builder type throws an InvalidCastException.
			return new ClouderaHiveAdapterViewModel(executionContext, credentialSettings, (ClouderaHiveAdapterBuilder) builder);
		}

		/// <summary>
		/// Used only for the debug log line, so every failure yields an empty string instead of
		/// stopping the factory from being constructed.
		/// </summary>
		private static string GetFileVersion() {
			string fileVersion = string.Empty;

			try {
				fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			} catch(FileNotFoundException e) {
				Logger.Error("Unable to load file version.", e);
			} catch(NotSupportedException e) {
				Logger.Error("Unable to load file version.", e);
			} catch(ArgumentException e) {
				Logger.Error("Unable to load file version.", e);
			}

			// FileVersion is null when the file has no version resource, so the fallback keeps the
			// result non-null.
			return fileVersion ?? string.Empty;
		}
	}
}

/*
 * Registers the Salesforce adapter type under a fixed type identifier and supplies its name,
 * description, kind and web UI support. Driver availability depends on finding an installed ODBC
 * driver from the configured list of driver names. Create rebuilds an adapter from its XML
 * element, and the builder made by CreateDataAdapterBuilderCore is the one CreateViewModelCore
 * expects, since it casts to SalesforceAdapterBuilder.
 */
using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
	internal sealed class SalesforceAdapterFactory : DataAdapterFactory
	{
		public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.SalesforceLegacyAdapter");
		/// <summary>
		/// The logger is named after the adapter type, not the factory, so factory messages appear
		/// under that name.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SalesforceAdapter));

		public SalesforceAdapterFactory()
			: base(TypeIdSingleton, Properties.Resources.AdapterName)
		{
			// The file version is read only when debug logging is on.
			if (Logger.IsDebugEnabled)
				Logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "Instantiated Salesforce adapter factory with file version '{0}'", GetFileVersion());
		}

		internal static string? InstalledDriver
		{
			// The driver lookup runs on each get; null means no listed driver was found.
			get { return Internals.Common.Configurations.GetInstalledDriver(Properties.Settings.Default.OdbcDrivers, Properties.Resources.AdapterName); }
		}

		protected override DataAdapterFactoryKind AdapterFactoryKindCore
		{
			get { return DataAdapterFactoryKind.EnterpriseData; }
		}

		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				// Availability is checked afresh on every read, and a miss is logged at debug
				// level.
				if (InstalledDriver != null) return DriverAvailability.Installed;
				Logger.Debug("Salesforce ODBC driver cannot be found.");
				return DriverAvailability.Unavailable;
			}
		}

		protected override string UnavailableMessageCore
		{
			get { return Properties.Resources.FailedToLoadSalesforceDriver; }
		}

		protected override bool SupportsWebUICore
		{
			get { return true; }
		}

		protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
		{
			get { return new DataAdapterFactoryResourcesBuilder().Description(Properties.Resources.AdapterDescription).DetailedDescription(Properties.Resources.AdapterTooltip).Build(); }
		}

		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new SalesforceAdapter(adapterElement);
		}
		
		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			// No custom schema info is read from the element; callers get null.
			return null;
		}

		public override WebUIHandler<DataAdapter> CreateWebUIHandler(IDataAdapterExecutionContext executionContext)
		{
			return new Web.SalesforceWebUIHandler();
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new SalesforceAdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The cast throws InvalidCastException if a builder from elsewhere is passed.
			return new SalesforceAdapterViewModel(executionContext, credentialSettings, (SalesforceAdapterBuilder)builder);
		}

		private static string GetFileVersion()
		{
			var fileVersionString = string.Empty;
			try
			{
				// FileVersion can be null, so the coalesce below turns both that and a caught
				// exception into an empty string.
				fileVersionString = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			}
			catch (System.IO.FileNotFoundException e)
			{
				Logger.Error("Unable to load file version.", e);
			}
			catch (NotSupportedException e)
			{
				Logger.Error("Unable to load file version.", e);
			}
			catch (ArgumentException e)
			{
				Logger.Error("Unable to load file version.", e);
			}
			return fileVersionString ?? string.Empty;
		}
	}
}

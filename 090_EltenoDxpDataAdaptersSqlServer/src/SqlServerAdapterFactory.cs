/*
 * Plugs the SQL Server data adapter into the adapter framework. It gives the base class a fixed
 * type identifier and a localized display name, and answers each framework request with the SQL
 * Server type it needs: adapters read from XML, schema info, builders and view models. Driver
 * availability comes from SqlServerAdapter.IsAvailable. It also lists the cloud-hosted aliases,
 * each with an SVG icon read from embedded resources. When debug logging is on, the constructor
 * logs the assembly's file version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SqlServer.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SqlServer
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal sealed class SqlServerAdapterFactory : DataAdapterFactory
	{
		/// <summary>
		/// The type identifier unique for all instances of this adapter type.
		/// </summary>
		public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier(name: "Elteno.SqlServerAdapter");

		/// <summary>
		/// The logger is keyed by SqlServerAdapter's type, not the factory's, so factory messages
		/// appear under the adapter's logger name.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SqlServerAdapter));

		public SqlServerAdapterFactory() : base(typeId: SqlServerAdapterFactory.TypeIdSingleton, displayName: Resources.AdapterName)
		{
			// The check means the assembly file is read in GetFileVersion only when debug output
			// would actually be written.
			if (SqlServerAdapterFactory.Logger.IsDebugEnabled)
			{
				SqlServerAdapterFactory.Logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "Instantiated SqlServer adapter factory with file version '{0}'", SqlServerAdapterFactory.GetFileVersion());
			}
		}

		/// <summary>
		/// Each Add registers an alias key with its localized name, and the SvgIcon call after it
		/// attaches an icon to that alias. The getter builds a new set and reads the icons again
		/// each time it is called.
		/// </summary>
		protected override DataAdapterAliases AdapterAliasesCore => new DataAdapterAliasesBuilder()
			.Add("AmazonRdsForSqlServer", Resources.AmazonRdsForSqlServerAlias)
				.SvgIcon(SqlServerAdapterFactory.GetIcon("amazonRdsForSqlServer32x32.svg"))
			.Add("GoogleCloudSqlForSqlServer", Resources.GoogleCloudSqlForSqlServerAlias)
				.SvgIcon(SqlServerAdapterFactory.GetIcon("googleCloudSqlForSqlServer32x32.svg"))
			.Add("MicrosoftAzureSqlDatabase", Resources.MicrosoftAzureSqlDatabaseAlias)
				.SvgIcon(SqlServerAdapterFactory.GetIcon("microsoftAzureSqlDatabase32x32.svg"))			
			.Add("MicrosoftAzureSynapseAnalytics", Resources.MicrosoftAzureSynapseAnalyticsAlias)
				.SvgIcon(SqlServerAdapterFactory.GetIcon("microsoftAzureSynapseAnalytics32x32.svg"))
			.Build();

		protected override DriverAvailability DriverAvailabilityCore => SqlServerAdapter.IsAvailable
																			? DriverAvailability.Installed
																			: DriverAvailability.Unavailable;

		/// <summary>
		/// Of the deserialization context, only the UseDatabaseCredentials flag is passed on to the
		/// new adapter.
		/// </summary>
		public override DataAdapter Create(System.Xml.XmlElement adapterElement, DataAdapterDeserializationContext context)
			=> new SqlServerAdapter(adapterElement, context.UseDatabaseCredentials);

		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(System.Xml.XmlElement adapterElement)
			=> new SqlServerAdapterSchemaInfo(adapterElement);

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore() => new SqlServerAdapterBuilder();

		/// <summary>
		/// The cast expects the builder made by CreateDataAdapterBuilderCore; any other builder
		/// type throws InvalidCastException.
		/// </summary>
		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
			=> new SqlServerAdapterViewModel(executionContext, credentialSettings, (SqlServerAdapterBuilder)builder);

		private static string GetFileVersion()
		{
			string fileVersion = string.Empty;

			// If the assembly file cannot be found or read, the error is logged and an empty
			// string is returned, so the debug message cannot make construction fail.
			try
			{
				var assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
				fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assemblyLocation).FileVersion;
			}
			catch (System.IO.FileNotFoundException ex)
			{
				SqlServerAdapterFactory.Logger.Error("Unable to load file version.", ex);
			}
			catch (NotSupportedException ex)
			{
				SqlServerAdapterFactory.Logger.Error("Unable to load file version.", ex);
			}
			catch (ArgumentException ex)
			{
				SqlServerAdapterFactory.Logger.Error("Unable to load file version.", ex);
			}

			// FileVersion is null when the file has no version resource, so callers always receive
			// a non-null string.
			return fileVersion ?? string.Empty;
		}

		private static string GetIcon(string iconFileName)
			=> EmbeddedResourceReader.ReadResource(typeof(SqlServerAdapterFactory), iconFileName);
	}
}

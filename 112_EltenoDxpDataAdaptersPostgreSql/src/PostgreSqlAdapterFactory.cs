/*
 * Registers the PostgreSQL data adapter, plus several hosted PostgreSQL-compatible aliases, with
 * the base factory under one fixed type identifier and a resource-supplied display name. The
 * factory reports whether a matching ODBC driver is installed and, on request, creates adapters
 * from XML, builders and view models. The builder passed to the view model is expected to be the
 * one this factory created. Static logging and the type identifier are shared by every instance.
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
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.PostgreSql.Properties;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
	internal sealed class PostgreSqlAdapterFactory : DataAdapterFactory
	{
		public PostgreSqlAdapterFactory()
			: base(TypeIdSingleton, Resources.PostgreSqlAdapterName)
		{
			// The guard skips reading the assembly's file version when debug logging is off.
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated PostgreSql adapter factory with file version '{0}'", GetFileVersion());
			}
		}

		public static DataAdapterTypeIdentifier TypeIdSingleton { get { return typeIdSingleton; } }

		internal static string InstalledDriver
		{
			// This is looked up again on every read. DriverAvailabilityCore treats null as no
			// driver found.
			get { return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.PostgreSqlAdapterName); }
		}

		protected override DataAdapterAliases AdapterAliasesCore
		{
			get
			{
				// A new alias set is built on each read, and every icon is read again from
				// resources embedded in this assembly.
				return new DataAdapterAliasesBuilder()
					.Add("AmazonAuroraPostgreSql", Resources.AmazonAuroraPostgreSqlAlias).SvgIcon(GetIcon("amazonAuroraPostgreSql32x32.svg"))
					.Add("AmazonRdsForPostgreSql", Resources.AmazonRdsForPostgreSqlAlias).SvgIcon(GetIcon("amazonRdsForPostgreSql32x32.svg"))
					.Add("Brytlyt", Resources.BrytlytAlias).SvgIcon(GetIcon("brytlyt32x32.svg"))
					.Add("GoogleCloudSqlForPostgreSql", Resources.GoogleCloudSqlForPostgreSqlAlias).SvgIcon(GetIcon("googleCloudSqlForPostgreSql32x32.svg"))
					.Add("MicrosoftAzureDatabaseForPostgreSql", Resources.MicrosoftAzureDatabaseForPostgreSqlAlias).SvgIcon(GetIcon("microsoftAzureDatabaseForPostgreSql32x32.svg"))
					.Build();
			}
		}

		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				if (InstalledDriver != null) return DriverAvailability.Installed;
				// A missing driver is logged at debug level only, then reported as Unavailable.
				Logger.Debug("PostgreSql ODBC driver can not be found.");
				return DriverAvailability.Unavailable;
			}
		}

		protected override string UnavailableMessageCore { get { return Resources.PostgreSqlDriverFailedToLoad; } }

		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new PostgreSqlAdapter(adapterElement);
		}

		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			// This adapter has no custom schema info, so any element yields null.
			return null;
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new PostgreSqlAdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The cast expects the builder from CreateDataAdapterBuilderCore; any other builder
			// type throws InvalidCastException.
			return new PostgreSqlBaseAdapterViewModel<PostgreSqlAdapterBuilder>(executionContext, credentialSettings, (PostgreSqlAdapterBuilder)builder);
		}

		private static string GetFileVersion()
		{
			string fileVersion = string.Empty;
			try
			{
				fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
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
			// Each caught failure leaves the empty string, and the null check covers an assembly
			// without a version resource, so callers always get a non-null string.
			return fileVersion ?? string.Empty;
		}

		private static string GetIcon(string iconFileName)
		{
			return EmbeddedResourceReader.ReadResource(typeof(PostgreSqlAdapterFactory), iconFileName);
		}

		private readonly static ILog Logger = LogManager.GetLogger(typeof(PostgreSqlAdapterFactory));

		/// <summary>
		/// The same identifier backs TypeIdSingleton and is passed to the base constructor.
		/// </summary>
		private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.PostgreSqlAdapter");
	}
}

/*
 * A factory registered under a fixed type identifier; it creates Teiid adapters from XML, as well
 * as builders and PostgreSQL-base view models for those builders. Driver availability comes from
 * looking up the configured ODBC driver names, and a null result marks the driver unavailable and
 * logs a debug message. When debug logging is on, the constructor logs the assembly's file
 * version.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Teiid
{
	/// <summary>
	/// Serves as a factory for the Teiid data adapter.
	/// </summary>
	internal sealed class TeiidAdapterFactory : DataAdapterFactory
	{
		/// <summary>
		/// TeiidAdapter and TeiidAdapterConnection both return this same instance as their type
		/// identifier.
		/// </summary>
		public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.TeiidAdapter");
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeiidAdapterFactory));
		private const string DriverNotInstalledMessage = "PostgreSql ODBC driver can not be found.";

		public TeiidAdapterFactory() : base(TypeIdSingleton, Properties.Resources.TeiidAdapterName)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated Teiid adapter factory with file version '{0}'", GetFileVersion());
			}
		}

		/// <summary>
		/// The lookup runs again on every access, without caching; TeiidAdapter also uses this
		/// value as its DriverName.
		/// </summary>
		internal static string InstalledDriver { get { return Configurations.GetInstalledDriver(Properties.Settings.Default.OdbcDriverNames, Properties.Resources.TeiidAdapterName); } }

		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				if (InstalledDriver != null)
				{
					return DriverAvailability.Installed;
				}

				Logger.Debug(DriverNotInstalledMessage);
				return DriverAvailability.Unavailable;
			}
		}

		protected override string UnavailableMessageCore { get { return Properties.Resources.PostgreSqlDriverFailedToLoad; } }

		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new TeiidAdapter(adapterElement);
		}

		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			// Every element yields null here, so no custom schema info is read.
			return null;
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new TeiidAdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The cast relies on CreateDataAdapterBuilderCore producing a TeiidAdapterBuilder, and
			// throws for any other builder.
			return new PostgreSqlBaseAdapterViewModel<TeiidAdapterBuilder>(executionContext, credentialSettings, (TeiidAdapterBuilder)builder);
		}

		/// <summary>
		/// The three listed exceptions are logged and give an empty string, ?? also maps a null
		/// FileVersion to empty, and any other exception propagates to the constructor.
		/// </summary>
		private static string GetFileVersion()
		{
			string version = string.Empty;
			try
			{
				var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
				version = fileVersionInfo.FileVersion;
			}
			catch (System.IO.FileNotFoundException exception)
			{
				TeiidAdapterFactory.Logger.Error("Unable to load file version.", exception);
			}
			catch (NotSupportedException exception)
			{
				TeiidAdapterFactory.Logger.Error("Unable to load file version.", exception);
			}
			catch (ArgumentException exception)
			{
				TeiidAdapterFactory.Logger.Error("Unable to load file version.", exception);
			}

			return version ?? string.Empty;
		}
	}
}

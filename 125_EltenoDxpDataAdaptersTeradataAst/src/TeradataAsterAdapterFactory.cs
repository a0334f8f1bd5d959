/*
 * Registers the adapter type under one fixed identifier and display name and supplies its parts:
 * an adapter plus schema and table info read from XML elements, a builder, and a generic view
 * model over that builder. The availability check asks Configurations for the first installed
 * driver among the configured names. When none is found it logs a debug line and reports
 * unavailable, with the resource message.
 */
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.TeradataAster.Properties;
using log4net;

namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	/// <summary>
	/// Creates Teradata Aster adapters, their builders and view models, and reports whether the
	/// Aster ODBC driver is installed.
	/// </summary>
	internal sealed class TeradataAsterAdapterFactory : DataAdapterFactory
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataAsterAdapterFactory));

		/// <summary>
		/// Static, so every factory and adapter compares against one identifier object; it is
		/// initialized before the constructor passes it to the base class.
		/// </summary>
		private static readonly DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.TeradataAsterAdapter");

		public TeradataAsterAdapterFactory()
			: base(TypeIdSingleton, Resources.AdapterName)
		{
		}

		/// <summary>Gets the type identifier shared by all Teradata Aster adapters.</summary>
		public static DataAdapterTypeIdentifier TypeIdSingleton { get { return typeIdSingleton; } }

		/// <summary>Gets the first configured Aster ODBC driver that is installed, or null.</summary>
		internal static string InstalledDriver
		{
			// Not cached: each read asks Configurations again, so a driver installed while the
			// program runs is seen on the next check.
			get { return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.AdapterName); }
		}

		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				if (InstalledDriver != null) return DriverAvailability.Installed;
				Logger.Debug("Teradata Aster ODBC driver can not be found.");
				return DriverAvailability.Unavailable;
			}
		}

		protected override string UnavailableMessageCore { get { return Resources.FailedToLoadTeradataAsterClient; } }

		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new TeradataAsterAdapter(adapterElement);
		}

		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			return new TeradataAsterAdapterSchemaInfo(adapterElement);
		}

		public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
		{
			return new TeradataAsterTableIdentity(tableElement);
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new TeradataAsterAdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The builder must be the one made by CreateDataAdapterBuilderCore; any other type
			// throws InvalidCastException here.
			return new GenericDataAdapterViewModel<TeradataAsterAdapter, TeradataAsterAdapterBuilder>(executionContext, credentialSettings, (TeradataAsterAdapterBuilder)builder);
		}
	}
}

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Greenplum.Properties;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	/// <summary>
	/// An adapter factory class for the Greenplum database Data Adapter.
	/// </summary>
	internal class GreenplumAdapterFactory : DataAdapterFactory
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GreenplumAdapterFactory));

		private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.GreenplumAdapter");

		public GreenplumAdapterFactory(DataAdapterTypeIdentifier typeId, string adapterName)
			: base(typeId, adapterName)
		{
			// The check avoids the file version lookup when debug logging is off, since the
			// argument would otherwise be built before the call.
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated Greenplum adapter factory with file version '{0}'", GetFileVersion());
			}
		}

		/// <summary>
		/// Parameterless form used for registration; it binds the shared type identifier and the
		/// localized adapter name.
		/// </summary>
		public GreenplumAdapterFactory()
			: this(TypeIdSingleton, Resources.GreenplumAdapterName)
		{
		}

		public static DataAdapterTypeIdentifier TypeIdSingleton
		{
			get { return typeIdSingleton; }
		}

		internal static string InstalledDriver
		{
			// Re-evaluated on every read; returns null when none of the configured ODBC driver
			// names is installed, which DriverAvailabilityCore treats as unavailable.
			get { return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.GreenplumAdapterName); }
		}

		/// <summary>
		/// Gets the driver availability status. The adapter is available when a Greenplum ODBC driver is installed.
		/// </summary>
		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				if (InstalledDriver != null)
				{
					return DriverAvailability.Installed;
				}

				Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", "Greenplum");
				return DriverAvailability.Unavailable;
			}
		}

		/// <summary>
		/// Gets the unavailable reason for this adaptor.
		/// </summary>
		protected override string UnavailableMessageCore
		{
			get { return GreenplumAdapter.UnavailableMessage; }
		}

		/// <summary>
		/// Creates a data adapter of type GreenplumAdapter.
		/// </summary>
		/// <param name="adapterElement">The XML data from a saved Greenplum adapter.</param>
		/// <returns>The new Greenplum adapter.</returns>
		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new GreenplumAdapter(adapterElement);
		}

		/// <summary>
		/// No custom schema information is kept for this adapter.
		/// </summary>
		/// <param name="adapterElement">XML snippet from the adapter in question.</param>
		/// <returns>Null.</returns>
		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			return null;
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new GreenplumAdapterBuilder();
		}

		/// <summary>
		/// The builder must be the GreenplumAdapterBuilder made by CreateDataAdapterBuilderCore;
		/// any other builder type makes the cast throw InvalidCastException.
		/// </summary>
		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			return new PostgreSqlBaseAdapterViewModel<GreenplumAdapterBuilder>(
				executionContext,
				credentialSettings,
				(GreenplumAdapterBuilder)builder);
		}

		/// <summary>
		/// Used only for the debug message, so a failed lookup is logged and yields an empty string
		/// instead of stopping construction.
		/// </summary>
		private static string GetFileVersion()
		{
			var result = string.Empty;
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

			// FileVersion is null when the file has no version resource, so the result is
			// normalized to an empty string.
			return result ?? string.Empty;
		}
	}
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Netezza.Properties;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
	/// <summary>
	/// Factory for creating a Netezza data adapter
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Design Wizard")]
	internal sealed class NetezzaAdapterFactory : DataAdapterFactory
	{
		/// <summary>
		/// The logger is keyed on NetezzaAdapter rather than this factory, so factory messages
		/// appear under the adapter's log category and follow its log level.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(NetezzaAdapter));
		/// <summary>
		/// This one identifier is shared by every factory instance and is also exposed through
		/// TypeIdSingleton, so all of them report the same adapter type.
		/// </summary>
		private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.NetezzaAdapter");

		/// <summary>
		/// Initializes a new instance of the <see cref="NetezzaAdapterFactory"/> class.
		/// </summary>
		public NetezzaAdapterFactory()
			:
				base(
					typeIdSingleton,
					Resources.AdapterName)
		{
			// The check skips the file version lookup, which reads the assembly file, whenever
			// debug logging is off.
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated IBM Netezza adapter factory with file version '{0}'", GetFileVersion());
			}
		}

		/// <summary>Gets an identifier that is unique for the adapter type.</summary>
		public static DataAdapterTypeIdentifier TypeIdSingleton
		{
			get { return typeIdSingleton; }
		}

		/// <summary>
		/// Gets the selected driver or null if none was found
		/// </summary>
		internal static string InstalledDriver
		{
			// This is evaluated again on every access, so a driver installed or removed while the
			// application runs is picked up on the next read.
			get { return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.AdapterName); }
		}

		/// <summary>
		/// Gets the driver availability for this adapter type.
		/// </summary>
		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				// A null result means none of the configured ODBC driver names was found, and the
				// adapter is then reported as not available.
				if (InstalledDriver == null)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", "IBM Netezza");
					return DriverAvailability.Unavailable;
				}
				return DriverAvailability.Installed;
			}
		}

		/// <summary>
		/// Gets the message text if this adapter type is not available on the target computer
		/// </summary>
		protected override string UnavailableMessageCore
		{
			get { return NetezzaAdapter.UnavailableMessage; }
		}

		/// <summary>
		/// Creates a data adapter from the specified adapter element.
		/// </summary>
		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new NetezzaAdapter(adapterElement);
		}

		/// <summary>
		/// Deserializes custom adapter schema.
		/// </summary>
		/// <param name="adapterElement">The adapter element.</param>
		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			return new NetezzaAdapterSchemaInfo(adapterElement);
		}

		/// <summary>
		/// Deserializes custom table information.
		/// </summary>
		/// <param name="tableElement">The table element.</param>
		public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
		{
			return new NetezzaTableIdentity(tableElement);
		}

		/// <summary>
		/// Creates the data adapter builder.
		/// </summary>
		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new NetezzaAdapterBuilder();
		}

		/// <summary>
		/// Creates the view model.
		/// </summary>
		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The cast assumes that the builder passed in came from CreateDataAdapterBuilderCore.
			// A builder of any other type throws InvalidCastException.
			return new NetezzaAdapterViewModel(executionContext, credentialSettings, (NetezzaAdapterBuilder)builder);
		}

		/// <summary>
		/// Gets the file version.
		/// </summary>
		/// <returns>Returns a string representing the file version, or <see cref="string.Empty"/> if it could not be retrieved.</returns>
		private static string GetFileVersion()
		{
			string version = string.Empty;
			try
			{
				// Location can be empty for an assembly loaded from bytes, and FileVersion can be
				// null when the file has no version resource.
				version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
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

			// This turns a null FileVersion into an empty string, so the log message never prints
			// a null.
			return version ?? string.Empty;
		}
	}
}

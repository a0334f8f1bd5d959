/*
 * Exposes an Essbase data source as a DataAdapter whose behaviour comes from its
 * EssbaseConnectionSettings. An adapter is built either from settings directly or from a saved XML
 * element, and WriteToXmlCore writes the same element shape back, so the two form a round trip.
 * From the settings it reports connection and display details, opens EssbaseAdapterConnection
 * instances and tests credentials against the server. The static IsAvailable lets callers check
 * client initialization before using the adapter.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Adapters.Essbase.Internal;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;
using Elteno.Dxp.Xml;
using SysCollect = System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	[ImmutableObject(true)]
	internal sealed class EssbaseAdapter : DataAdapter
	{
		protected override DataAdapterCapabilities CapabilitiesCore { get; } = new EssbaseCapabilities();

		public EssbaseAdapter(EssbaseConnectionSettings connectionSettings)
		{
			ConnectionSettings = connectionSettings;
		}

		internal EssbaseAdapter(XmlElement adapterElement)
		{
			const string connectionSettingsName = "ConnectionSettings";

			// The Essbase element is required, but its ConnectionSettings child is optional; when
			// that child is absent, ConnectionSettings stays null and WriteToXmlCore later writes
			// no settings element.
			XmlElement connectionSettingsElement = adapterElement.SelectRequiredElement(AdapterXmlLocalName).SelectSingleNode(connectionSettingsName) as XmlElement;
			ConnectionSettings = connectionSettingsElement == null ? null : new EssbaseConnectionSettings(connectionSettingsElement);
		}

		#region Adapter properties

		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get
			{
				return EssbaseAdapterFactory.TypeIdSingleton;
			}
		}

		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				// Only the server address and the application name are reported here, under the
				// keys Server and Database; the cube name is not included.
				var dict = new SysCollect::Dictionary<string, string>
				{
					{ "Server", ConnectionSettings.ServerAddress },
					{ "Database", ConnectionSettings.ApplicationName }
				};
				return new DataSourceInfo(dict);
			}
		}

		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				var settings = ConnectionSettings;
				return new AdapterDisplayInfo(new SysCollect::List<LocalizedKeyValuePair>(6)
				{
					new LocalizedKeyValuePair(Resources.Server, settings.ServerAddress),
					new LocalizedKeyValuePair(Resources.Application, settings.ApplicationName),
					new LocalizedKeyValuePair(Resources.Cube, settings.CubeName),
					new LocalizedKeyValuePair(Resources.AliasTable, settings.UseAliases ? settings.AliasTableName : Resources.DoNotUseAliasTables),
					new LocalizedKeyValuePair(Resources.UseBothMbrNameAndAliasInDisplayName, settings.UseBothMemberNameAndAliasInDisplayName ? Resources.Yes : Resources.No)
				});
			}
		}

		internal EssbaseConnectionSettings ConnectionSettings { get; }

		#endregion

		/// <summary>
		/// Expression-bodied, so each read calls EssbaseClientManager.Initialize again and returns
		/// that call's result.
		/// </summary>
		internal static bool IsAvailable => EssbaseClientManager.Initialize();

		internal static string UnavailableMessage => Resources.FailedToInitializeEssbase;

		#region Adapter Core

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			return new EssbaseAdapterConnection(this, executionContext, credentials);
		}

		protected override CubeViewHierarchyLoader CreateCubeHierarchyNodeLoaderCore()
		{
			return new EssbaseCubeViewHierarchyLoader();
		}

		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
		{
			// The test uses only the server address and the client manager's default timeout, not
			// the OperationTimeout held in the settings.
			return EssbaseAdapterConnection.TestConnection(ConnectionSettings.ServerAddress, credentials, EssbaseClientManager.DefaultOperationTimeout);
		}

		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
		{
			// Integrated security is tested through the same path as database credentials, passing
			// null credentials.
			return TestDatabaseCredentialsCore(null);
		}

		protected override DataAdapterResources GetAdapterResourcesCore()
		{
			return EssbaseResources.Instance;
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// This element name is the one the XML constructor selects, so changing it breaks
			// reading back saved adapters.
			writer.WriteStartElement(AdapterXmlLocalName);

			if (ConnectionSettings != null)
			{
				ConnectionSettings.WriteToXml(writer);
			}

			// Base content is written inside the Essbase element, after the settings and before
			// the element is closed.
			base.WriteToXmlCore(writer);

			writer.WriteEndElement();
		}
		#endregion

		private const string AdapterXmlLocalName = "Essbase";
	}
}

/*
 * Holds Oracle connection settings in which the whole data source is one user-supplied connect
 * descriptor string instead of separate host, port and service fields. The descriptor is set once
 * by a constructor: passed in directly along with the common settings that go to the base class,
 * or read from an XML element. WriteXml writes it back under the same element name the XML
 * constructor reads, so the value round-trips.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	[ImmutableObject(true)]
	internal sealed class ConnectDescriptorConnectionSettings : OracleConnectionSettings
	{
		#region XML local names
		
		private const string ConnectDescriptorXmlLocalName = "ConnectDescriptor";
		
		#endregion

		
		/// <summary>
		/// Starts the descriptor as empty rather than null, so DataSource and the line-break
		/// stripping in DataSourceInfoServerValue can run on a fresh instance.
		/// </summary>
		public ConnectDescriptorConnectionSettings()
		{
			ConnectDescriptor = string.Empty;
		}
		
		public ConnectDescriptorConnectionSettings(
			string connectDescriptor,
			// Common settings
			bool useDatabase,
			int connectionLifetime, bool haEvents, bool loadBalancing, bool statementCachePurge, int statementCacheSize, string proxyUserId, string proxyPassword,
			int connectionTimeout, int commandTimeout, long fetchSize)
			: base(useDatabase, connectionLifetime, haEvents, loadBalancing, statementCachePurge, statementCacheSize, proxyUserId, proxyPassword, connectionTimeout, commandTimeout, fetchSize)
		{
			ConnectDescriptor = connectDescriptor;
		}
		
		public ConnectDescriptorConnectionSettings(XmlElement settingsElement)
			: base(settingsElement)
		{
			ConnectDescriptor = settingsElement.ReadElementString(ConnectDescriptorXmlLocalName, string.Empty);
		}


		public string ConnectDescriptor { get; }

		public override string DataSource => ConnectDescriptor;
		
		/// <summary>
		/// Removes carriage returns and line feeds so a multi-line descriptor reports as one line;
		/// for example "(DESCRIPTION=\r\n(ADDRESS=...))" becomes "(DESCRIPTION=(ADDRESS=...))".
		/// Spaces and tabs are kept.
		/// </summary>
		public override string DataSourceInfoServerValue => ConnectDescriptor.ReplaceOrdinal("\r", string.Empty).ReplaceOrdinal("\n", string.Empty);
		
		public override IEnumerable<LocalizedKeyValuePair> AdapterDisplayInfoEntries => 
			new List<LocalizedKeyValuePair>
			{
				new LocalizedKeyValuePair(Resources.ConnectDescriptor, ConnectDescriptor),
				new LocalizedKeyValuePair(Resources.AuthenticationMethod, UseDatabase ? Resources.OracleAuthentication : Resources.WindowsAuthentication)
			};
		

		//
		// Protected core XML methods
		//

		
		protected override void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(ConnectDescriptorXmlLocalName, ConnectDescriptor);
		}
		
	}
}

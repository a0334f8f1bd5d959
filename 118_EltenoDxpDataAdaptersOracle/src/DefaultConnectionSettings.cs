/*
 * Holds Oracle connection settings given as separate server, port and service fields, and turns
 * them into a TCP connect descriptor on demand. Values come from three places: the parameterless
 * constructor's defaults, a constructor that takes every value and passes the common ones to the
 * base class, or an XML element. WriteXml writes the same four element names back so the XML
 * constructor can read them again. UseSid decides whether the service text is sent as a SID or as
 * a service name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	[ImmutableObject(true)]
	internal sealed class DefaultConnectionSettings : OracleConnectionSettings
	{
		#region XML local names
		
		private const string ServerXmlLocalName = "Server";
		private const string PortXmlLocalName = "Port";
		private const string ServiceXmlLocalName = "Service";
		private const string UseSidXmlLocalName = "UseSid";
		
		#endregion


		#region Connect params
		
		private const string DataSourceWithServiceName = "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SERVICE_NAME={2})))";
		private const string DataSourceWithSid = "(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SID={2})))";
		
		#endregion

		
		// This constructor is used to initialize settings when none are available
		public DefaultConnectionSettings()
		{
			Server = string.Empty;
			Port = 1521;
			Service = "orcl";
			UseSid = true;
		}
	
		public DefaultConnectionSettings(
			string server, int port, string service, bool useSid,
			// Common settings
			bool useDatabase,
			int connectionLifetime, bool haEvents, bool loadBalancing, bool statementCachePurge, int statementCacheSize, string proxyUserId, string proxyPassword,
			int connectionTimeout, int commandTimeout, long fetchSize)
			: base(useDatabase, connectionLifetime, haEvents, loadBalancing, statementCachePurge, statementCacheSize, proxyUserId, proxyPassword, connectionTimeout, commandTimeout, fetchSize)
		{
			Server = server;
			Port = port;
			Service = service;
			UseSid = useSid;
		}

		public DefaultConnectionSettings(XmlElement settingsElement)
			: base(settingsElement)
		{
			Server = settingsElement.ReadElementString(ServerXmlLocalName, string.Empty);
			// Port and UseSid are stored as invariant-culture text. int.Parse throws on text that
			// is not a whole number, and bool.Parse accepts only "True" or "False" in any letter
			// case, so a malformed element makes construction fail instead of using the default
			// passed in.
			Port = int.Parse(settingsElement.ReadElementString(PortXmlLocalName, OracleAdapter.DefaultPort.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			Service = settingsElement.ReadElementString(ServiceXmlLocalName, OracleAdapter.DefaultService);
			UseSid = bool.Parse(settingsElement.ReadElementString(UseSidXmlLocalName, OracleAdapter.DefaultUseSid.ToString(CultureInfo.InvariantCulture)));
		}


		public string Server { get; }
		
		public string Service { get; }

		public int Port { get; }
		
		public bool UseSid { get; }
		
		
		/// <summary>
		/// Fills the chosen template; a non-positive Port and a null or whitespace Service are
		/// replaced only here, not in the stored properties. Example: Server "db1", Port 0, Service
		/// " " and UseSid true give
		/// (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SID=orcl))).
		/// </summary>
		public override string DataSource => string.Format(CultureInfo.InvariantCulture,
			UseSid ? DataSourceWithSid : DataSourceWithServiceName,
			Server,
			Port > 0 ? Port : OracleAdapter.DefaultPort,
			string.IsNullOrWhiteSpace(Service) ? OracleAdapter.DefaultService : Service);
		
		/// <summary>
		/// Reports only the host, unlike DataSource, so port and service are not part of the
		/// reported server value.
		/// </summary>
		public override string DataSourceInfoServerValue => Server;

		public override IEnumerable<LocalizedKeyValuePair> AdapterDisplayInfoEntries => 
			new List<LocalizedKeyValuePair>
			{
				new LocalizedKeyValuePair(Resources.DataSource, Server),
				new LocalizedKeyValuePair(Resources.ConnectUsing, UseSid ? Resources.SID + ":" + Service : Resources.ServiceName + ":" +  Service),
				new LocalizedKeyValuePair(Resources.AuthenticationMethod, UseDatabase ? Resources.OracleAuthentication : Resources.WindowsAuthentication)
			};

		//
		// Protected core XML methods
		//

		protected override void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(ServerXmlLocalName, Server);
			writer.WriteElementString(ServiceXmlLocalName, Service);
			writer.WriteElementString(PortXmlLocalName, Port.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(UseSidXmlLocalName, UseSid.ToString(CultureInfo.InvariantCulture));
		}

	}
}

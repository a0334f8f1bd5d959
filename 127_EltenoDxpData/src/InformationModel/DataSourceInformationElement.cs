/*
 * Holds the connection settings of a data source as an information model element and converts them
 * to and from the service's DataSource object. The service-object constructor turns non-positive
 * batch and fetch sizes into zero and missing command arrays into empty lists, while the value
 * constructor copies its arguments as given. ToInternalElement lets the base class fill the shared
 * element fields first, then writes these settings back, sending null user names and passwords as
 * empty strings.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
	using DataSource = Elteno.Dxp.Services.ZalviniaSoapServices.DataSource;

	internal sealed class DataSourceInformationElement : InformationModelElement
	{
		private readonly int batchSize;
		private readonly string connectionUrl;
		private readonly bool dataSourceAuthentication;
		private readonly string dataSourceType;
		private readonly int fetchSize;
		/// <summary>
		/// The three command lists are private copies made in the constructors, but their getters
		/// hand out the lists themselves, so edits made through SessionOpenCommands and the like
		/// show up in ToInternalElement.
		/// </summary>
		private readonly List<string> sessionOpenCommands;
		private readonly List<string> sessionCloseCommands;
		private readonly List<string> initializationCommands;
		private readonly int maxConnections;
		private readonly int minConnections;
		private readonly string password;
		private readonly string pingCommand;
		private readonly string userName;
		private readonly bool isWriteAllowed;
		private readonly int credentialsTimeout;

		[DoNotUseOutsideAssembly]
		internal DataSourceInformationElement(DataSource dataSource)
			: base(dataSource)
		{
			// A batch size of -1 or 0 is stored as 0, and 250 stays 250; FetchSize below follows
			// the same rule.
			batchSize = dataSource.batchSize > 0 ? dataSource.batchSize : 0;
			connectionUrl = dataSource.connectionUrl;
			dataSourceAuthentication = dataSource.dataSourceAuthentication;
			dataSourceType = dataSource.dataSourceType;
			fetchSize = dataSource.fetchSize > 0 ? dataSource.fetchSize : 0;
			// Null command arrays from the service become empty lists, so for an element built
			// here the command getters never return null.
			sessionOpenCommands = new List<string>();
			if (dataSource.sessionOpenCommands != null)
			{
				sessionOpenCommands.AddRange(dataSource.sessionOpenCommands);
			}

			sessionCloseCommands = new List<string>();
			if (dataSource.sessionCloseCommands != null)
			{
				sessionCloseCommands.AddRange(dataSource.sessionCloseCommands);
			}

			initializationCommands = new List<string>();
			if (dataSource.initializationCommands != null)
			{
				initializationCommands.AddRange(dataSource.initializationCommands);
			}

			isWriteAllowed = dataSource.writeAllowed;
			maxConnections = dataSource.maxConnections;
			minConnections = dataSource.minConnections;
			password = dataSource.password;
			pingCommand = dataSource.pingCommand;
			userName = dataSource.userName;
			credentialsTimeout = dataSource.credentialsTimeout;
		}

		/// <summary>
		/// Takes values as given, with no clamping of sizes. Each command sequence must be
		/// non-null, because the List constructor throws ArgumentNullException on null.
		/// </summary>
		internal DataSourceInformationElement(int batchSize, string connectionUrl, bool dataSourceAuthentication, string dataSourceType, int fetchSize, IEnumerable<string> sessionOpenCommands, IEnumerable<string> sessionCloseCommands, IEnumerable<string> initializationCommands, int maxConnections, int minConnections, string password, string pingCommand, string userName, bool isWriteAllowed, System.Guid id, string name, string description, IDictionary<string, string> properties, System.Guid parentId, int credentialsTimeout)
			: base(id, name, description, properties, parentId)
		{
			this.batchSize = batchSize;
			this.connectionUrl = connectionUrl;
			this.dataSourceAuthentication = dataSourceAuthentication;
			this.dataSourceType = dataSourceType;
			this.fetchSize = fetchSize;
			this.sessionOpenCommands = new List<string>(sessionOpenCommands);
			this.sessionCloseCommands = new List<string>(sessionCloseCommands);
			this.initializationCommands = new List<string>(initializationCommands);
			this.maxConnections = maxConnections;
			this.minConnections = minConnections;
			this.password = password;
			this.pingCommand = pingCommand;
			this.userName = userName;
			this.isWriteAllowed = isWriteAllowed;
			this.credentialsTimeout = credentialsTimeout;
		}

		public override ElementType ElementType
		{
			get { return ElementType.DataSource; }
		}

		public string DataSourceType
		{
			get { return dataSourceType; }
		}

		public bool IsWriteAllowed
		{
			get { return isWriteAllowed; }
		}

		public int FetchSize
		{
			get { return fetchSize; }
		}

		public int BatchSize
		{
			get { return batchSize; }
		}

		public bool DataSourceAuthentication
		{
			get { return dataSourceAuthentication; }
		}

		public string ConnectionUrl
		{
			get { return connectionUrl; }
		}

		public string UserName
		{
			get { return userName; }
		}

		public string Password
		{
			get { return password; }
		}

		public int MaxConnections
		{
			get { return maxConnections; }
		}

		public int MinConnections
		{
			get { return minConnections; }
		}

		public IList<string> SessionOpenCommands
		{
			get { return sessionOpenCommands; }
		}

		public IList<string> SessionCloseCommands
		{
			get { return sessionCloseCommands; }
		}

		public IList<string> InitializationCommands
		{
			get { return initializationCommands; }
		}

		public string PingCommand
		{
			get { return pingCommand; }
		}

		public int CredentialsTimeout
		{
			get { return credentialsTimeout; }
		}

		/// <summary>
		/// Only servers whose technical version has a major number of 22 or higher qualify: for
		/// 21.4 this returns false, and for 22.0 it returns true.
		/// </summary>
		public static bool HasValidCredentialsTimeout(ServerInformation serverInfo){
			return serverInfo.TechnicalVersion.Major >= 22;
		}

		[DoNotUseOutsideAssembly]
		internal override IMElement ToInternalElement()
		{
			var ret = new DataSource();
			// Fills the fields shared by all elements before the data source settings below are
			// set on the same object.
			ToInternalElement(ret);
			ret.batchSize = batchSize;
			ret.connectionUrl = connectionUrl;
			ret.dataSourceAuthentication = dataSourceAuthentication;
			ret.dataSourceType = dataSourceType;
			ret.fetchSize = fetchSize;
			// Copies each list into a fresh array so the returned object shares no storage with
			// this element.
			ret.sessionOpenCommands = new List<string>(sessionOpenCommands).ToArray();
			ret.sessionCloseCommands = new List<string>(sessionCloseCommands).ToArray();
			ret.initializationCommands = new List<string>(initializationCommands).ToArray();
			ret.maxConnections = maxConnections;
			ret.minConnections = minConnections;
			// Null credentials are sent as empty strings, while pingCommand, connectionUrl and
			// dataSourceType are passed through even when null.
			ret.password = password ?? string.Empty;
			ret.pingCommand = pingCommand;
			ret.userName = userName ?? string.Empty;
			ret.writeAllowed = isWriteAllowed;
			ret.credentialsTimeout = credentialsTimeout;
			return ret;
		}
	}
}

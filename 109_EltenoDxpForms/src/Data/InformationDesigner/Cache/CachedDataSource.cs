using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// Represents a data source element.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedDataSource : CachedModelElement
	{
		/// <summary>
		/// The fields are filled by the element constructor, the new-item constructor or Initiate;
		/// a library entry leaves them unset until loaded.
		/// </summary>
		private int batchSize;
		private string connectionUrl;
		private bool dataSourceAuthentication;
		private DataSourceType dataSourceType;
		private int fetchSize;
		private string sessionOpenCommands;
		private string initializationCommands;
		private string sessionCloseCommands;
		private int maxConnections;
		private int minConnections;
		private string password;
		private string pingCommand;
		private string userName;
		private bool writeAllowed;

		/// <summary>
		/// Commands are edited as one text block, each followed by a semicolon and a line break;
		/// BuildCommands splits on the same separator.
		/// </summary>
		private static string commandsSeparator = ";" + Environment.NewLine;

		#region Constructors

		internal CachedDataSource(InformationModelCache cache, DataSourceInformationElement element) :
			base(cache, element, Elteno.Dxp.Forms.Properties.Resources.DataSourceElementDisplayName)
		{
			InitializeImpl(element);
		}

		internal CachedDataSource(InformationModelCache cache, LibraryEntry item)
			: base(cache, item, Elteno.Dxp.Forms.Properties.Resources.DataSourceElementDisplayName)
		{
		}

		internal CachedDataSource(InformationModelCache cache, string name, CachedFolderElement parent)
			: base(cache, name, parent, ElementType.DataSource, Elteno.Dxp.Forms.Properties.Resources.DataSourceElementDisplayName)
		{
			// A new data source takes the first available type and its defaults, so at least one
			// data source type must exist.
			List<DataSourceType> types = new List<DataSourceType>(cache.DataSourceTypes);
			dataSourceType = types[0];
			connectionUrl = dataSourceType.UrlPattern;
			fetchSize = dataSourceType.FetchSize;
			batchSize = dataSourceType.BatchSize;
			initializationCommands = string.Empty;
			dataSourceAuthentication = false;
			pingCommand = dataSourceType.PingCommand;
			maxConnections = 1;
			minConnections = 1;
			password = string.Empty;
			sessionCloseCommands = string.Empty;
			sessionOpenCommands = string.Empty;
			userName = string.Empty;
			writeAllowed = false;
			credentialsTimeout = dataSourceType.CredentialsTimeout;
		}

		#endregion Constructors

		#region CachedModelElement overrides

		/// <inheritdoc cref="CachedItem.Initiate"/>
		protected override void Initiate(InformationModelElement informationModelElement)
		{
			InitializeImpl((DataSourceInformationElement)informationModelElement);
			base.Initiate(informationModelElement);
		}

		/// <inheritdoc/>
		public override bool IsIncomplete
		{
			// A connection URL still equal to the type's pattern, or empty, means the user has not
			// entered a real address yet.
			get { return ((ConnectionUrl == DataSourceType.UrlPattern) || (String.IsNullOrEmpty(ConnectionUrl))); }
		}

		/// <inheritdoc/>
		protected override InformationModelElement BuildCore(Guid id, Guid parentId)
		{
			return new DataSourceInformationElement(
				this.BatchSize,
				this.ConnectionUrl,
				this.DataSourceAuthentication,
				this.DataSourceType.TypeName,
				this.FetchSize,
				this.BuildCommands(this.SessionOpenCommands),
				this.BuildCommands(this.SessionCloseCommands),
				this.BuildCommands(this.InitializationCommands),
				this.MaxConnections,
				this.MinConnections,
				this.Password,
				this.pingCommand,
				this.UserName,
				this.WriteAllowed,
				id,
				this.Name,
				this.Description,
				this.Properties,
				parentId,
				this.CredentialsTimeout);
		}

		/// <summary>
		/// Splits the edited text back into commands and drops blank pieces; example:
		/// "a;\r\nb;\r\n" gives "a" and "b". Pieces keep their surrounding spaces.
		/// </summary>
		private IEnumerable<string> BuildCommands(string commands)
		{
			if (string.IsNullOrEmpty(commands))
			{
				return new string[0];
			}
			List<string> cmdList = new List<string>();
			// The separator is used as a regular expression pattern; a semicolon followed only by
			// a space, or a line break without the semicolon, does not split.
			foreach (string cmd in Regex.Split(commands, commandsSeparator))
			{
				if (!string.IsNullOrEmpty(cmd.Trim()))
				{
					cmdList.Add(cmd);
				}
			}
			return cmdList;
		}

		private void InitializeImpl(DataSourceInformationElement element)
		{
			batchSize = element.BatchSize;
			connectionUrl = element.ConnectionUrl;
			dataSourceAuthentication = element.DataSourceAuthentication;
			dataSourceType = GetDataSourceType(element.DataSourceType);
			fetchSize = element.FetchSize;
			sessionOpenCommands = ConvertCommands(element.SessionOpenCommands);
			sessionCloseCommands = ConvertCommands(element.SessionCloseCommands);
			initializationCommands = ConvertCommands(element.InitializationCommands);
			minConnections = element.MinConnections;
			maxConnections = element.MaxConnections;
			pingCommand = element.PingCommand;
			password = element.Password;
			userName = element.UserName;
			writeAllowed = element.IsWriteAllowed;
			credentialsTimeout = element.CredentialsTimeout;
		}

		/// <summary>
		/// Every command, including the last, gets a trailing separator, so the result round-trips
		/// through BuildCommands.
		/// </summary>
		private static string ConvertCommands(IEnumerable<string> commands)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string command in commands)
			{
				sb.Append(command);
				sb.Append(commandsSeparator);
			}
			return sb.ToString();
		}

		#region Icons

		/// <inheritdoc cref="CachedModelElement.Icon"/>
		public override Bitmap Icon
		{
			get { return Elteno.Dxp.Forms.Properties.Resources.FolderDatasource; }
		}

		#endregion Icons

		#endregion CachedModelElement overrides

		#region Internals

		/// <inheritdoc cref="CachedItem.GetChildren"/>
		protected override IEnumerable<CachedItem> GetChildren()
		{
			// Children are listed from the server only for types present there; otherwise the data
			// source shows no children.
			if (DataSourceType.IsPresentOnTheServer)
			{
				foreach (CachedDataSourceItem dsElement in this.Cache.GetCachedItems(this.Manager.ListDataSourceChildren(Id, this.Name)))
				{
					yield return dsElement;
				}
			}
		}

		/// <summary>
		/// Returns whether the children of the element could be sorted.
		/// </summary>
		protected override bool SupportsChildSortingCore()
		{
			return false;
		}

		/// <inheritdoc/>
		public override bool CanHaveChildren
		{
			get { return true; }
		}

		#endregion Internals

		#region Properties and events

		/// <summary>
		/// Raised when <see cref="BatchSize"/> has changed.
		/// </summary>
		public event EventHandler BatchSizeChanged;

		/// <summary>
		/// Gets or sets the batch size.
		/// </summary>
		public int BatchSize
		{
			get
			{
				LoadIfNecessary();
				return batchSize;
			}
			set
			{
				if (batchSize != value)
				{
					batchSize = value;

					if (BatchSizeChanged != null)
					{
						BatchSizeChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="ConnectionUrl"/> has changed.
		/// </summary>
		public event EventHandler ConnectionUrlChanged;

		/// <summary>
		/// Gets or sets the connection url.
		/// </summary>
		public string ConnectionUrl
		{
			get
			{
				LoadIfNecessary();
				return connectionUrl;
			}
			set
			{
				if (connectionUrl != value)
				{
					connectionUrl = value;

					if (ConnectionUrlChanged != null)
					{
						ConnectionUrlChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="DataSourceAuthentication"/> has changed.
		/// </summary>
		public event EventHandler DataSourceAuthenticationChanged;

		/// <summary>
		/// Gets or sets whether data source authentication is used.
		/// </summary>
		public bool DataSourceAuthentication
		{
			get
			{
				LoadIfNecessary();
				return dataSourceAuthentication;
			}
			set
			{
				if (dataSourceAuthentication != value)
				{
					dataSourceAuthentication = value;

					if (DataSourceAuthenticationChanged != null)
					{
						DataSourceAuthenticationChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="DataSourceType"/> has changed.
		/// </summary>
		public event EventHandler DataSourceTypeChanged;

		/// <summary>
		/// Gets or sets the data source type of this data source element.
		/// </summary>
		public DataSourceType DataSourceType
		{
			get
			{
				LoadIfNecessary();
				return dataSourceType;
			}
			set
			{
				if (dataSourceType != value)
				{
					dataSourceType = value;
					// The ping command follows the type and is not otherwise editable here.
					pingCommand = dataSourceType.PingCommand;

					if (DataSourceTypeChanged != null)
					{
						DataSourceTypeChanged(this, EventArgs.Empty);
					}
					// Changing the type resets URL, fetch size and batch size to the new type's
					// defaults, discarding user values.
					this.ConnectionUrl = dataSourceType.UrlPattern;
					this.FetchSize = dataSourceType.FetchSize;
					this.BatchSize = dataSourceType.BatchSize;

					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="FetchSize"/> has changed.
		/// </summary>
		public event EventHandler FetchSizeChanged;

		/// <summary>
		/// Gets or sets the fetch size.
		/// </summary>
		public int FetchSize
		{
			get
			{
				LoadIfNecessary();
				return fetchSize;
			}
			set
			{
				if (!fetchSize.Equals(value))
				{
					fetchSize = value;

					if (FetchSizeChanged != null)
					{
						FetchSizeChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="SessionOpenCommands"/> has changed.
		/// </summary>
		public event EventHandler SessionOpenCommandsChanged;

		/// <summary>
		/// Gets or sets session open commands.
		/// </summary>
		public string SessionOpenCommands
		{
			get
			{
				LoadIfNecessary();
				return sessionOpenCommands;
			}
			set
			{
				// Equals is called on the current value, so the field must not be null when a new
				// value is set.
				if (!sessionOpenCommands.Equals(value))
				{
					sessionOpenCommands = value;

					if (SessionOpenCommandsChanged != null)
					{
						SessionOpenCommandsChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="SessionCloseCommands"/> has changed.
		/// </summary>
		public event EventHandler SessionCloseCommandsChanged;

		/// <summary>
		/// Gets or sets session close commands.
		/// </summary>
		public string SessionCloseCommands
		{
			get
			{
				LoadIfNecessary();
				return sessionCloseCommands;
			}
			set
			{
				if (!sessionCloseCommands.Equals(value))
				{
					sessionCloseCommands = value;

					if (SessionCloseCommandsChanged != null)
					{
						SessionCloseCommandsChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="InitializationCommands"/> has changed.
		/// </summary>
		public event EventHandler InitializationCommandsChanged;

		/// <summary>
		/// Gets or sets initialization commands.
		/// </summary>
		public string InitializationCommands
		{
			get
			{
				LoadIfNecessary();
				return initializationCommands;
			}
			set
			{
				if (!initializationCommands.Equals(value))
				{
					initializationCommands = value;
					if (InitializationCommandsChanged != null)
					{
						InitializationCommandsChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="MaxConnections"/> has changed.
		/// </summary>
		public event EventHandler MaxConnectionsChanged;

		/// <summary>
		/// Gets or sets max connections.
		/// </summary>
		public int MaxConnections
		{
			get
			{
				LoadIfNecessary();
				return maxConnections;
			}
			set
			{
				if (!maxConnections.Equals(value))
				{
					maxConnections = value;
					if (MaxConnectionsChanged != null)
					{
						MaxConnectionsChanged(this, EventArgs.Empty);
					}
					this.SetDirty();
					// Lowering the maximum below the minimum pulls the minimum down; the two
					// setters keep min no greater than max without recursing endlessly, since the
					// second call finds them equal.
					if (MinConnections > MaxConnections)
					{
						MinConnections = MaxConnections;
					}
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="MinConnections"/> has changed.
		/// </summary>
		public event EventHandler MinConnectionsChanged;

		/// <summary>
		/// Gets or sets min connections.
		/// </summary>
		public int MinConnections
		{
			get
			{
				LoadIfNecessary();
				return minConnections;
			}
			set
			{
				if (!minConnections.Equals(value))
				{
					minConnections = value;
					if (MinConnectionsChanged != null)
					{
						MinConnectionsChanged(this, EventArgs.Empty);
					}
					this.SetDirty();
					// Raising the minimum above the maximum pushes the maximum up to match.
					if (MaxConnections < MinConnections)
					{
						MaxConnections = MinConnections;
					}
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="Password"/> has changed.
		/// </summary>
		public event EventHandler PasswordChanged;

		/// <summary>
		/// Gets or sets password.
		/// </summary>
		public string Password
		{
			get
			{
				LoadIfNecessary();
				return password;
			}
			set
			{
				if (!password.Equals(value))
				{
					password = value;
					if (PasswordChanged != null)
					{
						PasswordChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="UserName"/> has changed.
		/// </summary>
		public event EventHandler UserNameChanged;

		/// <summary>
		/// Gets or sets user name.
		/// </summary>
		public string UserName
		{
			get
			{
				LoadIfNecessary();
				return userName;
			}
			set
			{
				if (!userName.Equals(value))
				{
					userName = value;
					if (UserNameChanged != null)
					{
						UserNameChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="WriteAllowed"/> has changed.
		/// </summary>
		public event EventHandler WriteAllowedChanged;

		/// <summary>
		/// Gets or sets the writer allowed flag.
		/// </summary>
		public bool WriteAllowed
		{
			get
			{
				LoadIfNecessary();
				return writeAllowed;
			}
			set
			{
				if (!writeAllowed.Equals(value))
				{
					writeAllowed = value;
					if (WriteAllowedChanged != null)
					{
						WriteAllowedChanged(this, new EventArgs());
					}
					this.SetDirty();
				}
			}
		}

		///<summary>
		/// Raised when <see cref="CredentialsTimeout"/> is changed.
		///</summary>
		public event EventHandler CredentialsTimeoutChanged;

		private int credentialsTimeout;
		/// <summary>
		/// Gets or sets the credentials timeout setting.
		/// </summary>
		public int CredentialsTimeout
		{
			get
			{
				LoadIfNecessary();
				return credentialsTimeout;
			}
			set
			{
				if (!credentialsTimeout.Equals(value))
				{
					credentialsTimeout = value;

					if (CredentialsTimeoutChanged != null)
					{
						CredentialsTimeoutChanged(this, EventArgs.Empty);
					}
					this.SetDirty();
				}
			}
		}

		/// <inheritdoc cref="CachedItem.AddTableAlias"/>
		public override void AddTableAlias(CachedDataSourceTableAlias alias)
		{
			AddChild(alias);
		}

		#endregion Properties and events
	}
}

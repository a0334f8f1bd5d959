namespace Elteno.Dxp.Data.Adapters.SapBw
{
	using System;
	using System.ComponentModel;
	using System.Xml;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Xml;

	/// <summary>
	/// Stores connection and other query settings used by the SAP BW database adapter.
	/// </summary>
	[ImmutableObject(true)]
	internal abstract class SapBwConnectionSettings : IXmlSerializableObject
	{
		/// <summary>
		/// Indicates the local name for which connection settings are stored in Xml format.
		/// </summary>
		public const string XmlLocalName = "ConnectionSettings";

		/// <summary>
		/// Indicates the name of the attribute for which language specification is stored in Xml format.
		/// </summary>
		protected const string LanguageAttributeName = "Language";

		/// <summary>
		/// Indicates the name of the attribute for indicating if integrated security should be used in Xml format.
		/// </summary>
		protected const string IntegratedSecurityAttributeName = "IntegratedSecurity";

		/// <summary>
		/// Indicates the name of the attribute for the sncPartnerName in Xml format.
		/// </summary>
		protected const string SncPartnerNameAttributeName = "SncPartnerName";

		/// <summary>
		/// Indicates the name of the attribute for the database in Xml format.
		/// </summary>
		protected const string CatalogNameAttributeName = "DatabaseName";

		/// <summary>
		/// Indicates the name of the attribute for the cube in Xml format.
		/// </summary>
		protected const string CubeNameAttributeName = "CubeName";

		/// <summary>
		/// Indicates the name of the attribute for the cube display name in Xml format.
		/// </summary>
		protected const string CubeDisplayNameAttributeName = "CubeDisplayName";

		/// <summary>
		/// Indicates the name of the attribute for whether to use Relational OLAP MDX functions or not in Xml format.
		/// </summary>
		protected const string RsrMdxFunctionsAttributeName = "RsrMdxFunctions";

		/// <summary>
		/// Indicates the name of the attribute for the connection type in Xml format.
		/// </summary>
		protected const string ConnectionTypeAttributeName = "ConnectionType";

		/// <summary>
		/// Indicates the application server connection type.
		/// </summary>
		protected const string ApplicationServerConnectionType = "AS";

		/// <summary>
		/// Indicates the group / message server connection type.
		/// </summary>
		protected const string GroupServerConnectionType = "MS";

		/// <summary>
		/// Indicates the name of the attribute indicating the connection operation timeout value in the xml form.
		/// </summary>
		protected const string OperationTimeoutXmlAttrName = "OperationTimeout";

		/// <summary>
		/// Indicates the name of the attribute indicating whether the the operation timeout attribute is just a default value or not.
		/// </summary>
		protected const string OperationTimeoutDefaultXmlAttrName = "OperationTimeoutDefault";

		/// <summary>
		/// RSR MDX functions attribute value;
		/// </summary>
		private readonly bool? rsrMdxFunctions;

		/// <summary>
		/// Initializes a new instance of the <see cref="SapBwConnectionSettings"/> class.
		/// </summary>
		/// <param name="connectionType">Specifies which connection type is to be used.</param>
		/// <param name="language">The language of the account being used during the connection.</param>
		/// <param name="integratedSecurity">A value indicating whether to use integrated security; otherwise false.</param>
		/// <param name="sncPartnerName">The Single Network Cluster Partner Name used for encrypted connections; otherwise, empty.</param>
		/// <param name="catalogName">The name of the catalog the cube belongs to; otherwise, empty String.</param>
		/// <param name="cubeName">The name of the cube; otherwise, empty String.</param>
		/// <param name="cubeDisplayName">The name the cube is known as to the user; otherwise, empty String.</param>
		/// <param name="rsrMdxFunctions">A value indicating whether to use RSR MDX functions; otherwise, false.</param>
		/// <param name="operationTimeout">The database operation timeout value.</param>
		protected SapBwConnectionSettings(SapBwConnectionType connectionType, string language, bool integratedSecurity, string sncPartnerName, string catalogName, string cubeName, string cubeDisplayName, bool? rsrMdxFunctions, int operationTimeout)
		{
			// Null strings are stored as empty so the getters never return null and the XML
			// constructor, which defaults to empty, yields the same state.
			this.ConnectionType = connectionType;
			this.Language = language ?? string.Empty;
			this.IntegratedSecurity = integratedSecurity;
			this.SncPartnerName = sncPartnerName ?? string.Empty;
			this.DatabaseName = catalogName ?? string.Empty;
			this.CubeName = cubeName ?? string.Empty;
			this.CubeDisplayName = cubeDisplayName ?? string.Empty;
			// Null is kept as a distinct third state meaning the setting was never specified; it
			// is not folded to false.
			this.rsrMdxFunctions = rsrMdxFunctions;
			this.OperationTimeout = operationTimeout;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SapBwConnectionSettings"/> class.
		/// </summary>
		/// <param name="connectionType">Specifies which connection type is to be used.</param>
		/// <param name="element">The element containing serialized information to initialize the instance from.</param>
		protected SapBwConnectionSettings(SapBwConnectionType connectionType, XmlElement element)
		{
			// The connection type comes from the caller, not from the element; CreateFrom has
			// already read the type attribute to choose the subclass.
			this.ConnectionType = connectionType;
			this.Language = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.LanguageAttributeName, string.Empty);
			this.IntegratedSecurity = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.IntegratedSecurityAttributeName, false);
			this.SncPartnerName = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.SncPartnerNameAttributeName, string.Empty);
			this.DatabaseName = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.CatalogNameAttributeName, string.Empty);
			this.CubeName = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.CubeNameAttributeName, string.Empty);
			this.CubeDisplayName = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.CubeDisplayNameAttributeName, string.Empty);

			// A missing or empty attribute leaves the setting unspecified (null) rather than
			// false.
			string rsrMdxFunctionsString = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.RsrMdxFunctionsAttributeName, string.Empty);
			if (string.IsNullOrEmpty(rsrMdxFunctionsString))
			{
				this.rsrMdxFunctions = null;
			}
			else
			{
				// The comparison ignores case, so "true", "True" and "TRUE" all give true; any
				// other non-empty text, such as "1" or "yes", gives false.
				this.rsrMdxFunctions = rsrMdxFunctionsString.ToUpperInvariant().Equals("TRUE", StringComparison.Ordinal);
			}

			// The variable is reused here to hold the timeout attribute text, not the RSR MDX
			// value.
			rsrMdxFunctionsString = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.OperationTimeoutXmlAttrName, string.Empty);
			int operationTimeout;
			// A stored timeout is kept only if it parses as an integer and is not flagged as a
			// default. A flagged default is replaced by the current default, so a changed default
			// applies to old saved settings. For example, "120" without the flag gives 120, "120"
			// with the flag set gives the current default, and "abc" gives the current default.
			if (!string.IsNullOrWhiteSpace(rsrMdxFunctionsString) &&
				int.TryParse(rsrMdxFunctionsString, out operationTimeout) && 
				!XmlExtensions.ReadAttribute(element,OperationTimeoutDefaultXmlAttrName, false))
			{
				this.OperationTimeout = operationTimeout;
			}
			else
			{
				this.OperationTimeout = SapBwClientManager.DefaultOperationTimeout;
			}
		}

		#region Properties

		/// <summary>
		/// Gets the connection type.
		/// </summary>
		public SapBwConnectionType ConnectionType { get; }

		/// <summary>
		/// Gets the language be used for connection.
		/// </summary>
		public string Language { get; }

		/// <summary>
		/// Gets a value indicating whether secure integrated Windows security is to be used.
		/// </summary>
		public bool IntegratedSecurity { get; }

		/// <summary>
		/// Gets the SNC Partner name.
		/// </summary>
		public string SncPartnerName { get; }

		/// <summary>
		/// Gets the name of the database.
		/// </summary>
		public string DatabaseName { get; }

		/// <summary>
		/// Gets the name of the cube.
		/// </summary>
		public string CubeName { get; }

		/// <summary>
		/// Gets the name of the cube used in default caption.
		/// </summary>
		public string CubeDisplayName { get; }

		/// <summary>
		/// Gets a value indicating whether Relational OLAP MDX functions should be used or not.
		/// </summary>
		public bool? RsrMdxFunctions
		{
			get
			{
				return this.rsrMdxFunctions;
			}
		}

		/// <summary>
		/// Gets the operation timeout value.
		/// </summary>
		public int OperationTimeout { get; }

		#endregion Properties

		#region static

		/// <summary>
		/// Creates a SAP BW connection settings object from the given element
		/// </summary>
		/// <param name="element">An Xml element containing serialized connection settings information.</param>
		public static SapBwConnectionSettings CreateFrom(XmlElement element)
		{
			// A null element and an element with the wrong local name both raise the same error;
			// the name check is ordinal, so letter case must match exactly.
			if (element == null || !XmlLocalName.Equals(element.LocalName, StringComparison.Ordinal))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to select non existing required node '{0}'.", XmlLocalName);
			}

			var connectionType = XmlExtensions.ReadAttribute(element, SapBwConnectionSettings.ConnectionTypeAttributeName, string.Empty);

			SapBwConnectionSettings connection;
			// Only the exact value "MS" gives a load balancer connection; a missing, empty or
			// unrecognised type falls back to an application server connection.
			if (GroupServerConnectionType.Equals(connectionType, StringComparison.Ordinal))
			{
				connection = new SapBwLoadBalancerConnectionSettings(element);
			}
			else
			{
				connection = new SapBwApplicationServerConnectionSettings(element);
			}

			return connection;
		}
		#endregion static

		#region IXmlSerializableObject Members

		/// <summary>
		/// Writes out the object's content in Xml format to an Xml writer.
		/// </summary>
		/// <param name="writer">The Xml writer to write the object's content on.</param>
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			// Every saved element is tagged with version 4.0 before the subclass writes its own
			// attributes, so readers can tell the layout that follows.
			writer.WriteAttributeString("Version", "4.0");

			// The subclass writes its attributes between the start and end of this element; it
			// must not close the element itself.
			this.WriteToXmlCore(writer);

			writer.WriteEndElement();
		}

		#endregion IXmlSerializableObject Members

		#region SapBw implementation

		/// <summary>
		/// Converts the information stored in this instance to a <see cref="AdapterDisplayInfo"/> object.
		/// </summary>
		/// <returns>The information stored in the instance.</returns>
		public AdapterDisplayInfo ToAdapterDisplayInfo()
		{
			return this.ToAdapterDisplayInfoCore();
		}

		/// <summary>
		/// Converts the information stored in this instance to a <see cref="DataSourceInfo"/> object.
		/// </summary>
		/// <returns>The information stored in the instance.</returns>
		public DataSourceInfo ToDataSourceInfo()
		{
			return this.ToDataSourceInfoCore();
		}

		/// <summary>
		/// Creates a connection knowledge scope id based on the connection settings and the credentials provided.
		/// </summary>
		/// <param name="authenticationSettings">The credentials to use.</param>
		/// <returns>A connection knowledge scope id.</returns>
		public string CreateConnectionId(AdapterCredentialsValue authenticationSettings)
		{
			// The id depends on both the settings and the credentials, so the same server accessed
			// as different users gets separate ids.
			return this.CreateConnectionIdCore(authenticationSettings);
		}

		/// <summary>
		/// Updates the mutable query execution info object with the connection settings held by this instance.
		/// </summary>
		/// <param name="mutableQueryExecutionInfo">The mutable query execution info instance to update.</param>
		/// <returns>The mutable query execution info instance that has been updated.</returns>
		public MutableQueryExecutionInfo Update(MutableQueryExecutionInfo mutableQueryExecutionInfo)
		{
			// The subclass fills in its own fields and returns the instance it was given, which
			// lets callers chain the call.
			return this.UpdateCore(mutableQueryExecutionInfo);
		}

		/// <summary>
		/// Implements the work to store the content of the instance as Xml element.
		/// </summary>
		/// <param name="writer">The Xml writer to write the element on.</param>
		protected abstract void WriteToXmlCore(System.Xml.XmlWriter writer);

		/// <summary>
		/// Implements the work converting the information stored in this instance to a <see cref="AdapterDisplayInfo"/> object.
		/// </summary>
		/// <returns>The information stored in the instance.</returns>
		protected abstract AdapterDisplayInfo ToAdapterDisplayInfoCore();

		/// <summary>
		/// Implements the work to convert the information stored in this instance to a <see cref="DataSourceInfo"/> object.
		/// </summary>
		/// <returns>The information stored in the instance.</returns>
		protected abstract DataSourceInfo ToDataSourceInfoCore();

		/// <summary>
		/// Implements the work to create a connection knowledge scope id based on the connection settings and the credentials provided.
		/// </summary>
		/// <param name="authenticationSettings">The credentials to use.</param>
		/// <returns>A connection knowledge scope id.</returns>
		protected abstract string CreateConnectionIdCore(AdapterCredentialsValue authenticationSettings);

		/// <summary>
		/// Implements the work to update the mutable query execution info object with the connection settings held by this instance.
		/// </summary>
		/// <param name="mutableQueryExecutionInfo">The mutable query execution info instance to update.</param>
		/// <returns>The mutable query execution info instance that has been updated.</returns>
		protected abstract MutableQueryExecutionInfo UpdateCore(MutableQueryExecutionInfo mutableQueryExecutionInfo);

		#endregion SapBw implementation
	}
}

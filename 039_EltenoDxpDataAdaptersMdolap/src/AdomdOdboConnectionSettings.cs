/*
 * Holds the server, database and cube names that identify an Analysis Services cube. It is built
 * either from three strings or from a ConnectionSettings XML element, and is written back as that
 * same element with three attributes. Every field is readonly and set only in a constructor, so an
 * instance never changes after creation. Subclasses supply the connection string and the XML
 * writing, and may override the pooling key.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	using System;
	using System.ComponentModel;
	using System.Xml;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Xml;

	/// <summary>
	/// AdomdOdboConnectionSettings contains all common information needed to connect to a cube in Analysis Services
	/// </summary>
	[ImmutableObject(true)]
	internal abstract class AdomdOdboConnectionSettings : IXmlSerializableObject
	{
		/// <summary>
		/// The XmlElement constructor and WriteToXmlCore share the element name and the three
		/// attribute names, so renaming one side alone means written settings can no longer be read
		/// back.
		/// </summary>
		public const string XmlLocalName = "ConnectionSettings";
		protected const string ServerNameXmlLocalName = "ServerName";
		protected const string DatabaseNameXmlLocalName = "DatabaseName";
		protected const string CubeNameXmlLocalName = "CubeName";

		private readonly string serverName;
		private readonly string databaseName;
		private readonly string cubeName;

		protected AdomdOdboConnectionSettings(string serverName, string databaseName, string cubeName)
		{
			// Null arguments become empty strings, so the three getters never return null.
			this.serverName = serverName ?? string.Empty;
			this.databaseName = databaseName ?? string.Empty;
			this.cubeName = cubeName ?? string.Empty;
		}

		protected AdomdOdboConnectionSettings(XmlElement connectionSettingsElement)
		{
			// A null element, or one with a different local name, is rejected before any attribute
			// is read.
			if (connectionSettingsElement == null || connectionSettingsElement.LocalName != XmlLocalName)
			{
				throw new InvalidOperationException(Localization.FormatInvariant("Attempt to select non existing required node '{0}'.", XmlLocalName));
			}

			// Each attribute read is given string.Empty as its fallback, which matches the null
			// handling of the string constructor.
			this.serverName = connectionSettingsElement.ReadAttribute(ServerNameXmlLocalName, string.Empty);
			this.databaseName = connectionSettingsElement.ReadAttribute(DatabaseNameXmlLocalName, string.Empty);
			this.cubeName = connectionSettingsElement.ReadAttribute(CubeNameXmlLocalName, string.Empty);
		}

		public string CubeName
		{
			get
			{
				return this.cubeName;
			}
		}

		public string DatabaseName
		{
			get
			{
				return this.databaseName;
			}
		}

		public string ServerName
		{
			get
			{
				return this.serverName;
			}
		}

		/// <summary>
		/// Gets connection pool key. The default implementation returns null.
		/// </summary>
		/// <param name="credentials"> Credentials used to connect.</param>
		/// <returns>The pooling instance key.</returns>
		public virtual object GetConnectionPoolKey(AdapterCredentialsValue credentials)
		{
			return null;
		}

		/// <summary>
		/// Gets the string used when connecting to the cube using ADOMD
		/// </summary>
		public abstract string BuildConnectionString(AdapterCredentialsValue credentials);

		public abstract void WriteToXml(XmlWriter writer);

		/// <summary>
		/// Writes one ConnectionSettings element with the three names as attributes, in the shape
		/// that the XmlElement constructor accepts.
		/// </summary>
		protected void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			writer.WriteAttributeString(ServerNameXmlLocalName, this.ServerName);
			writer.WriteAttributeString(DatabaseNameXmlLocalName, this.DatabaseName);
			writer.WriteAttributeString(CubeNameXmlLocalName, this.CubeName);
			writer.WriteEndElement();
		}
	}
}

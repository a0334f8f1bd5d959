using System;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents a certificate file embedded in a connection string or connection properties.
	/// </summary>
	[DataAccessApi]
	public sealed class EmbeddedCertificateFile
	{
		/// <summary>
		/// The name used for the root element of this object when serialized to XML.
		/// </summary>
		private const string XmlLocalName = "EmbeddedCf"; // Embedded Certificate File

		/// <summary>
		/// The name used for the file name attribute when serialized to XML.
		/// </summary>
		private const string XmlFileNameAttributeName = "Name";

		private readonly string fileContents;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedCertificateFile"/> class.
		/// </summary>
		/// <param name="fileName">The name of the certificate file.</param>
		/// <param name="contents">The contents of the certificate file.</param>
		public EmbeddedCertificateFile(string fileName, byte[] contents)
		{
			FileName = fileName ?? string.Empty;
			// Contents are held as Base64 text; null and empty arrays both store an empty string,
			// so both read back as an empty array.
			fileContents = contents is null || contents.Length == 0 ? string.Empty : Convert.ToBase64String(contents);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedCertificateFile"/> class from
		/// an XML representation.
		/// </summary>
		/// <param name="rootElement">A <see cref="XmlElement"/>, normally an XML fragment.</param>
		private EmbeddedCertificateFile(XmlElement rootElement)
		{
			// GetAttribute returns an empty string when the attribute is absent, so FileName is
			// never null from either constructor.
			FileName = rootElement.GetAttribute(XmlFileNameAttributeName);
			// InnerText is kept as is, so text that is not valid Base64 only fails later, when
			// Contents is read.
			fileContents = rootElement.InnerText;
		}

		/// <summary>
		/// Gets the name of the embedded certificate file.
		/// </summary>
		public string FileName { get; }

		/// <summary>
		/// Gets the content of the embedded certificate file as an array of bytes.
		/// </summary>
		public byte[] Contents
		{
			get
			{
				if (!string.IsNullOrEmpty(this.fileContents))
				{
					// Decodes on every read, so each call returns a new array; changing it does
					// not change this instance.
					return Convert.FromBase64String(this.fileContents);
				}

				return Array.Empty<byte>();
			}
		}

		/// <summary>
		/// Attempts to create an <see cref="EmbeddedCertificateFile"/> from an <see cref="XmlElement"/>,
		/// normally an XML fragment.
		/// </summary>
		/// <param name="parentElement">The parent XML element.</param>
		/// <returns>
		/// The <see cref="EmbeddedCertificateFile"/> instance created from the <paramref name="parentElement"/>,
		/// otherwise <see langword="null"/>.
		/// </returns>
		public static EmbeddedCertificateFile TryCreateFromXml(XmlElement parentElement)
		{
			// Only the first matching child element is used; with none, FirstOrDefault returns
			// null.
			return parentElement.SelectElements(XmlLocalName)
				.Select(element => new EmbeddedCertificateFile(element))
				.FirstOrDefault();
		}

		/// <summary>
		/// Writes the embedded certificate file to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The writer to which the object is written.</param>
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			writer.WriteAttributeString(XmlFileNameAttributeName, FileName);
			writer.WriteString(fileContents);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Determines whether the specified <see cref="EmbeddedCertificateFile"/>
		/// is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="EmbeddedCertificateFile"/> to test for equality.</param>
		/// <returns><see langword="true"/> if the objects are equal, otherwise <see langword="false"/>.</returns>
		public override bool Equals(object obj)
		{
			// Compares the stored Base64 text ordinally, so equal names and equal bytes give equal
			// instances.
			return obj is EmbeddedCertificateFile file
				&& FileName.Equals(file.FileName, StringComparison.Ordinal)
				&& fileContents.Equals(file.fileContents, StringComparison.Ordinal);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A hash code for the current <see cref="EmbeddedCertificateFile"/>.</returns>
		public override int GetHashCode()
		{
			return FileName.GetHashCodeOrdinal() * 37 + fileContents.GetHashCodeOrdinal();
		}
	}
}

using System;
using System.IO;
using System.Text;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// The ASiC manifest (META-INF/ASiCManifest.xml) of a signed container: it names the signed
	/// content entry and its SHA-512 digest. The signature is made over the manifest bytes.
	/// </summary>
	[Serializable]
	internal sealed class AsicManifest
	{
		private const string AsicNamespace = "http://uri.etsi.org/02918/v1.2.1#";
		private const string XmlDsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
		private const string Sha512Algorithm = "http://www.w3.org/2001/04/xmlenc#sha512";

		private readonly string text;
		private readonly string digestValue;
		private readonly string contentEntryName;

		private AsicManifest(string text, string digestValue, string contentEntryName)
		{
			this.text = text;
			this.digestValue = digestValue;
			this.contentEntryName = contentEntryName;
		}

		/// <summary>
		/// The manifest XML.
		/// </summary>
		public string Text => this.text;

		/// <summary>
		/// The UTF-8 bytes of the manifest, which are what the signature covers.
		/// </summary>
		public byte[] Bytes => Encoding.UTF8.GetBytes(this.text);

		/// <summary>
		/// The base64 SHA-512 digest of the content entry.
		/// </summary>
		public string DigestValue => this.digestValue;

		/// <summary>
		/// Creates the manifest for a content entry with the given digest.
		/// </summary>
		public static AsicManifest FromDigestValue(string digestValue, string contentEntryName)
		{
			Robustness.ValidateArgumentNotNull(nameof(digestValue), digestValue);
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(contentEntryName), contentEntryName);

			var builder = new StringBuilder();
			var settings = new XmlWriterSettings { OmitXmlDeclaration = false, Encoding = new UTF8Encoding(false), Indent = false };
			using (var stringWriter = new Utf8StringWriter(builder))
			using (var writer = XmlWriter.Create(stringWriter, settings))
			{
				writer.WriteStartElement("asic", "ASiCManifest", AsicNamespace);
				writer.WriteStartElement("asic", "SigReference", AsicNamespace);
				writer.WriteAttributeString("URI", "META-INF/signature.p7s");
				writer.WriteAttributeString("MimeType", "application/pkcs7-signature");
				writer.WriteEndElement();
				writer.WriteStartElement("asic", "DataObjectReference", AsicNamespace);
				writer.WriteAttributeString("URI", contentEntryName);
				writer.WriteStartElement("ds", "DigestMethod", XmlDsigNamespace);
				writer.WriteAttributeString("Algorithm", Sha512Algorithm);
				writer.WriteEndElement();
				writer.WriteElementString("ds", "DigestValue", XmlDsigNamespace, digestValue);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			return new AsicManifest(builder.ToString(), digestValue, contentEntryName);
		}

		/// <summary>
		/// Reads a manifest and takes the digest of the data object reference named
		/// <paramref name="contentEntryName"/>. The text is kept as read, so the signature still
		/// covers the exact bytes.
		/// </summary>
		public static AsicManifest Read(Stream manifestStream, string contentEntryName)
		{
			Robustness.ValidateArgumentNotNull(nameof(manifestStream), manifestStream);

			string text;
			using (var reader = new StreamReader(manifestStream, new UTF8Encoding(false), false))
			{
				text = reader.ReadToEnd();
			}

			var document = new XmlDocument { XmlResolver = null };
			document.LoadXml(text);
			var namespaces = new XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace("asic", AsicNamespace);
			namespaces.AddNamespace("ds", XmlDsigNamespace);

			foreach (XmlElement reference in document.SelectNodes("/asic:ASiCManifest/asic:DataObjectReference", namespaces))
			{
				if (reference.GetAttribute("URI") != contentEntryName)
					continue;

				var digestMethod = reference.SelectSingleNode("ds:DigestMethod", namespaces) as XmlElement;
				if (digestMethod == null || digestMethod.GetAttribute("Algorithm") != Sha512Algorithm)
					throw new FormatException("The ASiC manifest does not give a SHA-512 digest for '" + contentEntryName + "'.");

				var digestValue = reference.SelectSingleNode("ds:DigestValue", namespaces);
				if (digestValue == null)
					throw new FormatException("The ASiC manifest has no digest value for '" + contentEntryName + "'.");

				return new AsicManifest(text, digestValue.InnerText.Trim(), contentEntryName);
			}

			throw new FormatException("The ASiC manifest does not reference '" + contentEntryName + "'.");
		}

		public override bool Equals(object obj)
		{
			var other = obj as AsicManifest;
			return other != null && string.Equals(this.text, other.text, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return this.text.GetHashCode();
		}

		private sealed class Utf8StringWriter : StringWriter
		{
			public Utf8StringWriter(StringBuilder builder) : base(builder)
			{
			}

			public override Encoding Encoding => new UTF8Encoding(false);
		}
	}
}

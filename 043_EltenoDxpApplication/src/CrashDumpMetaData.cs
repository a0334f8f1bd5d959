/*
 * Holds the text values and analysis view count stored in a crash dump, and round-trips them
 * through XML with one child element per value. Write passes an indented UTF-8 XmlWriter to the
 * inherited WriteToXml, where the WriteToXmlCore override emits the elements. Load parses a stream
 * and hands the root element to the element constructor. Element names and the invariant-culture
 * number format must match on both paths, or values are lost on reading.
 */
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application
{
	internal class CrashDumpMetaData : XmlSerializableObject
	{
		/// <summary>
		/// Root element name, used both when writing and when Load looks the element up.
		/// </summary>
		private const string XmlLocalName = "CrashDumpMetaData";
		private readonly string exceptionText;
		private readonly string frameworkAssemblyVersion;
		private readonly string productVersionString;
		private readonly string productVariantName;
		private readonly string productBuildVersionString;
		private readonly string sourceVersion;
		private readonly int analysisViewCount;

		public CrashDumpMetaData(string exceptionText, string frameworkAssemblyVersion, string productVersionString, string productVariantName, string productBuildVersionString, string sourceVersion, int analysisViewCount)
		{
			this.exceptionText = exceptionText;
			this.frameworkAssemblyVersion = frameworkAssemblyVersion;
			this.productVersionString = productVersionString;
			this.productVariantName = productVariantName;
			this.productBuildVersionString = productBuildVersionString;
			this.sourceVersion = sourceVersion;
			this.analysisViewCount = analysisViewCount;
		}

		/// <summary>
		/// Each child is read with a fallback value. The strings fall back to empty text, and the
		/// view count falls back to the text "1", which parses to 1. Non-numeric count text makes
		/// int.Parse throw FormatException.
		/// </summary>
		public CrashDumpMetaData(XmlElement element)
		{
			exceptionText = element.ReadElementString("ExceptionText", string.Empty);
			frameworkAssemblyVersion = element.ReadElementString("FrameworkAssemblyVersion", string.Empty);
			productVersionString = element.ReadElementString("ProductVersionString", string.Empty);
			productVariantName = element.ReadElementString("ProductVariantName", string.Empty);
			productBuildVersionString = element.ReadElementString("ProductBuildVersionString", string.Empty);
			sourceVersion = element.ReadElementString("SourceVersion", string.Empty);
			analysisViewCount = int.Parse(element.ReadElementString("AnalysisViewCount", "1"), CultureInfo.InvariantCulture);
		}

		public string ExceptionText
		{
			get
			{
				return exceptionText;
			}
		}

		public string FrameworkAssemblyVersion
		{
			get
			{
				return frameworkAssemblyVersion;
			}
		}

		public string ProductVersionString
		{
			get
			{
				return productVersionString;
			}
		}

		public string ProductVariantName
		{
			get
			{
				return productVariantName;
			}
		}

		public string ProductBuildVersionString
		{
			get
			{
				return productBuildVersionString;
			}
		}

		public string SourceVersion
		{
			get
			{
				return sourceVersion;
			}
		}

		public int AnalysisViewCount
		{
			get
			{
				return analysisViewCount;
			}
		}

		/// <summary>
		/// Reads a document written by Write; the root element is looked up by the same name that
		/// WriteToXmlCore emits.
		/// </summary>
		public static CrashDumpMetaData Load(System.IO.Stream stream)
		{
			XmlDocument doc = SafeXmlHelper.LoadXmlDocument(stream);
			return new CrashDumpMetaData(doc.SelectRequiredElement(XmlLocalName));
		}

		public void Write(System.IO.Stream stream)
		{
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8, Indent = true };
			// With the default CloseOutput setting, disposing the XmlWriter leaves the target
			// stream open, so the caller still owns it.
			using (XmlWriter w = XmlWriter.Create(stream, settings))
			{
				WriteToXml(w);
				w.Flush();
			}
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			writer.WriteElementString("ExceptionText", exceptionText);
			writer.WriteElementString("FrameworkAssemblyVersion", frameworkAssemblyVersion);
			writer.WriteElementString("ProductVersionString", productVersionString);
			writer.WriteElementString("ProductVariantName", productVariantName);
			writer.WriteElementString("ProductBuildVersionString", productBuildVersionString);
			writer.WriteElementString("SourceVersion", sourceVersion);
			// Invariant culture matches the int.Parse in the element constructor, so the count
			// reads back the same on any locale.
			writer.WriteElementString("AnalysisViewCount", analysisViewCount.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}

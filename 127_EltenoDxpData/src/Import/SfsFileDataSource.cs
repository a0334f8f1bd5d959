using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Implementation of SFS data source.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(1, 0)]
	[Serializable]
	internal sealed class SfsFileDataSource : FileDataSource
	{
		/// <summary>
		/// Creates a new Sfs data source.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal SfsFileDataSource()
		{
		}

		/// <summary>
		/// Creates a new Sfs data source.
		/// </summary>
		/// <param name="filePath">the path to the file that should be loaded as a data source</param>
		public SfsFileDataSource(string filePath)
			: base(filePath)
		{
		}

		/// <summary>
		/// Creates a new Sfs data source.
		/// </summary>
		/// <param name="fileHandle">The file to load the data source from.</param>
		public SfsFileDataSource(IFileHandle fileHandle)
			: base(fileHandle)
		{
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be persisted as a path, and not only as inlined data if persisted with a document.
		/// </summary>
		public override bool IsLinkable
		{
			get { return true; }
		}

		internal override string FileTypeDescription
		{
			get { return Resources.FileTypeDescription_SfsFile; }
		}

		internal override bool PassWordRequired
		{
			get { return false; }
		}

		///<param name="serviceProvider">The service provider.</param>
		///<param name="promptMode">the type of prompting that is desired by the front end.</param>
		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// The stream is made seekable before reading, since the zip reader is given the whole
			// container.
			using (Stream containerStream = SeekableStream.MakeSeekable(OpenStream(), SfsFileConstants.SstExtension))
			{
				ZipReader zipReader = null;
				try
				{
					zipReader = new ZipReader(containerStream);
				}
				catch (ZipException)
				{
					// Failure always throws, so zipReader is never null past this point.
					Failure(Localization.FormatInvariant("'{0}' is not a zip file.", FilePath ?? UploadedFileName));
				}
				try
				{
					XmlDocument content = GetContent(zipReader);
					XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(new NameTable());
					xmlNamespaceManager.AddNamespace(SfsFileConstants.PffNs, SfsFileConstants.PffUri);
					xmlNamespaceManager.AddNamespace(SfsFileConstants.DsbNs, SfsFileConstants.DsbUri);
					xmlNamespaceManager.AddNamespace(SfsFileConstants.ImNs, SfsFileConstants.ImUri);

					var root = content.DocumentElement;

					XmlNode adNode = GetUniqueElement(root.SelectNodes(SfsFileConstants.DataViewRefXPath, xmlNamespaceManager), SfsFileConstants.DataViewRef);
					string viewId = GetAttributeValue(adNode, SfsFileConstants.PffHrefAttr);
					// The href value is expected to start with one character, '#' style, that is
					// dropped before it is put into the id lookup.
					XmlNode viewNode = GetUniqueElement(root.SelectNodes(SfsFileConstants.ViewXPath.Replace(SfsFileConstants.Replace, viewId.Substring(1)), xmlNamespaceManager), SfsFileConstants.View);
					XmlNodeList sdNodeList = viewNode.SelectNodes(SfsFileConstants.SnapshotDataXPath, xmlNamespaceManager);
					XmlNode sdNode = GetUniqueElement(sdNodeList, SfsFileConstants.SnapshotData);
					string sdName = GetAttributeValue(sdNode, SfsFileConstants.PffHrefAttr);
					// The snapshot entry is copied to a temp file; the connection owns and deletes
					// it.
					string tempFilePath = FileDataSource.CreateTempFile(GetEntry(zipReader, sdName));
					return new SfsFileDataSourceConnection(this, tempFilePath, serviceProvider);
				}
				finally
				{
					// The reader is closed here because the temp file already holds the data the
					// connection needs.
					zipReader.Close();
				}
			}
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return DataSourceNode.TodoFileDataSource(GetDisplayName());
		}

		static void Failure(string details)
		{
			throw new IOException(Localization.FormatInvariant("Unable to read SFS file: '{0}'.", details));
		}

		static void MissingElementFailure(string elementName)
		{
			Failure(Localization.FormatInvariant("missing or duplicate {0} element in the content entry.", elementName));
		}

		static void MissingAttributeFailure(string attributeName)
		{
			Failure(Localization.FormatInvariant("missing or duplicate {0} attribute in the content entry.", attributeName));
		}

		/// <summary>
		/// Exactly one match is required; zero or several both fail with the same message.
		/// </summary>
		static XmlNode GetUniqueElement(XmlNodeList nodes, string elementName)
		{
			if (nodes.Count != 1) MissingElementFailure(elementName);
			return nodes.Item(0);
		}

		static string GetAttributeValue(XmlNode node, string attributeName)
		{
			XmlNode attribute = node.Attributes.GetNamedItem(attributeName);
			// Failure throws, so a missing attribute never reaches the Value read.
			if (attribute == null) MissingAttributeFailure(attributeName);
			return attribute.Value;
		}

		static Stream GetEntry(ZipReader zipReader, string name)
		{
			Stream entryStream = zipReader.Stream4Entry(name);
			if (entryStream == null)
			{
				Failure(Localization.FormatInvariant("the entry '{0}' does not exist in the zip archive.", name));
			}
			return entryStream;
		}

		static XmlDocument GetContent(ZipReader zipReader)
		{
			using (Stream contentStream = GetEntry(zipReader, "content.xml"))
			{
				XmlDocument document = SafeXmlHelper.LoadXmlDocument(contentStream);
				return document;
			}
		}

		SfsFileDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		static class SfsFileConstants
		{
			public const string SstExtension = "sst";
			public const string XQueryPffAlias = "pff";
			public const string XQueryDsbAlias = "dsb";
			public const string XQueryImAlias = "im";
			public const string PffUri = "http://schemas.vendor.example/pff/2003/08/content.xsd";
			public const string DsbUri = "http://schemas.vendor.example/dsb/2003/09/objectmodel.xsd";
			public const string ImUri = "http://schemas.vendor.example/dsb/2005/02/informationModel.xsd";
			public const string PffNs = "pff";
			public const string DsbNs = "dsb";
			public const string ImNs = "im";
			public const string PffHrefAttr = "pff:href";
			public const string DataViewRefXPath = "//pff:body/dsb:data-view-ref";
			/// <summary>
			/// %replace% is substituted with the view id without escaping.
			/// </summary>
			public const string ViewXPath = "//*[@pff:id='%replace%']";
			public const string SnapshotDataXPath = "im:snapshot-data";
			public const string SnapshotData = "snapshot-data";
			public const string DataViewRef = "data-view-ref";
			public const string View = "view";
			public const string Replace = "%replace%";
		}

		/// <summary>
		/// Populates a given <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination context for the serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}

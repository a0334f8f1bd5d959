namespace Elteno.Dxp.Deployment
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.IO;

	using Elteno.Dxp.Framework.ModuleHandling;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Shared;

    /// <summary>
    /// Meta data about an extension package.
    /// </summary>
	internal class PackageMetadata
	{
		private string archiveName;

		private ClientModule clientModule;

		private string instanceId;

		private DateTime lastModified;

		private string name;

		private string seriesId;

		private string version;

		private readonly List<FileMetadata> files = new List<FileMetadata>();

		private readonly List<AssemblyMetadata> assemblies = new List<AssemblyMetadata>();

		private PackageType packageType;

		private bool obsolete;

		private bool archiveIsZip;

		private string description;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PackageMetadata() { }

		/// <summary>
		/// Builds metadata from a Package element; absent attributes come back as empty strings,
		/// not null, except Description which stays null unless present.
		/// </summary>
		internal PackageMetadata(XmlElement packageElement)
		{
            
            Version = packageElement.GetAttribute(XmlVersion);
			SeriesId = packageElement.GetAttribute(XmlSeriesId);
			InstanceId = packageElement.GetAttribute(XmlInstanceId);
			Name = packageElement.GetAttribute(XmlName);
			// Throws FormatException if LastModified is missing or malformed, since an empty
			// string is not a valid xs:dateTime.
			LastModified = XmlConvert.ToDateTime(packageElement.GetAttribute(XmlLastModified), XmlDateTimeSerializationMode.Utc);

			ArchiveName = packageElement.GetAttribute(XmlArchiveName);
			// An explicit Type attribute wins; an unknown value makes PackageType.Parse throw
			// ArgumentException.
			if(packageElement.HasAttribute(XmlPackageType))
			{
				PackageType = PackageType.Parse(packageElement.GetAttribute(XmlPackageType));
			}
			else if(Name.ToUpperInvariant().ContainsOrdinal("SETUP LAUNCHER"))
			{
				PackageType = PackageType.GetSetupLauncher();
			}

			// Reads only File elements directly under a Files child; files placed elsewhere are
			// ignored.
			foreach(var fileElement in SelectChildren(packageElement, XmlFiles, "File"))
			{
				this.Files.Add(new FileMetadata(fileElement));
			}

			foreach(var assembliesElement in SelectChildren(packageElement, XmlAssemblies, "Assembly"))
			{
				this.Assemblies.Add(new AssemblyMetadata(assembliesElement));
			}

            // SelectSingleNode takes an XPath, so this finds a ClientModule child only; a
            // non-element match is skipped.
            if (packageElement.SelectSingleNode(XmlClientModule) is XmlElement moduleElement)
			{
				ClientModule = new ClientModule(moduleElement);
			}

            // ArchiveFormat text is compared ignoring case, so "ZIP" or "Zip" also sets zip; any
            // other text leaves the default CAB format.
            if (packageElement.SelectSingleNode(XmlArchiveFormat) is XmlElement archiveFormatElement)
            {
                 if (string.Compare(archiveFormatElement.InnerText,  "zip", StringComparison.OrdinalIgnoreCase) == 0)
                 {
                    archiveIsZip = true;
                 }
			}

			// Obsolete text is compared ignoring case; any text other than "true" leaves it false.
			if(packageElement.SelectSingleNode(XmlObsolete) is XmlElement obsoleteElement)
			{
				obsolete = string.Compare(obsoleteElement.InnerText, "true", StringComparison.OrdinalIgnoreCase) == 0;
			}

			if(packageElement.HasAttribute(XmlDescription))
			{
				Description = packageElement.GetAttribute(XmlDescription);
			}
		}

		internal const string XmlPackage = "Package";

		internal const string XmlSchemaVersion = "SchemaVersion";

		internal const string XmlName = "Name";

		internal const string XmlVersion = "Version";

		internal const string XmlSeriesId = "SeriesId";

		internal const string XmlInstanceId = "InstanceId";

		internal const string XmlLastModified = "LastModified";

		internal const string XmlFiles = "Files";

		internal const string XmlAssemblies = "Assemblies";

		internal const string XmlArchiveName = "CabinetName";

		internal const string XmlClientModule = "ClientModule";

		internal const string XmlPackageType = "Type";

		internal const string XmlObsolete = "Obsolete";

		internal const string XmlArchiveFormat = "ArchiveFormat";

		internal const string XmlDescription = "Description";

		/// <summary>
		/// Gets a list of assemblies included in the extension package.
		/// </summary>
		public List<AssemblyMetadata> Assemblies => this.assemblies;

		/// <summary>
		/// Gets or sets the name of the cabinet file in the extension package.
		/// </summary>
		public string ArchiveName
		{
			get { return this.archiveName; }
			set { this.archiveName = value; }
		}

		/// <summary>
		/// Gets or sets the type of the extension package.
		/// </summary>
		public PackageType PackageType
		{
			get
			{
				// An unset type reports Module, so callers never see null.
				if(packageType == null)
				{
					return PackageType.GetModule();
				}
				return packageType;
			}
			set
			{
				packageType = value;
			}
		}

		/// <summary>
		/// Gets or sets meta data about the Elteno client configuration for the extension.
		/// </summary>
		public ClientModule ClientModule
		{
			get { return this.clientModule; }
			set { this.clientModule = value; }
		}

		/// <summary>
		/// Gets a list of files included in the extension package.
		/// </summary>
		public List<FileMetadata> Files => this.files;

		/// <summary>
		/// Gets or sets the instance id of the extension package.
		/// </summary>
		public string InstanceId
		{
			get { return this.instanceId; }
			set { this.instanceId = value; }
		}

		/// <summary>
		/// Gets or sets the date on which the extension package was last modified.
		/// </summary>
		public DateTime LastModified
		{
			get { return this.lastModified; }
			set { this.lastModified = value; }
		}

		/// <summary>
		/// Gets or sets the name of the extension package.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets or sets the series id of the extension package.
		/// </summary>
		public string SeriesId
		{
			get { return this.seriesId; }
			set { this.seriesId = value; }
		}

		/// <summary>
		/// Gets or sets the version of the extension package.
		/// </summary>
		public string Version
		{
			get { return this.version; }
			set { this.version = value; }
		}

		/// <summary>
		/// Gets or sets obsolete state of the extension package.
		/// </summary>
		public bool Obsolete
		{
			get { return this.obsolete; }
			set { this.obsolete = value; }
		}

		/// <summary>
		/// True if the archive used by the extension package uses the older ZIP format.
		/// False if the archive used by the extension package uses the newer CAB format.
		/// </summary>
		public bool ArchiveIsZip
		{
			get { return this.archiveIsZip; }
			set { this.archiveIsZip = value; }
		}

		/// <summary>
		/// Gets or sets description about the Elteno extension.
		/// </summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		/// <summary>
		/// Allows for easy navigation of a xml path.
		/// Note that the xml path can be nested and will return all the matching elements in the
		/// immediate child elements for the name at each level in the xml path.
		/// </summary>
		/// <param name="element">The parent that has the first element at its root</param>
		/// <param name="localNamePath">All the levels including this root element that will be traversed</param>
		public static IEnumerable<XmlElement> SelectChildren(XmlElement element, params string[] localNamePath)
		{
			return SelectChildren(element, localNamePath, 0);
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return $"{Name} {Version}";
		}

		internal static PackageMetadata Read(string fileName)
		{
			// Each Read overload returns null when the root element is not Package rather than
			// throwing.
			return Read(Internal.Xml.SafeXmlHelper.LoadXmlDocument(fileName));
		}

		internal static PackageMetadata Read(Stream stream)
		{
			return Read(Internal.Xml.SafeXmlHelper.LoadXmlDocument(stream));
		}

		internal static PackageMetadata Read(TextReader textReader)
		{
			return Read(Internal.Xml.SafeXmlHelper.LoadXmlDocument(textReader));
		}

		internal void Write(string fileName)
		{
			using(var file = File.Create(fileName))
			{
				Write(file);
			}
		}

		internal void Write(Stream stream)
		{
			var writerSettings = new XmlWriterSettings { Indent = true };

			// The writer is flushed but not disposed, so the caller keeps ownership of the stream.
			var xmlWriter = XmlWriter.Create(stream, writerSettings);
			xmlWriter.WriteStartDocument();
			Write(xmlWriter);
			xmlWriter.WriteEndDocument();
			xmlWriter.Flush();
		}

		internal void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XmlPackage);

			// Note that all properties in this class should be written below

			xmlWriter.WriteAttributeString(XmlSchemaVersion, "2.0");
			xmlWriter.WriteAttributeString(XmlName, Name);
			xmlWriter.WriteAttributeString(XmlVersion, Version);
			// LastModified is converted to UTC on write, matching the UTC mode used when reading.
			xmlWriter.WriteAttributeString(XmlLastModified, XmlConvert.ToString(LastModified, XmlDateTimeSerializationMode.Utc));
			xmlWriter.WriteAttributeString(XmlSeriesId, SeriesId);
			xmlWriter.WriteAttributeString(XmlInstanceId, InstanceId);
			xmlWriter.WriteAttributeString(XmlArchiveName, ArchiveName);
			// Always written, so a package read without a Type attribute gains one on the next
			// write, for example "SetupLauncher".
			xmlWriter.WriteAttributeString(XmlPackageType, PackageType.ToString());

			if(Description != null)
			{
				// Writes the field, which equals Description since the property is a plain
				// pass-through.
				xmlWriter.WriteAttributeString(XmlDescription, description);
			}

			xmlWriter.WriteStartElement(XmlFiles);
			foreach(var file in Files)
			{
				file.Write(xmlWriter);
			}
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(XmlAssemblies);
			foreach(var assembly in Assemblies)
			{
				assembly.Write(xmlWriter);
			}
			xmlWriter.WriteEndElement();

			if(ClientModule != null)
			{
				ClientModule.Write(XmlClientModule, xmlWriter);
			}

			if(obsolete)
			{
				xmlWriter.WriteStartElement(XmlObsolete);
				xmlWriter.WriteString("True");
				xmlWriter.WriteEndElement();
			}


			if(archiveIsZip)
			{
				xmlWriter.WriteStartElement(XmlArchiveFormat);
				xmlWriter.WriteString("zip");
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Assemblies follow files in the returned list; the list is a new copy, so adding to it
		/// leaves the package unchanged.
		/// </summary>
		internal List<FileMetadata> GetFilesAndAssemblies()
		{
			List<FileMetadata> fileList = new List<FileMetadata>();

			fileList.AddRange(Files);

			foreach (FileMetadata a in Assemblies)
			{
				fileList.Add(a);
			}

			return fileList;
		}

		/// <summary>
		/// Case-insensitive via invariant lowercasing; throws NullReferenceException if the
		/// argument or any entry's TargetRelativePath is null.
		/// </summary>
		internal bool Contains(string targetRelativePath)
		{
			var lowerCameTargetRelativePath = targetRelativePath.ToLowerInvariant();

			var fileList = GetFilesAndAssemblies();

			for (int i = 0; i < fileList.Count; i++)
			{
				if (lowerCameTargetRelativePath == fileList[i].TargetRelativePath.ToLowerInvariant())
				{
					return true;
				}
			}

			return false;
		}

		internal bool HasInstanceId()
		{
			return string.IsNullOrEmpty(InstanceId) == false;
		}

		private static PackageMetadata Read(XmlDocument xmlDocument)
		{
			var packageElement = xmlDocument.DocumentElement;
			if(packageElement.LocalName != XmlPackage)
			{
				return null;
			}

			return new PackageMetadata(packageElement);
		}

		/// <summary>
		/// Depth-first and lazy: with path ["Files", "File"], yields every File under every Files
		/// child in document order; a path of length zero throws IndexOutOfRangeException on
		/// enumeration.
		/// </summary>
		private static IEnumerable<XmlElement> SelectChildren(XmlElement element, string[] localNamePath, int index)
		{
			var localName = localNamePath[index];

			foreach(var childNode in element.ChildNodes)
			{
				if(childNode is XmlElement childElement && childElement.LocalName == localName)
				{
					if(index == localNamePath.Length - 1)
						yield return childElement;
					else
					{
						foreach(var element2 in SelectChildren(childElement, localNamePath, index + 1))
						{
							yield return element2;
						}
					}
				}
			}
		}

	}
}

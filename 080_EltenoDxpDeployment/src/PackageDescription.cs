/*
 * Parses a .pkdesc XML file into a package description. Load finds the root PackageDescription
 * element, checks its schema version and copies its attributes. It builds File and Folder children
 * through PackageFileDescription and PackageFolderDescription. It also records the package's
 * SeriesId/Name variants for each target framework and intended platform: the root's own SeriesId
 * and Name form the first variant, and each AlternativeId child adds another. GetSeriesId, GetName
 * and IsDefinedFor all resolve through the GetPackageIdAndName extension. FromValues builds a
 * description in code without reading a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Class for storing package descriptions read from .pkdesc files.
	/// </summary>
	internal class PackageDescription
	{
		/// <summary>
		/// Element and attribute names of the .pkdesc format; XmlAlternativeIdAttribute is used in
		/// Load as a child element name, not as an attribute.
		/// </summary>
		private const string XmlPackageDescriptionElement = "PackageDescription";
		private const string XmlSchemaVersionAttribute = "SchemaVersion";
		private const string XmlNameAttribute = "Name";
		private const string XmlVersionAttribute = "Version";
		private const string XmlSeriesIdAttribute = "SeriesId";
		private const string XmlFileElement = "File";
		private const string XmlFolderElement = "Folder";
		private const string XmlPackageTypeAttribute = "Type";
		private const string XmlIntendedClientAttribute = "IntendedClient";
		private const string XmlCapabilityAttribute = "Capability";
		private const string XmlIntendedPlatformAttribute = "IntendedPlatform";
		private const string XmlTargetFrameworkAttribute = "TargetFramework";
		private const string XmlWebPlayerContentFolderAttribute = "WebPlayerContentFolder";
		private const string XmlLanguagePackCultureAttribute = "LanguagePackCulture";
		private const string XmlDescriptionAttribute = "Description";
		private const string XmlAlternativeIdAttribute = "AlternativeId";
		
		private readonly List<PackageFileDescription> files;
		private readonly List<PackageFolderDescription> folders;
		/// <summary>
		/// Each entry is a (framework, platform, SeriesId, Name) tuple compared component by
		/// component, so two variants for the same framework and platform but with different
		/// SeriesId or Name are both kept.
		/// </summary>
		private readonly HashSet<Tuple<TargetFramework, IntendedPlatform, string, string>> seriesIdsAndNames;

		public string FilePath
		{
			get; private set;
		} = string.Empty;

		public string Description
		{
			get; private set;
		} = string.Empty;

		/// <summary>
		/// Instances come only from Load or FromValues, which fill the collections after
		/// construction.
		/// </summary>
		private PackageDescription()
		{
			this.files = new List<PackageFileDescription>();
			this.folders = new List<PackageFolderDescription>();
			this.seriesIdsAndNames = new HashSet<Tuple<TargetFramework, IntendedPlatform, string, string>>();
		}

		public string Version
		{
			get; private set;
		}

		public PackageType PackageType
		{
			get; private set;
		}
		

		public IList<PackageFileDescription> Files
		{
			get { return this.files; }
		}

		public IList<PackageFolderDescription> Folders
		{
			get { return this.folders; }
		}

		public HashSet<Tuple<TargetFramework, IntendedPlatform, string, string>> SeriesIdsAndNames
		{
			get { return this.seriesIdsAndNames; }
		}

		public string WebPlayerContentFolder
		{
			get; private set;
		}

		/// <summary>
		/// Intended client for this package. 
		/// </summary>
		public IntendedClient IntendedClient
		{
			get; private set;
		}

		/// <summary>
		/// Which Elteno capability is required for this package to work
		/// </summary>
		public string Capability
		{
			get; private set;
		}

		/// <summary>
		/// Defines the intended platform for this Package. 
		/// If not defined, it defaults to Windows
		/// </summary>
		public IntendedPlatform IntendedPlatform
		{
			get; set;
		}

		/// <summary>
		/// Defines the intended target framework for this Package. 
		/// If not defined, it defaults to Framework
		/// </summary>
		public TargetFramework TargetFramework
		{
			get; set;
		}				

		/// <summary>
		/// Which Language pack culture
		/// This is not used automatically; if a packaged referenced a package with language pack files, 
		/// the installer should be able to locate any such language pack.
		/// </summary>
		public string LanguagePackCulture
		{
			get; private set;
		}

		public string DefaultSeriesId
		{
			get; private set;
		}

		public string DefaultName
		{
			get; private set;
		}
		
		/// <summary>
		/// Adds folders, replacing any existing folders with the same source folder.
		/// </summary>
		public void AddFolders(IList<PackageFolderDescription> foldersToAdd)
		{
			// For each incoming folder, every existing entry whose SourceFolder matches ignoring
			// case is removed before all new ones are appended; for example, an existing "Bin" is
			// replaced by an added "bin". Duplicates inside foldersToAdd are all kept, because
			// removal only looks at this.folders before AddRange.
			foreach (var f in foldersToAdd)
			{
				// Iterating backwards keeps the remaining indexes valid after RemoveAt.
				for (var i = this.folders.Count - 1; i >= 0; i--)
				{
					if (string.Compare(f.SourceFolder, this.folders[i].SourceFolder, StringComparison.OrdinalIgnoreCase) == 0)
					{
						this.folders.RemoveAt(i);
					}
				}
			}
			this.folders.AddRange(foldersToAdd);
		}

		/// <summary>
		/// Lets the consumer know if the combination Intended Platform and Target Framework is defined in the .pkdesc file.
		/// </summary>
		public bool IsDefinedFor(IntendedPlatform intendedPlatform, TargetFramework targetFramework)
		{
			// The ArgumentException that GetPackageIdAndName throws when no variant matches is the
			// "not defined" signal; any other exception still propagates.
			try
			{
				this.GetPackageIdAndName(intendedPlatform, targetFramework);
			}
			catch (ArgumentException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the correct SeriesId for a given combination of Package Type / Target Framework / Intendend Platform
		/// If not specified, it returns a default value.
		/// </summary>
		public string GetSeriesId(IntendedPlatform intendedPlatform = null, TargetFramework targetFramework = null)
		{
			// Null arguments fall back to the element-level defaults, not the pkdesc-file defaults
			// used by Load, and the call throws ArgumentException when no variant accepts that
			// combination.
			return this.GetPackageIdAndName(
				intendedPlatform ?? IntendedPlatform.GetDefaultPlatformForElements(),
				targetFramework ?? TargetFramework.GetDefaultFrameworkForElements()
			).Item1;
		}

		/// <summary>
		/// Resolves a variant the same way as GetSeriesId and returns its Name instead.
		/// </summary>
		public string GetName(IntendedPlatform intendedPlatform = null, TargetFramework targetFramework = null)
		{
			return this.GetPackageIdAndName(
				intendedPlatform ?? IntendedPlatform.GetDefaultPlatformForElements(),
				targetFramework ?? TargetFramework.GetDefaultFrameworkForElements()
			).Item2;
		}

		/// <summary>
		/// Loads package description from .pkdesc file
		/// </summary>
		internal static PackageDescription Load(string filePath)
		{
			// The root is located by local name among the document's top-level nodes, which skips
			// the XML declaration and comments.
			var d = SafeXmlHelper.LoadXmlDocument(filePath);
			XmlElement packageDescription = GetElement(d.ChildNodes, XmlPackageDescriptionElement);
			
			// Only the exact strings "1.0" and "2.0" are accepted. SchemaVersion, Version,
			// SeriesId and Name are required, because a missing attribute makes the indexer return
			// null and reading .Value throws.
			string schemaVersion = packageDescription.Attributes[XmlSchemaVersionAttribute].Value;
			if (schemaVersion != "1.0" && schemaVersion != "2.0")
				throw ExceptionHelper.NotSupported("SchemaVersion '{0}' is not supported. Failed to parse '{1}'", schemaVersion, filePath);
			
			PackageDescription res = new PackageDescription();
			res.FilePath = filePath;
			res.Version = packageDescription.Attributes[XmlVersionAttribute].Value;

			var packageType = PackageType.GetModule(); 	//For backward compatibility reasons, old Elteno.Dxp files would not have this type at the time.
			if (packageDescription.HasAttribute(XmlPackageTypeAttribute))
				packageType = PackageType.Parse(packageDescription.Attributes[XmlPackageTypeAttribute].Value);
			res.PackageType = packageType;

			if (packageDescription.HasAttribute(XmlIntendedClientAttribute))
				res.IntendedClient = IntendedClient.Parse(packageDescription.Attributes[XmlIntendedClientAttribute].Value);

			if (packageDescription.HasAttribute(XmlCapabilityAttribute))
				res.Capability = packageDescription.Attributes[XmlCapabilityAttribute].Value;

			// Platform is resolved before framework because, when TargetFramework is absent, the
			// framework default is chosen from the already-resolved platform.
			res.IntendedPlatform = packageDescription.HasAttribute(XmlIntendedPlatformAttribute) ? IntendedPlatform.Parse(packageDescription.Attributes[XmlIntendedPlatformAttribute].Value) : IntendedPlatform.GetDefaultPlatformForPkdescFile();
			res.TargetFramework = packageDescription.HasAttribute(XmlTargetFrameworkAttribute) ? TargetFramework.Parse(packageDescription.Attributes[XmlTargetFrameworkAttribute].Value) : TargetFramework.GetDefaultFrameworkForPkdescFile(res.IntendedPlatform);
			res.DefaultSeriesId = packageDescription.Attributes[XmlSeriesIdAttribute].Value;
			res.DefaultName = packageDescription.Attributes[XmlNameAttribute].Value;
			// The root's SeriesId and Name become the first variant, keyed by the package-level
			// framework and platform.
			res.seriesIdsAndNames.Add(new Tuple<TargetFramework, IntendedPlatform, string, string>(res.TargetFramework, res.IntendedPlatform, res.DefaultSeriesId, res.DefaultName));
			
			if (packageDescription.HasAttribute(XmlWebPlayerContentFolderAttribute))
				res.WebPlayerContentFolder = packageDescription.Attributes[XmlWebPlayerContentFolderAttribute].Value;
			
			if (packageDescription.HasAttribute(XmlLanguagePackCultureAttribute))
				res.LanguagePackCulture = packageDescription.Attributes[XmlLanguagePackCultureAttribute].Value;
			
			if (packageDescription.HasAttribute(XmlDescriptionAttribute))
				res.Description = packageDescription.Attributes[XmlDescriptionAttribute].Value;

			// File children are matched by local name. Folder and AlternativeId children below are
			// found with SelectNodes by element name.
			foreach (XmlElement fileNode in PackageDescription.GetElements(packageDescription.ChildNodes, XmlFileElement))
			{
				PackageFileDescription packageFileDescription = PackageFileDescription.CreateFromXmlNode(fileNode);
				res.files.Add(packageFileDescription);
			}

			foreach (XmlElement folderNode in packageDescription.SelectNodes(XmlFolderElement))
			{
				PackageFolderDescription packageFolderDescription = new PackageFolderDescription(folderNode);
				res.folders.Add(packageFolderDescription);
			}

			// Each AlternativeId element adds one variant. Its SeriesId is required; Name,
			// IntendedPlatform and TargetFramework fall back to the package-level values.
			foreach (XmlElement alternativeNode in packageDescription.SelectNodes(XmlAlternativeIdAttribute))
			{
				var seriesId = alternativeNode.Attributes[XmlSeriesIdAttribute].Value;
				string name = res.DefaultName;
				
				if (alternativeNode.HasAttribute(XmlNameAttribute))
					name = alternativeNode.Attributes[XmlNameAttribute].Value;
				
				IntendedPlatform intendedPlatform = res.IntendedPlatform;
				bool hasLocalIntendedPlatform = false;
				if (alternativeNode.HasAttribute(XmlIntendedPlatformAttribute))
				{
					intendedPlatform = IntendedPlatform.Parse(alternativeNode.Attributes[XmlIntendedPlatformAttribute].Value);
					hasLocalIntendedPlatform = true;
				}

				TargetFramework targetFramework = res.TargetFramework;
				bool hasLocalTargetFramework = false;
				if (alternativeNode.HasAttribute(XmlTargetFrameworkAttribute))
				{
					targetFramework = TargetFramework.Parse(alternativeNode.Attributes[XmlTargetFrameworkAttribute].Value);
					hasLocalTargetFramework = true;
				}
				// When only one of the two is set locally, the other is adjusted rather than
				// inherited. A local NetCore framework with no local platform takes the element
				// default platform. A local Linux platform with no local framework takes NetCore,
				// so a Linux-only alternative does not keep the package's own framework.
				if (hasLocalTargetFramework && 
					!hasLocalIntendedPlatform && 
					targetFramework.Equals(TargetFramework.NetCore))
				{
					intendedPlatform = IntendedPlatform.GetDefaultPlatformForElements();
				}
				if(hasLocalIntendedPlatform && 
					!hasLocalTargetFramework && 
					intendedPlatform.Equals(IntendedPlatform.Linux))
				{
					targetFramework = TargetFramework.NetCore;
				}

				var key = new Tuple<TargetFramework, IntendedPlatform, string, string>(targetFramework, intendedPlatform, seriesId, name);
				
				// An alternative whose whole tuple equals an existing one, including the root
				// variant, is rejected; the message names only the platform and framework.
				if (res.seriesIdsAndNames.Contains(key))
				{
					throw new ArgumentException(Localization.Format("The alternative SeriesId for [{0}, {1}] has already been added.", intendedPlatform, targetFramework));
				}
				res.seriesIdsAndNames.Add(key);
			}
			return res;
		}
		
		/// <summary>
		/// Builds a module-type description without a file. FilePath and Description stay empty,
		/// and IntendedPlatform is not set, so the single variant carries a null platform, which
		/// Exclude treats as matching every platform.
		/// </summary>
		internal static PackageDescription FromValues(string name, string version, string seriesId, IntendedClient intendedClient, TargetFramework targetFramework)
		{
			PackageDescription desc = new PackageDescription();
			desc.Version = version;
			desc.PackageType = PackageType.GetModule();
			desc.IntendedClient = intendedClient;
			desc.TargetFramework = targetFramework;
			desc.seriesIdsAndNames.Add(new Tuple<TargetFramework, IntendedPlatform, string, string>(desc.TargetFramework, desc.IntendedPlatform, seriesId, name));
			return desc;
		}

		/// <summary>
		/// Returns the first element child with the given local name, or null when there is none;
		/// non-element nodes are skipped.
		/// </summary>
		private static XmlElement GetElement(XmlNodeList nodes, string elementName)
		{
			foreach (XmlNode node in nodes)
			{
				if (node.NodeType == XmlNodeType.Element && node.LocalName == elementName)
					return (XmlElement)node;
			}
			return null;
		}

		/// <summary>
		/// Lazy counterpart of GetElement that yields every matching element in document order.
		/// </summary>
		private static IEnumerable<XmlElement> GetElements(XmlNodeList nodes, string elementName)
		{
			foreach (XmlNode node in nodes)
			{
				if (node.NodeType == XmlNodeType.Element && node.LocalName == elementName)
					yield return (XmlElement)node;
			}
		}
	}
}

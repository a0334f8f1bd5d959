/*
 * Parses one File element of a .pkdesc into a description of where a packaged file goes and how it
 * is treated. CreateFromXmlNode reads the required SourceFile and derives the target path. It
 * parses the optional Type and, for assemblies only, the extra flags. It then sets framework and
 * platform, falling back to the element-level defaults, and collects Compatibility and
 * ResourceIdentifier children. PackageDescription.Load calls it for each File element, and
 * PackageExtensions later filters the results by TargetFramework and IntendedPlatform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Information about a file in a package and where to put it.
	/// </summary>
	internal class PackageFileDescription
	{
		/// <summary>
		/// Public so that PackageFolderDescription reads folder attributes under the same names.
		/// </summary>
		public const string XmlTargetFrameworkTypeAttribute = "TargetFramework";
		public const string XmlIntededPlatformTypeAttribute = "IntendedPlatform";
		private const string XmlSourceFileAttribute = "SourceFile";
		private const string XmlTargetFilenameAttribute = "TargetFilename";
		private const string XmlFileTypeAttribute = "Type";
		private const string XmlMinCompatibilityVersionAttribute = "Min-version";
		private const string XmlMaxCompatibilityVersionAttribute = "Max-version";
		private const string XmlResourceIdentifierElement = "ResourceIdentifier";
		private const string XmlCompatibilityVersionElement = "Compatibility";
		private const string XmlResourceNameAttribute = "Name";
		private const string XmlResourceCultureAttribute = "Culture";
		private const string XmlAssemblyBitnessAttribute = "Bitness";
		private const string XmlNoValidationAttribute = "NoValidation";
		private const string XmlLoadOnStartupAttribute = "LoadOnStartup";
		private const string XmlExcludeFromModulesFileAttribute = "ExcludeFromModuleFile";

		private readonly List<ResourceIdentifier> resourceIdentifiers;
		/// <summary>
		/// These are plain fields rather than auto-properties because CreateFromXmlNode passes them
		/// to bool.TryParse as out arguments.
		/// </summary>
		private bool noValidation;
		private bool loadOnStartup;

		private PackageFileDescription()
		{
			this.resourceIdentifiers = new List<ResourceIdentifier>();
		}

		public string SourceFile
		{
			get; private set;
		}
		
		public string TargetRelativePath
		{
			get; private set;
		}
		
		public PackageFileType Filetype
		{
			get; private set;
		}
		
		/// <summary>
		/// Returns a read-only wrapper, so callers cannot add or remove identifiers; only
		/// CreateFromXmlNode fills the list.
		/// </summary>
		public IList<ResourceIdentifier> ResourceIdentifiers
		{
			get { return this.resourceIdentifiers.AsReadOnly(); }
		}
		
		public string AssemblyCompatibilityMinVersion
		{
			get; private set;
		}
		
		public string AssemblyCompatibilityMaxVersion
		{
			get; private set;
		}
		
		public bool IsReferencedAssemblyInGAC
		{
			get; private set;
		}

		public bool IsReferencedAssemblyInOtherPackage
		{
			get; private set;
		}

		public bool Is32BitAssembly
		{
			get; private set;
		}

		/// <summary>
		/// Indicates if validation of the assembly should be skipped
		/// </summary>
		public bool NoValidation 
		{
			get { return this.noValidation; }
		}

		/// <summary>
		/// Indicates if the assembly should be loaded on startup of Elteno
		/// </summary>
		public bool LoadOnStartup
		{
			get { return loadOnStartup; }
		}

		public TargetFramework TargetFramework
		{
			get;
			set;
		}

		public IntendedPlatform IntendedPlatform
		{
			get; 
			set;
		}

		public bool ExcludeFromModulesFile
		{
			get; private set;
		}

		/// <summary>
		/// Creates a new FileDescription based on a xml note.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static PackageFileDescription CreateFromXmlNode(XmlElement fileNode)
		{
			PackageFileDescription result = new PackageFileDescription();
			// SourceFile is required: a missing attribute makes the indexer return null and .Value
			// throw.
			result.SourceFile = fileNode.Attributes[XmlSourceFileAttribute].Value;
			// Forward slashes in TargetFilename become backslashes. Without that attribute, the
			// target is whatever follows the last backslash in SourceFile, e.g.
			// "bin\Release\A.dll" gives "A.dll". A source with no backslash is used whole, because
			// LastIndexOf returns -1.
			result.TargetRelativePath = fileNode.Attributes[XmlTargetFilenameAttribute]?.Value.Replace('/', '\\');
			if (result.TargetRelativePath == null)
				result.TargetRelativePath = result.SourceFile.Substring(result.SourceFile.LastIndexOf('\\') + 1);
			
			if (fileNode.HasAttribute(XmlFileTypeAttribute))
			{
				string typeStr = fileNode.Attributes[XmlFileTypeAttribute].Value;
				// Type is parsed ignoring case, and an unknown name makes Enum.Parse throw.
				// Without the attribute, the type is NotSpecified.
				result.Filetype = (PackageFileType)Enum.Parse(typeof(PackageFileType), typeStr, true);
				if (result.Filetype == PackageFileType.ReferencedFile)
				{
					result.IsReferencedAssemblyInGAC = true;
					//NOTE, in order to not require a separate attribute, the user of the .pkdesc file should still write
					//source file as assemblyname.extension and it will be trimmed to just assemblyname
					result.SourceFile = RemoveFileExtensionIfDllOrExe(result.SourceFile);
				}
				else if (result.Filetype == PackageFileType.ReferencedFileInOtherPackage)
				{
					result.IsReferencedAssemblyInOtherPackage = true;
					//NOTE, in order to not require a separate attribute, the user of the .pkdesc file should still write
					//source file as assemblyname.extension and it will be trimmed to just assemblyname
					result.SourceFile = RemoveFileExtensionIfDllOrExe(result.SourceFile);
				}
				else if (result.Filetype == PackageFileType.Assembly)
				{
					// Only the exact value "32" marks a 32-bit assembly; any other Bitness value
					// leaves the flag false.
					if(fileNode.HasAttribute(XmlAssemblyBitnessAttribute) && fileNode.Attributes[XmlAssemblyBitnessAttribute].Value == "32") 
						result.Is32BitAssembly = true;
					
					if (fileNode.HasAttribute(XmlNoValidationAttribute))
					{
						// On an unparseable value TryParse writes false, so these flags end up
						// false instead of failing the load.
						bool.TryParse(fileNode.Attributes[XmlNoValidationAttribute].Value, out result.noValidation);
					}
					if (fileNode.HasAttribute(XmlLoadOnStartupAttribute))
					{
						bool.TryParse(fileNode.Attributes[XmlLoadOnStartupAttribute].Value, out result.loadOnStartup);
					}
					if (fileNode.HasAttribute(XmlExcludeFromModulesFileAttribute))
					{
						// A local is needed here because an auto-property cannot be passed as an
						// out argument.
						bool b;
						bool.TryParse(fileNode.Attributes[XmlExcludeFromModulesFileAttribute].Value, out b);
						result.ExcludeFromModulesFile = b;
					}
				}
			}
			else
				result.Filetype = PackageFileType.NotSpecified;
			
			// Unlike the package root, which uses the pkdesc-file defaults, a File element without
			// these attributes gets the element-level defaults.
			if (fileNode.HasAttribute(XmlTargetFrameworkTypeAttribute))
				result.TargetFramework = TargetFramework.Parse(fileNode.Attributes[XmlTargetFrameworkTypeAttribute]?.Value ?? string.Empty);
			else
				result.TargetFramework = TargetFramework.GetDefaultFrameworkForElements();
			
			if (fileNode.HasAttribute(XmlIntededPlatformTypeAttribute))
				result.IntendedPlatform = IntendedPlatform.Parse(fileNode.Attributes[XmlIntededPlatformTypeAttribute]?.Value);
			else
				result.IntendedPlatform = IntendedPlatform.GetDefaultPlatformForElements();

			// When several Compatibility children set the same bound, the last one in document
			// order wins.
			foreach (XmlElement e in PackageFileDescription.GetElements(fileNode.ChildNodes, XmlCompatibilityVersionElement))
			{
				if (e.HasAttribute(XmlMinCompatibilityVersionAttribute))
					result.AssemblyCompatibilityMinVersion = e.Attributes[XmlMinCompatibilityVersionAttribute].Value;
				if (e.HasAttribute(XmlMaxCompatibilityVersionAttribute))
					result.AssemblyCompatibilityMaxVersion = e.Attributes[XmlMaxCompatibilityVersionAttribute].Value;
			}

			foreach (XmlElement e in PackageFileDescription.GetElements(fileNode.ChildNodes, XmlResourceIdentifierElement))
			{
				ResourceIdentifier resourceIdentifier = ResourceIdentifier.CreateFromAttributes(e, XmlResourceNameAttribute, XmlResourceCultureAttribute);
				result.resourceIdentifiers.Add(resourceIdentifier);
			}

			return result;
		}

		private static IEnumerable<XmlElement> GetElements(XmlNodeList nodes, string elementName)
		{
			foreach (XmlNode node in nodes)
			{
				if (node.NodeType == XmlNodeType.Element && node.LocalName == elementName)
					yield return (XmlElement)node;
			}
		}

		/// <summary>
		/// Only .dll and .exe extensions, in any case, trigger stripping, and
		/// GetFileNameWithoutExtension then drops the directory part too. For example,
		/// "lib\Foo.DLL" becomes "Foo", while "lib\Foo.xml" is returned unchanged.
		/// </summary>
		private static string RemoveFileExtensionIfDllOrExe(string filename)
		{
			if (string.Compare(Path.GetExtension(filename), ".dll", StringComparison.InvariantCultureIgnoreCase) == 0 ||
				string.Compare(Path.GetExtension(filename), ".exe", StringComparison.InvariantCultureIgnoreCase) == 0)
				return Path.GetFileNameWithoutExtension(filename);
			return filename;
		}
	}
}

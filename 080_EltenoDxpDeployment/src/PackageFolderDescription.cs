using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Information about a folder in a package and where to put it.
	/// </summary>
	internal class PackageFolderDescription
	{
		private const string XmlSourceFolderAttribute = "SourceFolder";
		private const string XmlTargetFolderAttribute = "TargetFolder";
		private const string XmlExcludePrefixElement = "ExcludePrefix";
		
		private readonly List<string> excludedPrefixes = new List<string>();
		
		/// <summary>
		/// Creates a new PackageFolderDescription based on an xml node.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PackageFolderDescription(XmlElement folderNode)
		{
			this.SourceFolder = folderNode.Attributes[XmlSourceFolderAttribute].Value;
			// TargetFolder is required here; a missing attribute throws.
			this.TargetFolderRelativePath = folderNode.Attributes[XmlTargetFolderAttribute].Value.Replace('/', '\\');
			
			//decide if Intended Platform and Target Framework has been set or use defaults.
			if(folderNode.HasAttribute(PackageFileDescription.XmlTargetFrameworkTypeAttribute))
				this.TargetFramework = TargetFramework.Parse(folderNode.Attributes[PackageFileDescription.XmlTargetFrameworkTypeAttribute].Value);
			else
				this.TargetFramework = TargetFramework.GetDefaultFrameworkForElements();
			if(folderNode.HasAttribute(PackageFileDescription.XmlIntededPlatformTypeAttribute))
				this.IntendedPlatform = IntendedPlatform.Parse(folderNode.Attributes[PackageFileDescription.XmlIntededPlatformTypeAttribute].Value);
			else
				this.IntendedPlatform = IntendedPlatform.GetDefaultPlatformForElements();
			
			//go through files not to be included. 
			foreach (XmlElement node in folderNode.SelectNodes(XmlExcludePrefixElement))
			{
				// Prefixes are normalized once here, so IsExcluded expects an already normalized
				// path.
				this.excludedPrefixes.Add(NormalizeRelativePath(node.InnerText));
			}
		}

		private PackageFolderDescription(string sourceFolder)
		{
			this.SourceFolder = sourceFolder;
			this.TargetFolderRelativePath = string.Empty;
		}

		public TargetFramework TargetFramework
		{
			get;
		}

		public IntendedPlatform IntendedPlatform
		{
			get;
		}
		
		public bool HasExclusions
		{
			get { return this.excludedPrefixes.Count > 0; }
		}

		public string SourceFolder
		{
			get;
		}

		public string TargetFolderRelativePath
		{
			get;
		}
		
		/// <summary>
		/// Creates a list of folders which are atomic, i.e. have no relevant information in the xml file.
		/// </summary>
		public static IList<PackageFolderDescription> FromSeparatedString(string folderList, char separator)
		{
			// Empty segments, such as those from "a;;b", become folders with an empty source; no
			// trimming is done.
			string[] folders = folderList.Split(separator);
			List<PackageFolderDescription> result = new List<PackageFolderDescription>();
			foreach (string sourceFolder in folders)
			{
				result.Add(new PackageFolderDescription(sourceFolder));
			}
			return result;
		}

		/// <summary>
		/// Returns a normalized relative path that uses only the platform directory separator
		/// and has no leading separators. For example, "/Foo/Bar\Baz" would come out as "Foo\Bar\Baz".
		/// Note that / and \ are interchangeable in all cases.
		/// </summary>
		public static string NormalizeRelativePath(string relativePath)
		{
			string backSlashString = Path.DirectorySeparatorChar.ToString();
			
			// Begin by replacing alternative separators with the directory separator.
			relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

			// Collapse doubled separators and strip leading ones.
			relativePath = relativePath.ReplaceOrdinal(backSlashString+backSlashString, backSlashString);
			while (relativePath.StartsWith(backSlashString, StringComparison.InvariantCultureIgnoreCase))
			{
				relativePath = relativePath.Substring(1);
			}
			return relativePath;
		}

		public bool IsExcluded(string normalizedRelativeFilePath)
		{
			foreach (string excludedPrefix in this.excludedPrefixes)
			{
				// Plain prefix matching ignoring case, not per path segment: prefix "bin" also
				// excludes "binary\\x.dll".
				if (normalizedRelativeFilePath.StartsWith(excludedPrefix, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}
			return false;
		}
	}

}

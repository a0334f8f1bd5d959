/*
 * Describes a package file in a repository by its name, version, protection level and file name,
 * all serialized as XML attributes. GetFilePath joins these into a relative path. Equals,
 * GetHashCode, == and != all depend on PackageName alone, so two versions of the same package
 * compare as equal.
 */
using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain.Packages
{
	public class PackageRepositoryEntry
	{
		[XmlAttribute("packageName")]
		public String PackageName { get; set; }

		[XmlAttribute("version")]
		public String Version { get; set; }

		[XmlAttribute("protectionLevel")]
		public ProtectionLevel ProtectionLevel { get; set; }

		[XmlAttribute("fileName")]
		public String FileName { get; set; }

		public PackageRepositoryEntry(String fileName, String packageName, ProtectionLevel protectionLevel, String version)
		{
			FileName = fileName;
			PackageName = packageName;
			ProtectionLevel = protectionLevel;
			Version = version;
		}

		public PackageRepositoryEntry()
		{
		}

		public String GetFilePath()
		{
			// For package pkg, version 1.0 and file pkg.zip, the result is the protection level's
			// enum name followed by /pkg/1.0/pkg.zip.
			return ProtectionLevel.ToString() + "/" + PackageName + "/" + Version + "/" + FileName;
		}

		public override bool Equals(Object obj)
		{
			if (obj == null)
				return false;

			PackageRepositoryEntry p = obj as PackageRepositoryEntry;
			if ((Object) p == null)
				return false;

			// This entry's PackageName must be non-null, both here and in GetHashCode.
			return (PackageName.Equals(p.PackageName));
		}

		public override Int32 GetHashCode()
		{
			return PackageName.GetHashCode();
		}
		/// <summary>
		/// The reference check handles two nulls and the same instance; the object casts below test
		/// for null without calling this operator again.
		/// </summary>
		public static bool operator ==(PackageRepositoryEntry a, PackageRepositoryEntry b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			// If one is null, but not both, return false.
			// ReSharper disable once PossibleNullReferenceException
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.PackageName.Equals(b.PackageName);
		}
		public static bool operator !=(PackageRepositoryEntry a, PackageRepositoryEntry b)
		{
			return !(a == b);
		}
	}
}

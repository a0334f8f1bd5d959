/*
 * Filters a package's files, folders and SeriesId variants against a current platform and target
 * framework. IncludedFiles and IncludedFolders lazily yield the entries whose own platform and
 * framework accept the current ones. GetPackageIdAndName returns the SeriesId and Name of the
 * first accepting variant, or throws ArgumentException. A null requirement never excludes
 * anything.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Extension methods to make operations with the Package easier.
	/// </summary>
	internal static class PackageExtensions
	{
		public static IEnumerable<PackageFileDescription> IncludedFiles(this PackageDescription package, IntendedPlatform currentPlatform, TargetFramework currentTargetFramework, bool excludeReferencedFiles)
		{
			foreach (var file in package.Files)
			{
				// When excludeReferencedFiles is set, the three reference file kinds are skipped
				// and only the other file types are yielded.
				if (excludeReferencedFiles && (file.Filetype == PackageFileType.ReferencedFile ||
				                               file.Filetype == PackageFileType.PkdescReference ||
				                               file.Filetype == PackageFileType.ReferencedFileInOtherPackage))
					continue;

				if (Exclude(file.IntendedPlatform, currentPlatform) ||
				    Exclude(file.TargetFramework, currentTargetFramework))
					continue;

				yield return file;
			}
		}
		
		public static IEnumerable<PackageFolderDescription> IncludedFolders(this PackageDescription package, IntendedPlatform currentPlatform, TargetFramework currentTargetFramework)
		{
			foreach (var folder in package.Folders)
			{
				if (Exclude(folder.IntendedPlatform, currentPlatform) ||
				    Exclude(folder.TargetFramework, currentTargetFramework))
					continue;
				
				yield return folder;
			}
		}
		
		public static Tuple<string, string> GetPackageIdAndName(this PackageDescription package, IntendedPlatform currentPlatform, TargetFramework currentTargetFramework)
		{
			// Item1 is the framework and Item2 the platform. The first variant the set enumerates
			// that passes both checks is returned.
			foreach (var id in package.SeriesIdsAndNames)
			{
				if (Exclude(id.Item1, currentTargetFramework) ||
				    Exclude(id.Item2, currentPlatform))
					continue;
				return new Tuple<string, string>(id.Item3, id.Item4);
			}
			
			throw new ArgumentException(Localization.Format("No SeriesId has been specified that matches the combination {0}/{1}", currentPlatform, currentTargetFramework));
		}
		
		private static bool Exclude(IntendedPlatform required, IntendedPlatform currentValue)
		{
			// The object cast makes this a reference null check that bypasses any == operator the
			// type defines.
			return (object)required != null && !required.Includes(currentValue);
		}

		private static bool Exclude(TargetFramework required, TargetFramework currentValue)
		{
			return (object)required != null && !required.IsCompatible(currentValue);
		}
		
	}
}

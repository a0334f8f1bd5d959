using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Represents an assembly added to a package.
	/// </summary>
	internal class PackagedAssembly : PackagedFile
	{
		internal PackagedAssembly(AssemblyMetadata assemblyMetadata, Stream assemblyContents) : base(assemblyMetadata, assemblyContents) {}
		internal PackagedAssembly(AssemblyMetadata assemblyMetadata, string filePath) : base(assemblyMetadata, filePath, false) { }

		/// <summary>
		/// Gets the assembly metadata for this <see cref="PackagedAssembly"/>.
		/// </summary>
		public AssemblyMetadata Metadata
		{
			get { return base.Metadata as AssemblyMetadata; }
		}

		/// <summary>
		/// Updates the explicit file references for the current assembly.
		/// </summary>
		/// <param name="fileReferences">The list of referenced files included in the package.</param>
		/// <param name="referencedFilesInOtherPackage">The list of file references which are part of another package.</param>
		/// <param name="explicitReferences">The list of explicit file references to other assemblies i.e., the referenced assembly name written in plain text in code or config file.</param>
		public void UpdateExplicitFileReferences(List<string> fileReferences,
			List<string> referencedFilesInOtherPackage, out List<string> explicitReferences)
		{
			
			explicitReferences = new List<string>();

			foreach (AssemblyReferenceMetadata assemblyReferenceMetadata in (base.Metadata as AssemblyMetadata).References)
			{
				string[] referencedAssemblyNameParts = assemblyReferenceMetadata.AssemblyFullName.Split(',');
				if (fileReferences.Contains(referencedAssemblyNameParts[0]) || referencedFilesInOtherPackage.Contains(referencedAssemblyNameParts[0]))
				{
					explicitReferences.Add(referencedAssemblyNameParts[0]);
				}
				
			}
			

			// Only references found in this package are flagged, not ones in another package,
			// although both count as explicit references above.
			foreach (AssemblyReferenceMetadata assemblyReferenceMetadata in (base.Metadata as AssemblyMetadata).References)
			{
				string[] referencedAssemblyNameParts = assemblyReferenceMetadata.AssemblyFullName.Split(',');

				if (fileReferences.Contains(referencedAssemblyNameParts[0]))
					assemblyReferenceMetadata.IsReferencedAssembly = true;
			}
		} 
	}
}

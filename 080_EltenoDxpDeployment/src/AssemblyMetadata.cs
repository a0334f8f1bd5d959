using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Contains all metadata for an assembly.
	/// </summary>
	[Serializable]
	internal class AssemblyMetadata : FileMetadata
	{
		#region Constants

		internal const string XmlAssembly = "Assembly";
		internal const string XmlReference = "Reference";
		internal const string XmlLicenses = "Licenses";
		internal const string XmlAddIns = "AddIns";
		internal const string XmlAssemblyFullName = "AssemblyFullName";
		internal const string XmlAssemblyFileVersion = "AssemblyFileVersion";
		internal const string XmlAssemblyInformationalVersion = "AssemblyInformationalVersion";
		internal const string XmlAssemblyCompatibilityMinVersion = "AssemblyCompatibilityMinVersion";
		internal const string XmlAssemblyCompatibilityMaxVersion = "AssemblyCompatibilityMaxVersion";
		internal const string XmlNoValidation = "NoValidation";

		private const string XmlLoadOnStartupAttribute = "LoadOnStartup";
		private const string XmlExcludeFromModulesFileAttribute = "ExcludeFromModuleFile";

		#endregion Constants

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyMetadata"/> class.
		/// </summary>
		public AssemblyMetadata() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyMetadata"/> class from a xml element.
		/// </summary>
		/// <param name="element">A xml element holding assembly metadata.</param>
		internal AssemblyMetadata(XmlElement element) : base(element)
		{
			// The compatibility versions stay null when absent, which tells Write to leave both
			// attributes out.
			AssemblyCompatibilityMaxVersion = XmlHelper.GetOptionalAttribute(element, XmlAssemblyCompatibilityMaxVersion, null);
			AssemblyCompatibilityMinVersion = XmlHelper.GetOptionalAttribute(element, XmlAssemblyCompatibilityMinVersion, null);
			AssemblyFileVersion = element.GetAttribute(XmlAssemblyFileVersion);
			AssemblyFullName = element.GetAttribute(XmlAssemblyFullName);
			AssemblyInformationalVersion = element.GetAttribute(XmlAssemblyInformationalVersion);
			// Boolean flags default to false when the attribute is missing, matching Write, which
			// emits them only when true.
			NoValidation = XmlHelper.GetOptionalAttribute(element, XmlNoValidation, false);
			LoadOnStartup = XmlHelper.GetOptionalAttribute(element, XmlLoadOnStartupAttribute, false);
			ExcludeFromModulesFile = XmlHelper.GetOptionalAttribute(element, XmlExcludeFromModulesFileAttribute, false);

			// References are direct children, while licenses and add-ins sit inside their own
			// wrapper elements.
			foreach (XmlElement reference in PackageMetadata.SelectChildren(element, XmlReference))
			{
				References.Add(new AssemblyReferenceMetadata(reference));
			}

			foreach (XmlElement licenseElement in PackageMetadata.SelectChildren(element, XmlLicenses, "License"))
			{
				Licenses.Add(new LicenseMetadata(licenseElement));
			}

			foreach (XmlElement addInElement in PackageMetadata.SelectChildren(element, XmlAddIns, "AddIn"))
			{
				AddIns.Add(new AddInMetadata(addInElement));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyMetadata"/> class.
		/// </summary>
		/// <param name="filePath">The path to the assembly for which to initialize metadata from.</param>
		internal AssemblyMetadata(string filePath) : base(filePath)
		{
		}

		#endregion Constructors

		/// <summary>
		/// Gets a list of license metadata.
		/// </summary>
		public List<LicenseMetadata> Licenses { get; } = new List<LicenseMetadata>();

		/// <summary>
		/// Gets a list of add in metadata.
		/// </summary>
		public List<AddInMetadata> AddIns { get; } = new List<AddInMetadata>();

		/// <summary>
		/// Gets a list of references made by the assembly.
		/// </summary>
		public List<AssemblyReferenceMetadata> References { get; } = new List<AssemblyReferenceMetadata>();

		public string AssemblyCompatibilityMaxVersion { get; set; }

		public string AssemblyCompatibilityMinVersion { get; set; }

		/// <summary>
		/// Gets or sets the version of the assembly's file.
		/// </summary>
		public string AssemblyFileVersion { get; set; }

		/// <summary>
		/// Gets or sets the full name of the assembly.
		/// </summary>
		public string AssemblyFullName { get; set; }

		/// <summary>
		/// Gets or sets the informational version of the assembly.
		/// </summary>
		public string AssemblyInformationalVersion { get; set; }

		/// <summary>
		/// Gets or sets the value which indicates if no validation should be made when creating a module or installing a file.
		/// </summary>
		public bool NoValidation { get; set; }

		/// <summary>
		/// Gets or sets the value which indicates if the assembly will be loaded at startup or on demand.
		/// </summary>
		public bool LoadOnStartup { get; set; }

		/// <summary>
		/// Gets or sets the value which indicates if files with this metadata will be excluded from the module XML file.
		/// </summary>
		public bool ExcludeFromModulesFile { get; set; }

		/// <summary>
		/// Gets the version from <see cref="AssemblyFullName"/>.
		/// </summary>
		internal string Version
		{
			get
			{
				int startIndex = AssemblyFullName.IndexOf("=", StringComparison.Ordinal) + 1;
				int length = AssemblyFullName.IndexOf(",", startIndex, StringComparison.Ordinal) - startIndex;

				return AssemblyFullName.Substring(startIndex, length);
			}
		}

		/// <summary>
		/// Adds all references to a collection.
		/// </summary>
		/// <param name="collection">The <see cref="ICollection{AssemblyReferenceMetadata}"/> to add to.</param>
		internal void AddReferencesTo(ICollection<AssemblyReferenceMetadata> collection)
		{
			for (int i = 0; i < References.Count; i++)
			{
				collection.Add(References[i]);
			}
		}

		/// <summary>
		/// Returns the references made by the assembly.
		/// </summary>
		/// <returns>The metadata in <see cref="References"/>.</returns>
		internal IEnumerable<AssemblyReferenceMetadata> GetAssemblyReferences()
		{
			foreach (var reference in References)
			{
				yield return reference;
			}
		}

		/// <summary>
		/// Writes this instance to an xml element.
		/// </summary>
		/// <param name="xmlWriter">The xml writer.</param>
		internal void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XmlAssembly);
			WriteFileAttributes(xmlWriter);
			xmlWriter.WriteAttributeString(XmlAssemblyFullName, AssemblyFullName);
			xmlWriter.WriteAttributeString(XmlAssemblyFileVersion, AssemblyFileVersion);
			xmlWriter.WriteAttributeString(XmlAssemblyInformationalVersion, AssemblyInformationalVersion);

			// If either bound is set, both are written, and the missing one falls back to the file
			// version.
			if (AssemblyCompatibilityMinVersion != null || AssemblyCompatibilityMaxVersion != null)
			{
				xmlWriter.WriteAttributeString(XmlAssemblyCompatibilityMinVersion, AssemblyCompatibilityMinVersion ?? AssemblyFileVersion);
				xmlWriter.WriteAttributeString(XmlAssemblyCompatibilityMaxVersion, AssemblyCompatibilityMaxVersion ?? AssemblyFileVersion);
			}

			if (NoValidation)
			{
				xmlWriter.WriteAttributeString(XmlNoValidation, "true");
			}

            if (LoadOnStartup)
            {
                xmlWriter.WriteAttributeString(XmlLoadOnStartupAttribute, "true");
            }
			if (ExcludeFromModulesFile)
            {
                xmlWriter.WriteAttributeString(XmlExcludeFromModulesFileAttribute, "true");
            }

 		    // Reference elements are written directly under the assembly element, unlike licenses
 		    // and add-ins, which get wrappers even when empty.
 		    foreach (AssemblyReferenceMetadata reference in References)
			{
				reference.Write(xmlWriter);
			}

			xmlWriter.WriteStartElement(XmlLicenses);
			foreach (LicenseMetadata licence in Licenses)
			{
				licence.Write(xmlWriter);
			}

			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement(XmlAddIns);
			foreach (AddInMetadata addin in AddIns)
			{
				addin.Write(xmlWriter);
			}

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}
	}
}

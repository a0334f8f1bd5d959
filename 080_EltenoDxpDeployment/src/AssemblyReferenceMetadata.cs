using System;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Contains the metadata of a reference made by an assembly in an install location.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class AssemblyReferenceMetadata
	{
		#region Constants

		internal const string XmlReference = "Reference";
		internal const string XmlAssemblyFullName = "AssemblyFullName";
		internal const string XmlIsReferencedAssemblyInGAC = "IsReferencedAssemblyInGAC";

		#endregion Constants

		#region Fields

		private string assemblyFullName;
		private bool isReferencedAssembly;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyReferenceMetadata"/> class.
		/// </summary>
		public AssemblyReferenceMetadata()
		{
			AssemblyFullName = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyReferenceMetadata"/> class.
		/// </summary>
		/// <param name="assemblyFullName">The full name of the assembly represented by this instance.</param>
		[DoNotUseOutsideAssembly]
		internal AssemblyReferenceMetadata(string assemblyFullName)
		{
			AssemblyFullName = assemblyFullName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyReferenceMetadata"/> class from a xml element.
		/// </summary>
		/// <param name="element">A xml element.</param>
		internal AssemblyReferenceMetadata(XmlElement element)
		{
			assemblyFullName = element.GetAttribute(XmlAssemblyFullName);

			// A missing GAC attribute leaves the flag false; a present one must be a valid XML
			// boolean or XmlConvert throws.
			if (element.HasAttribute(XmlIsReferencedAssemblyInGAC))
			{
				isReferencedAssembly = XmlConvert.ToBoolean(element.GetAttribute(XmlIsReferencedAssemblyInGAC));
			}
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the full name of the assembly represented by this instance.
		/// </summary>
		public string AssemblyFullName
		{
			get
			{
				return assemblyFullName;
			}

			set
			{
				assemblyFullName = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is referenced assembly in GAC].
		/// </summary>
		/// <value><c>true</c> if [is referenced assembly in GAC]; otherwise, <c>false</c>.</value>
		public bool IsReferencedAssembly
		{
			get { return isReferencedAssembly; }
			set { isReferencedAssembly = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is a valid non assembly file.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is non assembly reference;
		///   otherwise, <c>false</c>.
		/// </value>
		internal bool IsNonAssemblyReference
		{
			// A name without a comma carries no version or culture parts, so it is treated as a
			// plain file rather than an assembly.
			get { return !AssemblyFullName.ContainsOrdinal(","); }
		}

		#endregion Properties

		#region Methods

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			var ar = obj as AssemblyReferenceMetadata;

			// Equality and the hash code both use only the full name, compared ordinally, so
			// references with the same name but different GAC flags are equal.
			return ar != null && ar.AssemblyFullName == AssemblyFullName;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return AssemblyFullName.GetHashCodeOrdinal();
		}

		/// <summary>
		/// Gets the name of the assembly.
		/// </summary>
		/// <returns>The name of the assembly.</returns>
		internal string GetAssemblyName()
		{
			int index = AssemblyFullName.IndexOf(",", StringComparison.Ordinal);
			// The check is index > 0, so a name beginning with a comma is returned whole.
			if (index > 0)
			{
				return AssemblyFullName.Substring(0, index);
			}

			return AssemblyFullName; // Return the whole string...
		}

		/// <summary>
		/// Gets the version of this instance.
		/// </summary>
		/// <returns>The version of this instance.</returns>
		[DoNotUseOutsideAssembly]
		internal Version GetVersion()
		{
			var asmName = new System.Reflection.AssemblyName(AssemblyFullName);
			return asmName.Version;
		}

		/// <summary>
		/// Writes this instance to an xml element.
		/// </summary>
		/// <param name="xmlWriter">A xml writer.</param>
		internal void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XmlReference);
			xmlWriter.WriteAttributeString(XmlAssemblyFullName, AssemblyFullName);
			// XmlConvert writes "true" or "false", matching the parse in the XML constructor.
			xmlWriter.WriteAttributeString(XmlIsReferencedAssemblyInGAC, XmlConvert.ToString(IsReferencedAssembly));
			xmlWriter.WriteEndElement();
		}

		#endregion Methods
	}
}

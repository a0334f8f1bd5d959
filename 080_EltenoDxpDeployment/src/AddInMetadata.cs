using System;
using System.Xml;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// A class holding metadata about a add in.
	/// </summary>
	[Serializable]
	internal class AddInMetadata
	{
		#region Constants

		internal const string XmlAddIn = "AddIn";
		internal const string XmlFullTypeName = "FullTypeName";

		#endregion Constants

		#region Fields

		private string fullTypeName;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AddInMetadata"/> class.
		/// </summary>
		[Obsolete("is this dead code?")]
		public AddInMetadata()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AddInMetadata"/> class.
		/// </summary>
		/// <param name="metadata">The AddInMetadata to copy.</param>
		[Obsolete("is this dead code?")]
		internal AddInMetadata(AddInMetadata metadata)
		{
			FullTypeName = metadata.FullTypeName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AddInMetadata"/> class.
		/// </summary>
		/// <param name="type">The type of the add in.</param>
		internal AddInMetadata(Type type)
		{
			fullTypeName = type.AssemblyQualifiedName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AddInMetadata"/> class from a xml element.
		/// </summary>
		/// <param name="element">A xml element holding AddInMetadata information.</param>
		internal AddInMetadata(XmlElement element)
		{
			// A missing attribute gives an empty string rather than null, because GetAttribute
			// returns empty for absent attributes.
			fullTypeName = element.GetAttribute(XmlFullTypeName);
		}

		#endregion Constructors

		/// <summary>
		/// Gets or sets the full name (including version, culture and public key toke) of the type.
		/// </summary>
		public string FullTypeName
		{
			get { return fullTypeName; }
			set { fullTypeName = value; }
		}

		/// <summary>
		/// Gets the type name and assembly name (without version information,
		/// culture or public key token) specified by this instance.
		/// </summary>
		internal string FullWeakTypeName
		{
			get
			{
				// A null name yields an empty string, so callers comparing weak names never see
				// null.
				if (FullTypeName == null)
				{
					return string.Empty;
				}

				int i = FullTypeName.IndexOf(",", StringComparison.Ordinal);
				if (i < 0)
				{
					return FullTypeName;
				}

				// With only one comma the whole string is already "type, assembly" and is returned
				// unchanged.
				i = FullTypeName.IndexOf(",", i + 1, StringComparison.Ordinal);
				if (i < 0)
				{
					return FullTypeName;
				}

				return FullTypeName.Substring(0, i);
			}
		}

		/// <summary>
		/// Writes this instance to an XML element.
		/// </summary>
		/// <param name="xmlWriter">The XML writer.</param>
		internal void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XmlAddIn);
			// The attribute is written even when FullTypeName is null; the writer then emits it
			// with an empty value.
			xmlWriter.WriteAttributeString(XmlFullTypeName, FullTypeName);
			xmlWriter.WriteEndElement();
		}
	}
}

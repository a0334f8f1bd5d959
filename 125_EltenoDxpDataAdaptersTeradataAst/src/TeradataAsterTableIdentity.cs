using System;
using System.Xml;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	/// <summary>
	/// Represents the identity of a TeradataAster database table.
	/// </summary>
	internal sealed class TeradataAsterTableIdentity : TableIdentity
	{
		private readonly string displayName;
		private readonly string invariantUniqueName;

		/// <summary>
		/// Initializes a new instance of the <see cref="TeradataAsterTableIdentity"/> class.
		/// </summary>
		/// <param name="displayName">The display name.</param>
		/// <param name="invariantUniqueName">The invariant unique name.</param>
		public TeradataAsterTableIdentity(string displayName, string invariantUniqueName)
		{
			this.displayName = displayName;
			this.invariantUniqueName = invariantUniqueName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TeradataAsterTableIdentity"/> class.
		/// </summary>
		/// <param name="tableElement">The table element.</param>
		public TeradataAsterTableIdentity(XmlElement tableElement)
		{
			// A child element that is missing reads as the empty string, so a restored identity
			// never holds null from this path.
			displayName = tableElement.ReadElementString("DisplayName", string.Empty);
			invariantUniqueName = tableElement.ReadElementString("InvariantUniqueName", string.Empty);
		}

		/// <summary>
		/// Gets the display name, that is the <i>fully resolved name</i> 
		/// -- a unique name typically in the form <c>Owner.TableName</c>.
		/// <para>
		/// Value is not expected to be <i>null</i> but may be the empty string.
		/// </para>
		/// </summary>
		public string DisplayName
		{
			get
			{
				return displayName;
			}
		}

		/// <summary>
		/// Gets the invariant unique name of the table, that is the value <see cref="QualifiedName.Name"/> property for the same object would return.
		/// <para>
		/// Value is not expected to be <i>null</i> but may be the empty string.
		/// </para>
		/// </summary>
		public string InvariantUniqueName
		{
			get
			{
				return invariantUniqueName;
			}
		}

		/// <summary>
		/// Gets a string representation for debugging purposes.
		/// </summary>
		/// <returns>A string representation for debugging purposes.</returns>
		public override string ToString()
		{
			return displayName;
		}

		/// <summary>
		/// Compares with another object for equality.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns>True if the instances are considered equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			TeradataAsterTableIdentity other = obj as TeradataAsterTableIdentity;
			// Equality uses only the ordinal invariant unique name. The display name is ignored,
			// so two identities with different display names but the same unique name are equal.
			return other != null && invariantUniqueName.Equals(other.invariantUniqueName, StringComparison.Ordinal);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		public override int GetHashCode()
		{
			// The hash uses the same ordinal invariant name as Equals, so equal instances hash
			// alike.
			return Strings.GetHashCodeOrdinal(invariantUniqueName);
		}

		/// <summary>
		/// Writes this instance as XML.
		/// </summary>
		/// <param name="writer">The XML writer.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// The element names must match the names read by the XmlElement constructor, or a
			// round trip loses data.
			writer.WriteElementString("DisplayName", displayName);
			writer.WriteElementString("InvariantUniqueName", invariantUniqueName);
		}
	}
}

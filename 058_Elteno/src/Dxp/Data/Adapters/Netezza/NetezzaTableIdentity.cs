/*
 * Identifies a Netezza table by an invariant unique name that is used for equality and hashing,
 * and also carries a display name for showing. Both values round-trip through XML as DisplayName
 * and InvariantUniqueName elements.
 */
using System;
using System.Xml;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Netezza {
	internal sealed class NetezzaTableIdentity : TableIdentity {
		private readonly string displayName;
		private readonly string invariantUniqueName;

		public NetezzaTableIdentity(string displayName, string invariantUniqueName) {
			this.displayName = displayName;
			this.invariantUniqueName = invariantUniqueName;
		}

		public NetezzaTableIdentity(XmlElement tableElement)
		{
			// Missing elements read as empty strings, so a sparse element still yields an
			// identity.
			displayName = tableElement.ReadElementString("DisplayName", String.Empty);
			invariantUniqueName = tableElement.ReadElementString("InvariantUniqueName", String.Empty);
		}

		public string DisplayName {
			get { return displayName; }
		}

		public string InvariantUniqueName {
			get { return invariantUniqueName; }
		}

		public override string ToString() {
			return displayName;
		}

		/// <summary>
		/// Equality uses only the invariant unique name, compared ordinally; two identities with
		/// different display names can still be equal.
		/// </summary>
		public override bool Equals(Object obj) {
			var netTi = obj as NetezzaTableIdentity;

			return netTi != null && invariantUniqueName.Equals(netTi.invariantUniqueName, StringComparison.Ordinal);
		}

		public override int GetHashCode() {
			// Hashes the same ordinal name that Equals compares, which keeps the two consistent.
			return invariantUniqueName.GetHashCodeOrdinal();
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Writes the same element names that the XmlElement constructor reads, so an identity
			// can be rebuilt from its own output.
			writer.WriteElementString("DisplayName", displayName);
			writer.WriteElementString("InvariantUniqueName", invariantUniqueName);
		}
	}
}

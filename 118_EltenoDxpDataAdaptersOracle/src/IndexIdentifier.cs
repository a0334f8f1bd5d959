/*
 * Identifies an index by a unique id string. Equality and hashing use only that id with ordinal
 * comparison, so two identifiers with different names or schemas but the same id count as equal in
 * sets and dictionaries. A null schema is stored as empty.
 */
using System;
using System.ComponentModel;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	[ImmutableObject(true)]
	internal sealed class IndexIdentifier
	{
		public IndexIdentifier(string uniqueId, string indexName, string schemaName)
		{
			UniqueId = uniqueId;
			IndexName = indexName;
			OwningSchema = schemaName ?? string.Empty;
		}

		internal string UniqueId { get; }
		internal string OwningSchema { get; }
		internal string IndexName { get; }

		public override bool Equals(object obj)
		{
			IndexIdentifier other = obj as IndexIdentifier;
			return other != null && UniqueId.Equals(other.UniqueId, StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return UniqueId.GetHashCodeOrdinal();
		}
	}
}

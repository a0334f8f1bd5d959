/*
 * Pairs a content hash with its entity type so the two act as one key: Equals needs both to match,
 * and GetHashCode computes 137 times the type hash plus the content hash.
 */
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
	internal sealed class TypedHash
	{
		private readonly Hash hash;
		private readonly EntityType entityType;

		public TypedHash(Hash hash, EntityType entityType)
		{
			this.hash = hash;
			this.entityType = entityType;
		}

		public EntityType EntityType => this.entityType;

		public Hash Hash => this.hash;

		public override bool Equals(object obj)
		{
			var typedHash = obj as TypedHash;
			if (typedHash == null) return false;

			return this.entityType.Equals(typedHash.entityType) && this.hash.Equals(typedHash.hash);
		}

		public override int GetHashCode()
		{
			return 137 * this.entityType.GetHashCode() + this.hash.GetHashCode();
		}
	}
}

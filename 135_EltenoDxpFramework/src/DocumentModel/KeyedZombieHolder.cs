/*
 * Adds a typed key to the zombie holder base. The key is set once, written under "Key" after the
 * base data when serializing, and read back in the deserialization constructor. GetKey hands it
 * out as an object for an owner's key-indexed dictionary of nested holders.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(3, 0)]
	internal sealed class KeyedZombieHolder<TKey, TNode, TZombie> : ZombieHolder<TNode, TZombie> {
		#region Semi persistent data
		private readonly TKey key;
		#endregion 

		public KeyedZombieHolder(TKey key, TZombie zombie)
			: base(zombie) {
			this.key = key;
		}

		private KeyedZombieHolder(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			key = (TKey)info.GetValue("Key", typeof(TKey));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			info.AddValue("Key", key, typeof(TKey));
		}

		/// <summary>
		/// Owners add nested holders under this key with Dictionary.Add, so two holders with equal
		/// keys cannot both be nested in one owner.
		/// </summary>
		public override object GetKey() {
			return key;
		}

		public TKey Key {
			get { return key; }
		}
	}
}

/*
 * Defines an abstract base for maps from rows to value indexes, with lookups in both directions
 * for single indexes and for sets. It plugs into the data cache through IDataCacheValueType, whose
 * members forward to protected abstract Core properties that subclasses implement.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data {
	[Serializable]
	[PersistenceVersion(6, 0)]
	abstract class ValueMap : IDataCacheValueType, ISerializable {
		[DoNotUseOutsideAssembly]
		[Protected]
		internal ValueMap() { }

		public abstract int RowCount { get; }
		public abstract int GetValueIndex(int rowIndex);
		public abstract IndexSet GetValueIndexes(IndexSet rowIndexSet);
		internal abstract void GetValueIndexes(int start, int end, int[] valueIndexes);
		public abstract IndexSet GetRowIndexes(int valueIndex);
		public abstract IndexSet GetRowIndexes(IndexSet valueIndexSet);

		/// <summary>
		/// The explicit interface member routes to the protected virtual method, so subclasses can
		/// add their own data. The base writes nothing.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			this.GetObjectData(info, context);
		}
		protected virtual void GetObjectData(SerializationInfo info, StreamingContext context) { }
		protected ValueMap(SerializationInfo info, StreamingContext context) { }
		int IDataCacheValueType.ByteSize => this.ByteSizeCore;
		bool IDataCacheValueType.Immutable => this.ImmutableCore;
		int IDataCacheValueType.SizeWithChildren => this.SizeWithChildrenCore;
		protected abstract int ByteSizeCore { get; }
		protected abstract bool ImmutableCore { get; }
		protected abstract int SizeWithChildrenCore { get; }
	}
}

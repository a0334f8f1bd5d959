/*
 * Wraps a native inline comparer for a DataType in a serializable DataComparer. The comparer is
 * built from the type's CxxDataType when the object is constructed, and rebuilt from the stored
 * DataType after deserialization. GetObjectData writes only the base class's state.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	[Serializable]
	[PersistenceVersion(11, 10)]
	[DoNotUseOutsideAssembly]
	internal sealed class InlineDataComparer<T> : DataComparer<T>
	{
		/// <summary>
		/// Creates a new <see cref="InlineDataComparer{T}"/>.
		/// </summary>
		/// <param name="dataType"> The <see cref="DataType"/>. </param>
		public InlineDataComparer(DataType dataType) : base(Create(dataType), dataType)
		{ }

		private InlineDataComparer(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Goes through Create, so a deserialized instance gets the same kind of comparer as one
		/// built by the public constructor.
		/// </summary>
		protected override CxxComparer CreateComparerOnDeserialization()
		{
			return Create(DataType);
		}

		private static CxxComparer Create(DataType dataType)
		{
			return CxxComparer.CreateInlineComparer(dataType.CxxDataType);
		}
	}
}

/*
 * Wraps a list of int row indexes, made read-only on construction, together with a flag saying
 * whether the mapping is one-to-one.
 */
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	[DoNotUseOutsideAssembly]
	[Immutable]
	internal class ImmutableChunkedList
	{
		private readonly ChunkedList<int> list;
		private readonly bool oneToOneMapping;

		public ImmutableChunkedList(ChunkedList<int> list, bool oneToOneMapping)
		{
			// Freezes the caller's own list object, not a copy, so the caller can no longer add to
			// it.
			list.MakeReadOnly();
			this.list = list;
			this.oneToOneMapping = oneToOneMapping;
		}

		public ChunkedList<int> List
		{
			get { return list; }
		}

		public bool OneToOneMapping
		{
			get { return oneToOneMapping; }
		}
	}
}

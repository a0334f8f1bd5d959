/*
 * Implements the typed row-cursor interface by declaring nearly every member abstract, so each
 * concrete subclass must supply initialization, block movement, block reads and expression access
 * itself. The typed CurrentValue getter is the one concrete member, and it throws
 * NotSupportedException for every caller.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	[DoNotUseOutsideAssembly]
	abstract class DataRowCompatibleCursorContract<T> : IDataRowCompatibleCursor<T> {
		#region Obsolete stuff
		/// <summary>
		/// Not abstract, so every subclass inherits this throwing getter unless it hides it.
		/// </summary>
		public T CurrentValue {
			get {
				throw new NotSupportedException();
			}
		}
		#endregion

		public abstract DataValue CurrentDataValueDoNotUse { get; }

		public abstract object CurrentValueAsObject { get; }

		public abstract bool IsCurrentValueValid { get; }

		public abstract bool IsExtensionCursor { get; }

		public abstract bool ComputeBeforeFiltering { get; }

		public abstract void InitUnsortedRandomRowIndices(DataRowCursor2 rowCursor, IEnumerable<int> requestedRowIndices);

		public abstract void InitWindow(DataRowCursor2 rowCursor, int minIndex, int maxIndex);

		public abstract void InitAllRows(DataRowCursor2 rowCursor);

		public abstract void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType);

		public abstract bool MoveNext();

		public abstract void MoveNextBlock();
		public abstract void Reset();

		/// <summary>
		/// Both block getters return the values and, through the out array, the per-row validity
		/// flags from one call.
		/// </summary>
		public abstract object[] GetCurrentBlockAsObject(out bool[] valid);
		public abstract T[] GetCurrentBlock(out bool[] valid);


		public abstract ApiCompatibilityDataRowCursorContext GetApiCompatibilityContext();

		public abstract ParsedSelectItem GetExpression();

		public abstract ImmutableList<ParsedSelectItem> GetSubqueryParts();
	}
}

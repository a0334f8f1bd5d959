/*
 * Adapts a typed block cursor to the typed and untyped row-cursor interfaces by forwarding each
 * explicit interface member to an abstract or inherited member that subclasses implement. The
 * owning row cursor is stored during interface initialization, before the subclass reads its own
 * state from the reader. Block data can also be returned as boxed values in an object array that
 * is reused between calls.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors
{
	[DoNotUseOutsideAssembly]
	internal abstract class DataRowCompatibleCursor<T> : DataValueCursor<T>, IDataRowCompatibleCursor<T>, IDataRowCompatibleCursor
	{
		// The row cursor that owns us (may be null)
		private DataRowCursor2 rowCursor;

		/// <summary>
		/// Buffer returned by GetCurrentBlockAsObject, kept between calls and replaced only when a
		/// block is longer than it.
		/// </summary>
		object[] dataAsObject;
		bool IDataRowCompatibleCursor.IsExtensionCursor { get { return false; } }

		DataValue IDataRowCompatibleCursor.CurrentDataValueDoNotUse
		{
			get { return CurrentDataValue; }
		}

		T IDataRowCompatibleCursor<T>.CurrentValue
		{
			get { return CurrentValue; }
		}

		/// <summary>
		/// Gets the current value of the cursor typed as an <see cref="object"/>.
		/// </summary>
		public object CurrentValueAsObject
		{
			get
			{
				return CurrentValue;
			}
		}

		[DoNotUseOutsideAssembly]
		internal DataRowCursor2 RowCursor { get { return rowCursor; } }

		void IDataRowCompatibleCursor.InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType)
		{
			// Stored before the subclass initializer runs, so RowCursor is already set while
			// InitFromReader executes.
			this.rowCursor = rowCursor;
			this.InitFromReader(reader, cursorIndex, returnType);
		}

		void IDataRowCompatibleCursor.MoveNextBlock()
		{
			this.MoveNextBlock();
		}

		T[] IDataRowCompatibleCursor<T>.GetCurrentBlock(out bool[] valid)
		{
			return this.GetCurrentBlock(out valid);
		}

		object[] IDataRowCompatibleCursor.GetCurrentBlockAsObject(out bool[] valid)
		{
			T[] data = GetCurrentBlock(out valid);

			// A new array is made only when the block is longer than the current one. For example,
			// a 10-element block after a 20-element block reuses the 20-slot array, so slots past
			// index 9 keep the earlier boxed values.
			if ((dataAsObject == null) || (data.Length > dataAsObject.Length))
			{
				dataAsObject = new object[data.Length];
			}
			for (int i = 0; i < data.Length; i++)
			{
				dataAsObject[i] = data[i];
			}
			return dataAsObject;
		}

		abstract internal T[] GetCurrentBlock(out bool[] valid);
		abstract protected ApiCompatibilityDataRowCursorContext GetApiCompatibilityContext();
		abstract protected ParsedSelectItem GetExpression();
		abstract protected ImmutableList<ParsedSelectItem> GetSubQueryParts();

		ApiCompatibilityDataRowCursorContext IDataRowCompatibleCursor.GetApiCompatibilityContext()
		{
			return GetApiCompatibilityContext();
		}

		ParsedSelectItem IDataRowCompatibleCursor.GetExpression()
		{
			return GetExpression();
		}

		ImmutableList<ParsedSelectItem> IDataRowCompatibleCursor.GetSubqueryParts()
		{
			return GetSubQueryParts();
		}

		abstract protected void InitFromReader(CxxReader reader, ulong cursorIndex, DataType returnType);
		abstract protected void MoveNextBlock();
	}
}

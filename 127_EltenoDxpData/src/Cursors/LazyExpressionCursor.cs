/*
 * Reads an expression's column values from a CxxReader block by block, deferring each block's read
 * until a value, a validity flag or the block itself is first requested. InitFromReader stores the
 * reader, the cursor index and a typed reader method, and sizes the buffers to the row cursor's
 * block. MoveNextBlock only clears blockInitialized. DelayedMoveNextBlock then reads the block
 * into the buffers once. CreateBoxedCursor uses a data-type visitor to choose T from the return
 * type.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors {
	/// <summary>
	/// Represents a expression cursor, that is lazy-evaluated
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LazyExpressionCursor<T> : IDataRowCompatibleCursor<T> {
		#region creator
		/// <summary>
		/// Creates a new instance for the given return type that evaluates the expression
		/// </summary>
		/// <returns>The new instance</returns>
		public static IDataRowCompatibleCursor CreateBoxedCursor(DataType returnType, ParsedSelectItem expression) {
			// The visitor's Visit<T1> runs with the element type it associates with returnType,
			// and the cursor is returned through the non-generic interface.
			return returnType.Accept<IDataRowCompatibleCursor>(new Creator(expression));
		}

		private sealed class Creator : DataTypeVisitorAdapter<IDataRowCompatibleCursor> {
			private readonly ParsedSelectItem expression;

			public Creator(ParsedSelectItem expression) {
				this.expression = expression;
			}

			protected override IDataRowCompatibleCursor Visit<T1>(DataType dataType) {
				return new LazyExpressionCursor<T1>(expression);
			}
		}
		#endregion

		private readonly ParsedSelectItem expression;
		/// <summary>
		/// One shared instance, refreshed on every CurrentDataValueDoNotUse read.
		/// </summary>
		private readonly DataValue<T> dataValue = DataValue.Create<T>();
		/// <summary>
		/// The cursor index from InitFromReader, passed to every reader-method call to select what
		/// is read.
		/// </summary>
		private ulong cursor;
		private T[] data;
		private object[] dataAsObject;
		private CxxReader reader;
		private ReaderMethod<T> readerMethod;
		private DataRowCursor2 rowCursor;
		private bool[] valid;
		/// <summary>
		/// Starts false, so the first access reads the first block; MoveNextBlock sets it back to
		/// false for each new block.
		/// </summary>
		private bool blockInitialized = false;


		


		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="expression">The expression to evaluate</param>
		public LazyExpressionCursor(ParsedSelectItem expression) {
			this.expression = expression;
		}

		public DataValue CurrentDataValueDoNotUse {
			get {
				if (IsCurrentValueValid) {
					// The same DataValue instance is mutated and returned, so an earlier result
					// changes when the row moves.
					dataValue.ValidValue = CurrentValue;
				} else {
					dataValue.SetNullValue();
				}
				return dataValue;
			}
		}

		/// <summary>
		/// Gets the current value from the cursor
		/// </summary>
		public T CurrentValue {
			get {
				// Performs any pending block read so that data holds the current block before it
				// is indexed.
				DelayedMoveNextBlock();
				return data[rowCursor.IndexInBlock];
			}
		}

		public object CurrentValueAsObject { get { return CurrentValue; } }

		/// <summary>
		/// Checks if the current value is valid
		/// </summary>
		public bool IsCurrentValueValid {
			get {
				DelayedMoveNextBlock();
				return valid[rowCursor.IndexInBlock];
			}
		}

		public bool IsExtensionCursor { get { return false; } }


		ParsedSelectItem IDataRowCompatibleCursor.GetExpression() {
			return expression;
		}

		ImmutableList<ParsedSelectItem> IDataRowCompatibleCursor.GetSubqueryParts() {
			// This cursor carries no subquery transformations, so it returns the shared empty
			// list.
			return ParsedSelectItem.EmptyList;
		}

		#region IDataRowCompatibleCursor Members

		public object[] GetCurrentBlockAsObject(out bool[] valid) {
			T[] typedData = GetCurrentBlock(out valid);
			if (dataAsObject == null || typedData.Length > dataAsObject.Length) {
				dataAsObject = new object[typedData.Length];
			}
			for (ulong i = 0; i < reader.Available; i++) {
				dataAsObject[i] = typedData[i];
			}
			return dataAsObject;
		}

		#endregion

		public void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType) {
			this.reader = reader;
			this.cursor = cursorIndex;
			// The getter picks a typed read routine for returnType and applies it to this reader
			// once, so later block reads call the resulting delegate directly.
			this.readerMethod = CxxReaderUtilities.GetReaderMethodGetter<T>(returnType).Invoke(reader);
			this.rowCursor = rowCursor;
			this.data = new T[rowCursor.AvailableInBlock];
			this.valid = new bool[rowCursor.AvailableInBlock];
		}

		public void MoveNextBlock() {
			// Nothing is fetched here; the read happens only if a value, flag or block of this
			// block is later requested.
			this.blockInitialized = false;
		}

		#region IDataRowCompatibleCursor Members

		ApiCompatibilityDataRowCursorContext IDataRowCompatibleCursor.GetApiCompatibilityContext() {
			throw ExceptionHelper.InvalidOperation("This cursor cannot be created through the api and should not be used with a DataRowCursor - use DataRowCursor2 instead");
		}

		#endregion

		#region IDataRowCompatibleCursor<T> Members

		public T[] GetCurrentBlock(out bool[] valid) {
			DelayedMoveNextBlock();
			// Returns the internal buffers, which later block reads reuse and overwrite.
			valid = this.valid;
			return data;
		}

		#endregion

		private void DelayedMoveNextBlock() {
			if (!blockInitialized) {
				ulong nRows = rowCursor.AvailableInBlock;
				// Buffers grow but never shrink, so after a smaller block the entries beyond nRows
				// still hold earlier values.
				if ((ulong)this.data.Length < nRows) {
					this.data = new T[nRows];
					this.valid = new bool[nRows];
				}
				// Reads nRows rows for this cursor index into the value and validity buffers.
				this.readerMethod(cursor, data, valid, nRows);
				// Set only after the read returns, so if the read throws, the next access tries
				// the read again.
				blockInitialized = true;
			}
		}
	}
}

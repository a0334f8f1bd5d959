/*
 * Reads an expression's values one block at a time and exposes the value at the row cursor's
 * current position within that block. A cursor is constructed and then given a reader through
 * InitFromReader. After that, MoveNextBlock refills the data and valid arrays through a reader
 * method resolved once for the return type. CurrentValue, IsCurrentValueValid and the block
 * getters all index these arrays by the row cursor's IndexInBlock. CreateBoxedCursor picks the
 * element type T from a DataType at run time, so callers get a typed cursor behind the non-generic
 * interface.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;





namespace Elteno.Dxp.Data.Cursors
{
	/// <summary>
	/// A cursor that reads the values of an expression block by block through a <see cref="DataRowCursor2"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Blocks are only valid while the row cursor is valid. Accessing a block as it is moved in the row cursor will fail.
	/// </para>
	/// </remarks>
	internal sealed class ExpressionCursor<T> : IDataRowCompatibleCursor<T>
	{
		private readonly ParsedSelectItem expression;
		private readonly ImmutableList<ParsedSelectItem> subqueryParts;
		private readonly ColumnOrigin origin;

		//These are only valid while a block operation is in process.
		private ulong cursor;
		private T[] data;
		/// <summary>
		/// Reusable boxed copy of the block, grown only when a block is longer than it.
		/// </summary>
		private object[] dataAsObject;
		private CxxReader reader;
		private ReaderMethod<T> readerMethod;
		private DataRowCursor2 rowCursor;
		/// <summary>
		/// Parallel to data; a false entry marks the row at that index as null.
		/// </summary>
		private bool[] valid;

		/// <summary>
		/// Creates an uninitialized expression cursor.
		/// </summary>
		public ExpressionCursor(ParsedSelectItem expression, ColumnOrigin origin)
			: this(expression, ParsedSelectItem.EmptyList, origin)
		{
		}

		public ExpressionCursor(ParsedSelectItem expression, ImmutableList<ParsedSelectItem> subqueryParts, ColumnOrigin origin)
		{
			this.expression = expression;
			this.subqueryParts = subqueryParts;
			this.origin = origin;
		}

		/// <summary>
		/// Returns the same shared DataValue instance on every read and overwrites it, so a caller
		/// must copy it before reading again.
		/// </summary>
		public DataValue CurrentDataValueDoNotUse
		{
			get
			{
				if (IsCurrentValueValid)
				{
					dataValue.ValidValue = CurrentValue;
				}
				else
				{
					dataValue.SetNullValue();
				}
				return dataValue;
			}
		}

		/// <summary>
		/// Initializes the cursor from a reader.
		/// Must be called before being used.
		/// </summary>
		public void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType)
		{
			this.reader = reader;
			this.cursor = cursorIndex;
			// Resolves the typed read function once and binds it to this reader, so each block
			// refill is a single delegate call.
			readerMethod = CxxReaderUtilities.GetReaderMethodGetter<T>(returnType).Invoke(reader);
			this.rowCursor = rowCursor;

			// The arrays start at the current block size; MoveNextBlock grows them when a later
			// block is longer.
			data = new T[rowCursor.AvailableInBlock];
			valid = new bool[rowCursor.AvailableInBlock];
		}

        private readonly DataValue<T> dataValue = DataValue.Create<T>();

		public T CurrentValue
		{
			get
			{
				return data[rowCursor.IndexInBlock];
			}
		}

		public object CurrentValueAsObject
		{
			get
			{
				return CurrentValue;
			}
		}

		public bool IsCurrentValueValid
		{
			get
			{
				return valid[rowCursor.IndexInBlock];
			}
		}

		public bool IsExtensionCursor
		{
			get
			{
				return false;
			}
		}

		public ColumnOrigin Origin
		{
			get
			{
				return origin;
			}
		}

		public static IDataRowCompatibleCursor CreateBoxedCursor(DataType returnType, ParsedSelectItem expression, ImmutableList<ParsedSelectItem> subqueryParts, ColumnOrigin origin)
		{
			return returnType.Accept(new Creator(expression, subqueryParts, origin));
		}

		ParsedSelectItem IDataRowCompatibleCursor.GetExpression()
		{
			return expression;
		}

		ImmutableList<ParsedSelectItem> IDataRowCompatibleCursor.GetSubqueryParts()
		{
			return subqueryParts;
		}

		public object[] GetCurrentBlockAsObject(out bool[] valid)
		{
			var data = GetCurrentBlock(out valid);
			// For example, a first block of 100 rows allocates 100 slots, and a later block of 50
			// rows reuses them, leaving slots 50 to 99 holding the older boxed values.
			if (dataAsObject == null || data.Length > dataAsObject.Length)
			{
				dataAsObject = new object[data.Length];
			}
			for (ulong i = 0; i < reader.Available; i++)
			{
				// Boxes each value; only the first reader.Available entries are refreshed, so
				// entries beyond that keep values from an earlier, longer block.
				dataAsObject[i] = data[i];
			}
			return dataAsObject;
		}

		public void MoveNextBlock()
		{
			ulong length = rowCursor.AvailableInBlock;
			// Arrays only grow: with 64 slots and a 128-row block, both are replaced with 128
			// slots, while a later 32-row block reuses them and fills only the first 32.
			if ((ulong)data.Length < length)
			{
				data = new T[length];
				valid = new bool[length];
			}

			// Fills data and valid for the first length rows of the current block.
			readerMethod(cursor, data, valid, length);
		}

		ApiCompatibilityDataRowCursorContext IDataRowCompatibleCursor.GetApiCompatibilityContext()
		{
			throw ExceptionHelper.InvalidOperation("This cursor cannot be created through the api and should not be used with a DataRowCursor - use DataRowCursor2 instead");
		}

		public T[] GetCurrentBlock(out bool[] valid)
		{
			// Hands out the internal arrays themselves, whose contents the next MoveNextBlock
			// overwrites.
			valid = this.valid;
			return data;
		}

		private sealed class Creator : DataTypeVisitorAdapter<IDataRowCompatibleCursor>
		{
			private readonly ParsedSelectItem expression;
			private readonly ImmutableList<ParsedSelectItem> subqueryParts;

			private readonly ColumnOrigin origin;

			public Creator(ParsedSelectItem expression, ImmutableList<ParsedSelectItem> subqueryParts, ColumnOrigin origin)
			{
				this.expression = expression;
				this.subqueryParts = subqueryParts;
				this.origin = origin;
			}

			/// <summary>
			/// The visitor supplies T matching the visited data type.
			/// </summary>
			protected override IDataRowCompatibleCursor Visit<T>(DataType dataType)
			{
				return new ExpressionCursor<T>(expression, subqueryParts, origin);
			}
		}
	}
}

/*
 * Exposes values produced by a caller-supplied BlockGetter delegate as a row cursor driven by a
 * DataRowCursor2. InitFromReader sizes the buffers to the row cursor's block. MoveNextBlock grows
 * the buffers if needed and has the delegate fill values and validity flags. CurrentValue and
 * IsCurrentValueValid then read the slot at the row cursor's IndexInBlock. Two nested variants,
 * built by CreateInvalid and CreateConstantValid, report every row as invalid or as one fixed
 * value without any delegate. Expression, subquery and API-context requests throw on all three.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cursors {
	internal class ExtensionCursor<T> : IDataRowCompatibleCursor<T> {
		/// <summary>
		/// Called once per MoveNextBlock with the value buffer, the validity buffer and the number
		/// of rows to fill.
		/// </summary>
		private readonly BlockGetter<T> blockGetter;
		/// <summary>
		/// One shared instance refreshed by CurrentDataValueDoNotUse; it stays null when T maps to
		/// DataType.Undefined.
		/// </summary>
		private readonly DataValue<T> dataValue;

		/// <summary>
		/// Set by InitFromReader; its AvailableInBlock sizes the buffers and its IndexInBlock
		/// selects the current row.
		/// </summary>
		private DataRowCursor2 rowCursor;
		private T[] data;
		private bool[] valid;
		/// <summary>
		/// Boxed copy of data, allocated on first use and replaced only when a larger typed buffer
		/// appears.
		/// </summary>
		private object[] dataAsObject;


		/// <summary>
		/// Every row is invalid: IsCurrentValueValid is always false, and each block getter returns
		/// fresh arrays of default values with all-false flags.
		/// </summary>
		private sealed class InvalidExtensionCursor : IDataRowCompatibleCursor<T> {
			private readonly DataValue<T> dataValue;
			private DataRowCursor2 rowCursor;


			public InvalidExtensionCursor() {
				// The null DataValue is built only when T maps to a known data type; otherwise
				// dataValue stays null.
				DataType dataType = DataType.FromImportType(typeof(T));
				if (dataType != DataType.Undefined) {
					this.dataValue = DataValue.Create<T>();
					this.dataValue.SetNullValue();
				}
			}

			public T CurrentValue {
				get { throw ExceptionHelper.InvalidOperation("An invalid value should not be asked for"); }
			}

			public object CurrentValueAsObject {
				get {
					return CurrentValue;
				}
			}

			public bool IsCurrentValueValid {
				get {
					return false;
				}
			}

			public DataValue CurrentDataValueDoNotUse {
				get { return dataValue; }
			}

			public bool IsExtensionCursor {
				get {
					return true;
				}
			}

			/// <summary>
			/// Only the row cursor is kept, to size blocks; the reader, cursor index and return
			/// type are not used.
			/// </summary>
			public void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType) {
				this.rowCursor = rowCursor;
			}

			public void MoveNextBlock() {
			}

			T[] IDataRowCompatibleCursor<T>.GetCurrentBlock(out bool[] valid) {
				// When no row cursor has been set, a one-row block is produced; with
				// AvailableInBlock 500 it gives 500 default values, all flagged invalid.
				ulong nRows = (ulong) (this.rowCursor != null ? this.rowCursor.AvailableInBlock : 1);
				valid = new bool[nRows];
				return new T[nRows];
			}

			ApiCompatibilityDataRowCursorContext IDataRowCompatibleCursor.GetApiCompatibilityContext() {
				throw ExceptionHelper.InvalidOperation("This cursor cannot be created through the api and should not be used with a DataRowCursor - use DataRowCursor2 instead");
			}

			ParsedSelectItem IDataRowCompatibleCursor.GetExpression() {
				throw ExceptionHelper.InvalidOperation("An extension cursor has no expression");
			}

			ImmutableList<ParsedSelectItem> IDataRowCompatibleCursor.GetSubqueryParts() {
				throw ExceptionHelper.InvalidOperation("An extension cursor has no expression");
			}

			#region IDataRowCompatibleCursor Members

			public object[] GetCurrentBlockAsObject(out bool[] valid) {
				ulong nRows = (ulong)(this.rowCursor != null ? this.rowCursor.AvailableInBlock : 1);

				valid = new bool[nRows];
				//nothing extra to do here
				return new object[nRows];
			}

			#endregion
		}

		/// <summary>
		/// Reports one fixed value as valid on every row; unlike the outer cursor, it allocates new
		/// block arrays on every call, so callers may keep them.
		/// </summary>
		private sealed class ConstantValidExtensionCursor : IDataRowCompatibleCursor<T> {
			private readonly T value;
			private readonly DataValue<T> dataValue;
			private DataRowCursor2 rowCursor;



			public ConstantValidExtensionCursor(T value) {
				this.value = value;
				DataType dataType = DataType.FromImportType(typeof(T));
				if (dataType != DataType.Undefined) {
					// Holds the constant itself; it is left null when T maps to no known data
					// type.
					this.dataValue = DataValue.Create<T>(value);
				}
			}

			public T CurrentValue {
				get {
					return value;
				}
			}

			public bool IsCurrentValueValid {
				get {
					return true;
				}
			}

			public DataValue CurrentDataValueDoNotUse {
				get {
					return dataValue;
				}
			}

			public object CurrentValueAsObject {
				get {
					return CurrentValue;
				}
			}

			public bool IsExtensionCursor {
				get {
					return true;
				}
			}

			public void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType) {
				this.rowCursor = rowCursor;
			}

			public void MoveNextBlock() {
			}

			ApiCompatibilityDataRowCursorContext IDataRowCompatibleCursor.GetApiCompatibilityContext() {
				throw ExceptionHelper.InvalidOperation("This cursor cannot be created through the api and should not be used with a DataRowCursor - use DataRowCursor2 instead");
			}

			ParsedSelectItem IDataRowCompatibleCursor.GetExpression() {
				throw ExceptionHelper.InvalidOperation("An extension cursor has no expression");
			}

			ImmutableList<ParsedSelectItem> IDataRowCompatibleCursor.GetSubqueryParts() {
				throw ExceptionHelper.InvalidOperation("An extension cursor has no expression");
			}

			#region IDataRowCompatibleCursor<T> Members

			T[] IDataRowCompatibleCursor<T>.GetCurrentBlock(out bool[] valid) {
				ulong nRows = (ulong) (this.rowCursor != null ? this.rowCursor.AvailableInBlock : 1);
				valid = new bool[nRows];
				T[] data = new T[nRows];
				// Each row gets the same value and a true flag; for example, 3 rows of 7 yield
				// [7,7,7] with [true,true,true].
				for (ulong i = 0; i < nRows; i++) {
					valid[i] = true;
					data[i] = this.value;
				}
				return data;
			}

			#endregion

			#region IDataRowCompatibleCursor Members

			public object[] GetCurrentBlockAsObject(out bool[] valid) {
				ulong nRows = (ulong) (this.rowCursor != null ? this.rowCursor.AvailableInBlock : 1);
				valid = new bool[nRows];
				object[] data = new object[nRows];
				// Each slot receives a boxed copy of the value; for a reference type T every slot
				// refers to the same object.
				for (ulong i = 0; i < nRows; i++) {
					valid[i] = true;
					data[i] = this.value;
				}
				return data;
			}

			#endregion
		}


		public ExtensionCursor(BlockGetter<T> blockGetter) {
			this.blockGetter = blockGetter;
			if (DataType.FromImportType(typeof(T)) != DataType.Undefined) {
				this.dataValue = DataValue.Create<T>();
			}
		}

		public T CurrentValue {
			get {
				// Reads the current row's slot in the block last filled by MoveNextBlock.
				return data[rowCursor.IndexInBlock];
			}
		}

		public bool IsCurrentValueValid {
			get {
				return valid[rowCursor.IndexInBlock];
			}
		}

		public DataValue CurrentDataValueDoNotUse {
			get {
				if (IsCurrentValueValid) {
					// The shared DataValue is overwritten in place, so an instance returned
					// earlier changes when the row moves.
					dataValue.ValidValue = CurrentValue;
				}
				else {
					dataValue.SetNullValue();
				}
				return dataValue;
			}
		}

		public object CurrentValueAsObject {
			get {
				return CurrentValue;
			}
		}

		bool IDataRowCompatibleCursor.IsExtensionCursor {
			get {
				return true;
			}
		}

		public static IDataRowCompatibleCursor<T> CreateInvalid() {
			return new InvalidExtensionCursor();
		}

		public static IDataRowCompatibleCursor<T> CreateConstantValid(T value) {
			return new ConstantValidExtensionCursor(value);
		}

		public void InitFromReader(DataRowCursor2 rowCursor, CxxReader reader, ulong cursorIndex, DataType returnType) {
			// The buffers are sized to the row cursor's block; the reader and cursor index are
			// ignored because the delegate supplies the values.
			data = new T[rowCursor.AvailableInBlock];
			valid = new bool[rowCursor.AvailableInBlock];
			this.rowCursor = rowCursor;
		}

		public void MoveNextBlock() {
			ulong nRows = rowCursor.AvailableInBlock;
			// Buffers only grow. With length 1000 and a 200-row block, the arrays are reused and
			// the 800 slots past nRows keep values from earlier blocks.
			if ((ulong)data.Length < nRows) {
				data = new T[nRows];
				valid = new bool[nRows];
			}
			// The delegate fills the first nRows slots of both arrays.
			blockGetter(data, valid, (int)nRows);
		}

		T[] IDataRowCompatibleCursor<T>.GetCurrentBlock(out bool[] valid) {
			// Returns the internal buffers, not copies; the next MoveNextBlock overwrites them,
			// and they may be longer than the current block.
			valid = this.valid;
			return data;
		}

		#region IDataRowCompatibleCursor Members

		ApiCompatibilityDataRowCursorContext IDataRowCompatibleCursor.GetApiCompatibilityContext() {
			throw ExceptionHelper.InvalidOperation("This cursor cannot be created through the api and should not be used with a DataRowCursor - use DataRowCursor2 instead");
		}

		object[] IDataRowCompatibleCursor.GetCurrentBlockAsObject(out bool[] valid) {
			T[] typedData = ((IDataRowCompatibleCursor<T>)this).GetCurrentBlock(out valid);
			// Every call refreshes the boxed copies for the whole length of the typed buffer, not
			// just the current block.
			if (dataAsObject == null || typedData.Length > dataAsObject.Length) {
				dataAsObject = new object[typedData.Length];
			}
			for (int i = 0; i < typedData.Length; i++) {
				dataAsObject[i] = typedData[i];
			}
			return this.dataAsObject;
		}

		ParsedSelectItem IDataRowCompatibleCursor.GetExpression() {
			throw ExceptionHelper.InvalidOperation("An extension cursor has no expression");
		}

		ImmutableList<ParsedSelectItem> IDataRowCompatibleCursor.GetSubqueryParts() {
			throw ExceptionHelper.InvalidOperation("An extension cursor has no expression");
		}

		#endregion
	}
}

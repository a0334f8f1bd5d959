/*
 * Derives an output column from an input column by running a DataValueTransform over each block of
 * the input cursor. InitFromReader initializes the input cursor with this cursor's row cursor, so
 * both move over the same blocks. MoveNextBlock advances the input first, transforms its values
 * into data and copies its validity flags unchanged. Expression and subquery parts are taken from
 * the input cursor.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cursors {
	/// <summary>
	/// Represents a cursor that transform data using the supplied <see cref="DataValueTransform{TInput,TOutput}"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ObsoleteTransformColumnCursor<TInput, TOutput> : DataRowCompatibleCursor<TOutput> {
		private readonly IDataRowCompatibleCursor<TInput> inputCursor;
		private readonly DataValueTransform<TInput, TOutput> transform;
		private readonly DataType dataType;

		private readonly DataValue<TOutput> dataValue;

		private TOutput[] data;
		/// <summary>
		/// Allocated alongside data and handed to the transform on every block; this class never
		/// writes to it.
		/// </summary>
		private int[] rowIndexes;
		private bool[] valids;


		public ObsoleteTransformColumnCursor(CxxDataColumn inputColumn, DataValueTransform<TInput, TOutput> transform, DataType dataType) {
			this.transform = transform;
			this.inputCursor = (DataRowCompatibleCursor<TInput>)DataValueCursor.Create(inputColumn);
            this.dataType = dataType;
			// The cast requires the given data type to create a DataValue<TOutput>.
			this.dataValue = (DataValue<TOutput>)DataValue.Create(dataType);
			this.apiContext = ApiCompatibilityDataRowCursorContext.Create(inputColumn);
		}

		public override DataValue CurrentDataValue {
			get {
				if (IsCurrentValueValid) {
					dataValue.ValidValue = CurrentValue;
				} else {
					dataValue.SetNullValue();
				}
				return dataValue;
			}
		}

		public override TOutput CurrentValue {
			get { return data[this.RowCursor.IndexInBlock]; }
		}

		public override bool IsCurrentValueValid {
			get { return valids[this.RowCursor.IndexInBlock]; }
		}

		internal override DataType DataType {
			get {
				return dataType;
			}
		}


		#region Overrides of DataRowCompatibleCursor<TOutput>

		internal override TOutput[] GetCurrentBlock(out bool[] valid) {
			valid = valids;
			return data;
		}

		private readonly ApiCompatibilityDataRowCursorContext apiContext;
		protected override ApiCompatibilityDataRowCursorContext GetApiCompatibilityContext() {
			return apiContext;
		}

		protected override void InitFromReader(CxxReader reader, ulong cursorIndex, DataType returnType) {
			// The input shares this cursor's row cursor, reader and index, so its block sizes
			// match the output buffers.
			this.inputCursor.InitFromReader(this.RowCursor, reader, cursorIndex, returnType);
			ulong rowsInBlock = this.RowCursor.AvailableInBlock;
			this.data = new TOutput[rowsInBlock];
			this.valids = new bool[rowsInBlock];
			this.rowIndexes = new int[rowsInBlock];
		}

		protected override void MoveNextBlock() {
			// The input must advance before its block is read; otherwise the transform would see
			// the previous block.
			inputCursor.MoveNextBlock();
			ulong rowsInBlock = this.RowCursor.AvailableInBlock;
			if ((ulong)this.data.Length < rowsInBlock) {
				this.data = new TOutput[rowsInBlock];
				this.valids = new bool[rowsInBlock];
				this.rowIndexes = new int[rowsInBlock];
			}
			bool[] inputValids;
			TInput[] inputData = inputCursor.GetCurrentBlock(out inputValids);
			// data is passed by ref, so the transform may replace the array; with 300 rows it is
			// asked to transform the first 300 input values.
			transform((int)rowsInBlock, rowIndexes, inputData, ref data);
			// Validity comes straight from the input: a row that is invalid in the input stays
			// invalid whatever the transform writes.
			for (ulong i = 0; i < rowsInBlock; i++) {
				valids[i] = inputValids[i];
			}
		}

		protected override ParsedSelectItem GetExpression() {
			return inputCursor.GetExpression();
		}

		protected override ImmutableList<ParsedSelectItem> GetSubQueryParts() {
			return inputCursor.GetSubqueryParts();
		}

		#endregion
	}
}

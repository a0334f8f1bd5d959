/*
 * Presents an expression cursor as a data value cursor: value, validity and data value are
 * forwarded to the wrapped ExpressionCursor<T>, while the DataType is kept by the wrapper. Create
 * visits the data type to choose T, builds the wrapper and casts the given cursor to
 * ExpressionCursor<T>.
 */
namespace Elteno.Dxp.Data.Cursors
{
	/// <summary>
	/// Wraps an expression cursor as a data value cursor.
	/// </summary>
	internal sealed class ExpressionCursorAsDataValueCursor<T> : DataValueCursor<T>
	{
		private readonly DataType dataType;
		/// <summary>
		/// Null until SetWrappedCursor runs, so every forwarding member except DataType throws a
		/// NullReferenceException before that.
		/// </summary>
		private ExpressionCursor<T> wrappedCursor;

		public ExpressionCursorAsDataValueCursor(DataType dataType)
		{
			this.dataType = dataType;
		}

		public override DataValue CurrentDataValue
		{
			// Forwards the wrapped cursor's shared DataValue, which changes on every read.
			get { return wrappedCursor.CurrentDataValueDoNotUse; }
		}

		public override bool IsCurrentValueValid
		{
			get { return wrappedCursor.IsCurrentValueValid; }
		}

		public override T CurrentValue
		{
			get { return wrappedCursor.CurrentValue; }
		}

		internal override DataType DataType
		{
			get
			{
				return dataType;
			}
		}

		public static DataValueCursor Create(IDataRowCompatibleCursor cursor, DataType dataType)
		{
			return dataType.Accept(new Creator(cursor));
		}

		public void SetWrappedCursor(ExpressionCursor<T> cursor)
		{
			wrappedCursor = cursor;
		}

		private sealed class Creator : DataTypeVisitorAdapter<DataValueCursor>
		{
			private readonly IDataRowCompatibleCursor cursor;

			public Creator(IDataRowCompatibleCursor cursor)
			{
				this.cursor = cursor;
			}

			protected override DataValueCursor Visit<T>(DataType dataType)
			{
				var cursor = new ExpressionCursorAsDataValueCursor<T>(dataType);
				// The cast throws InvalidCastException unless the cursor is an ExpressionCursor
				// whose element type matches the visited data type.
				cursor.SetWrappedCursor((ExpressionCursor<T>)this.cursor);
				return cursor;
			}
		}
	}
}

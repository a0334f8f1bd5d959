/*
 * Forwards the validity flag, data value and current value to a cursor supplied later through
 * Init. The data type it reports is the one fixed at construction. Reading any forwarded member
 * before Init dereferences a null cursor.
 */
namespace Elteno.Dxp.Data.Cursors {
	internal sealed class LateInitializingPropagationCursor<T> : DataValueCursor<T>, ILateInitializingCursor {
		private readonly DataType dataType;
		private DataValueCursor<T> cursor;

		public LateInitializingPropagationCursor(DataType dataType) {
			this.dataType = dataType;
		}

		public void Init(DataValueCursor cursor) {
			// The cast throws InvalidCastException unless the given cursor is a DataValueCursor<T>
			// with the same T.
			this.cursor = (DataValueCursor<T>)cursor;
		}

		public override bool IsCurrentValueValid {
			get {
				return cursor.IsCurrentValueValid;
			}
		}

		public override DataValue CurrentDataValue {
			get {
				return cursor.CurrentDataValue;
			}
		}

		internal override DataType DataType {
			get {
				return dataType;
			}
		}

		public override T CurrentValue {
			get {
				return cursor.CurrentValue;
			}
        }
    }
}

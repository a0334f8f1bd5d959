/*
 * Creates a late-initializing propagation cursor whose element type is the T the visitor supplies
 * for the visited data type.
 */
namespace Elteno.Dxp.Data.Cursors {
	internal sealed class LateInitializingPropagationCursorCreator : DataTypeVisitorAdapter<DataValueCursor> {
		protected override DataValueCursor Visit<T>(DataType dataType) {
			return new LateInitializingPropagationCursor<T>(dataType);
		}
	}
}

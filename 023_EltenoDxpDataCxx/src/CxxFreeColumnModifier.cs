/*
 * Wraps a native free-column modifier bound to one table of a session. The constructor resolves
 * the table id to a native table handle and throws if the session has no such table.
 * CreateColumnBuilderAllValid gets a column builder for a data type, and AddColumn hands that
 * builder back to add the column and return its id. Dispose releases the native handle once and
 * sets the field to null, so the modifier must not be used after Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx {
	internal sealed class CxxFreeColumnModifier : IDisposable {
		private readonly CxxTableId table;
		private FreeColumnModifierHandle freeColumnModifierHandle;
		private bool disposed;

		internal CxxFreeColumnModifier(CxxSession session, CxxTableId table) {
			this.table = table;
			// A zero pointer in the returned handle means the session has no table with this id.
			TableHandle tableHandle = NativeMethods.Instance.ColumnManagerGetTableFromId(session.Handle, table.LowLevelRepresentation);
			if (tableHandle.Pointer == IntPtr.Zero)
				throw new InvalidOperationException("Trying to create free column modifier from non-existing table.");
			freeColumnModifierHandle = NativeMethods.Instance.CreateFreeColumnModifier(session.Handle, tableHandle);
		}

		public void Dispose() {
			if (!disposed) {
				freeColumnModifierHandle.Dispose();
				freeColumnModifierHandle = null;
				disposed = true;
			}
		}

		public ColumnBuilderHandle CreateColumnBuilderAllValid(CxxDataType dataType) {
			return NativeMethods.Instance.FreeColumnModifierCreateColumnBuilderAllValid(freeColumnModifierHandle, dataType);
		}

		public CxxColumnId AddColumn(ColumnBuilderHandle columnBuilderHandle) {
			var columnId = NativeMethods.Instance.FreeColumnModifierAddColumn(freeColumnModifierHandle, columnBuilderHandle);
			// The native call reports failure by returning CxxColumnId.None instead of throwing,
			// so the check turns that result into an exception.
			if (columnId == CxxColumnId.None)
				throw new InvalidOperationException("Row count mismatch.");
			return columnId;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "FreeColumnModifier [ table name = {0} ]", table.LowLevelRepresentation);
		}
	}
}

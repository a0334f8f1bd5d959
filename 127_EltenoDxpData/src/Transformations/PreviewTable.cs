/*
 * Pairs a cursor-builder context with the disposables that back it, exposing the context for
 * reading and releasing every collected resource in one call when the table is disposed.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;

namespace Elteno.Dxp.Data.Transformations {
	[DoNotUseOutsideAssembly]
	internal sealed class PreviewTable : IDisposable {
		private readonly DataRowCursorBuilderContext context;
		private readonly DisposableCollection disposableCollection;

		public PreviewTable(DataRowCursorBuilderContext context, DisposableCollection disposableCollection) {
			this.context = context;
			this.disposableCollection = disposableCollection;
		}

		public DataRowCursorBuilderContext Context {
			get {
				return context;
			}
		}

		/// <summary>
		/// Disposes the whole collection, so the context should not be used afterwards.
		/// </summary>
		public void Dispose() {
			disposableCollection.Dispose();
		}
	}
}

/*
 * Puts DocumentView.WorkerThreadExecutionInfo back to the value given at construction when
 * disposed. A using block around a temporary view switch therefore restores the previous value
 * even when an exception is thrown.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
	[DoNotUseOutsideAssembly]
	internal sealed class WorkerThreadDocumentViewUseHandle : IDisposable {
		private readonly DocumentViewExecutionInfo executionInfoToRestore;

		[DoNotUseOutsideAssembly]
		internal WorkerThreadDocumentViewUseHandle(DocumentViewExecutionInfo executionInfoToRestore) {
            this.executionInfoToRestore = executionInfoToRestore;
		}

		public void Dispose() {
			DocumentView.WorkerThreadExecutionInfo = executionInfoToRestore;
		}
	}
}

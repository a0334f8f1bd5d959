using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
	/// <summary>
	/// Information about the DocumentView that an IExecutionInfo applies to.
	/// </summary>
	internal abstract class DocumentViewExecutionInfo
	{
		/// <summary>
		/// Fixed for the lifetime of this object, so every view access through it is judged against
		/// the same state.
		/// </summary>
		private readonly DocumentViewExecutionState executionState;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentViewExecutionInfo"/> class.
		/// </summary>
		/// <param name="executionState">Initial execution state.</param>
		protected DocumentViewExecutionInfo(DocumentViewExecutionState executionState)
		{
			this.executionState = executionState;
		}

		/// <summary>
		/// Gets the DocumentView this execution info object is currently executing for.
		/// </summary>
		public DocumentView DocumentView
		{
			get
			{
				// Every state other than Normal throws here, unlike GetDocumentView, which only
				// reports while a runtime property is being evaluated.
				switch (this.executionState)
				{
					case DocumentViewExecutionState.ExecutingInternalEventHandlerWithoutView:
						throw new InvalidOperationException("Attempt to get the current DocumentView when executing an internal event handler without view.");

					case DocumentViewExecutionState.ExecutingInvariantKeeper:
						throw new InvalidOperationException("Attempt to get the current DocumentView when executing an invariant keeper.");

					case DocumentViewExecutionState.EvaluatingRuntimeProperty:
						throw new InvalidOperationException("Attempt to get the current DocumentView when evaluating a runtime property.");
					case DocumentViewExecutionState.Normal:
						return this.DocumentViewUnsafe;
				}
				
				// Any state value not listed above falls through to the unchecked view rather than
				// throwing.
				return this.DocumentViewUnsafe;
			}
		}

		/// <summary>
		/// Gets the current DocumentView for this execution info. Reports an error if in a disallowed state.
		/// </summary>
		/// <param name="documentViewManager">The running DocumentViewManager.</param>
		/// <returns>The getter of a document view property of the IExecutionInfo.</returns>
		public DocumentView GetDocumentView(DocumentViewManager documentViewManager)
		{
			// Event handlers without a view and invariant keepers throw, but runtime property
			// evaluation only reports an issue through the manager and still returns the view.
			switch (this.executionState)
			{
				case DocumentViewExecutionState.ExecutingInternalEventHandlerWithoutView:
					throw new InvalidOperationException("Attempt to get or set view property when executing an internal event handler without view.");

				case DocumentViewExecutionState.ExecutingInvariantKeeper:
					throw new InvalidOperationException("Attempt to get or set view property when executing an invariant keeper.");

				case DocumentViewExecutionState.EvaluatingRuntimeProperty:
					// The manager must be non-null on this path; in the other states it is never
					// used.
					documentViewManager.ReportIssue("Attempt to get or set view property when evaluating a runtime property.");
					break;
				case DocumentViewExecutionState.Normal:
					break;
			}

			return this.DocumentViewUnsafe;
		}

		/// <summary>
		/// Gets the DocumentView without testing execution state.
		/// </summary>
		public abstract DocumentView DocumentViewUnsafe { get; } 
	}
}

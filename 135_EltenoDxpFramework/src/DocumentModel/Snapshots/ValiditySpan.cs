/*
 * Records the range of document generations, first to last, in which a value is valid. An open
 * span has a last generation of int.MaxValue, and closing it sets the last generation to the
 * current generation minus one. The static factories return a TTValiditySpan when the current
 * session's command history has a transient transaction context, and a plain span otherwise.
 * ISharedComponent converts a span to a SharedValiditySpan for sharing and back again. While a
 * runtime property is being evaluated, LimitGenerationsUsedByRuntimeProperty reports the span to
 * the thread's transaction info.
 */
namespace Elteno.Dxp.Framework.DocumentModel.Snapshots
{
	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.DocumentModel.State;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[DoNotUseOutsideAssembly]
	internal class ValiditySpan : ISharedComponent, ILimitationSource
	{
		private readonly int firstGeneration;
		private int lastGeneration;

		/// <summary>
		/// SharedValiditySpan.FromSharedCore uses this to copy a shared span back into a plain one.
		/// </summary>
		public ValiditySpan(SharedValiditySpan sharedValiditySpan) : this((ValiditySpan)sharedValiditySpan)
		{
		}

		protected ValiditySpan(ValiditySpan validitySpan)
		{
			this.firstGeneration = validitySpan.firstGeneration;
			this.lastGeneration = validitySpan.lastGeneration;
		}

		/// <summary>
		/// Opens a span starting at the given generation.
		/// </summary>
		protected ValiditySpan(int currentGenerationNumber)
		{
			this.firstGeneration = currentGenerationNumber;
			this.lastGeneration = int.MaxValue;
		}

		public ValiditySpan()
		{
			// Requires a command history on the current session's overrides.
			int firstGeneration = SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber;
			this.firstGeneration = firstGeneration;
			this.lastGeneration = int.MaxValue;
		}

		public ValiditySpan(int firstGeneration, int lastGeneration)
		{
			this.firstGeneration = firstGeneration;
			this.lastGeneration = lastGeneration;
		}

		/// <summary>
		/// Inside a transient transaction, a span created at a shallower nesting level is not
		/// closed. It is handed to the context to restore, and a new span starts at the current
		/// generation. Otherwise the span is closed and its Close result is passed to the new
		/// TTValiditySpan. Outside transactions, at generation 12 a span of 4..Max becomes 4..11
		/// and a new span 12..Max is returned.
		/// </summary>
		public static ValiditySpan CloseAndCreateValiditySpan(IValiditySpanRestoreTarget restoreTarget, ValiditySpan validitySpan)
		{
			CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
			int currentGenerationNumber = commandHistory.CurrentGenerationNumber;
			TransientTransactionContext transientTransactionContext = commandHistory.TransientTransactionContext;

			if (transientTransactionContext != null)
			{
				if (validitySpan.TransientTransactionNesting < transientTransactionContext.NestingLevel)
				{
					transientTransactionContext.AddValiditySpanToRestore(restoreTarget, validitySpan);
					return new TTValiditySpan(currentGenerationNumber, transientTransactionContext.ThreadSafeTransientTransactionContext, currentGenerationNumber);
				}
				return new TTValiditySpan(validitySpan.Close(currentGenerationNumber), transientTransactionContext.ThreadSafeTransientTransactionContext, currentGenerationNumber);
			}
			validitySpan.Close(currentGenerationNumber);
			return new ValiditySpan(commandHistory.CurrentGenerationNumber);
		}

		public static ValiditySpan CreateForAttach()
		{
			CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
			int currentGenerationNumber = commandHistory.CurrentGenerationNumber;
			TransientTransactionContext transientTransactionContext = commandHistory.TransientTransactionContext;

			if (transientTransactionContext != null)
			{
				// Passes -1 where CloseAndCreateValiditySpan passes a Close result, which is the
				// same value a plain span's Close returns.
				return new TTValiditySpan(-1, transientTransactionContext.ThreadSafeTransientTransactionContext, currentGenerationNumber);
			}
			return new ValiditySpan(currentGenerationNumber);
		}

		/// <summary>
		/// Virtual so that SharedValiditySpan can return the session-local value. The base version
		/// locks to read consistently with Close.
		/// </summary>
		protected virtual int ThreadSafeLastGeneration
		{
			get
			{
				lock (this)
				{
					return this.lastGeneration;
				}
			}
		}

		/// <summary>
		/// Unlocked read of the stored field, used by SharedValiditySpan as its fallback.
		/// </summary>
		protected int LastGeneration
		{
			get
			{
				return this.lastGeneration;
			}
		}

		public int FirstGeneration
		{
			get
			{
				return this.firstGeneration;
			}
		}
		/// <summary>
		/// Clone always yields a plain ValiditySpan with the same two generations.
		/// </summary>
		public virtual ValiditySpan Clone()
		{
			return new ValiditySpan(firstGeneration, this.lastGeneration);
		}

		public bool TryGetFirstGenerationOfNestedValiditySpanHole(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, out int holeFirstGeneration)
		{
			// Looks this span up in the context's hole map, and reports false when it has no
			// entry.
			return threadSafeTransientTransactionContext.UndoablePropertyTransientTransactionHoleMapping.TryGetValue(this, out holeFirstGeneration);
		}

		int ILimitationSource.FirstGenerationOfParentHole
		{
			get
			{
				return this.FirstGenerationOfParentHoleCore;
			}
		}

		/// <summary>
		/// Base spans report -1 here, and Close returns this value.
		/// </summary>
		protected virtual int FirstGenerationOfParentHoleCore
		{
			get
			{
				return -1;
			}
		}

		public void Close()
		{
			int currentGenerationNumber = SessionOverrides.CurrentOverrides.CommandHistory.CurrentGenerationNumber;
			this.Close(currentGenerationNumber);
		}

		/// <summary>
		/// Throws if the span is already closed. Closing at generation 10 sets the last generation
		/// to 9.
		/// </summary>
		public virtual int Close(int currentGenerationNumber)
		{
			lock (this)
			{
				if (this.lastGeneration != int.MaxValue)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to close validity span twice.");
				}
				this.lastGeneration = currentGenerationNumber - 1;
			}
			return this.FirstGenerationOfParentHoleCore;
		}

		internal virtual ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
		{
			get
			{
				return null;
			}
		}

		public void LimitGenerationsUsedByRuntimeProperty()
		{
			ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext = this.ThreadSafeTransientTransactionContext;

			ThreadTransactionInfo threadTransactionInfo = ThreadTransactionInfo.CurrentThreadTransactionInfo;
			// Does nothing unless the current thread is evaluating a runtime property.
			if (threadTransactionInfo != null && threadTransactionInfo.IsEvaluatingRuntimeProperty)
			{
				int lastGeneration = this.ThreadSafeLastGeneration;
				bool closed = lastGeneration == int.MaxValue;
				threadTransactionInfo.LimitGenerationsUsedByRuntimeProperty(this, threadSafeTransientTransactionContext, this.firstGeneration, lastGeneration, this.firstGeneration, false, closed);
			}
		}

		public int TransientTransactionNesting
		{
			get
			{
				// Plain spans return a null context here.
				return ThreadSafeTransientTransactionContext.GetNestingLevel(this.ThreadSafeTransientTransactionContext);
			}
		}

		#region ISharedComponent implementation
		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			// Sharing always wraps the span in a new SharedValiditySpan.
			return new SharedValiditySpan(this);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return this.FromSharedCore(sharedComponentFactory);
		}

		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Only SharedValiditySpan overrides this, so unsharing a plain span throws.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", this.GetType());
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
		}
		#endregion
	}
}

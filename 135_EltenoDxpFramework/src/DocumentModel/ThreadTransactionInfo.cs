/*
 * Tracks, per thread, which read transaction is open and what that thread is evaluating inside it.
 * A thread-static field holds the current ThreadTransactionInfo, and null means no open
 * transaction. OpenLive and Close pair up for a live transaction, while OpenSnapshot returns the
 * outer info that must be passed to CloseNested to restore it. InvokeAndTransferCurrentInfo moves
 * the calling thread's info into the invoked delegate and puts it back afterwards. Instance
 * members scope a limitation target and count facade property nesting, and
 * IsEvaluatingRuntimeOrFacadeProperty combines both with a per-transaction switch.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal abstract class ThreadTransactionInfo
	{
		/// <summary>
		/// ThreadStatic gives each thread its own slot, so an info set on one thread is invisible
		/// to other threads unless it is transferred.
		/// </summary>
		[ThreadStatic]
		private static ThreadTransactionInfo transactionInfo;

		private ILimitationTarget currentLimitationTarget;
		private int facadePropertyEvaluationNestingCount;
        private bool areFailEarlyChecksForRuntimeAndFacadePropertiesEnabled;
        private readonly ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext;

		internal abstract int Generation { get; }
		internal abstract bool OperatesOnLive { get; }

		internal static ThreadTransactionInfo CurrentThreadTransactionInfo
		{
			get { return transactionInfo; }
			set { transactionInfo = value; }
		}

		internal static int MisleadingCurrentGeneration
		{
			get
			{
				var i = transactionInfo;
				if (i != null)
					return i.Generation;

                // Without a transaction the caller must be on the application thread, and
                // int.MaxValue is returned in place of a generation.
                ApplicationThread.ApplicationThreadOfCurrentThread.ValidateOnApplicationThread();

				return int.MaxValue;
			}
		}

		/// <summary>
		/// Uses the same slot as CurrentThreadTransactionInfo; unlike CurrentInfo, it neither
		/// throws nor validates.
		/// </summary>
		internal static ThreadTransactionInfo CurrentInfoUnsafe
		{
			get { return transactionInfo; }
			set { transactionInfo = value; }
		}

		internal static ThreadTransactionInfo CurrentInfo
		{
			get
			{
				var i = transactionInfo;
				if (i == null)
					throw new InvalidOperationException(Localization.Format("The current thread does not have an open read transaction."));

				return i;
			}
		}

		internal static ThreadTransactionInfo GetCurrentInfoIfTransactionIsOpen()
		{
			return transactionInfo;
		}

		internal static bool HasOpenTransaction
		{
			get { return transactionInfo != null; }
		}

        internal static void OpenLive(SnapshotDocumentManager snapshotDocumentManager)
		{
			if (HasOpenTransaction)
			{
				throw new InvalidOperationException(Localization.Format("The current thread already has an open read transaction."));
			}

            // The thread-safe context is null when the command history has no transient context.
            var transientTransactionContext = SessionOverrides.CurrentOverrides.CommandHistory.TransientTransactionContext;
            var threadSafeTransientTransactionContext = transientTransactionContext?.ThreadSafeTransientTransactionContext;
            transactionInfo = new LiveThreadTransactionInfo(snapshotDocumentManager, threadSafeTransientTransactionContext);
		}

		internal static void Close()
		{
			ValidateTransactionIsOpen();
			transactionInfo = null;
		}

        internal static ThreadTransactionInfo OpenSnapshot(int generation, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, SnapshotDocumentViewManager snapshotDocumentViewManager)
        {
            // There is no open-transaction check: a snapshot nests over a live or another snapshot
            // transaction, and the returned outer info, possibly null, must be passed to
            // CloseNested.
            var outer = transactionInfo;
            transactionInfo = new SnapshotReadThreadTransactionInfo(generation, threadSafeTransientTransactionContext, snapshotDocumentViewManager);
            return outer;
        }

		internal static void CloseNested(ThreadTransactionInfo outerTransactionInfo)
		{
			ValidateTransactionIsOpen();
			// Restores the outer info instead of clearing it, so closing a nested snapshot keeps
			// the enclosing transaction open.
			transactionInfo = outerTransactionInfo;
		}

		internal static void ValidateTransactionIsOpen()
		{
			if (!HasOpenTransaction)
			{
				throw new InvalidOperationException(Localization.Format("The current thread does not have an open read transaction."));
			}
		}

		internal static void InvokeAndTransferCurrentInfo(ApplicationThread invoker, ApplicationInvocation method)
		{
			ThreadTransactionInfo info = transactionInfo;
			if (info != null)
			{
				// The info is cleared on the calling thread while the invocation is pending, and
				// the finally block restores it even if the invocation throws.
				transactionInfo = null;
				try
				{
                    invoker.InvokeOnUIThreadAndTransferTransactionStartPermission(new ApplicationInvocation(delegate()
					{
						// A thread that already holds this same info keeps it afterwards; only an
						// info installed here is cleared again. A different open info is an error
						// rather than being overwritten.
						bool isNew = transactionInfo == null;
						if (transactionInfo != null && transactionInfo != info)
						{
							throw new InvalidOperationException(Localization.Format("The thread already has an open transaction."));
						}

						transactionInfo = info;
						try
						{
							invoker.Invoke(method);
						}
						finally
						{
							if (isNew)
								transactionInfo = null;
						}
					}));
				}
				finally
				{
					transactionInfo = info;
				}
			}
			else
			{
				// With no open transaction there is nothing to move, so the method is invoked
				// directly.
				invoker.Invoke(method);
			}
		}

        internal ThreadTransactionInfo(ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext)
		{
			// Fail-early checks start enabled for every new transaction.
			this.facadePropertyEvaluationNestingCount = 0;
            this.areFailEarlyChecksForRuntimeAndFacadePropertiesEnabled = true;

            this.threadSafeTransientTransactionContext = threadSafeTransientTransactionContext;
        }

        public ThreadSafeTransientTransactionContext ThreadSafeTransientTransactionContext
        {
            get { return threadSafeTransientTransactionContext; }
        }
        
        internal bool AreFailEarlyChecksForRuntimeAndFacadePropertiesEnabled
        {
            get { return this.areFailEarlyChecksForRuntimeAndFacadePropertiesEnabled; }
            set { this.areFailEarlyChecksForRuntimeAndFacadePropertiesEnabled = value; }
        }

        public ILimitationTarget CurrentLimitationTarget
        {
            get { return currentLimitationTarget; }
        }

        internal void EvaluateWithLimitationTarget(ILimitationTarget limitationTarget, Executor executor)
        {
            // The previous target is saved and restored in the finally block, so nested
            // evaluations restore the enclosing target even when the executor throws.
            var originalLimitationTarget = this.currentLimitationTarget;
            try
            {
                this.currentLimitationTarget = limitationTarget;
                executor();
            }
            finally
            {
                this.currentLimitationTarget = originalLimitationTarget;
            }
        }

        internal void LimitGenerationsUsedByRuntimeProperty(ILimitationSource limitationSource, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming)
        {
            // Outside any evaluation there is no target to narrow, so the call does nothing.
            if (this.currentLimitationTarget == null)
                return;

            this.currentLimitationTarget.LimitValiditySpanDueToEvaluation(limitationSource, threadSafeTransientTransactionContext, firstGeneration, lastGeneration, firstGenerationIgnoringStreaming, isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, true);
        }

        internal void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming)
        {
            if (this.currentLimitationTarget == null)
                return;

            this.currentLimitationTarget.PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread(firstGeneration, lastGeneration, firstGenerationIgnoringStreaming,
                 isLastGenerationLimitedByStreaming, isValidInLiveIgnoringStreaming, true);
        }

        internal bool IsEvaluatingRuntimeProperty
        {
            // Any limitation target counts, not only an EvaluatingRuntimeProperty;
            // CurrentRuntimePropertyValue is null for other kinds of target.
            get { return currentLimitationTarget != null; }
        }

        internal EvaluatingRuntimeProperty CurrentRuntimePropertyValue
        {
            get 
            {
                return currentLimitationTarget as EvaluatingRuntimeProperty;
            }
        }

        internal void IncrementFacadePropertyEvaluationNesting()
        {
            // Callers must pair each increment with a decrement; the count has no bounds check.
            this.facadePropertyEvaluationNestingCount++;
        }

        internal void DecrementFacadePropertyEvaluationNesting()
        {
            this.facadePropertyEvaluationNestingCount--;
        }

        internal static bool IsEvaluatingRuntimeOrFacadeProperty
        {
            get
            {
                var sharedSessionContext = transactionInfo;
                if (sharedSessionContext == null)
                {
                    return false;
                }

                // With checks disabled this reports false even in the middle of an evaluation. For
                // example, a nesting count of 2 gives true with checks on and false with checks
                // off.
                if (sharedSessionContext.AreFailEarlyChecksForRuntimeAndFacadePropertiesEnabled)
                {
                    if (sharedSessionContext.facadePropertyEvaluationNestingCount > 0 ||
                        sharedSessionContext.IsEvaluatingRuntimeProperty)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}

/*
 * Records the range of generations over which a read stays valid. The range narrows as evaluated
 * properties and live modifications report limits. A callback is notified the first time the range
 * becomes bounded or a property is found invalid in live. The range starts at [0, int.MaxValue],
 * where int.MaxValue means not yet bounded; firstGeneration only rises and lastGeneration only
 * falls. All state is guarded by locking this instance, and the callback runs outside the lock
 * while isInvokingPropertyReadCallBack makes other callers wait on the monitor.
 * OnSnapshotReadCompleted freezes the result, after which later updates return without effect.
 */
using System;
using System.Threading;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.ThreadContext;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Reflection;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal class GenerationSpan : ILimitationTarget
	{
		private int firstGeneration;
		private int lastGeneration;
		/// <summary>
		/// Starts true and can only turn false; its value goes into the final
		/// SnapshotReadValiditySpan.
		/// </summary>
		private Boolean allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread;
		private readonly Action<bool> invalidPropertyReadCallback;

		private bool isInvokingPropertyReadCallBack;
		private bool snapshotReadHasCompleted;
		private Exception callBackException;

		private readonly ThreadSafeTransientTransactionContext readTransactionThreadSafeTransientTransactionContext;
		private readonly int readTransactionGeneration;
		
		public GenerationSpan(Action<bool> invalidPropertyReadCallback, ThreadSafeTransientTransactionContext readTransactionThreadSafeTransientTransactionContext, int readTransactionGeneration)
		{
			this.firstGeneration = 0;
			this.lastGeneration = int.MaxValue;
			this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = true;
			// The callback is kept only when no read transaction context is given. Otherwise it is
			// null, and no callback is ever invoked.
			this.invalidPropertyReadCallback = readTransactionThreadSafeTransientTransactionContext == null ? invalidPropertyReadCallback : null;

			this.isInvokingPropertyReadCallBack = false;
			this.snapshotReadHasCompleted = false;
			this.callBackException = null;

			this.readTransactionThreadSafeTransientTransactionContext = readTransactionThreadSafeTransientTransactionContext;
			this.readTransactionGeneration = readTransactionGeneration;
		}

		public void PropagateValiditySpanClosedDueToModificationInLive( int currentGeneration, bool isStreaming )
		{
			Action<bool> callBack = null;
			lock( this )
			{
				// The flag is set inside the lock, but the callback is called after the lock is
				// released. Waiting here stops a second callback from starting while one is still
				// running.
				while( this.isInvokingPropertyReadCallBack )
				{
					Monitor.Wait( this );
				}
				if( this.snapshotReadHasCompleted )
				{
					return;
				}

				// Only the first bounding sets lastGeneration and fires the callback; a span that
				// is already bounded keeps its existing value.
				if( this.lastGeneration == int.MaxValue )
				{
					this.lastGeneration = currentGeneration;
					if( this.invalidPropertyReadCallback != null )
					{
						this.isInvokingPropertyReadCallBack = true;
						callBack = this.invalidPropertyReadCallback;
					}
				}
				
				// If both branches apply, the callback is still called only once, with isStreaming
				// as its argument.
				if( !isStreaming && this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread )
				{
					this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = false;
					if( this.invalidPropertyReadCallback != null )
					{
						this.isInvokingPropertyReadCallBack = true;
						callBack = this.invalidPropertyReadCallback;
					}
				}
			}
			if( callBack != null )
			{
				InvokeCallBack( callBack, isStreaming, false );
			}
		}

		public void PropagateInvalidationFromEvaluatingRuntimePropertyToWaitingThread( int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming, bool isOwningThread )
		{
			this.UpdateValiditySpanAndInvokeCallback( firstGeneration, lastGeneration, isValidInLiveIgnoringStreaming, isOwningThread );
		}

		public void LimitValiditySpanDueToEvaluation( ILimitationSource limitationSource, ThreadSafeTransientTransactionContext threadSafeTransientTransactionContext, int firstGeneration, int lastGeneration, int firstGenerationIgnoringStreaming, bool isLastGenerationLimitedByStreaming, bool isValidInLiveIgnoringStreaming, bool isOwningThread )
		{
			// Walks from the read transaction's context outward through
			// OuterThreadSafeTransientTransactionContext. Example: with readTransactionGeneration
			// 5, a hole starting at 8 caps lastGeneration at 7, while a hole starting at 5 or
			// earlier is ignored.
			for( ThreadSafeTransientTransactionContext ttc = this.readTransactionThreadSafeTransientTransactionContext; ttc != null; ttc = ttc.OuterThreadSafeTransientTransactionContext )
			{
				int generation;
				if( limitationSource.TryGetFirstGenerationOfNestedValiditySpanHole( ttc, out generation ) && this.readTransactionGeneration < generation )
				{
					// This compares against the lastGeneration parameter, so every matching context
					// in the loop can only tighten it.
					lastGeneration = Math.Min( lastGeneration, generation - 1 );
				}
			}
			this.UpdateValiditySpanAndInvokeCallback( firstGeneration, lastGeneration, isValidInLiveIgnoringStreaming, isOwningThread );
		}

		private void UpdateValiditySpanAndInvokeCallback( int firstGeneration, int lastGeneration, Boolean isValidInLiveIgnoringStreaming, bool isOwningThread )
		{
			Action<bool> callBack = null;
			// Stays true unless this call is the one that clears the validity flag. So a callback
			// fired only because the span became bounded receives true.
			bool isValidInLiveIgnoringStreamingToUse = true;
			lock( this )
			{
				while( this.isInvokingPropertyReadCallBack )
				{
					Monitor.Wait( this );
				}
				if( this.snapshotReadHasCompleted )
				{
					return;
				}

				if( this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread && !isValidInLiveIgnoringStreaming )
				{
					this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = false;
					isValidInLiveIgnoringStreamingToUse = false;
					if( this.invalidPropertyReadCallback != null )
					{
						this.isInvokingPropertyReadCallBack = true;
						callBack = this.invalidPropertyReadCallback;
					}
				}
				// Example: a span of [0, MaxValue] updated with (3, 10) becomes [3, 10] and fires
				// the callback, because it was unbounded. A later update with (2, 12) changes
				// nothing.
				if( firstGeneration > this.firstGeneration )
				{
					this.firstGeneration = firstGeneration;
				}
				if( lastGeneration < this.lastGeneration )
				{
					// wasClosed is true when lastGeneration was still int.MaxValue, that is,
					// unbounded before this call.
					bool wasClosed = this.lastGeneration == int.MaxValue;
					this.lastGeneration = lastGeneration;
					if( wasClosed && this.invalidPropertyReadCallback != null )
					{
						this.isInvokingPropertyReadCallBack = true;
						callBack = this.invalidPropertyReadCallback;
					}
				}
			}
			if( callBack != null )
			{
				InvokeCallBack( callBack, isValidInLiveIgnoringStreamingToUse, isOwningThread );
			}
		}

		public SnapshotReadValiditySpan OnSnapshotReadCompleted()
		{
			lock( this )
			{
				while( this.isInvokingPropertyReadCallBack )
				{
					Monitor.Wait( this );
				}
				this.snapshotReadHasCompleted = true;

				// Only the first stored callback exception is kept, and it becomes the inner
				// exception. snapshotReadHasCompleted is already set, so later updates are ignored
				// even after this throw.
				if( this.callBackException != null )
				{
					throw new TargetInvocationException( this.callBackException );
				}

				return new SnapshotReadValiditySpan( this.firstGeneration, this.lastGeneration, this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread );
			}
		}
		
		private void InvokeCallBack( Action<bool> callBack, bool isStreaming, bool isOwningThread )
		{
			Exception ex = null;
			try
			{
				callBack( isStreaming );
			}
			catch( Exception e2 )
			{
				// On the owning thread the exception goes to the caller and is not stored, because
				// ex is still null when finally runs. On other threads it is stored for
				// OnSnapshotReadCompleted.
				if( isOwningThread )
				{
					throw;
				}
				ex = e2;
			}
			finally
			{
				// Even when the callback threw, this clears the gate and wakes every waiting
				// thread.
				lock( this )
				{
					this.isInvokingPropertyReadCallBack = false;
					if( this.callBackException == null )
					{
						this.callBackException = ex;
					}
					Monitor.PulseAll( this );
				}
			}
		}
	}
}

/*
 * Computes a value from a document node on worker threads and hands each result to a consumer, but
 * only while the owner control is visible. The constructor creates a job sink whose model-changed
 * handler is EnqueueJobIfVisibleAndNotBusyAlready, hooks parent-changed and visibility events on
 * the owner and its ancestors, and starts the first job. Results come back through HandleResult,
 * which moves to the application thread, keeps exactly one current result container and requeues
 * the job while no valid result exists. Busy is set before each enqueue and cleared when a result
 * arrives or work stops.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Threading
{
	internal sealed class AsynchronousGreedyComputer<TNode, TOutput> : AsynchronousGreedyComputer where TNode : DocumentNode
	{
		private readonly Action<TOutput> consumer;
		private readonly object owner;

		private readonly Disposables disposables = new Disposables();
		private bool disposed;
		private ResultContainer<TOutput> currentResultContainer;
		private ImmutableList<object> ownerParentControls = new ImmutableList<object>(new object[0]);
		private bool? lastVisibleState;
		private Func<TNode> liveNodeInstanceRetriever;
		private IJobSink<TOutput> jobSink;

		/// <summary>
		/// Uses a no-op busy updater, so callers of this overload get no busy notifications.
		/// </summary>
		public AsynchronousGreedyComputer(ISystem systemWindowsForms, object owner, TNode liveNode, Trigger trigger, Func<TNode, TOutput> computer, Action<TOutput> consumer, bool plotDataCompeting) : this(systemWindowsForms, owner, () => liveNode, trigger, computer, consumer, _ => { }, plotDataCompeting)
		{
		}

		/// <summary>
		/// This overload always uses the competing data sink.
		/// </summary>
		public AsynchronousGreedyComputer(ISystem systemWindowsForms, object owner, TNode liveNode, Trigger trigger, Func<TNode, TOutput> computer, Action<TOutput> consumer, Action<bool> busyUpdater) : this(systemWindowsForms, owner, () => liveNode, trigger, computer, consumer, busyUpdater, true)
		{
		}

		public AsynchronousGreedyComputer(ISystem systemWindowsForms, object owner, TNode liveNode, Trigger trigger, Func<TNode, TOutput> computer, Action<TOutput> consumer, Action<bool> busyUpdater, bool plotDataCompeting) : this(systemWindowsForms, owner, () => liveNode, trigger, computer, consumer, busyUpdater, plotDataCompeting)
		{
		}

		/// <summary>
		/// Uses a no-op busy updater and the less prioritized sink. The retriever is called again
		/// on every result, so it may return a different node over time.
		/// </summary>
		public AsynchronousGreedyComputer(ISystem systemWindowsForms, object owner, Func<TNode> liveNodeInstanceRetriever, Trigger trigger, Func<TNode, TOutput> computer, Action<TOutput> consumer) : this(systemWindowsForms, owner, liveNodeInstanceRetriever, trigger, computer, consumer, _ => { }, false)
		{
		}

		private AsynchronousGreedyComputer(ISystem systemWindowsForms, object owner, Func<TNode> liveNodeInstanceRetriever, Trigger trigger, Func<TNode, TOutput> computer, Action<TOutput> consumer, Action<bool> busyUpdater, bool plotDataCompeting) : base(busyUpdater, systemWindowsForms)
		{
			Robustness.ValidateArgumentNotNull("systemWindowsForms", systemWindowsForms);
			// Must be constructed on the application thread, because the event hooks and the first
			// enqueue happen here.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			this.owner = owner;
			this.liveNodeInstanceRetriever = liveNodeInstanceRetriever;
			this.consumer = consumer;
			if (plotDataCompeting)
			{
				jobSink = JobSinkFactory.CreateDataSink(liveNodeInstanceRetriever(), trigger, computer, EnqueueJobIfVisibleAndNotBusyAlready);
			}
			else
			{
				jobSink = JobSinkFactory.CreateLessPrioritizedDataSink(liveNodeInstanceRetriever(), trigger, computer, EnqueueJobIfVisibleAndNotBusyAlready);
			}
			SystemWindowsForms.AttachParentChangedHandler(owner, OnOwnerParentChangedHandler);
			AttachHandlersToParents();
			EnqueueJobIfVisibleAndNotBusyAlready();
		}

		/// <summary>
		/// HasResult needs a container that holds a result, while HasValidResult only needs one
		/// that is not canceled.
		/// </summary>
		public bool HasResult => currentResultContainer != null && currentResultContainer.HasResult;

		public override bool HasValidResult => currentResultContainer != null && !currentResultContainer.IsCanceled;

		public TOutput ValidResult
		{
			get
			{
				// Callers must check HasValidResult first, or this validation fails.
				Robustness.Validate(HasValidResult, "HasValidResult is false. Check HasValidResult before calling");
				return currentResultContainer.Result;
			}
		}

		public void ReadNode(Action<TNode> action)
		{
			if (!HasResult)
			{
				return;
			}
			// Does nothing without a result, so the action may never run.
			currentResultContainer.ReadNode(node => action((TNode)node));
		}

		public override void Dispose()
		{
			// Set first so callbacks that are already queued see it and drop their containers.
			disposed = true;
			var jobSink = this.jobSink;
			if (jobSink != null)
			{
				jobSink.Dispose();
				this.jobSink = null;
			}
			liveNodeInstanceRetriever = null;
			if (currentResultContainer != null)
			{
				currentResultContainer.Dispose();
				currentResultContainer = null;
			}
		}

		/// <summary>
		/// When the owner is moved, the old ancestor chain is unhooked and the new one hooked, so
		/// visibility changes anywhere above the owner still arrive.
		/// </summary>
		private void OnOwnerParentChangedHandler(object sender, EventArgs e)
		{
			DetachHandlersFromParents();
			AttachHandlersToParents();
		}

		private void DetachHandlersFromParents()
		{
			foreach (object parent in ownerParentControls)
			{
				SystemWindowsForms.DetachParentChangedHandler(parent, OnOwnerParentChangedHandler);
				SystemWindowsForms.DetachVisibleChanged(parent, HandleAncestorVisibleChanged);
			}
		}

		private void AttachHandlersToParents()
		{
			// The set of ancestors can be changed, so we save the set, to ensure that 
			// the exact same collection of ancestors get detached the next time.
			ownerParentControls = new ImmutableList<object>(SystemWindowsForms.EnumerateThisAndParents(owner));
			foreach (object parent in ownerParentControls)
			{
				SystemWindowsForms.AttachParentChangedHandler(parent, OnOwnerParentChangedHandler);
				// Need to attach visible change handlers, since the browser is not automatically showing/hiding when one of its ancestors is shown/hidden.
				SystemWindowsForms.AttachVisibleChanged(parent, HandleAncestorVisibleChanged);
			}
		}

		/// <summary>
		/// With a valid result the cached value is handed to the consumer again instead of
		/// computing. While Busy, nothing is queued, so at most one job is pending.
		/// </summary>
		private void EnqueueJobIfVisibleAndNotBusyAlready()
		{
			if (!SystemWindowsForms.IsVisible(owner))
			{
				return;
			}
			if (Busy)
			{
				return;
			}
			if (HasValidResult)
			{
				consumer(currentResultContainer.Result);
			}
			else
			{
				SetBusyAndEnqueueJob();
			}
		}

		private void EnqueueJob()
		{
			// The job sink is null after Dispose.
			if (jobSink != null)
			{
				jobSink.Enqueue(HandleResult);
			}
		}

		private void HandleAncestorVisibleChanged(object sender, EventArgs eventArgs)
		{
			if (disposed)
			{
				return;
			}
			bool changed = false;

			var currentVisible = SystemWindowsForms.IsVisible(owner);
			// The first event always counts as a change. Example: null then visible starts a job,
			// visible then visible does nothing, visible then hidden stops work.
			if (lastVisibleState != null)
			{
				changed = lastVisibleState != currentVisible;
				if (changed)
				{
					lastVisibleState = currentVisible;
				}
			}
			else
			{
				lastVisibleState = currentVisible;
				changed = true;
			}

			if (changed)
			{
				if (!currentVisible)
				{
					// if no valid result, cancel all jobs
					if (!HasValidResult)
					{
						// Jobs are only canceled when nothing valid is held, so a valid result
						// survives hiding.
						jobSink?.CancelAll();
					}
					Busy = false;
				}
				else
				{
					EnqueueJobIfVisibleAndNotBusyAlready();
				}
			}
		}

		private void HandleResult(ResultContainer<TOutput> container)
		{
			// Runs the handling on the application thread, where Busy, the consumer and the owner
			// are touched.
			container.InvokeAsynchronouslyOnApplicationThread(disposables, delegate
			{
				if (disposed)
				{
					Busy = false;
					container.Dispose();
					return;
				}
				if (SystemWindowsForms.IsDisposed(owner))
				{
					if (container.IsCanceled)
					{
						// It is normal to get here if the browser outputer has been disposed.
						Busy = false;
						container.Dispose();
					}
					else
					{
						//browsers should remove themselves from the plot when they are disposed.
						throw ExceptionHelper.InvalidOperation("{0} has been disposed, but it has not disposed of its {1}", owner.GetType().FullName, GetType().FullName);
					}
				}
				else
				{
					// A retriever that returns null or another type makes the result unusable, so
					// it is discarded.
					if (!(liveNodeInstanceRetriever() is TNode))
					{
						Busy = false;
						container.Dispose();
					}
					else
					{
						if (container.HasResult)
						{
							// The previous container is disposed before it is replaced, so only
							// one is held at a time.
							if (currentResultContainer != null)
							{
								((IDisposable)currentResultContainer).Dispose();
								currentResultContainer = null;
							}
							currentResultContainer = container;
							consumer(currentResultContainer.Result);
							Busy = false;
						}
						else
						{
							container.Dispose();
						}
						// A canceled container keeps HasValidResult false, so the job is queued
						// again while the owner is visible.
						if (HasValidResult)
						{
							Busy = false;
						}
						else
						{
							if (SystemWindowsForms.IsVisible(owner))
							{
								SetBusyAndEnqueueJob();
							}
							else
							{
								Busy = false;
							}
						}
					}
				}
			});
		}

		private void SetBusyAndEnqueueJob()
		{
			Busy = true;
			EnqueueJob();
		}
	}
}

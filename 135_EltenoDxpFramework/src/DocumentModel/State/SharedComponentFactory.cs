/*
 * Converts a graph of shared components to or from their shared form, once per component, and
 * hands each caller the converted instance through a callback. The direction is fixed at
 * construction. Get converts a component on first request and marks it with a null placeholder
 * while the conversion runs. Requests for a component already in progress are queued, so cyclic
 * references end without endless recursion. Conversions nested too deeply are queued instead, and
 * Run drains that queue before it post-processes the registered components.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	internal sealed class SharedComponentFactory
	{
		private readonly bool toShared;
		private readonly Dictionary<ISharedComponent, ISharedComponent> sharedComponents;
		private readonly Dictionary<ISharedComponent, List<Action<ISharedComponent>>> deferredAssignments;
		private readonly LinkedList<Executor> deferredCalls;
		private readonly List<IPostProcessedSharedComponent> componentsToPostProcess;
		/// <summary>
		/// Nesting level of inline conversions; at 20 further ones are queued, which bounds stack
		/// depth.
		/// </summary>
		private int depth;

		public SharedComponentFactory(bool toShared)
		{
			this.toShared = toShared;
			this.sharedComponents = new Dictionary<ISharedComponent, ISharedComponent>();
			this.deferredAssignments = new Dictionary<ISharedComponent, List<Action<ISharedComponent>>>();
			this.deferredCalls = new LinkedList<Executor>();
			this.componentsToPostProcess = new List<IPostProcessedSharedComponent>();
		}

		public bool IsToShared
		{
			get { return this.toShared; }
		}

		public void Run()
		{
			using (Timing.BeginBlock("SharedComponentFactory.Run"))
			{
				// Executors may queue more work, so the count is reread until the queue is empty;
				// new work goes to the front, so the latest queued runs first.
				while (this.deferredCalls.Count > 0)
				{
					var first = this.deferredCalls.First;
					this.deferredCalls.RemoveFirst();
					first.Value();
				}

				// Post-processing starts only after all queued conversions have run.
				foreach (var c in this.componentsToPostProcess)
				{
					c.PostProcess(this);
				}
			}
		}

		public void AddComponentForPostProcessing(IPostProcessedSharedComponent postProcessedSharedComponent)
		{
			this.componentsToPostProcess.Add(postProcessedSharedComponent);
		}

		public T LookupSharedComponentDuringPostProcess<T>(T component)
			where T : ISharedComponent
		{
			// Throws if the component was never passed to Get, and yields null for one whose
			// conversion has not finished.
			return (T)this.sharedComponents[component];
		}

		public void Get<T>(T component, Action<T> assignment)
			where T : ISharedComponent
		{
			// A null component is passed on as the default value and nothing is recorded.
			if (component == null)
			{
				assignment(default(T));
				return;
			}

			ISharedComponent sharedComponent;
			if (!this.sharedComponents.TryGetValue(component, out sharedComponent))
			{
				// Null marks the component as in progress; a nested Get for it meets this mark and
				// queues its assignment instead of recursing.
				this.sharedComponents[component] = null;
				var executor = new Executor(
					() =>
						{
							sharedComponent = this.toShared ? component.ToShared(this) : component.FromShared(this);
							this.sharedComponents[component] = sharedComponent;
							assignment((T)sharedComponent);
							List<Action<ISharedComponent>> deferred;
							// Callers that asked while the conversion was running get the result
							// here, after the first caller.
							if (deferredAssignments.TryGetValue(component, out deferred))
							{
								foreach (var action in deferred)
								{
									action(sharedComponent);
								}
								deferredAssignments.Remove(component);
							}
						});
				if (this.depth < 20)
				{
					++this.depth;
					executor();
					--this.depth;
				}
				else
				{
					this.deferredCalls.AddFirst(executor);
				}
			}
			else if (sharedComponent == null)
			{
				List<Action<ISharedComponent>> deferred;
				if (!this.deferredAssignments.TryGetValue(component, out deferred))
				{
					deferred = new List<Action<ISharedComponent>>();
					this.deferredAssignments.Add(component, deferred);
				}
				deferred.Add(shared => assignment((T)shared));
			}
			else
			{
				assignment((T)sharedComponent);
			}
		}
	}
}

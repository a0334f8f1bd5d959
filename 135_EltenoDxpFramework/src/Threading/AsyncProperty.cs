using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// A class that computes a property value based on the state of a <see cref="DocumentNode"/> and its sub nodes.  
	/// When a relevant change is detected the update function is called and the result stored. Each change (after the first) will trigger the OnChangedCallback, if provided, if the new value is not equal to the previous value.  
	/// </summary>
	/// <typeparam name="T">The type of property value.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class AsyncProperty<T> : IDisposable
	{
		#region Private Fields

		private bool isDisposed;
		private IJobSink<T> jobSink;
		private Action onChangedCallback;
		private ResultContainer<T> mostRecentResultContainer;
		private ExternalEventManager eventManager = new ExternalEventManager();
		private readonly object lockObject = new object();

		#endregion

		private AsyncProperty()
		{
		}

		/// <summary>
		/// Gets the computed property value.
		/// </summary>
		/// <remarks>When <see cref="Create{TModel}"/> is called the update function is called and the result saved in the AsyncProperty. 
		/// From then on the update function will be automatically called whenever a change is detected based on the supplied trigger.  
		/// Whenever the update function is called and a result is added to the property, the <see cref="Object.Equals(object)"/> method will be called on the new result and the property value.  
		/// If the comparison returns <c>false</c>, and an onChangedCallback was supplied in the call to <see cref="Create{TModel}"/>, the onChangedCallback will be called.</remarks>
		public T Value { get; private set; }

		/// <summary>
		/// Creates an AsyncProperty that is bound to a model and uses an update function to compute the value of the property.
		/// </summary>
		/// <param name="model">The model to bind to.</param>
		/// <param name="trigger">The trigger that will enqueue the update function.</param>
		/// <param name="updateFunction">The update function, which computes the value of the AsyncProperty.</param>
		/// <param name="onChangedCallback">An action to execute every time the AsyncProperty is changed, can be null.</param>
		/// <returns>An <see cref="AsyncProperty{T}"/> instance bound bound to the model.</returns>
		public static AsyncProperty<T> Create<TModel>(TModel model, Trigger trigger, Func<TModel, T> updateFunction, Action onChangedCallback) where TModel : DocumentNode
		{
			var asyncProperty = new AsyncProperty<T>();
			asyncProperty.Bind(model, trigger, updateFunction, onChangedCallback);
			return asyncProperty;
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
		public void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				IDisposable resultContainer;
				lock (lockObject)
				{
					isDisposed = true;
					resultContainer = mostRecentResultContainer;
					mostRecentResultContainer = null;
				}
				resultContainer?.Dispose();
				eventManager?.Dispose();
				eventManager = null;
				jobSink?.Dispose();
				jobSink = null;
				onChangedCallback = null;
			}
		}

		/// <summary>
		/// Disposes of the AsyncProperty.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		private void Bind<TModel>(TModel model, Trigger trigger, Func<TModel, T> updateFunction, Action onChangedCallback) where TModel : DocumentNode
		{
			// The sink's model-change callback does nothing, because the trigger is subscribed
			// separately in the next step.
			jobSink = JobSinkFactory.CreateLessPrioritizedDataSink(model, trigger, updateFunction, () => { });
			this.onChangedCallback = onChangedCallback;
			eventManager.AddThreadSafeEventHandler(CallUpdateFunction, trigger);
			CallUpdateFunction();
		}

		private void CallUpdateFunction()
		{
			// Called from the trigger handler, which is registered as thread safe, so this can run
			// on any thread.
			jobSink.Enqueue(ResultHandler);
		}

		/// <summary>
		/// May run on a worker thread. Only the newest container is kept and any older one is
		/// disposed, so a burst of results causes one application-thread update.
		/// </summary>
		private void ResultHandler(ResultContainer<T> container)
		{
			bool isFirstResult = false;
			bool disposeResult = false;
			IDisposable resultContainer;

			lock (lockObject)
			{
				if (isDisposed)
				{
					resultContainer = container;
					disposeResult = true;
				}
				else
				{
					// A non-null slot means an application-thread update is already scheduled and
					// will pick up this newer container.
					isFirstResult = mostRecentResultContainer == null;
					resultContainer = mostRecentResultContainer;
					mostRecentResultContainer = container;
				}
			}

			// Disposed outside the lock so container cleanup never runs while the lock is held.
			resultContainer?.Dispose();

			if (disposeResult)
			{
				return;
			}

			if (isFirstResult)
			{
				container.JobWorkItem.WorkDispatcher.ApplicationThread.InvokeAsynchronously(HandleResultOnApplicationThread);
			}
		}

		private void HandleResultOnApplicationThread()
		{
			ResultContainer<T> container;
			lock (lockObject)
			{
				if (isDisposed)
				{
					return;
				}

				container = mostRecentResultContainer;
				// Clearing the slot lets the next worker result schedule a new application-thread
				// update.
				mostRecentResultContainer = null;
			}

			if (container == null)
			{
				return;
			}

			using (container)
			{
				if (container.HasResult)
				{
					// Uses static Equals, so null results compare without throwing.
					var differentResult = !Equals(container.Result, Value);
					Value = container.Result;
					if (differentResult && onChangedCallback != null)
					{
						onChangedCallback();
					}
				}
				// A result that is not valid causes one more run; the loop ends when a valid
				// result arrives.
				if (container.IsResultValid)
				{
					return;
				}
				jobSink?.Enqueue(ResultHandler);
			}
		}
	}
}

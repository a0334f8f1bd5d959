using System;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// This class is immutable except the assign operation which can in turn be combined with a seperate
	/// core that exposes the ability to clean up your stuff if you are used to deal with the ownership
	/// and generally prefer/require to think about this.
	/// </summary>
	/// <remarks>This class is highly convenient especially when dealing with asynchronous programming
	/// when it becomes a mess to pass down the ability to clean up stuff you created.</remarks>
	internal sealed class Disposable : IDisposable
	{
		/// <summary>
		/// Either or both may be set; each slot can be assigned at most once while it holds a
		/// value.
		/// </summary>
		private IDisposable handle;
		private Action onDispose;

		/// <summary>
		/// Map to empty cleanup
		/// </summary>
		public Disposable()
		{
		}

		/// <summary>
		/// Map to a callback
		/// </summary>
		public Disposable(Action callback)
		{
			Assign(callback);
		}

		/// <summary>
		/// Map to an IDisposable
		/// </summary>
		public Disposable(IDisposable disposable)
		{
			Assign(disposable);
		}

		/// <summary>
		/// Attempt to assign
		/// </summary>
		/// <param name="disposable"></param>
		/// <exception cref="InvalidOperationException">You can only assign once</exception>
		public void Assign(IDisposable disposable)
		{
			// Assigning null leaves the slot empty, so a later Assign still succeeds.
			if (handle != null)
			{
				throw new InvalidOperationException("Attempt to assign handle twice");
			}

			handle = disposable;
		}

		/// <summary>
		/// Attempt to assign
		/// </summary>
		/// <param name="callback"></param>
		/// <exception cref="InvalidOperationException">You can only assign once</exception>
		public void Assign(Action callback)
		{
			if (onDispose != null)
			{
				throw new InvalidOperationException("Attempt to assign handle twice");
			}

			onDispose = callback;
		}

		/// <summary>
		/// Dispose of the mapped IDisposable instance if available
		/// </summary>
		public void Dispose()
		{
			// The handle is disposed before the callback; fields are cleared after each call, so a
			// second Dispose does nothing, but if the handle throws the callback never runs.
			if (handle != null)
			{
				handle.Dispose();
				handle = null;
			}

			if (onDispose != null)
			{
				onDispose();
				onDispose = null;
			}
		}
	}
}

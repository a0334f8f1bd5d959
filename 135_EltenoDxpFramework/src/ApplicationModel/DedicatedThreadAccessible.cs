using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Base class for objects that must only be accessed on one given, dedicated thread.
	/// </summary>
	[EltenoInternal]
	public abstract class DedicatedThreadAccessible
	{
		/// <summary>
		/// Each thread has its own slot, so a token set here never leaks to other threads; the slot
		/// holds only while ExecuteWithThreadSynchronisationToken runs on that thread.
		/// </summary>
		[ThreadStatic] // For each thread executing "ExecuteOnApplicationThread", there will (normally) be a thread synchronisation token assigned here.
		private static ThreadSynchronisationToken currentThreadSynchronisationToken;

		/// <summary>
		/// Exactly one of applicationThread and threadSynchronisationToken is set; the constructor
		/// chosen decides which access model the instance uses.
		/// </summary>
		private readonly ApplicationThread applicationThread;
		private readonly ThreadSynchronisationToken threadSynchronisationToken;

		internal static ThreadSynchronisationToken CurrentThreadSynchronisationToken
		{
			get
			{
				// A fresh token is returned on every call when no shared token is set, so two
				// calls on such a thread give two separate tokens that do not guard each other.
				return currentThreadSynchronisationToken ?? new IndirectableThreadSynchronisationToken(); // Thread is not set up by DXP to run with a shared thread synchronisation token; grant the thread a token of its own.
			}
		}

		/// <summary>
		/// Installs the token for the duration of the executor only, and restores the previous one
		/// even if the executor throws, so nested calls unwind back to the outer token.
		/// </summary>
		internal static void ExecuteWithThreadSynchronisationToken(ThreadSynchronisationToken token, Executor executor)
		{
			var oldToken = currentThreadSynchronisationToken;
			try
			{
				currentThreadSynchronisationToken = token;
				executor();
			}
			finally
			{
				currentThreadSynchronisationToken = oldToken;
			}
		}


		internal ThreadSynchronisationToken ThreadSynchronisationToken
		{
			get
			{
				return this.threadSynchronisationToken;
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DedicatedThreadAccessible"/> class.
		/// </summary>
		/// <remarks>
		/// A <see cref="DedicatedThreadAccessible"/> instance must be associated with a thread that has a <see cref="ApplicationThread"/> object associated with it. The application thread 
		/// is the thread that is associated with this <see cref="DedicatedThreadAccessible"/> instance. Hence the instance must be created on an application thread.
		/// </remarks>
		[Protected]
		internal DedicatedThreadAccessible()
		{
			// Captured at construction, so the instance is bound to whichever application thread
			// created it.
			var applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
			if (applicationThread == null)
				throw ExceptionHelper.InvalidOperation("Attempt to create an object associated to a dedicated thread on a thread which has no associated application thread");
			this.applicationThread = applicationThread;
			this.threadSynchronisationToken = null;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DedicatedThreadAccessible"/> class.
		/// </summary>
		/// <remarks>
		/// The instance must be associated with a thread synchronization token. All threads sharing the synchronization token will share the exclusive access to this and other 
		/// instances that are associated with the same synchronization token.
		/// </remarks>
		/// <param name="threadSynchronisationToken">The thread synchronization token to be associated with this instance.</param>
		[Protected]
		internal DedicatedThreadAccessible(ThreadSynchronisationToken threadSynchronisationToken)
		{
			Robustness.ValidateArgumentNotNull(nameof(threadSynchronisationToken), threadSynchronisationToken);

			this.threadSynchronisationToken = threadSynchronisationToken;
			this.applicationThread = null;
		}

		/// <summary>
		/// Gets a value indicating whether the current thread is identical to the thread which the instance is bound to.
		/// </summary>
		internal bool IsOnApplicationThread
		{
			get
			{
				// Token-bound instances have no application thread and so always report false
				// here.
				if (this.applicationThread == null)
					return false;
				return this.applicationThread.IsCurrentThreadApplicationThread;
			}
		}

		/// <summary>
		/// Sanity check to ensure that the caller is on the right thread.
		/// </summary>
		internal void ValidateOnApplicationThread()
		{
			// Token-bound instances must go through ExecuteDedicatedThreadOperation instead.
			if (this.applicationThread == null)
				throw ExceptionHelper.InvalidOperation("This instance is not associated with an application thread. Use ExecuteDedicatedThreadOperation() instead.");

			this.applicationThread.ValidateOnApplicationThread();
		}

		/// <summary>
		/// Updates thread synchronization and executes the dedicated thread operation when the thread has exclusive access to the instance.
		/// </summary>
		/// <param name="operation">The dedicated thread operation to be executed.</param>
		internal void ExecuteDedicatedThreadOperation(DedicatedThreadOperation operation)
		{
			// Thread-bound instances have no token and must use ValidateOnApplicationThread
			// instead.
			if (this.threadSynchronisationToken == null)
				throw ExceptionHelper.InvalidOperation("This instance is not associated with a thread synchronization token. Use ValidateOnApplicationThread() instead.");

			try
			{
				// Acquire sits inside the try, so if it throws, Release still runs and throws
				// because the calling thread is not the owner.
				this.threadSynchronisationToken.Acquire();
				operation();
			}
			finally
			{
				this.threadSynchronisationToken.Release();
			}
		}

		/// <summary>
		/// Updates thread synchronization and executes the dedicated thread operation when the thread has exclusive access to the instance.
		/// </summary>
		/// <typeparam name="T">The return value of the operation.</typeparam>
		/// <param name="operation">The dedicated thread operation to be executed.</param>
		/// <returns>the return value from the thread operation.</returns>
		internal T ExecuteDedicatedThreadOperation<T>(DedicatedThreadOperation<T> operation)
		{
			if (this.threadSynchronisationToken == null)
				throw ExceptionHelper.InvalidOperation("This instance is not associated with a thread synchronization token. Use ValidateOnApplicationThread() instead.");

			try
			{
				this.threadSynchronisationToken.Acquire();
				// The token stays held until the operation returns its value; Release runs after
				// the result is computed.
				return operation();
			}
			finally
			{
				this.threadSynchronisationToken.Release();
			}
		}

		/// <summary>
		/// Represents a method that should be performed on the dedicated analysis thread.
		/// </summary>
		internal delegate void DedicatedThreadOperation();

		/// <summary>
		/// Represents a method that returns a value and that should be performed on the dedicated analysis thread.
		/// </summary>
		/// <typeparam name="T">The return value of the operation.</typeparam>
		internal delegate T DedicatedThreadOperation<T>();
	}
}

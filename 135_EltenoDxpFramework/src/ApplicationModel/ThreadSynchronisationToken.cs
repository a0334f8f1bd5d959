using System.Linq;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// A token used to synchronize threads.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Client code must call <see cref="Acquire"/> and <see cref="Release"/> in matching pairs to acquire exclusive ownership of the content guarded by this 
	/// synchronization token.
	/// When the last <see cref="Release"/> is called by the token owner, the ownership is released and can be acquired by other thread. Nested <see cref="Acquire"/> 
	/// calls do not release the ownership.
	/// </para>
	/// <para>
	/// Threads using the same token share exclusive access to the content guarded by it.
	/// </para>
	/// </remarks>
	internal class ThreadSynchronisationToken
	{
		private Thread currentOwner;
		private int acquireNestingDepth;

		/// <summary>
		/// Creates a new <see cref="ThreadSynchronisationToken"/> instance.
		/// </summary>
		public ThreadSynchronisationToken()
		{
			this.currentOwner = null;
			this.acquireNestingDepth = 0;
		}

		/// <summary>
		/// Checks if the calling thread may acquire exclusive ownership of all the content protected by the token.
		/// If it may do so this method returns, otherwise it blocks and waits until that is possible.
		/// </summary>
		/// <remarks>
		/// Calls to this method must always come in matching pairs with a call to <see cref="Release"/>. Nested acquire-release calls are allowed, only the last
		/// release released ownership. 
		/// </remarks>
		public virtual void Acquire()
		{
			// The token object itself is the monitor, so Wait and PulseAll below pair with Release
			// on the same object.
			lock (this)
			{
				var current = Thread.CurrentThread;
				// The owning thread passes straight through, making Acquire re-entrant; each pass
				// adds one to the nesting depth.
				if (this.currentOwner != null && this.currentOwner != current)
				{
					// Loops because PulseAll wakes every waiter and another one may take ownership
					// first.
					while (this.currentOwner != null)
						Monitor.Wait(this);
				}
				this.currentOwner = current;
				this.acquireNestingDepth++;
			}
		}

		/// <summary>
		/// Release a previous acquired exclusive ownership.
		/// </summary>
		/// <remarks>
		/// Calls to this method must always come in matching pairs with a call to <see cref="Acquire"/>. Repetitive calls to <see cref="Acquire"/> and then a 
		/// call to <see cref="Release"/> performs <see cref="Acquire"/> recursively; only the final <see cref="Release"/> call will release ownership.
		/// </remarks>
		public virtual void Release()
		{
			lock (this)
			{
				var current = Thread.CurrentThread;
				// Only the owner may release; a Release without a matching Acquire on this thread
				// throws rather than corrupting the depth.
				if (this.currentOwner != current)
					throw ExceptionHelper.InvalidOperation("Attempt to release ownership of a ThreadSynchronisationToken that is not owned by the calling thread.");

				this.acquireNestingDepth--;
				// Ownership is dropped only when the depth returns to zero, e.g. three Acquire
				// calls need three Release calls.
				if (this.acquireNestingDepth == 0)
				{
					this.currentOwner = null;
					// Wakes all waiters, since any of them may be the next to claim ownership.
					Monitor.PulseAll(this);
				}
			}
		}

		#region intra-threading
		/// <summary>
		/// Assign the same ownership to two thread synchronization tokens.
		/// </summary>
		/// <remarks>
		/// After a call to this method, interlocking with the code forming the sub-tree from the unified token will guard the same content as to the code 
		/// forming the sub-tree from the current token. While in effect, acquiring ownership of one token will also acquire ownership of the other. 
		/// No code from the other sub-tree will be able obtain ownership of the token(s) while ownership is held by either sub-tree.
		/// </remarks>
		/// <param name="token">A thread synchronization token. This token will replace the content of the invoked token and every other token 
		/// in the subtree formed by the invoked token.</param>
		public virtual void Unify(ThreadSynchronisationToken token)
		{
			// A plain token can only be "unified" with itself; anything else needs an indirectable
			// token on one side to redirect.
			var indirectableToken = token as IndirectableThreadSynchronisationToken;
			if (indirectableToken != null)
				indirectableToken.Unify(this); // Indirectable tokens must be able to handle being on either side of the unification.
			else if (this != token)
				throw ExceptionHelper.InvalidOperation("Attempt to unify incompatible thread synchronization tokens.");
		}
		#endregion
	}
}

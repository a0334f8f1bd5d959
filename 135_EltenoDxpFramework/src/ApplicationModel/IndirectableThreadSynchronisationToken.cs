using System;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// A thread synchronization token that allows unification even if it itself has been unified with another thread synchronization token.
	/// </summary>
	/// <remarks>
	/// This class is used to handle the case when a thread has a <see cref="ThreadSynchronisationToken"/> but is then forced to use another 
	/// thread synchronization token, for instance when work is executed on a worker thread from a headless application thread.
	/// </remarks>
	internal class IndirectableThreadSynchronisationToken : ThreadSynchronisationToken
	{
		private ThreadSynchronisationToken indirectionTarget;
		private int indirectionTargetAcquireCount;

		/// <summary>
		/// Creates a new instance of the <see cref="IndirectableThreadSynchronisationToken"/> class.
		/// </summary>
		public IndirectableThreadSynchronisationToken()
		{
			this.indirectionTarget = null;
			this.indirectionTargetAcquireCount = 0;
		}

		/// <summary>
		/// Does a Unify operation with the given token and itself. If this token has already been unified then the Unification of the given token is performed 
		/// with the token that it has been previously unified with.
		/// </summary>
		/// <param name="otherToken">The other <see cref="ThreadSynchronisationToken"/> to unify this token with.</param>
		/// <exception cref="InvalidOperationException">If the tokens in question both have indirections already then at least one of these has to be 
		/// unindirected. If not then this exception will occur.</exception>
		public override void Unify(ThreadSynchronisationToken otherToken)
		{
			// Both chains are resolved to their innermost tokens and held while the link is
			// changed, so no other thread can acquire through either chain mid-change.
			var thisToken = this.GetAndAcquireInnermostToken();
			var otherIndirectableToken = otherToken as IndirectableThreadSynchronisationToken;
			// A plain token is its own innermost token, so it is simply acquired.
			if (otherIndirectableToken is not null)
				otherToken = otherIndirectableToken.GetAndAcquireInnermostToken();
			else
				otherToken.Acquire();
			try
			{
				var thisIndirectableToken = thisToken as IndirectableThreadSynchronisationToken;
				otherIndirectableToken = otherToken as IndirectableThreadSynchronisationToken;
				// Both chains already end in the same token, so they are unified already.
				if (thisToken == otherToken)
					return;

				// Only the innermost token is rewired, so an existing chain is extended rather
				// than broken.
				if (thisIndirectableToken is not null)
				{
					// It is normally preferable to indirect the caller, since the original token is often determined when a thread is started and we do not want to
					// accidentally change this.
					thisIndirectableToken.indirectionTarget = otherToken;
				}
				else if (otherIndirectableToken is not null)
				  otherIndirectableToken.indirectionTarget = thisToken;
				else if (thisToken != otherToken) // Generic checks by the base class
					throw ExceptionHelper.InvalidOperation("Attempt to unify incompatible thread synchronization tokens.");
			}
			finally
			{
				// Releases in reverse order of acquisition; both tokens were acquired by the calls
				// above.
				otherToken.Release();
				thisToken.Release();
			}
		}
		/// <summary>
		/// Gets the innermost token and increments the acquire counter until the non-indirect token is found. Note that a acquired indirect token is a one 
		/// acquired with the Acquired() method.
		/// </summary>
		/// <returns>The innermost synchronisation token in the chain, starting with this token. The innermost token is the one which has no indirections on it.</returns>
		protected ThreadSynchronisationToken GetAndAcquireInnermostToken()
		{
			// The token is acquired before its target is read, so the indirection cannot change
			// under the caller.
			this.Acquire();
			if (this.indirectionTarget is null)
				return this;

			// When an indirection exists this token is released again, so only the innermost token
			// stays acquired for the caller.
			this.Release();
			// Perform the binary nature of indirectable token locking; when recursing further we call the acquired token to get the innermost token.
			var indirectableToken = this.indirectionTarget as IndirectableThreadSynchronisationToken;
			if (indirectableToken is not null)
				return indirectableToken.GetAndAcquireInnermostToken();
			
			// A plain target ends the chain and is acquired on the caller's behalf.
			this.indirectionTarget.Acquire();
			return this.indirectionTarget;
		}

		#region Overrides of ThreadSynchronisationToken

		/// <summary>
		/// Checks if the calling thread may acquire exclusive ownership of all the content protected by the token. If the token is an indirect token then 
		/// the indirect token's Acquire method is also called, and this is done recursively until the unindirected token is found (or the indirected token's Acquire
		/// method does not return.
		/// If it may do so this method returns, otherwise it blocks and waits until that is possible.
		/// </summary>
		/// <remarks>
		/// Calls to this method must always come in matching pairs with a call to <see cref="ThreadSynchronisationToken.Release"/>. Nested acquire-release calls are allowed, only the last
		/// release released ownership. 
		/// </remarks>
		public override void Acquire()
		{
			// This token is taken first, then its target, so every thread locks the chain in the
			// same order.
			base.Acquire();

			// If there is an indirection thread synchronization token, acquire it too ...
			if (this.indirectionTarget is not null)
			{
				// The counter records how many target acquisitions this token owes, so Release
				// only releases the target as often as it was taken, even if the target was set
				// after some acquisitions.
				this.indirectionTarget.Acquire();

				// ... and increase the indirection counter.
				this.indirectionTargetAcquireCount++;
			}
		}

		/// <summary>
		/// Release a previous acquired exclusive ownership. If the token is an indirect token the indirect token's Release
		/// method is performed if ownership is released for the current token.
		/// </summary>
		/// <remarks>
		/// Calls to this method must always come in matching pairs with a call to <see cref="ThreadSynchronisationToken.Release"/>. Repetitive calls to <see cref="ThreadSynchronisationToken.Acquire"/> and then a 
		/// call to <see cref="ThreadSynchronisationToken.Release"/> performs <see cref="ThreadSynchronisationToken.Acquire"/> recursively; only the final <see cref="ThreadSynchronisationToken.Release"/> call will release ownership.
		/// </remarks>
		public override void Release()
		{
			// Target acquisitions made before a Unify are zero, so an indirection added while held
			// is not over-released.
			if (this.indirectionTarget is not null && this.indirectionTargetAcquireCount > 0)
			{
				// Release ownership of the indirection thread synchronization token ...
				this.indirectionTarget.Release();

				// ... and decrease the indirection counter.
				this.indirectionTargetAcquireCount--;
			}

			// This token is released last, reversing the order in Acquire.
			base.Release();
		}
		#endregion
	}
}

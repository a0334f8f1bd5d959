using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// A trigger complex
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class UnfoldEntry : ISharedComponent
	{
		private Trigger trigger;
		private int occurenceCount;

		/// <summary>
		/// Constructor for the <see cref="UnfoldEntry"/> class.
		/// </summary>
		/// <param name="sharedUnfoldEntry">the entry to derive from.</param>
		/// <param name="sharedComponentFactory">the factory for managing the shared components</param>
		public UnfoldEntry(SharedUnfoldEntry sharedUnfoldEntry, SharedComponentFactory sharedComponentFactory)
			: this((UnfoldEntry)sharedUnfoldEntry, sharedComponentFactory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnfoldEntry"/> class.
		/// </summary>
		/// <param name="unfoldEntry">the entry to derive from. If this entry is shared the trigger complex must be unshared by the
		/// calling code.</param>
		/// <param name="sharedComponentFactory">the factory for managing the shared components</param>
		protected UnfoldEntry(UnfoldEntry unfoldEntry, SharedComponentFactory sharedComponentFactory)
		{
			// The trigger arrives through the factory callback rather than by direct copy. Fields
			// are read directly, so a shared source gives its base values and ignores any session
			// overrides.
			sharedComponentFactory.Get(unfoldEntry.trigger, value => this.trigger = value);
			this.occurenceCount = unfoldEntry.occurenceCount;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnfoldEntry"/> class.
		/// </summary>
		public UnfoldEntry()
		{
			this.trigger = null;
			this.occurenceCount = 0;
		}

		/// <summary>
		/// Gets or sets the value of Trigger
		/// </summary>
		protected virtual Trigger Trigger
		{
			get { return this.trigger; }
			set { this.trigger = value; }
		}

		/// <summary>
		/// Gets or sets the value of OccurenceCount
		/// </summary>
		protected virtual int OccurenceCount
		{
			get { return this.occurenceCount; }
			set { this.occurenceCount = value; }
		}

		/// <summary>
		/// Increases the occurence count.
		/// </summary>
		public void IncreaseOccurenceCount()
		{
			// This goes through the virtual property, so a shared copy counts per session without
			// changing the shared value.
			this.OccurenceCount += 1;
		}

		/// <summary>
		/// Decreases the occurence count.
		/// </summary>
		/// <param name="trigger">Returns the trigger if occurence count reaches 0</param>
		/// <returns><c>true</c> if the occurence count reaches 0</returns>
		public bool DecreaseOccurenceCount(out Trigger trigger)
		{
			// The count never goes below zero. Zero means the entry has been removed.
			if (this.OccurenceCount == 0)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to decrease occurence count below zero.");
			}

			this.OccurenceCount -= 1;

			// The last reference hands the trigger to the caller and clears it, so it is returned
			// once only.
			if (this.OccurenceCount == 0)
			{
				trigger = this.Trigger;
				this.Trigger = null;
				return true;
			}
			else
			{
				trigger = null;
				return false;
			}
		}

		/// <summary>
		/// Sets the trigger.
		/// </summary>
		/// <param name="trigger">the trigger to set</param>
		/// <returns><c>true</c> if successful, otherwise <c>false</c></returns>
		public bool SetTrigger(Trigger trigger)
		{
			// A removed entry reports false instead of throwing. Unfold turns this into an
			// exception.
			if (this.OccurenceCount == 0)
			{
				return false;
			}

			// An entry holds one trigger at a time. FetchAndClearTrigger must run before another
			// one can be set.
			if (this.Trigger != null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to set up a mutable property trigger that is already set up.");
			}

			this.Trigger = trigger;
			return true;
		}

		/// <summary>
		/// Rebuilds the trigger from the reference trigger
		/// </summary>
		/// <typeparam name="TTarget">the type of the targetted object</typeparam>
		/// <typeparam name="TNode">the type of the trigger interrim result node</typeparam>
		/// <param name="target">the target</param>
		/// <param name="declarer">the trigger declarer</param>
		/// <param name="triggerAction">the trigger action</param>
		/// <param name="node">the node created by the declarer</param>
		public void Unfold<TTarget, TNode>(TTarget target, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction, TNode node)
		{
			Trigger trigger = declarer(node);
			// The action runs before the entry is checked, so on a removed entry it has already
			// been applied when the exception is thrown.
			triggerAction(trigger, target);

			if (!this.SetTrigger(trigger))
			{
				throw new InvalidOperationException("Attempt to set a trigger in an unfold entry that has been removed.");
			}
		}

		/// <summary>
		/// Fetches and clears the trigger.
		/// </summary>
		/// <returns>the trigger</returns>
		public Trigger FetchAndClearTrigger()
		{
			if (this.OccurenceCount == 0)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to fetch and clear a trigger which has been removed.");
			}

			// Only the trigger is cleared. The count is kept, so the entry stays live for a later
			// SetTrigger.
			Trigger result = this.Trigger;
			this.Trigger = null;
			return result;
		}

		/// <summary>
		/// Returns a shared copy of this state
		/// </summary>
		/// <param name="sharedComponentFactory">the shared component factory to manage the component</param>
		/// <returns>Returns a shared copy of this state</returns>
		public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedUnfoldEntry(this, sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return this.FromSharedCore(sharedComponentFactory);
		}

		/// <summary>
		/// Returns a unshared copy of this state.
		/// </summary>
		/// <param name="sharedComponentFactory">the shared component factory to manage the component</param>
		/// <returns>returns a unshared copy of this state</returns>
		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Only SharedUnfoldEntry overrides this, so unsharing a plain entry always throws.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", this.GetType());
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
			// Dropping both session values makes the base values show again for this session.
			SessionOverrides.CurrentOverrides.RemoveUnfoldEntryTrigger(this);
			SessionOverrides.CurrentOverrides.RemoveUnfoldEntryOccurenceCount(this);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// A manager that maintains a dictionary of which declarer and trigger targets that exist.
	/// </summary>
	/// <typeparam name="TNode">The base element of the document model.</typeparam>
	/// <typeparam name="TTarget">An object that implements <see cref="ITriggerTarget"/> and may be a target of triggers.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class UnfoldManager<TTarget, TNode> : ISharedComponent
		where TTarget : ITriggerTarget, ISharedComponent
	{
		/// <summary>
		/// A dictionary of sets.
		/// </summary>
		private IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> unfoldDictionary;

		/// <summary>
		/// Constructs a new manager. 
		/// </summary>
		public UnfoldManager()
		{
			// A null dictionary stands for "no entries"; IsEmpty and ValidateIsEmpty rely on this
			// rather than on a count of zero.
			this.unfoldDictionary = null;
		}

		/// <summary>
		/// Constructs a new manager from a shared unfold manager. 
		/// </summary>
		public UnfoldManager(SharedUnfoldManager<TTarget, TNode> sharedUnfoldManager, SharedComponentFactory sharedComponentFactory)
			: this ((UnfoldManager<TTarget, TNode>)sharedUnfoldManager, sharedComponentFactory)
		{
		}

		/// <summary>
		/// Constructs a new manager from an unfold manager. 
		/// </summary>
		protected UnfoldManager(UnfoldManager<TTarget, TNode> unfoldManager, SharedComponentFactory sharedComponentFactory)
		{
			// Copies each key and entry through the shared component factory. The factory may hand
			// back the converted target and entry later through callbacks, so each key is
			// assembled lazily and added once both halves have arrived.
			if (unfoldManager.unfoldDictionary != null)
			{
				LinearSearchDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> uldSource = new LinearSearchDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry>();
				foreach (KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry> keyValuePair in unfoldManager.unfoldDictionary)
				{
					UnfoldKey<TTarget, TNode> unfoldManagerKey = keyValuePair.Key;
					TTarget target = unfoldManagerKey.Target;
					ReferenceTriggerDeclarer<TNode> declarer = unfoldManagerKey.Declarer;
					// A new declarer is captured per iteration, so each callback fills only its
					// own pending entry.
					LazyUnfoldDictionaryEntry entry = new LazyUnfoldDictionaryEntry(uldSource, declarer);
					sharedComponentFactory.Get(keyValuePair.Value, delegate(UnfoldEntry sharedEntry) { entry.SetValue(sharedEntry); });
					sharedComponentFactory.Get(target, delegate(TTarget sharedTarget) { entry.SetKey(sharedTarget); });
				}
				// Converting to shared wraps the copied entries in a SharedDictionary; converting
				// back keeps the plain dictionary.
				if (sharedComponentFactory.IsToShared)
				{
#pragma warning disable CS0436 // Type conflicts with imported type
					unfoldDictionary = new SharedDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry>(uldSource);
#pragma warning restore CS0436 // Type conflicts with imported type
				}
				else
				{
					unfoldDictionary = uldSource;
				}
			}
			else
			{
				unfoldDictionary = null;
			}
		}

		/// <summary>
		/// Used to unfold triggers for nodes that have multiple view instances.
		/// </summary>
		public void AddForDocumentView(IDocumentViewValueCollection<TNode> documentViewValueCollection, DocumentView documentView, bool areMutablePropertyTriggersActive, TTarget dependant, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction)
		{
			// Add returns null when the key already existed; only the first registration unfolds,
			// because a trigger for that key is already in place.
			UnfoldEntry unfoldManagerEntry = this.Add(dependant, declarer);
			if (areMutablePropertyTriggersActive && unfoldManagerEntry != null)
			{
				TNode value = documentViewValueCollection.SearchForValue(documentView);

				if (value != null)
				{
					unfoldManagerEntry.Unfold(dependant, declarer, triggerAction, value);
				}
			}
		}

		/// <summary>
		/// Used to unfold triggers for nodes that have multiple view instances.
		/// </summary>
		public void RemoveForDocumentView(IDocumentViewValueCollection<TNode> documentViewValueCollection, DocumentView documentView, bool areMutablePropertyTriggersActive, TTarget dependant, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction)
		{
			// A trigger can only have been unfolded when a value existed for this view, so folding
			// is requested only in that case.
			bool documentViewHasValue = documentViewValueCollection.SearchForValue(documentView) != null;
			this.Remove(dependant, declarer, triggerAction, areMutablePropertyTriggersActive && documentViewHasValue);
		}

		/// <summary>
		/// Adds target and declarer to the unfold manager. If the target already exists in the manager a trigger
		/// can be inserted (since the unfolded state has already been triggered)
		/// </summary>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">An declarer which will be inserted into the unfold dictionary after its target.</param>
		/// <returns>The new entry, or null if the target and declarer were already in the manager.</returns>
		public UnfoldEntry Add(TTarget target, ReferenceTriggerDeclarer<TNode> declarer)
		{
			// The dictionary is created on first use, and Remove sets it back to null when it
			// empties.
			if (this.UnfoldDictionary == null)
			{
				this.UnfoldDictionary = new LinearSearchDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry>();
			}

			UnfoldKey<TTarget, TNode> unfoldManagerKey = new UnfoldKey<TTarget, TNode>(target, declarer);
			UnfoldEntry unfoldManagerEntry = null;
			if (this.UnfoldDictionary.TryGetValue(unfoldManagerKey, out unfoldManagerEntry))
			{
				// Entry has already been created.
				unfoldManagerEntry.IncreaseOccurenceCount();
				return null;
			}

			// If the entry did not exist the key has to be filled with an occurrence counted entry and a not valid unfold entry manager.
			unfoldManagerEntry = new UnfoldEntry();
			this.UnfoldDictionary.Add(unfoldManagerKey, unfoldManagerEntry);
			unfoldManagerEntry.IncreaseOccurenceCount();
			return unfoldManagerEntry;
		}

		/// <summary>
		/// Removes an occurrence of an declarer from the triggers dictionary. If the occurrence count reaches zero the entry will be removed and a trigger which needs to be removed will be returned.
		/// </summary>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">An declarer which will be inserted into the unfold dictionary after its target.</param>
		/// <returns>A trigger if the entry was removed, or null if the trigger did not need to be torn down.</returns>
		public Trigger Remove(TTarget target, ReferenceTriggerDeclarer<TNode> declarer)
		{
			if (this.UnfoldDictionary == null)
			{
				throw new InvalidOperationException("Attempt to remove a declarer and target which is not in the unfold manager.");
			}

			UnfoldKey<TTarget, TNode> unfoldManagerKey = new UnfoldKey<TTarget, TNode>(target, declarer);
			UnfoldEntry unfoldManagerEntry = null;
			if (this.UnfoldDictionary.TryGetValue(unfoldManagerKey, out unfoldManagerEntry))
			{
				Trigger unfoldTrigger = null;
				// DecreaseOccurenceCount reports whether the last occurrence went away; only then
				// is the key dropped. The trigger it hands back is returned to the caller either
				// way.
				if (unfoldManagerEntry.DecreaseOccurenceCount(out unfoldTrigger))
				{
					this.UnfoldDictionary.Remove(unfoldManagerKey);
					if (this.UnfoldDictionary.Count == 0)
					{
						// Back to null so that IsEmpty and ValidateIsEmpty treat an emptied
						// manager as empty.
						this.UnfoldDictionary = null;
					}
				}

				return unfoldTrigger;
			}

			// Removing a pair that was never added, or was added fewer times than it is removed,
			// is treated as a bookkeeping error.
			throw new InvalidOperationException("Attempt to remove a declarer and target which is not in the unfold manager.");
		}

		/// <summary>
		/// Removes an occurrence of an declarer from the triggers dictionary. If the occurrence count reaches zero the entry will be removed.
		/// The declarer that will be folded is required to not have any attached trigger.
		/// </summary>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">An declarer which will be inserted into the unfold dictionary after its target.</param>
		public void RemoveFolded(TTarget target, ReferenceTriggerDeclarer<TNode> declarer)
		{
			// A declarer removed through this path must not still own an unfolded trigger, because
			// nothing here would tear it down.
			if (this.Remove(target, declarer) != null)
				throw new InvalidOperationException("Attempt to remove a declarer that should be folded but was not.");
		}

		/// <summary>
		/// Gets all triggers for each declarer and target within the manager and clears all references to the declarer, target and trigger.
		/// </summary>
		/// <returns>Returns a <see cref="TriggersToTearDown"/>, or null if no triggers where found.</returns>
		public TriggersToTearDown<TTarget> FetchAndClearTriggers()
		{
			// Keys stay in the dictionary; only their triggers are taken out, so a later Unfold
			// can unfold them again.
			if (this.UnfoldDictionary != null)
			{
				List<KeyValuePair<Trigger, TTarget>> unfoldTriggerList = new List<KeyValuePair<Trigger, TTarget>>();
				foreach (var unfoldManagerEntry in this.UnfoldDictionary)
				{
					var unfoldManagerKey = unfoldManagerEntry.Key;
					Trigger unfoldTrigger = unfoldManagerEntry.Value.FetchAndClearTrigger();
					if (unfoldTrigger != null)
					{
						unfoldTriggerList.Add(new KeyValuePair<Trigger, TTarget>(unfoldTrigger, unfoldManagerKey.Target));
					}
				}

				return new TriggersToTearDown<TTarget>(unfoldTriggerList);
			}

			return null;
		}

		/// <summary>
		/// Gets all declarers to unfold from the dictionary and associated targets.
		/// </summary>
		/// <returns>Returns all declarers to unfold from the dictionary and associated targets, or null if no declarers must be unfolded.</returns>
		public DeclarersToUnfold<TTarget, TNode> GetDeclarersToUnfold()
		{
			if (this.UnfoldDictionary != null)
			{
				// A snapshot is taken so that unfolding does not iterate the live dictionary while
				// trigger actions run.
				KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry>[] unfoldManagerElementArray = new KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry>[this.UnfoldDictionary.Count];

				int index = 0;
				foreach (KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry> unfoldManagerElement in this.UnfoldDictionary)
				{
					unfoldManagerElementArray[index] = unfoldManagerElement;
					index++;
				}

				return new DeclarersToUnfold<TTarget, TNode>(unfoldManagerElementArray);
			}

			return null;
		}

		/// <summary>
		/// A flag to indicate if the list of targets and declarers is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return this.UnfoldDictionary == null;
			}
		}

		/// <summary>
		/// The dictionary that keeps the declares, targets and triggers.
		/// </summary>
		protected virtual IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> UnfoldDictionary
		{
			get { return this.unfoldDictionary; }
			set { this.unfoldDictionary = value; }
		}

		/// <summary>
		/// Unfolds all declarers for a specific value of a mutable property if property has a value.
		/// </summary>
		public void UnfoldIfValueIsNotNull(IMutableProperty<TNode> mutableProperty, TriggerAction<TTarget> triggerAction)
		{
			var value = mutableProperty.RawGetValue();
			if (value != null)
			{
				this.Unfold(value, triggerAction);
			}
		}

		/// <summary>
		/// Unfolds all declarers for a specific value.
		/// </summary>
		public void Unfold(TNode node, TriggerAction<TTarget> triggerAction)
		{
			DeclarersToUnfold<TTarget, TNode> declarersToUnfold = this.GetDeclarersToUnfold();
			if (declarersToUnfold != null)
			{
				// Every declarer must end up inserted; ValidateIsEmpty throws if any could not be
				// placed.
				declarersToUnfold.Unfold(triggerAction, node).Insert().ValidateIsEmpty();
			}
		}

		/// <summary>
		/// Folds all declarers for a specific value.
		/// </summary>
		public void Fold(TriggerAction<TTarget> triggerAction)
		{
			// Fold clears triggers while keeping the registrations, which is the reverse of
			// Unfold.
			TriggersToTearDown<TTarget> triggersToTearDown = this.FetchAndClearTriggers();
			if (triggersToTearDown != null)
			{
				triggersToTearDown.TearDown(triggerAction);
			}
		}

		/// <summary>
		/// Adds the declarer to the collection. If an entry already exists the occurrence counter is increased.
		/// </summary>
		/// <param name="mutableProperty">The mutable property to unfold when an declarer has been added.</param>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">An declarer which will be inserted into the unfold dictionary after its target.</param>
		/// <param name="triggerAction">The trigger action to use to insert the trigger.</param>
		/// <param name="shallUnfold">If true will unfold the mutable property, false it will not.</param>
		internal void Add(IMutableProperty<TNode> mutableProperty, TTarget target, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction, bool shallUnfold)
		{
			UnfoldEntry unfoldManagerEntry = this.Add(target, declarer);
			if (unfoldManagerEntry != null)
			{
				if (shallUnfold)
				{
					var value = mutableProperty.RawGetValue();
					if (value != null)
					{
						unfoldManagerEntry.Unfold(target, declarer, triggerAction, value);
					}
				}
			}
		}

		/// <summary>
		/// Adds the declarer to the collection and does the initial unfolding of the declarer.. If an entry already exists the occurrence counter is increased.
		/// </summary>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">An declarer which will be inserted into the unfold dictionary after its target.</param>
		/// <param name="triggerAction">The trigger action to use to insert the trigger.</param>
		/// <param name="node">An option node to unfold with declarers. If no node is given no declarer will unfold.</param>
		internal void AddAndUnfold(TTarget target, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction, TNode node)
		{
			UnfoldEntry unfoldManagerEntry = this.Add(target, declarer);
			if (unfoldManagerEntry != null && node != null)
			{
				unfoldManagerEntry.Unfold(target, declarer, triggerAction, node);
			}
		}

		/// <summary>
		/// Removes the occurrence of the declarer. If the removal of the declarer results in no registrations left the entry will be removed from the collection.
		/// </summary>
		/// <param name="target">The target of the declarer.</param>
		/// <param name="declarer">An declarer which will be inserted into the unfold dictionary after its target.</param>
		/// <param name="triggerAction">The trigger action to use to remove the trigger.</param>
		/// <param name="shallFold">If true will fold the declarer if needed, false else.</param>
		internal void Remove(TTarget target, ReferenceTriggerDeclarer<TNode> declarer, TriggerAction<TTarget> triggerAction, bool shallFold)
		{
			Trigger unfoldTrigger = this.Remove(target, declarer);
			if (shallFold)
			{
				if (unfoldTrigger != null)
				{
					// With folding requested, a trigger returned by the last removal is torn down
					// through the action.
					triggerAction(unfoldTrigger, target);
				}
			}
			else
			{
				if (unfoldTrigger != null)
				{
					// With folding not requested, a removal that still hands back a live trigger
					// would leave it in place, so it throws.
					throw new InvalidOperationException("Not tearing down trigger");
				}
			}
		}

		/// <summary>
		/// Runs when no declarers remains in the collection to validate that no entries are remaining. If any has remained the method will throw.
		/// </summary>
		internal void ValidateIsEmpty()
		{
			if (this.UnfoldDictionary != null)
			{
#pragma warning disable CA2205 // Strings should not be culture specified. Should be invariant...
				throw new InvalidOperationException("There are mutable property trigger entries which has not been torn down.");
#pragma warning restore CA2205 // Strings should not be culture specified. Should be invariant...
			}
		}

		ISharedComponent ISharedComponent.ToShared(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedUnfoldManager<TTarget, TNode>(this, sharedComponentFactory);
		}

		ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return this.FromSharedCore(sharedComponentFactory);
		}

		protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory)
		{
			// Only the shared subclass overrides this; calling it on a plain manager is an error.
			throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
		}

		void ISharedComponent.RemoveSessionOverrides()
		{
			// A shared dictionary clears its own session overrides; otherwise the per-session copy
			// of this manager's dictionary is dropped from the current overrides.
			SharedDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> sharedDictionary = unfoldDictionary as SharedDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry>;
			if (sharedDictionary != null)
			{
				sharedDictionary.RemoveSessionOverrides();
			}
			else
			{
				SessionOverrides.CurrentOverrides.RemoveUnfoldDictionary(this);
			}
		}

		/// <summary>
		/// Collects a target and an entry that arrive separately from the factory, and adds the key
		/// to the dictionary only when the second of the two arrives. Whichever setter runs last
		/// performs the add.
		/// </summary>
		private class LazyUnfoldDictionaryEntry
		{
			private readonly IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> dictionary;
			private TTarget target;
			private UnfoldEntry value;
			private readonly ReferenceTriggerDeclarer<TNode> declarer;

			public LazyUnfoldDictionaryEntry(IDictionary<UnfoldKey<TTarget, TNode>, UnfoldEntry> dictionary, ReferenceTriggerDeclarer<TNode> declarer)
			{
				this.dictionary = dictionary;
				this.declarer = declarer;
			}

			internal void SetValue(UnfoldEntry sharedEntry)
			{
				this.value = sharedEntry;
				// A null target means the target callback has not run yet, so the add is left to
				// SetKey.
				if (this.target != null)
				{
					this.dictionary.Add(new UnfoldKey<TTarget, TNode>(this.target, this.declarer), this.value);
				}
			}

			internal void SetKey(TTarget sharedTarget)
			{
				this.target = sharedTarget;
				if (this.value != null)
				{
					this.dictionary.Add(new UnfoldKey<TTarget, TNode>(this.target, this.declarer), this.value);
				}
			}
		}
	}
}

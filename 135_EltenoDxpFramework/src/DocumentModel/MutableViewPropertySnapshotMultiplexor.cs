using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A version of <see cref="MutableViewPropertySnapshotMultiplexor{T}"/> supporting shared <see cref="FilteredUnfoldManager{T}"/> objects,
	/// which are also temporarily used for new master views. A shared <see cref="MutableViewPropertySnapshotMultiplexor{T}"/> always points
	/// to the view representation of a snapshot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MutableViewPropertySnapshotMultiplexor<T>: SnapshotMultiplexor, IMutablePropertyTriggerHost<T>, ISharedComponent, IMutableViewPropertySnapshotMultiplexor where T : DocumentNode
	{
		#region IMutableViewPropertySnapshotMultiplexor Members
		
		public object CreateFilteredUnfoldManagersOverride()
		{
			// Returns a shallow copy: later adds or removes of keys on this instance do not reach
			// the copy, but the FilteredUnfoldManager objects inside are the same instances.
			return new Dictionary<int, FilteredUnfoldManager<T>>(filteredUnfoldManagerMultiplexor);
		}
		#endregion

		/// <summary>
		/// Keyed by document view id; key 0 holds the entry for the single initial (master) view.
		/// This dictionary is also the lock object for every trigger operation in this class.
		/// </summary>
		readonly Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagerMultiplexor;
		/// <summary>
		/// Used only when not shared; shared instances keep this flag per session in
		/// SessionOverrides, so one session activating triggers does not affect another.
		/// </summary>
		bool areMutablePropertyTriggersActive = false;	// Read and set only under lock

		public MutableViewPropertySnapshotMultiplexor(UndoableCrossReferenceViewProperty<T> liveNode) : base(liveNode)
		{
			filteredUnfoldManagerMultiplexor = new Dictionary<int, FilteredUnfoldManager<T>>();
		}

		#region IMutableViewPropertySnapshotMultiplexor Members

		private bool AreMutablePropertyTriggersActive
		{
			get
			{
				// Return the overridden value if this is shared
				bool areMutablePropertyTriggersActive;
				// A shared instance with no per-session value falls back to the member field.
				if (IsShared && SessionOverrides.CurrentOverrides.TryGetAreMutablePropertyTriggersActiveThreadSafe(this, out areMutablePropertyTriggersActive))
				{
					return areMutablePropertyTriggersActive;
				}

				// Otherwise return the member value
				return this.areMutablePropertyTriggersActive;
			}
			set
			{
				// Set the overridden value if this is a ISharedComponent, otherwise set the member value
				if (IsShared)
				{
					SessionOverrides.CurrentOverrides.SetAreMutablePropertyTriggersActiveThreadSafe(this, value);
					return;
				}

				// Otherwise set the member value
				this.areMutablePropertyTriggersActive = value;				
			}
		}

		/// <summary>
		/// Activate mutable property triggers in the shared unfold managers.
		/// </summary>
		internal void ActivateAndUnfoldMutablePropertyTriggers(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values)
		{
			lock (filteredUnfoldManagerMultiplexor)
			{
				// Activation is not re-entrant: a second call without an intervening
				// FoldMutablePropertyTriggersAndMarkAsInactive throws.
				if (AreMutablePropertyTriggersActive)
				{
					throw new InvalidOperationException("Attempt to activate MutablePropertyTriggers on a MutableViewPropertySnapshotMultiplexor that is already activated.");
				}
				// Set before unfolding, so unfold work done below already sees the triggers as
				// active.
				AreMutablePropertyTriggersActive = true;

				// Shared -> get the unfold manager for the session override mapping(might still be a master view before overrides have been set) or from single initial view
				if (IsShared)
				{
					object filteredUnfoldManagerOverride;
					if (!SessionOverrides.CurrentOverrides.FilteredUnfoldManagersMapping.TryGetValue(this, out filteredUnfoldManagerOverride))
					{
						// For some operations, the master switch is necessary as there is no DocumentView, e.g. import -> only one master document view
						FilteredUnfoldManager<T> singleInitialViewFilteredUnfoldManager = GetSingleInitialViewFilteredUnfoldManager();
						// With no mapping and no single initial view entry, nothing is unfolded,
						// but the flag stays active.
						if (singleInitialViewFilteredUnfoldManager != null)
						{
							ViewPropertyFilteredUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(values, 0, singleInitialViewFilteredUnfoldManager);
						}
					}
					else
					{
						// The mapping stores object; values are produced by
						// CreateFilteredUnfoldManagersOverride, so this cast holds.
						var filteredUnfoldManagers = (Dictionary<int, FilteredUnfoldManager<T>>)filteredUnfoldManagerOverride;
						ViewPropertyFilteredUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(values, filteredUnfoldManagers);
					}				
					return;
				}

				// Not shared -> unfold the property triggers for the filteredUnfoldManager
				ViewPropertyFilteredUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(values, filteredUnfoldManagerMultiplexor);
			}
		}

		/// <summary>
		/// Fold mutable property triggers in the shared unfold managers.
		/// </summary>
		internal void FoldMutablePropertyTriggers(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, DocumentViewKey documentViewKey)
		{
			lock (filteredUnfoldManagerMultiplexor)
			{
				// Not shared -> fold the property triggers for the filteredUnfoldManager
				if (!IsShared)
				{
					// Reads the field, not the property; correct only on this non-shared path
					// where the two agree.
					ViewPropertyFilteredUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(values, documentViewKey, filteredUnfoldManagerMultiplexor, areMutablePropertyTriggersActive);
					return;
				}
				
				// Link != null -> get the unfold manager from the document view
				DocumentView documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentView(0);
				if (documentView != null)
				{
					FilteredUnfoldManager<T> filteredUnfoldManager;
					if (documentViewKey == documentView.DocumentViewKey && TryGetFilteredUnfoldManagerForSingleInitialView(values, documentView, out filteredUnfoldManager))
					{
						// The single-view path is only taken when the view has a non-null value
						// and triggers are active.
						filteredUnfoldManager.UnfoldManager.Fold(Trigger.RemoveInvalidation);
						return;
					}
					
					// Otherwise	-> get the unfold manager for the session override mapping(might still be a master view before overrides have been set) or from single initial view
					object filteredUnfoldManagerOverride;
					// No per-session mapping means nothing was unfolded for this session, so there
					// is nothing to fold.
					if (!SessionOverrides.CurrentOverrides.FilteredUnfoldManagersMapping.TryGetValue(this, out filteredUnfoldManagerOverride)) return;
					var filteredUnfoldManagers = (Dictionary<int, FilteredUnfoldManager<T>>)filteredUnfoldManagerOverride;
					// The property is passed here because the instance is shared, so the
					// per-session override flag is consulted.
					ViewPropertyFilteredUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(values, documentViewKey, filteredUnfoldManagers, AreMutablePropertyTriggersActive);
				}
			}
		}

		/// <summary>
		/// Fold mutable property triggers and mark as inactive.
		/// </summary>
		internal void FoldMutablePropertyTriggersAndMarkAsInactive(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor)
		{
			lock (filteredUnfoldManagerMultiplexor)
			{
				// Not shared -> fold the property triggers for the filteredUnfoldManager
				if (!IsShared) {
					ViewPropertyFilteredUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(valueInfoMultiplexor, filteredUnfoldManagerMultiplexor);
				}
				// Shared -> get the unfold manager for the session override mapping(might still be a master view before overrides have been set) or from single initial view
				else
				{
					object filteredUnfoldManagerOverride;
					if (!SessionOverrides.CurrentOverrides.FilteredUnfoldManagersMapping.TryGetValue(this, out filteredUnfoldManagerOverride))
					{
						// For some operations, the master switch is necessary as there is no DocumentView, e.g. import -> only one master document view
						FilteredUnfoldManager<T> singleInitialViewFilteredUnfoldManager = GetSingleInitialViewFilteredUnfoldManager();
						if (singleInitialViewFilteredUnfoldManager != null)
						{
							ViewPropertyFilteredUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(valueInfoMultiplexor, 0, singleInitialViewFilteredUnfoldManager);
						}
					}
					else
					{
						var filteredUnfoldManagers = (Dictionary<int, FilteredUnfoldManager<T>>)filteredUnfoldManagerOverride;
						ViewPropertyFilteredUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(valueInfoMultiplexor, filteredUnfoldManagers);
					}
				}			
				// Cleared after folding, under the same lock, so a later activation can succeed.
				AreMutablePropertyTriggersActive = false;
			}
		}				

		/// <summary>
		/// Unfold mutable property triggers in the shared unfold managers that match the document view key.
		/// </summary>
		internal void UnfoldMutablePropertyTriggers(T value, DocumentViewKey documentViewKey)
		{			
			lock (filteredUnfoldManagerMultiplexor)
			{
				// Not shared -> unfold the property triggers for the filteredUnfoldManager
				if (!IsShared)
				{
					ViewPropertyFilteredUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(value, documentViewKey, filteredUnfoldManagerMultiplexor, AreMutablePropertyTriggersActive);
					return;
				}

				// Link != null -> get the unfold manager from the document view
				DocumentView documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentView(0);
				if (documentView != null)
				{				
					FilteredUnfoldManager<T> filteredUnfoldManager;
					// Unlike the fold path, no null check on the view value is made before
					// unfolding.
					if (documentViewKey == documentView.DocumentViewKey && TryGetFilteredUnfoldManagerForSingleInitialView(out filteredUnfoldManager))
					{
						filteredUnfoldManager.UnfoldManager.Unfold(value, Trigger.AddInvalidation);
						return;
					}

					// -> otherwise get the unfold manager for the session override mapping(might still be a master view before overrides have been set) or from single initial view
					object filteredUnfoldManagerOverride;
					if (!SessionOverrides.CurrentOverrides.FilteredUnfoldManagersMapping.TryGetValue(this, out filteredUnfoldManagerOverride)) return;				
					var filteredUnfoldManagers = (Dictionary<int, FilteredUnfoldManager<T>>)filteredUnfoldManagerOverride;
					ViewPropertyFilteredUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(value, documentViewKey, filteredUnfoldManagers, AreMutablePropertyTriggersActive);
				}
			}
		}		

		private bool TryGetFilteredUnfoldManagerIfMasterDocumentView(DocumentView documentView, out FilteredUnfoldManager<T> filteredUnfoldManager)
		{
			filteredUnfoldManager = null;
			// Requires both id 0 and an entry at key 0; a master view without an entry falls
			// through to the session mapping.
			return documentView.Id == 0 && filteredUnfoldManagerMultiplexor.TryGetValue(0, out filteredUnfoldManager);
		}

		private bool TryGetFilteredUnfoldManagerForSingleInitialView(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, DocumentView documentView, out FilteredUnfoldManager<T> filteredUnfoldManager)
		{
			// A null value means no triggers were unfolded, so there is nothing to fold in the
			// single view.
			if (ViewPropertyMultiplexor.GetValueInfo(values, documentView).RawGetValue() == null)
			{
				filteredUnfoldManager = null;
				return false;
			}
			return TryGetFilteredUnfoldManagerForSingleInitialView(out filteredUnfoldManager);
		}

		private bool TryGetFilteredUnfoldManagerForSingleInitialView(out FilteredUnfoldManager<T> filteredUnfoldManager)
		{
			filteredUnfoldManager = null;
			// Inactive triggers mean nothing is unfolded, so no manager is returned even when one
			// exists.
			if (AreMutablePropertyTriggersActive)
			{
				filteredUnfoldManager = GetSingleInitialViewFilteredUnfoldManager();
			}
			return filteredUnfoldManager != null;
		}

		/// <summary>
		/// Matches the factory signature of GetOrAdd, so a session copies this instance's managers
		/// the first time it needs them.
		/// </summary>
		private static object CreateFilteredUnfoldManagersOverride(IMutableViewPropertySnapshotMultiplexor mutableViewPropertySnapshotMultiplexor)
		{
			return mutableViewPropertySnapshotMultiplexor.CreateFilteredUnfoldManagersOverride();
		}

		private FilteredUnfoldManager<T> GetSingleInitialViewFilteredUnfoldManager()
		{
			return DocumentView.GetSingleInitialViewEntryOrDefault(filteredUnfoldManagerMultiplexor);
		}

		/// <summary>
		/// Adds an invalidation target to an unfold manager.
		/// Must be called under lock.
		/// </summary>
		public static void AddInvalidation(FilteredUnfoldManager<T> filteredUnfoldManager, bool areMutablePropertyTriggersActive, DocumentView documentView, IMutableProperty<T> mutableProperty, IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer)
		{
			// Create or update invalidation info
			ViewPropertyInvalidationFilter invalidationFilter;
			InvalidationFilterManager invalidationFilterManager = filteredUnfoldManager.InvalidationFilterManager;
			if (!invalidationFilterManager.TryGetInvalidationFilter(target, out invalidationFilter))
			{
				// Create new invalidation info for the given target
				invalidationFilter = new ViewPropertyInvalidationFilter(documentView.Id, target);
				invalidationFilterManager.Add(target, invalidationFilter);
			}
			invalidationFilter.IncreaseOccurenceCount();

			// Unfold declarer for the given invalidation target
			UnfoldManager<ViewPropertyInvalidationFilter, T> unfoldManager = filteredUnfoldManager.UnfoldManager;
			// While inactive, the declarer is only registered; it is unfolded with the current
			// value later, on activation.
			if (areMutablePropertyTriggersActive)
			{
				T value = mutableProperty.RawGetValue();
				filteredUnfoldManager.UnfoldManager.AddAndUnfold(invalidationFilter, declarer, Trigger.AddInvalidation, value);
			}
			else
			{
				unfoldManager.Add(invalidationFilter, declarer);
			}
		}

		/// <summary>
		/// Removes an invalidation target to an unfold manager.
		/// Must be called under lock.
		/// </summary>
		public static void RemoveInvalidation(FilteredUnfoldManager<T> filteredUnfoldManager, bool areMutablePropertyTriggersActive, IMutableProperty<T> mutableProperty, IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer)
		{
			// Read before the filter changes; folding is skipped when there is no value, since
			// nothing was unfolded for it.
			bool containsValues = mutableProperty.RawGetValue() != null;

			// Get invalidation info for the given target
			InvalidationFilterManager invalidationFilterManager = filteredUnfoldManager.InvalidationFilterManager;
			ViewPropertyInvalidationFilter invalidationFilter;
			// Every remove must pair with an earlier AddInvalidation for the same target in this
			// manager.
			if (!invalidationFilterManager.TryGetInvalidationFilter(target, out invalidationFilter))
			{
				throw new InvalidOperationException("Invalidation filter not found.");
			}
			// The filter is dropped only when its count reaches zero, so each add needs exactly
			// one remove.
			if (invalidationFilter.DecreaseOccurenceCount())
			{
				invalidationFilterManager.Remove(target);
			}

			// Fold declarer for the given invalidation target
			filteredUnfoldManager.UnfoldManager.Remove(invalidationFilter, declarer, /*action*/ (Trigger trigger, ViewPropertyInvalidationFilter threadSafeInvalidationTarget) =>
			{
				trigger.RemoveRuntimePropertyValueDependencies(threadSafeInvalidationTarget);
			}, areMutablePropertyTriggersActive && containsValues);
		}

		public override void Share(SharedComponentFactory sharedComponentFactory)
		{
			base.Share(sharedComponentFactory);
			
			FilteredUnfoldManager<T> filteredUnfoldManager;
			// Only the single initial view entry takes part in sharing; any other entries are left
			// as they are.
			if (DocumentView.TryGetSingleInitialViewEntry(filteredUnfoldManagerMultiplexor, out filteredUnfoldManager))
			{
				// The callback swaps the key 0 entry for the instance the factory hands back.
				sharedComponentFactory.Get(filteredUnfoldManager, value => filteredUnfoldManagerMultiplexor[0] = value);
			}
		}

		public override void UnShare(SharedComponentFactory sharedComponentFactory)
		{
			base.UnShare(sharedComponentFactory);

			FilteredUnfoldManager<T> filteredUnfoldManager;
			if (DocumentView.TryGetSingleInitialViewEntry(filteredUnfoldManagerMultiplexor, out filteredUnfoldManager))
			{
				sharedComponentFactory.Get(filteredUnfoldManager, value => filteredUnfoldManagerMultiplexor[0] = value);
			}			
		}

		#endregion

		#region IMutablePropertyTriggerHost<T> Members

		internal IMutableProperty<T> MutableProperty
		{
			get
			{
				// Null if the live node does not implement IMutableProperty<T>; the members below
				// would then throw.
				return LiveNode as IMutableProperty<T>;
			}
		}

		public void AddExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			MutableProperty.AddExternal(target, declarer);
		}

		public void AddInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			MutableProperty.AddInternal(target, declarer);
		}

		public void AddInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer)
		{			
			// The view is resolved before taking the lock, from the current session's overrides.
			DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();

			lock (filteredUnfoldManagerMultiplexor)
			{
				// Live -> add invalidation				
				if (!IsShared) {
					ViewPropertyFilteredUnfoldManagerMultiplexor.AddInvalidation(filteredUnfoldManagerMultiplexor, AreMutablePropertyTriggersActive, documentView, MutableProperty, target, declarer);
				}
				// Shared
				else
				{
					// Master view? -> add to the shared object
					FilteredUnfoldManager<T> filteredUnfoldManager;	
					// Master view writes go to the shared manager at key 0; all other views get a
					// per-session copy made on first use.
					if (TryGetFilteredUnfoldManagerIfMasterDocumentView(documentView, out filteredUnfoldManager))
					{
						AddInvalidation(filteredUnfoldManager, AreMutablePropertyTriggersActive, documentView, MutableProperty, target, declarer);
					}
					// Session override -> add to the overriden shared object for the associated document view
					else
					{
						ViewPropertyFilteredUnfoldManagerMultiplexor.AddInvalidation((Dictionary<int, FilteredUnfoldManager<T>>)SessionOverrides.CurrentOverrides.FilteredUnfoldManagersMapping.GetOrAdd(this, CreateFilteredUnfoldManagersOverride), AreMutablePropertyTriggersActive, documentView, MutableProperty, target, declarer);
					}
				}
			}
		}

		public void RemoveExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			MutableProperty.RemoveExternal(target, declarer);
		}

		public void RemoveInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<T> declarer)
		{
			MutableProperty.RemoveInternal(target, declarer);
		}

		public void RemoveInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer)
		{
			DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();			

			lock (filteredUnfoldManagerMultiplexor)
			{
				if (!IsShared)
				{
					// Live -> remove invalidation				
					ViewPropertyFilteredUnfoldManagerMultiplexor.RemoveInvalidation(filteredUnfoldManagerMultiplexor, AreMutablePropertyTriggersActive, documentView, MutableProperty, target, declarer);
					return;
				}

				// Shared -> Master view?
				FilteredUnfoldManager<T> filteredUnfoldManager;
				if (TryGetFilteredUnfoldManagerIfMasterDocumentView(documentView, out filteredUnfoldManager))
				{
					RemoveInvalidation(filteredUnfoldManager, AreMutablePropertyTriggersActive, MutableProperty, target, declarer);
					return;
				}

				// Shared -> Session override
				ViewPropertyFilteredUnfoldManagerMultiplexor.RemoveInvalidation((Dictionary<int, FilteredUnfoldManager<T>>)SessionOverrides.CurrentOverrides.FilteredUnfoldManagersMapping.GetOrAdd(this, CreateFilteredUnfoldManagersOverride), AreMutablePropertyTriggersActive, documentView, MutableProperty, target, declarer);				
			}
		}

		/// <summary>
		/// This instance serves both shared and unshared use; per-session state lives in
		/// SessionOverrides, not in a copy.
		/// </summary>
		public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
		{
			return this;
		}

		public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
		{
			return this;
		}

		public void RemoveSessionOverrides()
		{
		}

		#endregion
	}
}

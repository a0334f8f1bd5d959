namespace Elteno.Dxp.Framework.DocumentModel.State
{
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Framework.Commands;
	using Elteno.Dxp.Framework.DocumentModel.Snapshots;
	using Elteno.Dxp.Framework.DocumentModel.Triggers;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents state shared between a number of properties with the same value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SharedUndoableCrossReferenceViewPropertyNodeState<T> :
		SharedNodeState,
		ISharedUndoableCrossReferenceViewPropertyNodeState,
		IUndoableCrossReferenceViewPropertyNodeState<T>,
		IDocumentViewValueCollection<T>
		where T : DocumentNode
	{
		/// <summary>
		/// Indicates whether the master document is listening for effects of sharing.
		/// </summary>
		private readonly bool masterDocumentAreMutablePropertyTriggersActive;

		/// <summary>
		/// Unfold manager with external triggers from the master document.
		/// </summary>
		private UnfoldManager<ExternalEventHandlerConnection, T> masterDocumentExternalUnfoldManager;

		/// <summary>
		/// Unfold manager with internal triggers from the master document.
		/// </summary>
		private UnfoldManager<InternalEventHandlerConnection, T> masterDocumentInternalUnfoldManager;

		/// <summary>
		/// Value holder for value from master document.
		/// </summary>
		private ViewPropertyValueInfo<T> masterDocumentValueInfo;

		/// <summary>
		/// Initializes a new instance of the <see cref="SharedUndoableCrossReferenceViewPropertyNodeState{T}"/> class.
		/// </summary>
		/// <param name="attachedUndoableCrossReferenceViewPropertyNodeState">Source data.</param>
		/// <param name="sharedComponentFactory">Used to track shared components that are referenced individually by this instance.</param>
		public SharedUndoableCrossReferenceViewPropertyNodeState(
			AttachedUndoableCrossReferenceViewPropertyNodeState<T> attachedUndoableCrossReferenceViewPropertyNodeState,
			SharedComponentFactory sharedComponentFactory)
			: base(attachedUndoableCrossReferenceViewPropertyNodeState, sharedComponentFactory)
		{
			// These shared components are assigned through the factory callbacks, not directly.
			// Code in this constructor must not assume the fields are already set when it returns
			// from Get.
			sharedComponentFactory.Get(
				attachedUndoableCrossReferenceViewPropertyNodeState.GetSingleViewValueInfo(),
				valInfo => { this.masterDocumentValueInfo = valInfo; });
			// This captures the attached state's flag once and never changes it afterwards. Later
			// changes go through the session override in the property setter.
			this.masterDocumentAreMutablePropertyTriggersActive =
				attachedUndoableCrossReferenceViewPropertyNodeState.AreMutablePropertyTriggersActive;
			sharedComponentFactory.Get(
				attachedUndoableCrossReferenceViewPropertyNodeState.GetSingleViewInternalUnfoldManager(),
				value => { this.masterDocumentInternalUnfoldManager = value; });
			sharedComponentFactory.Get(
				attachedUndoableCrossReferenceViewPropertyNodeState.GetSingleViewExternalUnfoldManager(),
				value => { this.masterDocumentExternalUnfoldManager = value; });
		}

		/// <summary>
		/// Gets or sets a value indicating whether the property triggers are active.
		/// </summary>
		public bool AreMutablePropertyTriggersActive
		{
			get
			{
				bool value;
				// A session override wins over the master value. Without one, the value is the
				// flag captured when this shared state was created.
				if (SessionOverrides.CurrentOverrides.AreMutablePropertyTriggersActiveMapping.TryGetValue(this, out value))
				{
					return value;
				}
				else
				{
					return this.masterDocumentAreMutablePropertyTriggersActive;
				}
			}
			set
			{
				// The setter only writes the session mapping, so the master flag stays as it was
				// for other sessions.
				SessionOverrides.CurrentOverrides.AreMutablePropertyTriggersActiveMapping[this] = value;
			}
		}

		/// <summary>
		/// Gets a value indicating if mutable property triggers are active for the master document.
		/// </summary>
		public bool MasterDocumentAreMutablePropertyTriggersActive
		{
			get
			{
				return this.masterDocumentAreMutablePropertyTriggersActive;
			}
		}

		/// <summary>
		/// Gets an unfold manager for the master document.
		/// </summary>
		public UnfoldManager<ExternalEventHandlerConnection, T> MasterDocumentExternalUnfoldManager
		{
			get
			{
				return this.masterDocumentExternalUnfoldManager;
			}
		}

		/// <summary>
		/// Gets an unfold manager for the master document.
		/// </summary>
		public UnfoldManager<InternalEventHandlerConnection, T> MasterDocumentInternalUnfoldManager
		{
			get
			{
				return this.masterDocumentInternalUnfoldManager;
			}
		}

		/// <summary>
		/// Gets a value info for the master document.
		/// </summary>
		public ViewPropertyValueInfo<T> MasterDocumentValueInfo
		{
			get
			{
				return this.masterDocumentValueInfo;
			}
		}

		/// <summary>
		/// Activates and unfolds the mutable property triggers.
		/// </summary>
		/// <param name="property">Property.</param>
		public void ActivateAndUnfoldMutablePropertyTriggers(UndoableCrossReferenceViewProperty<T> property)
		{
			if (this.AreMutablePropertyTriggersActive)
			{
				// The method throws before anything is changed, so a second activation leaves
				// triggers and flags untouched.
				throw new InvalidOperationException("Attempt to activate a MutablePropertyTriggerManager that is already activated.");
			}

			this.AreMutablePropertyTriggersActive = true;
			// External and internal triggers are unfolded before the snapshot multiplexor is
			// activated. Both use per-view managers when this session has them, and otherwise the
			// master managers.
			this.UnfoldMutablePropertyTriggers(
				SessionOverrides.CurrentOverrides.ExternalUnfoldManagersMapping,
				this.masterDocumentExternalUnfoldManager,
				Trigger.AddExternal);
			this.UnfoldMutablePropertyTriggers(
				SessionOverrides.CurrentOverrides.InternalUnfoldManagersMapping,
				this.masterDocumentInternalUnfoldManager,
				Trigger.AddInternal);
			MutableViewPropertySnapshotMultiplexor<T> snapMpx =
				(MutableViewPropertySnapshotMultiplexor<T>)property.NodeInternals.SnapshotMultiplexor;
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMpx;
			// Without an override, all views share the master value, so a single-entry multiplexor
			// built from the master value info stands for every view.
			if (!this.TryGetValueMultiplexorOverride(out valueInfoMpx))
			{
				valueInfoMpx = ViewPropertyMultiplexor.CreateValueInfoMultiplexor(
					this.masterDocumentValueInfo);
			}

			snapMpx.ActivateAndUnfoldMutablePropertyTriggers(valueInfoMpx);
		}

		/// <summary>
		/// Adds an external event.
		/// </summary>
		/// <param name="dependant">Dependant.</param>
		/// <param name="declarer">Declarer.</param>
		public void AddExternalEvent(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.AddEvent(
				dependant,
				declarer,
				SessionOverrides.CurrentOverrides.ExternalUnfoldManagersMapping,
				this.masterDocumentExternalUnfoldManager,
				Trigger.AddExternal);
		}

		/// <summary>
		/// Adds an internal event.
		/// </summary>
		/// <param name="dependant">Dependant.</param>
		/// <param name="declarer">Declarer.</param>
		public void AddInternalEvent(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.AddEvent(
				dependant,
				declarer,
				SessionOverrides.CurrentOverrides.InternalUnfoldManagersMapping,
				this.masterDocumentInternalUnfoldManager,
				Trigger.AddInternal);
		}

		/// <summary>
		/// Creates a new attached state corresponding to this detached node state.
		/// </summary>
		/// <param name="sharedComponentFactory">Used to track shared components that are referenced individually by this instance.</param>
		/// <returns>A new state.</returns>
		public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// This counts the transition back from shared to attached state.
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
			return new AttachedUndoableCrossReferenceViewPropertyNodeState<T>(this, sharedComponentFactory);
		}

		/// <summary>
		/// Creates a new detached state equal to this state.
		/// </summary>
		/// <returns>A new state.</returns>
		public override NodeState CreateDetachedNodeState()
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (this.TryGetValueMultiplexorOverride(out mpx))
			{
				ImmutableDictionary<int, T> vMpx = ViewPropertyMultiplexor.CreateValueMultiplexor(mpx);
				return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(this.Owner, vMpx);
			}
			else
			{
				// Without an override, the detached state gets one shared value for all views,
				// taken from the master value.
				ImmutableDictionary<int, T> vMpx =
					ViewPropertyMultiplexor.CreateValueMultiplexor(this.masterDocumentValueInfo.RawGetValue());
				return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(this.Owner, vMpx);
			}
		}

		/// <summary>
		/// Folds the mutable property triggers and marks them as inactive.
		/// </summary>
		/// <param name="property">Property.</param>
		public void FoldMutablePropertyTriggersAndMarkAsInactive(UndoableCrossReferenceViewProperty<T> property)
		{
			this.FoldMutablePropertyTriggers(
				SessionOverrides.CurrentOverrides.ExternalUnfoldManagersMapping,
				this.masterDocumentExternalUnfoldManager,
				Trigger.RemoveExternal);
			this.FoldMutablePropertyTriggers(
				SessionOverrides.CurrentOverrides.InternalUnfoldManagersMapping,
				this.masterDocumentInternalUnfoldManager,
				Trigger.RemoveInternal);
			// This check comes after the fold calls above, so the folds have already run when it
			// throws.
			if (!this.AreMutablePropertyTriggersActive)
			{
				throw ExceptionHelper.InvalidOperation(
					"Attempt to inactivate a mutable property triggers when they are already inactive. Node: {0}, property: {1}",
					property.NodeInternals.Owner.GetType().Name,
					property.UndoableNodeBaseInternals.PropertyName);
			}

			this.AreMutablePropertyTriggersActive = false;
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMpx;
			if (!this.TryGetValueMultiplexorOverride(out valueInfoMpx))
			{
				valueInfoMpx = ViewPropertyMultiplexor.CreateValueInfoMultiplexor(
					this.masterDocumentValueInfo);
			}

			((MutableViewPropertySnapshotMultiplexor<T>)property.NodeInternals.SnapshotMultiplexor)
				.FoldMutablePropertyTriggersAndMarkAsInactive(valueInfoMpx);
		}

		/// <summary>
		/// Gets a new multiplexor of snapshot value info providing snapshot values for all views.
		/// </summary>
		/// <returns>The new multiplexor.</returns>
		public ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>>
			GetSnapshotValueInfoMultiplexor()
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (this.TryGetValueMultiplexorOverride(out mpx))
			{
				return UndoableCrossReferenceViewPropertyMultiplexor.CreateSnapshotValueInfoMultiplexor(mpx);
			}
			else
			{
				T value = this.masterDocumentValueInfo.RawGetValue();
				return SnapshotViewPropertyMultiplexor.Create(
					new SnapshotViewPropertyValueInfo<SnapshotMultiplexor>(
						value == null ? null : value.NodeInternals.SnapshotMultiplexor,
						this.masterDocumentValueInfo.ValiditySpan));
			}
		}

		/// <summary>
		/// Returns a new multiplexor of all valid values and associated validity spans for all views.
		/// </summary>
		/// <returns>The new multiplexor.</returns>
		public ImmutableDictionary<int, T> GetValueMultiplexor()
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (!this.TryGetValueMultiplexorOverride(out mpx))
			{
				return ViewPropertyMultiplexor.CreateValueMultiplexor(this.masterDocumentValueInfo.RawGetValue());
			}
			else
			{
				return ViewPropertyMultiplexor.CreateValueMultiplexor(mpx);
			}
		}

		/// <summary>
		/// Return true if the value now contained in this instance is different from the last time OverrideInstance for any view.
		/// </summary>
		/// <param name="allViews">Indicates whether the status should be set for all documents view.</param>
		/// <returns>True if changed.</returns>
		public bool HasChanged(bool allViews)
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (!this.TryGetValueMultiplexorOverride(out mpx))
			{
				// Without an override, the session has never set a value, so nothing counts as
				// changed for any view.
				return false;
			}

			if (allViews)
			{
				return ViewPropertyMultiplexor.HasSharedChangedForAnyView(mpx);
			}
			else
			{
				// Only the current view is checked when allViews is false.
				DocumentViewKey currentViewKey = DocumentView.Current.DocumentViewKey;
				return ViewPropertyMultiplexor.HasSharedChanged(mpx, currentViewKey);
			}
		}

		/// <summary>
		/// React to detach of referenced node.
		/// </summary>
		/// <param name="property">Property.</param>
		/// <param name="documentNode">Document node.</param>
		public void ReactToDetachOfReferencedNode(
			UndoableCrossReferenceViewProperty<T> property,
			DocumentNode documentNode)
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMpx;
			if (this.TryGetValueMultiplexorOverride(out valueInfoMpx))
			{
				UndoableCrossReferenceViewPropertyMultiplexor.ReactToDetachOfReferencedNode(
					valueInfoMpx,
					property,
					documentNode);
			}
			else
			{
				// Reference equality is used, so only the exact detached instance clears the
				// property. In the override branch, each view's value is checked by the
				// multiplexor helper instead.
				if (object.ReferenceEquals(this.masterDocumentValueInfo.RawGetValue(), documentNode))
				{
					// Every document view gets its own SetCommand, with null as the new value and
					// the detached node as the old value, so each view's clear can be undone.
					foreach (DocumentView view in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.AllDocumentViews)
					{
						// The id is read into a local before the delegate, so each delegate
						// carries the id of its own view.
						int viewId = view.DocumentViewKey.Id;
						// DocumentView.Use runs the command with that view as the current one,
						// because the command and its trigger handling read the current view.
						DocumentView.Use(view, delegate
						{
							property.NodeInternals.ExecuteCommand(
								new UndoableCrossReferenceViewProperty<T>.SetCommand(property, null, (T)documentNode, viewId));
						});
					}
				}
			}
		}

		/// <summary>
		/// Removes an external event.
		/// </summary>
		/// <param name="dependant">Dependant.</param>
		/// <param name="declarer">Declarer.</param>
		public void RemoveExternalEvent(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.RemoveEvent(
				dependant,
				declarer,
				SessionOverrides.CurrentOverrides.ExternalUnfoldManagersMapping,
				this.masterDocumentExternalUnfoldManager,
				Trigger.RemoveExternal);
		}

		/// <summary>
		/// Removes an internal event.
		/// </summary>
		/// <param name="dependant">Dependant.</param>
		/// <param name="declarer">Declarer.</param>
		public void RemoveInternalEvent(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			this.RemoveEvent(
				dependant,
				declarer,
				SessionOverrides.CurrentOverrides.InternalUnfoldManagersMapping,
				this.masterDocumentInternalUnfoldManager,
				Trigger.RemoveInternal);
		}

		/// <summary>
		/// Perform a search for the value of the selected document view or its ancestors,
		/// or if there is no selected document view, the value from the master document.
		/// </summary>
		/// <param name="documentView">Document view key.</param>
		/// <returns>The value.</returns>
		public T SearchForValue(DocumentView documentView)
		{
			return this.GetValueInfo(documentView).RawGetValue();
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMpx;
			if (!this.TryGetValueMultiplexorOverride(out valueInfoMpx))
			{
				T node = this.masterDocumentValueInfo.RawGetValue();
				// A null value points at no node, so there is no back-reference to add. The same
				// applies in RemoveBackwardsPointers.
				if (node != null)
				{
					node.DocumentNodeInternals.AddBackwardsPointerToCrossReference(property);
				}
			}
			else
			{
				UndoableCrossReferenceViewPropertyMultiplexor.AddBackwardsPointers(
					valueInfoMpx,
					property);
			}
		}

		public T GetValue()
		{
			// GetValue goes through the value info's GetValue, whereas RawGetValue reads the raw
			// stored value.
			return this.GetValueInfo().GetValue();
		}

		public T RawGetValue()
		{
			// This uses the current view, or the default one when no view is selected. So the
			// result can differ between calls made under different current views.
			DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
			return this.SearchForValue(documentView);
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (!this.TryGetValueMultiplexorOverride(out mpx))
			{
				T node = this.masterDocumentValueInfo.RawGetValue();
				if (node != null)
				{
					node.DocumentNodeInternals.RemoveBackwardsPointerToCrossReference(property);
				}
			}
			else
			{
				UndoableCrossReferenceViewPropertyMultiplexor.RemoveBackwardsPointers(
					mpx,
					property);
			}
		}

		public void SetValue(UndoableCrossReferenceViewProperty<T> property, T newValue, DocumentViewKey documentViewKey)
		{
			// Triggers are folded here, while the old value is still in place, because the fold
			// looks up each view's current value through SearchForValue. After the new value is
			// stored, line 486 unfolds triggers for it. Reversing this order would fold triggers
			// for the new value and leave the old value's triggers active.
			this.FoldMutablePropertyTriggers(property, documentViewKey);
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> vcMpx;
			if (this.TryGetValueMultiplexorOverride(out vcMpx))
			{
				bool isEditable = true;
				ImmutableDictionary<int, ViewPropertyValueInfo<T>> newMpx =
					UndoableCrossReferenceViewPropertyMultiplexor.SetValue(
						vcMpx,
						property,
						newValue,
						documentViewKey,
						ref isEditable);
				// An existing session override is replaced by the new multiplexor that SetValue
				// returns. The master value info is never written here.
				SessionOverrides.CurrentOverrides.UndoableCrossReferenceViewPropertyValueMultiplexorMapping[this] =
					newMpx;
			}
			else
			{
				// This is the first write in this session. The master value info is turned into a
				// multiplexor and changed, and the result is stored as the override. From then on,
				// every read in the session goes through the override branch.
				ImmutableDictionary<int, ViewPropertyValueInfo<T>> viMpx =
					ViewPropertyMultiplexor.CreateValueInfoMultiplexor(
						this.masterDocumentValueInfo);
				bool isEditable = true;
				ImmutableDictionary<int, ViewPropertyValueInfo<T>> newMpx =
					UndoableCrossReferenceViewPropertyMultiplexor.SetValue(
						viMpx,
						property,
						newValue,
						documentViewKey,
						ref isEditable);
				SessionOverrides.CurrentOverrides.UndoableCrossReferenceViewPropertyValueMultiplexorMapping[this] =
					newMpx;
			}

			this.UnfoldMutablePropertyTriggers(property, newValue, documentViewKey);
		}

		public void RestoreValiditySpan(DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (!this.TryGetValueMultiplexorOverride(out mpx))
			{
				// A validity span can only be restored on a session override. Calling this before
				// any SetValue in the session throws.
				throw new InvalidOperationException();
			}

			ViewPropertyMultiplexor.RestoreValiditySpan(
				documentViewKey,
				validitySpan,
				mpx);
		}

		/// <summary>
		/// Fold the mutable property triggers of the selected document view.
		/// </summary>
		/// <typeparam name="TTarget">Target type.</typeparam>
		/// <param name="nodeState">Property node state.</param>
		/// <param name="unfoldManagersMapping">Unfold managers mapping.</param>
		/// <param name="unfoldManager">Unfold manager.</param>
		/// <param name="documentViewId">Document view id.</param>
		/// <param name="triggerAction">Trigger action.</param>
		private static void FoldMutablePropertyTriggers<TTarget>(
			ISharedUndoableCrossReferenceViewPropertyNodeState nodeState,
			Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> unfoldManagersMapping,
			UnfoldManager<TTarget, T> unfoldManager,
			int documentViewId,
			TriggerAction<TTarget> triggerAction)
			where TTarget : ITriggerTarget, ISharedComponent
		{
			object managersObject;
			if (unfoldManagersMapping.TryGetValue(nodeState, out managersObject))
			{
				Dictionary<int, UnfoldManager<TTarget, T>> unfoldManagers =
					(Dictionary<int, UnfoldManager<TTarget, T>>)managersObject;
				ViewPropertyUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(
					unfoldManagers,
					documentViewId,
					triggerAction);
			}
			else
			{
				// Without a per-view mapping, only view 0 has managers, namely the master ones.
				// Other view ids, or a missing master manager, are ignored.
				if (documentViewId == 0 && unfoldManager != null)
				{
					unfoldManager.Fold(triggerAction);
				}
			}
		}

		/// <summary>
		/// Unfold the mutable property triggers of the selected document view.
		/// </summary>
		/// <typeparam name="TTarget">Target type.</typeparam>
		/// <param name="nodeState">Property node state.</param>
		/// <param name="unfoldManagersMapping">Unfold managers mapping.</param>
		/// <param name="unfoldManager">Unfold manager.</param>
		/// <param name="documentViewId">Document view id.</param>
		/// <param name="value">Value.</param>
		/// <param name="triggerAction">Trigger action.</param>
		private static void UnfoldMutablePropertyTriggers<TTarget>(
			ISharedUndoableCrossReferenceViewPropertyNodeState nodeState,
			Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> unfoldManagersMapping,
			UnfoldManager<TTarget, T> unfoldManager,
			int documentViewId,
			T value,
			TriggerAction<TTarget> triggerAction)
			where TTarget : ITriggerTarget, ISharedComponent
		{
			object managersObject;
			if (unfoldManagersMapping.TryGetValue(nodeState, out managersObject))
			{
				Dictionary<int, UnfoldManager<TTarget, T>> unfoldManagers =
					(Dictionary<int, UnfoldManager<TTarget, T>>)managersObject;
				ViewPropertyUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(
					unfoldManagers,
					documentViewId,
					value,
					triggerAction);
			}
			else
			{
				// This follows the same rule as the fold: without a per-view mapping, only view 0
				// with a master manager unfolds.
				if (documentViewId == 0 && unfoldManager != null)
				{
					unfoldManager.Unfold(value, triggerAction);
				}
			}
		}

		/// <summary>
		/// Adds an event.
		/// </summary>
		/// <typeparam name="TTarget">Target type.</typeparam>
		/// <param name="dependant">Dependant.</param>
		/// <param name="declarer">Declarer.</param>
		/// <param name="unfoldManagersMapping">Unfold managers mapping.</param>
		/// <param name="unfoldManager">Unfold manager.</param>
		/// <param name="triggerAction">Trigger action.</param>
		private void AddEvent<TTarget>(
			TTarget dependant,
			ReferenceTriggerDeclarer<T> declarer,
			Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> unfoldManagersMapping,
			UnfoldManager<TTarget, T> unfoldManager,
			TriggerAction<TTarget> triggerAction)
			where TTarget : ITriggerTarget, ISharedComponent
		{
			DocumentView currentView = DocumentView.Current;
			object managersObject;
			if (unfoldManagersMapping.TryGetValue(this, out managersObject))
			{
				Dictionary<int, UnfoldManager<TTarget, T>> unfoldManagers =
					(Dictionary<int, UnfoldManager<TTarget, T>>)managersObject;
				ViewPropertyUnfoldManagerMultiplexor.AddEvent(
					this,
					currentView,
					unfoldManagers,
					this.AreMutablePropertyTriggersActive,
					dependant,
					declarer,
					triggerAction);
			}
			else
			{
				if (unfoldManager != null)
				{
					// View 0 without a mapping can use the master manager directly, with no
					// per-view dictionary.
					if (currentView.Id == 0)
					{
						unfoldManager.AddForDocumentView(
							this,
							currentView,
							this.AreMutablePropertyTriggersActive,
							dependant,
							declarer,
							triggerAction);
					}
					else
					{
						// For any other view, a per-view dictionary is created, seeded with the
						// master manager under key 0, and registered for this state. Later adds
						// and removes then take the mapping branch.
						Dictionary<int, UnfoldManager<TTarget, T>> managers =
							new Dictionary<int, UnfoldManager<TTarget, T>>();
						managers.Add(0, unfoldManager);
						unfoldManagersMapping.Add(this, managers);
						ViewPropertyUnfoldManagerMultiplexor.AddEvent(
							this,
							currentView,
							managers,
							this.AreMutablePropertyTriggersActive,
							dependant,
							declarer,
							triggerAction);
					}
				}
				else
				{
					// With no master manager there is nothing to seed, so the per-view dictionary
					// starts empty.
					Dictionary<int, UnfoldManager<TTarget, T>> managers =
						new Dictionary<int, UnfoldManager<TTarget, T>>();
					unfoldManagersMapping.Add(this, managers);
					ViewPropertyUnfoldManagerMultiplexor.AddEvent(
						this,
						currentView,
						managers,
						this.AreMutablePropertyTriggersActive,
						dependant,
						declarer,
						triggerAction);
				}
			}
		}

		/// <summary>
		/// Folds the mutable property triggers.
		/// </summary>
		/// <param name="property">Property.</param>
		/// <param name="documentViewKey">Document view key.</param>
		private void FoldMutablePropertyTriggers(
			UndoableCrossReferenceViewProperty<T> property,
			DocumentViewKey documentViewKey)
		{
			if (this.AreMutablePropertyTriggersActive)
			{
				// Only views at or below the changed view key are folded, because views above it
				// keep their value.
				foreach (DocumentView view in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.DocumentViews)
				{
					if (view.IsDescendantOf(documentViewKey))
					{
						T value = this.SearchForValue(view);
						// A null value has no triggers unfolded, so there is nothing to fold.
						if (value != null)
						{
							int viewId = view.Id;

							FoldMutablePropertyTriggers(
								this,
								SessionOverrides.CurrentOverrides.ExternalUnfoldManagersMapping,
								this.masterDocumentExternalUnfoldManager,
								viewId,
								Trigger.RemoveExternal);
							FoldMutablePropertyTriggers(
								this,
								SessionOverrides.CurrentOverrides.InternalUnfoldManagersMapping,
								this.masterDocumentInternalUnfoldManager,
								viewId,
								Trigger.RemoveInternal);
						}
					}
				}
			}

			// The snapshot multiplexor is folded even when the triggers are inactive.
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMpx;
			if (!this.TryGetValueMultiplexorOverride(out valueMpx))
			{
				valueMpx = ViewPropertyMultiplexor.CreateValueInfoMultiplexor(
					this.masterDocumentValueInfo);
			}

			((MutableViewPropertySnapshotMultiplexor<T>)property.NodeInternals.SnapshotMultiplexor)
				.FoldMutablePropertyTriggers(valueMpx, documentViewKey);
		}

		/// <summary>
		/// Folds the mutable property triggers.
		/// </summary>
		/// <typeparam name="TTarget">Target type.</typeparam>
		/// <param name="unfoldManagersMapping">Unfold managers mapping.</param>
		/// <param name="unfoldManager">Unfold manager.</param>
		/// <param name="triggerAction">Trigger action.</param>
		private void FoldMutablePropertyTriggers<TTarget>(
			Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> unfoldManagersMapping,
			UnfoldManager<TTarget, T> unfoldManager,
			TriggerAction<TTarget> triggerAction)
			where TTarget : ITriggerTarget, ISharedComponent
		{
			object managersObject;
			if (unfoldManagersMapping.TryGetValue(this, out managersObject))
			{
				Dictionary<int, UnfoldManager<TTarget, T>> unfoldManagers =
					(Dictionary<int, UnfoldManager<TTarget, T>>)managersObject;
				ViewPropertyUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(this, unfoldManagers, triggerAction);
			}
			else
			{
				if (unfoldManager != null)
				{
					// Without a mapping, the master manager is handled as view 0.
					ViewPropertyUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(this, 0, unfoldManager, triggerAction);
				}
			}
		}

		/// <summary>
		/// Get the value info from the supplied document view.
		/// </summary>
		/// <param name="documentView">Document view key.</param>
		/// <returns>Value info.</returns>
		private ViewPropertyValueInfo<T> GetValueInfo(DocumentView documentView)
		{
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> mpx;
			if (!this.TryGetValueMultiplexorOverride(out mpx))
			{
				// With no override, every view reads the master value info, whatever the view or
				// its ancestors.
				return this.masterDocumentValueInfo;
			}

			return ViewPropertyMultiplexor.GetValueInfo(mpx, documentView);
		}

		/// <summary>
		/// Get the value info from the currently selected document view or its nearest ancestor document view,
		/// or if there is no selected document view either, the value from the master document.
		/// </summary>
		/// <returns>Value info.</returns>
		private ViewPropertyValueInfo<T> GetValueInfo()
		{
			DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
			return this.GetValueInfo(documentView);
		}

		/// <summary>
		/// Removes an event.
		/// </summary>
		/// <typeparam name="TTarget">Target type.</typeparam>
		/// <param name="dependant">Dependant.</param>
		/// <param name="declarer">Declarer.</param>
		/// <param name="unfoldManagersMapping">Unfold managers mapping.</param>
		/// <param name="unfoldManager">Unfold manager.</param>
		/// <param name="triggerAction">Trigger action.</param>
		private void RemoveEvent<TTarget>(
			TTarget dependant,
			ReferenceTriggerDeclarer<T> declarer,
			Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> unfoldManagersMapping,
			UnfoldManager<TTarget, T> unfoldManager,
			TriggerAction<TTarget> triggerAction)
			where TTarget : ITriggerTarget, ISharedComponent
		{
			DocumentView currentView = DocumentView.Current;
			object managersObject;
			if (unfoldManagersMapping.TryGetValue(this, out managersObject))
			{
				Dictionary<int, UnfoldManager<TTarget, T>> unfoldManagers =
					(Dictionary<int, UnfoldManager<TTarget, T>>)managersObject;
				ViewPropertyUnfoldManagerMultiplexor.RemoveEvent(
					this,
					currentView,
					unfoldManagers,
					this.AreMutablePropertyTriggersActive,
					dependant,
					declarer,
					triggerAction);
			}
			else
			{
				// Without a per-view mapping, only view 0 can hold triggers, so a removal from
				// another view has nothing to remove.
				if (currentView.Id != 0)
				{
					throw ExceptionHelper.InvalidOperation(
						"Attempt to remove a mutable property trigger that does not exist.");
				}

				// This assumes a master manager exists; with a null one this call throws.
				unfoldManager.RemoveForDocumentView(
					this, currentView, this.AreMutablePropertyTriggersActive, dependant, declarer, triggerAction);
			}
		}

		/// <summary>
		/// Tries to get the value info multiplexor override.
		/// </summary>
		/// <param name="multiplexor">Multiplexor.</param>
		/// <returns>True if successful.</returns>
		private bool TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> multiplexor)
		{
			object objectMultiplexor;
			if (!SessionOverrides.CurrentOverrides.UndoableCrossReferenceViewPropertyValueMultiplexorMapping.TryGetValue(this,
				out objectMultiplexor))
			{
				multiplexor = null;
				return false;
			}
			else
			{
				// The mapping is keyed by this instance and stores the override as object, so the
				// cast relies on only this class writing that entry.
				multiplexor = (ImmutableDictionary<int, ViewPropertyValueInfo<T>>)objectMultiplexor;
				return true;
			}
		}

		/// <summary>
		/// Unfold the mutable property triggers of the selected document view.
		/// </summary>
		/// <typeparam name="TTarget">Target type.</typeparam>
		/// <param name="unfoldManagersMapping">Unfold managers mapping.</param>
		/// <param name="unfoldManager">Unfold manager.</param>
		/// <param name="triggerAction">Trigger action.</param>
		private void UnfoldMutablePropertyTriggers<TTarget>(
			Dictionary<ISharedUndoableCrossReferenceViewPropertyNodeState, object> unfoldManagersMapping,
			UnfoldManager<TTarget, T> unfoldManager,
			TriggerAction<TTarget> triggerAction)
			where TTarget : ITriggerTarget, ISharedComponent
		{
			object managersObject;
			if (unfoldManagersMapping.TryGetValue(this, out managersObject))
			{
				Dictionary<int, UnfoldManager<TTarget, T>> unfoldManagers =
					(Dictionary<int, UnfoldManager<TTarget, T>>)managersObject;
				ViewPropertyUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(this, unfoldManagers, triggerAction);
			}
			else
			{
				if (unfoldManager != null)
				{
					ViewPropertyUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(this, 0, unfoldManager, triggerAction);
				}
			}
		}

		private void UnfoldMutablePropertyTriggers(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			// Setting null unfolds nothing, for either the triggers or the snapshot multiplexor.
			if (value != null)
			{
				if (this.AreMutablePropertyTriggersActive)
				{
					foreach (DocumentView view in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.DocumentViews)
					{
						// Triggers are unfolded for the changed view and its descendants, matching
						// the set of views folded before the change.
						if (view.IsDescendantOf(documentViewKey))
						{
							int viewId = view.Id;
							UnfoldMutablePropertyTriggers(
								this,
								SessionOverrides.CurrentOverrides.ExternalUnfoldManagersMapping,
								this.masterDocumentExternalUnfoldManager,
								viewId,
								value,
								Trigger.AddExternal);
							UnfoldMutablePropertyTriggers(
								this,
								SessionOverrides.CurrentOverrides.InternalUnfoldManagersMapping,
								this.masterDocumentInternalUnfoldManager,
								viewId,
								value,
								Trigger.AddInternal);
						}
					}
				}

				((MutableViewPropertySnapshotMultiplexor<T>)node.NodeInternals.SnapshotMultiplexor).UnfoldMutablePropertyTriggers(
						value,
						documentViewKey);
			}
		}
	}
}

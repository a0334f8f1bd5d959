/*
 * Keeps the per-view values of a cross reference view property, whose values are document nodes,
 * along with two tables of unfold managers keyed by document view Id: one for external and one for
 * internal event handler connections. SetValue folds the triggers of the affected views, swaps in
 * the new value map, then unfolds the triggers against the new value. Activation and deactivation
 * run every manager through an add or remove action. Each of these steps is forwarded to the
 * node's MutableViewPropertySnapshotMultiplexor with the current map.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class UndoableCrossReferenceViewPropertyState<T> : IDocumentViewValueCollection<T> where T : DocumentNode
	{
		public UndoableCrossReferenceViewPropertyState(
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor,
			Dictionary<int, UnfoldManager<ExternalEventHandlerConnection, T>> externalUnfoldManagerMultiplexor,
			Dictionary<int, UnfoldManager<InternalEventHandlerConnection, T>> internalUnfoldManagerMultiplexor,
			bool areMutablePropertyTriggersActive)
		{
			this.valueInfoMultiplexor = valueInfoMultiplexor;
			this.externalUnfoldManagerMultiplexor = externalUnfoldManagerMultiplexor;
			this.internalUnfoldManagerMultiplexor = internalUnfoldManagerMultiplexor;
			this.areMutablePropertyTriggersActive = areMutablePropertyTriggersActive;
			this.rootChanged = false;
		}

		/// <summary>
		/// Starts with empty unfold manager tables and inactive triggers, so a new state has no
		/// event connections until events are added and triggers are activated.
		/// </summary>
		public UndoableCrossReferenceViewPropertyState(
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor)
		{
			this.valueInfoMultiplexor = valueInfoMultiplexor;
			this.externalUnfoldManagerMultiplexor = new Dictionary<int, UnfoldManager<ExternalEventHandlerConnection, T>>();
			this.internalUnfoldManagerMultiplexor = new Dictionary<int, UnfoldManager<InternalEventHandlerConnection, T>>();
			this.areMutablePropertyTriggersActive = false;
			this.rootChanged = false;
		}

		public bool AreMutablePropertyTriggersActive
		{
			get { return areMutablePropertyTriggersActive; }
		}

		public ImmutableDictionary<int, ViewPropertyValueInfo<T>> ValueInfoMultiplexor
		{
			get { return valueInfoMultiplexor; }
		}

		public static UndoableCrossReferenceViewPropertyState<T> Create(ImmutableDictionary<int, T> valueMultiplexor)
		{
			return new UndoableCrossReferenceViewPropertyState<T>(ViewPropertyMultiplexor.CreateValueInfoMultiplexor(valueMultiplexor));
		}

		public static UndoableCrossReferenceViewPropertyState<T> Create(T value)
		{
			return new UndoableCrossReferenceViewPropertyState<T>(ViewPropertyMultiplexor.CreateValueInfoMultiplexor(value));
		}

		/// <summary>
		/// Throws before touching any state if triggers are already active. The flag is set first,
		/// then both tables are unfolded with add actions, and then the property node's snapshot
		/// multiplexor is told with the current value map. The cast throws if that node's
		/// SnapshotMultiplexor is of another type.
		/// </summary>
		public void ActivateAndUnfoldMutablePropertyTriggers(UndoableCrossReferenceViewProperty<T> property)
		{
			if (areMutablePropertyTriggersActive)
			{
				throw new System.InvalidOperationException("Attempt to activate a MutablePropertyTriggerManager that is already activated.");
			}

			areMutablePropertyTriggersActive = true;

			ViewPropertyUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(this, externalUnfoldManagerMultiplexor, (t, dependant) => t.AddExternal(dependant));
			ViewPropertyUnfoldManagerMultiplexor.UnfoldMutablePropertyTriggers(this, internalUnfoldManagerMultiplexor, (t, dependant) => t.AddInternal(dependant));

			var undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor = (MutableViewPropertySnapshotMultiplexor<T>)property.NodeInternals.SnapshotMultiplexor;
			undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor.ActivateAndUnfoldMutablePropertyTriggers(valueInfoMultiplexor);
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			UndoableCrossReferenceViewPropertyMultiplexor.AddBackwardsPointers(valueInfoMultiplexor, property);
		}

		/// <summary>
		/// Requires a current document view, because the event is registered under that view. The
		/// active flag and an add action are passed on for the helper to use.
		/// </summary>
		public void AddExternalEvent(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			DocumentView currentView = DocumentView.Current;
			if (currentView == null)
			{
				throw new System.InvalidOperationException("Attempt to set up an external event with a mutable property trigger for an undoable cross reference view property when no document view is set.");
			}

			ViewPropertyUnfoldManagerMultiplexor.AddEvent<ExternalEventHandlerConnection, T>(this, currentView, externalUnfoldManagerMultiplexor, areMutablePropertyTriggersActive, dependant, declarer, (t, dep) => t.AddExternal(dep));
		}

		/// <summary>
		/// Unlike AddExternalEvent there is no view check here, so the current view is passed to
		/// AddEvent as it is.
		/// </summary>
		public void AddInternalEvent(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			DocumentView currentView = DocumentView.Current;

			ViewPropertyUnfoldManagerMultiplexor.AddEvent<InternalEventHandlerConnection, T>(this, currentView, internalUnfoldManagerMultiplexor, areMutablePropertyTriggersActive, dependant, declarer, (t, dep) => t.AddInternal(dep));
		}

		public void ClearChangedFlag()
		{
			rootChanged = false;
		}

		/// <summary>
		/// Both tables are folded with remove actions first. Only then is the active flag checked;
		/// if it was already false, the exception names the owner node's type and the property.
		/// Otherwise the flag is cleared and the snapshot multiplexor is folded with the current
		/// map.
		/// </summary>
		public void FoldMutablePropertyTriggersAndMarkAsInactive(UndoableCrossReferenceViewProperty<T> property)
		{
			ViewPropertyUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(this, externalUnfoldManagerMultiplexor, (t, dependant) => t.RemoveExternal(dependant));
			ViewPropertyUnfoldManagerMultiplexor.FoldMutablePropertyTriggers(this, internalUnfoldManagerMultiplexor, (t, dependant) => t.RemoveInternal(dependant));

			if (!areMutablePropertyTriggersActive)
			{
				throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to inactivate a mutable property triggers when they are already inactive. Node: {0}, property: {1}", property.NodeInternals.Owner.GetType().Name,
					property.UndoableNodeBaseInternals.PropertyName);
			}

			areMutablePropertyTriggersActive = false;

			var undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor = (MutableViewPropertySnapshotMultiplexor<T>)property.NodeInternals.SnapshotMultiplexor;
			undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor.FoldMutablePropertyTriggersAndMarkAsInactive(valueInfoMultiplexor);
		}

		public UnfoldManager<ExternalEventHandlerConnection, T> GetSingleInitialViewExternalUnfoldManager()
		{
			return ViewPropertyUnfoldManagerMultiplexor.GetSingleInitialViewUnfoldManager(externalUnfoldManagerMultiplexor);
		}

		public UnfoldManager<InternalEventHandlerConnection, T> GetSingleInitialViewInternalUnfoldManager()
		{
			return ViewPropertyUnfoldManagerMultiplexor.GetSingleInitialViewUnfoldManager(internalUnfoldManagerMultiplexor);
		}

		public ViewPropertyValueInfo<T> GetSingleViewValueInfo()
		{
			return ViewPropertyMultiplexor.GetSingleViewValueInfo(valueInfoMultiplexor);
		}

		public ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> GetSnapshotValueInfoMultiplexor()
		{
			return UndoableCrossReferenceViewPropertyMultiplexor.CreateSnapshotValueInfoMultiplexor(valueInfoMultiplexor);
		}

		public ViewPropertyValueInfo<T> GetValueInfo(DocumentView documentView)
		{
			return ViewPropertyMultiplexor.GetValueInfo(valueInfoMultiplexor, documentView);
		}

		/// <summary>
		/// Uses the session's current view, or the default that the DocumentViewManager picks for
		/// property gets and sets, and then looks up that view's entry.
		/// </summary>
		public ViewPropertyValueInfo<T> GetValueInfo()
		{
			DocumentView currentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();

			return GetValueInfo(currentView);
		}

		/// <summary>
		/// rootChanged is passed along with the map; within this class it stays set until
		/// ClearChangedFlag resets it.
		/// </summary>
		public bool HasChanged(bool allViews)
		{
			return ViewPropertyMultiplexor.HasChanged(allViews, valueInfoMultiplexor, rootChanged);
		}

		public T RawGetValue()
		{
			return GetValueInfo().RawGetValue();
		}

		public void ReactToDetachOfReferencedNode(UndoableCrossReferenceViewProperty<T> property, DocumentNode documentNode)
		{
			UndoableCrossReferenceViewPropertyMultiplexor.ReactToDetachOfReferencedNode(valueInfoMultiplexor, property, documentNode);
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			UndoableCrossReferenceViewPropertyMultiplexor.RemoveBackwardsPointers(valueInfoMultiplexor, property);
		}

		public void RemoveExternalEvent(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			DocumentView currentView = DocumentView.Current;

			ViewPropertyUnfoldManagerMultiplexor.RemoveEvent<ExternalEventHandlerConnection, T>(this, currentView, externalUnfoldManagerMultiplexor, areMutablePropertyTriggersActive, dependant, declarer, (t, dep) => t.RemoveExternal(dep));
		}

		public void RemoveInternalEvent(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer)
		{
			DocumentView currentView = DocumentView.Current;

			ViewPropertyUnfoldManagerMultiplexor.RemoveEvent<InternalEventHandlerConnection, T>(this, currentView, internalUnfoldManagerMultiplexor, areMutablePropertyTriggersActive, dependant, declarer, (t, dep) => t.RemoveInternal(dep));
		}

		/// <summary>
		/// Order matters. Triggers are folded while the old value is still in the map, so
		/// SearchForValue can find the views that referenced a node. The new map then replaces the
		/// field and may set rootChanged through the ref argument. Only after that are triggers
		/// unfolded against the new value.
		/// </summary>
		public void SetValue(UndoableCrossReferenceViewProperty<T> property, T value, Commands.DocumentViewKey documentViewKey)
		{
			FoldMutablePropertyTriggers(property, documentViewKey);

			valueInfoMultiplexor = UndoableCrossReferenceViewPropertyMultiplexor.SetValue(valueInfoMultiplexor, property, value, documentViewKey, ref rootChanged);

			UnfoldMutablePropertyTriggers(property, value, documentViewKey);
		}

		public void RestoreValiditySpan(Commands.DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			ViewPropertyMultiplexor.RestoreValiditySpan(documentViewKey, validitySpan, valueInfoMultiplexor);
		}

		public T SearchForValue(DocumentView documentView)
		{
			return GetValueInfo(documentView).RawGetValue();
		}

		/// <summary>
		/// With triggers active, this walks all live document views of the session's command
		/// history. A view is folded only if it descends from documentViewKey and still has a
		/// non-null value, and only in the tables that hold an entry under its Id. For example, if
		/// the key covers views 1 and 2 and only view 1 references a node, only view 1's managers
		/// are folded. The snapshot multiplexor is folded whether triggers are active or not.
		/// </summary>
		private void FoldMutablePropertyTriggers(UndoableCrossReferenceViewProperty<T> node, Commands.DocumentViewKey documentViewKey)
		{
			if (areMutablePropertyTriggersActive)
			{
				foreach (DocumentView documentView in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.DocumentViews)
				{
					if (documentView.IsDescendantOf(documentViewKey) && SearchForValue(documentView) != null)
					{
						int key = documentView.Id;

						UnfoldManager<ExternalEventHandlerConnection, T> unfoldManager;
						if (externalUnfoldManagerMultiplexor.TryGetValue(key, out unfoldManager))
						{
							unfoldManager.Fold(new TriggerAction<ExternalEventHandlerConnection>((t, dependant) => t.RemoveExternal(dependant)));
						}

						UnfoldManager<InternalEventHandlerConnection, T> unfoldManager2;
						if (internalUnfoldManagerMultiplexor.TryGetValue(key, out unfoldManager2))
						{
							unfoldManager2.Fold(new TriggerAction<InternalEventHandlerConnection>((t, dependant) => t.RemoveInternal(dependant)));
						}
					}
				}
			}

			var undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor = (MutableViewPropertySnapshotMultiplexor<T>)node.NodeInternals.SnapshotMultiplexor;
			undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor.FoldMutablePropertyTriggers(valueInfoMultiplexor, documentViewKey);
		}

		/// <summary>
		/// A null value does nothing, so clearing the reference leaves the triggers folded. For a
		/// node value, when triggers are active, the managers of each descendant view are unfolded
		/// with it. The snapshot multiplexor is unfolded for any non-null value, active or not.
		/// </summary>
		private void UnfoldMutablePropertyTriggers(UndoableCrossReferenceViewProperty<T> node, T value, Commands.DocumentViewKey documentViewKey)
		{
			if (value != null)
			{
				if (areMutablePropertyTriggersActive)
				{
					foreach (DocumentView documentView in SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.DocumentViews)
					{
						if (documentView.IsDescendantOf(documentViewKey))
						{
							int key = documentView.Id;

							UnfoldManager<ExternalEventHandlerConnection, T> unfoldManager;
							if (externalUnfoldManagerMultiplexor.TryGetValue(key, out unfoldManager))
							{
								// Unfolding can't be in a TriggerConnection action since it may call external content!
								unfoldManager.Unfold(value, (trigger, externalEventHandlerConnection) => trigger.AddExternal(externalEventHandlerConnection));
							}

							UnfoldManager<InternalEventHandlerConnection, T> unfoldManager2;
							if (internalUnfoldManagerMultiplexor.TryGetValue(key, out unfoldManager2))
							{
								// Unfolding can't be in a TriggerConnection action since it may call external content!
								unfoldManager2.Unfold(value, (trigger, internalEventHandlerConnection) => trigger.AddInternal(internalEventHandlerConnection));
							}
						}
					}
				}

				var undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor = (MutableViewPropertySnapshotMultiplexor<T>)node.NodeInternals.SnapshotMultiplexor;
				undoableCrossReferenceViewPropertyMasterDocumentSnapshotMultiplexor.UnfoldMutablePropertyTriggers(value, documentViewKey);
			}
		}

		#region Data members
		private bool areMutablePropertyTriggersActive;
		/// <summary>
		/// The reference is readonly, but the dictionaries themselves are mutable and are passed to
		/// the helper calls, which work on them directly.
		/// </summary>
		private readonly Dictionary<int, UnfoldManager<ExternalEventHandlerConnection, T>> externalUnfoldManagerMultiplexor;
		private readonly Dictionary<int, UnfoldManager<InternalEventHandlerConnection, T>> internalUnfoldManagerMultiplexor;
		/// <summary>
		/// Within this class it is set only through the ref argument in SetValue and reset by the
		/// constructors and ClearChangedFlag.
		/// </summary>
		private bool rootChanged;
		/// <summary>
		/// Replaced as a whole on each SetValue instead of being edited.
		/// </summary>
		private ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor;
		#endregion
	}
}

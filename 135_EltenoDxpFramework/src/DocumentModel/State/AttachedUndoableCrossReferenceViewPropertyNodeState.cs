using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for an UndoableCrossReferenceViewPropertyNode in a attached state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AttachedUndoableCrossReferenceViewPropertyNodeState<T> : AttachedNodeState, IUndoableCrossReferenceViewPropertyNodeState<T> where T : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the AttachedUndoableCrossReferenceViewPropertyNodeState class.
		/// </summary>
		public AttachedUndoableCrossReferenceViewPropertyNodeState(IDocumentNodeOwner owner, UndoableCrossReferenceViewPropertyState<T> viewPropertyState)
			: base(owner)
		{
			this.viewPropertyState = viewPropertyState;
		}

		/// <summary>
		/// Creates an attached state from a shared state.
		/// </summary>
		public AttachedUndoableCrossReferenceViewPropertyNodeState(SharedUndoableCrossReferenceViewPropertyNodeState<T> sharedUndoableCrossReferenceViewPropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedUndoableCrossReferenceViewPropertyNodeState, sharedComponentFactory)
		{
			// The master document's value info seeds the view multiplexor of the new attached
			// state.
			var masterValueInitInfo = sharedUndoableCrossReferenceViewPropertyNodeState.MasterDocumentValueInfo;

			// Each trigger dictionary holds at most one entry, under key 0, and only when the
			// master document has a manager of that kind; otherwise it stays empty.
			var externalTriggersDict = new Dictionary<int, UnfoldManager<ExternalEventHandlerConnection, T>>();
			var masterExternalUnfoldManager = sharedUndoableCrossReferenceViewPropertyNodeState.MasterDocumentExternalUnfoldManager;
			if (masterExternalUnfoldManager != null)
			{
				// The entry is added inside the factory callback, so the dictionary is filled only
				// once the shared component is resolved.
				sharedComponentFactory.Get(masterExternalUnfoldManager, value => externalTriggersDict.Add(0, value));
			}

			var internalTriggersDict = new Dictionary<int, UnfoldManager<InternalEventHandlerConnection, T>>();
			var masterInternalUnfoldManager = sharedUndoableCrossReferenceViewPropertyNodeState.MasterDocumentInternalUnfoldManager;
			if (masterInternalUnfoldManager != null)
			{
				sharedComponentFactory.Get(masterInternalUnfoldManager, value => internalTriggersDict.Add(0, value));
			}

			var areMutablePropertyTriggersActive = sharedUndoableCrossReferenceViewPropertyNodeState.MasterDocumentAreMutablePropertyTriggersActive;

			viewPropertyState = new UndoableCrossReferenceViewPropertyState<T>(
				ViewPropertyMultiplexor.CreateValueInfoMultiplexor(masterValueInitInfo),
				externalTriggersDict,
				internalTriggersDict,
				areMutablePropertyTriggersActive);
		}

		/// <summary>
		/// Let derived state objects know whether mutable property triggers are active.
		/// </summary>
		public bool AreMutablePropertyTriggersActive
		{
			get { return viewPropertyState.AreMutablePropertyTriggersActive; }
		}

		/// <summary>
		/// Access to the view property info.
		/// </summary>
		public UndoableCrossReferenceViewPropertyState<T> ViewPropertyState
		{
			get { return viewPropertyState; }
		}

		/// <summary>
		/// Marks that the node in the current view/snapshot hasn't changed since the last time it was cleared.
		/// </summary>
		public void ClearChangedFlag()
		{
			viewPropertyState.ClearChangedFlag();
		}

		/// <summary>
		/// Creates a new detached node state for this node state.
		/// </summary>
		/// <returns></returns>
		public override NodeState CreateDetachedNodeState()
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

			// Only plain values per view are carried into the detached state; value info, triggers
			// and validity data are dropped.
			var valueMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
			return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, valueMultiplexor);
		}

		/// <summary>
		/// Creates a new shared node state for this node state.
		/// </summary>
		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

			return new SharedUndoableCrossReferenceViewPropertyNodeState<T>(this, sharedComponentFactory);
		}

		/// <summary>
		/// Gets the external trigger connection... Should not be used by new client code...
		/// </summary>
		public UnfoldManager<ExternalEventHandlerConnection, T> GetSingleViewExternalUnfoldManager()
		{
			return viewPropertyState.GetSingleInitialViewExternalUnfoldManager();
		}

		/// <summary>
		/// Gets the internal trigger connection... Should not be used by new client code...
		/// </summary>
		public UnfoldManager<InternalEventHandlerConnection, T> GetSingleViewInternalUnfoldManager()
		{
			return viewPropertyState.GetSingleInitialViewInternalUnfoldManager();
		}

		/// <summary>
		/// Gets the default view ValueInfo... Should not be used by new client code...
		/// </summary>
		public ViewPropertyValueInfo<T> GetSingleViewValueInfo()
		{
			return viewPropertyState.GetSingleViewValueInfo();
		}

		/// <summary>
		/// Gets the multiplexor of values...
		/// </summary>
		public ImmutableDictionary<int, T> GetValueMultiplexor()
		{
			// A fresh dictionary of plain values is built from the value info multiplexor on every
			// call.
			return ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
		}

		/// <summary>
		/// Determines if the current node in the current view/snapshot has changed since the last time it was cleared.
		/// </summary>
		/// <param name="allViews">
		/// If true, returns true if it has changed in any view. 
		/// If false, returns true if it has changed in the current view.
		/// </param>
		public bool HasChanged(bool allViews)
		{
			return viewPropertyState.HasChanged(allViews);
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			viewPropertyState.AddBackwardsPointers(property);
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>The value.</returns>
		public T GetValue()
		{
			// GetValue and RawGetValue both read the value info for the current view and differ
			// only in which accessor they call on it.
			return GetValueInfo().GetValue();
		}

		/// <summary>
		/// Call this to get the view specific value of the property.
		/// </summary>
		/// <returns>The view specific value of the property.</returns>
		public T RawGetValue()
		{
			return GetValueInfo().RawGetValue();
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			viewPropertyState.RemoveBackwardsPointers(property);
		}

		/// <summary>
		/// Sets the value in the given view.
		/// </summary>
		/// <param name="node">
		/// The UndoableCrossReferenceViewProperty to which this node state belongs.</param>
		/// <param name="value">
		/// The value to set.</param>
		/// <param name="documentViewKey">
		/// The key for the view to which the node state is being set 
		/// should belong.</param>
		public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			// The change is recorded only for the view given by documentViewKey; other views keep
			// their values.
			viewPropertyState.SetValue(node, value, documentViewKey);
		}

		/// <summary>
		/// Restores the ValiditySpan for the current view.
		/// </summary>
		/// <param name="documentViewKey">The DocumentViewKey for the current view.</param>
		/// <param name="validitySpan">The ValiditySpan.</param>
		public void RestoreValiditySpan(DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			viewPropertyState.RestoreValiditySpan(documentViewKey, validitySpan);
		}

		private ViewPropertyValueInfo<T> GetValueInfo()
		{
			return viewPropertyState.GetValueInfo();
		}

		private readonly UndoableCrossReferenceViewPropertyState<T> viewPropertyState;
	}
}

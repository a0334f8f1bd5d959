using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
  /// <summary>
  /// Node state for an IUndoableViewPropertyNode in a attached state.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal class AttachedUndoableViewPropertyNodeState<T> : AttachedNodeState, IUndoableViewPropertyNodeState<T>
  {
    /// <summary>
    /// Initializes an instance of the AttachedUndoableViewPropertyNodeState class.
    /// </summary>
    public AttachedUndoableViewPropertyNodeState(IDocumentNodeOwner owner, UndoableViewPropertyState<T> viewPropertyState)
      : base(owner)
    {
      this.viewPropertyState = viewPropertyState;
    }

    /// <summary>
    /// Creates an attached state from a shared state.
    /// </summary>
    public AttachedUndoableViewPropertyNodeState(SharedUndoableViewPropertyNodeState<T> sharedUndoableCrossReferenceViewPropertyNodeState, SharedComponentFactory sharedComponentFactory)
      : base(sharedUndoableCrossReferenceViewPropertyNodeState, sharedComponentFactory)
    {
      // The master document's value info seeds the view multiplexor; unlike the cross-reference
      // variant, no trigger managers are carried over.
      var masterValueInitInfo = sharedUndoableCrossReferenceViewPropertyNodeState.MasterDocumentValueInfo;

      viewPropertyState = new UndoableViewPropertyState<T>(ViewPropertyMultiplexor.CreateValueInfoMultiplexor(masterValueInitInfo));
    }

    /// <summary>
    /// Access to the view property info.
    /// </summary>
    public UndoableViewPropertyState<T> ViewPropertyState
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

      // Only plain values per view reach the detached state; value info and validity spans are
      // left behind.
      var valueMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
      return new DetachedUndoableViewPropertyNodeState<T>(Owner, valueMultiplexor);
    }

    /// <summary>
    /// Creates a new shared node state for this node state.
    /// </summary>
    public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
    {
      CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

      return new SharedUndoableViewPropertyNodeState<T>(this, sharedComponentFactory);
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
      // Each call builds a new dictionary of values from the current value info multiplexor.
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
    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <returns>The value.</returns>
    public T GetValue()
    {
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

    /// <summary>
    /// Sets the value in the given view.
    /// </summary>
    /// <param name="node">
    /// The UndoableViewProperty to which this node state belongs.</param>
    /// <param name="value">
    /// The value to set.</param>
    /// <param name="documentViewKey">
    /// The key for the view to which the node state is being set 
    /// should belong.</param>
    public void SetValue(UndoableViewProperty<T> node, T value, DocumentViewKey documentViewKey)
    {
      // The value is stored only for the view identified by documentViewKey.
      viewPropertyState.SetValue(node, value, documentViewKey);
    }

    /// <summary>
    /// Restores the ValiditySpan for the current view.
    /// </summary>
    /// <param name="documentViewKey">The DocumentViewKey for the current view.</param>
    /// <param name="validitySpan">The ValiditySpan.</param>
    public void RestoreValiditySpan(DocumentViewKey documentViewKey, ValiditySpan validitySpan)
    {
      // Restores only the validity span of the given view, leaving the others unchanged.
      viewPropertyState.RestoreValiditySpan(documentViewKey, validitySpan);
    }

    private ViewPropertyValueInfo<T> GetValueInfo()
    {
      return viewPropertyState.GetValueInfo();
    }

    private readonly UndoableViewPropertyState<T> viewPropertyState;
  }
}

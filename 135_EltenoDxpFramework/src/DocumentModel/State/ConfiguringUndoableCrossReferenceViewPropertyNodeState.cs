/*
 * Configuring state for a cross-reference view property. It keeps a single view property state
 * object and forwards value reads, writes and backwards-pointer updates to it. The attached and
 * reconfiguring transitions pass that same object on. The detached transition reduces it to an
 * immutable dictionary of values built from its value multiplexor.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// State in which an <see cref="UndoableCrossReferenceViewProperty{T}"/> or subclass thereof is under configuration to become attached to its
	/// document node owner.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConfiguringUndoableCrossReferenceViewPropertyNodeState<T> : ConfiguringNodeState, IUndoableCrossReferenceViewPropertyNodeState<T> where T : DocumentNode
	{
		/// <summary>
		/// Shared by reference with the attached and reconfiguring states that follow, so changes
		/// made through it remain visible to them.
		/// </summary>
		private readonly UndoableCrossReferenceViewPropertyState<T> viewPropertyState;

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfiguringUndoableCrossReferenceViewPropertyNodeState&lt;T&gt;"/> class.
		/// </summary>
		public ConfiguringUndoableCrossReferenceViewPropertyNodeState(IDocumentNodeOwner owner, UndoableCrossReferenceViewPropertyState<T> viewPropertyState)
			: base(owner)
		{
			this.viewPropertyState = viewPropertyState;
		}


		public UndoableCrossReferenceViewPropertyState<T> ViewPropertyState
		{
			get
			{
				return viewPropertyState;
			}
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public T GetValue()
		{
			// Both getters go through the value info that the view property state returns;
			// GetValue and RawGetValue differ only in which of its methods they call.
			return viewPropertyState.GetValueInfo().GetValue();
		}
		/// <summary>
		/// Gets the value.
		/// </summary>
		public T RawGetValue()
		{
			return viewPropertyState.GetValueInfo().RawGetValue();
		}
		/// <summary>
		/// Sets the value.
		/// </summary>
		public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			// The node, value and document view key are passed through unchanged.
			viewPropertyState.SetValue(node, value, documentViewKey);
		}

		public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			// The view property state handles backwards pointers entirely; this state keeps no
			// records of its own.
			this.viewPropertyState.AddBackwardsPointers(property);
		}

		public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
		{
			this.viewPropertyState.RemoveBackwardsPointers(property);
		}

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, viewPropertyState);
		}

		public override NodeState CreateDetachedNodeState()
		{
			// Only the values survive detaching: the multiplexor becomes an immutable dictionary
			// keyed by int, and the view property state itself is not passed to the detached
			// state.
			ImmutableDictionary<int, T> valueInfos = ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
			return new DetachedUndoableCrossReferenceViewPropertyNodeState<T>(Owner, valueInfos);
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableCrossReferenceViewPropertyNodeState<T>(Owner, viewPropertyState);
		}
	}
}

/*
 * Holds an undoable view property while its node is being configured, and passes value reads and
 * writes to one shared UndoableViewPropertyState. The attached and reconfiguring states created
 * from it receive that same state object. The detached state keeps only a value multiplexor
 * derived from it.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class ConfiguringUndoableViewPropertyNodeState<T> : ConfiguringNodeState, IUndoableViewPropertyNodeState<T>
	{
		/// <summary>
		/// Shared with the attached and reconfiguring states created from this one, so values set
		/// here stay visible after those transitions.
		/// </summary>
		private readonly UndoableViewPropertyState<T> viewPropertyState;

		public ConfiguringUndoableViewPropertyNodeState(IDocumentNodeOwner owner, UndoableViewPropertyState<T> viewPropertyState)
			: base(owner)
		{
			this.viewPropertyState = viewPropertyState;
		}

		public UndoableViewPropertyState<T> ViewPropertyState
		{
			get { return viewPropertyState; }
		}

		public T GetValue()
		{
			return viewPropertyState.GetValueInfo().GetValue();
		}

		public T RawGetValue()
		{
			return viewPropertyState.GetValueInfo().RawGetValue();
		}

		public void SetValue(UndoableViewProperty<T> node, T value, DocumentViewKey documentViewKey)
		{
			viewPropertyState.SetValue(node, value, documentViewKey);
		}

		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableViewPropertyNodeState<T>(Owner, viewPropertyState);
		}

		public override NodeState CreateDetachedNodeState()
		{
			// Detached states keep no state object, so the value-info multiplexor is first reduced
			// to a plain value multiplexor.
			var valueMultiplexor = ViewPropertyMultiplexor.CreateValueMultiplexor(viewPropertyState.ValueInfoMultiplexor);
			return new DetachedUndoableViewPropertyNodeState<T>(Owner, valueMultiplexor);
		}

		public override NodeState CreateReconfiguringNodeState()
		{
			return new ReconfiguringUndoableViewPropertyNodeState<T>(Owner, viewPropertyState);
		}
	}
}

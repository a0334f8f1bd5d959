using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// A class which has a <see cref="Declarer"/> and a target.
	/// Unfolds a declarer by inserting a trigger and an declarer entry in the <see cref="UnfoldManager{TTarget,TNode}"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class UnfoldClosure<TNode, TTarget>
		where TTarget : IThreadSafeInvalidationTarget
	{
		private readonly UnfoldEntry unfoldEntry;
		private readonly TNode node;
		private readonly ReferenceTriggerDeclarer<TNode> declarer;
		private readonly TTarget target;
		private readonly RuntimePropertyValue<TNode> runtimePropertyValue;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="unfoldEntry">The unfold entry to associated with the trigger.</param>
		/// <param name="node">The node which triggers will be inserted to.</param>
		/// <param name="declarer">The declarer to unfold.</param>
		/// <param name="target">The target of the declarer. </param>
		/// <param name="runtimePropertyValue">The runtime property to insert the trigger on.</param>
		public UnfoldClosure(UnfoldEntry unfoldEntry, TNode node, ReferenceTriggerDeclarer<TNode> declarer, TTarget target, RuntimePropertyValue<TNode> runtimePropertyValue)
		{
			this.unfoldEntry = unfoldEntry;
			this.node = node;
			this.declarer = declarer;
			this.target = target;
			this.runtimePropertyValue = runtimePropertyValue;
		}

		/// <summary>
		/// Invokes the declarer and associates the target with the trigger.
		/// </summary>
		public void Unfold()
		{
			// The declarer produces a fresh trigger for this node; the target's runtime-property
			// dependencies are added before insertion so the trigger is complete when it goes
			// live.
			var trigger = this.declarer(this.node);
			trigger.AddRuntimePropertyValueDependencies(this.target);

			// If insertion is refused, the dependencies just added are undone so the target is not
			// left depending on a trigger that was never inserted.
			if (!this.runtimePropertyValue.InsertTriggerIfValidInLive(this.unfoldEntry, trigger))
			{
				trigger.RemoveRuntimePropertyValueDependencies(this.target);
			}
		}
	}
}

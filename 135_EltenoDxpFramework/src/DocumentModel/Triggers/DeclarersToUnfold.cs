/*
 * Turns a fixed array of declarer and entry pairs into concrete triggers for one node. Unfold
 * calls each key's Declarer on the node and passes the trigger and its target to the supplied
 * action. It keeps the results in the same index order as the input, and the returned
 * TriggersToInsert then offers them to their entries.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers {
	[DoNotUseOutsideAssembly]
	internal class DeclarersToUnfold<TTarget, TNode> where TTarget : ITriggerTarget {
		private readonly KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry>[] declarers;

		public DeclarersToUnfold(KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry>[] declarers) {
			this.declarers = declarers;
		}

		public TriggersToInsert<TTarget> Unfold(TriggerAction<TTarget> triggerAction, TNode node) {
			UnfoldedTrigger<TTarget>[] unfoldedTriggers = new UnfoldedTrigger<TTarget>[declarers.Length];

			for (int triggerIndex = 0; triggerIndex < declarers.Length; triggerIndex++) {
				KeyValuePair<UnfoldKey<TTarget, TNode>, UnfoldEntry> declarer = declarers[triggerIndex];
				UnfoldEntry unfoldEntry = declarer.Value;
				UnfoldKey<TTarget, TNode> unfoldKey = declarer.Key;

				Trigger trigger = unfoldKey.Declarer(node);
				TTarget triggerTarget = unfoldKey.Target;

				// The action runs before any entry stores the trigger, so it is applied even to
				// triggers that Insert later returns as too late.
				triggerAction.Invoke(trigger, triggerTarget);

				unfoldedTriggers[triggerIndex] = new UnfoldedTrigger<TTarget>(trigger, unfoldEntry, triggerTarget);
			}
			return new TriggersToInsert<TTarget>(unfoldedTriggers);
		}
	}
}

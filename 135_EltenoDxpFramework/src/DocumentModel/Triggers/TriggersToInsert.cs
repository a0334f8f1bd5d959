/*
 * Holds unfolded triggers between unfolding and insertion. Insert offers each trigger to its
 * entry. Any trigger whose SetTrigger call returns false is collected, with its target, into a
 * TriggersToTearDown. TearDown passes every held trigger and target to the given action, whether
 * or not Insert accepted it.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers {
	[DoNotUseOutsideAssembly]
	internal class TriggersToInsert<TTarget> where TTarget : ITriggerTarget {
		private readonly UnfoldedTrigger<TTarget>[] triggers;

		public TriggersToInsert(UnfoldedTrigger<TTarget>[] triggers) {
			this.triggers = triggers;
		}

		public TriggersToTearDown<TTarget> Insert() {
			var tooLateTriggers = new List<KeyValuePair<Trigger, TTarget>>();

			for (int triggerIndex = 0; triggerIndex < triggers.Length; triggerIndex++) {
				var trig = triggers[triggerIndex];
				Trigger trigger = trig.Trigger;
				UnfoldEntry entry = trig.UnfoldEntry;
				TTarget target = trig.Target;

				// A false result marks the trigger as too late for its entry. It is handed back
				// for teardown instead of being dropped.
				if ( !entry.SetTrigger(trigger)) {
					tooLateTriggers.Add(new KeyValuePair<Trigger, TTarget>(trigger, target));
				}
			}

			return new TriggersToTearDown<TTarget>(tooLateTriggers);
		}

		public void TearDown(TriggerAction<TTarget> triggerAction) {
			for (int triggerIndex = 0; triggerIndex < triggers.Length; triggerIndex++) {
				var trig = triggers[triggerIndex];
				Trigger node = trig.Trigger;
				triggerAction.Invoke(node, trig.Target);
			}
		}
	}
}

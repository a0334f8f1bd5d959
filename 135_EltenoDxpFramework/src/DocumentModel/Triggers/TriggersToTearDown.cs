using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// A helper class that iterates over triggers to tear down and performs the required action to tear them down.
	/// </summary>
	/// <typeparam name="TTarget">An object that implements <see cref="ITriggerTarget"/> and may be a target of triggers.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class TriggersToTearDown<TTarget> where TTarget : ITriggerTarget
	{
		/// <summary>
		/// Entries come in as (trigger, target) pairs built by FetchAndClearTriggers, which already
		/// dropped entries with no trigger, so every pair here has a non-null trigger.
		/// </summary>
		private readonly List<KeyValuePair<Trigger, TTarget>> triggersToTearDown;

		public TriggersToTearDown(List<KeyValuePair<Trigger, TTarget>> triggersToTearDown)
		{
			this.triggersToTearDown = triggersToTearDown;
		}

		/// <summary>
		/// Tears down triggers.
		/// </summary>
		/// <param name="triggerAction">An action that defines how to tear down triggers.</param>
		public void TearDown(TriggerAction<TTarget> triggerAction)
		{
			foreach (KeyValuePair<Trigger, TTarget> entry in triggersToTearDown)
			{
				var trigger = entry.Key;
				var triggerTarget = entry.Value;
				// The action decides what tearing down means; this class only walks the list in
				// its stored order and never removes pairs from it.
				triggerAction(trigger, triggerTarget);
			}
		}

		/// <summary>
		/// Validates that the class is empty which guarantees that no triggers are left on the trigger manager.
		/// All triggers are validated and if a trigger exists the method will throw.
		/// </summary>
		internal void ValidateIsEmpty()
		{
			// The list is never emptied by TearDown, so this passes only for an instance built
			// from an empty list.
			if (triggersToTearDown.Count != 0)
			{
				throw new InvalidOperationException("There are declarers which could not be inserted into the unfold manager.");
			}
		}
	}
}

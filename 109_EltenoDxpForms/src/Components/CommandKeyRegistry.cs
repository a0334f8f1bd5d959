using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Registry of commands for key-press overrides on the Tools - Options... form.
	/// </summary>
	internal sealed class CommandKeyRegistry : ICommandKeyRegistry
	{
        private readonly IDictionary<Pair<Keys, Keys>, CommandKeyExecutorThatMayBubble> keysToExecutorRegistry =
	        new Dictionary<Pair<Keys, Keys>, CommandKeyExecutorThatMayBubble>();

		/// <summary>
		/// Notifies the ApplicationAccess that the OptionsForm has accepted the keypress
		/// </summary>
		/// <returns>true if the ApplicationAccess has a command-key registered which accepts the keypress</returns>
		public bool TryProcessCmdKey(Keys keys, Keys modifiers)
		{
			// Strips modifier bits out of the key so lookups match registrations made with a bare
			// key code.
			keys &= ~modifiers;
			var pair = new Pair<Keys, Keys>(keys, modifiers);

			// True only when a matching executor exists and itself reports the key as handled;
			// false lets the key bubble on.
			return (keysToExecutorRegistry.ContainsKey(pair) && keysToExecutorRegistry[pair]());
		}

		/// <summary>
		/// Registers a command-key which the ApplicationAccess executes when the options form has allowed the ApplicationAccess to override the keypress.
		/// </summary>
        public void RegisterCommandKeyExecutorThatMayBubble(Keys keys, Keys modifiers, CommandKeyExecutorThatMayBubble commandKeyExecutorThatMayBubble)
		{
			var pair = new Pair<Keys, Keys>(keys, modifiers);

			// The first registration for a combination wins; later duplicates are silently
			// ignored.
			if (!keysToExecutorRegistry.ContainsKey(pair))
			{
                keysToExecutorRegistry.Add(pair, commandKeyExecutorThatMayBubble);
			}
		}

        public void RegisterCommandKeyExecutor(Keys keys, Keys modifiers, CommandKeyExecutor commandKeyExecutor)
        {
            // Wraps a plain command as one that always reports the key as handled, so it never
            // bubbles.
            RegisterCommandKeyExecutorThatMayBubble(keys, modifiers, delegate { commandKeyExecutor(); return true; });
        }
    }
}

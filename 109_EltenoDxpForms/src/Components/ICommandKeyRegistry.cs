using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Interface for a command key registry.
	/// </summary>
	internal interface ICommandKeyRegistry
	{
		/// <summary>
		/// Registers a <see cref="CommandKeyExecutorThatMayBubble"/> to process a specific combination of keys.
		/// </summary>
		/// <param name="keys">The key.</param>
		/// <param name="modifiers">The key modifiers.</param>
		/// <param name="commandKeyExecutorThatMayBubble">The command to execute when the specified key and modifiers are pressed.</param>
		void RegisterCommandKeyExecutorThatMayBubble(Keys keys, Keys modifiers, CommandKeyExecutorThatMayBubble commandKeyExecutorThatMayBubble);
	}

    /// <summary>
    /// A callback which will be called when a key is pressed.
    /// </summary>
    internal delegate void CommandKeyExecutor();

    /// <summary>
    /// A callback which will be called when a key is pressed.
    /// </summary>
    /// <returns>true if the key press should be allowed to bubble; otherwise false.</returns>
    internal delegate bool CommandKeyExecutorThatMayBubble();
}

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// A value source whose value the user is prompted for when the action is invoked.
	/// </summary>
	internal interface IPromptSource
	{
		/// <summary>
		/// Gets the label shown in the prompt; empty means the input name is used.
		/// </summary>
		string Label { get; }

		/// <summary>
		/// Gets the description shown in the prompt.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Gets the value a plain boolean prompt starts from.
		/// </summary>
		bool BooleanDefaultValue { get; }
	}
}

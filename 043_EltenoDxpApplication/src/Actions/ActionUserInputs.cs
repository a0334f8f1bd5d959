using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Actions.Dto;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// A class containing user inputs and associated bundle info.
	/// </summary>
	internal sealed class ActionUserInputs
	{
		/// <summary>
		/// The map is held as given, not copied, so later changes by the caller show through
		/// TryGetValue.
		/// </summary>
		private readonly Dictionary<string, string> userInputs;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="userInputs">dictionary with name of userinputs and value</param>
		public ActionUserInputs(Dictionary<string, string> userInputs)
		{
			this.userInputs = userInputs;
		}

		/// <summary>
		/// Tries to get a userInput.
		/// Returns a bool if it was possible to get the userInput.
		/// </summary>
		/// <param name="inputName">The name of the userinput to try to get.</param>
		/// <param name="value">value of the userinput</param>
		public bool TryGetValue(string inputName, out string value)
		{
			return userInputs.TryGetValue(inputName, out value);
		}

		/// <summary>
		/// Gets the uservalues from promptedvalues.
		/// </summary>
		/// <param name="bundle"></param>
		public static ActionUserInputs FromBundle(PromptedValues bundle)
		{
			var inputs = new Dictionary<string, string>();
			foreach (var value in bundle.Values)
			{
				// Dictionary.Add throws on a repeated name, so a bundle with two values of the
				// same name fails here instead of keeping one.
				inputs.Add(value.Name, value.Value);
			}
			return new ActionUserInputs(inputs);
		}
	}
}

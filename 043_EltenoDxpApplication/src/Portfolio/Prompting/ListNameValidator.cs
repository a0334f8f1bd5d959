/*
 * Accepts any list name that is not empty or whitespace only, and otherwise returns false with a
 * localized reason.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	/// <summary>
	/// Validator for list names
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ListNameValidator : IPortfolioNodeNameValidator
	{
		public bool ValidateName(string name, out string reason)
		{
			// Trimming first makes a name of only spaces fail just like an empty one.
			if (string.IsNullOrEmpty(name.Trim()))
			{
				reason = Resources.PortfolioListNameIsEmpty;
				return false;
			}
			reason = string.Empty;
			return true;
		}
	}
}

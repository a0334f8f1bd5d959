/*
 * Checks a proposed element name against the other elements of its parent list, rejecting a name
 * that a sibling already uses and giving a localized reason.
 */
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	/// <summary>
	/// Validator for Element names
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ElementNameValidator : IPortfolioNodeNameValidator
	{
		private readonly PortfolioElement element;
		private readonly PortfolioList parent;

		public ElementNameValidator( PortfolioElement element, PortfolioList parent )
		{
			Robustness.ValidateArgumentNotNull("element", element);
			Robustness.ValidateArgumentNotNull("parent", parent);

			this.element = element;
			this.parent = parent;
		}

		public bool ValidateName(string name, out string reason)
		{
			reason = string.Empty;
			// Keeping the current name is accepted even if a sibling shares it, so an unchanged
			// edit never fails.
			if (name == element.Name)
			{
				return true;
			}

			foreach (PortfolioElement existingElement in parent.Elements)
			{
				// The element itself is skipped by reference, and string == compares ordinally, so
				// "A" and "a" do not clash.
				if (!ReferenceEquals(existingElement, element) && name == existingElement.Name)
				{
					reason = Localization.Format(Properties.Resources.DuplicateElementName, name, parent.Name);
					return false;
				}
			}

			return true;
		}
	}
}

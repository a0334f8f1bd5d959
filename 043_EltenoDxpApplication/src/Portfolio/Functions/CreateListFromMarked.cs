/*
 * Builds a new list named by title from the provider's elements, keeping the first element seen
 * for each name so the result holds each name at most once.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Portfolio.Model;

namespace Elteno.Dxp.Application.Portfolio.Functions {
	internal static class CreateListFromMarked {
		public static PortfolioList Execute(string title, IPortfolioElementProvider elementProvider)
		{
			var list = new PortfolioList { Name = title };
			var addedElementNames = new Dictionary<string, bool>();
			var duplicates = 0;
			foreach (PortfolioElement element in elementProvider.Elements) {
				// Names are compared as exact dictionary keys, so "A" and "a" are both kept, while
				// a later repeat of a name already added is left out.
				if (!addedElementNames.ContainsKey(element.Name)) {
					list.Elements.Add(element);
					addedElementNames.Add(element.Name, true);
				} else {
					duplicates++;
				}
			}
			return list;
		}
	}
}

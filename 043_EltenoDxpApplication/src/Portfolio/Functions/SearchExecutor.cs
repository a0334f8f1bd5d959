/*
 * Compiles a search expression over portfolio nodes and runs it across a portfolio tree. The
 * constructor gives SearchExpression a resolver that maps property names, compared without regard
 * to case, to values: Name for any node, Item and Type for elements, Type, List, Items and Lists
 * for lists, and otherwise annotation values. Search walks the lists in pre-order, testing each
 * list and then its elements, and collects a SearchHit per match.
 */
namespace Elteno.Dxp.Application.Portfolio.Functions;

using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal.Utilities;

/// <summary>
/// Verifies search expressions and executes searches.
/// </summary>
internal class SearchExecutor
{
	// Property names
	public const string SearchPropertyNodeName = "Name";
	public const string SearchPropertyElementName = "Item";
	public const string SearchPropertyListName = "List";
	public const string SearchPropertyListElementCount = "Items"; // Number of element in a list
	public const string SearchPropertyListCount = "Lists"; // Number of sub lists in a list
	public const string SearchPropertyUnnamedAnnotation = "Annotation"; // Get any annotation without a name
	public const string SearchPropertyType = "Type";

	private readonly SearchExpression<PortfolioNode> searchExpression;

	public SearchExecutor(string expression)
	{
		searchExpression = new SearchExpression<PortfolioNode>(
			expression, (PortfolioNode item, string propertyName, out object value) =>
			{
				if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyNodeName, propertyName))
				{
					value = item.Name;
					return true;
				}

				var element = item as PortfolioElement;
				var list = item as PortfolioList;

				// A node that is neither an element nor a list skips both blocks, and an unmatched
				// name falls through to the annotation lookup.
				if (element != null)
				{
					if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyElementName, propertyName))
					{
						value = element.Name;
						return true;
					}

					if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyType, propertyName))
					{
						// Type yields the word Item for elements and List for lists, so comparing
						// Type with List matches only lists.
						value = SearchPropertyElementName;
						return true;
					}
				}
				else if (list != null)
				{
					if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyType, propertyName))
					{
						value = SearchPropertyListName;
						return true;
					}

					if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyListName, propertyName))
					{
						value = list.Name;
						return true;
					}

					if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyListElementCount, propertyName))
					{
						value = list.Elements.Count;
						return true;
					}

					if (StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyListCount, propertyName))
					{
						value = list.Lists.Count;
						return true;
					}
				}

				// With no annotations, any name not handled above resolves to not found.
				if (item.Annotations.Count == 0)
				{
					value = null;
					return false;
				}

				// Every matching annotation is collected, so a name used twice on one node yields
				// both values.
				var propertyValues = new List<object>();

				var isFound = false;
				for (var i = 0; i < item.Annotations.Count; i++)
				{
					var annotation = item.Annotations[i];
					// Annotation names compare by invariant culture ignoring case, while the
					// built-in names compare ordinally.
					if (StringComparer.InvariantCultureIgnoreCase.Equals(annotation.Name, propertyName))
					{
						isFound = true;
						propertyValues.Add(annotation.Value);
					}
					else if (string.IsNullOrEmpty(annotation.Name) && StringComparer.OrdinalIgnoreCase.Equals(SearchPropertyUnnamedAnnotation, propertyName))
					{
						// An annotation with a null or empty name can be reached only through the
						// Annotation property.
						isFound = true;
						propertyValues.Add(annotation.Value);
					}
				}

				if (isFound)
				{
					// The whole list is returned even when it holds a single value.
					value = propertyValues;
					return true;
				}

				value = null;
				return false;
			});
	}

	/// <summary>
	/// Searches the portfolio.
	/// </summary>
	/// <exception cref="System.ArgumentException"> If the parse of the search expression fails (on construction of the Searchexecutor)
	/// or type mismatch occurs at runtime.</exception>
	public IEnumerable<SearchHit> Search(PortfolioList root)
	{
		using (Timing.BeginBlock("Portfolio.Search"))
		{
			var hits = new List<SearchHit>();
			// Search on portfolio lists only, in a pre order manner
			root.ForEach(
				list =>
				{
					AddElementsThatMatch(list, hits);
				},
				TraversalMode.PreOrder
				);
			return hits;
		}
	}

	private void AddElementsThatMatch(PortfolioList list, ICollection<SearchHit> hits)
	{
		if (searchExpression.Match(list))
		{
			// A null element marks a hit on the list itself, and element hits carry their parent
			// list.
			hits.Add(new SearchHit(list, null));
		}

		list.Elements.ForEach(
			element =>
			{
				if (searchExpression.Match(element))
				{
					hits.Add(new SearchHit(list, element));
				}
			});
	}
}

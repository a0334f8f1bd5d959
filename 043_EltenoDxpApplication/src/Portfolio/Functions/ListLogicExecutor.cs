/*
 * Combines lists by element name as intersection, union or difference, and the results hold clones
 * of the first element seen for each name rather than the input elements themselves. When several
 * input elements share a name, the annotations of each later one are cloned and appended to the
 * kept clone, so annotations gather across lists. Each result is the value collection of the
 * working dictionary.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Functions {
	[DoNotUseOutsideAssembly]
	internal static class ListLogicExecutor {
		/// <summary>
		/// The first list seeds the result with clones, then each further list keeps only names
		/// already present. Example: A{x,y}, B{y,z}, C{y} gives {y}, carrying y's annotations from
		/// all three lists. The loop stops early once nothing is left, and no lists give an empty
		/// result.
		/// </summary>
		public static ICollection<PortfolioElement> PerformAndOperation(IEnumerable<PortfolioList> lists) {
			Dictionary<string, PortfolioElement> result = new Dictionary<string, PortfolioElement>();
			var listsToProcess = new List<PortfolioList>(lists);
			if (listsToProcess.Count == 0) {
				return result.Values;
			}
			AddAndCloneAllElements(listsToProcess[0], result);
			listsToProcess.RemoveAt(0);

			foreach (PortfolioList list in listsToProcess) {
				Dictionary<string, PortfolioElement> tempResult = new Dictionary<string, PortfolioElement>();
				foreach (PortfolioElement element in list.Elements) {
					PortfolioElement resultElement;
					if (result.TryGetValue(element.Name, out resultElement)) {
						CopyAnnotations(element, resultElement);
						// A name repeated within the same list still copies its annotations each
						// time but is kept once.
						if (!tempResult.ContainsKey(element.Name)) {
							tempResult.Add(resultElement.Name, resultElement);
						}
					}
				}
				result = tempResult;
				if (result.Count == 0) {
					break;
				}
			}
			return result.Values;
		}

		/// <summary>
		/// Keeps the elements of onlyList whose names occur in no other list. onlyList is skipped
		/// by reference when it also appears in lists, so it does not remove its own names.
		/// </summary>
		public static ICollection<PortfolioElement> PerformOnlyOperation(IEnumerable<PortfolioList> lists, PortfolioList onlyList) {
			var result = new Dictionary<string, PortfolioElement>();
			AddAndCloneAllElements(onlyList, result);
			foreach (PortfolioList list in lists) {
				if (!ReferenceEquals(onlyList, list)) {
					foreach (PortfolioElement element in list.Elements) {
						result.Remove(element.Name);
					}
				}
			}
			return result.Values;
		}

		/// <summary>
		/// The first occurrence of each name is cloned, and later occurrences only add their
		/// annotations to that clone.
		/// </summary>
		public static ICollection<PortfolioElement> PerformOrOperation(IEnumerable<PortfolioList> lists) {
			Dictionary<string, PortfolioElement> result = new Dictionary<string, PortfolioElement>();
			foreach (PortfolioList list in lists) {
				foreach (PortfolioElement element in list.Elements) {
					if (!result.ContainsKey(element.Name)) {
						result.Add(element.Name, (PortfolioElement)element.Clone());
					} else {
						PortfolioElement resultElement = result[element.Name];
						CopyAnnotations(element, resultElement);
					}
				}				
			}
			return result.Values;
		}

		/// <summary>
		/// Duplicate names within one list merge into one clone that gathers the annotations of
		/// each repeat.
		/// </summary>
		private static void AddAndCloneAllElements(PortfolioList list, IDictionary<string, PortfolioElement> result) {
			foreach (PortfolioElement element in list.Elements) {
				if (!result.ContainsKey(element.Name)) {
					result.Add(element.Name, (PortfolioElement)element.Clone());
				} else {
					CopyAnnotations(element, result[element.Name]);
				}
			}
		}

		private static void CopyAnnotations(PortfolioNode source, PortfolioNode target) {
			foreach (PortfolioAnnotation sourceAnnotation in source.Annotations) {
				target.Annotations.Add(sourceAnnotation.Clone());
			}
		}
	}
}

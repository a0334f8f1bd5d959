/*
 * Maps each element name to a tag naming every list that holds it, then groups a column's index
 * sets by tag. GetElementNameToTagMap builds the tag text, and GetTagToIndexSetMapForIndexedColumn
 * takes such a map and merges the index sets of all keys that share a tag. As a result, names held
 * by exactly the same set of lists fall under one tag.
 */
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Functions {
	[DoNotUseOutsideAssembly]
	internal class PortfolioRole {
		private const string TagSeparator = ", ";

		/// <summary>
		/// Each list name is recorded once per element, even if the element repeats in that list or
		/// two lists share a name. Example: x in lists A and B and y only in B give x -&gt; "A, B"
		/// and y -&gt; "B", with names joined in the order the inner dictionary enumerates its
		/// keys.
		/// </summary>
		public static Dictionary<string, string> GetElementNameToTagMap(IEnumerable<PortfolioList> selection) {
			Dictionary<string, Dictionary<string, bool>> elementNameToTagsMap = new Dictionary<string, Dictionary<string, bool>>();
			foreach (PortfolioList list in selection) {
				string listName = list.Name;
				foreach (PortfolioElement element in list.Elements) {
					string elementName = element.Name;
					Dictionary<string, bool> tags;
					if (elementNameToTagsMap.TryGetValue(elementName, out tags)) {
						if (tags.ContainsKey(listName)) {
							continue;
						}
					} else {
						tags = new Dictionary<string, bool>();
						elementNameToTagsMap[elementName] = tags;
					}
					tags.Add(listName, true);
				}
			}

			Dictionary<string, string> tagsToElementMap = new Dictionary<string, string>();
			foreach (string elementName in elementNameToTagsMap.Keys) {
				StringBuilder tagToElementValue = new StringBuilder();
				Dictionary<string, bool> tags = elementNameToTagsMap[elementName];
				foreach (string listName in tags.Keys) {
					if (tagToElementValue.Length > 0) {
						tagToElementValue.Append(TagSeparator);
					}
					tagToElementValue.Append(listName);
				}
				tagsToElementMap[elementName] = tagToElementValue.ToString();
			}
			return tagsToElementMap;
		}

		/// <summary>
		/// Keys the column has no index set for are skipped, and a tag reached by several keys gets
		/// the union of their sets. Example: x -&gt; "B" and y -&gt; "B" give "B" -&gt; the rows of
		/// x or y.
		/// </summary>
		public static Dictionary<string, IndexSet> GetTagToIndexSetMapForIndexedColumn(Dictionary<string, string> listToTagMap, IColumnValueMatcher column) {
			var result = new Dictionary<string, IndexSet>();
			foreach (var map in listToTagMap) {
				var listName = map.Key;
				string tag = map.Value;
				IndexSet idxSet;
				if (column.TryGetIndexSetFor(listName, out idxSet)) {
					IndexSet existing;
					if (!result.TryGetValue(tag, out existing)) {
						result.Add(tag, idxSet);
					} else {
						var combinedIdxSet = IndexSet.Or(idxSet, existing);
						result[tag] = combinedIdxSet;
					}
				}
			}
			return result;
		}
	}
}

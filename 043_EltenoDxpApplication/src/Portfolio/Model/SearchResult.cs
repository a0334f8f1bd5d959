/*
 * Stores search hits as an array and, in one pass, counts hits per list and records each list in
 * order of its first hit. Hits, Elements and the per-list counts all come from that one array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Elteno.Dxp.Application.Portfolio.Model {
	internal class SearchResult {
		private readonly SearchHit[] hits;
		private readonly ReadOnlyCollection<PortfolioList> lists;
		private readonly Dictionary<PortfolioList, ListHits> listHitsMap;

		public SearchResult(IEnumerable<SearchHit> results) {
			hits = new List<SearchHit>(results).ToArray();
			var findMap = new Dictionary<PortfolioList, ListHits>();
			var findLists = new List<PortfolioList>();
			// Example: for hits (L, null), (L, e1), (L, e2), the first hit has no element and
			// starts L at 0, and the next two raise it to 2. A list whose first hit has an element
			// starts at 1.
			for (var hitIndex = 0; hitIndex < hits.Length; hitIndex++) {
				var pfsh = hits[hitIndex];
				ListHits hitEntry;
				if (findMap.TryGetValue(pfsh.List, out hitEntry)) {
					hitEntry.NumHits++;
				} else {
					ListHits list = null;
					if (pfsh.Element == null) {
						list = new ListHits(0);
					} else {
						list = new ListHits();
					}
					findMap.Add(pfsh.List, list);
					findLists.Add(pfsh.List);
				}
			}
			lists = findLists.AsReadOnly();
			listHitsMap = findMap;
		}

		/// <summary>
		/// Each read builds a new empty instance.
		/// </summary>
		public static SearchResult Empty {
			get {
				return new SearchResult(Array.Empty<SearchHit>());
			}
		}

		public IEnumerable<PortfolioElement> Elements {
			get {
				// A hit without an element yields null here.
				foreach (var hit in Hits) {
					yield return hit.Element;
				}
			}
		}

		public SearchHit[] Hits {
			get {
				return hits;
			}
		}

		public ReadOnlyCollection<PortfolioList> Lists {
			get {
				return lists;
			}
		}

		public int NumberOfHits {
			get {
				return hits.Length;
			}
		}

		/// <summary>
		/// For a list with no hit, returns false and a count of 0; for a list whose only hit had no
		/// element, returns true with 0.
		/// </summary>
		public bool GetNumberOfHitsForList(PortfolioList list, out int numberOfHits) {
			ListHits hits;
			if (listHitsMap.TryGetValue(list, out hits)) {
				numberOfHits = hits.NumHits;
				return true;
			}
			numberOfHits = 0;
			return false;
		}

		private class ListHits {
			public ListHits() {
				this.NumHits = 1;
			}

			public ListHits(int numHits) {
				this.NumHits = numHits;
			}

			public int NumHits { get; set; }
		}
	}
}

/*
 * Pairs a matched element with the list it was found in. The element may be null, which
 * SearchResult treats as a match on the list with no element.
 */
namespace Elteno.Dxp.Application.Portfolio.Model {
	internal class SearchHit {
		private readonly PortfolioElement element;
		private readonly PortfolioList list;

		public SearchHit(PortfolioList list, PortfolioElement element) {
			this.list = list;
			this.element = element;
		}

		public PortfolioElement Element {
			get {
				return this.element;
			}
		}

		public PortfolioList List {
			get {
				return this.list;
			}
		}
	}
}

using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// The pages of one principal search already fetched from the server, by page index. A new
	/// search gets a new cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PrincipalSearchResultCache
	{
		private readonly Dictionary<int, Root> pages = new Dictionary<int, Root>();

		/// <summary>
		/// Whether the page was fetched before.
		/// </summary>
		public bool IsCached(int pageIndex) => pages.ContainsKey(pageIndex);

		/// <summary>
		/// The fetched page.
		/// </summary>
		public Root GetCachedPage(int pageIndex) => pages[pageIndex];

		/// <summary>
		/// Keeps a fetched page, replacing any page kept under that index.
		/// </summary>
		public void CachePage(int pageIndex, Root page) => pages[pageIndex] = page;
	}
}

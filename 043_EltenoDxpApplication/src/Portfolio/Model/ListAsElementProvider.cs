/*
 * Exposes a fixed list of names as portfolio elements, copying the names once at construction so
 * later changes to the caller's sequence do not show through.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Portfolio.Functions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Model
{
	/// <summary>
	/// An <see cref="IPortfolioElementProvider"/> that provides elements for a list of names
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ListAsElementProvider : IPortfolioElementProvider
	{
		private readonly List<string> list;

		public ListAsElementProvider( IEnumerable<string> list )
		{
			this.list = new List<string>(list);
		}

		public IEnumerable<PortfolioElement> Elements
		{
			// Every enumeration builds new PortfolioElement objects, so two passes give distinct
			// instances with the same names.
			get { foreach (string name in list) yield return new PortfolioElement {Name = name}; }
		}

		public bool MayHaveElements
		{
			get { return list.Count > 0; }
		}
	}
}

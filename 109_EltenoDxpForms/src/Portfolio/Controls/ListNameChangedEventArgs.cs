/*
 * Immutable event data that pairs a PortfolioList with its new name; both values are set once in
 * the constructor and exposed read-only.
 */
using System;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	[DoNotUseOutsideAssembly]
	class ListNameChangedEventArgs : EventArgs
	{
		private readonly PortfolioList list;
		private readonly string newName;

		public ListNameChangedEventArgs(PortfolioList list, string newName)
		{
			this.list = list;
			this.newName = newName;
		}

		public PortfolioList List
		{
			get
			{
				return list;
			}
		}

		public string NewName
		{
			get
			{
				return newName;
			}
		}
	}
}

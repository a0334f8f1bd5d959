/*
 * Holds the choices for combining portfolio lists: an operation, a result name, a single list and
 * a set of selected lists. It starts with an empty name and no selected lists, while OnlyList
 * stays null until set.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Portfolio.Model;

namespace Elteno.Dxp.Application.Portfolio.Prompting
{
	internal class ListLogic
	{
		private ListLogicOperation operation;
		private string listName;
		private PortfolioList onlyList;
		private List<PortfolioList> selectedLists;

		public ListLogic(ListLogicOperation operation)
		{
			this.operation = operation;
			// Default list name
			listName = string.Empty;
			// Default selectedLists
			selectedLists = new List<PortfolioList>( 0 );
		}

		public string ListName
		{
			get
			{
				return listName;
			}
			set
			{
				listName = value;
			}
		}

		public ListLogicOperation Operation
		{
			get
			{
				return operation;
			}
			set
			{
				operation = value;
			}
		}

		public PortfolioList OnlyList
		{
			get
			{
				return onlyList;
			}
			set {
				onlyList = value;
			}
		}

		public IEnumerable<PortfolioList> SelectedLists
		{
			get
			{
				return selectedLists;
			} 		
			set {
				// Copies the given sequence, so later changes to the caller's collection are not
				// seen; a null value makes the List constructor throw.
				selectedLists = new List<PortfolioList>(value);
			}
		}
	}
}

using System.Collections.Generic;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Holds configuration for data model grand totals generation.
	/// </summary>
	internal class PlotDataGrandTotalDefinition
	{
		/// <summary>
		/// Copies of the lists passed in are stored, so later changes to the caller's lists do not
		/// reach this definition.
		/// </summary>
		private readonly string name;
		private readonly List<PlotDataSubTotalDefinition> subTotalDefinitions;
		private readonly List<string> axesToIgnore;

		/// <summary>
		/// Creates an instance of the <see cref="PlotDataGrandTotalDefinition"/> class.
		/// </summary>
		/// <param name="name">The name of the grand total itself (don't confuse this with the name given to the
		/// total columns, which is the same for all columns).</param>
		/// <param name="subTotalDefinitions">The definitions of the subtotals to link to the grand total.</param>
		/// <param name="axesToIgnore">The axes that needs to be ignored during the grand total calculations.</param>
		public PlotDataGrandTotalDefinition(string name, IList<PlotDataSubTotalDefinition> subTotalDefinitions, IList<string> axesToIgnore)
		{
			this.subTotalDefinitions = new List<PlotDataSubTotalDefinition>(subTotalDefinitions);
			this.name = name;
			// AddRange throws if axesToIgnore is null; a null subTotalDefinitions likewise makes
			// the List constructor above throw.
			this.axesToIgnore = new List<string>();
			this.axesToIgnore.AddRange(axesToIgnore);
		}

		/// <summary>
		/// Gets the name of the grand total context itself (don't confuse this with the name given to the
		/// total columns, which is the same for all columns).
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Gets axes that needs to be removed when making the grand total calculations.
		/// </summary>
		public IList<string> AxesToIgnore
		{
			get { return this.axesToIgnore; }
		}

		/// <summary>
		/// Gets the list of subtotals linked to the grand total.
		/// </summary>
		public IList<PlotDataSubTotalDefinition> SubTotalDefinitions
		{
			get { return this.subTotalDefinitions; }
		}
	}
}

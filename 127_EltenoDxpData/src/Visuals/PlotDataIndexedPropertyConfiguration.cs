using System.Collections.Generic;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Wraps an indexed property and its axis
	/// </summary>
	internal class PlotDataIndexedPropertyConfiguration
	{
		/// <summary>
		/// Holds a copied list of axis names; the indexed property itself is stored by reference.
		/// </summary>
		private readonly string name;
		private readonly List<string> axisNames;
		private readonly IIndexedProperty indexedProperty;

		/// <summary>
		/// Creates a new instance of the <see cref="PlotDataIndexedPropertyConfiguration"/> class.
		/// </summary>
		/// <param name="name">The name of the indexed property.</param>
		/// <param name="axes">The axes with the category names to include.</param>
		/// <param name="indexedProperty">The indexed property.</param>
		public PlotDataIndexedPropertyConfiguration(string name, IList<string> axes, IIndexedProperty indexedProperty)
		{
			this.name = name;
			this.axisNames = new List<string>();
			// A null axes list throws here. Duplicates are kept, and so is their order.
			foreach (string axis in axes)
			{
				this.axisNames.Add(axis);
			}
			this.indexedProperty = indexedProperty;
		}

		/// <summary>
		/// Gets the name of the indexed property.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the names of the axes to indlude in the column names. These correspond to the categories of
		/// the indexed axis.
		/// </summary>
		public IList<string> AxisNames
		{
			get { return this.axisNames; }
		}

		/// <summary>
		/// Gets the indexedproperty.
		/// </summary>
		public IIndexedProperty IndexedProperty
		{
			get { return this.indexedProperty; }
		}
	}
}

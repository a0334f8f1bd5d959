namespace Elteno.Dxp.Data
{
	using System;

	/// <summary>
	/// Interface that describes settings related to the filter creation preference
	/// </summary>
	internal interface IAutoCreateFiltersPreference
	{
		/// <summary>
		/// Gets or sets a value indicating whether filters of visualizations should be created
		/// automatically when adding visualizations/calculated columns to the document
		/// </summary>
		bool AutoCreateFilters { get; set; }

		/// <summary>
		/// Occurs when the value of the node preference <see cref="AutoCreateFilters"/> is changed.
		/// </summary>
		event EventHandler AutoCreateFiltersChanged;
	}
}

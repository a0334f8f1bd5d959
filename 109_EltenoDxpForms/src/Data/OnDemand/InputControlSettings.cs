namespace Elteno.Dxp.Forms.Data.OnDemand
{
	using System.Collections.Generic;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.OnDemand;

	/// <summary>
	/// What the input controls of an on-demand parameter start from: the parameter, the table
	/// being configured, the suggested source table and markings, and the loader of distinct values.
	/// </summary>
	internal sealed class InputControlSettings
	{
		/// <summary>
		/// Creates the settings for the input controls of <paramref name="parameter"/>.
		/// </summary>
		public InputControlSettings(DataOnDemandParameter parameter, DataTable activeDataTable, DataTable defaultDataTable, IList<string> defaultSelections, IDataOnDemandDistinctValuesLoader distinctValuesLoader, DataTable selectedTable, DataOnDemandSettings dataOnDemandSettings)
		{
			Parameter = parameter;
			ActiveDataTable = activeDataTable;
			DefaultDataTable = defaultDataTable;
			DefaultSelections = defaultSelections;
			DistinctValuesLoader = distinctValuesLoader;
			SelectedTable = selectedTable;
			DataOnDemandSettings = dataOnDemandSettings;
		}

		/// <summary>
		/// Gets the parameter whose input is defined.
		/// </summary>
		public DataOnDemandParameter Parameter { get; }

		/// <summary>
		/// Gets the table whose on-demand settings are edited.
		/// </summary>
		public DataTable ActiveDataTable { get; }

		/// <summary>
		/// Gets the table suggested as the source of the input, or null.
		/// </summary>
		public DataTable DefaultDataTable { get; }

		/// <summary>
		/// Gets the names of the markings suggested to limit the input, or null.
		/// </summary>
		public IList<string> DefaultSelections { get; }

		/// <summary>
		/// Gets the loader of the parameter's distinct values.
		/// </summary>
		public IDataOnDemandDistinctValuesLoader DistinctValuesLoader { get; }

		/// <summary>
		/// Gets the table that is left out of the tables offered as sources.
		/// </summary>
		public DataTable SelectedTable { get; }

		/// <summary>
		/// Gets the on-demand settings being edited.
		/// </summary>
		public DataOnDemandSettings DataOnDemandSettings { get; }
	}
}

using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// The global settings for Data Optimization.
	/// </summary>
	internal sealed class DataOptimizationSettings
	{
		private bool dropMemoryWhenSwitchingPages;
		private bool useSpecialPivotWhenApplicable;
		/// <summary>
		/// These initial values match the preference defaults and hold until LoadSettings copies
		/// the current preferences in.
		/// </summary>
		private int gapFillingLimit = 500000;
		private int markingWhereClauseLimit = 1000;
		private int markingInQueryLimit = 15000;
		private bool showFilteredByOthers = true;
		private int maxCrossHierarchyLeafNodeCount = 10000000;
		private bool reloadDataAsynchronously = true;
		/// <summary>
		/// Read from the settings file when the instance is built; LoadSettings never changes it.
		/// </summary>
		private int maxNumberOfAddDataInputsOnWeb = Settings.Default.MaxConcurrentInputsOnWeb;

		/// <summary>
		/// Gets a value indicating whether on-demand tables that might not have <see cref="DataProperty.Reloadable"/> set to
		/// true should save their data when saving a document. This corresponds to <see cref="DataOptimizationPreferences.AllowSavingOnDemandData"/>.
		/// </summary>
		public bool AllowSavingOnDemandData { get; private set; } = true;

		/// <summary>
		/// Gets a value indicating whether SBDF export operations should use run-length encoding
		/// for the columns where it takes up the least amount of space. This corresponds to
		/// DataOptimizationPreferences.ExportRleSbdf.
		/// </summary>
		public bool ExportRleSbdf { get; private set; } = true;

		/// <summary>
		/// Only code in this assembly creates the instance; it holds defaults until LoadSettings is
		/// called.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataOptimizationSettings() { }

		/// <summary>
		/// Gets the maximum number of leaf nodes in a cross hierarchy.
		/// </summary>
		public int MaxCrossHierarchyLeafNodeCount
		{
			get
			{
				return this.maxCrossHierarchyLeafNodeCount;
			}
		}

		/// <summary>
		/// Gets the maximum number of markable that will be added as one gap 
		/// filling block when calculating filled.
		/// </summary>
		public int GapFillingLimit
		{
			get { return this.gapFillingLimit; }
		}

		/// <summary>
		/// Gets the maximum number where clause entries in a query for marking.
		/// </summary>
		public int MarkingWhereClauseLimit
		{
			get { return this.markingWhereClauseLimit; }
		}

		/// <summary>
		/// Gets the maximum number in clause entries in a query for marking.
		/// </summary>
		public int MarkingInQueryLimit
		{
			get { return this.markingInQueryLimit; }
		}

		/// <summary>
		/// Gets a value indicating if Data extensions deriving from <see cref="DataExtension"/> which relate to active filters should filter out data (rows) from visualizations, i.e. "Filtered By Others" functionality.
		/// </summary>
		public bool ShowFilteredByOthers
		{
			get
			{
				return this.showFilteredByOthers;
			}
		}

		/// <summary>
		/// Gets a Value indicating whether we should drop some detail data in visualizations when switching pages.
		/// </summary>
		public bool DropVisualizationMemoryWhenSwitchingPages
		{
			get
			{
				return this.dropMemoryWhenSwitchingPages;
			}
		}
		
		/// <summary>
		/// Use the special pivot query table conversion when it is applicable, if not enabled the generic filter query table is used
		/// </summary>
		public bool UseSpecialPivotWhenApplicable
		{
			get
			{
				return this.useSpecialPivotWhenApplicable;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether data should be reloaded asynchronously.
		/// </summary>
		public bool ReloadDataAsynchronously
		{
			get
			{
				return this.reloadDataAsynchronously;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the <see cref="DataReloadManager"/> will be used to reload data from referenced data files.
		/// </summary>
		public bool UseLegacyReload { get; private set; }

		/// <summary>
		/// Gets a value indicating whether on-demand tables that would be out-of-engine will be embedded
		/// into the analysis document they are part of instead. Input that cannot normally be embedded will
		/// still be out-of-engine and the on-demand data retrieval might fail.
		/// Identical to the preference <see cref="DataOptimizationPreferences.DisableAutomaticOnDemandInEmbeddedTables"/>
		/// </summary>
		public bool DisableAutomaticOnDemandInEmbeddedTables { get; private set; }

		/// <summary>
		/// Gets the value for maximum number of add data inputs on Web Player, as found in the settings file.
		/// </summary>
		public int MaxNumberOfAddDataInputsOnWeb => maxNumberOfAddDataInputsOnWeb;

		/// <summary>
		/// Load the global data optimization global settings from a data optimization preference category.
		/// </summary>
		/// <param name="preferenceManager"> The preference manager to get the current settings from.</param>
		/// <param name="serverless">True if running in serverless</param>
		public void LoadSettings(PreferenceManager preferenceManager, bool serverless)
		{
			// Every value except the three filter and marking values below is always copied from
			// the preferences, whatever serverless is.
			var category = preferenceManager.GetPreference<DataOptimizationPreferences>();
			this.gapFillingLimit = category.GapFillingLimit;
			this.dropMemoryWhenSwitchingPages = category.DropVisualizationMemoryWhenSwitchingPages;
			this.maxCrossHierarchyLeafNodeCount = category.MaxCrossHierarchyLeafNodeCount;
			this.useSpecialPivotWhenApplicable = category.UseSpecialPivotWhenApplicable;
			this.reloadDataAsynchronously = category.ReloadDataAsynchronously;
			this.UseLegacyReload = category.UseLegacyReloadData;
			this.AllowSavingOnDemandData = category.AllowSavingOnDemandData;
			this.DisableAutomaticOnDemandInEmbeddedTables = category.DisableAutomaticOnDemandInEmbeddedTables;
			this.ExportRleSbdf = category.ExportRleSbdf;

			// Serverless runs take the "Filtered By Others" flag and both marking limits from the
			// settings file, so server preference values for these three are ignored there.
			if (serverless)
			{
				// When serverless, the filter and marking related values are taken from the settings file
				showFilteredByOthers = Settings.Default.Desktop_Preference_ShowFilteredByOthers;
				this.markingWhereClauseLimit = Settings.Default.Desktop_Preference_MarkingWhereClauseLimit;
				this.markingInQueryLimit = Settings.Default.Desktop_Preference_MarkingInQueryLimit;
			}
			else
			{
				showFilteredByOthers = category.ShowFilteredByOthers;
				this.markingWhereClauseLimit = category.MarkingWhereClauseLimit;
				this.markingInQueryLimit = category.MarkingInQueryLimit;
			}
		}
	}
}

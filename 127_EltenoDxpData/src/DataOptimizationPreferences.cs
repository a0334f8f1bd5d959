using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// These preferences controls optimizations in how select 
	/// functionality is performed.
	/// </summary>
	[PersistenceVersion(8, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class DataOptimizationPreferences : PreferenceBase
	{
		/// <summary>
		/// The marking where clause limit default value.
		/// </summary>
		internal const int MarkingWhereClauseLimitDefault = 1000;

		/// <summary>
		/// The marking in query limit default value.
		/// </summary>
		internal const int MarkingInQueryLimitDefault = 15000;

		/// <summary>
		/// Default for the gap filling limit preference, stored under the name
		/// "MaxMissingTimeParts"; DataOptimizationSettings starts from the same 500000 literal, so
		/// change both together.
		/// </summary>
		internal const int MaxMissingTimePartsDefault = 500000;

		/// <summary>
		/// The gap filling limit property.
		/// </summary>
		private readonly PreferenceProperty<int> gapFillingLimit;

		/// <summary>
		/// The marking where clause limit property.
		/// </summary>
		private readonly PreferenceProperty<int> markingWhereClauseLimit;
		
		/// <summary>
		/// The marking in query limit property.
		/// </summary>
		private readonly PreferenceProperty<int> markingInQueryLimit;
        
		/// <summary>
		/// The filter out data extended related to the active filter, i.e. "Filtered By Others" functionality property.
		/// </summary>
		private readonly PreferenceProperty<bool> showFilteredByOthers;

		/// <summary>
		/// The drop memory when switching pages property.
		/// </summary>
		private readonly PreferenceProperty<bool> dropVisualizationMemoryWhenSwitchingPages32;

		/// <summary>
		/// The drop memory when switching pages property.
		/// </summary>
		private readonly PreferenceProperty<bool> dropVisualizationMemoryWhenSwitchingPages64;

		/// <summary>
		/// Sets the maximum number of leaf nodes in a crosshierarchy
		/// </summary>
		private readonly PreferenceProperty<int> maxCrossHierarchyLeafNodeCount;

		/// <summary>
		/// Use the special pivot query table conversion when it is applicable, if not enabled the generic filter query table is used
		/// </summary>
		private readonly PreferenceProperty<bool> useSpecialPivotWhenApplicable;

		/// <summary>
		/// Reload data asynchronously or not.
		/// </summary>
		private readonly PreferenceProperty<bool> reloadDataAsynchronously;

		/// <summary>
		/// If true, the <see cref="DataReloadManager"/> will be used to reload data from referenced data files.
		/// </summary>
		private readonly PreferenceProperty<bool> legacyReloadData;

		/// <summary>
		/// Allow on-demand tables that might not have <see cref="DataProperty.Reloadable"/> set to true to save their data.
		/// </summary>
		private readonly PreferenceProperty<bool> allowSavingOnDemandData;

		/// <summary>
		/// If true, on-demand tables that would be out-of-engine will be embedded into the analysis documents they are
		/// part of instead. Even if removed from the document, on-demand tabled will save and load properly. Table caching
		/// might be disabled if used.
		/// <seealso cref="InhibitedOnDemandDataTable"/>
		/// </summary>
		private readonly PreferenceProperty<bool> disableAutomaticOnDemandInEmbeddedTables;

		/// <summary>
		/// If true, <see cref="Table.Export"/> operations and <see cref="ComputedColumn.Export"/> operations will write
		/// SBDF streams using run-length encoding for all columns that prove to be smaller that way.
		/// </summary>
		private readonly PreferenceProperty<bool> exportRleSbdf;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOptimizationPreferences"/> class.
		/// </summary>
		public DataOptimizationPreferences()
		{
			// Each preference is registered once here; the string passed first is the persisted
			// key, so renaming it loses values already stored on the server.
			var gapFillingLimitProperty = new PreferenceProperty<int>(
				"MaxMissingTimeParts",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				MaxMissingTimePartsDefault);
			// AddPreference returns the property that the getters below read, so each field must
			// be assigned from its own registration.
			this.gapFillingLimit = AddPreference(gapFillingLimitProperty);

			// The 1000 default here matches the initial value in DataOptimizationSettings, used
			// before LoadSettings runs.
			var markingWhereClauseLimitProperty = new PreferenceProperty<int>(
				"MarkingWhereClauseLimit",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				MarkingWhereClauseLimitDefault);
			this.markingWhereClauseLimit = AddPreference(markingWhereClauseLimitProperty);

			// The 15000 default here matches the initial value in DataOptimizationSettings.
			var markingInQueryLimitProperty = new PreferenceProperty<int>(
				"MarkingInQueryLimit",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				MarkingInQueryLimitDefault);
			this.markingInQueryLimit = AddPreference(markingInQueryLimitProperty);
			
			// Defaults to true, as does the field in DataOptimizationSettings.
			var showFilteredByOthersProperty = new PreferenceProperty<bool>(
				"ShowFilteredByOthers",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				true);
			this.showFilteredByOthers = AddPreference(showFilteredByOthersProperty);

			// Separate 32-bit and 64-bit preferences let the page switch memory drop be tuned per
			// process width; both default to false.
			var DropVisualizationMemoryWhenSwitchingPages32Property = new PreferenceProperty<bool>(
				"DropVisualizationMemoryWhenSwitchingPages32",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				false);
			this.dropVisualizationMemoryWhenSwitchingPages32 = AddPreference(DropVisualizationMemoryWhenSwitchingPages32Property);

			var DropVisualizationMemoryWhenSwitchingPages64Property = new PreferenceProperty<bool>(
				"DropVisualizationMemoryWhenSwitchingPages64",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				false);
			this.dropVisualizationMemoryWhenSwitchingPages64 = AddPreference(DropVisualizationMemoryWhenSwitchingPages64Property);

			// Ten million leaf nodes by default, the same literal DataOptimizationSettings starts
			// from.
			var MaxCrossHierarchyLeafNodeCountProperty = new PreferenceProperty<int>(
				"MaxCrossHierarchyLeafNodeCount",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				10000000);
			this.maxCrossHierarchyLeafNodeCount = AddPreference(MaxCrossHierarchyLeafNodeCountProperty);

			// Off by default, so the generic filter query table conversion is used unless this is
			// turned on.
			PreferenceProperty<bool> useSpecialPivotWhenApplicableProperty = new PreferenceProperty<bool>(
				"UseSpecialPivotWhenApplicable",
				"1.0",
				PreferencePersistenceScope.Server,
				PreferenceUsage.UserGroup,
				false);

			this.useSpecialPivotWhenApplicable = AddPreference(useSpecialPivotWhenApplicableProperty);

			// The remaining preferences share the same version, scope and usage as those above and
			// are built inline.
			this.reloadDataAsynchronously = AddPreference(new PreferenceProperty<bool>("ReloadDataAsynchronously", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));

			this.legacyReloadData = AddPreference(new PreferenceProperty<bool>("LegacyReloadData", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, false));

			this.allowSavingOnDemandData = AddPreference(new PreferenceProperty<bool>("AllowSavingOnDemandData", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));

			this.disableAutomaticOnDemandInEmbeddedTables = AddPreference(new PreferenceProperty<bool>("DisableAutomaticOnDemandInEmbeddedTables", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, false));

			// The persisted key is "ExportSbdfWithRunLengthEncoding", not the field name; keep the
			// key if the field is renamed.
			this.exportRleSbdf = AddPreference(new PreferenceProperty<bool>("ExportSbdfWithRunLengthEncoding", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, true));
		}

		/// <summary>
		/// Gets a value indicating whether exported SBDF files will use run-length encoding
		/// </summary>
		public bool ExportRleSbdf
		{
			get { return this.exportRleSbdf.Value; }
		}

		/// <summary>
		/// Gets use the special pivot query table conversion when it is applicable, if not enabled the generic filter query table is used
		/// </summary>
		public bool UseSpecialPivotWhenApplicable
		{
			get { return useSpecialPivotWhenApplicable.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether data should be reloaded asynchronously.
		/// </summary>
		public bool ReloadDataAsynchronously
		{
			get { return reloadDataAsynchronously.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="DataReloadManager"/> will be used to reload data from referenced data files.
		/// </summary>
		public bool UseLegacyReloadData
		{
			get { return legacyReloadData.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether on-demand tables that might not have <see cref="DataProperty.Reloadable"/> set to
		/// true should save their data when saving a document.
		/// </summary>
		public bool AllowSavingOnDemandData
		{
			get { return allowSavingOnDemandData.Value; }
		}

		/// <summary>
		/// Gets a value indicating whether on-demand data can normally be embedded into the analysis document it is part of.
		/// If true, on-demand tables that would be out-of-engine will be embedded into their analysis documents instead.
		/// Input that cannot normally be embedded will still be out-of-engine and the on-demand data retrieval might fail.
		/// </summary>
		/// <seealso cref="Table.InhibitedOnDemandDataTable"/>
		public bool DisableAutomaticOnDemandInEmbeddedTables
		{
			get { return disableAutomaticOnDemandInEmbeddedTables.Value; }
		}

		/// <summary>
		/// Sets the maximum number of leaf nodes in a crosshierarchy
		/// </summary>
		public int MaxCrossHierarchyLeafNodeCount
		{
			get { return maxCrossHierarchyLeafNodeCount.Value; }
		}

		/// <summary>
		/// Gets a Value indicating whether we should drop some detail data in visualizations when switching pages.
		/// </summary>
		public bool DropVisualizationMemoryWhenSwitchingPages
		{
			get
			{
				// A pointer size of 4 bytes means a 32-bit process; any other size selects the
				// 64-bit preference.
				bool Use64Bit = Marshal.SizeOf(typeof(System.IntPtr)) != 4;
				// Only one of the two stored values is ever returned, chosen by the width of the
				// running process.
				if (Use64Bit == false)
					return dropVisualizationMemoryWhenSwitchingPages32.Value;
				else return dropVisualizationMemoryWhenSwitchingPages64.Value;
			}
		}

		/// <summary>
		/// Gets the maximum number of markable that will be added as one gap 
		/// filling block when calculating filled.
		/// </summary>
		public int GapFillingLimit
		{
			get
			{
				return gapFillingLimit.Value;
			}
		}

		/// <summary>
		/// Gets the maximum number where clause entries in a query for marking.
		/// </summary>
		public int MarkingWhereClauseLimit
		{
			get
			{
				return markingWhereClauseLimit.Value;
			}
		}

		/// <summary>
		/// Gets the maximum number in clause entries in a query for marking.
		/// </summary>
		public int MarkingInQueryLimit
		{
			get
			{
				return markingInQueryLimit.Value;
			}
		}		

		/// <summary>
		/// Gets a value indicating if Data extensions deriving from <see cref="DataExtension"/> which relate to active filters should filter out data (rows) from visualizations, i.e. "Filtered By Others" functionality.
		/// </summary>
		public bool ShowFilteredByOthers
		{
			get
			{
				return showFilteredByOthers.Value;
			}
		}

		/// <summary>
		/// Gets the preference category.
		/// </summary>
		public override string Category
		{
			get
			{
				// Category and SubCategory together locate this preference group; changing either
				// string moves where values are stored and looked up.
				return "DataOptimization";
			}
		}

		/// <summary>
		/// Gets the preference sub category.
		/// </summary>
		public override string SubCategory
		{
			get { return "DataOptimizationPreferences"; }
		}
	}
}

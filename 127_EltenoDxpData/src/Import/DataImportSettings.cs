using System;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// No reason to mix the actual preference values with the functionality that uses them.
	/// And for better performance, we don't want to read the preference values every time.
	/// </summary>
	internal class DataImportSettings
	{
		/// <summary>
		/// Used both as the constructor default here and as the preference default in
		/// DataImportSettingsPreferences, so the two start out the same.
		/// </summary>
		public const int DefaultTablePlotExternalRowLimit = 10000;

		public const int DefaultTablePlotStreamingDataRowLimit = 100;

		private int connectorImportRowLimit;
		private int connectorExternalRowLimit;
		private int tableVisualizationExternalRowLimit;
		private int tableVisualizationStreamingDataRowLimit;
		private DataCachingBehavior defaultFileDataSourceSaveBehavior;
		private DataCachingBehavior defaultPasswordProtectedFileDataSourceSaveBehavior;
		private bool loadDataFromCustomDataSourcesOnApplicationThread;

		/// <summary>
		/// Holds defaults until LoadSettings runs; before that the connector limits are 0 and both
		/// caching behaviours are the enum's default value.
		/// </summary>
		public DataImportSettings()
		{
			tableVisualizationExternalRowLimit = DefaultTablePlotExternalRowLimit;
			tableVisualizationStreamingDataRowLimit = DefaultTablePlotStreamingDataRowLimit;

			AutoCreateFilters = true;
		}

		public int ConnectorImportRowLimit { get { return connectorImportRowLimit; } }

		public int ConnectorExternalRowLimit { get { return connectorExternalRowLimit; } }

		public DataCachingBehavior DefaultFileDataSourceCachingBehavior { get { return defaultFileDataSourceSaveBehavior; } }

		public DataCachingBehavior DefaultPasswordProtectedFileDataSourceCachingBehavior { get { return defaultPasswordProtectedFileDataSourceSaveBehavior; } }

		public bool AutoCreateFilters { get; private set; }

		public bool ShowColumnMatchPrompts { get; private set; }

		public bool AllowSharingOfCachedDataBetweenUsers { get; private set; }

		public int TableVisualizationExternalRowLimit { get { return tableVisualizationExternalRowLimit; } }

		public int TableVisualizationStreamingDataRowLimit { get { return tableVisualizationStreamingDataRowLimit; } }
		/// <summary>
		/// Gets the row limit for table plots of external data.
		/// </summary>
		/// <param name="dataTable"></param>
		/// <returns>TableVisualizationStreamingDataRowLimit if the data table has been marked as streaming data, otherwise the TableVisualizationExternalRowLimit.</returns>
		public int GetExternalDataTablePlotLimit(DataTable dataTable)
		{
			// Streaming tables use the smaller limit; with defaults that is 100 rows instead of
			// 10000.
			if (dataTable.IsContinuousStreaming == true)
			{
				return TableVisualizationStreamingDataRowLimit;
			}
			else
			{
				return TableVisualizationExternalRowLimit;
			}
		}

		public bool LoadDataFromCustomDataSourcesOnApplicationThread { get { return loadDataFromCustomDataSourcesOnApplicationThread; } }

		/// <summary>
		/// Copies preference values once into fields so later reads skip the preference manager;
		/// only AutoCreateFilters is kept current through the change event.
		/// </summary>
		public void LoadSettings(PreferenceManager preferenceManager, IAutoCreateFiltersPreference autoCreateFiltersPreference)
		{
			DataImportSettingsPreferences preference = preferenceManager.GetPreference<DataImportSettingsPreferences>();

			// Load in the preferences
			if (preference.HasConnectorImportRowLimitValue == true)
			{
				// A user or group value wins; otherwise the application config value is used, not
				// the preference default of 0.
				connectorImportRowLimit = preference.ConnectorImportRowLimit;
			}
			else
			{
				// Defaulting to the config file if the user has not specified a preference in Sbin  (e.g. running Elteno in Professional mode)
				connectorImportRowLimit = Data.Properties.Settings.Default.DataImport_ConnectorImportRowLimit;
			}

			if (preference.HasConnectorExternalRowLimitValue)
			{
				connectorExternalRowLimit = preference.ConnectorExternalRowLimit;
			}
			else
			{
				// Defaulting to the config file if the user has not specified a preference in Sbin  (e.g. running Elteno in Professional mode)
				connectorExternalRowLimit = Data.Properties.Settings.Default.DataImport_ConnectorExternalRowLimit;
			}

			// These have no config fallback; the preference default applies when nothing is set.
			tableVisualizationExternalRowLimit = preference.TableVisualizationExternalRowLimit;
			tableVisualizationStreamingDataRowLimit = preference.TableVisualizationStreamingDataRowLimit;
			defaultFileDataSourceSaveBehavior = preference.DefaultFileDataSourceCachingBehavior;
			defaultPasswordProtectedFileDataSourceSaveBehavior = preference.DefaultPasswordProtectedFileDataSourceCachingBehavior;
			loadDataFromCustomDataSourcesOnApplicationThread = preference.LoadDataFromCustomDataSourcesOnApplicationThread;
			AutoCreateFilters = autoCreateFiltersPreference.AutoCreateFilters;
			ShowColumnMatchPrompts = preference.ShowColumnMatchPrompts;
			// Subscribes on every call, so calling LoadSettings twice with the same preference
			// object attaches the handler twice.
			autoCreateFiltersPreference.AutoCreateFiltersChanged += OnAutoCreateFiltersChanged;
			AllowSharingOfCachedDataBetweenUsers = preference.AllowSharingOfCachedDataBetweenUsers;
		}

		private void OnAutoCreateFiltersChanged(object sender, EventArgs e)
		{
			// The sender must be the IAutoCreateFiltersPreference that raised the event, or the
			// cast throws.
			var preference = (IAutoCreateFiltersPreference)sender;
			AutoCreateFilters = preference.AutoCreateFilters;
		}
	}
}

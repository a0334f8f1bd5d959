/*
 * Holds the auto-aggregation limits for scatter plots and parallel coordinate plots. The
 * constructor records whether the client is AutomationServices. LoadSettings then copies either
 * the Low or the High limits from the two preference objects. Until LoadSettings runs, both limits
 * stay at 10000.
 */
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	internal sealed class VisualizationHeuristicsSettings
	{
		#region Fields

		private readonly bool useLowAggregationLimits;

		private int parallellCoordinatePlotAutoAggregationLimit = 10000;
		private int scatterPlotAutoAggregationLimit = 10000;

		#endregion

		#region Constructors

		[DoNotUseOutsideAssembly]
		internal VisualizationHeuristicsSettings(ClientType currentClientType)
		{
			// A constant pattern, so this is true only for that one client type value.
			this.useLowAggregationLimits = currentClientType is ClientType.AutomationServices;
		}

		#endregion

		#region Properties

		public int ParallellCoordinatePlotAutoAggregationLimit
		{
			get
			{
				return this.parallellCoordinatePlotAutoAggregationLimit;
			}
		}

		public int ScatterPlotAutoAggregationLimit
		{
			get
			{
				return this.scatterPlotAutoAggregationLimit;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Each call overwrites both limits from the current preferences, so it can be repeated to
		/// pick up changed values.
		/// </summary>
		public void LoadSettings(PreferenceManager preferenceManager)
		{
			var scatterPlotPreferences = preferenceManager.GetPreference<ScatterPlotPreferences>();
			var parallelCoordinatePlotPreferences = preferenceManager.GetPreference<ParallelCoordinatePlotPreferences>();

			if (this.useLowAggregationLimits)
			{
				this.scatterPlotAutoAggregationLimit = scatterPlotPreferences.AutoConfigureAggregationLimitLow;
				this.parallellCoordinatePlotAutoAggregationLimit = parallelCoordinatePlotPreferences.AutoConfigureAggregationLimitLow;
			}
			else
			{
				this.scatterPlotAutoAggregationLimit = scatterPlotPreferences.AutoConfigureAggregationLimitHigh;
				this.parallellCoordinatePlotAutoAggregationLimit = parallelCoordinatePlotPreferences.AutoConfigureAggregationLimitHigh;
			}
		}

		#endregion
	}
}

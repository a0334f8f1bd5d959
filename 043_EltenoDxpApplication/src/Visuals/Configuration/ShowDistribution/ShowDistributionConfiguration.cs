/*
 * Exposes a box plot's ShowDistribution flag through the string-based IConfigurableProperty
 * interface rather than the typed base class. Values travel as JSON: Get and GetJson build
 * ShowDistributionSettings from a given node, Set parses incoming JSON and writes to the stored
 * box plot, and StripMultiSelectProperties re-serialises through the same settings type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.ShowDistribution
{
	internal sealed class ShowDistributionConfiguration : IConfigurableProperty
	{
		/// <summary>
		/// The plot that Set writes to and whose ShowDistribution property the trigger watches. Get
		/// reads from whatever node is passed in instead.
		/// </summary>
		private readonly BoxPlot boxPlot;

		private ShowDistributionConfiguration(BoxPlot boxPlot)
		{
			this.boxPlot = boxPlot;
		}

		public static ShowDistributionConfiguration Create(BoxPlot boxPlot)
		{
			return new ShowDistributionConfiguration(boxPlot);
		}

		public PropertyInvariantName InvariantName => PropertyInvariantName.ShowDistribution;

		public string MultiSelectId
		{
			// The id is the enum member name of InvariantName.
			get { return InvariantName.ToString(); }
		}

		public DocumentNode Node
		{
			get { return boxPlot; }
		}

		public object Get(DocumentNode documentNode)
		{
			return GetSettings(documentNode);
		}

		public Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			// This property has no axes, so callers get null rather than an empty dictionary.
			return null;
		}

		public string GetJson(DocumentNode documentNode)
		{
			return GetSettings(documentNode).ToJson();
		}

		public Trigger GetOnChangeTrigger()
		{
			return Trigger.CreatePropertyTrigger(
				boxPlot,
				BoxPlot.PropertyNames.ShowDistribution);
		}

		public IEnumerable<string> GetSearchStrings(DocumentNode documentNode)
		{
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_ShowDistribution_Card_Header;
			yield return Application.Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
		}

		public (string invalidProperty, bool restoreValue) Set(string json)
		{
			// After parsing, only fields known to ShowDistributionSettings remain. A null
			// IsEnabled leaves the plot unchanged.
			var settings = ShowDistributionSettings.FromJson(json);
			if (settings.IsEnabled != null)
			{
				boxPlot.ShowDistribution = settings.IsEnabled.Value;
			}
			// The first element, named invalidProperty, carries the re-serialised settings JSON,
			// and restoreValue is always false.
			return (settings.ToJson(), false);
		}

		public string StripMultiSelectProperties(string json)
		{
			// Round-tripping through ShowDistributionSettings keeps only the fields that the type
			// reads and writes.
			return ShowDistributionSettings.FromJson(json).ToJson();
		}

		private ShowDistributionSettings GetSettings(DocumentNode visualizationSnapshot)
		{
			// The cast throws InvalidCastException if the node passed is not a BoxPlot.
			var boxPlotSnapshot = (BoxPlot)visualizationSnapshot;
			return new ShowDistributionSettings(boxPlotSnapshot.ShowDistribution);
		}
	}
}

/*
 * Reads and changes which marking a visualization uses and whether marked items get a separate
 * color. Get describes the current marking reference and falls back to a "none" entry. Set applies
 * up to four independent requests in a fixed order, and later steps can override earlier ones. The
 * trigger fires on the separate-color flag and on changes to the referenced marking's Color or
 * Name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Marking
{
	internal class MarkingConfiguration : ConfigurableProperty<Visualization, MarkingSettings>
	{
		private MarkingConfiguration(Visualization visualization)
			: base(visualization)
		{ }

		public override PropertyInvariantName InvariantName => PropertyInvariantName.Marking;

		public static MarkingConfiguration Create(Visualization visualization)
			=> new MarkingConfiguration(visualization);

		public override MarkingSettings Get(Visualization visualizationSnapshot)
		{
			var markingSelection = visualizationSnapshot.Data.MarkingReference;
			// ColorTranslator.ToHtml gives a hex string, or a name such as Red for known colors;
			// with no marking the color stays null.
			var color = markingSelection != null
				? ColorTranslator.ToHtml(markingSelection.Color)
				: null;

			// With no marking, the entry shows the "none" resource text, Guid.Empty as its id and
			// true as its last argument.
			return new MarkingSettings(
				new IMarking(markingSelection?.Name ?? Properties.Resources.VisualizationPropertiesPanel_Marking_None,
					color, markingSelection?.DocumentNodeId ?? Guid.Empty, markingSelection is null),
				visualizationSnapshot.UseSeparateColorForMarkedItems);
		}

		public override Trigger GetOnChangeTrigger()
			=> Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(Node, Visualization.PropertyNames.UseSeparateColorForMarkedItems),
				Trigger.CreateMutablePropertyTrigger<DataMarkingSelection>(
					Node.Data,
					VisualizationData.PropertyNames.MarkingReference,
					DataMarkingSelection.PropertyNames.Color,
					DataSelection.PropertyNames.Name));

		public override IEnumerable<string> GetSearchStrings(Visualization modelSnapshot)
		{
			const string unwantedTags = "{b}";

			yield return Properties.Resources.VisualizationPropertiesPanel_Tab_Configuration;
			// Strips {b} and {/b} from the header resource, then fills in the current marking
			// name, or an empty string when none is set.
			yield return Properties.Resources.VisualizationPropertiesPanel_Marking_Header.Replace(
				unwantedTags, string.Empty).Replace("{/b}", string.Empty).Printf(modelSnapshot.Data.MarkingReference?.Name ?? string.Empty);
			yield return Properties.Resources.VisualizationPropertiesPanel_Marking_Use_Separate_Color;
		}

		public override (MarkingSettings, bool) Set(MarkingSettings settings)
		{
			if (settings.UseSeparateColor.HasValue)
			{
				Node.UseSeparateColorForMarkedItems = settings.UseSeparateColor.Value;
			}

			if (settings.CurrentMarking.Id.HasValue)
			{
				// An id that matches no marking makes FirstOrDefault return null, which clears the
				// reference.
				var marking = Node.Context.GetService<DataManager>().Markings
					.FirstOrDefault(m => m.DocumentNodeId == settings.CurrentMarking.Id.Value);

				Node.Data.MarkingReference = marking;
			}

			if (settings.ResetMarking.HasValue)
			{
				if (settings.ResetMarking.Value)
				{
					// Reset runs after the id step and the color step, so it overrides both. If
					// ResetMarking and SetToDefault are both true, the result is the default
					// marking with separate color off.
					Node.Data.MarkingReference = null;
					Node.UseSeparateColorForMarkedItems = false;
				}
			}

			if (settings.SetToDefault.HasValue)
			{
				if (settings.SetToDefault.Value)
				{
					var defaultMarkingReference = Node.Context.GetService<DataManager>().Markings.DefaultMarkingReference;
					Node.Data.MarkingReference = defaultMarkingReference;
				}
			}

			return (settings, false);
		}
	}
}

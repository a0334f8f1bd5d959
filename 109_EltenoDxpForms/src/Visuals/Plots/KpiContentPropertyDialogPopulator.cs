/*
 * Registers ten property pages for a KPI content's visualization on a property dialog. Each page
 * is passed to AddPage as a delegate that builds it from model.Visualization or its parts.
 * GetHelpTopic maps each page title to a help topic ID. The same resource string is used both as
 * the page title and as the lookup key, which keeps each page paired with its help topic.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Used by the docking system to graphically populate the property dialog
	/// of its associated <see cref="KpiContent"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class KpiContentPropertyDialogPopulator : IPropertyDialogPopulator
	{
		/// <summary>
		/// The delegates read this field when they run, not when AddPagesTo is called, so each page
		/// is built from whatever Visualization the content holds at that moment.
		/// </summary>
		private readonly KpiContent model;

		/// <summary>
		/// Initializes a new instance of the <see cref="KpiContentPropertyDialogPopulator"/> class.
		/// </summary>
		/// <param name="kpiContent">
		/// The <see cref="KpiContent"/> for which the property dialog will be populated.
		/// </param>
		public KpiContentPropertyDialogPopulator(KpiContent kpiContent)
		{
			model = kpiContent;
		}

        /// <summary>
        /// Adds pages to the specified <PARAMREF name="propertyDialog"/>.
        /// </summary>
        /// <param name="propertyDialog">The property dialog to which to add pages.</param>
		public void AddPagesTo(PropertyDialog propertyDialog)
        {
			propertyDialog.AddPage(Properties.Resources.GeneralPropertyDialogTitle, delegate
			{
				// The General page is built on the visualization's IVisual rather than on the
				// visualization itself.
				var generalPropertyPage = new GeneralPropertyPage(model.Visualization.IVisual, GetHelpTopic(Properties.Resources.GeneralPropertyDialogTitle));
				// Replaces the default title label texts with the miniature-visualization wording;
				// the show-title check box is then hidden.
				generalPropertyPage.SetTitleLabelTexts(
					Properties.Resources.MiniatureVisualizationGenerapPropertyPageTitleLabel,
					Properties.Resources.MiniatureVisualizationGenerapPropertyPageShowTitleLabel);
				generalPropertyPage.HideTitleCheckBox();
				return generalPropertyPage;
			});
			propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle,
				delegate { return new DataPropertyPage(model.Visualization, GetHelpTopic(Properties.Resources.DataPropertyDialogTitle)); });
			propertyDialog.AddPage(Properties.Resources.AppearancePropertyDialogTitle, delegate
			{
				return new KpiVisualizationAppearancePropertyPage(model.Visualization,
					GetHelpTopic(Properties.Resources.AppearancePropertyDialogTitle));
			});
			propertyDialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, delegate
			{
				// The formatting context lists two axes, YAxis and ComparativeAxis, so the
				// Formatting page covers the values of both.
				return new FormattingPropertyPage(new AxisFormattingContext<KpiVisualization>(model.Visualization, new IFormattingAxis[]
					{
						model.Visualization.YAxis, model.Visualization.ComparativeAxis
					}), GetHelpTopic(Properties.Resources.FormattingPropertyPageTitle));
			});
			propertyDialog.AddPage(Properties.Resources.KpiVisualizationValuesPropertyDialogTitle, delegate
			{
				return new KpiVisualizationAxesPropertyPage(model.Visualization,
					GetHelpTopic(Properties.Resources.KpiVisualizationValuesPropertyDialogTitle));
			});
			// The Colors page is bound only to the visualization's ColorAxis, not to the whole
			// visualization.
			propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle,
				delegate { return new Coloring.ColoringPropertyPage(model.Visualization.ColorAxis, GetHelpTopic(Properties.Resources.ColorsPropertyDialogTitle)); });
			propertyDialog.AddPage(Properties.Resources.KpiVisualizationSortingPropertyDialogTitle, delegate
			{
				return new KpiVisualizationSortingAxisPropertyPage(model.Visualization,
					GetHelpTopic(Properties.Resources.KpiVisualizationSortingPropertyDialogTitle));
			});
			propertyDialog.AddPage(Properties.Resources.ActionsPropertyDialogTitle, delegate
			{ 
				// This Actions page comes from the Miniatures namespace and is given only the
				// Actions collection.
				return new Miniatures.ActionsPropertyPage(model.Visualization.Actions,
					GetHelpTopic(Properties.Resources.ActionsPropertyDialogTitle));
			});
			propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, delegate
			{
				return new SelectionsPropertyPage(model.Visualization, GetHelpTopic(Properties.Resources.SelectionsPropertyDialogTitle));
			});
			propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle, delegate
			{
				FilterRuleCollection filterRules;
				// The boolean result is discarded, so the page is built from whatever the out
				// parameter holds.
				model.Visualization.TryGetFilterRules(out filterRules);
				return new RulesPropertyPage(filterRules, GetHelpTopic(Properties.Resources.RulesPropertyDialogTitle));
			});
		}
        
		/// <summary>
		/// Gets the help topic ID that matches the specified title.
		/// </summary>
		/// <param name="propertyDialogTitle">The title of the property dialog.</param>
		/// <returns>The ID of the matching help topic. If no help topic was found, "9999999" is returned.</returns>
		public string GetHelpTopic(string propertyDialogTitle)
		{
			// Titles are compared ordinal and case-insensitively, and the first matching branch
			// wins. propertyDialogTitle must not be null, because Equals is called on it.
			if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.GeneralPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122100";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.DataPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122101";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.AppearancePropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122102";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.FormattingPropertyPageTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122103";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.KpiVisualizationValuesPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122104";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.ColorsPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				// IDs do not follow page order: the Colors title returns "122109", while the
				// Sorting title, added next, returns "122105".
				return "122109";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.KpiVisualizationSortingPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122105";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.ActionsPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122106";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.SelectionsPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122107";
			}
			else if (propertyDialogTitle.Equals(Elteno.Dxp.Forms.Properties.Resources.RulesPropertyDialogTitle, StringComparison.OrdinalIgnoreCase))
			{
				return "122108";
			}
			else
			{
				// Returned for any title that matches none of the ten resource titles above.
				return "9999999";
			}
		}
    }
}

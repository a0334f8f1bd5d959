/*
 * Populates the property dialog for sparkline miniatures. It adds three sparkline-specific pages,
 * each built lazily inside a delegate from the populator's Model. It also maps some page titles to
 * help topics, leaving every other title to the base class.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
    /// <summary>
    /// Represents a property dialog populator for Miniature Sparklines
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SparklinesPropertyDialogPopulator : MiniatureVisualizationPropertyDialogPopulator<SparklineMiniatureVisualization>
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public SparklinesPropertyDialogPopulator(SparklineMiniatureVisualization model)
            : base(model)
        {
        }

        /// <summary>
        /// Adds the visualization-specific pages to the property dialog.
        /// </summary>
        /// <param name="dialog">The property dialog.</param>
        public override void AddVisualizationSpecificPages(PropertyDialog dialog)
        {
            dialog.AddPage(Properties.Resources.SparklinesAppearancePropertyPageTitle, delegate(object state)
                                    {
                                        SparklineAppearancePropertyPage page = new SparklineAppearancePropertyPage(Model, "116033");
                                        // In a text area context, the appearance page is built but
                                        // its value column width controls are hidden.
                                        if (this.InTextAreaContext)
                                        {
                                          page.HideValueColumnWidthControls();  
                                        }
                                        return page;
                                    });
            dialog.AddPage(Properties.Resources.FormattingPropertyPageTitle, delegate(object state)
                                    {
                                        // The formatting page works on the Y axis through a
                                        // context object that also carries the visualization.
                                        return new FormattingPropertyPage(new AxisFormattingContext<SparklineMiniatureVisualization>(Model, Model.YAxis),
                                    "116027");
                                    });
            dialog.AddPage(Properties.Resources.SparklinesAxesPropertyPageTitle, delegate(object state)
                                    {
                                        return new SparklinesAxesPropertyPage(Model, "116008");
                                    });
        }
      
        /// <summary>
        /// Called when the user has pressed Help button in the property dialog.
        /// </summary>
        /// <returns>The help topic</returns>
        public override string GetHelpTopic(string propertyDialogTitle)
        {
            // Titles are matched by exact equality against the localized resource strings, so a
            // title that differs in any way falls through to the base.
            if (propertyDialogTitle == Properties.Resources.GeneralPropertyDialogTitle)
            {
                return "116002";
            }
            else if (propertyDialogTitle == Properties.Resources.DataPropertyDialogTitle)
            {
                return "116024";
            }
            else if (propertyDialogTitle == Properties.Resources.ActionsPropertyDialogTitle)
            {
                return "116034";
            }
            else if (propertyDialogTitle == Properties.Resources.ToolTipsPropertyDialogTitle)
            {
                return "116016";
            }
            // Titles not matched above, including the three added here, use the base lookup.
            return base.GetHelpTopic(propertyDialogTitle);
        }
    }
}

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures {

    /// <summary>
    /// Populator of property page for most miniature plot visualizations.
    /// </summary>
    /// <typeparam name="TModel">The type of the visualization this populator populates property pages for.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class MiniatureVisualizationPropertyDialogPopulator<TModel> : IPropertyDialogPopulator where TModel : MiniatureVisualization {

        private readonly TModel model;

        /// <summary>
        /// Creates a new instance of <see cref="MiniatureVisualizationPropertyDialogPopulator{TModel}"/>.
        /// </summary>
        public MiniatureVisualizationPropertyDialogPopulator(TModel model) {
            this.model = model;
        }
        /// <summary>
        /// Visualization model getter.
        /// </summary>
        public TModel Model {
            get {
                return this.model;
            }
        }

        /// <summary>
        /// Indicates if visualization is in a text area
        /// </summary>
        public bool InTextAreaContext {
            get {
                return this.model.IsInTextArea;
            }
        }

        /// <summary>
        /// Get help topic
        /// </summary>
        public virtual string GetHelpTopic(string propertyDialogTitle) {
            // The title is ignored, so every page gets the same topic unless a subclass overrides
            // this.
            return "9999999";
        }

        /// <summary>
        /// Type specific pages, override to customize
        /// </summary>
        public virtual void AddVisualizationSpecificPages(PropertyDialog dialog) {
        }

        /// <summary>
        /// The main populating method.
        /// </summary>
        public virtual void AddPagesTo(PropertyDialog dialog) {
            // The title checkbox is disabled inside a text area, and the title cannot be edited in
            // any context.
            dialog.AddPage(Resources.GeneralPropertyDialogTitle, delegate (object a) {
                GeneralPropertyPage page = new GeneralPropertyPage(this.Model.IVisual, this.GetHelpTopic(Resources.GeneralPropertyDialogTitle));
                page.SetTitleLabelTexts(Resources.MiniatureVisualizationGenerapPropertyPageTitleLabel, Resources.MiniatureVisualizationGenerapPropertyPageShowTitleLabel);
                page.HideEditTitleButton();
                if (this.InTextAreaContext) {
                    page.DisableTitleCheckBox();
                }
                return page;
            });
            // Inside a text area, the generic DataPropertyPage is used instead, without the
            // inherit/explicit data limiting choice or the multiple-tables matching.
            dialog.AddPage(Resources.DataPropertyDialogTitle, delegate (object a) {
                if (!InTextAreaContext) {
                    return new MiniatureVisualizationDataPropertyPage(this.Model, this.GetHelpTopic(Resources.DataPropertyDialogTitle));
                } else {
                    return new DataPropertyPage(this.Model, this.GetHelpTopic(Resources.DataPropertyDialogTitle));
                }
            });
            // Pages added by subclasses are added after Data and before Actions and ToolTips.
            this.AddVisualizationSpecificPages(dialog);
            dialog.AddPage(Resources.ActionsPropertyDialogTitle, delegate (object a) {
                return new ActionsPropertyPage(this.Model.Actions, this.GetHelpTopic(Resources.ActionsPropertyDialogTitle));
            });
            dialog.AddPage(Resources.ToolTipsPropertyDialogTitle, delegate (object a) {
                // The tooltip page edits the details object returned by GetDetails.
                return new MiniaturesDetailsPropertyPage(this.Model.GetDetails(), this.GetHelpTopic(Resources.ToolTipsPropertyDialogTitle));
            });
        }
    }
}

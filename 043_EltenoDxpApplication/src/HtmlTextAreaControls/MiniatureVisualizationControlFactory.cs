using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// A HTML text area control factory for adding calculated values, sparklines and other miniature visualizations
    /// to the text area (with visualizations) control.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class MiniatureVisualizationControlFactory : HtmlTextAreaControlFactory<MiniatureVisualizationControl>
    {
        /// <summary>
        /// Set in the constructor and applied to each new control's Visual in ConfigureCore.
        /// </summary>
        private readonly TypeIdentifier visualizationTypeId;
        /// <summary>
        /// Initializes a new instance of the <see cref="MiniatureVisualizationControlFactory"/> class.
        /// </summary>
        public MiniatureVisualizationControlFactory(TypeIdentifier typeId, TypeIdentifier visualizationTypeId)
            : base(typeof(MiniatureVisualizationControl), typeId)
        {
            this.visualizationTypeId = visualizationTypeId;
        }

        public override MiniatureVisualizationControl CreateControlCore(string label)
        {
            return new MiniatureVisualizationControl();
        }

        protected override void ConfigureCore(MiniatureVisualizationControl control)
        {
            base.ConfigureCore(control);
            // The type must be set before AutoConfigureForTextArea, because
            // As<MiniatureVisualization>() depends on it.
            control.Visual.TypeId = this.visualizationTypeId;
            // Configures the miniature for inline use in a text area after its type is known.
            control.Visual.As<MiniatureVisualization>().AutoConfigureForTextArea();
        }
    }
}

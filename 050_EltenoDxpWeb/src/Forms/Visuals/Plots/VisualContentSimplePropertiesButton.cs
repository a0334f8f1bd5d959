using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// Displays a toolbar button that opens a dialog used to set properties related to the associated visualization.
    /// </summary>
    /// <typeparam name="T">The type of visualization that this control controls</typeparam>
    sealed class VisualContentSimplePropertiesButton<T> : VisualPropertiesWebControl<T>
        where T : VisualContent
    {
        /// <summary>
        /// The true argument is passed to the base class unchanged.
        /// </summary>
        public VisualContentSimplePropertiesButton(T content, System.Guid plotWebViewId)
            : base(content, plotWebViewId, true)
        {
        }

        /// <summary>
        /// Both flags are ignored; the same simple properties object is returned every time.
        /// </summary>
        protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
        {
            return new VisualContentSimpleProperties(Content);
        }

        /// <summary>
        /// Properties for any VisualContent that add no settings of their own.
        /// </summary>
        private sealed class VisualContentSimpleProperties : VisualProperties<VisualContent>
        {
            public VisualContentSimpleProperties(VisualContent visualContent) :
                base(visualContent)
            {
            }

            /// <summary>
            /// Left empty on purpose, so the bundle receives no extra settings.
            /// </summary>
            protected override void CreateSettingsCore(JsonBundle bundle)
            {
            }
        }

    }
}

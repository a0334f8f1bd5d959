using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// This class contains settings used to customize the way pages should be rendered.
    /// </summary>
    [ApiVersion("7.12.0")]
    public sealed class PageRenderSettings
    {
        VisualRenderSettings visualRenderSettings;
        bool showTitle;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageRenderSettings"/> class.
        /// </summary>
        [ApiVersion("7.12.0")]
        public PageRenderSettings()
            : base()
        {
            // Title shown by default, with default visual settings.
            this.visualRenderSettings = new VisualRenderSettings();
            this.showTitle = true;
        }

        /// <summary>
        /// Gets or sets the VisualRenderSettings.
        /// </summary>
        public VisualRenderSettings VisualRenderSettings
        {
            [ApiVersion("7.12.0")]
            get { return this.visualRenderSettings; }
            [ApiVersion("7.12.0")]
            set
            {
                // Null is rejected so the getter never returns null.
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                this.visualRenderSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether page title should be visible.
        /// </summary>
        public bool ShowTitle
        {
            [ApiVersion("7.12.0")]
            get { return this.showTitle; }
            [ApiVersion("7.12.0")]
            set { this.showTitle = value; }
        }
    }
}

/*
 * Defines two internal visual factories on top of VisualFactory. InternalPlotFactory registers
 * visualization types, gives each new visual a default title and passes auto-configuration to
 * Visualization, rejecting any other content type. InternalVisualFactory registers general visuals
 * and auto-configures only details-on-demand table plots.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Drawing;
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Internal factory for creation instances of the API visuals.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class InternalPlotFactory<T> : VisualFactory<T> where T : VisualContent
    {
        /// <summary>
        /// The image becomes the factory's icon, and the optional title generator goes to the base
        /// class.
        /// </summary>
        internal InternalPlotFactory(TypeIdentifier typeId, Func<string> displayNameCallback, SfImage image, ILicensedFeature requiredLicense, Func<string> defaultTitleGenerator = null) : base(
            typeId, VisualCategory.Visualization, displayNameCallback, ExtensionIcon.FromImage(image), requiredLicense, defaultTitleGenerator)
        {
        }

        /// <summary>
        /// The cast fails if the visual's IVisual does not implement ITitledItem.
        /// </summary>
        protected override void InitializeCore(T visual)
        {
            Robustness.ValidateArgumentNotNull("visual", visual);
            ((ITitledItem)visual.IVisual).Title = DefaultTitle;
        }

        protected override void AutoConfigureCore(T visual)
        {
            Robustness.ValidateArgumentNotNull("visual", visual);
            // Only Visualization content can be auto-configured here.
            if (visual is Visualization visualization)
            {
                visualization.AutoConfigureCore();
            }
            else
            {
                // Any other type stops auto-configuration with an ArgumentException naming the
                // full type.
                throw new ArgumentException(Localization.Format("Unexpected visual type \"{0}\".", visual.GetType().FullName), nameof(visual));
            }
        }
    }

    [DoNotUseOutsideAssembly]
    internal class InternalVisualFactory<T> : VisualFactory<T> where T : VisualContent
    {
        /// <summary>
        /// Registers under the General category and, unlike the plot factory, takes no title
        /// generator.
        /// </summary>
        internal InternalVisualFactory(TypeIdentifier id, Func<string> displayNameCallback, SfImage image, ILicensedFeature requiredLicense)
            : base(id, VisualCategory.General, displayNameCallback, ExtensionIcon.FromImage(image), requiredLicense)
        {
        }

        protected override void AutoConfigureCore(T visual)
        {
            Robustness.ValidateArgumentNotNull("visual", visual);
            // Other visual types are left unconfigured without an error, unlike in
            // InternalPlotFactory.
            if (visual is DetailsOnDemandTablePlot)
                (visual as DetailsOnDemandTablePlot).AutoConfigureCore();
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// This class is used for extensions that implements export functionality.
    /// The default implementation in this class will add a new export command to the application toolbar
    /// and the export window and will delegate calls to export and export settings to this class.
    /// </summary>
    [ApiExtendable]
    [ApiVersion("3.0.0")]
    public abstract class CustomExportTool : ExportTool
    {
        /// <summary>
        /// Null when the menuText-only constructor is used, so MenuImage then yields no image.
        /// </summary>
        private readonly ExtensionIcon icon;
        private readonly string menuText;

        /// <summary>
        /// Optionally configure the <see cref="Command"/> to your needs by implementing 
        /// your custom <see cref="Command"/> class.
        /// </summary>
        /// <param name="menuText">The menuText.</param>
        [ApiVersion("3.0.0")]
        protected CustomExportTool(string menuText) : this(menuText, (ExtensionIcon)null)
        {
        }
        /// <summary>
        /// Optionally configure the <see cref="Command"/> to your needs by implementing 
        /// your custom <see cref="Command"/> class.
        /// </summary>
        /// <param name="menuText">The menuText.</param>
        /// <param name="image">A 16x16 image that will be used for the command and export tool menu.</param>
        [ApiVersion("3.0.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        protected CustomExportTool(string menuText, Image image) : this(menuText, image, null)
        {
        }
        /// <summary>
        /// Optionally configure the <see cref="Command"/> to your needs by implementing 
        /// your custom <see cref="Command"/> class.
        /// </summary>
        /// <param name="menuText">The menuText.</param>
        /// <param name="image">A 16x16 image that will be used for the command and export tool menu.</param>
        /// <param name="requiredLicense">The license checkout function required in order to add the command, or null if
        /// any license is enough.</param>
        [ApiVersion("3.0.0")]
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        protected CustomExportTool(string menuText, Image image, LicensedFunction requiredLicense) : this(menuText, ExtensionIcon.FromSystemDrawingImage(image), requiredLicense)
        {
        }

        /// <summary>
        /// Optionally configure the <see cref="Command"/> to your needs by implementing 
        /// your custom <see cref="Command"/> class.
        /// </summary>
        /// <param name="menuText">The menuText.</param>
        /// <param name="icon">An icon that will be used for the command and export tool menu. Recommended size is 16x16 <see cref="ExtensionIcon"/>.</param>
        /// <param name="requiredLicense">The license checkout function required in order to add the command, or null if
        /// any license is enough.</param>
        [ApiVersion("12.5.0")]
        protected CustomExportTool(string menuText, ExtensionIcon icon, LicensedFunction requiredLicense = null)
            : base(requiredLicense)
        {
            // The icon is handed over for disposal at application shutdown; this tool never
            // disposes it itself.
            this.icon = icon.DisposeOnShutdown();
            this.menuText = menuText;
        }

        /// <summary>
        /// The null-conditional gives the menu no image when the tool was built without an icon.
        /// </summary>
        internal override SfImage MenuImage => icon?.Image;

        /// <summary>
        /// Read through the virtual hook on every access, so an override can change the text at run
        /// time instead of returning the text captured by the constructor.
        /// </summary>
        internal override string MenuText => GetMenuTextCore();

        /// <summary>
        /// The light theme is forced unless a subclass opts in through SupportsThemes.
        /// </summary>
        internal override bool UseLightTheme => !SupportsThemes;

        /// <summary>
        /// Override this to indicate if the export tool supports viewing with a dark theme.
        /// </summary>
        protected virtual bool SupportsThemes { [ApiVersion("10.10.0")] get => false; }

        /// <summary>
        /// Both checks must pass: the base check covers the license given to the constructor, and
        /// AccessToExtensions is always required on top of it. The second check is skipped when the
        /// first fails.
        /// </summary>
        internal override bool IsLicensed(LicenseManager licenceManager)
        {
            return base.IsLicensed(licenceManager)
                   && licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
        }

        /// <summary>
        /// Returns the menu text for this export tool, to be used when creating the <see cref="ExportViewCommand"/>.
        /// Can be overridden for dynamically set menu text.
        /// </summary>
        /// <returns>The menu text for this export tool.</returns>
        [ApiVersion("4.0.0")]
        protected virtual string GetMenuTextCore()
        {
            // By default this is the text given to the constructor, unchanged.
            return menuText;
        }

    }
}

using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Base implementation of a visual factory that allows stand-alone configuration of a visual and simplified creation of visual and visual factory objects.
    /// This avoids having to create separate implementations of <see cref="VisualFactory{T}"/> and <see cref="VisualContent"/> for each visual.
    /// </summary>
    /// <remarks>
    /// Using ConfiguredVisualFactory allows flexible creation of and configuration of visuals.
    /// Beside showing custom UI, a visual can also be fully configured and customized with settings such as adding data menus, context menus,
    /// enabling/disabling specific visual controls, and adding entries to the visual title.
    /// As of Elteno&#174; 11.0, the type parameter <c>T</c> can be set to <see cref="VisualContent"/>
    /// instead of requiring a derived type. If <c>T</c> is set to <see cref="Control"/> or a derived type, the class must implement <see cref="IVisual"/>.
    /// In case the intention isn't to get a custom UI, the type parameter <c>T</c> can also be set to IVisual.
    /// </remarks>
    /// <typeparam name="T">The custom visual implementation class type. The class type must either be <see cref="VisualContent"/>, derived from <see cref="VisualContent"/>, or derived from <see cref="Control"/> and implement <see cref="IVisual"/>.</typeparam>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public class ConfiguredVisualFactory<T> : VisualFactory<T> where T : VisualContent
    {
        /// <summary>
        /// Kept separately from the factory's own type id, which is passed to the base class and
        /// must be distinct from this one.
        /// </summary>
        private readonly TypeIdentifier baseTypeId;

        /// <summary>
        /// Creates a new Visual factory with the specified settings.
        /// </summary>
        /// <param name="baseTypeId">The type ID of the visual used as the base of this visual factory.</param>
        /// <param name="typeId">The type ID that the created visual factory will use. Must be unique and not exist in any document.</param>
        /// <param name="visualCategory">Which category this visual should be included in when getting a list of available visuals.</param>
        /// <param name="image">The image this visual should be use when getting a list of available visuals.</param>
        /// <param name="requiredLicense">The license that needs to be enabled for the visual to be enabled in the application. Default is the visual factory to always be enabled.</param>
        [Obsolete("This API will not work on Linux. Please use ctor with ExtensionIcon instead.")]
        [ApiVersion(ApiVersions.Version20)]
        public ConfiguredVisualFactory(TypeIdentifier baseTypeId, TypeIdentifier typeId, VisualCategory visualCategory, System.Drawing.Image image, LicensedFunction requiredLicense) : this(baseTypeId, typeId, visualCategory, ExtensionIcon.FromSystemDrawingImage(image), requiredLicense)
        {
        }

        /// <summary>
        /// Creates a new Visual factory with the specified settings.
        /// </summary>
        /// <param name="baseTypeId">The type ID of the visual used as the base of this visual factory.</param>
        /// <param name="typeId">The type ID that the created visual factory will use. Must be unique and not exist in any document.</param>
        /// <param name="visualCategory">Which category this visual should be included in when getting a list of available visuals.</param>
        /// <param name="icon">The icon this visual should use when getting a list of available visuals.</param>
        /// <param name="requiredLicense">The license that needs to be enabled for the visual to be enabled in the application. Default is the visual factory to always be enabled.</param>
        [ApiVersion(ApiVersions.Version1250)]
        public ConfiguredVisualFactory(TypeIdentifier baseTypeId, TypeIdentifier typeId, VisualCategory visualCategory, ExtensionIcon icon, LicensedFunction requiredLicense = null) : base (typeId, visualCategory, () => typeId.DisplayName, icon,  requiredLicense)
        {
            this.baseTypeId = baseTypeId;
        }

        /// <summary>
        /// Gets the type id of the visual used as the basis for this factory.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal TypeIdentifier BaseTypeId
        { 
            get { return this.baseTypeId; }
        }

        /// <inheritdoc/>
        internal sealed override bool IsLicensed(LicenseManager licenceManager)
        {
            // Both checks must pass: the license given to the constructor, and the general
            // extensions license, so an extension visual stays disabled when extensions are not
            // licensed even if its own license is on.
            return base.IsLicensed(licenceManager) &&
                   licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
        }

        /// <inheritdoc/>
        [ApiVersion(ApiVersions.Version1130)]
        protected override string GetDisplayNameCore()
        {
            // Overrides only forward to the base implementation; with the lambda given in the
            // constructor the display name comes from typeId.DisplayName.
            return base.GetDisplayNameCore();
        }

        /// <inheritdoc/>
        [ApiVersion(ApiVersions.Version1130)]
        protected override string GetTooltipTitleCore()
        {
            return base.GetTooltipTitleCore();
        }

        /// <inheritdoc/>
        [ApiVersion(ApiVersions.Version1130)]
        protected override string GetTooltipDescriptionCore()
        {
            return base.GetTooltipDescriptionCore();
        }
    }
}

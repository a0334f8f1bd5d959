using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Factory class to support the ability to create new <see cref="CustomFittingModel"/> objects.
    /// </summary>
    /// <typeparam name="T">The CustomFittingModel that this factory creates objects of.</typeparam>
    [ApiExtendable]
    [ApiVersion("2.1.0")]
    public abstract class CustomFittingModelFactory<T> : IFittingModelFactory where T : CustomFittingModel
    {
        /// <summary>
        /// Create a concrete instance of the custom fitting model.
        /// </summary>
        /// <returns>The newly created object, may not be null.</returns>
        [ApiVersion("2.1.0")]
        protected abstract T CreateCore();
        private CustomTypeIdentifier typeId;
        private LicensedFunction requiredLicense;
        private LicensedFunction extensionLicense;
        /// <summary>
        /// Constructor
        /// </summary>
        [ApiVersion("2.1.0")]
        protected CustomFittingModelFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense)
        {
            Robustness.ValidateArgumentNotNull(nameof(typeId), typeId);
            this.typeId = typeId;
            // A null license is replaced by AlwaysEnabled, so IsLicensed never passes null to the
            // license manager.
            this.requiredLicense = requiredLicense ?? Framework.License.License.Functions.AlwaysEnabled;
            this.extensionLicense = extensionLicense ?? Framework.License.License.Functions.AlwaysEnabled;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="typeId">The identifier for this fitting model type.</param>
        [ApiVersion("2.1.0")]
        protected CustomFittingModelFactory(CustomTypeIdentifier typeId)
#pragma warning disable DE0009 // API is deprecated
            : this(typeId, null)
#pragma warning restore DE0009 // API is deprecated
        {
        }

        FittingModel IFittingModelFactory.Create()
        {
            var model = this.CreateCore();
            // A null from CreateCore becomes an InvalidOperationException that names the type,
            // instead of failing later.
            if (model == null)
            {
                throw new InvalidOperationException(Localization.Format(
                    "The factory for '{0}' returned null instead of a new instance.", this.typeId.Name));
            }
            // TypeId is stamped after creation, replacing any value CreateCore may have set.
            model.TypeId = this.typeId;
            return model;
        }

        Type IFittingModelFactory.FittingModelType => typeof(T);

        TypeIdentifier IFittingModelFactory.TypeId => typeId;

        string IFittingModelFactory.ContextMenuName => typeId.DisplayName;

        bool IFittingModelFactory.IsLicensed(LicenseManager licenceManager)
        {
            // The factory's own license and AccessToExtensions must both be enabled.
            return licenceManager.IsEnabled(this.requiredLicense)
                && licenceManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
        }

        bool IFittingModelFactory.SupportsVisualType(VisualContent visualContent)
        {
            return SupportsVisualTypeCore(visualContent);
        }

        /// <summary>
        /// Check if this fitting model type should be available for the given visual content.
        /// </summary>
        /// <param name="visualContent">The visual content.</param>
        /// <returns>True if the fitting model should be available for the given visual content.</returns>
        [ApiVersion("2.1.0")]
        protected virtual bool SupportsVisualTypeCore(VisualContent visualContent)
        {
            // By default the model is offered for every kind of visual.
            return true;
        }
    }
}

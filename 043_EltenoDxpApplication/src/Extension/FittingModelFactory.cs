/*
 * Base for factories that build fitting models of type T under a fixed type identifier and
 * license. Callers reach it through the explicit IFittingModelFactory members. Create wraps
 * CreateCore, refuses a null result and stamps the identifier onto each model. IsLicensed asks the
 * given license manager about the stored feature. SupportsVisualType defers to a check that
 * subclasses can override.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    [DoNotUseOutsideAssembly]
    abstract class FittingModelFactory<T>
        : IFittingModelFactory
        where T : FittingModel
    {
        readonly TypeIdentifier typeId;
        readonly ILicensedFeature requiredLicense;

        internal FittingModelFactory(TypeIdentifier typeId, ILicensedFeature requiredLicense)
        {
            Robustness.ValidateArgumentNotNull("typeId", typeId);

            this.typeId = typeId;
            // A null license means the factory is never gated, because the AlwaysEnabled function
            // is stored in its place.
            this.requiredLicense = requiredLicense ?? License.Functions.AlwaysEnabled;
        }

        FittingModel IFittingModelFactory.Create()
        {
            var result = CreateCore();
            if (result == null)
                throw new InvalidOperationException(Localization.Format("The factory for '{0}' returned null instead of a new instance.", typeId.Name));
            // Stamping here means every created model carries this factory's identifier, whatever
            // CreateCore set.
            result.TypeId = typeId;
            return result;
        }

        Type IFittingModelFactory.FittingModelType
        {
            get { return typeof(T); }
        }

        TypeIdentifier IFittingModelFactory.TypeId
        {
            get { return typeId; }
        }

        string IFittingModelFactory.ContextMenuName
        {
            get { return GetContextMenuName(); }
        }

        bool IFittingModelFactory.IsLicensed(Framework.License.LicenseManager licenceManager)
        {
            return licenceManager.IsEnabled(requiredLicense);
        }

        bool IFittingModelFactory.SupportsVisualType(VisualContent visualContent)
        {
            return SupportsVisualTypeCore(visualContent);
        }

        /// <summary>
        /// By default every visual content is accepted; subclasses override this to restrict it.
        /// </summary>
        internal virtual bool SupportsVisualTypeCore(VisualContent visualContent)
        {
            return true;
        }

        protected abstract T CreateCore();

        protected abstract string GetContextMenuName();
    }
}

using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base implementation of a Calculation factory that is a custom extension.
    /// </summary>
    /// <typeparam name="TCalculation">The <see cref="Calculation"/> type resulting from this extension.</typeparam>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public sealed class CustomCalculationFactory<TCalculation> : CalculationFactory<TCalculation> where TCalculation : Elteno.Dxp.Data.Calculation, new()
    {
        /// <summary>
        /// Initializes a new instance of <see cref="CustomCalculationFactory{TCalculation}"/>
        /// </summary>
        /// <param name="typeId">The identifier this factory has for all <see cref="CustomCalculation{TSettings,TResults}"/>s.</param>
        [ApiVersion(ApiVersions.Version20)]
        public CustomCalculationFactory(TypeIdentifier typeId) : base(typeId)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="CustomCalculationFactory{TCalculation}"/>
        /// </summary>
        /// <remarks>Calculations present from previous sessions are loaded as disabled if they are not licenced.</remarks>
        /// <param name="typeId">The identifier this factory has for all <see cref="CustomCalculation{TSettings,TResults}"/>s.</param>
        /// <param name="requiredLicense">The license that needs to be enabled for this factory to be licensed, if not enabled the factory will return false from the IsEnabled call.</param>
        [ApiVersion(ApiVersions.Version20)]
        public CustomCalculationFactory(TypeIdentifier typeId, LicensedFunction requiredLicense) : base(typeId, requiredLicense)
        {
        }

        /// <summary>
        /// Creates a <see cref="Calculation"/> for this factory.
        /// </summary>
        /// <returns>A <see cref="Calculation"/> generated from this factory.</returns>
        [DoNotUseOutsideAssembly]
        internal override sealed Elteno.Dxp.Data.Calculation Create()
        {
            // Each call returns a new instance made through the parameterless constructor that the
            // new() constraint requires.
            return new TCalculation();
        }

        /// <summary>
        /// Determines whether this factory is licensed.
        /// </summary>
        /// <param name="licenseManager">The license manager to check to license of.</param>
        /// <returns>True if the required license is enabled.</returns>
        internal override sealed bool IsLicensed(LicenseManager licenseManager)
        {
            // Throws on a null manager rather than failing later inside the license checks.
            Robustness.ValidateArgumentNotNull("licenseManager", licenseManager);
            
            // Requires both the factory's own license and the general extensions license; losing
            // either one disables the factory.
            return base.IsLicensed(licenseManager) && 
                   licenseManager.IsEnabled(CustomLicense.Functions.AccessToExtensions);
        }
    }
}

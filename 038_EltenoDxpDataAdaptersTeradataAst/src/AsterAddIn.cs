/*
 * Registers the Teradata Aster adapter factory with the add-in's data adapter registrar, paired
 * with a licensed function that the nested licensing class defines.
 */
namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Data.Adapters.TeradataAster.Properties;
    using Elteno.Dxp.Framework.Licenses;

    internal class AsterAddIn : AddIn
    {
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Keeps whatever the base add-in registers before the Aster adapter is added.
            base.RegisterDataAdapters(registrar);
            // The factory is passed together with the AsterConnector licensed function.
            registrar.Register(
                new TeradataAsterAdapterFactory(),
                AsterLicensedFunction.Functions.AsterConnector);
        }
    }

    internal sealed class AsterLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// A static readonly field is initialized once, on first use of the class, from the key
            /// string and the feature name in the add-in's resources.
            /// </summary>
            public static readonly Elteno.Dxp.Framework.License.LicensedFunction AsterConnector =
                CreateLicensedFunction("teradataAsterClientConnector", AddInResources.LicenseFeatureNameAsterClientConnector);
        }
    }
}

/*
 * Registers a Greenplum data adapter factory with the add-in framework and pairs it with a
 * licensed function. The licensed function is a static field of a nested Functions class that
 * derives from the framework's connector functions. It is built from a key string and a feature
 * name taken from the add-in's resources. The add-in's RegisterDataAdapters override reads that
 * field and passes it to the registrar along with the factory.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Data.Adapters.Greenplum;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Greenplum.Properties;



[assembly:SuppressMessage("Microsoft.Design", "CA1040: AvoidEmptyInterfaces", Scope="type", Target="Elteno.Dxp.Data.Adapters.Greenplum.GreenplumLicensedFunction", Justification="Generated code.")]
[assembly:SuppressMessage("Microsoft.Naming", "CA1724: TypeNamesShouldNotMatchNamespaces", Scope="namespace", Target="Elteno.Dxp.Data.Adapters.Composite.Greenplum", Justification="Generated code.")]
[assembly:SuppressMessage("Microsoft.Naming", "CA1724: TypeNamesShouldNotMatchNamespaces", Scope="type", Target="Elteno.Dxp.Data.Adapters.Greenplum.GreenplumLicensedFunction", Justification="Generated code.")]
[assembly:SuppressMessage("Microsoft.Maintainability", "CA1507:UseNameofInPlaceOfString", Scope="member", Target="Elteno.Dxp.Data.Adapters.Greenplum.GreenplumLicensedFunction.Functions.#.cctor()", Justification="License feature.")]
[assembly:SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Scope="type", Target="Elteno.Dxp.Data.Adapters.Greenplum.GreenplumLicensedFunction+Functions", Justification="Licensed functions include the purpose of function in name.")]
[assembly:SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Scope="type", Target="Elteno.Dxp.Data.Adapters.Greenplum.GreenplumLicensedFunction+Functions", Justification="Licensed function is derived form feature name, which has dots.")]
[assembly:SuppressMessage("Microsoft.Design", "CA1034: TypesShouldNotBeNested", Scope="type", Target="Elteno.Dxp.Data.Adapters.Greenplum.GreenplumLicensedFunction+Functions", Justification="This type is derived from a common base-type to avoid code-duplication.")]
namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	internal class GreenplumAddIn :  AddIn
	{
		/// <summary>
		/// Runs the base registrations first, so any adapters the base add-in registers are added
		/// before the Greenplum factory.
		/// </summary>
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);
			// The array holds the licensed functions the factory is registered with; here it holds
			// only the Greenplum connector.
			registrar.Register(new GreenplumAdapterFactory(), new LicensedFunction[] { GreenplumLicensedFunction.Functions.GreenplumConnector });
		}
	}
	internal sealed class GreenplumLicensedFunction : global::Elteno.Dxp.Framework.Licenses.Connectors
	{
		public sealed class Functions : global::Elteno.Dxp.Framework.Licenses.Connectors.Functions
		{
			/// <summary>
			/// Initialized once, before its first use, so every registration shares the same
			/// instance; the first argument is the key string and the second is the
			/// resource-provided feature name.
			/// </summary>
			public static readonly LicensedFunction GreenplumConnector =
					CreateLicensedFunction("GreenplumConnector", AddInResources.LicenseFeatureNameGreenplumConnector);
		}
	}
}

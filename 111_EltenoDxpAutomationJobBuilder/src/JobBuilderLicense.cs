using Elteno.Dxp.Framework.License;
namespace Elteno.Dxp.Automation.JobBuilder
{
    /// <summary>
    /// JobBuilderLicense class.
    /// </summary>
    internal class JobBuilderLicense : Elteno.Dxp.Application.Extension.CustomLicense
    {
        /// <summary>
        /// Class for accessing the licensed features in this extension.
        /// </summary>
        public new class Functions : Elteno.Dxp.Application.Extension.CustomLicense.Functions
        {
            /// <summary>
            /// A licensed function. This indicates that the license for this feature has been checked out for the analysis application.
            /// </summary>
            /// <remarks>
            /// Because this is a license for the client application, all document objects have a requirement in their license roles to include this function.
            /// Therefore, the same string has to be returned in the FunctionsRequired property object in this class.
            /// </remarks>
            public static LicensedFunction JobBuilderFunction = CreateLicensedFunction(@"Elteno.Automation.JobBuilder", Properties.Resources.JobBuilderLicenseName, Properties.Resources.JobBuilderLicenseName);
        }
    }
}

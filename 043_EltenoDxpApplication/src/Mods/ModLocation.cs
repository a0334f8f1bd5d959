namespace Elteno.Dxp.Application.Mods
{
    /// <summary>
    /// Where a mod comes from: embedded in the document, installed locally, or in the library.
    /// </summary>
    internal enum ModLocation
    {
        Document,
        Installed,
        Library,

        /// <summary>
        /// A mod served live by its development server while it is being written.
        /// </summary>
        Live,

        /// <summary>
        /// A mod in the folder of an installed package.
        /// </summary>
        PackageFolder
    }
}

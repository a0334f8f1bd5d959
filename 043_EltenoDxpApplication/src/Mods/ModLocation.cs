namespace Elteno.Dxp.Application.Mods
{
    /// <summary>
    /// Where a mod comes from: embedded in the document, installed locally, or in the library.
    /// </summary>
    internal enum ModLocation
    {
        Document,
        Installed,
        Library
    }
}

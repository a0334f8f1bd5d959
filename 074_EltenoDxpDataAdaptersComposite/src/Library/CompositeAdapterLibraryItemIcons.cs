/*
 * Loads the SVG icon for database folder items once, from a resource embedded in this assembly.
 */
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Composite.Library
{
    internal static class CompositeAdapterLibraryItemIcons
    {
        internal static readonly AdapterLibraryItemIcon DatabaseFolder = new AdapterLibraryItemIcon(EmbeddedResourceReader.ReadResource(typeof(Library.CompositeAdapterLibraryItemIcons).Assembly, "Elteno.Dxp.Data.Adapters.Composite.DatabaseFolder32x32.svg"));
    }
}

using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Cxx
{
    /// <summary>
    /// Updates the properties of a column on write in a data row.
    /// </summary>
    /// <param name="input">The current immutable data properties.</param>
    /// <returns>Updated, immutable data properties that should be written.</returns>
    internal delegate ImmutableDataColumnProperties PropertiesUpdater(ImmutableDataColumnProperties input);
}

using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Provides SVG-formatted icon data for a data adapter.
    /// </summary>
    [ImmutableObject(true)]
    [DataAccessApi]
    public sealed class DataAdapterSvgIcons
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DataAdapterSvgIcons()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="icon16x16">The SVG text to use for icons with a resolution of 16x16.</param>
        /// <param name="icon32x32">The SVG text to use for icons with a resolution of 32x32.</param>
        public DataAdapterSvgIcons(string icon16x16, string icon32x32)
        {
            // Both values are stored as given, with no check; the parameterless constructor leaves
            // both null.
            Icon16x16 = icon16x16;
            Icon32x32 = icon32x32;
        }

        /// <summary>
        /// Gets the SVG icon for 16x16 icons.
        /// </summary>
        public string Icon16x16 { get; }

        /// <summary>
        /// Gets the SVG icon for 32x32 icons.
        /// </summary>
        public string Icon32x32 { get; }
    }
}

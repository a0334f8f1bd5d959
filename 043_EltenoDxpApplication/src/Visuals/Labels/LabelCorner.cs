using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Labels
{
    /// <summary>
    /// <see cref="LabelCorner"/> is a private enumeration of labels that are allowed
    /// to be rendered on the corners of a map panel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal enum LabelCorner
    {
        /// <summary>
        /// The numbers follow declaration order from 0; reordering changes stored or switched
        /// values.
        /// </summary>
        UpperLeft,
        UpperRight,
        LowerLeft,
        LowerRight,
    }
}

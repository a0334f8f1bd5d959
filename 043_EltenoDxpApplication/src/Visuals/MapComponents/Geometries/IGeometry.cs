using System.IO;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Represents a geometry object, e.g. a point/line/polygon.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IGeometry {
        /// <summary>
        /// Gets the bounding box for this geometry.
        /// </summary>
        BoundingBox BoundingBox { get; }

        /// <summary>
        /// Writes the binary representation of this geometry to a binary writer.
        /// </summary>
        /// <param name="writer">The binary writer.</param>
        void WriteBytesCore(BinaryWriter writer);
    }
}

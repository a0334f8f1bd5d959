using SystemGraphicsUnit = System.Drawing.GraphicsUnit;

namespace Elteno.Dxp.Drawing.Enums
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// <para>Specifies the unit of measure for the given data.</para>
    /// </summary>
    [SystemEnumCopy(typeof(SystemGraphicsUnit))]
    internal enum SfGraphicsUnit
    {
        /// <summary>
        /// Specifies <see cref="SfGraphics.Transform"/> as the unit of measure.
        /// </summary>
        World = SystemGraphicsUnit.World,

        /// <summary>
        ///  Specifies the unit of measure as device dependent.
        /// </summary>
        Display = SystemGraphicsUnit.Display,

        /// <summary>
        /// Specifies a device pixel as the unit of measure.
        /// </summary>
        Pixel = SystemGraphicsUnit.Pixel,

        /// <summary>
        /// Specifies a printer's point (1/72 inch) as the unit of measure.
        /// </summary>
        Point = SystemGraphicsUnit.Point,

        /// <summary>
        /// Specifies the inch as the unit of measure.
        /// </summary>
        Inch = SystemGraphicsUnit.Inch,

        /// <summary>
        /// Specifies the document unit (1/300 inch) as the unit of measure.
        /// </summary>
        Document = SystemGraphicsUnit.Document,

        /// <summary>
        /// Specifies the millimeter as the unit of measure.
        /// </summary>
        Millimeter = SystemGraphicsUnit.Millimeter,
    }
}

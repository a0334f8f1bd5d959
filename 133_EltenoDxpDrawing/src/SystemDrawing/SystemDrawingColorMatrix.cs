/*
 * Builds a System.Drawing ColorMatrix from a jagged float array once, at construction, and exposes
 * it only through IImplOwner.
 */
using System.Drawing.Imaging;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingColorMatrix : IColorMatrixImpl, IImplOwner<ColorMatrix>
    {
        private readonly ColorMatrix impl;

        public SystemDrawingColorMatrix(float[][] matrix)
        {
            impl = new ColorMatrix(matrix);
        }

        ColorMatrix IImplOwner<ColorMatrix>.Impl => impl;
    }
}

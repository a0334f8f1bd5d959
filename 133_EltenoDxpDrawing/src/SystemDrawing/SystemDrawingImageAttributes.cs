/*
 * Owns a GDI+ ImageAttributes from construction until Dispose. It is used to carry a color matrix
 * into image drawing.
 */
using System.Drawing.Imaging;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// An ImageAttributes object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingImageAttributes : IImageAttributesImpl, IImplOwner<ImageAttributes>
    {
        private readonly ImageAttributes impl;

        public SystemDrawingImageAttributes()
        {
            this.impl = new ImageAttributes();
        }

        /// <inheritdoc />
        ImageAttributes IImplOwner<ImageAttributes>.Impl => this.impl;

        /// <inheritdoc />
        public void Dispose()
        {
            this.impl.Dispose();
        }

        /// <inheritdoc />
        public void SetColorMatrix(SfColorMatrix newColorMatrix)
        {
            // Unwraps the GDI+ ColorMatrix from the SfColorMatrix. The matrix applies to whatever
            // image is drawn with these attributes afterwards.
            this.impl.SetColorMatrix(newColorMatrix.CastToSystemDrawing());
        }
    }
}

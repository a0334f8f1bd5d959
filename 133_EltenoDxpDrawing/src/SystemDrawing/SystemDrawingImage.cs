using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// An Image object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class SystemDrawingImage : IImageImpl, IGraphicsBackendAware, IImplOwner<Image>
    {
        /// <summary>
        /// The lock covers only Clone and Save; other members use Impl without taking it.
        /// </summary>
        private readonly object implLock = new object();

        /// <summary>
        /// Initializes a new <see cref="Elteno.Dxp.Drawing.SystemDrawing.SystemDrawingImage"/>.
        /// </summary>
        /// <param name="impl">Backend Image to wrap </param>
        protected SystemDrawingImage(Image impl)
        {
            this.Impl = impl;
        }

        /// <summary>
        /// Gets the height, in pixels, of this image.
        /// </summary>
        public int Height => this.Impl.Height;

        /// <summary>
        /// Gets the file format of this image.
        /// </summary>
        public SfImageFormat RawFormat => SfImageFormat.FromSystemDrawing(this.Impl.RawFormat);

        /// <summary>
        /// Gets the width and height of this image.
        /// </summary>
        public Size Size => this.Impl.Size;

        /// <summary>
        /// Gets the width, in pixels, of this image.
        /// </summary>
        public int Width => this.Impl.Width;

        /// <summary>
        /// Gets or sets the System.Drawing.Image impl.
        /// </summary>
        protected Image Impl { get; private set; }

        /// <inheritdoc />
        Image IImplOwner<Image>.Impl => this.Impl;

        /// <inheritdoc />
        GraphicsBackend IGraphicsBackendAware.ImplBackend => GraphicsBackend.SystemDrawing;

        /// <summary>
        /// Wraps the given System.Drawing.Image in an appropriate image implementation class.
        /// </summary>
        /// <param name="image">The image to wrap.</param>
        public static SystemDrawingImage WrapImage(Image image)
        {
            // A null image gives null rather than an exception, so callers of ImageFromStream and
            // Clone must allow for null.
            if (image == null)
                return null;

            // Checking Bitmap before Metafile matters: the concrete type decides which wrapper,
            // and so which derived interfaces, the caller gets.
            switch (image)
            {
                case Bitmap _:
                    return new SystemDrawingBitmap((Bitmap)image);
                case Metafile _:
                    return new SystemDrawingMetafile((Metafile)image);
                default:
                    throw new NotSupportedException("Unsupported image type.");
            }
        }

        /// <summary>
        /// Clones the image into a new IImageImpl.
        /// </summary>
        public IImageImpl Clone()
        {
            this.ValidateNotDetached();
            lock (this.implLock)
            {
                return SystemDrawingImage.WrapImage((Image)this.Impl.Clone());
            }
        }

        /// <summary>
        /// Detaches the Impl <see cref="Image"/> by replacing it with
        /// null.
        /// </summary>
        /// <remarks>
        /// The goal of this method is to detect nontransferable ownership in user code.
        /// If we'd get the impl from an <see cref="SfImage"/> and begin a request
        /// to draw and while the request is in progress set the image to something else.
        /// The reference to the image impl would then be in a bad state.
        /// </remarks>
        public void DetachImpl()
        {
            // After detaching, every member that calls ValidateNotDetached throws
            // InvalidOperationException, and Dispose becomes a no-op. The image that was detached
            // is not disposed here.
            this.Impl = null;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The null check lets Dispose be called on a detached wrapper without throwing.
            this.Impl?.Dispose();
        }

        /// <inheritdoc />
        public RectangleF GetPixelBounds()
        {
            this.ValidateNotDetached();
            // GetBounds takes the unit by ref, so a local is needed even though Pixel is asked
            // for.
            var unit = GraphicsUnit.Pixel;
            return this.Impl.GetBounds(ref unit);
        }

        /// <summary>
        /// Rotates the image 90 degrees counter clockwise without changing the image (without loss of quality).
        /// </summary>
        public void RotateCounterClockwise()
        {
            this.ValidateNotDetached();
            // RotateFlip rotates the pixel data itself, so Width and Height swap afterwards.
            this.Impl.RotateFlip(RotateFlipType.Rotate270FlipNone);
        }

        /// <inheritdoc />
        public void Save(Stream stream, SfImageFormat imageFormat)
        {
            this.ValidateNotDetached();
            lock (this.implLock)
            {
                // The format is rebuilt from its Guid, so any SfImageFormat whose Guid GDI+
                // recognises can be saved.
                this.Impl.Save(stream, new System.Drawing.Imaging.ImageFormat(imageFormat.Guid));
            }
        }

        private void ValidateNotDetached()
        {
            if (this.Impl == null)
                throw new InvalidOperationException("The image has been detached");
        }
    }
}

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A Metafile object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingMetafile : SystemDrawingImage, IMetafileImpl, IImplOwner<Metafile>
    {
        /// <summary> Initializes a new instance of the <see cref="SystemDrawingMetafile"/> class. </summary>
        /// <param name="metafile">Metafile to wrap</param>
        public SystemDrawingMetafile(Metafile metafile)
            : base(metafile)
        {
        }

        /// <summary> Initializes a new instance of the <see cref="SystemDrawingMetafile"/> class. </summary>
        /// <param name="filename">The Name of the File </param>
        /// <param name="handle">Handle for the Metafile</param>
        /// <param name="area">Rectangle Object Specifying the Size </param>
        /// <param name="emfPlusDual">Emf Type </param>
        /// <param name="description">Description for the Metafile </param>
        public SystemDrawingMetafile(
            string filename,
            nint handle,
            Rectangle area,
            SfEmfType emfPlusDual,
            string description)
            : base(
                new Metafile(
                    filename,
                    handle,
                    area,
                    MetafileFrameUnit.Pixel,
                    SystemDrawingEnumConverter.ToEmfType(emfPlusDual),
                    description))
        {
        }

        /// <summary> Initializes a new instance of the <see cref="SystemDrawingMetafile"/> class. </summary>
        /// <param name="stream">Object Containing a File </param>
        /// <param name="referenceHdc">Handle for the Metafile</param>
        /// <param name="frameRect">Rectangle Object Specifying the Size </param>
        /// <param name="type">Emf Type </param>
        /// <param name="description">Description for the Metafile </param>
        public SystemDrawingMetafile(
            Stream stream,
            nint referenceHdc,
            Rectangle frameRect,
            SfEmfType type,
            string description)
            : base(
                new Metafile(
                    stream,
                    referenceHdc,
                    frameRect,
                    MetafileFrameUnit.Pixel,
                    SystemDrawingEnumConverter.ToEmfType(type),
                    description))
        {
        }

        /// <summary> Initializes a new instance of the <see cref="SystemDrawingMetafile"/> class. </summary>
        /// <param name="filename">Object Containing a File </param>
        public SystemDrawingMetafile(string filename)
            : base(new Metafile(filename))
        {
        }

        /// <inheritdoc />
        private new Metafile Impl => (Metafile)base.Impl;

        /// <inheritdoc />
        Metafile IImplOwner<Metafile>.Impl => this.Impl;
    }
}

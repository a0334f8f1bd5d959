/*
 * Builds an image of recorded drawing commands from a backend object. The public constructors ask
 * GraphicsFactory.Current for that object, so the backend in use at construction time decides what
 * is made. The base class owns the object unless WrapImpl says it does not.
 */
using System.Drawing;
using System.IO;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// An image of recorded drawing commands, made by the current backend.
	/// </summary>
	internal sealed class SfMetafile : SfImage<IMetafileImpl>
	{
		public SfMetafile(string filename) : this(GraphicsFactory.Current.CreateMetafile(filename))
		{
		}

		public SfMetafile(string filename, nint referenceHdc, Rectangle frameRect, SfEmfType type, string description)
			: this(GraphicsFactory.Current.CreateMetafile(filename, referenceHdc, frameRect, type, description))
		{
		}

		public SfMetafile(Stream stream, nint referenceHdc, Rectangle frameRect, SfEmfType type, string description)
			: this(GraphicsFactory.Current.CreateMetafile(stream, referenceHdc, frameRect, type, description))
		{
		}

		private SfMetafile(IMetafileImpl impl, bool ownsImpl = true) : base(impl, ownsImpl)
		{
		}

		/// <summary>
		/// Wraps a backend metafile that already exists. With ownsImpl false, the caller keeps the
		/// job of disposing it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static SfMetafile WrapImpl(IMetafileImpl impl, bool ownsImpl) => new SfMetafile(impl, ownsImpl);
	}
}

/*
 * Base class for brushes that wrap a backend brush implementation. Explicit disposal also disposes
 * that implementation, tolerating null, while Dispose(false) leaves it alone.
 */
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal abstract class SfBrush : SfDisposableObject<SfBrush>, IImplOwner<IBrushImpl>
	{
		[DoNotUseOutsideAssembly]
		protected SfBrush(IBrushImpl impl)
		{
			Impl = impl;
		}

		IBrushImpl IImplOwner<IBrushImpl>.Impl => Impl;

		protected IBrushImpl Impl { get; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Impl?.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}

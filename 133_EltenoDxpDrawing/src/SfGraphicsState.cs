/*
 * Opaque token wrapping a backend graphics state: SfGraphics.Save returns one and
 * SfGraphics.Restore takes it back.
 */
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfGraphicsState : IImplOwner<IGraphicsStateImpl>
	{
		private readonly IGraphicsStateImpl impl;

		[DoNotUseOutsideAssemblyAttribute]
		internal SfGraphicsState(IGraphicsStateImpl impl)
		{
			this.impl = impl;
		}

		IGraphicsStateImpl IImplOwner<IGraphicsStateImpl>.Impl => impl;
	}
}

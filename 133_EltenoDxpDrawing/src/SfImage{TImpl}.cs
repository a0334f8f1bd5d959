using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// An image whose backend object is of a narrower kind, which derived classes reach typed.
	/// </summary>
	internal abstract class SfImage<TImpl> : SfImage, IImplOwner<TImpl>
		where TImpl : class, IImageImpl
	{
		[DoNotUseOutsideAssembly]
		protected SfImage(TImpl impl, bool ownsImpl) : base(impl, ownsImpl)
		{
		}

		TImpl IImplOwner<TImpl>.Impl => Impl;

		protected new TImpl Impl => (TImpl)base.Impl;
	}
}

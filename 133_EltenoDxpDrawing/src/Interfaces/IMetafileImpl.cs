using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	/// <summary>
	/// A backend metafile: an image made of recorded drawing commands.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IMetafileImpl : IImageImpl
	{
	}
}

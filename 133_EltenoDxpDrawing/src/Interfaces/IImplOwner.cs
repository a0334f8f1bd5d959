using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	/// <summary>
	/// Marks an object that wraps a backend implementation; the typed form below exposes it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IImplOwner
	{
	}

	/// <summary>
	/// TImpl is covariant (out), so an owner of ISolidBrushImpl can be used as an owner of
	/// IBrushImpl.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IImplOwner<out TImpl> : IImplOwner
	{
		TImpl Impl { get; }
	}
}

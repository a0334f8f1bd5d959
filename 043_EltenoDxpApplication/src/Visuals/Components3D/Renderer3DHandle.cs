using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// An instance handle.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct Renderer3DHandle
	{
		/// <summary>
		/// Native renderer instance pointer; a default struct holds IntPtr.Zero.
		/// </summary>
		private IntPtr handle;
	}
}

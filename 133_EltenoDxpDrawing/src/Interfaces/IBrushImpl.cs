using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	/// <summary>
	/// A backend brush; disposing it releases the backend's paint or brush.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IBrushImpl : IDisposable
	{
	}
}

/*
 * Exposes a native window handle as an IntPtr.
 */
using System;

namespace Elteno.Dxp.Framework.Login
{
	interface ISafeWindowHandle
	{
		IntPtr SafeWindowHandle { get; }
		
	} 
}

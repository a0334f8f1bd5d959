using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Interop
{
	/// <summary>
	/// This is a COM Class that is the IExitContext
	/// interface plus a COM interface plus a GUID.
	/// </summary>
	[EltenoInternal]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[Guid("8b9a5de8-deb8-11db-97f1-0011d8b1a5f4")]
	public sealed class ExitContext : IExitContext
	{
	}
}

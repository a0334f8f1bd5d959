using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
	/// <summary>
	/// This is a COM Class that is the IStartContext
	/// interface plus a COM interface plus a GUID.
	/// </summary>
	/// <remarks>
	/// The constructor takes an AnalysisApplication.
	/// </remarks>
	[EltenoInternal]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[Guid("8b9a5de7-deb8-11db-97f1-0011d8b1a5f4")]
	public sealed class StartContext : AnalysisApplicationContext, IStartContext
	{
		/// <summary>
		/// Constructor for StartContext which takes an Analysis Application.
		/// </summary>
		/// <param name="application">The application.</param>
		public StartContext(AnalysisApplication application) : base(application)
		{
		}
	}
}

/*
 * Empty event arguments for an exiting notification; the constructor is internal.
 */
using System;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application
{
	[Elteno.Dxp.Internal.ApiVersionAttribute("2.0")]
	public class AnalysisApplicationExitingEventArgs : EventArgs
	{
		
		[DoNotUseOutsideAssembly]
		internal AnalysisApplicationExitingEventArgs()
		{
		}
	}
}

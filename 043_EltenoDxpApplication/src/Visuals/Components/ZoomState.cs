/*
 * Holds a deferred zoom action together with the X and Y ranges it concerns.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly()]
	internal class ZoomState
	{
		public Action Apply { get; set; }
		public Range XRange { get; set; }
		public Range YRange { get; set; }
	}
}

using System;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Implemented by the owner of a ScaleAxisBase, which calls back into it to align the origin of
	/// automatic ranges.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface IScaleAxisHost
	{
		/// <summary>
		/// This is a callback to the owner. It may return true and suggest a new RangeMinimum different from the default. 
		/// </summary>
		/// <remarks>Note: The functionality that this method relies on is independent of whether or not the
		/// <see cref="ScaleAxisBase"/>'s <see cref="ScaleAxisBase.Range"/> is axis aligned. When calling this method,
		/// <see cref="ScaleAxisBase"/> will have determined that the surrounding <see cref="Plot2dComponent"/> that
		/// owns it supports axis alignment and that the <see cref="ScaleAxisBase.AlignOrigin"/>
		/// property is enabled. Thus, the client must not act upon the value of the
		/// <see cref="ISupportsAxisAlignment.AxisAligned"/> property when implementing the method.</remarks>
		bool GetAlignOriginOfAutomaticRanges(ScaleAxisBase scaleAxisBase, out Data.IndexSet featuresToExclude);

		/// <summary>
		/// Lets the axis ask whether the host swaps its X and Y axes.
		/// </summary>
		bool IsTransposed { get; }
	}
}

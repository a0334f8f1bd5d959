using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// An object that can be zoomed and manipulated
	/// </summary>
	internal interface IZoomable
	{
		/// <summary>
		/// Gets the <see cref="Trigger"/> that communicates with a <see cref="SelectionInfo"/>.
		/// </summary>
		Trigger RangeTrigger { get; }

		/// <summary>
		/// Gets a value indicating whether CanZoom. If the range is zoomed as much as the data range this value is <c>true</c>, otherwise <c>false</c>.
		/// </summary>
		bool CanZoom { get; }

		/// <summary>
		/// True:  the zoom range is empty, and will be updated when the data arrives.
		/// False: the zoom range is usable, although it might be out-of-sync with the current data range such that no data is visible in it. 
		/// </summary>
		bool IsAwaitingStreamingData { get; }

		/// <summary>
		/// Gets a value indicating whether the data on this axis is categorical or not.
		/// </summary>
		bool IsCategorical { get; }

		/// <summary>
		/// Gets a value indicating whether the zoom is reversed or not.
		/// </summary>
		bool Reversed { get; }

		/// <summary>
		/// Gets the data range.
		/// </summary>
		Range Range { get; }

		/// <summary>
		/// Gets the zoom ranges.
		/// Note that the returned range might be invalid, in which case <see cref="IsAwaitingStreamingData"/> will return true. This can only occur with streaming data.
		/// </summary>
		Range ZoomRange { get; }

		/// <summary>
		/// Zoom range whose ends may be unset, unlike ZoomRange.
		/// </summary>
		NullableRange SymbolicZoomRange { get; }

		/// <summary>
		/// Clears the zoom back to the default.
		/// </summary>
		void Reset();

		/// <summary>
		/// Returns an action that applies the range when invoked; nothing changes until the action
		/// runs.
		/// </summary>
		Action CreateZoomAction(NullableRange range);
	}
}

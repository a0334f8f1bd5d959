using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// General axis interface. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface IScale : IFormattingHost
	{
		/// <summary>
		/// Returns the alignment of the scale.
		/// </summary>
		Alignment Alignment { get; }

		/// <summary>
		/// Returns the <see cref="SfFont"/> used by the scale.
		/// </summary>
		SfFont Font { get; }

		/// <summary>
		/// Gets the font info.
		/// </summary>
		FontInfo? FontInfo { get; }

		/// <summary>
		/// Returns true if this is a horizontal scale.
		/// </summary>
		bool IsHorizontal { get; }

		/// <summary>
		/// Gets the label layout.
		/// </summary>
		ScaleLabelLayout LabelLayoutInternal { get; }

		/// <summary>
		/// Gets the label orientation.
		/// </summary>
		LabelOrientation LabelOrientation { get; }

		/// <summary>
		/// Gets the maximum number of ticks.
		/// </summary>
		int MaximumNumberOfTicks { get; }

		/// <summary>
		/// Gets the model.
		/// </summary>
		ScaleModel Model { get; }

		/// <summary>
		/// Whether labels are drawn parallel to the axis line, as distinct from the
		/// LabelOrientation setting.
		/// </summary>
		bool ParallelLabels { get; }

		/// <summary>
		/// Returns true if the labels should be shown.
		/// </summary>
		bool ShowLabels { get; }

		/// <summary>
		/// Gets the size of the tick marks.
		/// </summary>
		float TickMarkSize { get; }
	}
}

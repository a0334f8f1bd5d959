using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Describes the label layout strategy for a scale axis.
	/// </summary>
	[ApiVersion("3.3.0")]
	[PersistenceVersion(8, 0)]
	public enum ScaleLabelLayout
	{
		/// <summary>
		/// The number of ticks are limited by the value of the <see cref="ScaleAxis.MajorTickLayout"/> property.
		/// </summary>
		[ApiVersion("3.3.0")]
		MaximumNumberOfTicks,
		/// <summary>
		/// The number of ticks are automatically chosen to fit the labels in the available space. This may result in
		/// that not all labels end up being shown.
		/// </summary>
		[ApiVersion("3.3.0")]
		Automatic
	}
}

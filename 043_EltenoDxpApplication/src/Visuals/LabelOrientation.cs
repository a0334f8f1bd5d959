using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies the orientation of the labels.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum LabelOrientation
	{
		/// <summary>
		/// The labels should be displayed horizontally.
		/// </summary>
		[ApiVersion("2.0")]
		Horizontal,
		/// <summary>
		/// The label should be displayed vertically.
		/// </summary>
		[ApiVersion("2.0")]
		Vertical
	}
}

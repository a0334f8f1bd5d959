using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines where a scale is shown.
	/// </summary>
	/// <example>
	/// see <see cref="ScaleAxis.ScaleDock"/>
	/// </example>
	[ApiVersion("2.1.0")]
	[PersistenceVersion(6, 0)]
	public enum ScaleDock
	{
		/// <summary>
		/// The scale is shown below (for the X-axis) and to the left (for the Y-axis).
		/// </summary>
		[ApiVersion("2.1.0")]
		Near,

		/// <summary>
		/// The scale is shown above (for the X-axis) and to the right (for the Y-axis).
		/// </summary>
		[ApiVersion("2.1.0")]
		Far
	}
}

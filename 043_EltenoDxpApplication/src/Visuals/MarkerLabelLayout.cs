using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Describes the label placement relatively to a marker
	/// </summary>
	[DoNotUseOutsideAssembly]
	[ApiVersion("3.3.0")]
	[PersistenceVersion(8, 0)]
	public enum MarkerLabelLayout
	{
		/// <summary>
		/// Automatically show labels depending on the marker size. Labels are shown to the right in vertically oriented visualizations when
		/// there is enough space, and are otherwise shown inside the marker.
		/// </summary>
		[ApiVersion("3.3.0")]
		Auto,
		/// <summary>
		/// Always show the label in the center of the marker
		/// </summary>
		[ApiVersion("3.3.0")]
		Center
	}
}

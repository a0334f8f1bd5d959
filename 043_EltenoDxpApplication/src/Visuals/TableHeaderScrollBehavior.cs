using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Determines in which situations to show the header when vertically scrolling within a <see cref="TablePlot"/> or <see cref="CrossTablePlot"/>.
	/// </summary>
    [PersistenceVersion(31, 0), PersistenceCompatibilityTypeAdded(31, 0)]
    [ApiVersion("7.10.0")]
    public enum TableHeaderScrollBehavior
	{
		/// <summary>
		/// The header row will always be visible in the table plot.
		/// </summary>
        [ApiVersion("7.10.0")]
        Always,

		/// <summary>
		/// The header row will never be visible in the table plot.
		/// </summary>
        [ApiVersion("7.10.0")]
        Never,

		/// <summary>
		/// The header row will be visible if the visualization is large enough to show two rows; one header and one value row.
		/// </summary>
        [ApiVersion("7.10.0")]
        Automatic
	}
}

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies whether a separator is to be visible or not
	/// </summary>
	[PersistenceVersion(33, 0), PersistenceCompatibilityTypeAdded(33, 0)]
    [ApiVersion("7.12.0")]
    public enum Visibility
	{
		/// <summary>
		/// Separator visibility will depend on settings of owner visualization.
		/// </summary>
        [ApiVersion("7.12.0")]
        Inherit,

		/// <summary>
		/// Separator will be visible.
		/// </summary>
        [ApiVersion("7.12.0")]
        Visible,

		/// <summary>
		/// Separator will not be visible.
		/// </summary>
        [ApiVersion("7.12.0")]
        Hidden,
	}
}

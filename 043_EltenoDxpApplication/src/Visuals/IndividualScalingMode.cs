using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Specifies what individual scaling is based on.
    /// </summary>
	[ApiVersion("2.1.0")]
	[PersistenceVersion(45, 0)]
	[PersistenceCompatibilityEnumValueAdded(45, 0, "Dual")]
    public enum IndividualScalingMode
    {
		/// <summary>
		/// Individual scaling per color.
		/// </summary>
		[ApiVersion("2.1.0")]
		Color,

		/// <summary>
		/// Individual scaling per trellis panel.
		/// </summary>
		[ApiVersion("2.1.0")]
		Trellis,

		/// <summary>
		/// Dual scaling.
		/// </summary>
		[ApiVersion("10.9.0")]
		Dual,

		/// <summary>
		/// No individual scaling: all values share one scale.
		/// </summary>
		None
    }

}

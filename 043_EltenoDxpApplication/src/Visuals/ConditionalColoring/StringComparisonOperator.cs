/*
 * String comparison modes with implicit values from Equal = 0 to Contains = 4, so reordering the
 * members renumbers them.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Enumeration of string comparison modes.
	/// </summary>
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
	public enum StringComparisonOperator
	{
        [ApiVersion("3.1.0")]
		Equal,
        [ApiVersion("3.1.0")]
		NotEqual,
        [ApiVersion("3.1.0")]
		StartsWith,
        [ApiVersion("3.1.0")]
		EndsWith,
        /// <summary>
        /// New modes go after this one so the existing numbers stay the same.
        /// </summary>
        [ApiVersion("3.1.0")]
		Contains,
    }
}

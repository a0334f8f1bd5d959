using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Enumeration of the interval modes
	/// </summary>
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
	public enum IntervalMode
    {
        /// <summary>
        /// Persisted public enum: keep member order, since values are implicit.
        /// </summary>
        [ApiVersion("3.1.0")]
		Gradient,
        [ApiVersion("3.1.0")]
		Segments
	}
}

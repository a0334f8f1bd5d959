using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Values 0 and 1 are part of the public API and persisted data.
	/// </summary>
	[PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public enum ContinuousScaleType
	{
        /// <summary>
        /// Signals a log/log scale
        /// </summary>
        [ApiVersion("2.0")]
        RatioScale = 0,
        
        /// <summary>
        /// Signals a lin/lin scale
        /// </summary>
        [ApiVersion("2.0")]
        IntervalScale = 1
	}
}

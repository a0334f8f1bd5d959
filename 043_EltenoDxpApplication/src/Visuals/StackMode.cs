using System.Collections.Generic;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Stacking of bars in bar chart
    /// </summary>
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    public enum StackMode
    {
        /// <summary>
        /// Bars are not stacked
        /// </summary>
        [ApiVersion("3.1.0")]
		None,
        /// <summary>
        /// Bars are stacked
        /// </summary>
        [ApiVersion("3.1.0")]
		Stack,
        /// <summary>
        /// Bars are stacked at 100 %
        /// </summary>
        [ApiVersion("3.1.0")]
		Stack100Percent
    }
}

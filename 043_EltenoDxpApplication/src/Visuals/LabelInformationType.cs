using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Specifies the label information type to be shown in association with the markers in a <see cref="PieChart"/>.
    /// </summary>
    [Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
    public enum LabelInformationType
    {
        /// <summary>
        /// The numeric amount represented by a data marker as a percentage of the whole pie chart.
        /// </summary>
        [ApiVersion("2.0")]
		Percentage,
        /// <summary>
        /// An actual numeric amount corresponding to a data marker.
        /// </summary>
        [ApiVersion("2.0")]
		Value
    }
}

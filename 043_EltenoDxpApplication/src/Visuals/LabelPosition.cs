using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Specifies where to place the labels of a <see cref="PieChart"/> in relation to the corresponding pie slices.
    /// </summary>
    [Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
    public enum LabelPosition
    {
        /// <summary>
        /// Inside the pie slices.
        /// </summary>
        [ApiVersion("2.0")]
		Inside,
        /// <summary>
        /// Outside the pie slices.
        /// </summary>
        [ApiVersion("2.0")]
		Outside
    }
}

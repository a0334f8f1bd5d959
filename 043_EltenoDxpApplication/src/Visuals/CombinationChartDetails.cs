using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents the details visualization of a combination chart.
    /// </summary>
    [Serializable]
    [ApiVersion("3.1.0")]
    [PersistenceVersion(6, 0)]
    public sealed class CombinationChartDetails : Details
    {
        /// <summary>
        /// Detail tiers are looked up by name, so X, Y and Color below must match the names the
        /// base class stores.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal CombinationChartDetails()
            : base() { }
        private CombinationChartDetails(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// Gets the X detail tier.
        /// </summary>
        [ApiVersion("3.1.0")]
        public NamedDetailItem X { get { return GetDetailItem("X") as NamedDetailItem; } }

        /// <summary>
        /// Gets the Y detail tier.
        /// </summary>
        [ApiVersion("3.1.0")]
        public NamedDetailItem Y { get { return GetDetailItem("Y") as NamedDetailItem; } }

        /// <summary>
        /// Gets the Color detail tier.
        /// </summary>
        [ApiVersion("3.1.0")]
        public NamedDetailItem Color { get { return GetDetailItem("Color") as NamedDetailItem; } }
    }

}

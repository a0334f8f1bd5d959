using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Generic Pair that uses Range of data.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RangePair : Pair<Data.Range, Data.Range>
    {
        /// <summary>
        /// Initializes a new instance of the RangePair class.
        /// </summary>
        /// <param name="xRange">X clip range.</param>
        /// <param name="yRange">Y clip range.</param>
        public RangePair(Data.Range xRange, Data.Range yRange)
            : base(xRange, yRange) { }

        /// <summary>
        /// Gets the X Range.
        /// </summary>
        public Data.Range X
        {
            // X is simply First of the pair, so the x range must be passed as the first
            // constructor argument.
            get { return First; }
        }

        /// <summary>
        /// Gets the Y Range.
        /// </summary>
        public Data.Range Y
        {
            // Y is simply Second of the pair, so swapping the constructor arguments swaps the axes
            // without any error.
            get { return Second; }
        }
    }
}

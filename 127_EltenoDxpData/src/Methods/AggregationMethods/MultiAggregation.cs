/*
 * Declares an aggregation method that stands for several aggregations calculated together. It
 * takes no arguments and uses an always-enabled license function. It cannot aggregate groups
 * itself, because asking it for a group accumulator throws.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Methods.AggregationMethods
{
    /// <summary>
    /// A method for calculating multiple aggregations at once.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class MultiAggregation : InternalAggregationMethod
    {
        /// <summary>
        /// The given result type goes to the base alongside the fixed name, the license function
        /// and the no-argument calculation type.
        /// </summary>
        public MultiAggregation(DataType wrappedAggregationResultType)
            : base("Multi550BC684", wrappedAggregationResultType, License.Functions.AlwaysEnabled, CalculationType.NoArgs)
        {
        }

        /// <summary>
        /// The query operator name is just the method name, with no type suffix.
        /// </summary>
        internal override string QueryOperatorName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="arguments">not used.</param>
        /// <returns>nothing.</returns>
        /// <exception cref="System.InvalidOperationException">thrown if called.</exception>
        public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
        {
            throw ExceptionHelper.InvalidOperation("CreateGroupAccumulator should not be called for the multi-aggregation.");
        }
    }
}

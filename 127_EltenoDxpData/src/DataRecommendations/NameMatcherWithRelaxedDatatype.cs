/*
 * Matches the unmatched target columns to the unmatched input columns by name, and then keeps only
 * the pairs whose data types pass the context's relaxed data type check.
 */
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
    [DoNotUseOutsideAssembly]
    internal sealed class NameMatcherWithRelaxedDatatype : RowsMatcher
    {
        public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
        {
            Dictionary<DataColumnSignature, DataColumnSignature> matching = new Dictionary<DataColumnSignature, DataColumnSignature>();
            Dictionary<DataColumnSignature, DataColumnSignature> matchedRemaining;
            // Name matching may use the column producer name, and content types must match only
            // when both columns have one.
            DataColumnSignature.Match(context.NonMatchingTarget, context.NonMatchingInput,
                DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable | DataColumnSignature.MatchBehavior.ContentTypeMustMatchIfBothExist,
                out matchedRemaining);

            foreach (KeyValuePair<DataColumnSignature, DataColumnSignature> kvp in matchedRemaining)
            {
                // Pairs whose data types fail the relaxed check are left out of the returned
                // dictionary.
                if (context.RelaxedDataTypeMatcher(kvp.Key.DataType, kvp.Value.DataType))
                {
                    matching.Add(kvp.Key, kvp.Value);
                }
            }
            return matching;
        }
    }
}

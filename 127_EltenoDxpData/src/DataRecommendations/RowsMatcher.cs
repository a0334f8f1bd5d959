/*
 * Matches the columns of a target and an input by signature for recommendations. The base matcher
 * returns an empty map. The exact-name matcher passes the context's unmatched target and input
 * columns to DataColumnSignature.Match and keeps only the matched pairs.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.DataRecommendations
{
    internal abstract class RowsMatcher
    {
        /// <summary>
        /// A missing content type on either side matches anything. Otherwise the types must be
        /// equal ignoring case, so an empty type against "text" matches, and "Text" against "text"
        /// also matches.
        /// </summary>
        public static bool ContentTypeMatch(DataColumnSignature x, DataColumnSignature y)
        {
            return string.IsNullOrEmpty(x.ContentType) || string.IsNullOrEmpty(y.ContentType)
                    || string.Equals(x.ContentType, y.ContentType, StringComparison.OrdinalIgnoreCase);
        }

        public virtual Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
        {
            return new Dictionary<DataColumnSignature, DataColumnSignature>();
        }
    }

    [DoNotUseOutsideAssembly]
    internal sealed class RowsMatcherByExactName : RowsMatcher
    {
        public override Dictionary<DataColumnSignature, DataColumnSignature> Match(MatcherContext context)
        {
            // Data types must match, column producer names are used where applicable, and content
            // types must match only when both columns have one.
            DataColumnSignature.MatchBehavior matchBehavior = DataColumnSignature.MatchBehavior.DataTypeMustMatch
                | DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable
                | DataColumnSignature.MatchBehavior.ContentTypeMustMatchIfBothExist;
            Dictionary<DataColumnSignature, DataColumnSignature> matchedColumns;
            HashSet<DataColumnSignature> remainingTargetColumns, remainingInputColumns;
            // Keys are target signatures and values are input signatures; the columns left
            // unmatched on either side are discarded.
            DataColumnSignature.Match(context.NonMatchingTarget, context.NonMatchingInput, matchBehavior, out matchedColumns, out remainingTargetColumns, out remainingInputColumns);

            return matchedColumns;
        }
    }
}

/*
 * Rewrites a generic SqlQuery into a form the HANA formatter can emit, as a fixed chain of
 * tree-to-tree passes. The query is first run through the adapter-specific transformations, and
 * any failure stops the chain. The unnesting and variable handling then differ depending on
 * whether the capabilities are for information views. Constant folding, boolean rewriting,
 * simplification, a 128-character identifier limit and null-comparison extraction follow. The
 * chain ends with a copy pass. The placeholder SQL gathered from variable handling is handed back
 * to the caller alongside the query.
 */
namespace Elteno.Dxp.Data.Adapters.Hana
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Access.Query.Visitors;

    /// <summary>
    /// This type provides the main entry function to perform query rewrite in the Hana adapter.
    /// </summary>
    internal class HanaQueryTransformer : CopyVisitor
    {
        /// <summary>
        /// Log to use for writing to the debug log.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Rewrite a <see cref="SqlQuery" /> to a Hana <see cref="SqlQuery" /> but also
        /// prepare placeholders for parameters and dependencies.
        /// </summary>
        /// <param name="query">The <see cref="SqlQuery" /> to rewrite.</param>
        /// <param name="capabilities">The capablities of the adapter.</param>
        /// <param name="adapterSchema">The adapter schema.</param>
        /// <param name="placeHolderSql">Out parameter for the placeholders.</param>
        /// <returns>Re-writen query.</returns>
        public static SqlQuery Transform(SqlQuery query, DataAdapterCapabilities capabilities, AdapterDataSchema adapterSchema, out IDictionary<string, string> placeHolderSql)
        {
            // None requests the adapter-specific transformations with no exclusions. The result
            // holds the transformations that could not be applied, so None here means all of them
            // succeeded.
            AdapterSpecificTransformations.Types failedTransformations = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.None, out SqlQuery transformed);
            if (failedTransformations != AdapterSpecificTransformations.Types.None)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to apply the {0} transformation to the supplied query.", failedTransformations));
                // On failure the caller receives a null query and a null placeholder dictionary,
                // and the error log names the failed transformation flags.
                placeHolderSql = null;
                return null;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after adapter specific transformations '{0}'", transformed);
            }

            // Information-view capabilities use aggressive unnesting and an extra analytic-views
            // pass after variable handling. Every other capability uses plain unnesting. Both
            // paths assign placeHolderSql through HandleVariablesVisitor.
            if (capabilities is HanaInformationViewsCapabilities)
            {
                transformed = UnnestSqlQueryTransformation.UnnestAggressive(transformed);

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after public aggressive unnest transform '{0}'", transformed);
                }

                // Variable handling is where placeHolderSql is filled; it maps logical table names
                // to SQL that the formatter places after the mapped table name.
                transformed = HandleVariablesVisitor.Execute(transformed, adapterSchema, out placeHolderSql);
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after hana variables handling '{0}'", transformed);
                    // Any failure while building the debug dump is logged as a warning, so debug
                    // output cannot abort the transformation.
                    try
                    {
                        if (placeHolderSql.Count != 0)
                        {
                            StringBuilder sb = new(4096);
                            sb.Append("Extracted placeholder information {").Append(Environment.NewLine);
                            foreach (KeyValuePair<string, string> keyValuePair in placeHolderSql)
                            {
                                sb.Append("  ").Append(keyValuePair.Key).Append('=').Append(keyValuePair.Value).Append(Environment.NewLine);
                            }
                            sb.Append('}');
                            Logger.Debug(sb.ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        // The logging tried to fail, catch the exception only for logging purposes.
                        Logger.Warn("Exception in logging code", exc);
                    }
                }

                // The analytic-views pass runs after variable handling and uses the adapter
                // schema.
                transformed = AnalyticViewsTransformation.Execute(transformed, adapterSchema);

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after analytic views transform '{0}'", transformed);
                }
            }
            else
            {
                // Plain unnesting runs here, before variable handling, mirroring the order of the
                // information-view branch.
                transformed = UnnestSqlQueryTransformation.Unnest(transformed);

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after public unnest transform '{0}'", transformed);
                }

                transformed = HandleVariablesVisitor.Execute(transformed, adapterSchema, out placeHolderSql);

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after hana variables handling '{0}'", transformed);
                    try
                    {
                        if (placeHolderSql.Count != 0)
                        {
                            StringBuilder sb = new(4096);
                            sb.Append("Extracted placeholder information {").Append(Environment.NewLine);
                            foreach (KeyValuePair<string, string> keyValuePair in placeHolderSql)
                            {
                                sb.Append("  ").Append(keyValuePair.Key).Append('=').Append(keyValuePair.Value).Append(Environment.NewLine);
                            }
                            sb.Append('}');
                            Logger.Debug(sb.ToString());
                        }
                    }
                    catch (Exception exc)
                    {
                        // The logging tried to fail, catch the exception only for logging purposes.
                        Logger.Warn("Exception in logging code", exc);
                    }
                }
            }

            // The passes from here on are shared by both branches, in this order.
            transformed = ConstantFoldingAndPropagation.Execute(transformed);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Hana - after constant folding transform: {0}", transformed);
            }

            transformed = HanaBooleanExpressionTransformation.Transform(transformed);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after bool expressions transform '{0}", transformed);
            }

            transformed = SqlQuerySimplifier.Simplify(transformed);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after query simplification transform '{0}'", transformed);
            }

            // Identifiers longer than 128 characters are shortened. The old-to-new name map is
            // returned through mappedNames.
            transformed = LimitIdentifierNameLengths.Transform(transformed, 128, out IDictionary<string, string> mappedNames);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after limit identifier name length transformation '{0}'", transformed);
            }

            // Remove null comparisons involving row values.
            transformed = RowValuesTransformation.ExtractNullComparisons(transformed);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Hana - after null comparisons have been extracted: {0}", transformed);
            }

            // A final copy pass through this CopyVisitor subclass yields the tree that is
            // returned. Its Result is cast to SqlQuery because the root that was visited is a
            // query.
            HanaQueryTransformer transformer = new();
            transformed.Accept(transformer);
            transformed = (SqlQuery)transformer.Result;
            return transformed;
        }
    }
}

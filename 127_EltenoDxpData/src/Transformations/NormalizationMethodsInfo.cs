/*
 * Maps each NormalizationMethods value to an expression template, a display name and a
 * description, held in three tables indexed by the enum's integer value. All three must list the
 * methods in the enum's order, and an out-of-range value throws. NormalizationExpression fills in
 * the chosen template. The MethodNeeds checks inspect which placeholders that template uses, so a
 * template containing {1} or {2} is reported as needing a baseline or a percentage without further
 * changes.
 */
using Elteno.Dxp.Data.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    internal static class NormalizationMethodsInfo
    {
        /// <summary>
        /// Placeholders: {0} is the column, {1} the baseline column and {2} the percentage. The
        /// 0-to-1 scaling returns 0.5 when maximum equals minimum, which avoids dividing by zero.
        /// </summary>
        private static readonly string[] normalizationExpressionTemplates = new[]
        {
            "{0} / Avg({0})",
            "{0} * Avg({1}) / Avg({0})",
            "{0} / TrimmedMean({0}, {2})",
            "{0} * TrimmedMean({1}, {2}) / TrimmedMean({0}, {2})",
            "{0} / Percentile({0}, {2})",
            "{0} * Percentile({1}, {2}) / Percentile({0}, {2})",
            "If( Max({0}) = Min({0}), 0.5, ({0} - Min({0})) / (Max({0}) - Min({0})) )",
            "{0} - Avg({0})",
            "{0} - Median({0})",
            "If( {0} > {1}, {0} / {1}, -{1} / {0})",
            "Log10( {0} / {1} )",
            "Log10( {0} / {1} ) / StdDev(Log10( {0} / {1} ))",
            "({0} - Avg({0})) / StdDev({0})",
            "{0} / StdDev({0})",
        };

        /// <summary>
        /// Names are read through delegates on each call, while the descriptions below are resolved
        /// once, when the class is first initialized.
        /// </summary>
        private static readonly List<Func<string>> normalizationExpressionName = new()
        {
            () => Resources.Normalization_Mean_DisplayName,
            () => Resources.Normalization_MeanBaseLineScale_DisplayName,
            () => Resources.Normalization_TrimmedMean_DisplayName,
            () => Resources.Normalization_TrimmedMeanBaseLineScale_DisplayName,
            () => Resources.Normalization_Percentile_DisplayName,
            () => Resources.Normalization_PercentileBaseLineScale_DisplayName,
            () => Resources.Normalization_ScaleBetween0And1_DisplayName,
            () => Resources.Normalization_SubtractMean_DisplayName,
            () => Resources.Normalization_SubtractMedian_DisplayName,
            () => Resources.Normalization_SignedRatio_DisplayName,
            () => Resources.Normalization_LogRatio_DisplayName,
            () => Resources.Normalization_LogRatioInStandardDeviationUnits_DisplayName,
            () => Resources.Normalization_ZScoreCalculation_DisplayName,
            () => Resources.Normalization_StandardDeviation_DisplayName,
        };

        private static readonly string[] normalizationExpressionDescription = new[]
        {
            Resources.Normalization_Mean_Description,
            Resources.Normalization_MeanBaseLineScale_Description,
            Resources.Normalization_TrimmedMean_Description,
            Resources.Normalization_TrimmedMeanBaseLineScale_Description,
            Resources.Normalization_Percentile_Description,
            Resources.Normalization_PercentileBaseLineScale_Description,
            Resources.Normalization_ScaleBetween0And1_Description,
            Resources.Normalization_SubtractMean_Description,
            Resources.Normalization_SubtractMedian_Description,
            Resources.Normalization_SignedRatio_Description,
            Resources.Normalization_LogRatio_Description,
            Resources.Normalization_LogRatioInStandardDeviationUnits_Description,
            Resources.Normalization_ZScoreCalculation_Description,
            Resources.Normalization_StandardDeviation_Description,
        };

        /// <summary>
        /// Formats with the invariant culture, so a percentage of 2.5 is written "2.5". The mean
        /// method with column [X] gives "[X] / Avg([X])", and the baseline-scaled percentile with
        /// [X], [B] and 90 gives "[X] * Percentile([B], 90) / Percentile([X], 90)". Arguments a
        /// template does not use are ignored.
        /// </summary>
        internal static string NormalizationExpression(NormalizationMethods nm, string columnName, string baseLineName, double percentage)
        {
            return String.Format(CultureInfo.InvariantCulture, normalizationExpressionTemplates[(int)nm],
                columnName,
                baseLineName,
                percentage);
        }

        internal static string NormalizationMethodName(NormalizationMethods normalizationMethod)
        {
            return normalizationExpressionName[(int)normalizationMethod]();
        }

        internal static string NormalizationMethodDescription(NormalizationMethods normalizationMethod)
        {
            return normalizationExpressionDescription[(int)normalizationMethod];
        }

        /// <summary>
        /// True for the templates that use {1}, such as the baseline-scaled ones, the signed ratio
        /// and the log ratios.
        /// </summary>
        internal static bool MethodNeedsBaseLine(NormalizationMethods normalizationMethod)
        {
            return normalizationExpressionTemplates[(int)normalizationMethod].ContainsOrdinal("{1}");
        }

        /// <summary>
        /// True only for the trimmed mean and percentile templates, plain and baseline-scaled,
        /// because only those contain {2}.
        /// </summary>
        internal static bool MethodNeedsPercentage(NormalizationMethods normalizationMethod)
        {
            return normalizationExpressionTemplates[(int)normalizationMethod].ContainsOrdinal("{2}");
        }
    }
}

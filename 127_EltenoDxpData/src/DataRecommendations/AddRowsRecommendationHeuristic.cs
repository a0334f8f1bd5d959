/*
 * Suggests how to append an input's rows to a target by matching their columns. Matchers run in a
 * fixed order, each adding its matches to a shared MatcherContext. The run stops early once either
 * side has no unmatched columns left, and the context then supplies the settings and the
 * confidence score for an AddRowsAction.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataRecommendations;

[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
internal sealed class AddRowsRecommendationHeuristic : DataRecommendationHeuristic {
    private readonly ImmutableList<RowsMatcher> matchers;

    /// <summary>
    /// The name-based matchers run first. The joint prefix/postfix matcher is added only when
    /// includeGlobalMatchers is set, and the categorical values matcher always runs last.
    /// </summary>
    public AddRowsRecommendationHeuristic(DataManager dataManager, bool includeGlobalMatchers = true) : base(dataManager, AddDataOutputType.Rows) {
        var matchersBuilder = new ImmutableListBuilder<RowsMatcher> {
            new RowsMatcherByExactName(),
            new NameMatcherWithRelaxedDatatype(),
            new IgnoreWhitespaceHyphenUnderscoreMatcher(),
            new KnownAbbreviationsMatcher()
        };

        if (includeGlobalMatchers) {
            matchersBuilder.Add(new JointPrePostFixMatcher());
        }

        matchersBuilder.Add(new CategoricalValuesMatcher(Session, GlobalMethodRegistry, DataManager));
        matchers = matchersBuilder.Build();
    }

    /// <summary>
    /// Lets every column take part in matching.
    /// </summary>
    public override AddDataOutputAction CreateRecommendation(LoadingView target, CxxViewResult targetSample, AddDataInput input, CxxViewResult inputSample, NotificationService notificationService, int minConfidence, Dictionary<LoadingView, CxxViewResult> dataSamplesCache, int sampleTimeout) {
        return CreateRecommendation(target, targetSample, input, inputSample, notificationService, minConfidence, dataSamplesCache, dcs => true, sampleTimeout);
    }

    internal AddRowsAction CreateRecommendation(LoadingView target, CxxViewResult targetSample, AddDataInput input, CxxViewResult inputSample, NotificationService notificationService, int minConfidence, Dictionary<LoadingView, CxxViewResult> dataSamplesCache, Predicate<DataColumnSignature> isAllowedMatchingColumn, int sampleTimeout) {
        // Two types match when they share a common type without losing range.
        bool RelaxedDataTypeMatcher(DataType targetDataType, DataType inputDataType) {
            return targetDataType.HasCommonDataTypeWithoutLossOfRange(inputDataType);
        }

        var matcherContext = new MatcherContext(target, targetSample, input, inputSample, notificationService, isAllowedMatchingColumn, RelaxedDataTypeMatcher, minConfidence, dataSamplesCache, sampleTimeout, DataManager.Context.GetService<PromptService>());

        foreach (var matcher in matchers) {
            // Cancellation is checked before each matcher runs.
            ProgressService.CurrentProgress.CheckCancel();
            var newMatch = matcher.Match(matcherContext);
            matcherContext.AddNewMatches(newMatch);
            if (matcherContext.NonMatchingTarget.Count == 0 || matcherContext.NonMatchingInput.Count == 0) {
                return CreateRecommendation(matcherContext);
            }
        }

        return CreateRecommendation(matcherContext);
    }

    public override uint MaxConfidence => 100;

    /// <summary>
    /// Upper bound on confidence, assuming every possible column matches. Example: 4 target and 10
    /// input columns allow at most 4 matches, and (4/4 + 4/10)/2 = 0.7 gives 70, so with
    /// minConfidence 75 this returns true.
    /// </summary>
    public override bool CannotReachMinConfidence(uint targetColumnCount, uint inputColumnCount, int minConfidence) {
        var maxMatches = Math.Min(inputColumnCount, targetColumnCount);
        return (ushort)(100.0 * ((double)maxMatches / targetColumnCount + (double)maxMatches / inputColumnCount) / 2) < minConfidence;
    }

    private AddRowsAction CreateRecommendation(MatcherContext context) {
        var targetColumnCount = context.TargetColumnCount;

        // The marker for new rows falls back to the input's display name, then to the default
        // resource text.
        var newValue = context.NewValue;
        if (string.IsNullOrEmpty(newValue)) {
            newValue = string.IsNullOrEmpty(context.InputDisplayName) ? Elteno.Dxp.Data.Properties.Resources.AddRowsDefaultNewValue : context.InputDisplayName;
        }

        var lcMatch = context.Match;
        AddRowsSettings rowsSettings;
        // An existing origin column in the target is reused and is not counted as a target column
        // to match. Otherwise the default origin column name is used, and the original-row marker
        // falls back to the target's suggested name, then to a default.
        if (!string.IsNullOrEmpty(context.ExistingOriginColumn)) {
            rowsSettings = new AddRowsSettings(lcMatch, new List<DataColumnSignature>(), context.ExistingOriginColumn, newValue);
            targetColumnCount--;
        }
        else {
            var originalValue = context.OriginalValue;
            if (string.IsNullOrEmpty(originalValue)) {
                originalValue = string.IsNullOrEmpty(context.TargetSuggestedOriginColumnName) ? Elteno.Dxp.Data.Properties.Resources.AddRowsDefaultOriginalValue : context.TargetSuggestedOriginColumnName;
            }
            rowsSettings = new AddRowsSettings(lcMatch, new List<DataColumnSignature>(), AddRowsAction.DefaultOriginColumnName, newValue, originalValue);
        }
        // Averages the matched share on each side and truncates the result. Example: 3 matches, 5
        // target columns less an existing origin column gives 4, and 6 input columns: (3/4 +
        // 3/6)/2 = 0.625, so 62.
        var confidence = (ushort)(100.0 * ((double)lcMatch.Count / targetColumnCount + (double)lcMatch.Count / context.InputColumnCount) / 2);
        return new AddRowsAction(rowsSettings, confidence, context.BeforeExecution, Session, GlobalMethodRegistry);
    }
}

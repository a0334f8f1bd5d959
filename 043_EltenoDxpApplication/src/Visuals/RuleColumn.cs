/*
 * An expression column that serves as the column of a rule. When it is invalid, it reports
 * filter-rule specific warning and error texts but does not force an error state, and it marks
 * itself as inner. It acts as its own plot configure service: it sets "PreferFirstToCount" and
 * then hands the heuristics on to whatever service the base lookup finds. Static helpers build
 * subtree triggers that watch RuleColumn nodes under an ancestor, and Duplicate copies the
 * column's subtree.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    [Serializable, DoNotUseOutsideAssembly, PersistenceVersion(12, 0)]
    sealed class RuleColumn : ExpressionColumn, IPlotConfigureService
    {
        public RuleColumn(string expression)
            : base(expression)
        {
        }

        private RuleColumn(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        internal override Pair<string, string> InvalidWarningMessage
        {
            get
            {
                return new Pair<string, string>(Elteno.Dxp.Data.Properties.Resources.FilterRuleConfigErrorPlotIssueTitle, Elteno.Dxp.Data.Properties.Resources.FilterRuleConfigErrorPlotIssue);
            }
        }

        /// <summary>
        /// An error from the base class wins; otherwise a valid column yields null and an invalid
        /// one yields the filter rule configuration error.
        /// </summary>
        internal override string ErrorMessage => base.ErrorMessage ?? ((IsValid) ? null : Properties.Resources.FilterRuleConfigError);

        internal override bool ErrorIfInvalid => false;

        internal override bool IsInner => true;

        public bool ConfigurePlot(PlotHeuristics heuristics)
        {
            heuristics.SetProperty("PreferFirstToCount", true);
            // GetService below returns this object for IPlotConfigureService, so the base lookup
            // is used to reach the next implementation instead of calling back into itself; when
            // none is found the result is false.
            IPlotConfigureService baseImplementation = (IPlotConfigureService)base.GetService(typeof(IPlotConfigureService));
            return baseImplementation != null && baseImplementation.ConfigurePlot(heuristics);
        }

        internal static Trigger CreateSubTreeAppearanceTrigger(DocumentNode ancestor)
        {

            // Fires when either Expression or ExpressionText changes on any RuleColumn in the
            // ancestor's subtree.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(ancestor, typeof(RuleColumn), ExpressionColumn.PropertyNames.Expression,
                                             ExpressionColumn.PropertyNames.ExpressionText));
        }
        internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode ancestor)
        {
            // Watches only Expression, so a change to ExpressionText alone does not fire the
            // calculation trigger.
            return Trigger.CreateSubTreeTrigger(ancestor, typeof(RuleColumn), ExpressionColumn.PropertyNames.Expression);
        }
        
        internal RuleColumn Duplicate()
        {
            return DuplicateSubtree<RuleColumn>();
        }

        protected override object GetService(Type serviceType)
        {
            // Returning this lets plot configuration find the column itself, which is why
            // ConfigurePlot must go through base.GetService.
            if (serviceType == typeof(IPlotConfigureService))
            {
                return this;
            }
            return base.GetService(serviceType);
        }
    }
}

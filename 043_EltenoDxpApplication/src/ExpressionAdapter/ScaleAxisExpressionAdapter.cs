/*
 * Lets an editor work on only those scale-axis expressions docked on one side, the scaleDock given
 * at construction, while the axis is subsetting its expressions. Editor indices are mapped by
 * MapIndex to positions in the axis's full expression list, and every change is written back to
 * that full list with the other side's expressions kept. After a change, the dock of each touched
 * expression is recorded in Axis.Scale.IndexedDock under its display name, which is also how
 * GetScaleDock tells the sides apart. When the axis is not subsetting, every call passes straight
 * to the base adapter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    internal sealed class ScaleAxisExpressionAdapter : PlotAxisExpressionAdapter
    {
        private readonly ScaleDock scaleDock;

        public ScaleAxisExpressionAdapter(ScaleAxis axis, ScaleDock scaleDock) : base(axis)
        {
            this.scaleDock = scaleDock;
        }

        public override PlotExpressionParsed InternalExpressions
        {
            get
            {
                // Removes every expression whose dock differs from this adapter's, leaving only
                // this side's expressions in their original order.
                if (IsSubsetting && Axis.PlotExpression.IsValid)
                {
                    return Axis.PlotExpression.RemoveAll(a => scaleDock != GetScaleDock(a));
                }

                return base.InternalExpressions;
            }
        }

        public bool IsSubsetting => Axis.IsSubsettingExpressions();

        public override Trigger ModificationTrigger
        {
            get
            {
                // Editors refresh on the base trigger and also when the scale's Dock or the axis's
                // IndividualScaling settings change, because the side split and the choice in
                // SetExpressionsWithHeuristics read these values.
                Trigger scaleTrigger =
                    Trigger.CreatePropertyTrigger(Axis.Scale, Scale.PropertyNames.Dock);
                Trigger axisTrigger = Trigger.CreatePropertyTrigger(Axis,
                    ScaleAxisBase.PropertyNames.IndividualScaling,
                    ScaleAxisBase.PropertyNames.IndividualScalingMode);
                return Trigger.CreateCompositeTrigger(base.ModificationTrigger, axisTrigger, scaleTrigger);
            }
        }

        private ScaleAxis Axis => base.Axis as ScaleAxis;

        public override Color GetColor(int index)
        {
            return base.GetColor(MapIndex(index));
        }

        public override void RemoveExpression(int index)
        {
            base.RemoveExpression(MapIndex(index));
        }

        public override void SetAggregationMethod(int index, string aggregationMethodName)
        {
            // The mapped full-list index is kept so that, after the base call, the dock is
            // recorded for that same expression.
            index = MapIndex(index);
            base.SetAggregationMethod(index, aggregationMethodName);
            if (IsSubsetting)
            {
                SetScaleDock(Axis.PlotExpression, index);
            }
        }

        public override void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index)
        {
            index = MapIndex(index);
            base.SetExpressionWithHeuristics(expression, index);
            if (IsSubsetting)
            {
                SetScaleDock(Axis.PlotExpression, index);
            }
        }

        public override void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index)
        {
            index = MapIndex(index);
            base.SetExpressionWithoutHeuristics(expression, index);
            if (IsSubsetting)
            {
                SetScaleDock(Axis.PlotExpression, index);
            }
        }

        public override void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex,
            int lastIndex)
        {
            if (!IsSubsetting)
            {
                base.SetExpressionsWithHeuristics(expressions, firstIndex, lastIndex);
                return;
            }

            SetAxisExpressionSubset(expressions, resultExpression =>
            {
                // With individual scaling on, the axis mode is also passed to the heuristics.
                if (Axis.IndividualScaling)
                {
                    Visuals.PlotHeuristics.ChangeAxisExpressions(Axis, resultExpression, Axis.AxisMode, firstIndex, lastIndex);
                }
                else
                {
                    Visuals.PlotHeuristics.ChangeAxisExpressions(Axis, resultExpression, firstIndex, lastIndex);
                }
            });
        }

        public override void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
        {
            if (!IsSubsetting)
            {
                base.SetExpressionsWithoutHeuristics(expressions);
                return;
            }

            SetAxisExpressionSubset(expressions, resultExpression => Axis.PlotExpression = resultExpression);
        }

        private ScaleDock GetScaleDock(AxisExpressionParsed expression)
        {
            string name = expression.GetDisplayName(DataTable, false);
            return Axis.Scale.IndexedDock[name];
        }

        /// <summary>
        /// Returns the full-list position of the index-th expression on this dock. Example: a full
        /// list of A(Near), B(Far), C(Near) with a Near adapter gives indices [0, 2], so 1 maps to
        /// 2. Any index of 2 or more maps to 3, the full count, which points one past the end.
        /// </summary>
        private int MapIndex(int index)
        {
            if (!IsSubsetting)
            {
                return index;
            }

            List<int> indices = new List<int>();
            int i = 0;
            foreach (AxisExpressionParsed expression in Axis.PlotExpression.AxisExpressions)
            {
                if (GetScaleDock(expression) == scaleDock)
                {
                    indices.Add(i);
                }

                i++;
            }

            if (index >= indices.Count)
            {
                return Axis.PlotExpression.AxisExpressions.Count;
            }

            return indices[index];
        }

        /// <summary>
        /// Rebuilds the full list. Expressions from the other side are kept, except any whose
        /// display name matches an incoming one. The incoming expressions are converted to the kept
        /// list's continuous or categorical kind. For Far, the kept expressions come first and the
        /// new ones start at their count; for Near, the new ones start at index 0. Example: kept X,
        /// Y and incoming P on Far give X, Y, P, with P's dock set at index 2.
        /// </summary>
        private void SetAxisExpressionSubset(PlotExpressionParsed expressions,
            Action<PlotExpressionParsed> setter)
        {
            PlotExpressionParsed result = Axis.PlotExpression.RemoveAll(a => scaleDock == GetScaleDock(a));
            HashSet<string> displayNames = new HashSet<string>(expressions.AxisExpressions.Select(e =>
                e.GetDisplayName(DataTable, false)));
            // Duplicates are dropped by name because IndexedDock holds one dock per display name.
            result = result.RemoveAll(a => displayNames.Contains(a.GetDisplayName(DataTable, false)));
            PlotExpressionParsed newExpressions = result.IsContinuous
                ? PlotExpressionParsed.EmptyContinuous
                : PlotExpressionParsed.EmptyCategorical;
            expressions = result.IsContinuous ? expressions.MakeContinuous() : expressions.MakeCategorical();
            int indexOfReduce = 0;
            if (scaleDock == ScaleDock.Far)
            {
                newExpressions = newExpressions.Add(result);
                indexOfReduce = newExpressions.AxisExpressions.Count;
            }

            newExpressions = newExpressions.Add(expressions);

            if (scaleDock == ScaleDock.Near)
            {
                newExpressions = newExpressions.Add(result);
            }

            setter(newExpressions);

            // This loop reads Axis.PlotExpression after setter has run, so it must stay after the
            // setter call.
            for (int i = indexOfReduce; i < indexOfReduce + expressions.AxisExpressions.Count; i++)
            {
                SetScaleDock(Axis.PlotExpression, i);
            }
        }

        private void SetScaleDock(PlotExpressionParsed expressions, int index)
        {
            if (!IsSubsetting)
            {
                return;
            }

            string name = expressions.AxisExpressions[index].GetDisplayName(DataTable, false);
            Axis.Scale.IndexedDock[name] = scaleDock;
        }
    }
}

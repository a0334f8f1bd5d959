/*
 * Turns the result values for a 2D plot panel into a list of point lists, using the given view
 * context.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    internal interface ICurveEvaluator
    {
        IList<IList<PointF>> Evaluate(ResultValueCollection resultValues, Plot2dViewContext context, Plot2dPanel panel);
    }
}

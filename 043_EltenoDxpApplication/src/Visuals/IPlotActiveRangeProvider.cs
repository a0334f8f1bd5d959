/*
 * Per axis, gives a list of active ranges, a trigger tied to them, and whether the axis is
 * normalized.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
    internal interface IPlotActiveRangeProvider
    {
        IList<Range> GetActiveRanges(Axis target, bool usingFeatures, IList<bool> forcePositives);
        Trigger GetActiveRangeTrigger(Axis target);
        bool IsNormalizedAxis(Axis target);
    }
}

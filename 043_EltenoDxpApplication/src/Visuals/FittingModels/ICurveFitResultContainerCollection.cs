using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// The curve fit results of a fitting model, one <see cref="ICurveFitResultContainer"/> per
    /// category (and trellis panel); either computed (<see cref="CurveFitResultContainerCollection"/>)
    /// or kept from a manual update (<see cref="ManualCurveFitResultContainerCollection"/>).
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface ICurveFitResultContainerCollection : IEnumerable<ICurveFitResultContainer>
    {
    }
}

/*
 * Whether an axis is evaluated over all data or filtered data, with explicit values 0 and 1.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [PersistenceVersion(12, 0)]
    [ApiVersion("5.5.0")]
    public enum AxisEvaluationMode
    {
        [ApiVersion("5.5.0")]
        AllData = 0,
        [ApiVersion("5.5.0")]
        FilteredData = 1
    }
}

/*
 * Places cross table subtotals before or after, with implicit values 0 and 1.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [PersistenceVersion(8, 0)]
    [ApiVersion("3.3.0")]
    public enum CrossTableSubtotalsLayout
    {
        [ApiVersion("3.3.0")]
        Before,

        [ApiVersion("3.3.0")]
        After
    }
}

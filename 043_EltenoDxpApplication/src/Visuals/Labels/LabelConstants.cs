/*
 * Holds LabelSpacing, a compile-time constant of 3 used for spacing labels.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Labels
{
    [DoNotUseOutsideAssembly]
    internal static class LabelConstants
    {
        public const int LabelSpacing = 3;
    }
}

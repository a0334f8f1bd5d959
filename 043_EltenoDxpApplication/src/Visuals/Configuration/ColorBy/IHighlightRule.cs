/*
 * Lets an implementer supply its HighlightRule on demand through GetRule.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    interface IHighlightRule
    {
        HighlightRule GetRule();
    }
}

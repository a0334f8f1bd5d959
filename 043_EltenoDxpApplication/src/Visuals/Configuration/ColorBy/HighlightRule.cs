/*
 * Holds a display name and the start-value keeper used to build rule merge keys.
 */
namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    internal class HighlightRule
    {
        public string DisplayName { get; set; }
        public ConditionalColoring.ConditionValueKeeper StartValue { get; set; }
    }
}

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    /// <summary>
    /// The numbers are persisted, so keep them fixed.
    /// </summary>
    [PersistenceVersion(2, 0)]
    internal enum TooltipFormat
    {
        ValueNames = 0,
        VisualizationProperties = 1
    }
}

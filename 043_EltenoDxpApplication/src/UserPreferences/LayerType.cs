using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    /// <summary>
    /// Values are explicit and persisted from version 14; keep 0 and 1 unchanged.
    /// </summary>
    [PersistenceVersion(14, 0)]
    internal enum LayerType
    {
        /// <summary>
        /// Marker layer; renders markers as specified by the <see cref="MarkerLayer.Marker"/>
        /// property.
        /// </summary>
        MarkerLayer = 0,

        /// <summary>
        /// Feature layer; renders features as specified by the <see cref="FeatureLayer.FeatureFactory"/> property.
        /// </summary>
        FeatureLayer = 1,
    }
}

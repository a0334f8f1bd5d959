/*
 * Extends the map layer view context with the feature table the layer uses and whether the layer
 * is interactive. The device size, transformations and geocoding flags pass through to the base
 * class unchanged.
 */
using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    [DoNotUseOutsideAssembly]
    internal sealed class FeatureLayerViewContext : MapChartLayerViewContext
    {
        private readonly DataTable usedFeatureTable;
        private readonly bool isInteractiveLayer;

        internal FeatureLayerViewContext(SizeF deviceSize, CrsTransformation crsTransformation, Matrix2D mapCrsToGdiTransform, bool useGeocoding, bool geocodingIsValid, DataTable usedFeatureTable, bool isInteractiveLayer)
            : base(deviceSize, crsTransformation, mapCrsToGdiTransform, useGeocoding, geocodingIsValid)
        {
            // Stored exactly as given; no null check is made on the table.
            this.usedFeatureTable = usedFeatureTable;
            this.isInteractiveLayer = isInteractiveLayer;
        }

        public DataTable UsedFeatureTable => usedFeatureTable;

        public bool IsInteractiveLayer => isInteractiveLayer;
    }
}

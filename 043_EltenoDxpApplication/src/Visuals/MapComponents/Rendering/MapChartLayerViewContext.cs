using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// Context used while drawing layers.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal abstract class MapChartLayerViewContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapChartLayerViewContext"/> class.
        /// </summary>
        /// <param name="deviceSize">The device size.</param>
        /// <param name="crsTransformation">Crs transformation.</param>
        /// <param name="mapCrsToGdiTransform">MapCrsToGdiTransform.</param>
        /// <param name="useGeocoding">Whether location lookup should be used.</param>
        /// <param name="geocodingIsValid">Whether location lookup is valid.</param>
        protected MapChartLayerViewContext(SizeF deviceSize, CrsTransformation crsTransformation, Matrix2D mapCrsToGdiTransform, bool useGeocoding, bool geocodingIsValid)
        {
            // All values are fixed at construction; the class has no setters, so a changed view
            // needs a new context.
            this.deviceSize = deviceSize;
            this.crsTransformation = crsTransformation;
            // The context keeps its own clone, so later changes to the caller's matrix do not
            // shift layers drawn with this context.
            this.mapCrsToGdiTransformation = mapCrsToGdiTransform.Clone();
            this.useGeocoding = useGeocoding;
            // Both geocoding flags are stored as given, and nothing here ties geocodingIsValid to
            // useGeocoding.
            this.geocodingIsValid = geocodingIsValid;
        }

        /// <summary>
        /// Gets the device size.
        /// </summary>
        public SizeF DeviceSize { get { return this.deviceSize; } }

        /// <summary>
        /// Gets the CRS transformation.
        /// </summary>
        public CrsTransformation CrsTransformation { get { return this.crsTransformation; } }

        /// <summary>
        /// Gets the MapCrsToGdiTransformation.
        /// </summary>
        public Matrix2D MapCrsToGdiTransformation { get { return this.mapCrsToGdiTransformation; } }

        /// <summary>
        /// Gets a value indicating whether locations should be geocoded.
        /// </summary>
        public bool UseGeocoding { get { return this.useGeocoding; } }

        /// <summary>
        /// Gets a value indicating whether location geocoding is valid.
        /// </summary>
        public bool GeocodingIsValid { get { return this.geocodingIsValid; } }

        private readonly SizeF deviceSize;
        private readonly CrsTransformation crsTransformation;
        /// <summary>
        /// Returned directly by the property, so a caller that changes it changes it for every user
        /// of this context.
        /// </summary>
        private readonly Matrix2D mapCrsToGdiTransformation;
        private readonly bool useGeocoding;
        private readonly bool geocodingIsValid;
    }
}

using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// Context for rendering chart.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class MapChartViewContext
    {
        /// <summary>
        /// Rendered labels and cached bounding boxes start empty and are filled by the renderers
        /// sharing this view context, so they belong to this view only.
        /// </summary>
        private readonly List<RenderedLabel> renderedLabels;
        private readonly IList<BoundingBox> cachedBoundingBoxes;
        private readonly GeographicExtent actualViewExtent;
        private readonly int scaleStepIndex;
        private readonly Matrix2D mapCrsToGdiTransform;
        private readonly RectangleF deviceSize;
        /// <summary>
        /// Each view context owns its own render cache keyed by int, so cached output never crosses
        /// views or scale steps.
        /// </summary>
        private readonly ImmutableObjectCache<int, BinaryLargeObject> renderCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapChartViewContext"/> class.
        /// </summary>
        /// <param name="actualViewExtent">Size of the view in map crs coordinates.</param>
        /// <param name="scaleStepIndex">Scale step index of this view context.</param>
        /// <param name="mapCrsToGdiTransform">MapCrsToGdiTransform.</param>
        /// <param name="deviceSize">The device size.</param>
        internal MapChartViewContext(GeographicExtent actualViewExtent, int scaleStepIndex, Matrix2D mapCrsToGdiTransform, RectangleF deviceSize)
        {
            // The true argument configures the cache; the cache is exposed to callers only through
            // its ObjectCache.
            this.renderCache = new ImmutableObjectCache<int, BinaryLargeObject>(true);
            this.renderedLabels = new List<RenderedLabel>();
            // A chunked list is used for bounding boxes, which can grow large for layers with many
            // shapes.
            this.cachedBoundingBoxes = new ChunkedList<BoundingBox>();

            this.actualViewExtent = actualViewExtent;
            // Unlike the layer context, this matrix is stored without cloning, so it is shared
            // with the caller.
            this.mapCrsToGdiTransform = mapCrsToGdiTransform;
            this.deviceSize = deviceSize;
            this.scaleStepIndex = scaleStepIndex;
        }

        /// <summary>
        /// Gets the view extent.
        /// </summary>
        public GeographicExtent ActualViewExtent { get { return this.actualViewExtent; } }

        /// <summary>
        /// Gets the scale step index of this view.
        /// </summary>
        public int ScaleStepIndex { get { return this.scaleStepIndex; } }

        /// <summary>
        /// Gets the MapCrsToGdiTransform.
        /// </summary>
        public Matrix2D MapCrsToGdiTransform { get { return this.mapCrsToGdiTransform; } }

        /// <summary>
        /// Gets the device size.
        /// </summary>
        public RectangleF DeviceSize { get { return this.deviceSize; } }

        /// <summary>
        /// Gets the collection of rendered labels.
        /// </summary>
        public IList<RenderedLabel> RenderedLabels { get { return this.renderedLabels; } }

        /// <summary>
        /// Gets the collection of cached bounding boxes.
        /// </summary>
        public IList<BoundingBox> CachedBoundingBoxes { get { return this.cachedBoundingBoxes; } }

        /// <summary>
        /// Gets the render cache.
        /// </summary>
        public DataCache<int, BinaryLargeObject> RenderCache { get { return this.renderCache.ObjectCache; } }
    }
}

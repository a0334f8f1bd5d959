using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// TileRenderer is a convenience class for the caller to get a dedicated
    /// renderer for rendering tile shaped markers.
    /// </summary>
    /// <remarks>
    /// This class is a helper class for rendering tile shaped markers
    /// using the Elteno.Dxp.Drawing.MarkerRenderer
    /// or Elteno.Dxp.Drawing.PrimitiveRenderer classes in a convenient way.
    /// If you don't implement this class you have to create the appropriate
    /// MarkerRenderer or PrimitiveRenderer manually, create the shape
    /// definition, set the active shape index to render etc. This class
    /// handles all those things giving you a easy way render tile shaped markers.
    /// </remarks>
    [DoNotUseOutsideAssembly]
    internal class TileRenderer : IDisposable
    {
        /// <summary>
        /// Exactly one of these two renderers is created, depending on whether the markers are
        /// jittered.
        /// </summary>
        PrimitiveRenderer primitiveRenderer = null;
        MarkerRenderer markerRenderer = null;

        readonly bool renderOnlyOutlines;

        private DisposeTracker disposeTracker = DisposeTrackerLog<TileRenderer>.CreateDisposeTracker(DisposeTrackerLogOverhead.None);

        /// <summary>
        /// Constructor creating a renderer depending on then need to draw jittered or non-jittered markers.
        /// </summary>
        /// <param name="ctx">The rendercontext</param>
        /// <param name="markerCount">Number of markers to render</param>
        /// <param name="isJittered">Whether to create a jittered marker renderer or a regular.</param>
        /// <param name="tileSize">The size of a tile</param>
        /// <param name="renderOnlyOutlines">render outlines only - i.e. no filled quad</param>
        public TileRenderer(RenderContext ctx, int markerCount, bool isJittered, Size tileSize, bool renderOnlyOutlines)
        {
            this.renderOnlyOutlines = renderOnlyOutlines;
            List<Shape> shapes = new List<Shape>();
            shapes.Add(new TileShape("Tile", true, tileSize));

            if (isJittered)
            {
                markerRenderer = ctx.CreateTileMarkerRenderer(markerCount, shapes, tileSize);
                markerRenderer.ShapeIndex = 0;
                // TileSize is set only in the jittered case and keeps its default value otherwise.
                this.TileSize = tileSize;
            }
            else
            {
                if (renderOnlyOutlines)
                {
                    // Each outline takes 4 lines of 2 vertices, so 8 vertices per marker; 10
                    // markers reserve 80 vertices.
                    int verticesCount = markerCount * 2 * 4;
                    primitiveRenderer = ctx.CreatePrimitiveRenderer(verticesCount, Renderer.PrimitiveType.LineList, 2 * 4);
                }
                else
                {
                    // Each filled tile takes 2 triangles of 3 vertices, so 6 vertices per marker.
                    int verticesCount = markerCount * 2 * 3;
                    primitiveRenderer = ctx.CreatePrimitiveRenderer(verticesCount, Renderer.PrimitiveType.TriangleList, 2 * 3);
                }
            }
        }

        /// <summary>
        /// Gets or sets the size on the tiled shape to render.
        /// All tiles must be of the same size.
        /// </summary>
        public SizeF TileSize { get; set;  }

        /// <summary>
        /// Returns whether this TileRenderer would render outlines only
        /// </summary>
        public bool RenderOutlinesOnly { get { return renderOnlyOutlines; } }

        /// <summary>
        /// Disposes the renderers
        /// </summary>
        public void Dispose()
        {
            // The tracker is cleared first, recording that Dispose was called even if disposing a
            // renderer throws.
            DisposeTracker.DisposeAndClear(ref disposeTracker);

            if (primitiveRenderer != null)
            {
                primitiveRenderer.Dispose();
                primitiveRenderer = null;
            }

            if (markerRenderer != null)
            {
                markerRenderer.Dispose();
                markerRenderer = null;
            }
        }

        /// <summary>
        /// Add a tile at the defined position to the renderer. The marker
        /// will be added to the plot with the set color.
        /// <remarks>
        /// To add markers to a jittered marker renderer use methods
        /// Add.
        /// </remarks>
        /// </summary>
        internal void AddTile(RectangleF tileBounds, ColorInfo tileColor)
        {
            if (markerRenderer != null)
            {
                AddTileMarker(tileBounds, tileColor);
            }
            else if (primitiveRenderer != null)
            {
                // In outline mode with a primitive renderer, AddTile adds nothing; outlines go
                // through AddTileOutline instead.
                if (!renderOnlyOutlines)
                    AddTileFillPrimitive(tileBounds, tileColor);
            }
        }

        internal void AddTileOutline(RectangleF tileBounds, ColorInfo color)
        {
            // This works only for a non-jittered renderer in outline mode. Otherwise it throws, or
            // fails on the null primitive renderer.
            AddTileOutlinePrimitive(tileBounds, color);
        }
        
        /// <summary>
        /// Adds a tile to the marker renderer.
        /// </summary>
        private void AddTileMarker(RectangleF tileBounds, ColorInfo tileColor)
        {
            // The marker renderer holds one current size and color, so both are set before each
            // AddMarker.
            markerRenderer.Size = tileBounds.Size;
            markerRenderer.Color = tileColor;
            markerRenderer.AddMarker(tileBounds.Left, tileBounds.Top);
        }

        /// <summary>
        /// Adds a non-jittered tile to the primitive renderer.
        /// Implemented as two triangles
        /// </summary>
        /// <param name="tileBounds">The size of a tile</param>
        /// <param name="tileColor">The color can be specific for this tile only</param>
        private void AddTileFillPrimitive(RectangleF tileBounds, ColorInfo tileColor)
        {
            if (renderOnlyOutlines)
            {
                throw ExceptionHelper.InvalidOperation("The method AddTileFillPrimitive cannot be called if being in outline mode.");
            }

            float left = tileBounds.Left;
            float top = tileBounds.Top;
            float right = tileBounds.Right;
            float bottom = tileBounds.Bottom;

            int argb = tileColor.ToArgb();

            // Two triangles share the top-left to bottom-right diagonal, and both have the same
            // winding.
            Renderer.Vertex[] primitives = new Renderer.Vertex[6]
                  {
                    new Renderer.Vertex(left, top, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, top, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, bottom, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(left, top, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, bottom, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(left, bottom, 0.0f, 0.0f, argb)
                  };

            primitiveRenderer.AddPrimitives(primitives, 2);
        }
        /// <summary>
        /// Adds a non-jittered tile to the primitive renderer.
        /// Implemented as four lines.
        /// </summary>
        /// <param name="tileBounds">The size of a tile</param>
        /// <param name="color">The color can be specific for this tile only</param>
        private void AddTileOutlinePrimitive(RectangleF tileBounds, ColorInfo color)
        {
            if(!renderOnlyOutlines)
            {
                throw ExceptionHelper.InvalidOperation("The method AddTileOutlinePrimitive cannot be called if not being in outline mode.");
            }

            float left = tileBounds.Left;
            float top = tileBounds.Top;
            float right = tileBounds.Right;
            float bottom = tileBounds.Bottom;

            int argb = color.ToArgb();

            // LineList needs separate vertex pairs, so every corner appears twice and the four
            // edges close the rectangle.
            Renderer.Vertex[] primitives = new Renderer.Vertex[8]
                  {
                    new Renderer.Vertex(left, top, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, top, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, top, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, bottom, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(right, bottom, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(left, bottom, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(left, bottom, 0.0f, 0.0f, argb),
                    new Renderer.Vertex(left, top, 0.0f, 0.0f, argb)
                  };
            
            primitiveRenderer.AddPrimitives(primitives,4);
        }
    }
}

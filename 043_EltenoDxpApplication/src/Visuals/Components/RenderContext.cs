/*
 * Draws shapes, images and text onto a caller's graphics object, and can route batched line,
 * marker and primitive work to Direct3D or Direct2D renderers that paint into a transparent front
 * buffer. Drawing calls go to currentGraphics, which BeginRenderD3D, BeginRenderDirect2D and
 * SetClip switch between the target and that front buffer. DrawArea records per clip rectangle
 * remember where GDI+ drew in front, so acceleration is refused there. Dispose runs Commit, which
 * composites renderer images and the front buffer onto the target, then releases everything. The
 * Use methods return scoped objects that restore font, clip, format, anti-aliasing or transform
 * when disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;
using Font = System.Drawing.Font;
using GraphicsUnit = System.Drawing.GraphicsUnit;
using StringFormat = System.Drawing.StringFormat;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Handles rendering to a draw context (from paint event), where
    /// rendering can be done directly or cached on graphics objects
    /// for rendering later. Can be accelerated through DirectX
    /// implementation by calling Dispose() in a timely manner, or if
    /// some problems arises that prevents acceleration the more
    /// compatible slower GDI+ rendering is used.
    /// </summary>
    internal sealed partial class RenderContext : IServiceProvider, IDisposable
    {
        /// <summary>
        /// Applied to the target in the constructor and chosen by the AntiAlias setter whenever it
        /// is set to true.
        /// </summary>
        private const SfSmoothingMode DefaultSmoothingMode = SfSmoothingMode.AntiAlias;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RenderContext));

        /// <summary>
        /// Stays null until the first background disposal, when DisposeInBackground fills it under
        /// disposerThreadLock; the threads are shared by every RenderContext in the process.
        /// </summary>
        private static List<Thread> disposerThreads = null;

        /// <summary>
        /// Guards the one-time creation of the disposer threads so that concurrent first calls
        /// start only one set of threads.
        /// </summary>
        private static readonly object disposerThreadLock = new();

        /// <summary>
        /// Queue shared between Dispose on render threads, which add Direct2D renderers, and the
        /// disposer threads, which block on Take until an item arrives.
        /// </summary>
        private static readonly BlockingCollection<IDisposable> disposables = new();

        /// <summary>
        /// Read once when the type initialises; when it is zero or less, Dispose disposes the
        /// Direct2D renderer on the calling thread and no disposer threads are started.
        /// </summary>
        private static readonly int disposeInBackgroundThreadCount = Elteno.Dxp.Application.Properties.Settings.Default.DisposeInBackgroundThreadCount;

        /// <summary>
        /// Number of objects queued for background disposal, used with disposeInBackgroundDone for
        /// a debug log line every 1000 items.
        /// </summary>
        private static long disposeInBackgroundCalls = 0;

        /// <summary>
        /// Number of objects the disposer threads have finished disposing; compared with
        /// disposeInBackgroundCalls in the debug log.
        /// </summary>
        private static long disposeInBackgroundDone = 0;

        /// <summary>
        /// Copied from the manager when there is one and forced to true for Export;
        /// UseDefaultAntiAlias applies this value.
        /// </summary>
        private readonly bool defaultAntiAlias;

        /// <summary>
        /// Holds the state of clipping across multiple renders
        /// If something is to be drawn in a part where the front is, then the old front will be committed and backing store be used for drawing
        /// </summary>
        private readonly List<DrawArea> drawAreas;

        /// <summary>
        /// Can be null, as with the export constructor; then no Direct3D renderer is created,
        /// RenderContext3D falls back to its own instance and the RenderingDisabled checks are
        /// skipped.
        /// </summary>
        private readonly RenderManager manager;

        /// <summary>
        /// Clip of the target captured at construction; Dispose puts it back on the target because
        /// Commit and SetClip change the target's clip.
        /// </summary>
        private readonly SfRegion originalClipRegion;

        /// <summary>
        /// Display enables the manager-created Direct3D renderer and 3D context; Export also forces
        /// anti-aliasing on by default.
        /// </summary>
        private readonly RenderPurpose renderPurpose;

        /// <summary>
        /// Area in target coordinates that Commit clips to and composites into; the front buffer is
        /// sized from it.
        /// </summary>
        private RectangleF bounds;

        /// <summary>
        /// Clip last applied through SetClip, starting as bounds; it is the key used to look up
        /// DrawArea records before accelerated rendering.
        /// </summary>
        private RectangleF currentClip;

        /// <summary>
        /// Where every Draw and Fill call goes: the target, or the front buffer after
        /// BeginRenderD3D, BeginRenderDirect2D or SetClip switch to it; Commit switches back to the
        /// target.
        /// </summary>
        private SfGraphics currentGraphics;

        /// <summary>
        /// Ownership flag for targetGraphics; Dispose clears it before disposing the target so the
        /// graphics is disposed once.
        /// </summary>
        private bool disposeGraphics;

        // In case direct2d renderer is used this tells how many draw calls there
        // has been in it, otherwise it is zero.
        private int drawCount;

        /// <summary>
        /// Current font, changed only through the Font setter or the UseFont scope, which recompute
        /// height and padding.
        /// </summary>
        private SfFont font;

        /// <summary>
        /// Height of "A" measured with the current font, including the extra 1 that MeasureString
        /// adds; it selects the horizontal text padding.
        /// </summary>
        private float fontHeight;
        /// <summary>
        /// Set by the Font setter when the font name contains "Roboto", read through
        /// IsFontMisaligned.
        /// </summary>
        private bool isFontMisAligned;

        /// <summary>
        /// Draw to a forward geometryBuffer buffer, to be blended on top of the background
        /// </summary>
        private SfGraphics frontGraphics;

        /// <summary>
        /// 32-bit premultiplied bitmap of Bounds times ScaleFactor, created on the first
        /// accelerated render; Commit draws it over the target and disposes it.
        /// </summary>
        private SfBitmap frontImage;

        /// <summary>
        /// Created lazily by the RenderContext3D property; Commit draws its image and Dispose
        /// disposes it.
        /// </summary>
        private RenderContext3D renderContext3D;

        /// <summary>
        /// Created on the first BeginRenderDirect2D call; Commit hands it the target to draw into,
        /// and Dispose releases it inline or on a disposer thread.
        /// </summary>
        private RendererDirect2D rendererDirect2D;

        /// <summary>
        /// Obtained from the manager only for unscaled Display contexts; Commit draws its image at
        /// the origin and Dispose returns it through RenderManager.DisposeRenderer.
        /// </summary>
        private Renderer rendererDirectX;

        /// <summary>
        /// Shared brush recoloured by every ColorInfo fill and text overload just before use, so
        /// its colour is whatever the last such call set.
        /// </summary>
        private SfSolidBrush solidBrush;

        /// <summary>
        /// Shared pen recoloured by every ColorInfo outline overload just before use; RenderShape
        /// also sets it.
        /// </summary>
        private SfPen solidPen;

        /// <summary>
        /// Active string format for text calls, swapped in and out by StringFormatContext.
        /// </summary>
        private SfStringFormat stringFormat;

        /// <summary>
        /// The caller's graphics, the final destination that Commit composites into; null after
        /// Dispose.
        /// </summary>
        private SfGraphics targetGraphics;

        /// <summary>
        /// Makes the Direct2D renderer clear only on its first use by this context.
        /// </summary>
        private bool hasRenderedWithDirect2D;

        /// <summary>
        /// Makes Renderer.Clear run only on the first Direct3D use by this context.
        /// </summary>
        private bool hasRenderedWithDirect3D;

        /// <summary>
        /// Makes Dispose run once; later calls return straight away.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Supersampling factor for the front buffer and for scaled text; the constructor rejects
        /// values of zero or less.
        /// </summary>
        private readonly float scaleFactor = 1f;

        /// <summary>
        /// Starts true under libgdiplus; when true, measured text widths gain horizontal padding
        /// and drawn text is inset by it.
        /// </summary>
        private bool addTextPadding;

        /// <summary>
        /// Padding for the current font, recomputed by the Font setter and scaled by
        /// GetHorizontalPadding for other fonts.
        /// </summary>
        private HorizontalPadding horizontalPadding = HorizontalPadding.None;

        /// <summary>
        /// When true, BeginRenderD3D and BeginRenderDirect2D both return false, so every renderer
        /// falls back to GDI+ or the null renderer.
        /// </summary>
        private readonly bool disableRasterRendering = true;

        /// <summary>
        /// Starts true only when running libgdiplus with a scale factor not almost 1; text then
        /// goes through InvokeScaled.
        /// </summary>
        private bool useFontScaling;

        /// <summary>
        /// Font at Size times ScaleFactor, created on demand by InvokeScaled and cleared whenever
        /// Font changes.
        /// </summary>
        private SfFont scaledFont;

        /// <summary>
        /// Lock from GraphicsFactory.UseImplementation, held for the life of the context and
        /// released as the last step of Dispose.
        /// </summary>
        private IDisposable implLock;

        /// <summary>
        /// Smallest width or height worth drawing, 0.1 divided by the scale; at scale 2 it is 0.05,
        /// so images and text boxes no larger than that are skipped.
        /// </summary>
        public float MinElementSize { get; private set; }

        /// <summary>
        /// Constructor for contexts without a manager: raster rendering is disabled, so all drawing
        /// goes straight to the graphics, and the font is set afterwards.
        /// </summary>
        public RenderContext(SfGraphics graphics, bool disposeGraphics, RectangleF bounds, SfFont font, RenderPurpose renderPurpose = RenderPurpose.Export)
            : this(null, graphics, disposeGraphics, bounds, renderPurpose, true)
        {
            // The Font setter measures "A" on currentGraphics, so it needs the chained constructor
            // to have set up the graphics and string format first.
            this.Font = font;
        }

        /// <summary>
        /// Convenience constructor with a scale factor of 1.
        /// </summary>
        public RenderContext(RenderManager manager, SfGraphics graphics, bool disposeGraphics, RectangleF bounds, RenderPurpose renderPurpose, bool disableRasterRendering = true)
            : this(manager, graphics, disposeGraphics, bounds, renderPurpose, disableRasterRendering, 1f)
        {
        }

        /// <summary>
        /// Main constructor; stores the target, sets up the shared pen, brush and format, and
        /// derives the text settings from the platform and scale.
        /// </summary>
        public RenderContext(RenderManager manager, SfGraphics graphics, bool disposeGraphics, RectangleF bounds, RenderPurpose renderPurpose, bool disableRasterRendering, float scale)
        {
            // Both argument checks run before the implementation lock is taken, so invalid
            // arguments throw without acquiring it.
            Robustness.ValidateArgumentNotNull("graphics", graphics);
            if (scale <= 0)
                throw new ArgumentOutOfRangeException($"Scale factor must be greater than 0, but was {scale}.");

            this.implLock = GraphicsFactory.UseImplementation(graphics);

            this.manager = manager;
            // The manager's text rendering hint is applied first, and ConfigureTextRenderingHint
            // then replaces it only when it is SystemDefault.
            if (this.manager != null)
            {
                this.defaultAntiAlias = this.manager.DefaultAntiAlias;
                graphics.TextRenderingHint = this.manager.TextRenderingHint;
            }

            // Nop if the text rendering hint is already set.
            ConfigureTextRenderingHint(graphics);

            // Export contexts anti-alias by default whatever the manager says.
            if (renderPurpose == RenderPurpose.Export)
                this.defaultAntiAlias = true;

            this.targetGraphics = graphics;
            this.disposeGraphics = disposeGraphics;
            this.bounds = bounds;
            this.renderPurpose = renderPurpose;
            // Captured before any SetClip so Dispose can hand the caller back the clip it passed
            // in.
            this.originalClipRegion = graphics.Clip;
            this.disableRasterRendering = disableRasterRendering;
            this.scaleFactor = scale;
            // Example: scale 4 gives MinElementSize 0.025.
            this.MinElementSize = 0.1f / this.scaleFactor;

            this.currentGraphics = graphics;
            this.currentClip = bounds;
            this.drawAreas = new List<DrawArea>();
            this.solidPen = new SfPen(Color.Black);
            this.solidBrush = new SfSolidBrush(Color.Black);
            this.stringFormat = new SfStringFormat();
            // Long strings are trimmed at word boundaries unless a format scope replaces this
            // format.
            this.StringFormat.Trimming = SfStringTrimming.Word;
            // The target starts anti-aliased even when defaultAntiAlias is false;
            // UseDefaultAntiAlias applies the default.
            this.currentGraphics.SmoothingMode = DefaultSmoothingMode;

            var isLibGdiPlus = GraphicsFactory.IsRunningLibGdiPlus;
            // Example: scale 2 under libgdiplus gives font scaling true, while scale 2 on another
            // backend or scale 1 under libgdiplus gives false.
            this.useFontScaling = !FloatingPoint.AlmostEqual(this.ScaleFactor, 1) & isLibGdiPlus;
            this.addTextPadding = isLibGdiPlus;
        }

        /// <summary>
        /// The getter reads the graphics in use, while the setter changes both the target and any
        /// front buffer, so reading right after setting gives back the new value.
        /// </summary>
        public bool AntiAlias
        {
            get => (this.currentGraphics.SmoothingMode != SfSmoothingMode.None);
            set
            {
                var mode = value ? DefaultSmoothingMode : SfSmoothingMode.None;
                this.targetGraphics.SmoothingMode = mode;
                if (this.frontGraphics != null)
                    this.frontGraphics.SmoothingMode = mode;
            }
        }

        public RectangleF Bounds => this.bounds;

        public RectangleF CurrentClip => this.currentClip;

        public bool DefaultAntiAlias => this.defaultAntiAlias;

        /// <summary>
        /// Uses a tolerance comparison, so scale factors almost equal to 1 count as unscaled.
        /// </summary>
        public bool IsScaled => !FloatingPoint.AlmostEqual(this.ScaleFactor, 1);

        public bool UseFontScaling
        {
            get => this.useFontScaling;
            set => this.useFontScaling = value;
        }

        public bool AddTextPadding
        {
            get => this.addTextPadding;
            set => this.addTextPadding = value;
        }

        internal SfFont ScaledFont => this.scaledFont;

        public float ScaleFactor => this.scaleFactor;

        /// <summary>
        /// Setting a font recomputes the measured height, the misalignment flag and the padding,
        /// and drops the cached scaled font.
        /// </summary>
        public SfFont Font
        {
            get => this.font;

            private set
            {
                // Setting the same font again is a no-op, which keeps the cached scaled font and
                // padding.
                if (Equals(this.font, value))
                    return;

                this.font = value;
                this.scaledFont = null;

                if (this.font != null)
                {
                    // Only Height is kept, so the padding MeasureString adds to the width does not
                    // matter here; the value includes the extra 1 from MeasureString.
                    this.fontHeight = this.MeasureString("A").Height;
                    this.isFontMisAligned = this.font.Name.ContainsOrdinal("Roboto");
                }
                else
                {
                    this.fontHeight = 0;
                    this.isFontMisAligned = false;
                }

                // Example: a fontHeight of 15.2 rounds to 15, and the first table row with
                // MaxHeight of at least 15 is (16, 1, 3), so the left padding is 1 and the right
                // padding is 3.
                this.horizontalPadding = this.AddTextPadding
                                           ? HorizontalPadding.FromFontHeight(this.fontHeight)
                                           : HorizontalPadding.None;
                this.scaledFont = null;
            }
        }

        public float FontHeight => this.fontHeight;

        public bool HardwareAvailable => this.manager.AccelerationEnabled;

        public bool IsDisplayLikeRenderPurpose => this.RenderPurpose == RenderPurpose.Display;

        /// <summary>
        /// True after an accelerated Begin or a SetClip into a recorded area has moved drawing to
        /// the front buffer; false when drawing goes to the target.
        /// </summary>
        public bool IsDrawingToFrontLayer => this.currentGraphics == this.frontGraphics;

        /// <summary>
        /// Lazily creates the 3D context: for Display contexts with a manager it asks the manager
        /// first, and otherwise or on failure it builds one over bounds.
        /// </summary>
        public RenderContext3D RenderContext3D
        {
            get
            {
                if (this.renderContext3D == null)
                {
                    if (this.manager != null && this.renderPurpose == RenderPurpose.Display)
                        this.renderContext3D = RenderContextDirect3D.CreateFromManager(this.manager, this.bounds);
                    if (this.renderContext3D == null)
                        this.renderContext3D = new RenderContextDirect3D(this.bounds);
                }

                return this.renderContext3D;
            }
        }

        public RenderPurpose RenderPurpose => this.renderPurpose;

        public SfStringFormat StringFormat
        {
            get => this.stringFormat;
            private set => this.stringFormat = value;
        }

        /// <summary>
        /// Can be the front buffer rather than the caller's graphics, so settings changed through
        /// it may not reach the target.
        /// </summary>
        internal SfGraphics Graphics => this.currentGraphics;

        private bool IsFontMisaligned => this.isFontMisAligned;

        /// <summary>
        /// Both sides must be strictly larger than MinElementSize; at scale 1, a 0.1 by 5 size
        /// fails.
        /// </summary>
        public bool CheckMinSize(SizeF size)
        {
            return size.Width > this.MinElementSize && size.Height > this.MinElementSize;
        }

        /// <summary>
        /// Changes only graphics left at SystemDefault, so a hint chosen earlier is kept.
        /// </summary>
        public static void ConfigureTextRenderingHint(SfGraphics graphics)
        {
            if (graphics.TextRenderingHint == SfTextRenderingHint.SystemDefault)
                graphics.TextRenderingHint = SfTextRenderingHint.ClearTypeGridFit;
        }

        /// <summary>
        /// Runs the specified action on a render context created from a 1x1 bitmap. Use within
        /// using blocks to dispose directx resources as soon as possible.
        /// </summary>
        public static void Consume([InstantHandle] Action<RenderContext> action)
        {
            // Adapts the action to the generic overload with a dummy result.
            Consume(
                (RenderContext ctx) =>
                    {
                        action(ctx);
                        return true;
                    });
        }

        /// <summary>
        /// The context is disposed, and so committed, before the graphics and bitmap, and the
        /// result is returned after all three are disposed, so it must not depend on them.
        /// </summary>
        public static T Consume<T>([InstantHandle] Func<RenderContext, T> func)
        {
            var rect = new RectangleF(0, 0, 1, 1);
            using (var bmp = new SfBitmap(1, 1))
            {
                using (var graphics = SfGraphics.FromImage(bmp))
                {
                    using (var context = new RenderContext(graphics, false, rect, FontGlobals.DefaultFont, RenderPurpose.Display))
                    {
                        return func(context);
                    }
                }
            }
        }

        /// <summary>
        /// Counts as a draw call, so a later SetClip marks the current area as drawn when this runs
        /// on the front buffer.
        /// </summary>
        public void Clear(ColorInfo color)
        {
            this.drawCount++;
            this.currentGraphics.Clear(color.ToColor());
        }

        /// <summary>
        /// Tries Direct3D, then a null renderer when the manager disables rendering, then Direct2D
        /// unless GDI+ is forced, and finally GDI+.
        /// </summary>
        public LineRenderer CreateLineRenderer(int polyLineCount, int polyLinePointCount, RangeF widthRange, bool forceGdiPlus = false)
        {
            // Example: counts of 0 and 1 become one polyline of two points.
            polyLineCount = Math.Max(1, polyLineCount);
            polyLinePointCount = Math.Max(2, polyLinePointCount);
            if (this.BeginRenderD3D())
            {
                var renderer = new LineRendererD3D(this);
                // If Init fails, the Direct3D renderer is disposed but BeginRenderD3D has already
                // moved currentGraphics to the front buffer, so the fallbacks below draw there.
                if (renderer.Init(polyLineCount, polyLinePointCount, widthRange))
                    return renderer;

                // otherwise we fall through and return something else
                renderer.Dispose();
            }
            // A manager that disables rendering gets a renderer that draws nothing; without a
            // manager this step is skipped.
            if (this.manager != null && this.manager.RenderingDisabled)
            {
                return new LineRendererNull(this, polyLineCount, polyLinePointCount, widthRange);
            }
            if (!forceGdiPlus && this.BeginRenderDirect2D())
            {
                return new LineRendererDirect2D(this, this.rendererDirect2D);
            }
            // Before drawing with GDI+, marks the current area as drawn in front if the front
            // buffer is in use, so later accelerated Begin calls over that area return false.
            this.UpdateDrawArea(this.IsDrawingToFrontLayer);
            return new LineRendererGdiPlus(this, polyLineCount, polyLinePointCount, widthRange);
        }

        public MarkerRenderer CreateMarkerRenderer(int markerCount, IList<Shape> shapes, RangeF sizeRange)
        {
            return this.CreateMarkerRenderer(markerCount, shapes, sizeRange, null, false);
        }

        /// <summary>
        /// Rotated markers skip Direct3D and go to the null, Direct2D or GDI+ marker renderers.
        /// </summary>
        public MarkerRenderer CreateMarkerRenderer(int markerCount, IList<Shape> shapes, RangeF sizeRange, ColorEffect outlineEffect, bool hasRotation = false)
        {
            // A failed Init disposes the renderer and falls through like CreateLineRenderer.
            if (!hasRotation && this.BeginRenderD3D())
            {
                var renderer = new MarkerRendererD3D(this, shapes);
                if (renderer.Init(this.rendererDirectX, markerCount, sizeRange, outlineEffect))
                    return renderer;

                renderer.Dispose();
            }
            if (this.manager != null && this.manager.RenderingDisabled)
            {
                return new MarkerRendererNull(this, markerCount, shapes, sizeRange);
            }
            if (this.BeginRenderDirect2D())
            {
                return new MarkerRendererDirect2D(this, this.rendererDirect2D, shapes);
            }

            this.UpdateDrawArea(this.IsDrawingToFrontLayer);
            return new MarkerRendererGdiPlus(this, this.currentGraphics, markerCount, shapes, sizeRange);
        }

        /// <summary>
        /// Creates a primitive renderer to render concave polygons. Note that addCall needs to be called with
        /// no more than unitSize number of vertices.
        /// Commit must be called after all vertices are added to process and render them.
        /// </summary>
        public PrimitiveRenderer CreatePrimitiveRenderer(int vertexCount, Renderer.PrimitiveType primitiveType, int maxNumberOfVerticesPerAddCall)
        {
            // Uses only Direct3D or GDI+, with the null renderer when rendering is disabled; there
            // is no Direct2D option for primitives.
            if (this.BeginRenderD3D())
            {
                var renderer = new PrimitiveRendererD3D(this);
                if (renderer.Init(vertexCount, primitiveType, maxNumberOfVerticesPerAddCall))
                    return renderer;
            }
            if (this.manager != null && this.manager.RenderingDisabled)
            {
                return new PrimitiveRendererNull(this);
            }
            this.UpdateDrawArea(this.IsDrawingToFrontLayer);
            return new PrimitiveRendererGdiPlus(this, primitiveType);
        }

        /// <summary>
        /// Fixed tile-size markers use Direct3D when it initialises; the fallbacks get an empty
        /// size range.
        /// </summary>
        public MarkerRenderer CreateTileMarkerRenderer(int markerCount, IList<Shape> shapes, Size tileSize)
        {
            if (this.BeginRenderD3D())
            {
                var renderer = new MarkerRendererD3D(this, shapes);
                if (renderer.Init(this.rendererDirectX, markerCount, tileSize))
                    return renderer;
            }
            if (this.manager != null && this.manager.RenderingDisabled)
            {
                return new MarkerRendererNull(this, markerCount, shapes, RangeF.EmptyRange);
            }
            this.UpdateDrawArea(this.IsDrawingToFrontLayer);
            return new MarkerRendererGdiPlus(this, this.currentGraphics, markerCount, shapes, RangeF.EmptyRange);
        }

        /// <remarks>
        /// Managed Direct2D resources on concrete classes do not support finalizers and
        /// we try to provide a fallback solution where
        /// these are disposed on a background thread further down
        /// the stack from where the normal Dispose() is invoked.
        /// </remarks>
        private static void DisposeInBackground(IDisposable obj)
        {
            // Double-checked locking: the unlocked null test keeps later calls fast, and the test
            // inside the lock stops two first callers from both starting threads.
            if (disposerThreads == null)
            {
                lock (disposerThreadLock)
                {
                    if (disposerThreads == null)
                    {
                        Log.Info("DisposeDirect2dObjectsOnBackgroundThread enabled.");

                        disposerThreads = new();
                        // Starts disposeInBackgroundThreadCount threads, each looping for the life
                        // of the process.
                        for (var i = 0; i < disposeInBackgroundThreadCount; i++)
                        {
                            var thread = new Thread(() =>
                            {
                                while (true)
                                {
                                    // Blocks until Dispose queues an object; the threads share one
                                    // queue, so each object is disposed by one thread.
                                    var disposable = disposables.Take();
                                    disposable.Dispose();
                                    Interlocked.Increment(ref disposeInBackgroundDone);

                                    // Logs progress every 1000 completed disposals.
                                    if (disposeInBackgroundDone % 1000 == 0)
                                        Log.Debug($"DisposeDirect2dThread: {disposeInBackgroundDone} / {disposeInBackgroundCalls}");
                                }

                            });
                            BackgroundThread.SetupBackgroundThread("DisposeDirect2dThread", thread);

                            disposerThreads.Add(thread);
                        }
                    }
                }
            }

            // Queued after the threads exist, so the object is picked up as soon as a thread is
            // free.
            disposables.Add(obj);
            Interlocked.Increment(ref disposeInBackgroundCalls);

            if (disposeInBackgroundCalls % 1000 == 0)
                Log.Debug($"DisposeDirect2dObjectsOnBackgroundThread: {disposeInBackgroundDone} / {disposeInBackgroundCalls}");
        }

        /// <summary>
        /// Commits before releasing anything so that renderer images and the front buffer reach the
        /// target while they still exist, then restores the target clip and releases owned
        /// resources.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }
            this.isDisposed = true;
            // Commit needs the renderers, the front buffer and the shared pen, brush and format,
            // so it must come first.
            this.Commit();

            // dispose D3D renderers
            if (this.manager != null && this.rendererDirectX != null)
            {
                // A Direct3D renderer is only created through the manager, so it is returned
                // through RenderManager when there is one.
                RenderManager.DisposeRenderer(this.rendererDirectX);
                this.rendererDirectX = null;
            }

            // dispose D2D renderers after use
            if (this.rendererDirect2D != null)
            {
                // With disposer threads configured, the Direct2D renderer is queued and disposed
                // later on one of them; otherwise it is disposed here.
                if (disposeInBackgroundThreadCount > 0)
                    DisposeInBackground(this.rendererDirect2D);
                else
                    this.rendererDirect2D.Dispose();

                this.rendererDirect2D = null;
            }

            if (this.renderContext3D != null)
            {
                this.renderContext3D.Dispose();
                this.renderContext3D = null;
            }

            // restore environment to allow re-use of Graphics and restore Graphics.Clip, which may have been changed by renderers committing state
            this.targetGraphics.Clip = this.originalClipRegion;
            this.originalClipRegion.Dispose();

            // The shared pen, brush and format are disposed and nulled, so drawing through this
            // context after Dispose is not supported.
            this.solidPen.Dispose();
            this.solidPen = null;
            this.solidBrush.Dispose();
            this.solidBrush = null;
            this.stringFormat.Dispose();
            this.stringFormat = null;
            this.scaledFont = null;

            // The target is disposed only when the constructor was told this context owns it.
            if (this.disposeGraphics)
            {
                this.disposeGraphics = false;
                this.targetGraphics.Dispose();
            }
            this.targetGraphics = null;
            // The implementation lock is released last, after all graphics work of this context is
            // done.
            implLock?.Dispose();
            implLock = null;
        }

        /// <devdoc>
        ///     Draws an arc representing a portion of an ellipse specified by a
        ///     <see cref="Rectangle" />.
        /// </devdoc>
        public void DrawArc(ColorInfo color, RectangleF rectangle, float startAngle, float sweepAngle)
        {
            // Colours the shared pen and delegates to the pen overload.
            this.solidPen.Color = color.ToColor();
            this.DrawArc(this.solidPen, rectangle, startAngle, sweepAngle);
        }

        public void DrawArc(SfPen pen, RectangleF rectangle, float startAngle, float sweepAngle)
        {
            this.drawCount++;
            try
            {
                // Overflow and out-of-memory errors from GDI+ skip the arc silently; drawCount has
                // already been incremented.
                this.currentGraphics.DrawArc(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, startAngle, sweepAngle);
            }
            catch (OverflowException)
            {
                return;
            }
            catch (OutOfMemoryException)
            {
                // The runtime throws OutOfMemoryException when it's unable to create a new pen or brush.
                return;
            }
        }

        /// <devdoc>
        ///     Draws an ellipse specified by a rectangle.
        /// </devdoc>
        public void DrawEllipse(SfPen pen, RectangleF rect)
        {
            this.drawCount++;
            this.currentGraphics.DrawEllipse(pen, rect);
        }

        /// <summary>
        /// Unlike the ColorInfo arc, line and rectangle overloads, this counts the draw itself and
        /// calls the graphics directly.
        /// </summary>
        public void DrawEllipse(ColorInfo color, RectangleF rect)
        {
            this.drawCount++;
            this.solidPen.Color = color.ToColor();
            this.currentGraphics.DrawEllipse(this.solidPen, rect);
        }

        /// <summary>
        /// Draws a portion of an image at a location.
        /// </summary>
        public void DrawImage(SfImage image, RectangleF destRectangle, RectangleF srcRectangle)
        {
            // The call is counted even when the size check below skips it.
            this.drawCount++;
            // Rectangles no larger than MinElementSize are skipped before GDI+ sees them.
            if (!this.CheckMinSize(destRectangle.Size))
                return;

            try
            {
                this.currentGraphics.DrawImage(image, destRectangle, srcRectangle);
            }
            catch (OverflowException)
            {
                return;
            }
            catch (OutOfMemoryException)
            {
                // The runtime throws OutOfMemoryException when it's unable to create a new pen or brush.
                return;
            }
        }

        /// <summary>
        /// Draws a portion of an image at a location.
        /// </summary>
        public void DrawImage(SfImage image, RectangleF destRectangle, RectangleF srcRectangle, SfImageAttributes imgAttributes)
        {
            this.drawCount++;
            if (!this.CheckMinSize(destRectangle.Size))
                return;

            try
            {
                this.currentGraphics.DrawImage(image, destRectangle, srcRectangle, imgAttributes);
            }
            catch (OverflowException)
            {
                return;
            }
            catch (OutOfMemoryException)
            {
                // The runtime throws OutOfMemoryException when it's unable to create a new pen or brush.
                return;
            }
        }

        /// <summary>
        /// Like DrawImage, but resamples with the given interpolation mode, bicubic by default.
        /// </summary>
        public void DrawHighQualityImage(SfImage image, RectangleF destRectangle, RectangleF srcRectangle,
                                         SfImageAttributes imgAttributes, SfInterpolationMode interpolationMode = SfInterpolationMode.HighQualityBicubic)
        {
            this.drawCount++;
            if (!this.CheckMinSize(destRectangle.Size))
                return;

            try
            {
                this.currentGraphics.DrawHighQualityResizedImage(image, destRectangle, srcRectangle, imgAttributes, interpolationMode);
            }
            catch (OverflowException)
            {
                return;
            }
            catch (OutOfMemoryException)
            {
                // The runtime throws OutOfMemoryException when it's unable to create a new pen or brush.
                return;
            }
        }

        /// <devdoc>
        ///     Draws the specified <see cref="Line" />.
        /// </devdoc>
        public void DrawLine(ColorInfo color, float x1, float y1, float x2, float y2)
        {
            // Colours the shared pen and delegates to the pen overload.
            this.solidPen.Color = color.ToColor();
            this.DrawLine(this.solidPen, x1, y1, x2, y2);
        }

        public void DrawLine(SfPen pen, float x1, float y1, float x2, float y2)
        {
            this.drawCount++;
            try
            {
                this.currentGraphics.DrawLine(pen, x1, y1, x2, y2);
            }
            catch (OverflowException)
            {
                return;
            }
            catch (OutOfMemoryException)
            {
                // The runtime throws OutOfMemoryException when it's unable to create a new pen or brush.
                return;
            }
        }

        /// <summary>
        /// Draws a series of connected lines.
        /// </summary>
        public void DrawLines(SfPen pen, PointF[] points)
        {
            // Draws in blocks of at most 999 points that share their end points, so the pieces
            // join into one line and cancellation can be checked between blocks.
            this.drawCount++;

            // The full-size buffer is reused for every complete block; DrawLines draws the whole
            // array, so a shorter final block gets its own array.
            var pointsInBlock = new PointF[999];
            var lastPoint = 0;

            var progress = Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress;
            for (; ; )
            {
                // Example with 2000 points: blocks cover 0–998, 998–1996 and 1996–1999, then
                // lastPoint reaches 2994 and nextPoint 1999 is below it, so the loop ends.
                var nextPoint = Math.Min(lastPoint + 999, points.Length) - 1;
                if (nextPoint < lastPoint)
                    break; // for-loop

                var numberOfPoints = nextPoint - lastPoint + 1;
                if (numberOfPoints < 999)
                    pointsInBlock = new PointF[numberOfPoints];

                Array.Copy(points, lastPoint, pointsInBlock, 0, numberOfPoints);
                this.currentGraphics.DrawLines(pen, pointsInBlock);
                // Advancing by 998 instead of 999 makes each block start at the previous block's
                // last point.
                lastPoint += 998; // Overlap the polylines with the last point in the blocks.

                // Stops when the last block ended exactly on the final point; for 999 points one
                // block is drawn.
                if (lastPoint == points.Length - 1)
                    break; // for-loop

                // Gives the current progress a chance to cancel between blocks.
                progress.CheckCancel();
            }
        }

        /// <summary>
        /// Draws the specified SfGraphicsPath.
        /// </summary>
        public void DrawPath(SfPen pen, SfGraphicsPath path)
        {
            this.drawCount++;
            this.currentGraphics.DrawPath(pen, path);
        }

        /// <summary>
        /// Draws the specified SfGraphicsPath.
        /// The SfGraphicsPath is translated by the offset before it is drawn.
        /// </summary>
        public void DrawPath(SfPen pen, SfGraphicsPath path, PointF offsetPoint)
        {
            // The translation is applied to the caller's path itself, so it stays shifted after
            // the call.
            using (var transform = new SfMatrix())
            {
                transform.Translate(offsetPoint.X, offsetPoint.Y);
                path.Transform(transform);
            }

            this.DrawPath(pen, path);
        }

        /// <devdoc>
        ///     Draws a pie.
        /// </devdoc>
        public void DrawPie(ColorInfo color, RectangleF rectangle, float startAngle, float sweepAngle)
        {
            this.solidPen.Color = color.ToColor();
            this.DrawPie(this.solidPen, rectangle, startAngle, sweepAngle);
        }

        public void DrawPie(SfPen pen, RectangleF rectangle, float startAngle, float sweepAngle)
        {
            this.drawCount++;
            this.currentGraphics.DrawPie(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, startAngle, sweepAngle);
        }

        /// <devdoc>
        ///     Draws a polygon composed of PointFs, a point in the coordinate space,
        ///     and a Path, the outline of a graphical object.
        /// </devdoc>
        public void DrawPolygon(ColorInfo color, PointF[] points)
        {
            this.solidPen.Color = color.ToColor();
            this.DrawPolygon(this.solidPen, points);
        }

        public void DrawPolygon(SfPen pen, PointF[] points)
        {
            this.drawCount++;
            this.currentGraphics.DrawPolygon(pen, points);
        }

        /// <devdoc>
        ///     Draws a rectangle specified by a Rectangle.
        /// </devdoc>
        public void DrawRectangle(ColorInfo color, RectangleF rectangle)
        {
            this.solidPen.Color = color.ToColor();
            this.DrawRectangle(this.solidPen, rectangle);
        }

        /// <summary>
        /// Degenerate rectangles are drawn as a 1 by 1 fill or a line so that they still leave a
        /// mark.
        /// </summary>
        public void DrawRectangle(SfPen pen, RectangleF rectangle)
        {
            this.drawCount++;
            try
            {
                // Zero width and height fills one pixel with a temporary brush of the pen colour;
                // zero width alone draws a vertical line, and zero height alone a horizontal one.
                if (rectangle.Width == 0)
                {
                    if (rectangle.Height == 0)
                    {
                        using (SfBrush brush = new SfSolidBrush(pen.Color))
                        {
                            currentGraphics.FillRectangle(brush, rectangle.X, rectangle.Y, 1, 1);
                        }
                    }
                    else
                    {
                        currentGraphics.DrawLine(pen, rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom);
                    }
                }
                else if (rectangle.Height == 0)
                {
                    currentGraphics.DrawLine(pen, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Top);
                }
                else
                {
                    currentGraphics.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
                }
            }
            catch (OverflowException)
            {
                return;
            }
            catch (OutOfMemoryException)
            {
                // The runtime throws OutOfMemoryException when it's unable to create a new pen or brush.
                return;
            }
        }

        /// <devdoc>
        ///     Draws a round corner rectangle specified by a Rectangle.
        /// </devdoc>
        public void DrawRoundRectangle(ColorInfo color, RectangleF rectangle, int cornerRadius)
        {
            this.solidPen.Color = color.ToColor();
            this.DrawRoundRectangle(this.solidPen, rectangle, cornerRadius);
        }

        /// <summary>
        /// Builds a temporary rounded path and outlines it.
        /// </summary>
        public void DrawRoundRectangle(SfPen pen, RectangleF rectangle, int cornerRadius)
        {
            this.drawCount++;
            using (var path = CreateRoundRectangle(new RectangleF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height), cornerRadius))
                this.currentGraphics.DrawPath(pen, path);
        }

        /// <devdoc>
        ///     Draws a string.
        /// </devdoc>
        public void DrawString(ColorInfo color, string text, RectangleF layoutRectangle, bool hasBackground)
        {
            this.DrawStringRelayer(hasBackground, (bool _) => this.DrawString(color, text, layoutRectangle));
        }

        /// <devdoc>
        ///     Draws a string.
        /// </devdoc>
        public void DrawString(ColorInfo color, string text, RectangleF layoutRectangle)
        {
            this.solidBrush.Color = color.ToColor();
            this.DrawString(text, this.solidBrush, layoutRectangle, this.stringFormat);
        }

        /// <summary>
        /// Skia draws each line of the string in its own slot; other backends get the whole string
        /// in one call.
        /// </summary>
        public void RenderMultilineStringAsLines(string str, RectangleF renderArea, ColorInfo color, int lineHeight, Action<ColorInfo, string, RectangleF> drawString)
        {
            if (GraphicsFactory.IsRunning(GraphicsBackend.Skia))
            {
                // "\r\n" is listed first so a Windows line break counts as one break, and empty
                // lines keep their slots.
                var lines = str.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                var i = 0;
                foreach (var line in lines)
                {
                    var lineSlot = renderArea;
                    // Example: "a\nb" with lineHeight 12 and area Y 10 gives slots at Y 10 and 22,
                    // each 12 high.
                    lineSlot.Y = renderArea.Y + (i++ * lineHeight);
                    lineSlot.Height = lineHeight;
                    drawString(color, line, lineSlot);
                }
            }
            else
            {
                drawString(color, str, renderArea);
            }
        }

        /// <summary>
        /// Draws the text eight times in the glow colour, shifted one pixel in each direction, then
        /// once in the text colour on top.
        /// </summary>
        internal void DrawStringWithSimpleGlow(ColorInfo textColor, ColorInfo glowColor, string text, Rectangle textBounds)
        {
            // The hint is switched to AntiAlias for the glow and restored in finally even if
            // drawing throws.
            var textHint = Graphics.TextRenderingHint;
            try
            {
                Graphics.TextRenderingHint = SfTextRenderingHint.AntiAlias;
                using (UseNewStringFormat(true))
                {
                    Elteno.Dxp.Framework.Drawing.EltenoStringFormat.SetEltenoEllipsedFlags(this.stringFormat);
                    // All eight glow copies use this colour, built from glowColor and 200.
                    var glowColorFaded = new ColorInfo(glowColor, 200);
                    // dig returns a shifted copy, so textBounds itself stays in place for the
                    // final draw.
                    this.DrawString(glowColorFaded, text, dig(textBounds, -1, -1));
                    this.DrawString(glowColorFaded, text, dig(textBounds, 1, -1));
                    this.DrawString(glowColorFaded, text, dig(textBounds, 0, -1));
                    this.DrawString(glowColorFaded, text, dig(textBounds, -1, 0));
                    this.DrawString(glowColorFaded, text, dig(textBounds, 1, 0));
                    this.DrawString(glowColorFaded, text, dig(textBounds, -1, 1));
                    this.DrawString(glowColorFaded, text, dig(textBounds, 1, 1));
                    this.DrawString(glowColorFaded, text, dig(textBounds, 0, 1));
                    this.DrawString(textColor, text, textBounds);
                }
            }
            finally
            {
                Graphics.TextRenderingHint = textHint;
            }
        }

        internal void DrawStringWithGlow(ColorInfo textColor, ColorInfo glowColor, string text, Rectangle textBounds)
        {
            // The blurred glow is used only for Display-like contexts on GDI+ without scaling;
            // libgdiplus, Skia, scaled and other contexts get the simple glow.
            if (!IsDisplayLikeRenderPurpose || GraphicsFactory.IsRunningLibGdiPlus || GraphicsFactory.IsRunning(GraphicsBackend.Skia) || this.IsScaled)
            {
                DrawStringWithSimpleGlow(textColor, glowColor, text, textBounds);
                return;
            }

            // A copy of the current format gets ellipsis flags and is shared with the glow and
            // text passes, then disposed.
            using (UseNewStringFormat(true))
            {
                Elteno.Dxp.Framework.Drawing.EltenoStringFormat.SetEltenoEllipsedFlags(this.stringFormat);
                RenderGlow(glowColor, text, textBounds);
                var localTextBounds = new RectangleF(0, 0, textBounds.Width, textBounds.Height);
                // The text is rendered into its own bitmap first so that its background can be
                // keyed out before it is drawn over the glow.
                using (var textBitmap = new SfBitmap(textBounds.Width, textBounds.Height))
                {
                    using (var subTextGraphics = SfGraphics.FromImage(textBitmap))
                    {
                        CopyGraphicsAttributes(Graphics, subTextGraphics);
                        using (var textCtx = new RenderContext(subTextGraphics, false, localTextBounds, this.Font, this.RenderPurpose))
                        {
                            using (textCtx.UseStringFormat(this.StringFormat))
                            {
                                // The text bitmap is cleared to the glow colour so that every
                                // untouched pixel has exactly that colour and can be made
                                // transparent below.
                                textCtx.Clear(glowColor);

                                textCtx.DrawString(textColor, text, localTextBounds);

                                // Only pixels that exactly match the glow colour turn transparent;
                                // anti-aliased edges keep their blend with the glow colour.
                                textBitmap.MakeTransparent(glowColor.ToColor());

                                // The keyed text is drawn over the glow already rendered by
                                // RenderGlow.
                                this.DrawImage(textBitmap, textBounds, localTextBounds);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the offscreen graphics the same text, smoothing, interpolation and compositing
        /// settings as the current graphics, so the offscreen result matches direct drawing.
        /// </summary>
        private static void CopyGraphicsAttributes(SfGraphics source, SfGraphics target)
        {
            target.TextRenderingHint = source.TextRenderingHint;
            target.SmoothingMode = source.SmoothingMode;
            target.InterpolationMode = source.InterpolationMode;
            target.CompositingQuality = source.CompositingQuality;
            target.CompositingMode = source.CompositingMode;
        }

        /// <summary>
        /// Renders the text in white offscreen, blurs it into a second bitmap, tints that with the
        /// glow colour through a colour matrix and draws it over textBounds.
        /// </summary>
        private void RenderGlow(ColorInfo glowColor, string text, Rectangle textBounds)
        {
            // inflate 1 pixel to the right to avoid clipping problems in the directx filter
            textBounds.Inflate(1, 0);
            // Inflate(1, 0) moved X one pixel left and widened the box by two; for example 10, 100
            // wide becomes 9, 102 wide, and both bitmaps use the widened size.
            using (var initialBitmap = new SfBitmap(textBounds.Width, textBounds.Height))
            {
                var localTextBounds = new RectangleF(0, 0, textBounds.Width, textBounds.Height);
                using (var subTextGraphics = SfGraphics.FromImage(initialBitmap))
                {
                    CopyGraphicsAttributes(Graphics, subTextGraphics);
                    using (var subTextCtx = new RenderContext(subTextGraphics, false, textBounds, this.Font, renderPurpose))
                    {
                        using (subTextCtx.UseStringFormat(this.StringFormat))
                        {
                            // White text means the tint matrix below turns each text pixel into
                            // the glow colour.
                            subTextCtx.DrawString(ColorInfo.White, text, localTextBounds);
                        }
                    }
                }
                using (var bmpglow = new SfBitmap(textBounds.Width, textBounds.Height))
                {
                    using (var glowGraphics = SfGraphics.FromImage(bmpglow))
                    {
                        using (var glowCtx = new RenderContext(glowGraphics, false, bmpglow.GetPixelBounds(), this.Font, renderPurpose))
                        {
                            // The blur draws the white text into the glow bitmap.
                            glowCtx.DrawBitmapBlurred(initialBitmap, new Rectangle(0, 0, textBounds.Width, textBounds.Height));
                        }
                    }

                    // apply shadow color to particle shadow bitmap
                    var shadowCm = new SfColorMatrix(new[]
                                                {
                                                    new[] {glowColor.R/255f, 0, 0, 0f, 0},
                                                    new[] {0f, glowColor.G/255f, 0, 0f, 0},
                                                    new[] {0f, 0, glowColor.B/255f, 0f, 0},
                                                    new[] {0f, 0, 0, 1f, 0},
                                                    new[] {0f, 0, 0, 0f, 1f}
                                                });
                    // The diagonal matrix multiplies red, green and blue by the glow colour's
                    // channels over 255 and leaves alpha; a white pixel with glow (255, 128, 0)
                    // becomes (255, 128, 0).
                    using (var shadowAttributes = new SfImageAttributes())
                    {
                        shadowAttributes.SetColorMatrix(shadowCm);
                        this.DrawImage(bmpglow, textBounds, localTextBounds, shadowAttributes);
                    }
                }
            }
        }

        private void DrawBitmapBlurred(SfBitmap bitmap, Rectangle dstBounds)
        {
            // The source is shrunk to a quarter, rounded up; a 102 by 20 bitmap becomes 26 by 5,
            // and stretching that back up is what smears the text.
            var downsizeDstBounds = new Rectangle(0, 0, (int)Math.Ceiling(bitmap.Width * 0.25d), (int)Math.Ceiling(bitmap.Height * 0.25d));
            var srcBounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            using (var tmpBitmap = new SfBitmap(downsizeDstBounds.Width, downsizeDstBounds.Height))
            {
                using (var downsizeGraphics = SfGraphics.FromImage(tmpBitmap))
                {
                    downsizeGraphics.InterpolationMode = SfInterpolationMode.HighQualityBicubic;
                    downsizeGraphics.DrawImage(bitmap, downsizeDstBounds, srcBounds);
                    var blurCm = new SfColorMatrix(new[]
                                                                    {
                                                                        new[] {1.0f, 50.0f, 50.0f, 0.0f, 0},
                                                                        new[] {50.0f, 1.0f, 50.0f, 0.0f, 0},
                                                                        new[] {50.0f, 50.0f, 1.0f, 0.0f, 0},
                                                                        new[] {0.0f, 0.0f, 0.0f, 1.0f, 0},
                                                                        new[] {0.0f, 0.0f, 0.0f, 0.0f, 1.0f}
                                                                    });
                    using (var blurAttributes = new SfImageAttributes())
                    {
                        blurAttributes.SetColorMatrix(blurCm);
                        // The shrunk copy is stretched back to dstBounds three times with the
                        // matrix, stacking the passes on this context's graphics.
                        for (var i = 0; i < 3; ++i)
                        {
                            DrawImage(tmpBitmap, dstBounds, downsizeDstBounds, blurAttributes);
                        }
                    }
                }
            }
        }

        /// <devdoc>
        ///     Draws a string.
        /// </devdoc>
        public void DrawString(string text, SfBrush brush, RectangleF layoutRectangle, SfStringFormat stringFormat)
        {
            // Counted even when the empty-rectangle check skips drawing.
            this.drawCount++;
            if (layoutRectangle.IsEmpty)
                return;

            // Under font scaling the text is drawn with the scaled font in scaled coordinates
            // through InvokeScaled; otherwise the current font is used as is.
            if (this.UseFontScaling)
            {
                this.InvokeScaled(layoutRectangle, 0, (SfFont scaledFont, RectangleF scaledRect) =>
                    {
                        this.DrawStringCore(text, scaledFont, brush, scaledRect, stringFormat);
                        return SizeF.Empty; // Nothing to return.
                    });
            }
            else
            {
                this.DrawStringCore(text, this.font, brush, layoutRectangle, stringFormat);
            }
        }

        /// <summary>
        /// Rotated variant used by DrawVerticalString; it rotates about the top-left corner of
        /// layoutRectangle.
        /// </summary>
        private void DrawString(ColorInfo color, string text, RectangleF layoutRectangle, float angle)
        {
            this.drawCount++;
            if (layoutRectangle.IsEmpty)
                return;

            this.solidBrush.Color = color.ToColor();
            
            if (this.UseFontScaling)
            {
                InvokeScaled(layoutRectangle, angle, (SfFont scaledFont, RectangleF scaledRect) =>
                    {
                        this.DrawStringCore(text, scaledFont, this.solidBrush, scaledRect, this.stringFormat, angle);
                        return SizeF.Empty; // Nothing to return.
                    });
            }
            else
            {
                // The rotation is multiplied onto the existing transform and the old transform is
                // put back after drawing.
                var oldTransform = this.currentGraphics.Transform;
                using (SfMatrix matrix = new())
                {
                    // Rotating about the rectangle's location keeps that corner fixed while the
                    // text turns around it.
                    matrix.RotateAt(angle, layoutRectangle.Location);
                    currentGraphics.MultiplyTransform(matrix);
                    this.DrawStringCore(text, this.font, this.solidBrush, layoutRectangle, this.stringFormat, angle);
                    currentGraphics.Transform = oldTransform;
                }
            }
        }

        private void DrawStringCore(string text, SfFont font, SfBrush brush, RectangleF layoutRectangle, SfStringFormat stringFormat, float angle = 0)
        {
            try
            {
                // For unrotated text the rectangle is moved right by the left padding and narrowed
                // by the total padding.
                RectangleF adjustedRect = CompensateDrawStringRectangle(font, layoutRectangle, angle, stringFormat);

                // Example at scale 1 with padding 1 and 3: a width of 3 becomes max(0, -1) = 0,
                // which is below 0.1, so nothing is drawn.
                if (adjustedRect.Width < this.MinElementSize || adjustedRect.Height < this.MinElementSize)
                    return;

                currentGraphics.DrawString(
                    text,
                    font,
                    brush,
                    adjustedRect,
                    stringFormat);

                // The debug toggle outlines the requested rectangle in green and the adjusted one
                // in red.
                if (FeatureToggles.DrawDrawStringRectangles)
                {
                    this.DrawRectangle(ColorInfo.Green, layoutRectangle); //original, green
                    this.DrawRectangle(ColorInfo.Red, adjustedRect); //adjusted, red
                }
            }
            catch (ExternalException)
            {
                // GDI+ failures inside text drawing skip the string.
                return;
            }
        }

        /// <summary>
        /// Routes through DrawStringRelayer so text without a background on the front buffer gets a
        /// grid-fitted anti-aliased hint.
        /// </summary>
        public void DrawVerticalString(ColorInfo color, string text, RectangleF layoutRectangle, bool up, bool hasBackground)
        {
            this.DrawStringRelayer(hasBackground, (bool _) => this.DrawVerticalString(color, text, layoutRectangle, up));
        }

        /// <summary>
        /// Swaps width and height and rotates the text by 90 degrees about a corner of the
        /// rectangle.
        /// </summary>
        public void DrawVerticalString(ColorInfo color, string text, RectangleF layoutRectangle, bool up)
        {
            if (up)
            {
                // Example: layout (10, 20, 30, 100) reading upward becomes (10, 120, 100, 30),
                // rotated by -90 about (10, 120), so the text runs up from the bottom-left corner.
                var rect = new RectangleF(layoutRectangle.Left, layoutRectangle.Bottom, layoutRectangle.Height, layoutRectangle.Width);
                this.DrawString(color, text, rect, -90);
            }
            else
            {
                // Reading downward, the same layout becomes (40, 20, 100, 30), rotated by 90 about
                // the top-right corner (40, 20).
                var rect = new RectangleF(layoutRectangle.Right, layoutRectangle.Top, layoutRectangle.Height, layoutRectangle.Width);
                this.DrawString(color, text, rect, 90);
            }
        }

        /// <devdoc>
        ///     Fills the interior of an ellipse defined by a rectangle.
        /// </devdoc>
        public void FillEllipse(SfBrush brush, RectangleF rect)
        {
            this.drawCount++;
            this.currentGraphics.FillEllipse(brush, rect);
        }

        /// <summary>
        /// Counts the draw itself and fills with the shared brush instead of delegating.
        /// </summary>
        public void FillEllipse(ColorInfo color, RectangleF rect)
        {
            this.drawCount++;
            this.solidBrush.Color = color.ToColor();
            this.currentGraphics.FillEllipse(this.solidBrush, rect);
        }

        /// <summary>
        /// Fills the interior of a path.
        /// </summary>
        public void FillPath(ColorInfo color, SfGraphicsPath path)
        {
            this.solidBrush.Color = color.ToColor();
            this.FillPath(this.solidBrush, path);
        }

        /// <summary>
        /// Fills the interior of a path.
        /// </summary>
        public void FillPath(SfBrush brush, SfGraphicsPath path)
        {
            this.drawCount++;
            this.currentGraphics.FillPath(brush, path);
        }

        /// <devdoc>
        ///     Fills the interior of a pie section by section as defined by a start angle and a sweep angle.
        /// </devdoc>
        public void FillPie(ColorInfo color, RectangleF rectangle, float startAngle, float sweepAngle)
        {
            this.solidBrush.Color = color.ToColor();
            this.FillPie(this.solidBrush, rectangle, startAngle, sweepAngle);
        }

        public void FillPie(SfBrush brush, RectangleF rectangle, float startAngle, float sweepAngle)
        {
            this.drawCount++;
            this.currentGraphics.FillPie(brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, startAngle,
                                  sweepAngle);
        }

        /// <devdoc>
        ///     Fills the interior of a polygon defined by an array of points specified by PointF structures.
        /// </devdoc>
        public void FillPolygon(ColorInfo color, PointF[] points)
        {
            this.solidBrush.Color = color.ToColor();
            this.FillPolygon(this.solidBrush, points);
        }

        public void FillPolygon(SfBrush brush, PointF[] points)
        {
            this.drawCount++;
            this.currentGraphics.FillPolygon(brush, points);
        }

        /// <devdoc>
        ///     Fills the interior of a **rectangle** with a <see cref="SfBrush" />.
        /// </devdoc>
        public void FillRectangle(ColorInfo color, RectangleF rectangle)
        {
            this.solidBrush.Color = color.ToColor();
            this.FillRectangle(this.solidBrush, rectangle);
        }

        public void FillRectangle(SfBrush brush, RectangleF rectangle)
        {
            this.drawCount++;
            this.currentGraphics.FillRectangle(brush, rectangle);
        }

        /// <devdoc>
        ///     Fills the interior of a rectangle.
        /// </devdoc>
        public void FillRoundRectangle(ColorInfo color, RectangleF rectangle, int cornerRadius)
        {
            // The path is outlined with a temporary pen of the same colour before filling, so the
            // filled shape reaches the edge covered by the pen's stroke.
            var col = color.ToColor();
            this.solidBrush.Color = col;
            this.drawCount++;

            using (var path = CreateRoundRectangle(new RectangleF(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height), cornerRadius))
            {
                using (var pen = new SfPen(col))
                    this.currentGraphics.DrawPath(pen, path);
                this.currentGraphics.FillPath(this.solidBrush, path);
            }
        }

        public string GetRenderInfo()
        {
            var info = new StringBuilder();
            Action<string, string> kv = (key, value) => info.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1};", key, value);

            // Reports which renderers this context currently holds; after Dispose both are null,
            // so both read No.
            kv("Used hardware acceleration", this.rendererDirectX != null ? "Yes" : "No");
            kv("Used Direct2d", this.rendererDirect2D != null ? "Yes" : "No");
            return info.ToString();
        }

        /// <summary>
        /// Only SfGraphics is served, and it is the graphics in use at the moment of the call,
        /// possibly the front buffer.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(SfGraphics))
                return this.currentGraphics;

            return null;
        }

        /// <summary>
        /// Saves the state of the graphics in use now; disposing the snapshot restores that same
        /// graphics.
        /// </summary>
        public IDisposable GraphicsSettingsSnapshot()
        {
            return new GraphicsSettingsContext(this.Graphics);
        }

        public float HeightOfFont(SfFont font)
        {
            // The font scope runs the Font setter, which measures the height; disposing it
            // restores the previous font and its height.
            using (this.UseFont(font))
            {
                this.font = font;
                return this.FontHeight;
            }
        }

        public SizeF MeasureString(string text, float angle = 0)
        {
            // The scaled path measures with the scaled font, and InvokeScaled divides the result
            // back by the scale and adds 1.
            if (this.UseFontScaling)
            {
                return this.InvokeScaled(Rectangle.Empty, angle, (SfFont scaledFont, RectangleF scaledRect) =>
                    {
                        return MeasureStringCore(text, scaledFont);
                    });
            }
            else
            {
                var oldTransform = this.currentGraphics.Transform;
                try
                {
                    // The rotation is applied only for measuring and restored in finally.
                    this.currentGraphics.RotateTransform(angle); // workaround for AA-problem in .net drawing
                    var textSize = MeasureStringCore(text, this.font);

                    // Adding space on the right and bottom is to make paint render correctly
                    return new SizeF(textSize.Width + 1, textSize.Height + 1);
                }
                catch (ExternalException)
                {
                    // A GDI+ failure while measuring yields an empty size.
                    return SizeF.Empty;
                }
                finally
                {
                    this.currentGraphics.Transform = oldTransform;
                }
            }
        }

        public SizeF MeasureString(string text, SizeF layoutArea, float angle = 0)
        {
            if (this.UseFontScaling)
            {
                return this.InvokeScaled(new RectangleF(PointF.Empty, layoutArea), angle, (SfFont scaledFont, RectangleF scaledRect) =>
                    {
                        return MeasureStringCore(text, scaledFont, scaledRect.Size);
                    });
            }
            else
            {
                var oldTransform = this.currentGraphics.Transform;
                try
                {
                    this.currentGraphics.RotateTransform(angle); // workaround for AA-problem in .net drawing
                    var textSize = MeasureStringCore(text, this.font, layoutArea);

                    // Adding space on the right and bottom is to make paint render correctly
                    return new SizeF(textSize.Width + 1, textSize.Height + 1);
                }
                catch (ExternalException)
                {
                    // On a GDI+ failure the layout area itself is returned as the size.
                    return layoutArea;
                }
                finally
                {
                    this.currentGraphics.Transform = oldTransform;
                }
            }
        }

        /// <summary>
        /// Measures with the current string format and adds the horizontal padding to the width, so
        /// DrawStringCore can remove it again when drawing.
        /// </summary>
        private SizeF MeasureStringCore(string text, SfFont font, SizeF? layoutArea = null)
        {
            SizeF measured;

            // The current font uses its cached padding; any other font, such as the scaled font,
            // gets it multiplied by the scale.
            var hpadding = this.GetHorizontalPadding(font);

            // Example: layout width 100 with padding total 5 caps at 95; text measured at 98
            // becomes 103 and is then cut to 95.
            if (layoutArea.HasValue)
            {
                var propactiveLayoutArea = layoutArea.Value;
                propactiveLayoutArea.Width -= hpadding.Total;
                propactiveLayoutArea.Width = Math.Max(0, propactiveLayoutArea.Width);

                measured = this.currentGraphics.MeasureString(text, font, layoutArea.Value, this.stringFormat);

                // add back the left and right padding to the measured width

                measured.Width += hpadding.Total;
                measured.Width = Math.Min(propactiveLayoutArea.Width, measured.Width);
            }
            else
            {
                // Without a layout area the text is measured unwrapped from the origin, and the
                // padding is added with no cap.
                measured = this.currentGraphics.MeasureString(text, font, Point.Empty, this.stringFormat);

                // add back the left and right padding to the measured width
                measured.Width += hpadding.Total;
            }

            return measured;
        }

        /// <summary>
        /// Fills with the shape colour and outlines with that colour moved a quarter of the way
        /// toward black, keeping the shape's alpha.
        /// </summary>
        public void RenderShape(Shape shape, float x, float y)
        {
            Robustness.ValidateArgumentNotNull("shape", shape);

            this.solidBrush.Color = shape.Color.ToColor();
            this.solidPen.Color = ColorInfo.InterpolateColorOnlyAndTakeAlphaFromFirstColor(shape.Color, ColorInfo.Black, 0.25).ToColor();

            this.RenderShape(shape, x, y, this.solidPen, this.solidBrush);
        }

        /// <summary>
        /// Draws on the graphics in use, possibly the front buffer.
        /// </summary>
        public void RenderShape(Shape shape, float x, float y, SfPen pen, SfBrush brush)
        {
            MarkerRenderer.RenderShape(currentGraphics, shape, x, y, pen, brush);
        }

        /// <summary>
        /// The returned scope restores the previous anti-alias setting on Dispose; scopes nested in
        /// using blocks unwind in reverse order.
        /// </summary>
        public IDisposable UseAntiAlias(bool antiAlias)
        {
            return new AntiAliasContext(this, antiAlias);
        }

        public IDisposable UseClip(RectangleF clipRectangle)
        {
            return this.UseClip(clipRectangle, false);
        }

        public IDisposable UseClip(RectangleF clipRectangle, bool cumulative)
        {
            return UseClip(clipRectangle, cumulative, false);
        }

        /// <summary>
        /// Expanding adds one unit to width and height only, so a 10 by 10 clip becomes 11 by 11 at
        /// the same origin.
        /// </summary>
        public IDisposable UseClip(RectangleF clipRectangle, bool cumulative, bool expand)
        {
            if (expand)
            {
                // If we are drawing rectangles or other clip-sensitive objects we need
                // to expand it by at least one pixel to the right and bottom
                // to avoid clipping away borders
                clipRectangle.Width = clipRectangle.Width + 1;
                clipRectangle.Height = clipRectangle.Height + 1;
            }
            // The clipper applies the clip now and restores the previous clip when disposed.
            return new CtxClipper(this, clipRectangle, cumulative);
        }

        public IDisposable UseDefaultAntiAlias()
        {
            return new AntiAliasContext(this);
        }

        public IDisposable UseFont(SfFont font)
        {
            return new FontContext(this, font);
        }

        public IDisposable UseNewStringFormat(bool inherit)
        {
            return new StringFormatContext(this, inherit);
        }

        /// <summary>
        /// The caller keeps ownership of the given format; the scope swaps it in and back without
        /// disposing it.
        /// </summary>
        public IDisposable UseStringFormat(SfStringFormat stringFormat)
        {
            return new StringFormatContext(this, stringFormat, false);
        }

        public IDisposable UseTextRenderingHint(SfTextRenderingHint textRenderingHint)
        {
            return new GraphicsUtilities.TextHintResetter(this.Graphics, textRenderingHint);
        }

        /// <summary>
        /// Replaces, rather than multiplies, the transform of the graphics in use now, and restores
        /// that same graphics on Dispose.
        /// </summary>
        public IDisposable UseTransform(SfMatrix transform)
        {
            return new Transformer(currentGraphics, transform);
        }

        internal static void EndRendererD3D()
        {
            // not used anymore
        }

        private static SfGraphicsPath CreateRoundRectangle(RectangleF rect, int cornerRadius)
        {
            // The arc diameter is twice the radius capped by the shorter side; a 100 by 40
            // rectangle with radius 30 gets 40, so both short ends become half circles.
            var c = Math.Min(Math.Min(rect.Width, rect.Height), cornerRadius * 2);
            var path = new SfGraphicsPath();
            path.AddArc(rect.Left, rect.Top, c, c, 180, 90);
            path.AddArc(rect.Right - c, rect.Top, c, c, 270, 90);
            path.AddArc(rect.Right - c, rect.Bottom - c, c, c, 0, 90);
            path.AddArc(rect.Left, rect.Bottom - c, c, c, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Utility method to DRY glow effect
        /// </summary>
        internal static Rectangle dig(Rectangle newBounds, int x, int y)
        {
            // Rectangle is a value type, so this shifts a copy and the caller's rectangle stays
            // unchanged.
            newBounds.Offset(x, y);
            return newBounds;
        }

        /// <summary>
        /// Switches drawing to the front buffer for Direct3D when a renderer is available and the
        /// current clip area has no GDI+ drawing in front; returns false otherwise.
        /// </summary>
        private bool BeginRenderD3D()
        {
            // Under Skia, Direct3D is used only when its feature toggle is on.
            if (GraphicsFactory.IsRunning(GraphicsBackend.Skia) && !FeatureToggles.UseDirectXWithSkia)
                return false;

            if (this.disableRasterRendering)
                return false;

            // The renderer is created once per context, and only for unscaled Display contexts
            // with a manager.
            if (this.rendererDirectX == null)
            {
                if (this.manager != null && this.renderPurpose == RenderPurpose.Display && !this.IsScaled)
                    this.rendererDirectX = this.manager.CreateRenderer(this.bounds);
                if (this.rendererDirectX == null)
                    return false;
            }

            // A clip that overlaps no record gets a new one; one that overlaps an area already
            // drawn in front by GDI+ keeps using GDI+ so the accelerated result does not cover it.
            var area = this.FindArea(this.currentClip);
            if (area == null)
                this.drawAreas.Add(new DrawArea(this.currentClip));
            else if (area.HasDrawnInFront) // switch to GDI+ if we already drew on front 
                return false;

            // The shared renderer is cleared on this context's first Direct3D use only, so later
            // batches add to earlier ones.
            if (!this.hasRenderedWithDirect3D)
            {
                Renderer.Clear();
                this.hasRenderedWithDirect3D = true;
            }

            // The front buffer is needed even for Direct3D, because GDI+ fallbacks draw there and
            // Commit layers it over the renderer image.
            this.CreateFrontBufferIfNeeded();

            // Direct3D takes an integer clip, so the current clip is rounded.
            Renderer.SetClip(Rectangle.Round(currentClip));

            // From here on, GDI+ calls go to the front buffer above the accelerated output.
            this.currentGraphics = frontGraphics;
            this.currentGraphics.SetClip(this.currentClip);
            // Resetting the count lets SetClip tell whether GDI+ drew on the front buffer after
            // this point.
            this.drawCount = 0;
            return true;
        }

        /// <summary>
        /// Creates the front buffer once and keeps it until Commit disposes it.
        /// </summary>
        private void CreateFrontBufferIfNeeded()
        {
            if (this.frontImage != null)
            {
                return;
            }

            // Example: bounds 150.3 by 0.2 at scale 2 give 300.6 and 0.4, which round to 301 and
            // 0; the Max then raises the height to 1.
            var scale = this.ScaleFactor;

            // As of .NET Framework 4.6, Convert.ToInt32() uses Round to Nearest Away-From-Zero,
            // but in the previous versions it was Round to Nearest of Even (banker's rounding).
            var width = Math.Max(1, Convert.ToInt32(Bounds.Width * scale));
            var height = Math.Max(1, Convert.ToInt32(Bounds.Height * scale));
            this.frontImage = new SfBitmap(width, height, SfPixelFormat.Format32bppPArgb);
            this.frontGraphics = SfGraphics.FromImage(this.frontImage);

            // Scaling the graphics lets callers draw in unscaled coordinates while the bitmap
            // holds the larger image.
            if (this.IsScaled)
                this.frontGraphics.ScaleTransform(scale, scale);

            // NOTE: This one is mandatory.
            this.frontGraphics.SmoothingMode = this.targetGraphics.SmoothingMode;

            //the same settings we use for the target graphics seems to be optimal when copying from front to back.
            this.frontGraphics.TextRenderingHint = this.targetGraphics.TextRenderingHint;

            // Starting transparent means Commit's composite only changes target pixels that were
            // drawn on.
            this.frontGraphics.Clear(Color.Transparent);
        }

        /// <summary>
        /// Same switch as BeginRenderD3D, for Direct2D: allowed unless under Skia or with raster
        /// rendering disabled, and the renderer is created on first use.
        /// </summary>
        private bool BeginRenderDirect2D()
        {
            if (!SupportsDirect2D())
                return false;
            if (this.disableRasterRendering)
                return false;

            if (this.rendererDirect2D == null)
                this.rendererDirect2D = new RendererDirect2D(this);

            // Uses the same area bookkeeping as Direct3D, so an area with GDI+ drawing in front
            // refuses Direct2D too.
            var area = this.FindArea(this.currentClip);
            if (area == null)
                this.drawAreas.Add(new DrawArea(this.currentClip));
            else if (area.HasDrawnInFront) // switch to GDI+ if we already drew on front 
                return false;

            if (!this.hasRenderedWithDirect2D)
            {
                this.rendererDirect2D.Clear();
                this.hasRenderedWithDirect2D = true;
            }

            this.CreateFrontBufferIfNeeded();
            // The Direct2D renderer gets the unrounded clip.
            this.rendererDirect2D.SetClip(this.currentClip);

            this.currentGraphics = this.frontGraphics;
            this.currentGraphics.SetClip(this.currentClip);
            this.drawCount = 0;
            return true;
        }

        /// <summary>
        /// Composites all layers onto the target in order: the Direct3D image, the Direct2D output,
        /// the 3D context image and finally the front buffer on top.
        /// </summary>
        private void Commit()
        {
            // Drawing returns to the target with its clip widened to Bounds, so the composites and
            // any error overlay are not cut by the last SetClip.
            this.currentGraphics = this.targetGraphics;
            this.targetGraphics.SetClip(this.Bounds);

            // Set when the Direct3D renderer or the 3D context returns no image; an error overlay
            // is then drawn.
            var isFakeRenderer = false;
            // The Direct3D image is drawn only when some area was recorded, and the area records
            // are cleared with it.
            if (this.rendererDirectX != null && this.drawAreas.Count > 0)
            {
                // NOTE, this is a speed up on render artifacts because it also
                // draws the background, the original idea was to render only the necessary parts
                using (var bitmapDirectX = this.rendererDirectX.GetImage())
                {
                    if (bitmapDirectX != null)
                    {
                        RenderManager.RenderDebugGrid(bitmapDirectX, Color.Red);
                        this.targetGraphics.DrawImage(bitmapDirectX, 0, 0);
                    }
                    else
                    {
                        isFakeRenderer = true;
                    }
                }
                drawAreas.Clear();
            }
            // The Direct2D renderer draws its own output into the target.
            if (this.rendererDirect2D != null)
                this.rendererDirect2D.Commit(this.targetGraphics);
            // A 3D context reporting errors is skipped and does not trigger the error overlay.
            if (this.renderContext3D != null && !this.renderContext3D.HasErrors)
            {
                using (var bmp = this.renderContext3D.GetImage())
                {
                    if (bmp != null)
                    {
                        // NOTE THAT drawing with offset and precision error (0, 0)
                        // is faster than using (x, y) for integer x and y!
                        if (this.RenderPurpose == RenderPurpose.Display)
                            this.targetGraphics.DrawImage(bmp, this.bounds.X, this.bounds.Y);
                        else
                            this.targetGraphics.DrawImage(bmp, this.bounds);
                    }
                    else
                    {
                        isFakeRenderer = true;
                    }
                }
            }

            if (this.frontImage != null)
            {
                // NOTE: we need Pbuffer to hold graphics that is transparent; 
                //       drawing render objects need this to draw alpha-blended on top 
                //       of j2d rendering result which is under rendering objects
                RenderManager.RenderDebugGrid(frontImage, Color.Blue);

                // The front image has been scaled, so we need to scale it back to the original size.
                if (this.IsScaled)
                {
                    // A scaled front buffer is drawn from its full pixel size into Bounds,
                    // shrinking it back to the target's size.
                    this.targetGraphics.DrawImage(
                        this.frontImage, 
                        this.Bounds, 
                        new RectangleF(0, 0, frontImage.Width, frontImage.Height));
                }
                else
                {
                    this.targetGraphics.DrawImage(this.frontImage, 0, 0);
                }

                // The front buffer is disposed after compositing; a later accelerated Begin would
                // create a fresh one.
                this.frontGraphics.Dispose();
                this.frontGraphics = null;
                this.frontImage.Dispose();
                this.frontImage = null;
            }

            // The overlay fill and message go to the target because currentGraphics was switched
            // to it at the top of Commit.
            if (isFakeRenderer)
            {
                // The render graphics is the fake renderer and we could
                // not get the actual image from it, generate an error
                // response instead
                // We do not know that a problem occurred, we only know that the result is bad
                this.FillRectangle(new ColorInfo(173, 216, 230, 180 / 255f), this.Bounds);

                // The message uses Arial at this point size from the font cache, inside its own
                // format and font scopes.
                const float ErrorFontSize = 8.25f;
                var font = FontCache.GetFont(FontGlobals.Arial, ErrorFontSize, SfFontStyle.Regular, SfGraphicsUnit.Point);
                using (this.UseNewStringFormat(false))
                using (this.UseFont(font))
                {
                    this.StringFormat.Alignment = SfStringAlignment.Center;                        // Center the text horizontally
                    this.StringFormat.LineAlignment = SfStringAlignment.Center;                    // Center the text vertically

                    // No padding. Moves text away from the edge whilst keeping the text box centered
                    this.StringFormat.FormatFlags = 0;

                    // The message is centred in Bounds, and the UI path to the options tool is
                    // formatted into it.
                    this.DrawString(ColorInfo.Black, Localization.FormatInvariant(Elteno.Dxp.Application.Properties.Resources.RenderError_Unknown, Elteno.Dxp.Framework.Utilities.UIPath.Tools.Options.Name), this.Bounds);
                }

            }

            // The count is reset because everything drawn so far has been composited.
            this.drawCount = 0;
        }

        /// <summary>
        /// Gives text without a background on the front buffer a grid-fitted anti-aliased hint for
        /// the call; other text keeps the current hint.
        /// </summary>
        private void DrawStringRelayer(bool hasBackground, Action<bool> actualDrawStringMethod)
        {
            // The callback gets true only on the hinted path; both callers here ignore the value.
            if (!hasBackground && this.IsDrawingToFrontLayer)
            {
                // relayer-technique causes errors when text is drawn directly onto visualization. use classic and boring rendering.
                using (this.UseTextRenderingHint(SfTextRenderingHint.AntiAliasGridFit))
                {
                    actualDrawStringMethod(true);
                }
            }
            else
            {
                actualDrawStringMethod(false);
            }
        }
        /// <summary>
        /// Measuring adds the horizontal text padding to a text's width, so drawing takes it off
        /// again: the text is drawn inside its measured box, moved right by the left padding.
        /// Rotated text keeps its rectangle.
        /// </summary>
        private RectangleF CompensateDrawStringRectangle(SfFont font, RectangleF layoutRectangle, float angle, SfStringFormat stringFormat)
        {
            // Rotated text keeps its rectangle.
            if (angle != 0)
            {
                return layoutRectangle;
            }

            // Example: layout (10, 0, 50, 20) with padding 1 and 3 becomes (11, 0, 46, 20).
            var padding = this.GetHorizontalPadding(font);
            return new RectangleF(
                layoutRectangle.X + padding.Left,
                layoutRectangle.Y,
                Math.Max(0, layoutRectangle.Width - padding.Total),
                layoutRectangle.Height);
        }

        /// <summary>
        /// Returns no padding when padding is off, the cached padding for the current font, and
        /// that padding scaled and rounded for any other font.
        /// </summary>
        private HorizontalPadding GetHorizontalPadding(SfFont font)
        {
            if (!this.AddTextPadding)
            {
                return HorizontalPadding.None;
            }

            // Fonts are compared by reference, so a different instance of the same font takes the
            // scaled branch.
            if (font == this.font)
            {
                return this.horizontalPadding;
            }

            // Example at scale 1.5 with padding 2 and 4 gives 3 and 6; Math.Round rounds halves to
            // even, so 1 at scale 2.5 gives 2.
            var left = (int)Math.Round(this.horizontalPadding.Left * this.scaleFactor);
            var right = (int)Math.Round(this.horizontalPadding.Right * this.scaleFactor);

            return new HorizontalPadding(left, right);
        }

        /// <summary>
        /// Returns the first recorded area, in insertion order, that overlaps the rectangle;
        /// RectangleF.IntersectsWith uses strict comparisons, so areas sharing only an edge do not
        /// match.
        /// </summary>
        private DrawArea FindArea(RectangleF bounds)
        {
            foreach (var area in this.drawAreas)
                if (area.Bounds.IntersectsWith(bounds))
                    return area;
            return null;
        }

        /// <remarks>
        /// This is actually a weird method. Why does is changes the clip graphics object to
        /// frontGraphics which is used for drawing elements directly without committing them?
        /// </remarks>
        private void SetClip(RectangleF clip)
        {
            // Before leaving the old clip, its area is marked as drawn in front if GDI+ drew
            // anything since the last reset.
            var hasDrawnOnCurrent = this.drawCount > 0;
            this.UpdateDrawArea(hasDrawnOnCurrent);

            // The new clip decides whether drawing continues on the front buffer or goes back to
            // the target.
            this.currentClip = clip;
            var area = this.FindArea(this.currentClip);
            if (area != null)
            {
                // An area drawn in front before starts with a count of 1, so leaving it keeps its
                // mark.
                this.drawCount = area.HasDrawnInFront ? 1 : 0; // we do not know if something will be draw after setting a new clip
                this.currentGraphics = frontGraphics;
            }
            else
            {
                // A clip outside every recorded area draws straight to the target.
                this.drawCount = 0;
                this.currentGraphics = this.targetGraphics;
            }
            if (this.currentGraphics != null)
                this.currentGraphics.SetClip(clip);
            // The Direct2D renderer follows every clip change, including restores from CtxClipper.
            if (this.rendererDirect2D != null)
                this.rendererDirect2D.SetClip(clip);
        }

        /// <summary>
        /// Marks the area under the current clip once GDI+ has drawn in front; the mark is never
        /// cleared.
        /// </summary>
        private void UpdateDrawArea(bool hasDrawnInFront)
        {
            if (hasDrawnInFront)
            {
                var area = this.FindArea(this.currentClip);
                if (area != null)
                {
                    area.SetHasDrawnInFront();
                }
            }
        }

        /// <summary>
        /// Returns true if Direct2d is supported, currently we only
        /// draw directly against Direct2d on chart surfaces,
        /// printing goes via the an intermediary back-bitmap.
        /// </summary>
        internal static bool SupportsDirect2D()
        {
            if (GraphicsFactory.IsRunning(GraphicsBackend.Skia))
                return false; // Skia does not yet support Direct2D, using it only creates buggy renders.

            return true;
        }

        /// <summary>
        /// Create a copy of the specified font scaled with the same factor as this render context. 
        /// </summary>
        private static SfFont CreateScaledFont(SfFont font, float scale)
        {
            // Keeps family, style and unit and multiplies only the size; 9 points at scale 2 gives
            // 18 points.
            return SfFont.GetFont(font.FontFamily, font.Size * scale, font.Style, font.Unit);
        }

        /// <summary>
        /// Invokes the specified callback, passing rectangle and a font modified to reflect the current scale factor.
        /// </summary>
        /// <remarks>
        /// This is used to get text rendering to work in HQ (scaled) mode. 
        /// To provide correct painting of strings when the scale != 1 this method can be used. 
        /// All rectangles (and the current transform matrix) are scaled according to the current factor, while the font is kept the same. 
        /// Some calculated string properties will be off though since they are calculated from the scaled values.
        /// <paramref name="bounds"/> and font.Size must not be 0.
        /// </remarks>
        private SizeF InvokeScaled(RectangleF bounds, float angle, Func<SfFont, RectangleF, SizeF> callback)
        {
            // Scales the rectangle, replaces the transform with at most a rotation, calls the
            // callback with the scaled font, then converts the returned size back to unscaled
            // units.
            var factor = this.ScaleFactor;

            // Example at scale 2: (5, 10, 40, 12) becomes (10, 20, 80, 24).
            var scaledBounds = new RectangleF(bounds.X * factor, bounds.Y * factor, bounds.Width * factor, bounds.Height * factor);

            // The scaled font is created once and reused until Font changes.
            if (this.scaledFont == null)
                this.scaledFont = CreateScaledFont(this.font, this.ScaleFactor);

            // Saved so the finally block can restore it even when the callback throws.
            var oldTransform = this.Graphics.Transform;
            
            using (var modifiedTransfom = new SfMatrix())
            {
                // Angles almost equal to 0 leave the matrix as identity.
                if (!FloatingPoint.AlmostEqual2(0, angle))
                    modifiedTransfom.RotateAt(angle, scaledBounds.Location);
                // The transform is replaced rather than multiplied, so any scale on the graphics,
                // such as the front buffer's ScaleTransform, is dropped for the call; the scaled
                // font and rectangle stand in for it.
                this.Graphics.Transform = modifiedTransfom;
                
                var rawSize = SizeF.Empty;
                try
                {
                    var scaledSize = callback(this.scaledFont, scaledBounds);
                    // Example at scale 2: a callback result of 80 by 30 becomes 41 by 16.
                    rawSize = new SizeF(scaledSize.Width / factor + 1, scaledSize.Height / factor + 1); // Adding space on the right and bottom is to make paint render correctly
                }
                catch (ExternalException)
                {
                }
                finally
                {
                    // A GDI+ failure leaves rawSize empty, and the transform is restored either
                    // way.
                    this.Graphics.Transform = oldTransform;
                }
                return rawSize;
            }
        }

        /// <summary>
        /// Immutable left and right pixel padding; measuring adds Total to a text width, and
        /// drawing insets by Left and narrows by Total.
        /// </summary>
        internal class HorizontalPadding
        {
            /// <summary>
            /// Rows are in ascending MaxHeight order, which FromFontHeight relies on to pick the
            /// first row that fits.
            /// </summary>
            private static readonly (int MaxHeight, int Left, int Right)[] libgidpHeightToPadding = new[]
                {
                    (11, 0, 3),
                    (16, 1, 3),
                    (18, 1, 4),
                    (19, 2, 3),
                    (24, 2, 4),
                    (25, 2, 5),
                    (28, 3, 4),
                    (33, 3, 6),
                    (36, 4, 6),
                    (39, 4, 7),
                    (41, 5, 6),
                    (44, 5, 7),
                    (47, 5, 9),
                    (49, 6, 8),
                    (52, 6, 9),
                    (53, 6, 10),
                    (57, 7, 9),
                    (59, 7, 10)
                };

            public HorizontalPadding(int left, int right)
            {
                this.Left = left;
                this.Right = right;
            }

            public int Left { get; }

            public int Right { get; }

            /// <summary>
            /// Example: padding (2, 4) has Total 6.
            /// </summary>
            public int Total => this.Left + this.Right;

            /// <summary>
            /// Rounds the height and takes the first row whose MaxHeight is at least that value.
            /// </summary>
            public static HorizontalPadding FromFontHeight(float fontHeight)
            {
                var intFontHeight = (int)Math.Round(fontHeight);

                // Example: 17.4 rounds to 17, the first row with MaxHeight of at least 17 is (18,
                // 1, 4), so the padding is 1 left and 4 right.
                foreach (var element in libgidpHeightToPadding)
                {
                    if (intFontHeight <= element.MaxHeight)
                        return new HorizontalPadding(element.Left, element.Right);
                }

                // Heights above every row use integer division; 60 gives 60 / 9 = 6 left and 60 /
                // 7 = 8 right.
                return new HorizontalPadding(intFontHeight / 9, intFontHeight / 7);
            }

            /// <summary>
            /// Shared zero padding, used when text padding is off.
            /// </summary>
            public static readonly HorizontalPadding None = new HorizontalPadding(0, 0);
        }

        /// <summary>
        /// One clip rectangle used for accelerated rendering, plus a flag that GDI+ has drawn on
        /// the front buffer inside it; the flag only ever becomes true.
        /// </summary>
        private class DrawArea
        {
            private readonly RectangleF bounds;
            private bool hasDrawnInFront;

            public DrawArea(RectangleF bounds)
            {
                this.bounds = bounds;
            }

            public RectangleF Bounds => this.bounds;

            public bool HasDrawnInFront => this.hasDrawnInFront;

            public void SetHasDrawnInFront()
            {
                this.hasDrawnInFront = true;
            }
        }

        /// <summary>
        /// Applies a clip through SetClip and restores the previous one the same way, so the area
        /// bookkeeping runs on entry and exit.
        /// </summary>
        private class CtxClipper : IDisposable
        {
            private readonly RenderContext ctx;
            private readonly RectangleF oldClip;

            internal CtxClipper(RenderContext ctx, RectangleF clip, bool cumulative)
            {
                this.ctx = ctx;
                this.oldClip = ctx.currentClip;
                // Example: old clip (0, 0, 100, 100) and clip (50, 50, 100, 100) intersect to (50,
                // 50, 50, 50); clips that do not overlap give an empty rectangle.
                if (cumulative)
                {
                    ctx.SetClip(RectangleF.Intersect(this.oldClip, clip));
                }
                else
                {
                    ctx.SetClip(clip);
                }
            }

            public void Dispose()
            {
                // Restoring through SetClip may also switch currentGraphics back between the
                // target and the front buffer.
                this.ctx.SetClip(this.oldClip);
            }
        }

        /// <summary>
        /// Bound to the graphics in use when created; if drawing switches to another graphics
        /// inside the scope, Dispose still restores the first one.
        /// </summary>
        private class Transformer : IDisposable
        {
            private readonly SfGraphics graphics;
            private readonly SfMatrix oldTransform;

            internal Transformer(SfGraphics graphics, SfMatrix transform)
            {
                this.graphics = graphics;
                this.oldTransform = this.graphics.Transform;
                // The stored old transform is put back as is on Dispose.
                this.graphics.Transform = transform;
            }

            public void Dispose()
            {
                this.graphics.Transform = this.oldTransform;
            }
        }

        private class FontContext : IDisposable
        {
            private readonly RenderContext ctx;
            private readonly SfFont oldFont;

            internal FontContext(RenderContext ctx, SfFont font)
            {
                this.ctx = ctx;
                this.oldFont = ctx.Font;
                // Goes through the Font setter, so height, padding and the scaled-font cache
                // follow the new font.
                ctx.Font = font;
            }

            public void Dispose()
            {
                // Restoring also runs the setter, so the old font's height and padding are
                // measured again.
                this.ctx.Font = this.oldFont;
            }
        }

        private class StringFormatContext : IDisposable
        {
            private readonly RenderContext ctx;
            private readonly SfStringFormat newStringFormat;
            private readonly SfStringFormat oldStringFormat;
            private readonly bool disposeNewFormat;

            /// <summary>
            /// Inherit copies the current format so changes inside the scope do not reach it; the
            /// scope owns the new format and disposes it.
            /// </summary>
            public StringFormatContext(RenderContext ctx, bool inherit) : this(ctx, inherit ? new SfStringFormat(ctx.StringFormat) : new SfStringFormat(), true)
            {
            }

            public StringFormatContext(RenderContext ctx, SfStringFormat newStringFormat, bool disposeNewFormat)
            {
                this.ctx = ctx;
                this.oldStringFormat = ctx.StringFormat;
                this.newStringFormat = newStringFormat;
                this.disposeNewFormat = disposeNewFormat;
                this.ctx.StringFormat = this.newStringFormat;
            }

            public void Dispose()
            {
                this.ctx.StringFormat = this.oldStringFormat;
                // Only formats created by the scope are disposed; formats passed in through
                // UseStringFormat stay with the caller.
                if (this.disposeNewFormat)
                {
                    this.newStringFormat.Dispose();
                }
            }
        }

        private class AntiAliasContext : IDisposable
        {
            private readonly RenderContext context;

            private readonly bool oldAntiAlias;

            internal AntiAliasContext(RenderContext context, bool antiAlias)
            {
                this.context = context;
                // The old value is read from the graphics in use, while the setter changes both
                // the target and the front buffer.
                this.oldAntiAlias = context.AntiAlias;
                this.context.AntiAlias = antiAlias;
            }

            internal AntiAliasContext(RenderContext context)
            {
                this.context = context;
                this.oldAntiAlias = context.AntiAlias;
                this.context.AntiAlias = context.DefaultAntiAlias;
            }

            public void Dispose()
            {
                this.context.AntiAlias = this.oldAntiAlias;
            }
        }

        private class GraphicsSettingsContext : IDisposable
        {
            private readonly SfGraphics graphics;
            private readonly SfGraphicsState state;

            internal GraphicsSettingsContext(SfGraphics graphics)
            {
                this.graphics = graphics;
                // Uses the graphics Save and Restore state, which covers clip, transform and
                // quality settings of that one graphics object.
                this.state = graphics.Save();
            }

            public void Dispose()
            {
                this.graphics.Restore(this.state);
            }
        }
    }
}

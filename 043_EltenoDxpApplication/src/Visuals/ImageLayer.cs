/*
 * Keeps a map chart's background image as a document node, with the world X and Y ranges it spans,
 * its pixel size and its pixel bounds, and maps world coordinates to image pixel coordinates. Load
 * stores the image bytes as an immutable embedded resource, reads size and bounds from the decoded
 * image and resets both ranges to the pixel bounds. A cached runtime matrix, recomputed when
 * XRange or YRange change, backs TransformPoint and GetCoveringRect. The serialization constructor
 * and GetObjectData convert between the current field layout and an older layout that held a
 * single embedded resource, chosen by version. ImmutableByteArray is a serializable type that
 * stores no data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// ImageLayer is used to represent the image contents of a MapChart between X/Y ranges.
    /// It is a modality of a Layer.
    /// </summary>
    [PersistenceCompatibilityFieldAdded(42, 0, "ImmutableImageContents", typeof (ImmutableEmbeddedResource))]
    [PersistenceCompatibilityFieldAdded(42, 0, "ImageBytes", typeof (ImmutableByteArray))]
    [PersistenceCompatibilityFieldAdded(42, 0, "ImageSize", typeof (Size))]
    [PersistenceCompatibilityFieldAdded(42, 0, "ImagePixelBounds", typeof (RectangleF))]
    [PersistenceCompatibilityFieldRemoved(42, 0, "ImageContents", typeof (EmbeddedResource))]
    [PersistenceCompatibilityFieldRemoved(50, 0, "ImageBytes", typeof (ImmutableByteArray))]
    [Serializable]
    [PersistenceVersion(50, 0)]
    internal sealed class ImageLayer : DocumentNode
    {
        #region Fields

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (ImageLayer));

        private readonly UndoableProperty<string> name;
        private readonly UndoableProperty<Range> xRange;
        private readonly UndoableProperty<Range> yRange;
        private readonly UndoableProperty<Size> size;
        private readonly UndoableProperty<RectangleF> pixelBounds;
        private readonly UndoableProperty<bool> lockPositionSettings;
        /// <summary>
        /// Null until an image is loaded or deserialized; HasImageContents and OpenImageContents
        /// test it.
        /// </summary>
        private readonly UndoableProperty<ImmutableEmbeddedResource> immutableImageContents;

        /// <summary>
        /// Not persisted: both constructors rebuild it through InitRuntimeProperties, and
        /// ComputeTransform derives its value from the ranges and image metrics.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Matrix2D> worldToBackgroundMatrix;

        #endregion

        #region Constructors

        internal ImageLayer()
        {
            CreateProperty(PropertyNames.Name, out name, string.Empty);
            // Both ranges start invalid, so until they are set the computed matrix holds only the
            // pixel-bounds translation.
            CreateProperty(PropertyNames.XRange, out xRange, Range.InvalidRange);
            CreateProperty(PropertyNames.YRange, out yRange, Range.InvalidRange);
            CreateProperty(PropertyNames.ImageSize, out size, Size.Empty);
            CreateProperty(PropertyNames.ImagePixelBounds, out pixelBounds, RectangleF.Empty);
            CreateProperty(PropertyNames.LockPositionSettings, out lockPositionSettings, false);
            CreateProperty(PropertyNames.ImmutableImageContents, out immutableImageContents, null);

            InitRuntimeProperties(out worldToBackgroundMatrix);
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "Suppressed to show off DoNotUseOutsideAssembly as a general approach. These cases should be rewritten.")]
        private ImageLayer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Name, out name);
            DeserializeProperty(info, context, PropertyNames.XRange, out xRange);
            DeserializeProperty(info, context, PropertyNames.YRange, out yRange);

            // The version the data was written with decides which fields exist:
            // LockPositionSettings is present from 8.0, and the separate contents, size and bounds
            // fields from 42.0.
            PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof (ImageLayer));

            if (persistedVersion.GreaterThanOrEqual(8, 0))
                DeserializeProperty(info, context, PropertyNames.LockPositionSettings, out lockPositionSettings);
            else
                CreateProperty(PropertyNames.LockPositionSettings, out lockPositionSettings, false);

            if (persistedVersion.GreaterThanOrEqual(42, 0))
            {
                DeserializeProperty(info, context, PropertyNames.ImmutableImageContents, out immutableImageContents);
                DeserializeProperty(info, context, PropertyNames.ImageSize, out size);
                DeserializeProperty(info, context, PropertyNames.ImagePixelBounds, out pixelBounds);
            }
            else
            {
                // Data written before 42.0 holds one embedded resource under the ImageContents
                // key. That layout did not store size and bounds, so they are recomputed here by
                // decoding the image.
                var imageContents = (EmbeddedResource)info.GetValue("ImageContents", typeof (EmbeddedResource));
                if (null != imageContents)
                {
                    using (Stream stream = imageContents.OpenRead())
                    {
                        CreateProperty(PropertyNames.ImmutableImageContents, out immutableImageContents, new ImmutableEmbeddedResource("Map Chart Image Layer - Image File", stream));

                        // Rewinds so decoding starts at the first byte, however far the resource
                        // constructor read.
                        stream.Position = 0;
                        if (SfImage.TryCreateFromStream(stream, out var image, out var exception))
                        {
                            using (image)
                            {
                                CreateProperty(PropertyNames.ImageSize, out size, image.Size);
                                CreateProperty(PropertyNames.ImagePixelBounds, out pixelBounds, image.GetPixelBounds());
                            }
                        }
                        else
                        {
                            // A decode failure does not stop deserialization; the layer keeps its
                            // contents but gets an empty size and empty bounds.
                            Log.Error("Failed to create image from immutableImageContents", exception);
                            CreateProperty(PropertyNames.ImageSize, out size, Size.Empty);
                            CreateProperty(PropertyNames.ImagePixelBounds, out pixelBounds, RectangleF.Empty);
                        }
                    }
                }
                else
                {
                    // With no legacy image the layer loads as empty, with the same values a
                    // freshly constructed layer has.
                    CreateProperty(PropertyNames.ImmutableImageContents, out immutableImageContents, null);
                    CreateProperty(PropertyNames.ImageSize, out size, Size.Empty);
                    CreateProperty(PropertyNames.ImagePixelBounds, out pixelBounds, RectangleF.Empty);
                }
            }

            InitRuntimeProperties(out worldToBackgroundMatrix);
        }

        #endregion

        #region Internal abstract in-file PropertyNames (used by both document model and private layout group processing)

        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            public static readonly PropertyName Name = CreatePropertyName("Name");
            public static readonly PropertyName XRange = CreatePropertyName("XRange");
            public static readonly PropertyName YRange = CreatePropertyName("YRange");
            public static readonly PropertyName LockPositionSettings = CreatePropertyName("LockPositionSettings");
            public static readonly PropertyName ImmutableImageContents = CreatePropertyName("ImmutableImageContents");
            public static readonly PropertyName ImageBytes = CreatePropertyName("ImageBytes");
            public static readonly PropertyName ImageSize = CreatePropertyName("ImageSize");
            public static readonly PropertyName ImagePixelBounds = CreatePropertyName("ImagePixelBounds");
        }

        #endregion

        #region Private abstract in-file PropertyNames (used only by private layout group processing)

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// Key for the cached world-to-pixel matrix; only this class computes and reads it.
            /// </summary>
            public static readonly PropertyName WorldToBackgroundMatrix = CreatePropertyName("WorldToBackgroundMatrix");
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return name.Value; }
            private set { name.Value = value; }
        }

        public Range XRange
        {
            get { return xRange.Value; }
            set { xRange.Value = value; }
        }

        public Range YRange
        {
            get { return yRange.Value; }
            set { yRange.Value = value; }
        }

        /// <summary>
        /// Read-only here; it is set only from a decoded image in Load or during deserialization.
        /// </summary>
        public Size Size
        {
            get { return size.Value; }
        }

        public RectangleF PixelBounds
        {
            internal set { pixelBounds.Value = value; }
            get { return pixelBounds.Value; }
        }

        public bool LockPositionSettings
        {
            get { return lockPositionSettings.Value; }
            set { lockPositionSettings.Value = value; }
        }

        public bool HasImageContents => null != immutableImageContents.Value;

        #endregion

        #region Public methods

        /// <summary>
        /// Opens the file read-only and hands it to Load. Because the stream is a FileStream, Load
        /// takes the layer's Name from its path.
        /// </summary>
        public void LoadPre60(string pathAndFileName)
        {
            using (var fileStream = new FileStream(pathAndFileName, FileMode.Open, FileAccess.Read))
                Load(fileStream);
        }

        /// <summary>
        /// All changes below happen inside one InternalTransaction, so contents, name, size, bounds
        /// and both ranges are updated together.
        /// </summary>
        public void Load(Stream stream)
        {
            InternalTransaction(delegate
                {
                    // CopyTo copies from the stream's current position, so the image data must
                    // start there.
                    immutableImageContents.Value = new ImmutableEmbeddedResource("Map Chart Image Layer - Image File", stream.CopyTo);

                    // Name falls back from the FileStream's path to the load context's file name
                    // and finally to an empty string.
                    Name = (stream as FileStream)?.Name ?? ImageLayerLoadContext.Current?.FileName ?? string.Empty;

                    // When a load context is present, its already decoded image supplies size and
                    // bounds, so the stored contents are not decoded a second time.
                    ImageLayerLoadContext loadContext = ImageLayerLoadContext.Current;
                    if (loadContext != null)
                    {
                        UpdateFromImage(loadContext.Image);
                    }
                    else
                    {
                        using (Stream contentStream = immutableImageContents.Value.OpenRead())
                        {
                            if (SfImage.TryCreateFromStream(contentStream, out var image, out var exception))
                            {
                                using (image)
                                    UpdateFromImage(image);
                            }
                            else
                            {
                                // An unsupported format only logs a warning and leaves Size and
                                // PixelBounds at their previous values. Any other decode failure
                                // propagates out of Load.
                                if (exception is UnsupportedImageFormatException)
                                    Log.Warn("Could not compute size and bounds from image", exception);
                                else
                                    throw exception;
                            }
                        }
                    }

                    // Also update Xrange and YRange to match the map image size.
                    XRange = new Range(0, PixelBounds.Width);
                    // Setting the ranges triggers a recomputation of the world-to-pixel matrix.
                    // For example, bounds of 640 by 480 give XRange 0..640 and YRange 0..480.
                    YRange = new Range(0, PixelBounds.Height);
                });
        }

        /// <summary>
        /// Copies the decoded image's size and pixel bounds; the caller owns and disposes the
        /// image.
        /// </summary>
        void UpdateFromImage(SfImage image)
        {
            size.Value = image.Size;
            PixelBounds = image.GetPixelBounds();
        }

        public Stream OpenImageContents()
        {
            var imageContents = immutableImageContents.Value;
            if (imageContents == null)
            {
                // Throws when no image has been loaded; callers can check HasImageContents first.
                throw ExceptionHelper.InvalidOperation("Attempt to OpenImageContents on an ImageLayer that is not valid.");
            }

            // The caller disposes the returned stream, as the other readers of the contents in
            // this class do.
            return imageContents.OpenRead();
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, name);
            SerializeProperty(info, context, xRange);
            SerializeProperty(info, context, yRange);
            SerializeProperty(info, context, lockPositionSettings);

            // The persisting version picks the layout. From 42.0 the immutable contents, size and
            // bounds are written; otherwise only a legacy ImageContents resource is written, and
            // the reading constructor recomputes size and bounds from it by decoding.
            if (context.GetPersistingVersion().GreaterThanOrEqual(42, 0))
            {
                SerializeProperty(info, context, immutableImageContents);
                SerializeProperty(info, context, size);
                SerializeProperty(info, context, pixelBounds);
            }
            else
            {
                if (immutableImageContents.Value != null)
                {
                    using (var contentsStream = immutableImageContents.Value.OpenRead())
                        info.AddValue("ImageContents", EmbeddingUtilities.EmbedFromStream(contentsStream), typeof (EmbeddedResource));
                }

                else
                    info.AddValue("ImageContents", null, typeof (EmbeddedResource));
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// other must hold image contents. Load runs first because it overwrites the name and both
        /// ranges, which are then replaced by the values copied from other.
        /// </summary>
        internal void InitFrom(ImageLayer other)
        {
            using (Stream imageContents = other.immutableImageContents.Value.OpenRead())
                Load(imageContents);

            name.Value = other.name.Value;
            xRange.Value = other.xRange.Value;
            yRange.Value = other.yRange.Value;
        }

        #endregion

        #region RuntimeProperty handling methods
        private void InitRuntimeProperties(out RuntimeProperty<Matrix2D> worldToBackgroundMatrix)
        {
            // Registers the matrix as a runtime property that ComputeTransform recomputes whenever
            // the trigger declared below fires.
            CreateRuntimeProperty(PrivatePropertyNames.WorldToBackgroundMatrix, out worldToBackgroundMatrix, WorldToBackgroundMatrixTrigger, ComputeTransform);
        }

        #endregion

        #region Trigger declarations

        private static readonly StatelessDependencyDeclarer WorldToBackgroundMatrixTrigger = WorldToBackgroundMatrixTrigger_;
        private static Trigger WorldToBackgroundMatrixTrigger_(DocumentNode node)
        {
            // Only changes to XRange or YRange invalidate the matrix.
            return Trigger.CreatePropertyTrigger(node, PropertyNames.XRange, PropertyNames.YRange);
        }

        #endregion

        #region Property computation

        /// <summary>
        /// Builds the world-to-pixel matrix from three steps applied in order. First a translation
        /// to (X, Y + Height) of the pixel bounds, then a scale whose Y factor is negated so the
        /// vertical axis is flipped, then a translation by the negated low ends of both ranges.
        /// </summary>
        private static readonly StatelessPropertyComputer<Matrix2D> ComputeTransform = delegate(DocumentNode node)
        {
            var imageLayer = (ImageLayer) node;
            var transform = new Matrix2D();

            transform.Translate(imageLayer.PixelBounds.X, imageLayer.PixelBounds.Y + imageLayer.PixelBounds.Height);

            // If either range is invalid, the matrix is only the first translation.
            if (!imageLayer.XRange.IsValidRange || !imageLayer.YRange.IsValidRange)
                return transform;

            // Pixels per world unit, with 1 for a zero-width range to avoid dividing by zero. For
            // example, a Size.Width of 200 over an XRange of 0..100 gives a scaleX of 2.
            double scaleX = imageLayer.XRange.Width == 0 ? 1 : imageLayer.Size.Width/imageLayer.XRange.Width;
            double scaleY = imageLayer.YRange.Width == 0 ? 1 : imageLayer.Size.Height/imageLayer.YRange.Width;
            transform.Scale(scaleX, -scaleY);
            transform.Translate(-imageLayer.XRange.Low, -imageLayer.YRange.Low);

            return transform;
        };

        #endregion

        #region DO NOT USE internal methods

        [DoNotUseOutsideAssembly]
        internal RectangleF GetCoveringRect(BoundingBox viewRect)
        {
            // viewRect must not be null.
            Robustness.ValidateArgumentNotNull("viewRect", viewRect);

            // p1 maps the low world corner and p2 the high one. Because Y is flipped, p2 holds the
            // smaller pixel Y, which is why the top uses p2.Y and the height is p1.Y - p2.Y.
            PointF p1 = TransformPoint(viewRect.X.Low, viewRect.Y.Low);
            PointF p2 = TransformPoint(viewRect.X.High, viewRect.Y.High);

            // The origin is clamped to at least the pixel-bounds origin, and the width and height
            // to at most the image size.
            return new RectangleF(Math.Max(PixelBounds.X, p1.X), Math.Max(PixelBounds.Y, p2.Y),
                                  Math.Min(Size.Width, p2.X - p1.X),
                                  Math.Min(Size.Height, p1.Y - p2.Y));
        }

        [DoNotUseOutsideAssembly]
        internal PointF TransformPoint(double x, double y)
        {
            // Reads the cached runtime matrix, which is recomputed after XRange or YRange change.
            return worldToBackgroundMatrix.Value.TransformPointF(x, y);
        }

        [DoNotUseOutsideAssembly]
        internal Matrix2D Matrix => worldToBackgroundMatrix.Value;

        #endregion
    }

    /// <summary>
    /// DO NOT USE: Immutable used to flag that it can be serialized directly
    /// </summary>
    [Immutable]
    [PersistenceCompatibilityTypeAdded(42, 0)]
    [PersistenceVersion(42, 0)]
    [Serializable]
    internal sealed class ImmutableByteArray : ISerializable
    {
        /// <summary>
        /// Reads nothing from info, so an instance carries no data.
        /// </summary>
        private ImmutableByteArray(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Writes nothing to info.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}

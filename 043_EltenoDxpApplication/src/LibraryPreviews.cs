/*
 * Keeps a document's preview thumbnail and preview mode in step with the matching library entry,
 * and renders a blurred or sharp thumbnail of the active page when the mode is Automatic.
 * StartPreviewGeneration starts one asynchronous render into the shared renderTask field and
 * starts the stopwatch. Later, WaitForPreview, GetPreviewImage and OnSave read that task within a
 * timeout counted from the start, until the returned handle is disposed. The mode is stored as its
 * name: under "Preview.Mode" in the document and "Elteno.Preview.Mode" in the entry. The image is
 * stored as a blob in the document and as base64 PNG in the entry. OnOpen copies entry to
 * document, and OnSave copies document to entry.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application {
    internal class LibraryPreviews {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LibraryPreviews));

        /// <summary>
        /// Used by GetDocumentPropertyPreviewMode only when the document has no mode property at
        /// all. Being static, a change affects every instance.
        /// </summary>
        public static LibraryPreviews.Mode DefaultMode { get; set; } = Mode.Automatic;

        /// <summary>
        /// Persisted by name through ToString and FromString; an unrecognised stored string reads
        /// back as Automatic.
        /// </summary>
        public enum Mode { NotAllowed, Automatic, Manual }

        /// <summary>
        /// Library entry key holding the preview as base64-encoded PNG bytes; only the first value
        /// of the property is decoded.
        /// </summary>
        public const string LibraryPreviewPropertyName = "Elteno.Preview.Thumb";
        private const string LibraryPrefix = "Elteno.";

        /// <summary>
        /// Final thumbnail is 512 x 320; the page is rendered wider at the same aspect ratio and
        /// then scaled down to this size.
        /// </summary>
        private const int PreviewHeight = 320;
        /// <summary>
        /// Document-level property names; the library entry uses its own keys, which carry the
        /// "Elteno." prefix.
        /// </summary>
        private const string PreviewMode = "Preview.Mode";
        private const string PreviewThumb = "Preview.Thumb";
        private const int PreviewWidth = 512;

        private readonly AnalysisApplication application;
        /// <summary>
        /// Null whenever no generation is running. It is set by StartPreviewGeneration and cleared
        /// when that call's handle is disposed.
        /// </summary>
        private Task<SfBitmap> renderTask;
        /// <summary>
        /// Runs from the start of generation, so timeouts passed to WaitForPreview are counted from
        /// the start rather than from the call.
        /// </summary>
        private readonly Stopwatch stopWatch;

        public LibraryPreviews(AnalysisApplication application) {
            this.application = application;
            this.stopWatch = new Stopwatch();
        }

        /// <summary>
        /// Call this as early as possible to start generation of preview image. The preview will be rendered asynchronously.
        /// </summary>
        /// <returns>A disposable that must be disposed when generation should be cancelled </returns>
        public IDisposable StartPreviewGeneration() {
            // A second call while a render exists gets a separate Disposable; only the first
            // call's handle owns the cleanup that resets the stopwatch and cancels the render.
            if (this.renderTask != null) {
                return new Disposable();
            }

            var disposables = new Disposables();
            stopWatch.Start();
            // The linked source makes cancelling the current progress operation also cancel the
            // render. The registration is released with the returned handle.
            disposables.Add(ProgressService.CreateCurrentProgressCancellationToken(out var current));
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(current);
            var token = cancellationSource.Token;
            var document = this.application.Document;
            // Even when no render is needed, the task is a completed null task, so renderTask is
            // non-null and WaitForPreview returns null at once.
            var task = this.renderTask = GeneratePreviewImage(document, token);
            // Cleanup clears the field so later waits return null, then resets the stopwatch. It
            // disposes the bitmap once the captured task completes, now or later, and finally
            // cancels. Capturing the local task keeps this aimed at the right render.
            disposables.Add(() => {
                this.renderTask = null;
                this.stopWatch.Reset();
                task.ContinueWith(t => t.Result?.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
                cancellationSource.Cancel(false);
            });
            // The linked token source is disposed together with the handle.
            cancellationSource.DisposeUsing(disposables);

            return disposables;
        }

        /// <summary>
        /// Wait for preview to be generated. If preview generation has not been started this method will return null.
        /// </summary>
        public SfBitmap WaitForPreview(int timeoutMs) {
            if (this.renderTask == null) {
                return null;
            }

            // Example: timeout 5000 with 1200 ms already elapsed waits 3800 ms; with 6000 ms
            // elapsed it waits 0, a non-blocking check. Timeout.Infinite passes through unchanged.
            if (timeoutMs != Timeout.Infinite) {
                var elapsedTime = this.stopWatch.ElapsedMilliseconds;
                timeoutMs = elapsedTime < timeoutMs ? timeoutMs - (int)elapsedTime : 0;
            }

            try {
                // A false return means the timeout ran out, and the method yields null. The bitmap
                // stays owned by the task, and the handle's cleanup disposes it.
                if (this.renderTask.Wait(timeoutMs)) {
                    return this.renderTask.Result;
                }
            } catch (AggregateException ae) when (ae.InnerException is TaskCanceledException) {
                ProgressService.CurrentProgress.CheckCancel();
            }

            return null;
        }

        public static Size GetPreviewSize() {
            return new Size(PreviewWidth, PreviewHeight);
        }

        /// <summary>
        /// Get preview save mode.
        /// </summary>
        public static Mode GetDocumentPropertyPreviewMode(Document document) {
            // A missing property gives DefaultMode. A present value that is not a string, or not a
            // known name, gives Automatic through FromString.
            var dataProperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, PreviewMode);
            return dataProperty != null ? FromString(dataProperty.Value as String) : DefaultMode;
        }

        /// <summary>
        /// Get the library preview as an image from the library entry.
        /// </summary>
        public static SfImage GetLibraryPropertyPreviewImage(LibraryEntry entry) {
            // The decoded stream is disposed after reading. When the entry has no preview, the
            // null stream is passed to FromStreamSafe as is.
            using (var stream = GetLibraryPropertyPreviewStream(entry)) {
                return SfImage.FromStreamSafe(stream);
            }
        }

        /// <summary>
        /// Get the library preview stream from the library entry.
        /// </summary>
        public static MemoryStream GetLibraryPropertyPreviewStream(LibraryEntry entry) {
            if (entry == null) {
                return null;
            }

            // An entry fetched without its Properties field counts as having no preview, so partly
            // loaded properties are never read.
            if ((entry.ValidFields & LibraryEntry.Fields.Properties) != LibraryEntry.Fields.Properties ||
                !entry.Properties.TryGetProperty(LibraryPreviewPropertyName, out var property)) {
                // No property exists.
                return null;
            }

            try {
                var stream = new ChunkedMemoryStream();
                // Malformed base64 raises FormatException, which is logged and yields null. The
                // caller owns the returned stream, rewound to position 0.
                byte[] previewBytes = Convert.FromBase64String(property[0]);
                stream.Write(previewBytes, 0, previewBytes.Length);
                stream.Position = 0;
                return stream;
            } catch (ArgumentException e) {
                Log.Error(Localization.FormatInvariant("Failed to retrieve preview stream from library entry (Id={0}, Title={1}).", entry.Id, entry.Title), e);
                return null;
            } catch (FormatException e) {
                Log.Error(Localization.FormatInvariant("Failed to retrieve preview stream from library entry (Id={0}, Title={1}).", entry.Id, entry.Title), e);
                return null;
            }
        }

        /// <summary>
        /// Get preview save mode from the library entry.
        /// </summary>
        public static Mode GetLibraryPropertyPreviewMode(LibraryEntry entry) {
            // Reads the key literally and, unlike the stream method, does not check ValidFields. A
            // missing key or an empty value list gives Automatic; entry must be non-null.
            if (entry.Properties.TryGetProperty("Elteno.Preview.Mode", out var previewMode) && previewMode.Count > 0) {
                return FromString(previewMode[0]);
            }

            return Mode.Automatic;
        }

        /// <summary>
        /// Call when a library document has been opened to sync library preview property to document preview property.
        /// </summary>
        public static void OnOpen(LibraryEntry entry, Document document) {
            // Only existing document properties are updated, never created. An entry without a
            // preview sets the thumb to null, dropping any earlier document thumbnail.
            var thumb = document.Data.Properties.GetProperty(DataPropertyClass.Document, PreviewThumb);
            if (thumb != null) {
                thumb.Value = GetLibraryPropertyPreviewBinary(entry);
            }

            var mode = document.Data.Properties.GetProperty(DataPropertyClass.Document, PreviewMode);
            if (mode != null) {
                // The mode is written back in normalized form, so an unknown stored string becomes
                // "Automatic".
                mode.Value = ToString(GetLibraryPropertyPreviewMode(entry));
            }
        }

        /// <summary>
        /// Call before a library document has been saved to be able to sync document preview properties to library preview properties.
        /// </summary>
        public void OnSave(LibraryEntry entry) {
            using (Timing.BeginBlock("LibraryPreviews.OnSave")) {
                var document = this.application.Document;

                // The entry's mode is written before the branch, so every mode, NotAllowed and
                // Manual included, is persisted.
                var mode = GetDocumentPropertyPreviewMode(document);
                SetLibraryPropertyPreviewMode(entry, mode);

                switch (mode) {
                    case Mode.NotAllowed:
                        // NotAllowed strips any preview already stored on the entry.
                        entry.Properties.RemoveProperty(LibraryPreviewPropertyName);
                        return;

                    case Mode.Manual: {
                            // Manual copies the document's own blob as base64. If the document has
                            // none, the entry's existing preview is left untouched.
                            var blob = GetDocumentPropertyPreviewBinary(document);
                            if (blob != null) {
                                try {
                                    entry.Properties.SetProperty(LibraryPreviewPropertyName, Convert.ToBase64String(blob.GetBytes(), Base64FormattingOptions.None));
                                } catch (ArgumentException e) {
                                    Log.Error("Failed to set preview property from document property.", e);
                                }
                            }

                            return;
                        }
                }

                // Automatic falls out of the switch and waits for the render up to the preference
                // timeout, counted from the start of generation. A timeout, a render that was
                // never started or a missing page yields an empty string, which leaves the old
                // entry preview in place.
                var preferences = document.Context.GetService<InternalPreferenceManager>().GetPreference<LibraryPreferences>();
                var base64Image = ConvertBitmapToPngInBase64(WaitForPreview(preferences.RenderPreviewTimeoutMs));
                if (!String.IsNullOrEmpty(base64Image)) {
                    entry.Properties.SetProperty(LibraryPreviewPropertyName, base64Image);
                }
            }
        }

        /// <summary>
        /// Set library properties with input preview image and preview mode
        /// </summary>
        public static void SetLibraryProperties(LibraryEntry entry, Mode previewMode, SfImage previewImage) {
            // The mode is always recorded. Automatic leaves the stored preview untouched until the
            // next OnSave renders one.
            SetLibraryPropertyPreviewMode(entry, previewMode);
            if (previewMode == Mode.Manual) {
                try {
                    if (previewImage != null) {
                        using (var stream = new ChunkedMemoryStream()) {
                            // Encoding failures from Save, ArgumentException or ExternalException,
                            // are logged and not rethrown; the property then stays as it was.
                            previewImage.Save(stream, SfImageFormat.Png);
                            entry.Properties.SetProperty(LibraryPreviewPropertyName, stream.AsBase64String());
                        }
                    } else {
                        entry.Properties.RemoveProperty(LibraryPreviewPropertyName);
                    }
                } catch (ArgumentException e) {
                    Log.Error("Failed to set preview property from image.", e);
                } catch (ExternalException e) {
                    Log.Error("Failed to set preview property from image.", e);
                }
            } else if(previewMode == Mode.NotAllowed) {
                entry.Properties.RemoveProperty(LibraryPreviewPropertyName);
            }
        }

        /// <summary>
        /// Updates the document properties responsible for preview.
        /// </summary>
        public static void SetPreviewDocumentProperties(Document document, Mode previewMode, SfImage previewImage) {
            // A null document is rejected here, before any property is read.
            Robustness.Validate(document != null, Localization.FormatInvariant("SetPreviewProperties requires document."));

            var modePrperty = document.Data.Properties.GetProperty(DataPropertyClass.Document, PreviewMode);
            var modeValue = ToString(previewMode);
            var mustClearPreview = false;
            // Clearing is needed only when the mode property exists and its stored value differs.
            // Example: stored "Manual" and new Automatic sets mustClearPreview, while stored
            // "Automatic" keeps the thumb.
            if (modePrperty != null && !modeValue.Equals(modePrperty.Value)) {
                mustClearPreview = true;
                modePrperty.Value = modeValue;
            }

            var previewPropertyImage = document.Data.Properties.GetProperty(DataPropertyClass.Document, PreviewThumb);
            if (previewPropertyImage != null) {
                if (previewMode == Mode.Manual) {
                    if (previewImage != null) {
                        // A Manual image is stored in the document as a PNG blob.
                        using (BinaryLargeObjectBuilder builder = new BinaryLargeObjectBuilder()) {
                            previewImage.Save(builder, SfImageFormat.Png);
                            previewPropertyImage.Value = builder.Build();
                        }

                    } else {
                        previewPropertyImage.Value = null;
                    }
                } else if (previewMode == Mode.NotAllowed) {
                    previewPropertyImage.Value = null;
                } else if (previewMode == Mode.Automatic && mustClearPreview) {
                    // Set current preview to null such that it can be base64-converted the next time the library analysis is saved.
                    previewPropertyImage.Value = null;
                }
            }
        }

        /// <summary>
        /// Decode failures are logged and return null instead of throwing.
        /// </summary>
        internal static SfImage GetDocumentPropertyPreviewImage(Document document) {
            var blob = GetDocumentPropertyPreviewBinary(document);
            if (blob != null) {
                using (var stream = blob.GetByteStream()) {
                    if (SfImage.TryCreateFromStream(stream, out var image, out var e)) {
                        return image;
                    }
                    Log.Error("Failed to generate image from document property", e);
                }
            }

            return null;
        }

        /// <summary>
        /// A Manual image is preferred. Manual without a stored image falls through to the render
        /// task, which holds null unless the mode was Automatic when generation started.
        /// </summary>
        internal SfImage GetPreviewImage() {
            var document = this.application.Document;
            if(document == null) {
                return null;
            }

            var mode = GetDocumentPropertyPreviewMode(document);
            if(mode == Mode.NotAllowed) {
                return null;
            }

            if(mode == Mode.Manual) {
                var image = GetDocumentPropertyPreviewImage(document);
                if(image != null) {
                    return image;
                }
            }

            var preferences = document.Context.GetService<InternalPreferenceManager>().GetPreference<LibraryPreferences>();

            // Cloned because the task's bitmap is disposed when the generation handle is disposed;
            // the caller owns the copy.
            return WaitForPreview(preferences.RenderPreviewTimeoutMs)?.Clone();
        }

        /// <summary>
        /// Only Automatic renders; any other mode, or a null document, gets a completed null task.
        /// </summary>
        internal static Task<SfBitmap> GeneratePreviewImage(Document document, CancellationToken token) {
            if (document == null) {
                return Task.FromResult<SfBitmap>(null);
            }

            var previewMode = GetDocumentPropertyPreviewMode(document);
            if (previewMode != Mode.Automatic) {
                return Task.FromResult<SfBitmap>(null);
            }

            return GetActivePageImageAsBitmap(new Size(PreviewWidth, PreviewHeight), document, token);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so null or any other text gives Automatic.
        /// </summary>
        private static Mode FromString(string str) {
            switch (str) {
                case "NotAllowed": {
                    return Mode.NotAllowed;
                }
                case "Automatic": {
                    return Mode.Automatic;
                }
                case "Manual": {
                    return Mode.Manual;
                }
                default:
                    return Mode.Automatic;
            }
        }

        private static Task<SfBitmap> GetActivePageImageAsBitmap(Size size, Document document, CancellationToken token) {
            var page = document.ActivePageReference;
            if (page == null) {
                return Task.FromResult<SfBitmap>(null);
            }

            // The render is taken at 1920 wide with the target aspect ratio. For 512 x 320 the
            // height is 1920 * 320 / 512 = 1200, in integer division.
            int imageWidth = 1920;
            int imageHeight = (imageWidth * size.Height) / size.Width;

            var preferences = document.Context.GetService<InternalPreferenceManager>().GetPreference<LibraryPreferences>();
            var renderTask = page.RenderAsync(new RenderResultSettings(new Size(imageWidth, imageHeight)), new PageRenderSettings(), token);
            // With OnlyOnRanToCompletion, a cancelled or faulted render leaves the returned task
            // cancelled, which WaitForPreview catches as TaskCanceledException.
            return renderTask.ContinueWith(res => {
                // The full-size render is disposed after scaling, and a null image result yields a
                // null bitmap.
                using (var image = renderTask.Result.AsInternalImage()) {
                    if (image == null) {
                        return null;
                    }

                    var bitmap = ResizeBitmap(image, size.Width, size.Height);
                    if (!preferences.BlurPreviewImages) {
                        return bitmap;
                    }

                    using (bitmap) {
                        // For width 512 the factor is 0.25: the thumbnail shrinks to 128 x 80 and
                        // is scaled back up, which blurs it. The sharp bitmap is then disposed.
                        return Blur(bitmap, 128f / size.Width);
                    }
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private static SfBitmap ResizeBitmap(SfImage image, int width, int height) {
            var bitmap = new SfBitmap(width, height);
            var destRect = new RectangleF(0, 0, width, height);
            var srcRect = new RectangleF(0, 0, image.Width, image.Height);
            using (var g = SfGraphics.FromImage(bitmap)) {
                // SourceCopy makes the scaled pixels, transparency included, replace the new
                // bitmap's contents instead of blending with them.
                g.CompositingMode = SfCompositingMode.SourceCopy;
                g.DrawHighQualityResizedImage(image, destRect, srcRect, null, SfInterpolationMode.HighQualityBicubic);
                return bitmap;
            }
        }

        private static SfBitmap Blur(SfBitmap image, float factor) {
            // Math.Max keeps at least one pixel, even for a tiny factor or a tiny image.
            int width = Math.Max(1, (int)Math.Round(image.Width * factor));
            int height = Math.Max(1, (int)Math.Round(image.Height * factor));
            using (var bitmap = ResizeBitmap(image, width, height)) {
                return ResizeBitmap(bitmap, image.Width, image.Height);
            }
        }

        private static string ConvertBitmapToPngInBase64(SfBitmap bitmap) {
            if (bitmap == null) {
                // The empty string tells OnSave there is nothing to store.
                return String.Empty;
            }

            using (var stream = new ChunkedMemoryStream()) {
                bitmap.Save(stream, SfImageFormat.Png);
                return stream.AsBase64String();
            }
        }

        private static BinaryLargeObject GetDocumentPropertyPreviewBinary(Document document) {
            var prop = document.Data.Properties.GetProperty(DataPropertyClass.Document, PreviewThumb);
            // A missing property, or a value that is not a blob, gives null.
            return prop != null ? prop.Value as BinaryLargeObject : null;
        }

        private static BinaryLargeObject GetLibraryPropertyPreviewBinary(LibraryEntry entry) {
            try {
                using (var stream = GetLibraryPropertyPreviewStream(entry)) {
                    // A null entry or missing preview gives a null stream and so a null blob.
                    // Failures while building the blob are logged and give null.
                    return (stream != null) ? BinaryLargeObject.Create(stream) : null;
                }
            } catch (ArgumentException e) {
                Log.Error(Localization.FormatInvariant("Failed to retrieve preview from library entry (Id={0}, Title={1}).", entry.Id, entry.Title), e);
                return null;
            } catch (FormatException e) {
                Log.Error(Localization.FormatInvariant("Failed to retrieve preview from library entry (Id={0}, Title={1}).", entry.Id, entry.Title), e);
                return null;
            }
        }

        private static void SetLibraryPropertyPreviewMode(LibraryEntry entry, Mode previewMode) {
            // Written with the same literal key that GetLibraryPropertyPreviewMode reads.
            entry.Properties.SetProperty("Elteno.Preview.Mode", ToString(previewMode));
        }

        /// <summary>
        /// The inverse of FromString. A value outside the three names, such as a cast integer,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private static string ToString(Mode mode) {
            switch (mode) {
                case Mode.NotAllowed: {
                    return "NotAllowed";
                }
                case Mode.Automatic: {
                    return "Automatic";
                }
                case Mode.Manual: {
                    return "Manual";
                }
            }

            throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }
}

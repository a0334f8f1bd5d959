using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Represents an immutable collection of images.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    public sealed class ImageCollection : DocumentNode
    {
        /// <summary>
        /// Represents a set of constants used when referring to properties of <see cref="ImageCollection"/>.
        /// </summary>
        [ApiVersion("3.1.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The name of the Items property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        private readonly UndoableDictionary<string, ImmutableEmbeddedResource> items;

        [DoNotUseOutsideAssembly]
        internal ImageCollection()
        {
            CreateProperty(PropertyNames.Items, out this.items);
        }

        private ImageCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Items, out this.items);
        }

        /// <summary>
        /// Adds an image to the collection using the specified key. Will replace any image which already is associated with the specified key.
        /// </summary>
        /// <param name="key">The key associated with the image.</param>
        /// <param name="image">The image data.</param>
        /// <param name="imageFormat">The image format.</param>
        [ApiVersion("3.1.0")]
        [System.Obsolete("This API will not work on Linux. Please use Add instead.")]
        public void Add(string key, System.Drawing.Image image, System.Drawing.Imaging.ImageFormat imageFormat)
        {
            // Converts to the cross-platform image type first so that both Add overloads store
            // through the same path; the converted copy is disposed once its bytes are written.
            using (var convertedImage = image.ConvertToSfImage(false))
            {
                AddInternal(key, convertedImage, SfImageFormat.FromSystemDrawing(imageFormat));
            }
        }

        /// <summary>
        /// Adds an image to the collection using the specified key. Will replace any image which already is associated with the specified key.
        /// </summary>
        /// <param name="key">The key associated with the image.</param>
        /// <param name="imageData">The image data stream, must be JPEG or PNG format.</param>
        [ApiVersion("12.5.0")]
        public void Add(string key, System.IO.Stream imageData)
        {
            // An empty key is rejected here, which matches Contains treating an empty key as never
            // present.
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(key), key);
            Robustness.ValidateArgumentNotNull(nameof(imageData), imageData);
            // The stream is passed as given, so the caller's stream position decides where reading
            // starts.
            var resource = new ImmutableEmbeddedResource(key, imageData);
            this.items.Add(key, resource);
        }

        internal void AddInternal(string key, SfImage image, SfImageFormat imageFormat)
        {
            // The encoded stream only needs to live until the resource has taken its content, so
            // it is disposed right after the add.
            using (MemoryStream imageStream = image.ToMemoryStream(imageFormat))
            {
                var resource = new ImmutableEmbeddedResource(key, imageStream);
                this.items.Add(key, resource);
            }
        }

        /// <summary>
        /// Removes an image from the collection using the specified key.
        /// </summary>
        /// <returns>True if the image was removed.</returns>
        [ApiVersion("3.1.0")]
        public bool Remove(string key)
        {
            return this.items.Remove(key);
        }

        /// <summary>
        /// Returns true if there is an image associated with the specified key.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool Contains(string key)
        {
            // Checks for empty before the dictionary lookup, so a null or empty key returns false
            // instead of reaching the dictionary.
            return !string.IsNullOrEmpty(key) && this.items.ContainsKey(key);
        }

        /// <summary>
        /// Retrieves the image associated with the specified key.
        /// </summary>
        /// <param name="key">Key of requested image.</param>
        /// <param name="image">Image containing the result if the image was found.</param>
        /// <returns>True if the image was found.</returns>
        [ApiVersion("3.1.0")]
        [System.Obsolete("This API will not work on Linux. Please use TryGetImage instead.")]
        public bool TryGetImage(string key, out System.Drawing.Image image)
        {
	        image = null;
	        byte[] imageBytes;
	        // A stored entry whose bytes cannot be decoded also yields false, because the result
	        // is based on the decoded image and not on the lookup.
	        if (TryGetImageBytes(key, out imageBytes))
	        {
		        image = imageBytes.ToSystemDrawingImage();
	        }
	        return image != null;
        }

        /// <summary>
        /// Retrieves the image associated with the specified key.
        /// </summary>
        /// <param name="key">Key of requested image.</param>
        /// <returns>True if the image was found.</returns>
        [ApiVersion("12.5.0")]
        public bool TryGetImage(string key, System.IO.Stream outputStream)
        {
            // Only null is rejected here; an empty key simply finds no entry and returns false.
            Robustness.ValidateArgumentNotNull(nameof(key), key);
            if (this.items.TryGetValue(key, out ImmutableEmbeddedResource imageResource))
            {
                imageResource.WriteToStream(outputStream);
                return true;
            }
            return false;
        }

        internal bool TryGetImageBytes(string key, out byte[] imageBytes)
        {
            // A null key returns false here instead of throwing, unlike the public stream
            // overload.
            if (key != null && this.items.TryGetValue(key, out ImmutableEmbeddedResource imageResource))
            {
                using (var outputStream = new ChunkedMemoryStream())
                {
                    imageResource.WriteToStream(outputStream);
                    imageBytes = outputStream.ToArray();
                    return true;
                }
            }
            else
            {
                imageBytes = null;
                return false;
            }
        }

        /// <summary>
        /// Yields the keys lazily, so enumerating while the collection is being changed sees the
        /// dictionary's live state.
        /// </summary>
        internal IEnumerable<string> GetKeys()
        {
            foreach (var key in this.items.Keys)
            {
                yield return key;
            }
        }

        /// <summary>
        /// Creates a new key and adds the specified image to the collection.
        /// </summary>
        /// <param name="image">The actual image.</param>
        /// <returns>The created key.</returns>
        internal string AddFromImage(SfImage image)
        {
            // The "N" format gives 32 hex digits with no dashes; the extension is appended
            // afterwards, giving keys such as "<32 hex digits>.png".
            string key = System.Guid.NewGuid().ToString("N");

            // Only JPEG sources keep their format; every other raw format is re-encoded as PNG, so
            // the extension always matches the stored bytes.
            if (SfImageFormat.Jpeg.Equals(image.RawFormat))
            {
                key += ".jpg";
                AddInternal(key, image, SfImageFormat.Jpeg);
            }
            else
            {
                key += ".png";
                AddInternal(key, image, SfImageFormat.Png);
            }

            return key;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Writes the items under the same property that the serialization constructor reads
            // back.
            SerializeProperty(info, context, this.items);
        }
    }
}

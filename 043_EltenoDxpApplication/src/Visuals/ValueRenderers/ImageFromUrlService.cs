using System;
using System.ComponentModel;
using System.IO;
using System.Net;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;

using log4net;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Defines a service that handles fetching images to show in a
    /// <see cref="ImageFromUrlRenderer"/> table cell.
    /// </summary>
    [DoNotUseOutsideAssembly()]
    internal class ImageFromUrlService : ReadOnlyService, IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ImageFromUrlService));

        /// <summary>
        /// Cache for the image renderers, a data cache is thread save.
        /// </summary>
        private readonly DataCache<string, BinaryLargeObject> urlRendererImageCache = new DataCache<string, BinaryLargeObject>();

        /// <summary>
        /// Determines whether cache contains the <paramref name="url"/>.
        /// </summary>
        /// <param name="url">The url to check for existence.</param>
        /// <returns>True is cache contains url</returns>
        public bool ContainsUrl(string url)
        {
            BinaryLargeObject image;
            // The cache is locked through its SyncRoot so a lookup cannot interleave with a Set
            // from another fetch.
            lock (((IDataCache)urlRendererImageCache).SyncRoot)
            {
                urlRendererImageCache.TryGetValue(url, out image);
            }
            // A cached null and a missing entry both count as absent.
            return image != null;
        }

        /// <summary>
        /// Tries to get a <see cref="BinaryLargeObject"/> from a url
        /// </summary>
        /// <param name="url">An absolute url to a binary large object</param>
        /// <param name="blob">The blob, if exists</param>
        /// <returns>True if blob actually exists in the <paramref name="url"/></returns>
        public bool TryGetBlobFromUrl(Uri url, out BinaryLargeObject blob)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(Localization.FormatInvariant("Getting image from URL: '{0}'", url));
            }

            blob = null;

            // The cache key is the URL's string form, so two Uris that print the same share one
            // entry.
            lock (((IDataCache)urlRendererImageCache).SyncRoot)
            {
                urlRendererImageCache.TryGetValue(url.ToString(), out blob);
            }
            if (blob == null)
            {
                string errorMessage = string.Format("Failed to get image resource from URL: '{0}'", url);
                // On a miss the image is fetched; two threads missing at once may both fetch, and
                // the later Set replaces the earlier blob.
                logger.Debug("Image not found in cache.");

                WebResponse response = null;
                try
                {
                    // File addresses are read through a file request; every other scheme goes out
                    // as a web request with retries.
                    if (url.Scheme == Uri.UriSchemeFile)
                    {
                        response = EltenoRequest.CreateFileRequest(url).GetResponse();
                    }
                    else
                    {
                        // Retries are allowed even when they could send the same request twice.
                        response = EltenoRequest.ExecuteNonEltenoServerRequestWithRetry(url, null, new RetryOptions { AllowRetryToCauseDuplicateRequests = true });
                    }
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        blob = BinaryLargeObject.Create(responseStream);
                        // Only a successfully read blob is cached, so failed fetches are tried
                        // again on the next call.
                        lock (((IDataCache)urlRendererImageCache).SyncRoot)
                        {
                            urlRendererImageCache.Set(url.ToString(), blob);
                        }
                    }
                    return blob != null;
                }
                catch (UriFormatException e)
                {
                    logger.Info(Localization.FormatInvariant("Failed to create Uri from URL: '{0}'", url), e);
                    return false;
                }
                catch (WebException e)
                {
                    logger.Info(errorMessage, e);
                    return false;
                }
                catch (Win32Exception e)
                {
                    logger.Info(errorMessage, e);
                    return false;
                }
                catch (NotSupportedException e)
                {
                    logger.Info(errorMessage, e);
                    return false;
                }
                catch (ArgumentException e)
                {
                    logger.Info(errorMessage, e);
                    return false;
                }
                catch (UnauthorizedAccessException e)
                {
                    logger.Info(errorMessage, e);
                    return false;
                }
                catch (InvalidOperationException e)
                {
                    logger.Info(errorMessage, e);
                    return false;
                }
                finally
                {
                    // The response may still be null if creating the request threw.
                    response?.Dispose();
                }
            }
            return (blob != null);
        }

        /// <summary>
        /// Tries to get an <see cref="SfImage"/> from a url
        /// </summary>
        /// <param name="url">An absolute url to a binary large object</param>
        /// <param name="image">The image, if exists</param>
        /// <param name="exception"> The Exception, if image cannot be created from resource<paramref name="url"/></param>
        /// <returns>
        /// True if image actually exists in the <paramref name="url"/> and the image resource can be created from this
        /// </returns>
        public bool TryGetImageFromUrl(Uri url, out SfImage image, out Exception exception)
        {
            BinaryLargeObject blob;
            if (TryGetBlobFromUrl(url, out blob))
            {
                // The blob stays in the cache; only the stream read from it is disposed.
                using (Stream blobByteStream = blob.GetByteStream())
                {
                    Exception ex;
                    if (SfImage.TryCreateFromStream(blobByteStream, out image, out ex))
                    {
                        exception = null;
                        return true;
                    }
                    else
                    {
                        // Download succeeded but the bytes are not a readable image; the decoding
                        // exception is passed out to the caller.
                        logger.Info(String.Format("Failed to create image for URL: '{0}'", url), ex);
                        exception = ex;
                        return false;
                    }
                }
            }
            else
            {
                image = null;
                string errorMessage = string.Format("Failed to get image resource from URL: '{0}'", url);
                logger.Info(errorMessage);
                // A fetch failure carries no inner exception, so an ArgumentException with the
                // message is made up for the caller.
                exception = new ArgumentException(errorMessage);
                return false;
            }
        }

        public void Dispose()
        {
            if (urlRendererImageCache != null)
            {
                urlRendererImageCache.Dispose();
            }
        }
    }
}

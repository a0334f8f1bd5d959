using System;
using System.IO;
using System.Web;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Provides methods for resolving content types of files.
    /// </summary>
    internal static class ContentTypes
    {
        /// <summary>Resolves the content type of a file based on the file's name and extension.</summary>
        /// <param name="filePath">The full file path.</param>
        /// <returns>
        /// The resolved content type or <c>application/octet-stream</c> if the content type could not be resolved.
        /// </returns>
        public static string Resolve(string filePath)
        {
            string GetContentType(string extension)
            {
                // The match ignores case, so "Logo.PNG" gives image/png. A null or empty extension
                // gives null, which falls through to MimeMapping.
                switch ((extension ?? string.Empty).ToUpperInvariant())
                {
                    case ".HTM":
                    case ".HTML":
                        return "text/html";
                    case ".PNG":
                        return "image/png";
                    case ".GIF":
                        return "image/gif";
                    case ".SVG":
                        return "image/svg+xml";
                    case ".JPG":
                    case ".JPEG":
                        return "image/jpeg";
                    case ".JS":
                        return "application/javascript";
                    case ".CSS":
                        return "text/css";
                    case ".JSON":
                        return "application/json";
                    case ".PY":
                        return "application/python";
                    default:
                        return null;
                }
            }

            // Null or empty paths, paths with invalid characters (ArgumentException), and types
            // nobody knows all end in application/octet-stream.
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    var fileName = Path.GetFileName(filePath);
                    var contentType = GetContentType(Path.GetExtension(fileName));
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        return contentType;
                    }

                    // MimeMapping gives application/octet-stream when it does not know the type,
                    // so that answer counts as unresolved.
                    contentType = MimeMapping.GetMimeMapping(fileName);
                    if (!"application/octet-stream".Equals(contentType, StringComparison.OrdinalIgnoreCase))
                    {
                        return contentType;
                    }
                }
                catch (ArgumentException)
                {
                    // ignore
                }
            }

            return "application/octet-stream";
        }
    }
}

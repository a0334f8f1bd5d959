/*
 * Extracts the first part of a multipart/form-data request body as bytes keyed by that part's
 * name. Parse checks the content type and boundary. Three local functions then share one 1024-byte
 * buffer and its filled length. MoveBufferToNextBoundary skips past the first boundary, FileName
 * reads the part header and moves the body to the front, and ReadDataUntilBoundary copies bytes up
 * to the next boundary. Bad or truncated input gives null, and at most one entry is added.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Entry point to parse multipart form data.
    /// </summary>
    internal sealed class MultiPartFormData
    {
        internal static Dictionary<string, byte[]> Parse(IInternalFormRequest request)
        {
            var opcodes = new Dictionary<string, byte[]>();
            string contentType = request.ContentType;
            // Requiring the trailing ';' here also makes sure GetBoundary finds a segment after
            // the first ';'.
            if (string.IsNullOrEmpty(contentType) || !contentType.StartsWith("multipart/form-data;", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string newline;
            Encoding encoding = request.ContentEncoding;
            string boundary = GetBoundary(request.ContentType);
            if (boundary == null)
            {
                return null;
            }
            Stream input = request.InputStream;
            byte[] boundaryBytes = encoding.GetBytes(boundary);
            int boundaryLength = boundaryBytes.Length;
            int bufferSize = 1024;
            // The boundary must be shorter than the buffer, or it could never fit in one read.
            if (boundaryLength >= bufferSize)
            {
                return null;
            }
            byte[] buffer = new byte[bufferSize];
            int bufferLength = input.Read(buffer, 0, bufferSize);
            if (!MoveBufferToNextBoundary())
            {
                return null;
            }

            // Checks only the first byte after the boundary: a lone \n selects \n as the line
            // break, anything else selects \r\n.
            newline = IndexOf(buffer, 1, encoding.GetBytes("\n")) == -1 ? "\r\n" : "\n";
            // With the line break in front, the closing search stops before the newline that ends
            // the data; for boundary --abc the data ends at \r\n--abc.
            boundary = newline + boundary;
            boundaryBytes = encoding.GetBytes(boundary);
            boundaryLength = boundaryBytes.Length;
            if (boundaryLength >= bufferSize)
            {
                return null;
            }

            string fileName = FileName();
            if (fileName == null)
            {
                return null;
            }

            opcodes[fileName] = ReadDataUntilBoundary();
            return opcodes;

            bool MoveBufferToNextBoundary()
            {
                while (true)
                {
                    if (bufferLength == 0)
                    {
                        return false;
                    }

                    int boundaryPos = IndexOf(buffer, bufferLength, boundaryBytes);
                    if (boundaryPos >= 0)
                    {
                        // Found: the bytes after the boundary move to the front and the rest is
                        // refilled from the stream, with the last buffer byte left unused.
                        Array.Copy(buffer, boundaryPos + boundaryLength, buffer, 0, bufferLength - boundaryPos - boundaryLength);
                        int spaceFree = bufferLength - boundaryPos - boundaryLength;
                        int spaceRead = bufferSize - spaceFree - 1;
                        int dataRead = input.Read(buffer, spaceFree, spaceRead);
                        bufferLength = spaceFree + dataRead;
                        break;
                    }
                    else
                    {
                        if (bufferLength < boundaryLength)
                        {
                            return false;
                        }
                        // Not found: the last boundaryLength bytes are kept so a boundary split
                        // across two reads still matches; an empty read means no boundary.
                        Array.Copy(buffer, bufferLength - boundaryLength, buffer, 0, boundaryLength);
                        int carriedRead = input.Read(buffer, boundaryLength, bufferSize - boundaryLength);
                        if (carriedRead == 0)
                        {
                            return false;
                        }
                        bufferLength = carriedRead + boundaryLength;
                    }
                }

                return true;
            }

            string FileName()
            {
                // The header ends at the first blank line, two line breaks in a row.
                byte[] endOfHeaderBytes = encoding.GetBytes(newline + newline);
                int endOfHeaderPos = IndexOf(buffer, bufferLength, endOfHeaderBytes);
                if (endOfHeaderPos < 0)
                {
                    return null;
                }
                int endOfHeader = endOfHeaderPos + endOfHeaderBytes.Length;

                if (endOfHeader == 3) // "---" - end of data
                {
                    return null;
                }

                // Decodes the whole buffer with the system default encoding and cuts off the
                // leading line break left after the boundary.
                string header = Encoding.Default.GetString(buffer).Substring(newline.Length);
                if (header.StartsWith("Content-Disposition: form-data;", StringComparison.Ordinal))
                {
                    string withoutFrontStr = header.ReplaceOrdinal("Content-Disposition: form-data; name=\"", string.Empty);
                    // Stops one character before the first ';', dropping the closing quote:
                    // name="file"; filename=... gives file. With no ';' the index is -2 and null
                    // is returned.
                    int endOfFileName = withoutFrontStr.IndexOf(";", 0, StringComparison.Ordinal) - 1;
                    if (endOfFileName < 0)
                    {
                        return null;
                    }
                    string fileName = withoutFrontStr.Substring(0, endOfFileName);
                    // Removes the header so the buffer starts at the part's data.
                    Array.Copy(buffer, endOfHeader, buffer, 0, bufferLength - endOfHeader);
                    bufferLength = bufferLength - endOfHeader;

                    return fileName;
                }

                return null;
            }

            byte[] ReadDataUntilBoundary()
            {
                using (var output = new ChunkedMemoryStream())
                {
                    while (true)
                    {
                        int boundaryPos = IndexOf(buffer, bufferLength, boundaryBytes);
                        if (boundaryPos >= 0)
                        {
                            if (boundaryPos > 0)
                            {
                                // Only bytes before the boundary are kept; anything after it is
                                // ignored.
                                output.Write(buffer, 0, boundaryPos);
                            }
                            break;
                        }
                        // With no boundary found and no more than a boundary's length buffered,
                        // the part is discarded and null is returned.
                        if (bufferLength <= boundaryLength)
                        {
                            return null;
                        }
                        else
                        {
                            // Writes all but the last boundaryLength bytes, which stay to catch a
                            // boundary split across reads.
                            output.Write(buffer, 0, bufferLength - boundaryLength);
                            Array.Copy(buffer, bufferLength - boundaryLength, buffer, 0, boundaryLength);
                            int dataRead = input.Read(buffer, boundaryLength, bufferSize - boundaryLength);
                            bufferLength = dataRead + boundaryLength;
                        }
                    }
                    return output.ToArray();
                }
            }
        }

        private static string GetBoundary(string contentType)
        {
            // Takes the text after '=' in the segment after the first ';', so
            // "multipart/form-data; boundary=xyz" gives --xyz; without '=' there is no boundary.
            string[] boundaryParameter = contentType.Split(';')[1].Split('=');
            if (boundaryParameter.Length < 2)
            {
                return null;
            }
            return "--" + boundaryParameter[1];
        }

        private static int IndexOf(byte[] buffer, int len, byte[] boundaryBytes)
        {
            // Scans each start position in the first len bytes and returns the first match or -1;
            // when len is shorter than the pattern the loop never runs.
            for (int i = 0; i <= len - boundaryBytes.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < boundaryBytes.Length && match; j++)
                {
                    match = buffer[i + j] == boundaryBytes[j];
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}

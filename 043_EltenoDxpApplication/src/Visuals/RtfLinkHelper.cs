/*
 * Rewrites RTF text containing custom link tags. It keeps plain text and complete, non-nested
 * links, and drops a link's opening up to its URL-text tag when the link has no end tag or
 * contains another link start. A tag sequence it cannot resolve makes it throw ArgumentException.
 */
using System;
using System.Text;

namespace Elteno.Dxp.Application.Visuals
{
	internal static class RtfLinkHelper
	{
		private const string LinkStartTag = "<EltenoTBCLink>";
		private const string LinkIdUrlTag = "<EltenoTBCIdUrl/>";
		private const string LinkUrlTextTag = "<EltenoTBCUrlText/>";
		private const string LinkEndTag = "</EltenoTBCLink>";

        /// <summary>
        /// Each pass searches from index for the next start, URL-text and end tags. For example
        /// "a&lt;S&gt;x&lt;T/&gt;y&lt;E&gt;b" (S start, T URL text, E end) copies "a", then the
        /// whole link, then "b". In "&lt;S&gt;p&lt;T/&gt;q&lt;S&gt;r&lt;T/&gt;s&lt;E&gt;", the
        /// outer opening through the first T is skipped, so the result is
        /// "q&lt;S&gt;r&lt;T/&gt;s&lt;E&gt;".
        /// </summary>
        public static string RemovePartialAndNestedLinksInRtf(string rtf)
        {
            StringBuilder sb = new StringBuilder();

            int index = 0;
            while (index < rtf.Length)
            {
                int start = rtf.IndexOf(LinkStartTag, index);
                int urlText = rtf.IndexOf(LinkUrlTextTag, index);
                int end = rtf.IndexOf(LinkEndTag, index);

                // An end tag that comes before the next start has no matching start.
                if (end != -1 && end < start)
                {
                    throw new ArgumentException("Link start tag is missing.");
                }
                else if (start == -1)
                {
                    if (end == -1)
                    {
                        // No link remains, so the rest is copied and the loop ends.
                        sb.Append(rtf.Substring(index, rtf.Length - index));
                        break;
                    }
                    else
                    {
                        throw new ArgumentException("Link start tag is missing.");
                    }
                }

                sb.Append(rtf.Substring(index, start - index));
                               
                if (end != -1)
                {
                    // Another start tag before this end tag means the link is nested.
                    int nestedStart = rtf.IndexOf(LinkStartTag, start + LinkStartTag.Length);
                    if (nestedStart > -1 && nestedStart < end)
                    {
                        if (urlText != -1)
                        {
                            if (urlText < nestedStart)
                            {
                                index = urlText + LinkUrlTextTag.Length;
                            }
                            else
                            {
                                throw new ArgumentException("Several link tags are missing.");
                            }
                        }
                        else
                        {
                            throw new ArgumentException("Link text tag is missing.");
                        }
                    }
                    else
                    {
                        int next = end + LinkEndTag.Length;
                        sb.Append(rtf.Substring(start, next - start));
                        index = next;
                    }
                }
                else if (urlText != -1)
                {
                    // The link is never closed, so its opening is dropped and copying resumes
                    // after the URL-text tag.
                    index = urlText + LinkUrlTextTag.Length;
                }
                else
                {
                    throw new ArgumentException("Link end- and text tag are missing.");
                }

            }
            return sb.ToString();
        }
	}
}

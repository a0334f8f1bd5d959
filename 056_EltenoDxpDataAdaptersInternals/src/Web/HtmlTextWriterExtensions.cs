using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Web;

namespace Elteno.Dxp.Data.Adapters.Internals.Web
{
    /// <summary>
    /// Extension methods for HTML text writers, writing HTML in a safe manner.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "writer")]
    internal static class HtmlTextWriterExtensions
    {
        /// <summary>
        /// Null text is passed to HtmlEncode as is; markup characters such as &lt; and &amp; are
        /// written as entities.
        /// </summary>
        public static void WriteEncodedText(this TextWriter writer, string text)
        {
            writer.Write(HttpUtility.HtmlEncode(text));
        }
    } 
}

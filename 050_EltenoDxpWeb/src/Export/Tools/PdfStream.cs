/*
 * Pairs a stream's dictionary with source offsets running from its stream keyword to just past
 * endstream and the whitespace after it.
 */
namespace Elteno.Dxp.Web.Export.Tools
{
    internal class PdfStream
    {
        public PdfDictionary Dict { get; }

        public long StreamStart { get; }

        public long StreamEnd { get; }

        internal PdfStream(PdfDictionary dict, long streamStart, long streamEnd)
        {
            Dict = dict;
            StreamStart = streamStart;
            StreamEnd = streamEnd;
        }
    }
}

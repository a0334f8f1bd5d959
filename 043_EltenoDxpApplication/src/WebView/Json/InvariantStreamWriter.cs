/*
 * A StreamWriter whose format provider is the invariant culture, so numbers written through its
 * Write overloads don't depend on the machine's culture.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace Elteno.Dxp.Application.WebView.Json
{
    internal class InvariantStreamWriter : StreamWriter
    {
        public InvariantStreamWriter(Stream stream, Encoding encoding, int bufferSize, bool leaveOpen) : base(stream, encoding, bufferSize, leaveOpen)
        {
        }
        public override System.IFormatProvider FormatProvider => CultureInfo.InvariantCulture;
    }
}

/*
 * Form request body as a stream, with its content type and encoding.
 */
using System.IO;
using System.Text;

namespace Elteno.Dxp.Application.WebView
{
    interface IInternalFormRequest
    {
        Encoding ContentEncoding { get; }
        string ContentType { get; }
        Stream InputStream { get; }
    }
}

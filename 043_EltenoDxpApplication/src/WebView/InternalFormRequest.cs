/*
 * Adapts an HttpListenerRequest to IInternalFormRequest, passing through its encoding, content
 * type and body stream, read from the request on each access.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Elteno.Dxp.Application.WebView
{
	internal class InternalFormRequest : IInternalFormRequest
	{
		private readonly HttpListenerRequest request;

		public InternalFormRequest(HttpListenerRequest request)
		{
			this.request = request;
		}

		public Encoding ContentEncoding => request.ContentEncoding;

		public string ContentType => request.ContentType;

		public Stream InputStream => request.InputStream;
	}
}

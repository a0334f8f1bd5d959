using System;
using System.IO;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A file the web client uploads as multipart form data (POST to the client's web server),
	/// read from a request stream that hands the body over in pieces, as a network stream does.
	/// </summary>
	public class FileUploadFormParsingTests
	{
		private sealed class FormRequest : IInternalFormRequest
		{
			public Encoding ContentEncoding => Encoding.UTF8;
			public string ContentType => "multipart/form-data; boundary=XYZ";
			public Stream InputStream { get; set; }
		}

		/// <summary>Gives at most 100 bytes a read.</summary>
		private sealed class PiecewiseStream : MemoryStream
		{
			public PiecewiseStream(byte[] data) : base(data) { }

			public override int Read(byte[] buffer, int offset, int count) =>
				base.Read(buffer, offset, Math.Min(count, 100));
		}

		[Fact]
		public void Upload_ArrivingInPieces_GivesTheFileBytesUnchanged()
		{
			string content = string.Join(",", Enumerable.Range(0, 300));
			string body = "--XYZ\r\nContent-Disposition: form-data; name=\"file\"; filename=\"a.txt\"\r\n\r\n"
				+ content + "\r\n--XYZ--\r\n";
			var request = new FormRequest { InputStream = new PiecewiseStream(Encoding.UTF8.GetBytes(body)) };

			var parts = MultiPartFormData.Parse(request);

			Assert.NotNull(parts);
			Assert.Equal(content, Encoding.UTF8.GetString(parts["file"]));
		}
	}
}

/*
 * Checks that WriteResponseAndValidateCheckSum copies the whole body to the target when the
 * headers carry no content hash, and that it then hands back a null checksum instead of failing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Elteno.Dxp.Services.Http;
using Xunit;

namespace Elteno.Dxp.Services.Tests
{
	public class ResponseChecksumTests
	{
		[Fact]
		public void BodyWithoutContentHashIsWrittenWithoutChecksum()
		{
			byte[] body = Encoding.UTF8.GetBytes("file contents");
			// Only a content type is set, so there is no hash header to check against.
			var headers = new EltenoHeaderCollection(new WebHeaderCollection { { HttpResponseHeader.ContentType, "application/octet-stream" } });

			using (var source = new MemoryStream(body))
			using (var target = new MemoryStream())
			{
				EltenoHttpResponse.WriteResponseAndValidateCheckSum(source, headers, new Uri("http://127.0.0.1/file"), "id", target, "file", out byte[] checkSum);

				Assert.Equal(body, target.ToArray());
				Assert.Null(checkSum);
			}
		}
	}
}

/*
 * Checks BomSkippingStream, a stream wrapper that drops a UTF-8 byte-order mark only when it is
 * the very first bytes. With the mark gone, DataContractJsonSerializer can parse answers that
 * start with one, and every other input passes through byte for byte.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Elteno.Dxp.Application.Visuals.MapComponents.Util;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Geocoding services may answer with a UTF-8 byte-order mark, which
	/// DataContractJsonSerializer does not accept; <see cref="BomSkippingStream"/> removes it.
	/// </summary>
	public class GeocodingJsonStreamTests
	{
		/// <summary>
		/// A minimal data contract that maps the JSON property name onto Name.
		/// </summary>
		[DataContract]
		public class Answer
		{
			[DataMember(Name = "name")]
			public string Name { get; set; }
		}

		/// <summary>
		/// Drains the stream to its end and returns every byte read.
		/// </summary>
		private static byte[] ReadAll(Stream stream)
		{
			using (var copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}

		[Fact]
		public void JsonWithByteOrderMark_IsReadAsJson()
		{
			// The three-byte UTF-8 preamble comes first, followed by the JSON object.
			byte[] json = Encoding.UTF8.GetPreamble();
			json = Combine(json, Encoding.UTF8.GetBytes("{\"name\":\"Göteborg\"}"));
			var serializer = new DataContractJsonSerializer(typeof(Answer));

			using (var stream = new BomSkippingStream(new MemoryStream(json)))
			{
				var answer = (Answer)serializer.ReadObject(stream);
				Assert.Equal("Göteborg", answer.Name);
			}
		}

		[Fact]
		public void OnlyALeadingMarkIsRemoved()
		{
			// No mark, shorter than a mark, a partial mark, and a mark later in the text.
			Assert.Equal(Encoding.ASCII.GetBytes("{}"), ReadAll(new BomSkippingStream(new MemoryStream(Encoding.ASCII.GetBytes("{}")))));
			Assert.Equal(new byte[0], ReadAll(new BomSkippingStream(new MemoryStream(new byte[0]))));
			// The first two bytes of the mark followed by another byte do not form a mark, so all
			// three bytes must come back.
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0x41 }, ReadAll(new BomSkippingStream(new MemoryStream(new byte[] { 0xEF, 0xBB, 0x41 }))));
			byte[] inner = Combine(Encoding.ASCII.GetBytes("a"), Encoding.UTF8.GetPreamble());
			// With a mark both at the start and after the a, only the leading one is removed and
			// the later one stays in the output.
			Assert.Equal(inner, ReadAll(new BomSkippingStream(new MemoryStream(Combine(Encoding.UTF8.GetPreamble(), inner)))));
		}

		/// <summary>
		/// Concatenates the two arrays, first then second.
		/// </summary>
		private static byte[] Combine(byte[] first, byte[] second)
		{
			var result = new byte[first.Length + second.Length];
			first.CopyTo(result, 0);
			second.CopyTo(result, first.Length);
			return result;
		}
	}
}

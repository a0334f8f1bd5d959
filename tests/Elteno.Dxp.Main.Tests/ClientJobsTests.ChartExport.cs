using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Elteno.Dxp.Main.Tests
{
	public partial class ClientJobsTests
	{
		[Fact]
		public void PdfExport_OfABarChartPage_HoldsTheChart()
		{
			Assert.EndsWith(" bytes", run.Result("export chart pdf"));
			AssertPagesDraw(File.ReadAllBytes(Path.Combine(run.Folder, "chart.pdf")));
		}

		/// <summary>
		/// Fails unless every page of the PDF draws something that shows: text (Tj, TJ, ' or "), a
		/// painted path (f, F, f*, S, s, B, B*, b, b*), or an image whose visible pixels (those its
		/// soft mask does not hide) are not all of one colour. An image of all-zero bytes, one that
		/// its mask hides wholly, or a plain white fill draws nothing.
		/// </summary>
		internal static void AssertPagesDraw(byte[] pdf)
		{
			var objects = PdfObjects(pdf);
			var pages = objects.Where(o => Regex.IsMatch(o.Value.Key, @"/Type\s*/Page(?![A-Za-z])")).ToList();
			Assert.NotEmpty(pages);
			foreach (var page in pages)
			{
				string dictionary = page.Value.Key;
				var contents = Regex.Match(dictionary, @"/Contents\s*(\[[^\]]*\]|\d+ 0 R)").Groups[1].Value;
				string content = string.Concat(Regex.Matches(contents, @"(\d+) 0 R").Cast<Match>()
					.Select(m => Encoding.GetEncoding("iso-8859-1").GetString(objects[m.Groups[1].Value].Value)));
				// String operands are emptied, so that what they hold is not read as operators.
				content = Regex.Replace(content, @"\((?:\\.|[^\\)])*\)", "()");
				if (Regex.IsMatch(content, @"(?<=^|\s)(Tj|TJ|'|""|f\*?|F|S|s|B\*?|b\*?)(?=\s|$)"))
					continue;
				var xobjects = Regex.Matches(Regex.Match(dictionary, @"/XObject\s*<<(.*?)>>").Groups[1].Value, @"/(\S+)\s+(\d+) 0 R")
					.Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
				var images = Regex.Matches(content, @"/(\S+)\s+Do\b").Cast<Match>().Select(m => xobjects[m.Groups[1].Value]).ToList();
				Assert.True(images.Any(i => ImageShows(objects, i)), "page " + page.Key + " draws nothing: no text or painted path, and its "
					+ images.Count + " image(s) show nothing; content: " + content.Substring(0, System.Math.Min(300, content.Length)));
			}
		}

		/// <summary>True when the image's visible pixels are not all of one colour.</summary>
		private static bool ImageShows(Dictionary<string, KeyValuePair<string, byte[]>> objects, string number)
		{
			string dictionary = objects[number].Key;
			int pixels = int.Parse(Regex.Match(dictionary, @"/Width (\d+)").Groups[1].Value) * int.Parse(Regex.Match(dictionary, @"/Height (\d+)").Groups[1].Value);
			byte[] samples = objects[number].Value;
			int components = dictionary.Contains("/DeviceGray") ? 1 : 3;
			var mask = Regex.Match(dictionary, @"/SMask (\d+) 0 R");
			byte[] alpha = mask.Success ? objects[mask.Groups[1].Value].Value : null;
			int first = -1;
			for (int i = 0; i < pixels; i++)
			{
				if (alpha != null && alpha[i] == 0)
					continue;
				if (first < 0)
					first = i;
				else if (Enumerable.Range(0, components).Any(c => samples[i * components + c] != samples[first * components + c]))
					return true;
			}
			return false;
		}

		/// <summary>The objects of the PDF by number: each one's dictionary and its stream, inflated where it is FlateDecode.</summary>
		private static Dictionary<string, KeyValuePair<string, byte[]>> PdfObjects(byte[] pdf)
		{
			string text = Encoding.GetEncoding("iso-8859-1").GetString(pdf);
			var objects = new Dictionary<string, KeyValuePair<string, byte[]>>();
			var head = new Regex(@"(\d+) 0 obj\b");
			Match match;
			for (int at = 0; (match = head.Match(text, at)).Success;)
			{
				int start = match.Index + match.Length;
				int end = text.IndexOf("endobj", start);
				int stream = text.IndexOf("stream", start);
				byte[] data = null;
				if (stream >= 0 && stream < end)
				{
					string dictionary = text.Substring(start, stream - start);
					int offset = stream + "stream".Length;
					offset += text[offset] == '\r' ? 2 : 1;
					data = new byte[int.Parse(Regex.Match(dictionary, @"/Length (\d+)").Groups[1].Value)];
					System.Array.Copy(pdf, offset, data, 0, data.Length);
					end = text.IndexOf("endobj", offset + data.Length);
					if (dictionary.Contains("/FlateDecode"))
					{
						// A zlib stream: two header bytes, then deflate.
						using (var inflated = new MemoryStream())
						using (var deflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
						{
							deflate.CopyTo(inflated);
							data = inflated.ToArray();
						}
					}
					objects[match.Groups[1].Value] = new KeyValuePair<string, byte[]>(dictionary, data);
				}
				else
				{
					objects[match.Groups[1].Value] = new KeyValuePair<string, byte[]>(text.Substring(start, end - start), null);
				}
				at = end + "endobj".Length;
			}
			return objects;
		}
	}
}

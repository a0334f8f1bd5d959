using System.IO;
using System.Xml;
using Elteno.Dxp.Application.AnalyticItems;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The context of a filter in a bookmark, as the bookmark's XML holds it.
	/// </summary>
	public class FilterContextItemTests
	{
		/// <summary>
		/// A filter read without a filtering scheme is written back without one, and reads again.
		/// </summary>
		[Fact]
		public void Filter_WithoutAFilteringScheme_IsWrittenBack()
		{
			var document = new XmlDocument();
			document.LoadXml("<Filter><DataColumn v=\"2\" Name=\"Value\" DataType=\"Integer\">"
				+ "<DataTable Name=\"Sales\" Id=\"5b0f6c7e-1f51-4a2e-9d0c-3c1e2a7f4b10\"/></DataColumn></Filter>");
			var filter = new FilterContextItem(document.DocumentElement);

			var text = new StringWriter();
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				filter.WriteToXml(writer);
			}

			var written = new XmlDocument();
			written.LoadXml(text.ToString());
			Assert.Null(written.DocumentElement.SelectSingleNode("FilteringScheme"));
			Assert.Equal("Value", ((XmlElement)written.DocumentElement.SelectSingleNode("DataColumn")).GetAttribute("Name"));
			Assert.NotNull(new FilterContextItem(written.DocumentElement));
		}
	}
}

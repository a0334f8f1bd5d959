using System.Xml;
using Elteno.Dxp.Application.AnalyticItems;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The context of a document property in a bookmark, as the bookmark's XML holds it.
	/// </summary>
	public class DataPropertyContextItemTests
	{
		private static DataPropertyContextItem Read(string xml)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			return new DataPropertyContextItem(document.DocumentElement);
		}

		/// <summary>
		/// Two document properties of one data type are the same property only when their names match.
		/// </summary>
		[Fact]
		public void Properties_OfOneDataType_AreEqualOnlyWithTheSameName()
		{
			DataPropertyContextItem threshold = Read("<DataProperty Name=\"Threshold\" DataType=\"Integer\"/>");

			Assert.True(threshold.EqualsExcludingUiName(Read("<DataProperty Name=\"Threshold\" DataType=\"Integer\"/>")));
			Assert.False(threshold.EqualsExcludingUiName(Read("<DataProperty Name=\"Limit\" DataType=\"Integer\"/>")));
		}
	}
}
